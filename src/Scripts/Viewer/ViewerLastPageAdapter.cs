/*
 * Builds the viewer's last page and handles its sharing controls. `setLastPage` logs a screen view
 * and calls `apply`. `apply` instantiates a hidden page cell and stacks optional next-episode,
 * community, share and subscription sections downward, tracking a running y offset. It then shows
 * the cell. Share state (header texts, availability, remaining count, post message, current
 * episode) lives in static fields, so every instance and every button callback reads the latest
 * values. `setIsShareInfo` must run before `changeShareButton`, which lays out the share buttons
 * from that state. `SharePostApi` reports a completed share and shows any awarded points.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using SWorker;
using LitJson;
using CALLEVEL;

public class ViewerLastPageAdapter
{
	#region Constant Paramater
	/// <summary>
	/// Two share-button layout states, set through `setShareType`; these are separate from the 0–3
	/// share-type values sent by `SharePostApi`.
	/// </summary>
	public const int SHARE_TYPE_BEFORE_GET_POINT = 1;
	public const int SHARE_TYPE_ALREADY_GET_ALLPOINTS = 2;
	private const int BUTTON_SEPARATE_POS = 60;            // シェアボタンを自分の下に表示させるためのオフセット
	private const int SHARE_BEFORE_GET_POINT_POS = 184;    // 184px分右にずらす
	private const int SHARE_ALREADY_GET_ALLPOINTS_POS = 0; // 最終ページ最後に表示
	/// <summary>
	/// A `share.IsAvailable` equal to `SHARE_NOAVALIABLE`, or a `share.Remain` at or below
	/// `SHARE_NOREMAIN`, makes `isSharePointAvaliable` false.
	/// </summary>
	private const int SHARE_AVALIABLE = 1;                 // シェア可能
	private const int SHARE_NOAVALIABLE = 0;               // シェア不可表示可
	private const int SHARE_NOREMAIN = 0;                  // シェアポイント消化済み
	#endregion

	#region Paramater
	/// <summary>
	/// Every page cell created by `apply` is kept here so that `Close` can destroy all of them.
	/// </summary>
	public List<RectTransform> listLastPage = new List<RectTransform>();

	private string shareWords = null;
	private int sharePoint = 0;    // シェア(エピソード外)で得られる特権ポイント
	/// <summary>
	/// Static, so it holds the episode of the most recently built page; the click handlers and
	/// `SharePostApi` read it when they run, not when they are attached.
	/// </summary>
	private static int episodeID = 0;
	/// <summary>
	/// Computed by `setIsShareInfo`; `changeShareButton` forces the all-points-taken layout when it
	/// is false.
	/// </summary>
	private bool isSharePointAvaliable;

	private	static string shareHeaderText = null;
	private	static string shareSubText = null;
	public	static string shareMessage = null;
	private	static int shareIsAvailable = 0;
	private	static int shareRemain = 0;
	#endregion

	#region Struct
	public struct CellInfoViewData
	{
		public int episodeId;
		public int titleId;
		public int nextEpisodeId;
		public int magazineType;
		public RectTransform item;
		public ViewCell viewCell;
		public GameObject prefabLastPage;
		public UnityAction<int> OnReadNext;
	}
	#endregion

	/// <summary>
	/// コンストラクタ
	/// </summary>
	public ViewerLastPageAdapter()
	{
	}

	/// <summary>
	/// シェアの状態に応じて初期位置を伸ばす
	/// ※参照点は変えない
	/// </summary>
	private int shareButtonBasePos = SHARE_BEFORE_GET_POINT_POS;
	/// <summary>
	/// Per-instance layout state that starts at `SHARE_TYPE_BEFORE_GET_POINT`; `changeShareButton`
	/// only moves it to the all-points-taken state and never back.
	/// </summary>
	private int shereType = SHARE_TYPE_BEFORE_GET_POINT;

	private string m_NoAccountLineMessage = "LINEアプリケーションがインストールされていません";
	private string m_NoAccountMailMessage = "メールアカウントが設定画面で登録されていません";

	/// <summary>
	/// Share-type values sent as `share_type` by `SharePostApi`, each mapped to its own event label
	/// there.
	/// </summary>
	private const int SHARE_TYPE_OTHER = 0;
	private const int SHARE_TYPE_TWITTER = 1;
	private const int SHARE_TYPE_FACEBOOK = 2;
	private const int SHARE_TYPE_LINE = 3;

	#region ApplyBefore
	/// <summary>
	/// インスタンスに値を伝播させる
	/// </summary>
	/// <param name="fResponse">最終ページだけ</param>
	private void apply(ViewerFinishConnection.Response fResponse, CellInfoViewData view)
	{
		// The cell stays inactive until every section is attached, at the end of this method.
		RectTransform cell = PrefabUtil.Create<RectTransform>(view.prefabLastPage, view.item, false);
		listLastPage.Add(cell);
		cell.gameObject.SetActive(false);
		
		// Running anchor for the next section; each added section lowers y by its own height plus
		// a gap.
		Vector2 lastPagePos = new Vector2();
		lastPagePos.x = 0;
		lastPagePos.y = 0;
		
		// 次巻の案内
		if (fResponse.NextEpisode != null && fResponse.NextEpisode.Id != 0) {
			GameObject prefabNextEpisodeButton = Resources.Load<GameObject>("prefab/view_lastpage_next_button");
			RectTransform nextEpisodeButton = PrefabUtil.Create<RectTransform>(prefabNextEpisodeButton, cell.FindChild("PageBase"), false);
			
			nextEpisodeButton.FindChild("Button/Title").GetComponent<Text>().text = fResponse.NextEpisode.Name;
			if (!string.IsNullOrEmpty(fResponse.NextEpisode.ImageUrl)) {
				Transform thumb = nextEpisodeButton.FindChild("Button/Thumbnail");
				RawImage raw = thumb.GetComponent<RawImage>();
				view.viewCell.pushRawImagerHandler(TextureManager.Load(
					ref raw, 
					fResponse.NextEpisode.ImageUrl, -1, -1, true, 
					thumb.GetComponent<RectTransform>().sizeDelta, 
					1f, 
					false, "TexViewerActivity"));
			}
			nextEpisodeButton.FindChild("Button").GetComponent<Button>().onClick.AddListener (() => {
				LinkManager.DoubleClickCheck(() => {
					GAManager.instance.sendEvent("012_dokuryo_nextepisode");
					// Passes the struct's `nextEpisodeId`, not `fResponse.NextEpisode.Id`.
					view.OnReadNext(view.nextEpisodeId);
				});
			});
			
			// Example: a 200-high button moves y from 0 to -(200+60) = -260, so the next section
			// starts there.
			lastPagePos.y -=(nextEpisodeButton.sizeDelta.y + BUTTON_SEPARATE_POS);
		}
		
		// コミュニティの案内
		if (fResponse.CommunityId != 0) {
			// プレハブをインスタンスに変換
			GameObject prefabCommunityButton = Resources.Load<GameObject> ("prefab/view_community_button");

			RectTransform communityButton = PrefabUtil.Create<RectTransform>(prefabCommunityButton, cell.FindChild("PageBase"), false);
			
			// 自分の下に表示させるため　※参照点はアンカーの中心
			communityButton.anchoredPosition = new Vector2(lastPagePos.x, lastPagePos.y);
			
			// 各タイトルのコミュニティへの遷移ボタン（View直上の入り口）
			communityButton.FindChild("Button").GetComponent<Button>().onClick.AddListener (() => {
				GAManager.instance.sendEvent("012_dokuryo_community","sakuhin", view.titleId);
				LinkManager.instance.launchActivity("magazinepocket://lounge/community?community_id=" + fResponse.CommunityId, true);
			});
			
			// Example: starting from y = -260, a 150-high community button moves y to -470 for the
			// share section.
			lastPagePos.y -=(communityButton.sizeDelta.y + BUTTON_SEPARATE_POS);
		}
		
		// シェアの案内
		GameObject prefabShareButton = Resources.Load<GameObject>("prefab/view_share_button");
		RectTransform shareButton = PrefabUtil.Create<RectTransform>(prefabShareButton, cell.FindChild("PageBase"), false);
		
		// 自分の下に表示させるため　※参照点はアンカーの中心
		shareButton.anchoredPosition = new Vector2(lastPagePos.x, lastPagePos.y);

		// Stored statically because the handlers below and `SharePostApi` read the episode from
		// this field.
		episodeID = view.episodeId;

		//シェアの案内TEXT、ポイント配布ボタンの状態を入れる
		//シェアの案内ボタンが押された時に起動するイベントをセット
		shareButton.FindChild("Base/ButtonBase/Twitter").GetComponent<Button>().onClick.AddListener (() => {
			// A `TwitterManager` is attached to the scene object named "Twitter" on first use and
			// reused afterwards; the other share buttons follow the same pattern.
			GameObject gameObjTwilib = GameObject.Find("Twitter").gameObject;
			TwitterManager twitterMgr = gameObjTwilib.GetComponent<TwitterManager>();
			if(twitterMgr == null)
			{
				twitterMgr = gameObjTwilib.AddComponent<TwitterManager>();
			}
			twitterMgr.PushTwitterButton(episodeID);
		});

		shareButton.FindChild("Base/ButtonBase/Facebook").GetComponent<Button>().onClick.AddListener (() => {
			GameObject gameObjTwilib = GameObject.Find("Facebook").gameObject;
			FacebookManager fbMgr = gameObjTwilib.GetComponent<FacebookManager>();
			if(fbMgr == null)
			{
				fbMgr = gameObjTwilib.AddComponent<FacebookManager>();
			}

			// For example, a `TitleId` of 42 produces `TitleUrl` followed by `?title_id=42`.
			string shareUrl = fResponse.ShareTitle.TitleUrl + "?title_id=" + fResponse.ShareTitle.TitleId;
			fbMgr.PushShareButton(episodeID, shareUrl);
			return;
		});

		shareButton.FindChild("Base/ButtonBase/Line").GetComponent<Button>().onClick.AddListener (() => {
			// オブジェクトを探す
			var gameObjManager = GameObject.Find("SocialWorker").gameObject;
			var ws = gameObjManager.GetComponent<SocialWorker>();
			if (ws == null)
				ws = gameObjManager.AddComponent<SocialWorker>();

			// Read at click time, so the message is whatever `setShareMessage` last stored,
			// possibly from a later page.
			string message = getShareMessage();
			ws.PostLine(message, null, string.Empty, (x) => {
			// Only the `NotAvailable` result triggers the dialog; other results are ignored.
			if (x == SocialWorkerResult.NotAvailable)
				ModalDialog.ShowDialogOk(new ModalDialog.DialogOk{ Text = m_NoAccountLineMessage});
			}, 0);
			return;

		});

		shareButton.FindChild("Base/ButtonBase/Mail").GetComponent<Button>().onClick.AddListener (() => {
			// オブジェクトを探す
			var gameObjManager = GameObject.Find("SocialWorker").gameObject;
			var ws = gameObjManager.GetComponent<SocialWorker>();
			if (ws == null)
				ws = gameObjManager.AddComponent<SocialWorker>();

			// Mail uses the same shared message as LINE and shows its own dialog when no account
			// is available.
			ws.PostMail(getShareMessage(), string.Empty, (x) => {
				if (x == SocialWorkerResult.NotAvailable)
					ModalDialog.ShowDialogOk(new ModalDialog.DialogOk{ Text = m_NoAccountMailMessage});
			});
			return;
		});		
		
		// The share section is always added, so y always drops by at least its height plus the
		// gap.
		lastPagePos.y -=(shareButton.sizeDelta.y + BUTTON_SEPARATE_POS);

		// シェア可能状況をセット
		setIsShareInfo (fResponse.Share);
		setShareMessage (fResponse.ShareTitle);
		changeShareButton(shareButton);
	
		// The subscription offer needs three things: `magazineType` other than 2, a
		// non-subscriber, and a `NextEpisode` that is present but has `Id` 0. A null `NextEpisode`
		// skips it.
		if (view.magazineType != 2) {
			if (!fResponse.IsSubscriber) {
				if (fResponse.NextEpisode != null && fResponse.NextEpisode.Id == 0) {
					// スーパー定期購読の案内
					GameObject prefabSubscrButton = Resources.Load<GameObject>("prefab/view_subscr_button");
					RectTransform subscrButton = PrefabUtil.Create<RectTransform>(prefabSubscrButton, cell.FindChild("PageBase"), false);

					// 自分の下に表示させるため　※参照点はアンカーの中心
					subscrButton.anchoredPosition = new Vector2(lastPagePos.x, lastPagePos.y);

					// ボタンの値段を入れる
					// ロード
					Transform subscrButtonTrans = subscrButton.FindChild("Base/Button");
					Text btnPrice = subscrButtonTrans.FindChild("Line2").GetComponent<Text>();
					// 置き換え
					List<SubscriptionConnection.Asset> subscriptions = IAPManager.instance.subscriptionAsset;
					// Drops the last three characters of the prefab's label and appends a price.
					// For example, a 10-character label keeps its first 7 characters, then gets
					// the first asset's `Jpy` value, or `---` when no subscription assets are
					// loaded.
					btnPrice.text = btnPrice.text.Substring (0, btnPrice.text.Length - 3);
					btnPrice.text += subscriptions.Count > 0 ? subscriptions [0].Tier.Jpy.ToString () : ("---");

					//スーパー定期購読ボタンが押された時に起動するイベントをセット
					subscrButtonTrans.GetComponent<Button> ().onClick.AddListener (() => {
						//連打防止チェック
						LinkManager.DoubleClickCheck (() => {
							PurchaseManager.instance.purchaseSubscription (0, 0);
						});
					});

					// 余白確保
					lastPagePos.y -= (subscrButton.sizeDelta.y + 20);	// 詰める

					// When there is no banner URL, the banner keeps the prefab's image.
					if (!String.IsNullOrEmpty(fResponse.SubscriptionImageUrl))
					{
						Transform thumb = subscrButton.FindChild("Base/Banner");
						RawImage raw = thumb.GetComponent<RawImage>();
						view.viewCell.pushRawImagerHandler(TextureManager.Load(
							ref raw,
							fResponse.SubscriptionImageUrl, -1, -1, true,
							thumb.GetComponent<RectTransform>().sizeDelta,
							1f,
							false, "TexViewerActivity"));
					}

					// ベースを全部ひっぱる
					GameObject prefabAbout = Resources.Load<GameObject> ("prefab/view_about_subscription");
					RectTransform about = PrefabUtil.Create<RectTransform> (prefabAbout, cell.FindChild ("PageBase"), false);
					about.anchoredPosition = new Vector2 (lastPagePos.x, lastPagePos.y);
					about.FindChild ("Button").GetComponent<Button> ().onClick.AddListener (() => {
						// スーパー定期購読とは？
						// ビューワー上にObjがあるので、ビューワー起動を隠蔽する
						LinkManager.disableActivityViewer();

						// WebView画面を出す
						Transform prefab = PrefabUtil.FindOrCreate<Transform>("prefab/activity_purchaseweb", Constant.Static.RtrsCanvasTop, false);
						prefab.gameObject.SetActive(true);
						prefab.GetComponent<PurchaseWebview>().StartShowWeb("about/subscription");
					});
					// パディング
					lastPagePos.y -= (about.sizeDelta.y + BUTTON_SEPARATE_POS);
				}
			}
		}

		// 作り終えたので表示してもOK
		cell.gameObject.SetActive(true);
	}
	
	#endregion

	#region WebApi
	/// <summary>
	/// シェアボタンの状態を取得
	/// </summary>
	/// <returns>シェアタイプ</returns>
	public int getShareType()
	{
		return shereType;
	}

	/// <summary>
	/// シェアボタンの状態をセット
	/// </summary>
	/// <param name="type">シェアタイプ</param>
	public void setShareType(int type)
	{
		shereType = type;		
		// Any value other than the two known types updates `shereType` but leaves
		// `shareButtonBasePos` unchanged.
		switch (shereType) {
		case SHARE_TYPE_BEFORE_GET_POINT:
			shareButtonBasePos = SHARE_BEFORE_GET_POINT_POS;
			break;		
		case SHARE_TYPE_ALREADY_GET_ALLPOINTS:
			shareButtonBasePos = SHARE_ALREADY_GET_ALLPOINTS_POS;
			break;
		}
	}

	/// <summary>
	/// シェアボタンの状態に応じて、ボタン表示を切り替える
	/// </summary>
	/// <param name="shareButton">シェアボタンのGameObject</param>
	public void changeShareButton(RectTransform shareButton)
	{		


		// The x offset of this container selects the layout: 184 for before-points, 0 for
		// all-points-taken.
		RectTransform ButtonSection = shareButton.FindChild("Base/ButtonBase").GetComponent<RectTransform>();

		// With no points to hand out, the layout is always all-points-taken, even when `shereType`
		// was before-points.
		if(!isSharePointAvaliable){
			// ポイント配布もしない場合は、常にAlready GetPoint 
			setShareType (SHARE_TYPE_ALREADY_GET_ALLPOINTS);
		}
		
		// 初期位置いじって、見た目変える
		ButtonSection.anchoredPosition = new Vector2 (shareButtonBasePos, 0);			

		shareButton.FindChild("Base/Title").GetComponent<Text>().text = shareHeaderText;
		shareButton.FindChild("Base/SubTitle").GetComponent<Text>().text = shareSubText;
		
		// The before-points layout hides LINE and Mail and keeps only the Twitter and Facebook
		// buttons; the other layout shows all four.
		switch (shereType) {
		case SHARE_TYPE_BEFORE_GET_POINT:
			shareButton.FindChild ("Base/ButtonBase/Line").gameObject.SetActive (false);
			shareButton.FindChild ("Base/ButtonBase/Mail").gameObject.SetActive (false);
			break;
		case SHARE_TYPE_ALREADY_GET_ALLPOINTS:
			shareButton.FindChild ("Base/ButtonBase/Line").gameObject.SetActive (true);
			shareButton.FindChild ("Base/ButtonBase/Mail").gameObject.SetActive (true);
			break;
		}
	}

	/// <summary>
	/// シェア情報を集計し、メインから呼び出し
	/// </summary>
	/// <param name="fResponse">最終ページのレスポンス</param>
	/// <param name="view">アイテム情報</param>
	public void setLastPage(ViewerFinishConnection.Response fResponse, ref CellInfoViewData view)
	{
		// GAデータ登録：最終ページ表示イベント
		GAManager.instance.sendScreenView("012_dokuryo");
		//最終ページの作成
		this.apply(fResponse, view);
	}

	/// <summary>
	/// 最終ページを制御
	/// </summary>
	/// <param name="view">アイテム</param>
	public void Close(CellInfoViewData view)
	{
		// 何かあった時の対処
		if (listLastPage.Count == 0) 
		{
			return;
		}
		// Destroys every cell built by `apply` on this instance; an empty list returns without
		// work.
		foreach (RectTransform r in listLastPage) 
		{
			// 削除
			UnityEngine.Object.Destroy(r.gameObject);
		}
		listLastPage.Clear();
	}
	#endregion	

	#region VariableSetGetMethod
	/// <summary>
	/// シェア情報をセットし、ポイント配布が可能かを判定
	/// </summary>
	/// <param name="share">シェア共通インスタンス</param>
	public void setIsShareInfo(ViewerFinishConnection.Share share)
	{
		// These are cached statically, so `setPrevLoadShareInfo` can copy them into a later
		// response object.
		shareHeaderText = share.HeaderText;
		shareSubText = share.SubText;
		shareIsAvailable = share.IsAvailable;
		shareRemain = share.Remain;

		// Example: `IsAvailable` 1 with `Remain` 0 gives false; `IsAvailable` 1 with `Remain` 3
		// gives true.
		if(shareIsAvailable == SHARE_NOAVALIABLE || shareRemain <= SHARE_NOREMAIN){
			isSharePointAvaliable = false; //ポイント配布の確認でバナーを変える用
		}else{
			isSharePointAvaliable = true;
		}
	}

	/// <summary>
	/// メインからシェア情報のセット
	/// </summary>
	/// <param name="share">シェア共通インスタンス</param>
	public void setPrevLoadShareInfo(ViewerFinishConnection.Share share)
	{
		// The reverse of `setIsShareInfo`: it writes the cached static values into the given
		// object and leaves the availability flag untouched.
		share.HeaderText  = shareHeaderText;
		share.SubText     = shareSubText;
		share.IsAvailable = shareIsAvailable;
		share.Remain      = shareRemain;
	}

	/// <summary>
	/// シェア情報をAPI経由で取得
	/// </summary>
	/// <returns>The share post API.</returns>
	/// <param name="_ShareType">Share type.</param>
	public IEnumerator SharePostApi(int _ShareType){
		// Posts the share type together with the current static episode ID.
		var param = new Dictionary<string, string> ();
		param.Add ("share_type", _ShareType.ToString());
		param.Add ("episode_id", episodeID.ToString());

		using(ApiConnectionBase api = new ApiConnectionBase("share", "POST", param, string.Empty, ApiConnection.RETRY_MODE.NO_RETRY_AND_THRU)){
			yield return api;
			// On an API error the coroutine ends with no event and no point display.
			if (api.IsError())
				yield break;

			var json_Data = api.GetJsonData ();
			// `share_point` defaults to 0 when absent and is read with bounds 0 and
			// `int.MaxValue`.
			int share_point = json_Data.GetInt("share_point", 0, int.MaxValue);
			// Label mapping: other→4, Twitter→1, Facebook→2, LINE→3; any other share type leaves
			// the label at 0.
			int gaLabel = 0;
			switch (_ShareType) {
				case SHARE_TYPE_OTHER:
					gaLabel = 4;
					break;
				case SHARE_TYPE_TWITTER:
					gaLabel = 1;
					break;
				case SHARE_TYPE_FACEBOOK:
					gaLabel = 2;
					break;
				case SHARE_TYPE_LINE:
					gaLabel = 3;
					break;
			}
			// A positive point count sends the point-earned event and shows the points through the
			// viewer activity; otherwise only the plain share event is sent.
			if (share_point > 0) {
				GAManager.instance.sendEvent ("012_dokuryo_share_pget", "share", gaLabel);
				var gameObjViewActivity = GameObject.Find("activity_viewer").gameObject;
				var viewActivityObject = gameObjViewActivity.GetComponent<ViewerActivity>();
				viewActivityObject.showPrivillegePoint(share_point);
			}else{
				GAManager.instance.sendEvent ("012_dokuryo_share", "share", gaLabel);
			}
		}
	}

	/// <summary>
	/// シェアボタンで特権ポイントを使い切った時にボタン情報を更新
	/// </summary>
	/// <param name="_EpisodeID">エピソードのID</param>
	private IEnumerator CheckAfterShareInfo(int _EpisodeID){

		// Reloads the finish data for the episode, then reapplies share state and restyles the
		// share button found by name. The guard in `changeShareButton` can switch it to the
		// all-points-taken layout.
		using (var con = new ViewerFinishConnection(_EpisodeID)) {
			yield return con;
			if (con.IsError ()) {
				yield break;
			} else {
				// 完了したらシェア状況を取得
				setIsShareInfo (con.res.Share);
				// シェアボタンの要素情報を取得
				var gameObjShareButton = GameObject.Find ("view_share_button").gameObject;
				var shareButton = gameObjShareButton.GetComponent<RectTransform> ();
				changeShareButton (shareButton);
			}
		}	
	}

	/// <summary>
	/// シェア案内文を更新する
	/// </summary>
	/// <param name="shareTitle">シェア案内文</param>
	private void setShareMessage(ViewerFinishConnection.ShareTitle shareTitle){
		// The message is stored statically, so the LINE and Mail handlers of every page use the
		// most recent title text.
		string message = shareTitle.TitlePostText;
		shareMessage = message;
	}
	
	/// <summary>
	/// シェア案内文を取得
	/// </summary>
	/// <returns>シェア案内文</returns>
	public static string getShareMessage(){
		return shareMessage;
	}

	#endregion
}
