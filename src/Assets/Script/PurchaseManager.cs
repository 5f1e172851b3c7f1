/*
 * Runs point-based purchases of episodes and magazines and the store subscription purchase from a
 * component on the root "/System" object. Episodes and magazines go through the same two
 * coroutines: first read the balance and either confirm the price or offer the point purchase
 * screen, then pay, thank the user, reload the activity and points and offer to open the viewer.
 * The static purchasedMagazineId and purchasedEpisodeId are written by each public purchase method
 * and read later for the viewer jump, so a newer purchase replaces the target. Subscriptions go
 * through IAPManager and are then reported to Noah and FoxManager.
 */
using UnityEngine;
using System.Collections;

public class PurchaseManager : MonoBehaviour
{
	private static string TEXT_NOT_ENOUGH_POINT1 = "<size=100>ポイントが";
	private static string TEXT_NOT_ENOUGH_POINT2 = "不足しています。\nポイントを購入しますか？</size>";
	
	private static string TEXT_PURCHASE_END = "<size=100>ありがとうございます</size>\n購入手続きが完了しました。";

	private static string TEXT_JUMP_VIEW = "購入手続きが完了しました。\nすぐに読みますか？";

	private static string TEXT_CONFIRM_BACKGROUND_DOWNLOAD = "<size=100>自動ダウンロード設定</size>\n設定がONになっています。\n自動で最新号をダウンロードします。その際大量の通信が発生する場合がごさいます。OFFにする場合は設定画面にてご変更ください。";

	private static PurchaseManager instance_ = null;
	public static PurchaseManager instance {
		get{
			if ( instance_ == null )
			{
				GameObject obj = GameObject.Find("/System");
				
				if ( obj != null )
				{
					instance_ = obj.GetComponent<PurchaseManager>();
				}
			}
			return instance_;
		}
	}

	private static int purchasedMagazineId = 0;
	private static int purchasedEpisodeId = 0;
	
	void Awake ()
	{
		instance_ = this;
	}

	/// <summary>
	/// magazineId defaults to 0 when the episode is bought on its own; both IDs are kept for the
	/// viewer jump after payment.
	/// </summary>
	public void purchaseEpisode(int episodeId,int episodePoint,int magazineId = 0) {
		purchasedEpisodeId = episodeId;
		purchasedMagazineId = magazineId;
		StartCoroutine (execPurchaseEpisode (episodeId, episodePoint));
	}

	private IEnumerator execPurchaseEpisode(int episodeId,int episodePoint) {
		ModalLoadingSign.Show (true);
		using (AccountPointConnection con = new AccountPointConnection("PurchaseManager:Episode")) {
			yield return con;
			// A balance error shows no dialog; the loading sign is hidden in every case.
			if (!con.IsError()) {
				if (con.res.point < episodePoint) {
					// The red number is the shortfall: a price of 300 with a balance of 120 shows
					// 180. Accepting opens the point purchase screen.
					SystemDialog.ShowDialogConfirm(new SystemDialog.DialogConfirm() {
						Text = TEXT_NOT_ENOUGH_POINT1+"<color=red>"+(episodePoint-con.res.point).ToString()+"</color>"+TEXT_NOT_ENOUGH_POINT2,
						ActionYes = () => {
							SystemDialog.HideWithCallback(()=>{
								OnButtonPointPayment();
							},true);
						},
					},256f,700f);
				} else {
					SystemDialog.ShowDialogConfirm(new SystemDialog.DialogConfirm() {
						Text = episodePoint+"ポイントで購入します。",
						ActionYes = () => {
							SystemDialog.HideWithCallback(()=>{
								StartCoroutine(startPurchaseEpisode(episodeId));
							},true);
						},
					},256f,700f);
				}
			}
		}
		ModalLoadingSign.Hide (false);
		yield return null;
	}

	private IEnumerator startPurchaseEpisode(int episodeId) {
		ModalLoadingSign.Show (true);
		using (PaymentPointEpisodeConnection con = new PaymentPointEpisodeConnection(episodeId)) {
			yield return con;
			// The thanks dialog's action closes both dialogs, reloads the current activity and
			// then offers the viewer jump. Points reload right away, before the dialog is
			// dismissed.
			if (!con.IsError()) {
				SystemDialog.ShowDialogOk(new SystemDialog.DialogOk() {
					Text = TEXT_PURCHASE_END,
					Action = () => {
						SystemDialog.HideWithCallback(()=>{
							ModalDialog.Hide();
							LinkManager.instance.reloadNowActivity();
							jumpViewAfterPurchase();
						},true);
					},
				},256f);
				LinkManager.instance.ReloadPoint(false);
			}
		}
		ModalLoadingSign.Hide (false);
		yield return null;
	}

	public void purchaseMagazine(int magazineId,int magazinePoint,int episodeId = 0) {
		purchasedMagazineId = magazineId;
		purchasedEpisodeId = episodeId;
		StartCoroutine (execPurchaseMagazine (magazineId, magazinePoint));
	}
	
	/// <summary>
	/// Follows the same flow as execPurchaseEpisode, using the magazine price and paying through
	/// startPurchaseMagazine.
	/// </summary>
	private IEnumerator execPurchaseMagazine(int magazineId,int magazinePoint) {
		ModalLoadingSign.Show (true);
		using (AccountPointConnection con = new AccountPointConnection("PurchaseManager:Magazine")) {
			yield return con;
			if (!con.IsError()) {
				if (con.res.point < magazinePoint) {
					SystemDialog.ShowDialogConfirm(new SystemDialog.DialogConfirm() {
						Text = TEXT_NOT_ENOUGH_POINT1+"<color=red>"+(magazinePoint-con.res.point).ToString()+"</color>"+TEXT_NOT_ENOUGH_POINT2,
						ActionYes = () => {
							SystemDialog.HideWithCallback(()=>{
								OnButtonPointPayment();
							},true);
						},
					},256f,700f);
				} else {
					SystemDialog.ShowDialogConfirm(new SystemDialog.DialogConfirm() {
						Text = magazinePoint+"ポイントで購入します。",
						ActionYes = () => {
							SystemDialog.HideWithCallback(()=>{
								StartCoroutine(startPurchaseMagazine(magazineId));
							},true);
						},
					},256f,700f);
				}
			}
		}
		ModalLoadingSign.Hide (false);
		yield return null;
	}
	
	private IEnumerator startPurchaseMagazine(int magazineId) {
		ModalLoadingSign.Show (true);
		using (PaymentPointMagazineConnection con = new PaymentPointMagazineConnection(magazineId)) {
			yield return con;
			if (!con.IsError()) {
				SystemDialog.ShowDialogOk(new SystemDialog.DialogOk() {
					Text = TEXT_PURCHASE_END,
					Action = () => {
						SystemDialog.HideWithCallback(()=>{
							ModalDialog.Hide();
							LinkManager.instance.reloadNowActivity();
							jumpViewAfterPurchase();
						},true);
					},
				},256f);
				LinkManager.instance.ReloadPoint(false);
			}
		}
		ModalLoadingSign.Hide (false);
		yield return null;
	}
	public void jumpViewAfterPurchase() {
		StartCoroutine(execJumpViewAfterPurchase());
	}
	private IEnumerator execJumpViewAfterPurchase() {
		yield return new WaitForSeconds(0.5f);
		SystemDialog.DialogConfirm param = new SystemDialog.DialogConfirm();
		param.Text = TEXT_JUMP_VIEW;
		param.ActionYes = () => {
			SystemDialog.HideWithCallback(()=>{
				LinkManager.instance.LaunchViewer(purchasedMagazineId,purchasedEpisodeId,true,0,0);
			},true);
		};
		// A decline action is attached only if the viewer activity exists at this moment. When
		// pressed, it looks the object up again and passes the purchased episode ID to it rather
		// than opening the viewer.
		GameObject activityViewer = GameObject.Find("Main Camera/Canvas/Top/activity_viewer");
		if(activityViewer != null)
		{			
			param.ActionNo = () => {
				activityViewer = GameObject.Find("Main Camera/Canvas/Top/activity_viewer");
				SystemDialog.HideWithCallback(()=>{
					activityViewer.GetComponent<ViewerActivity>().setPurchasedEpisodeId(purchasedEpisodeId);
				},true);
			};
		}
		SystemDialog.ShowDialogConfirm(param,256f,700f);
		yield return null;
	}

	public void OnButtonPointPayment() {
		LinkManager.instance.execActivity(LinkManager.Scene.POINT_PURCHASE);
	}

	public void purchaseSubscription(int episodeId,int magazineId) {
		purchasedEpisodeId = episodeId;
		purchasedMagazineId = magazineId;
		StartCoroutine(execBuySubscription());
	}
	
	private IEnumerator execBuySubscription() {
		ModalLoadingSign.Show(false);

		// Buys the first subscription product and polls once per frame until IAPManager is no
		// longer active. With no product listed, the purchase is skipped and the checks below read
		// IAPManager's current state.
		if (IAPManager.instance.subscriptionAsset.Count > 0) {
			IAPManager.instance.BuyProductID(IAPManager.instance.subscriptionAsset[0].ProductId);
			while(IAPManager.instance.isActive) {
				yield return null;
			}
		}

		// An IAPManager error shows no dialog and only hides the loading sign.
		if (!IAPManager.instance.isError) {
			if (IAPManager.instance.buyResult == IAPManager.BuyResult.SUCCESS) {
				// NoahManager.instance is null once its object is destroyed, hence the check
				// before reporting.
				if (CALLEVEL.NoahManager.instance != null) {
					CALLEVEL.NoahManager.instance.commitSubscribed();
				}

				SubscriptionConnection.Asset _PointAsset = IAPManager.instance.subscriptionAsset[0];
				// Both FoxManager calls receive the yen price of the first subscription tier.
				CALLEVEL.FoxManager.sendPurchaseEvent(_PointAsset.ProductId, _PointAsset.ProductId, _PointAsset.Tier.Jpy);
				CALLEVEL.FoxManager.purchaseSubscription(_PointAsset.Tier.Jpy);

				SystemDialog.ShowDialogOk(new SystemDialog.DialogOk() {
					Text = TEXT_PURCHASE_END,
					Action = () => {
						SystemDialog.HideWithCallback(()=>{
							// With auto download off, dismissing the thanks dialog ends the flow.
							// With it on, a notice dialog follows whose accept action opens the
							// background download settings.
							if (UserManager.isAutoDownload()) {
								SystemDialog.DialogConfirm _Dialog = new SystemDialog.DialogConfirm();
								_Dialog.Text = TEXT_CONFIRM_BACKGROUND_DOWNLOAD;
								_Dialog.ActionYes = () => {
									SystemDialog.HideWithCallback(()=>{
										ModalDialog.Hide();
										LinkManager.instance.launchActivity("magazinepocket://setting/background_download", true);
									},true);
								};
								// A decline action, which reloads the activity and offers the
								// viewer jump, is added only when both stored IDs are nonzero.
								if (purchasedEpisodeId != 0 && purchasedMagazineId != 0) {
									_Dialog.ActionNo = () => {
										SystemDialog.HideWithCallback(()=>{
											ModalDialog.Hide();
											LinkManager.instance.reloadNowActivity();
											jumpViewAfterPurchase();
										},true);
									};
								}
								SystemDialog.ShowDialogConfirm(_Dialog,428f,700f);
							}
						},true);
					},
				},256f);
			} else if (IAPManager.instance.buyResult == IAPManager.BuyResult.FAILURE) {
				// FAILURE and INIT_FAILED each show an error dialog with Order 102; any other buy
				// result shows none.
				SystemDialog.ShowDialogOk(new SystemDialog.DialogOk() {
					Text = "購入処理中にエラーが発生しました\nアプリを再起動し再度お試しください",
					Order = 102,
				},256f);
			}  else if (IAPManager.instance.buyResult == IAPManager.BuyResult.INIT_FAILED) {
				SystemDialog.ShowDialogOk(new SystemDialog.DialogOk() {
					Text = "購入処理中にエラーが発生しました\nGoogleアカウントの設定をご確認の上\nアプリを再起動し再度お試しください",
					Order = 102,
				},256f);
			}
		}
		ModalLoadingSign.Hide(false);
		yield return null;
	}
}
