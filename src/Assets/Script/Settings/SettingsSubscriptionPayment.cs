/*
 * Drives two screens of a Unity settings UI: a subscription page and a three-tab payment history
 * page. Each screen coroutine turns on its page with Transition, starts one or more
 * ApiConnectionBase requests and waits on them. On any error it calls ClenaupOnError and stops;
 * otherwise it fills or rebuilds UI children under "Mask" and sizes the scroll content from the
 * measured layout. Each normal run ends with InvalidCoroutine, which coroutines started through
 * ProcessCoroutine use to mark themselves finished, and with finishLink on the link manager.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using USEncoder;

using Object = UnityEngine.Object;

public partial class Settings : MonoBehaviour
{
	//========== 定期購読 ==========
	private IEnumerator SubscriptionPage (bool _Reflesh)
	{
		// 画面遷移.
		if (!_Reflesh) {
			// A refresh, such as the one run after a purchase, re-renders the page already on
			// screen, so the slide from TopPage happens only on the first visit.
			Transition("TopPage", "SubscriptionPage", false, null);
		}

		// 情報を取得.
		using (var api = new ApiConnectionBase("user", "GET", null, "SubscriptionPage", ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP)) {

			// 定期購読情報を取得.
			using (var api2 = new ApiConnectionBase("account/subscription", "GET", new Dictionary<string,string>(){{"info", "1"}}, "SubscriptionPage", ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP)) {

				// 待機.
				while (api.keepWaiting || api2.keepWaiting) {
					// Both requests were created before this loop and run side by side, so the
					// page waits once, until neither is still in flight.
					yield return null;
				}
				HideLoadingSign();

				// エラー確認.
				if (api.IsError() || api2.IsError()) {
					// If either request fails, the whole page is abandoned and the finishLink and
					// InvalidCoroutine calls at the end are skipped, so ClenaupOnError is the only
					// cleanup on this path.
					ClenaupOnError();
					yield break;
				}

				// 情報の格納.
				UserManager.setIsSubscriber((int)(api.GetJsonData()["is_subscriber"]) == 1);
				// A missing start_time becomes string.Empty, and that empty value is what selects
				// the not-subscribed branch below, so a response without the key renders as
				// unsubscribed.
				var _StartTime = api2.GetJsonData().Contains("start_time") ? (string)(api2.GetJsonData()["start_time"]) : string.Empty;
				var _FinishTime = api2.GetJsonData().Contains("finish_time") ? (string)(api2.GetJsonData()["finish_time"]) : string.Empty;
				var _ImageUrl = api2.GetJsonData().Contains("image_url") ? (string)(api2.GetJsonData()["image_url"]) : string.Empty;
				// Unlike the optional keys above, "tier" is indexed directly with no Contains
				// check; jpy is read through GetInt with the bounds 0 and int.MaxValue.
				var _TierJpy = api2.GetJsonData()["tier"].GetInt("jpy", 0, int.MaxValue);

				// ページ表示の初期化.
				var _PageTransform = transform.FindChild("Mask").FindChild("SubscriptionPage");
				// These child paths must match the page hierarchy; FindChild returns null for a
				// missing name, and the following .gameObject access would then throw.
				var _ScrollView = _PageTransform.FindChild("ScrollView").gameObject;
				var _Content = _PageTransform.FindChild("ScrollView/Content").gameObject;
				var _InfoText = _PageTransform.FindChild("ScrollView/Content/InfoText").gameObject;
				var _NoSubscribedPanel = _PageTransform.FindChild("ScrollView/Content/NoSubscribedPanel").gameObject;
				var _SubscribedPanel = _PageTransform.FindChild("ScrollView/Content/SubscribedPanel").gameObject;

				// 未購読中か、購読中か.
				if (_StartTime == string.Empty) {

					// テキスト.
					_InfoText.GetComponent<Text>().text = "定期購読されていません";
					// An alpha of 100/255 (about 0.39) greys out the black text.
					_InfoText.GetComponent<Text>().color = new Color(0, 0, 0, 100f / 255);
					
					// 未購読パネル表示.
					_NoSubscribedPanel.SetActive(true);
					// The two panels are mutually exclusive: exactly one is active after either
					// branch.
					_SubscribedPanel.SetActive(false);

					// 画像解放.
					TextureManager.Unload(m_NoSubscribedImageHandle);

					// 画像を読み込む.
					var _RawImage = _NoSubscribedPanel.transform.FindChild("InfoImage").GetComponent<RawImage>();
					// The new handle replaces the one released just above, so repeated refreshes
					// reuse this single field for the info image texture.
					m_NoSubscribedImageHandle = TextureManager.Load(ref _RawImage, _ImageUrl);
				} else {

					// テキスト.
					_InfoText.GetComponent<Text>().text = "定期購入を継続中です";
					// Subscribed state is shown in red text.
					_InfoText.GetComponent<Text>().color = new Color(1f, 0f, 0f, 255f);

					// 購読パネル表示.
					_NoSubscribedPanel.SetActive(false);
					_SubscribedPanel.SetActive(true);
					// The panel is stretched to the settings width plus 10 while keeping its own
					// height.
					_SubscribedPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(m_SettingSize.x + 10, _SubscribedPanel.GetComponent<RectTransform>().sizeDelta.y);

					// 説明.
					string _Text = "定期購読は自動更新されます。\n\n定期購読の自動更新を停止したい方は、以下の手順で解除できます。\n\n＜停止手順＞\n1.「Playストア」アプリを起動します。\n2.左上のメニューボタンをタップし、サイドメニューを開きます。\n3.メニュー項目内の「マイアプリ」をタップします。\n4.「定期購読」タブをタップします。\n5.アプリ一覧の中から「マガポケ」をタップします。\n6.「マガポケ」の画面が表示されますので「解約」ボタンをタップします。\n7.解約の手続き案内が表示されますので、案内に従い定期購読の解約を行ってください。";
					var _ContentText = _SubscribedPanel.transform.FindChild("ContentText").gameObject;
					var _ContentTextRectTransform = _ContentText.GetComponent<RectTransform>();
					var _ButtonRectTransform = _SubscribedPanel.transform.FindChild("SettingAppButton").GetComponent<RectTransform>();

					// テキストの設定.
					_ContentText.GetComponent<Text>().text = _Text;
					_SubscribedPanel.transform.FindChild("StartTimeText").GetComponent<Text>().text = _StartTime;
					_SubscribedPanel.transform.FindChild("FinishTimeText").GetComponent<Text>().text = _FinishTime;
					_SubscribedPanel.transform.FindChild("TierYenText").GetComponent<Text>().text = "￥" + _TierJpy;

					// 高さを算出.
					var _Height0 = - _SubscribedPanel.GetComponent<RectTransform>().anchoredPosition.y;
					// The anchored y values are negated because the children sit below their
					// anchors, so their offsets are negative and the negation turns them into
					// downward distances.
					var _Height1 = - _ContentText.GetComponent<RectTransform>().anchoredPosition.y;
					var _Height2 = _ContentText.GetComponent<Text>().preferredHeight;
					var _Height3 = _ButtonRectTransform.sizeDelta.y;
					// Total scroll height is the sum of the stacked pieces. With header 100, panel
					// offset 200, text offset 40, text height 600, the fixed 50 gap, button 80 and
					// m_Stride3 20, it is 100+200+40+600+50+80+20 = 1090.
					var _Height4 = m_HeaderHeight + _Height0 + _Height1 + _Height2 + 50 + _Height3 + m_Stride3; // 最後のマージンを取る.

					// テキスト高さの設定.
					var _ContentTextSize = _ContentText.GetComponent<RectTransform>().sizeDelta;
					// The text box is resized to its preferred height so the whole notice is
					// visible. The button is then placed 50 units below the text's bottom edge,
					// the same 50 counted in the total above.
					_ContentTextRectTransform.sizeDelta = new Vector2(_ContentTextSize.x, _Height2);

					// ボタン位置を再計算
					_ButtonRectTransform.anchoredPosition = new Vector2(_ButtonRectTransform.anchoredPosition.x, _ContentTextRectTransform.anchoredPosition.y - _Height2 - 50);

					// サイズの再計算.
					_Content.GetComponent<RectTransform>().sizeDelta = new Vector2(_Content.GetComponent<RectTransform>().sizeDelta.x, _Height4);
				}

				// スクロールの計算.
				_ScrollView.GetComponent<RectTransform>().sizeDelta = new Vector2(_ScrollView.GetComponent<RectTransform>().sizeDelta.x, m_SettingSize.y);

				// 設定が開けるか.
				Util.CanOpenSettingApp();
				// The settings button path lies inside SubscribedPanel, so it is toggled whichever
				// branch ran, and it is shown only when Util.CanOpenSettingApp reports true.
				_PageTransform.FindChild("ScrollView/Content/SubscribedPanel/SettingAppButton").gameObject.SetActive(Util.CanOpenSettingApp());
			}
		}

		// These three calls run only on the success path; the error branch above exits before
		// reaching them.
		LinkManager.instance.finishLink();
		ModalLoadingSign.Hide(true);
		InvalidCoroutine();
		yield break;
	}

	// 定期購読しますボタンを押す.
	private IEnumerator SubscriptionBuy ()
	{
		// 定期購読画像広告.
		ModalLoadingSign.Show(false, 100);

		// 定期購読できるアイテム数で判別する.
		if (IAPManager.instance.subscriptionAsset.Count > 0) {
			// Only the first entry of subscriptionAsset is offered for purchase. When the list is
			// empty, no purchase starts, and the result checks below read whatever isError and
			// buyResult IAPManager already holds.
			IAPManager.instance.BuyProductID(IAPManager.instance.subscriptionAsset[0].ProductId);

			// 待機.
			while (IAPManager.instance.isActive) {
				// Polling ends once IAPManager clears isActive, after which isError and buyResult
				// are read.
				yield return null;
			}
		}

		// 継続判定.
		InvalidCoroutine();
		// InvalidCoroutine is called here before the results are handled and again at the end, so
		// the coroutine is already marked finished while the result dialogs and follow-up
		// coroutines are set up.
		if (!IAPManager.instance.isError) {

			// 購入結果.
			if (IAPManager.instance.buyResult == IAPManager.BuyResult.SUCCESS) {

				// ソーシャルマネージャーに通知する.
				if (CALLEVEL.NoahManager.instance != null) {
					// The notification is skipped when no NoahManager instance exists.
					CALLEVEL.NoahManager.instance.commitSubscribed();
				}

				// 購入通知.
				var _PointAsset = IAPManager.instance.subscriptionAsset[0];
				// The product id is passed for both of the first two arguments, together with the
				// yen tier of the purchased asset.
				CALLEVEL.FoxManager.sendPurchaseEvent(_PointAsset.ProductId, _PointAsset.ProductId, _PointAsset.Tier.Jpy);
				CALLEVEL.FoxManager.purchaseSubscription(_PointAsset.Tier.Jpy);
				
				// 定期購読画像広告の終了.
				ModalLoadingSign.Hide(true);
				
				// マンガ一覧更新.
				AddTopPageItems();

				// 自動ダウンロード設定.
				if (UserManager.isAutoDownload()) {
					// The dialog is shown only when auto-download is on. The coroutine waits for
					// the user's choice, which IsPushedCancel reads afterwards.
					yield return ShowConfirmDialog("自動ダウンロード設定", "設定がONになっています。\n自動で最新号をダウンロードします。その際大量の通信が発生する場合がございます。OFFにする場合は設定画面にてご変更ください。", "キャンセル", "OK");

					// OKならトップページへ戻る.
					if (!IsPushedCancel()) {
						// Choosing OK leaves the subscription flow and goes back to the top page.
						// Cancel falls through to refreshing the subscription page.
						InvalidCoroutine();

						// トップページのスクロール位置を設定.
						var _TopPageContent = transform.FindChild("Mask").FindChild("TopPage/ScrollView/Content");
						var _Position = _TopPageContent.GetComponent<RectTransform>().anchoredPosition;
						// The top page content is placed at a fixed y of 1160 before the page
						// returns to view.
						_Position = new Vector2(_Position.x, 1160f);
						_TopPageContent.GetComponent<RectTransform>().anchoredPosition = _Position;

						// トップページへ.
						ProcessCoroutine(SubscriptionBackToTop());
						// This exit skips the SubscriptionPage refresh below, because the user is
						// being sent to the top page.
						yield break;
					}
				}

				// ひとつ上の階層に戻る.
				ProcessCoroutine(SubscriptionPage(true));
			} else if (IAPManager.instance.buyResult == IAPManager.BuyResult.FAILURE) {
				// The failure dialog uses Order 102, as does the INIT_FAILED dialog, whose text
				// also asks the user to check the Google account settings.
				ModalLoadingSign.Hide(true);
				SystemDialog.ShowDialogOk(new SystemDialog.DialogOk () {
					Text = "購入処理中にエラーが発生しました\nアプリを再起動し再度お試しください",
					Order = 102
				}); // 102
			} else if (IAPManager.instance.buyResult == IAPManager.BuyResult.INIT_FAILED) {
				// CANCEL only hides the sign. Any buyResult not matched by these branches leaves
				// the modal sign as it is.
				ModalLoadingSign.Hide(true);
				
				// 再試行ダイアログの表示.
				SystemDialog.ShowDialogOk(new SystemDialog.DialogOk () {
					Text = "購入処理中にエラーが発生しました\nGoogleアカウントの設定をご確認の上\nアプリを再起動し再度お試しください",
					Order = 102
				}); // 102
			} else if (IAPManager.instance.buyResult == IAPManager.BuyResult.CANCEL) {
				// 終了.
				ModalLoadingSign.Hide(true);
			}
		}
		else {
			// 定期購読画像広告の終了.
			ModalLoadingSign.Hide(true);
		}

		// 終了.
		InvalidCoroutine();
	}

	// 復元ボタンを押す.
	private IEnumerator SubscriptionRestore ()
	{
		// 終了.
		InvalidCoroutine();
		// Restoring does nothing beyond ending the coroutine.
		yield break;
	}

	// ひとつ上の階層に戻る.
	private IEnumerator SubscriptionBackToTop ()
	{
		// トップページを表示.
		yield return ProcessCoroutine(TopPage(3));

		// コールバックを指定して画面遷移.
		Transition("SubscriptionPage", "TopPage", true, SubscriptionBackToTopTransitionCallback);

		// 終了.
		InvalidCoroutine();
		// The transition starts only after TopPage(3) has been fully processed, and the callback
		// runs once the slide to TopPage is done.
		yield break;
	}

	// 遷移後コールバック.
	private void SubscriptionBackToTopTransitionCallback (string _FromName, string _ToName)
	{
		// ページ.
		var _PageTransform = transform.FindChild("Mask").FindChild("SubscriptionPage");

		// 未購読中か、購読中か.
		var _NoSubscribedPanel = _PageTransform.FindChild ("ScrollView/Content/NoSubscribedPanel").gameObject;
		// The info image is made fully transparent after the page has slid away, so it stays
		// invisible until something sets its color again.
		var _InfoImage = _NoSubscribedPanel.transform.FindChild("InfoImage").GetComponent<RawImage>();
		// Only the alpha changes to 0; the RGB stays white.
		_InfoImage.color = new Color (1f, 1f, 1f, 0);
	}

	// 設定ボタンを押す.
	private IEnumerator SubscriptionGotoSettingApp ()
	{
		// 設定アプリを開く.
		Util.OpenSettingApp();

		// 終了.
		InvalidCoroutine();
		// Opening the settings app is fire-and-forget: the coroutine ends at once and does not
		// wait for the user to return.
		yield break;
	}

	//========== 購入履歴ページ ==========
	private IEnumerator PaymentPage ()
	{
		// ページ.
		var _PageTransform = transform.FindChild("Mask").FindChild("PaymentPage");

		// 上部タブの追加.
		var _Toggles = new GameObject[] {
			_PageTransform.FindChild("SubscriptionToggle").gameObject,
			_PageTransform.FindChild("BuyToggle").gameObject,
			_PageTransform.FindChild("PointToggle").gameObject,
		};
		
		// 生成した上部タブ計3つをホバーさせないための処理(Static設定).
		_Toggles[0].isStatic = true;
		// The three tab GameObjects are flagged static, and the existing comment ties this to
		// stopping hover effects.
		_Toggles[1].isStatic = true;
		_Toggles[2].isStatic = true;
		
		// 一番目はオンにする.
		_Toggles[0].GetComponent<Toggle>().isOn = true;
		// The subscription tab starts selected, matching PaymentSubscription, which this page runs
		// last.
		_Toggles[1].GetComponent<Toggle>().isOn = false;
		_Toggles[2].GetComponent<Toggle>().isOn = false;
		
		// 上部タブをわける.
		float _Width = (m_SettingSize.x - 40) / 3;
		// The tabs split the settings width minus 40 into three equal parts. For a width of 640
		// each tab is 200 wide, and the loop places them at x = -200, 0 and 200.
		var _Size = new Vector2(_Width, _Toggles[0].GetComponent<RectTransform>().sizeDelta.y);
		var _Position = new Vector2(- _Width, _Toggles[0].GetComponent<RectTransform>().anchoredPosition.y);
		// Every tab and its Background, Checkmark and Label children get the same size so the
		// whole strip area responds and lines up.
		for (int i = 0; i < _Toggles.Length; ++i) {
			var _Background = _Toggles[i].transform.FindChild("Background").gameObject;
			var _Checkmark = _Background.transform.FindChild("Checkmark").gameObject;
			var _Label = _Toggles[i].transform.FindChild("Label").gameObject;

			// 移動.
			_Toggles[i].GetComponent<RectTransform>().anchoredPosition = _Position;

			// サイズを広げる.
			_Toggles[i].GetComponent<RectTransform>().sizeDelta = _Size;
			_Background.GetComponent<RectTransform>().sizeDelta = _Size;
			_Checkmark.GetComponent<RectTransform>().sizeDelta = _Size;
			_Label.GetComponent<RectTransform>().sizeDelta = _Size;

			// 次のページへ.
			_Position.x += _Width;
		}

		// ローディングサイン.
		ShowLoadingSign(m_PageMoveDuration, m_SettingSize.x, m_PaymentLoadingSignPositionY, 0f, m_PaymentLoadingSignPositionY);

		// 画面遷移.
		Transition("TopPage", "PaymentPage", false, null);

		// ポイントを取得.
		using (var api = new ApiConnectionBase("account/point", "GET", null, "PaymentPage", ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP)) {
			// Yielding the connection object suspends this coroutine until the request finishes.
			yield return api;
			HideLoadingSign();

			// エラー確認.
			if (api.IsError()) {
				ClenaupOnError();
				// This error exit skips loading the subscription list. On success the account
				// point total is stored in m_AccountPoint before the first tab's data is loaded.
				yield break;
			}

			// ポイントをメモる.
			m_AccountPoint = api.GetJsonData().GetInt("point", 0, int.MaxValue);
		}

		// 定期購読を取得.
		yield return ProcessCoroutine(PaymentSubscription());
	}

	// 定期購読リスト.
	private IEnumerator PaymentSubscription ()
	{
		// スクロール禁止.
		transform.FindChild("Mask/PaymentPage/NoTouch").gameObject.SetActive(true);

		// Googleアナリティクス.
		CALLEVEL.GAManager.instance.sendScreenView("009_set_rireki_teiki");

		// 空っぽを探す.
		ShowLoadingSign(0, 0, m_PaymentLoadingSignPositionY, 0, m_PaymentLoadingSignPositionY);
		// Only the selected tab's scroll view is active. Its label turns white and the other two
		// labels turn red, and PaymentBuy mirrors this pattern.
		transform.FindChild("Mask/PaymentPage/SubscriptionToggle/ScrollView").gameObject.SetActive(true);
		transform.FindChild("Mask/PaymentPage/BuyToggle/ScrollView").gameObject.SetActive(false);
		transform.FindChild("Mask/PaymentPage/PointToggle/ScrollView").gameObject.SetActive(false);
		transform.FindChild("Mask/PaymentPage/SubscriptionToggle/Label").GetComponent<Text>().color = Color.white;
		transform.FindChild("Mask/PaymentPage/BuyToggle/Label").GetComponent<Text>().color = Color.red;
		transform.FindChild("Mask/PaymentPage/PointToggle/Label").GetComponent<Text>().color = Color.red;

		// 定期購読を手に入れる.
		using (var api = new ApiConnectionBase("account/payment/subscription", "GET", null, "PaymentSubscription", ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP)) {
			// The NoTouch blocker stays active while the request is pending and is turned off only
			// after the list is built.
			yield return api;
			HideLoadingSign();

			// エラー確認.
			if (api.IsError()) {
				ClenaupOnError();
				yield break;
			}

			// リスト取り出し.
			var _Subscriptions = api.GetJsonData()["subscriptions"];

			// 取引履歴がない.
			if (_Subscriptions.Count == 0) {
				// An empty list shows a message on the loading sign instead of rows. The old rows
				// are then left as they were, since clearing happens only in the non-empty branch.
				ShowMessageOnLoadingSign("定期購読履歴はありません", "ユーザー登録すれば、アプリを消去したり端末を変更しても読むことができます。\nログインしてから購入しよう！");
			} else {
				// ローディングサイン隠す.
				HideLoadingSign();
				
				// トグル取得.
				var _ToggleTransform = transform.FindChild("Mask/PaymentPage/SubscriptionToggle");

				// スクロールビュー取得.
				var _ScrollTransform = _ToggleTransform.FindChild("ScrollView");

				// 初期化.
				var _ContentTransform = _ToggleTransform.FindChild("ScrollView/Content");
				// Old rows are destroyed before new ones are created. Unity's Destroy takes effect
				// at the end of the frame, so the new rows are added alongside rows that are still
				// being removed.
				foreach (Transform _Transform in _ContentTransform) {
					Destroy(_Transform.gameObject);
				}
				_ScrollTransform.GetComponent<RectTransform>().sizeDelta = new Vector2(_ScrollTransform.GetComponent<RectTransform>().sizeDelta.x, m_SettingSize.y);
				
				// 購読日規定.
				float _x = 0, _y = 0;
				
				// アイテムを作成.
				for (int i = 0; i < _Subscriptions.Count; ++i) {
					// Each row is placed at the running y, which starts at 0 and moves down by one
					// panel height per entry.
					var _Subscription = _Subscriptions[i];
					
					// アイテムを作る.
					var _StartTime = _Subscription.GetString("start_time");
					var _FinishTime = _Subscription.GetString("finish_time");
					var _TierJpy = _Subscription["tier"].GetInt("jpy", 0, int.MaxValue);

					// 時間表示の再計算.
					var _StartDates = _StartTime.Split(' ');
					var _FinishDates = _FinishTime.Split(' ');
					var _StartTimes = _StartDates[1].Split(':');
					var _FinishTimes = _FinishDates[1].Split(':');
					_StartTime = _StartDates[0] + " " + _StartTimes[0] + ":" + _StartTimes[1];
					_FinishTime = _FinishDates[0] + " " + _FinishTimes[0] + ":" + _FinishTimes[1];
					
					// アイテム作成.
					var _PanelTransform = PrefabUtil.Create("prefab/SettingPaymentSubscribedPanel", _ContentTransform);
					Vector2 _PanelSize = _PanelTransform.GetComponent<RectTransform>().sizeDelta;
					
					// 位置予約.
					_PanelTransform.GetComponent<RectTransform>().anchoredPosition = new Vector2(_x, _y);
					// The panel is shortened by 8 while the step below uses the prefab's full
					// height, which leaves an 8-unit gap between rows.
					_PanelTransform.GetComponent<RectTransform>().sizeDelta = new Vector2(m_SettingSize.x + 10, _PanelSize.y - 8);
					_PanelTransform.gameObject.SetActive(true);
					
					// 値設定.
					_PanelTransform.transform.FindChild("Line/StartTimeText").GetComponent<Text>().text = _StartTime;
					_PanelTransform.transform.FindChild("Line/FinishTimeText").GetComponent<Text>().text = _FinishTime;
					_PanelTransform.transform.FindChild("Line/TierYenText").GetComponent<Text>().text = "￥" + _TierJpy;
					
					// 次の座標.
					_y -= _PanelSize.y;
				}

				// Y座標の再計算.
				var _ContentSize = _ContentTransform.GetComponent<RectTransform>().sizeDelta;
				var _ToggleRect = _ToggleTransform.GetComponent<RectTransform>();
				// Content height equals the toggle's downward offset plus its height plus the
				// rows' total height, where _y is negative. With 3 rows of 100, toggle y of -80
				// and toggle height of 60, the height is 80+60+300 = 440.
				_ContentTransform.GetComponent<RectTransform>().sizeDelta = new Vector2(_ContentSize.x, - _ToggleRect.anchoredPosition.y + _ToggleRect.sizeDelta.y - _y);
			}
		}
		
		// The list is done, so scrolling is unblocked only after the link and coroutine are
		// released.
		LinkManager.instance.finishLink ();
		InvalidCoroutine();
		
		// スクロール許可.
		transform.FindChild("Mask/PaymentPage/NoTouch").gameObject.SetActive(false);
	}

	// アイテム購入履歴リスト.
	private IEnumerator PaymentBuy ()
	{
		// スクロール禁止.
		transform.FindChild("Mask/PaymentPage/NoTouch").gameObject.SetActive(true);
		
		// Googleアナリティクス.
		CALLEVEL.GAManager.instance.sendScreenView("009_set_rireki_kounyu");

		// 空っぽを探す.
		ShowLoadingSign(0, 0, m_PaymentLoadingSignPositionY, 0, m_PaymentLoadingSignPositionY);
		// This repeats PaymentSubscription's tab switch with the purchase tab active instead.
		transform.FindChild("Mask/PaymentPage/SubscriptionToggle/ScrollView").gameObject.SetActive(false);
		transform.FindChild("Mask/PaymentPage/BuyToggle/ScrollView").gameObject.SetActive(true);
		transform.FindChild("Mask/PaymentPage/PointToggle/ScrollView").gameObject.SetActive(false);
		transform.FindChild("Mask/PaymentPage/SubscriptionToggle/Label").GetComponent<Text>().color = Color.red;
		transform.FindChild("Mask/PaymentPage/BuyToggle/Label").GetComponent<Text>().color = Color.white;
		transform.FindChild("Mask/PaymentPage/PointToggle/Label").GetComponent<Text>().color = Color.red;
		
		// 購入履歴を手に入れる.
		using (var api = new ApiConnectionBase("account/payment", "GET", null, "PaymentBuy", ApiConnection.RETRY_MODE.NO_RETRY_AND_GOTO_TOP)) {
			yield return api;
			HideLoadingSign();
			
			// エラー確認.
			if (api.IsError()) {
				ClenaupOnError();
				yield break;
			}
			
			// リスト取り出し.
			var _Payments = api.GetJsonData()["payments"];
			
			// 取引履歴がない.
			if (_Payments.Count == 0) {
				ShowMessageOnLoadingSign("購入履歴はありません", "ユーザー登録すれば、アプリを消去したり端末を変更しても読むことができます。\nログインしてから購入しよう！");
			} else {
				// ローディングサイン隠す.
				HideLoadingSign();

				// トグル取得.
				var _ToggleTransform = transform.FindChild("Mask/PaymentPage/BuyToggle");

				// スクロールビュー取得.
				var _ScrollTransform = _ToggleTransform.FindChild("ScrollView");

				// 初期化.
				var _ContentTransform = _ToggleTransform.FindChild("ScrollView/Content");
				foreach (Transform _Transform in _ContentTransform) {
					Destroy(_Transform.gameObject);
				}
				_ScrollTransform.GetComponent<RectTransform>().sizeDelta = new Vector2(_ScrollTransform.GetComponent<RectTransform>().sizeDelta.x, m_SettingSize.y);

				// 購入日規定.
				float _x = 0, _y = 0;

				// 先頭に横線を付ける.
				Transform _LineTransform = PrefabUtil.Create("prefab/SeparateLine", _ContentTransform);
				// A separator is placed one unit above the first row at the top of the list, ahead
				// of the item rows.
				_LineTransform.GetComponent<RectTransform>().anchoredPosition = new Vector2(_x, _y - 1);
				_LineTransform.name = "SeparateLine";

				// アイテムを作成.
				for (int i = 0; i < _Payments.Count; ++i) {
					var _Payment = _Payments[i];

					// 情報.
					var _Date = _Payment.GetString("date");
					var _Name = _Payment.GetString("name");
					// Only the part of date before the first space is kept. The name is passed to
					// TextUtil.trim with a limit of 24 and "…" as the suffix.
					var _TierJpy = _Payment["tier"].GetInt("jpy", 0, int.MaxValue);

					// 時間表示を削除.
					_Date = _Date.Split(' ')[0];

					// テキスト処理.
					_Name = TextUtil.trim(_Name, 24, "…");

					// アイテム作成.
					var _ItemTransform = PrefabUtil.Create("prefab/SettingsPaymentItem", _ContentTransform);
					// This list steps by the row size after it has been shortened by 8, unlike the
					// subscription list, which steps by the full prefab height.
					Vector2 _Size = _ItemTransform.GetComponent<RectTransform>().sizeDelta;

					// 位置.
					_ItemTransform.GetComponent<RectTransform>().anchoredPosition = new Vector2(_x, _y);
					_ItemTransform.GetComponent<RectTransform>().sizeDelta = new Vector2(_Size.x, _Size.y - 8);
					_ItemTransform.name = "Item_" + i;

					// 値設定.
					_ItemTransform.FindChild("DateText").GetComponent<Text>().text = _Date;
					_ItemTransform.FindChild("NameText").GetComponent<Text>().text = _Name;
					// Row names are numbered Item_0, Item_1 and so on in list order.
					_ItemTransform.FindChild("PriceText").GetComponent<Text>().text = "¥" + _TierJpy;

					// 次の座標.
					_y -= _ItemTransform.GetComponent<RectTransform>().sizeDelta.y;
				}

				// Y座標の再計算.
				var _ContentSize = _ContentTransform.GetComponent<RectTransform>().sizeDelta;
				var _ToggleRect = _ToggleTransform.GetComponent<RectTransform>();
				// Content height is computed the same way as for the subscription list.
				_ContentTransform.GetComponent<RectTransform>().sizeDelta = new Vector2(_ContentSize.x, - _ToggleRect.anchoredPosition.y + _ToggleRect.sizeDelta.y - _y);
			}
		}

		LinkManager.instance.finishLink ();
		InvalidCoroutine();
		
		// スクロール許可.
		transform.FindChild("Mask/PaymentPage/NoTouch").gameObject.SetActive(false);
	}
}
