/*
 * Ties the app to the Noah SDK from one component on the root "/Noah" object. Unity lifecycle
 * events suspend, resume and close the SDK. Connect and commit are retried from the OnConnect and
 * OnCommit callbacks, which share mRetryCount, and a successful connect sets reconnect so that
 * resuming from pause connects again. Episode-view and subscription reports run as self-restarting
 * coroutines whose current enumerator is kept in a field, so a new request stops the old chain and
 * OnEnable can restart it.
 */
using UnityEngine;
using NoahUnity;
using System;
using System.Collections;
using System.Collections.Generic;

namespace CALLEVEL
{
	public class NoahManager : MonoBehaviour , NoahHandlerInterface {
		private const string TAG = "NoahMan";
		private const string TAGd = "NoahMan - ";
		private static NoahManager instance_;
		/// <summary>
		/// Searches for "/Noah" only while isLive is true, so after OnDestroy the getter returns
		/// null rather than searching again; PurchaseManager checks for that null.
		/// </summary>
		public static NoahManager instance {
			get {
				if ( instance_ == null && isLive ) {instance_ = GameObject.Find("/Noah").GetComponent<NoahManager>();}
				return instance_;
			}
		}

		private static bool isLive;

		private bool noahDebug = false;
		/// <summary>
		/// Set after a successful connect and never cleared, so a session that has never connected
		/// does not reconnect on resume.
		/// </summary>
		private bool reconnect = false;

		/// <summary>
		/// Counts consecutive failed connect or commit attempts, from 0 to 2.
		/// </summary>
		private int mRetryCount;
		private IEnumerator routineCommitViewEpisode = null;
		private IEnumerator routineCommitSubscribed = null;

		public void Awake()
		{
			instance_ = this;
			isLive = true;
			mRetryCount = 0;
			routineCommitViewEpisode = null;
			routineCommitSubscribed = null;
		}

		public void Start() {
			Screen.sleepTimeout = 0;
			Noah.Instance.SetDebugMode(noahDebug);
		}

		public void OnApplicationPause(bool isPause)
		{
			if (isPause) {
				Noah.Instance.CloseBanner();
				Noah.Instance.Suspend();
			} else {
				Noah.Instance.Resume();
				if (reconnect) {
					connectAndCommit();
				}
			}
		}

		public void OnDestroy()
		{
			Noah.Instance.Suspend();
			Noah.Instance.Close();

			isLive = false;
			instance_ = null;
		}

		/// <summary>
		/// Unity stops a behaviour's coroutines when it is disabled; starting the stored
		/// enumerators again lets an interrupted report chain carry on.
		/// </summary>
		public void OnEnable()
		{
			if(routineCommitViewEpisode != null) {
				StartCoroutine(routineCommitViewEpisode);
			}
			if(routineCommitSubscribed != null) {
				StartCoroutine(routineCommitSubscribed);
			}
		}
		public void connectAndCommit() {
			Noah.Instance.SetSSLConnectFlag(true);
			Noah.Instance.Connect("YOUR_NOAH_APP_ID","YOUR_NOAH_SPOT_KEY","YOUR_NOAH_RESULT_TAG",null);
		}

		public void commit() {
			Noah.Instance.SetSSLConnectFlag(true);
			Noah.Instance.Commit("YOUR_NOAH_RESULT_TAG",null);
		}

		public void showBanner()
		{
			if (!Noah.Instance.IsConnecting()) {
				return;
			}
			
			Noah.BannerSize bannerSize;
			if (Util.isTablet()) {
				bannerSize = Noah.BannerSize.Size640x100;
			} else {
				bannerSize = Noah.BannerSize.Size320x50;
			}
      Noah.Instance.SetBannerEffect(Noah.BannerEffect.EffectUp);
			// The banner goes at x 0 and at y equal to the screen height minus the banner height,
			// e.g. 1136 - 50 = 1086.
			Vector2 view = Noah.Instance.GetBannerSize(bannerSize);
			Noah.Instance.ShowBannerView (bannerSize, 0f, Screen.height - view.y, null);
		}

		public void closeBanner()
		{
			if (!Noah.Instance.IsConnecting()) {
				return;
			}
			Noah.Instance.CloseBanner();
		}

		public void showOffer()
		{
			string userId = UserManager.getUserID().ToString();
			Noah.Instance.Offer(userId, Noah.Orientation.Portrait, null);
		}

		public void commitViewEpisode(int episodeId) {
			if (!Noah.Instance.IsConnecting()) {
				return;
			}

			// Only one chain runs per report kind: a new request stops the previous one and starts
			// over with 10 retries.
			if (routineCommitViewEpisode != null) {
				StopCoroutine(routineCommitViewEpisode);
			}
			routineCommitViewEpisode = crCommitViewEpisode(episodeId,10);
			StartCoroutine(routineCommitViewEpisode);
		}

		// Methods
		private IEnumerator crCommitViewEpisode(int episodeId, int retryCount)
		{
			// Until the SDK has a Noah ID, each retry waits 3 s and starts a fresh coroutine with
			// one fewer retry. It is stored in the field so StopCoroutine and OnEnable reach the
			// live link; 10 retries allow 11 checks over about 30 s.
			string noahId = Noah.Instance.GetNoahID();
			if (String.IsNullOrEmpty(noahId)) {
				if (retryCount > 0) {
					yield return new WaitForSeconds(3f);
					routineCommitViewEpisode = crCommitViewEpisode(episodeId,retryCount - 1);
					StartCoroutine(routineCommitViewEpisode);
					yield break;
				}
				routineCommitViewEpisode = null;
				yield break;
			}

			using (NoahViewEpisodeConnection con = new NoahViewEpisodeConnection (noahId,episodeId)) {
				yield return con;
				// A failed request retries after 5 s from the same budget, and the fresh call
				// rechecks the ID first. Clearing the field afterwards keeps OnEnable from
				// restarting a finished chain.
				if (con.IsError() && retryCount > 0) {
					yield return new WaitForSeconds(5f);
					routineCommitViewEpisode = crCommitViewEpisode(episodeId,retryCount - 1);
					StartCoroutine(routineCommitViewEpisode);
					yield break;
				}
			}

			routineCommitViewEpisode = null;
			yield break;
		}


		public void commitSubscribed() {
			if (!Noah.Instance.IsConnecting()) {
				return;
			}

			if (routineCommitSubscribed != null) {
				StopCoroutine(routineCommitSubscribed);
			}
			routineCommitSubscribed = crCommitSubscribed(10);
			StartCoroutine(routineCommitSubscribed);
		}
		
		// Methods
		private IEnumerator crCommitSubscribed(int retryCount)
		{
			// Uses the same scheme as crCommitViewEpisode: 3 s waits for the ID, 5 s after a
			// failed request, and one budget of 10.
			string noahId = Noah.Instance.GetNoahID();
			if (String.IsNullOrEmpty(noahId)) {
				if (retryCount > 0) {
					yield return new WaitForSeconds(3f);
					routineCommitSubscribed = crCommitSubscribed(retryCount - 1);
					StartCoroutine(routineCommitSubscribed);
					yield break;
				}
				routineCommitSubscribed = null;
				yield break;
			}
			
			using (NoahSubscriptionConnection con = new NoahSubscriptionConnection (noahId)) {
				yield return con;
				if (con.IsError() && retryCount > 0) {
					yield return new WaitForSeconds(5f);
					routineCommitSubscribed = crCommitSubscribed(retryCount - 1);
					StartCoroutine(routineCommitSubscribed);
					yield break;
				}
			}
			
			routineCommitSubscribed = null;
			yield break;
		}
		
		/*NoahHandlerInterface*/
		public void OnConnect(string arg)
		{
			// Undecodable JSON returns without retrying and leaves mRetryCount unchanged.
			Hashtable hash = NewJSON.JsonDecode(arg) as Hashtable;
			if (hash == null) return; // parse error
			string resCode = hash["result"].ToString();
			string str = TAGd + "OnConnect(" + resCode + ")";
			Noah.ResultState result = Noah.ConvertResultState(int.Parse(resCode));
			
			// Success resets the streak, enables reconnect, registers the user ID as GUID and
			// shows the reward view when rewards are pending.
			if (result == Noah.ResultState.Success) {
				mRetryCount = 0;
				reconnect = true;
				Noah.Instance.SetGUID(UserManager.getUserID().ToString(), null);
				if (Noah.Instance.GetRewardNum() > 0) {
					str += " RewardNum=" + Noah.Instance.GetRewardNum();
					Noah.Instance.SetRewardEffect(Noah.RewardEffect.EffectDown);
					Noah.Instance.ShowRewardView();
				}
			} else {
				// Failures retry while mRetryCount is below 2, so a streak makes at most 3 connect
				// attempts before the counter returns to 0.
				if (mRetryCount < 2) {
					mRetryCount++;
					connectAndCommit();
				} else {
					mRetryCount = 0;
				}
			}
		}
		
		public void OnCommit(string arg)
		{
			Hashtable hash = NewJSON.JsonDecode(arg) as Hashtable;
			if (hash == null) return; // parse error
			string resCode = hash["result"].ToString();
			string str = TAGd + "OnCommit(" + resCode + ")";
			Noah.ResultState result = Noah.ConvertResultState(int.Parse(resCode));
			
			// Applies the same limit as OnConnect, retrying commit with the shared counter.
			if (result == Noah.ResultState.Success) {
				mRetryCount = 0;
			} else {
				if (mRetryCount < 2) {
					mRetryCount++;
					commit();
				} else {
					mRetryCount = 0;
				}
			}
		}
		
		public void OnRewardView(string arg)
		{
			Hashtable hash = NewJSON.JsonDecode(arg) as Hashtable;
			if (hash == null) return; // parse error
			string resCode = hash["result"].ToString();
			string str = TAGd + "OnRewardView(" + resCode + ")";
			Noah.ResultState result = Noah.ConvertResultState(int.Parse(resCode));
			
			// Any parsed result, success or not, resets the shared counter.
			mRetryCount = 0;
		}

		/// <summary>
		/// These remaining interface callbacks have empty bodies, so their events change nothing
		/// here.
		/// </summary>
		public void On15minutes() {
		}
		public void OnDelete(string arg) {
		}
		public void OnGetPoint(string arg) {
		}
		public void OnGUID(string arg) {
		}
		public void OnPurchased(string arg) {
		}
		public void OnUsedPoint(string arg) {
		}
		public void OnBannerView(string arg) {
		}
		public void OnReview(string arg) {
		}
		public void OnOffer(string arg) {
		}
		public void OnBannerClickOfferUnity(string arg) {
		}
		public void OnShop(string arg) {
		}
		public void NoahBannerWallViewControllerDidFnish(string arg) {
		}
		public void NoahOfferViewControllerDidDisappear(string arg) {
		}
	}
}
