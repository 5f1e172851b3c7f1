/*
 * Runs the slide-in settings screen as a partial MonoBehaviour. Start sizes the panel, the Mask
 * and every page to the SettingsCanvas, hides all pages, wires the confirm dialog and builds the
 * top page. SettingsOpen slides the panel up and, once the slide ends, opens the sub-page that
 * matches LinkManager's current scene by calling PushButton. Pages move sideways through
 * Transition, which holds m_Transition true while the tween runs. Each user action runs as one
 * coroutine tracked in m_ProcessCoroutine: ProcessCoroutine sets it, InvalidCoroutine clears it,
 * and input stays blocked until it is cleared.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;
using DG.Tweening;

public partial class Settings : MonoBehaviour
{
	// 設定画面ベースサイズ
	const float m_HeaderHeight = 88.0f;
	/// <summary>
	/// Row heights for the ButtonDesc list: 150 for item rows, 60 for spacer rows, 100 for
	/// description rows. m_Stride3 is also the dialog button height and the base header height in
	/// ShowWeb.
	/// </summary>
	const float m_Stride1 = 150.0f;
	const float m_Stride2 = 60.0f;
	const float m_Stride3 = 100.0f;
	/// <summary>
	/// DOTween durations in seconds: the vertical open/close slide of the whole panel and the
	/// horizontal slide between pages.
	/// </summary>
	const float m_SettingsMoveDuration = 0.35f;						// 設定画面スライドのDuration
	const float m_PageMoveDuration = 0.25f;							// ページ遷移のDuration
	const float m_PaymentLoadingSignPositionY = -150.0f;				// ロード中の表示機構のY座標

	// Content文字サイズ
	const int m_BaseFontSize = 50;
	const int m_ContentFontSize = 45;
	const int m_DescFontSize = 38;

	// スレッドストレージ
	private GaltaZa.ThreadStorage threadStorage = null;


	//設定画面サイズ
	private Vector2 m_SettingSize;

	// プッシュ通知
	private int m_ReceiveNoticeId = -1;
	private int m_ReceiveNoticePoint = 0;
	private int m_AccountPoint = 0;

	// ロード中の表示機構
	private GameObject m_LoadingSign;

	// Notifyページ
	private GameObject m_NotifyCountCircle;
	private GameObject m_NotifyCountText;
	private List<NotifyDesc> m_NotifyDescs = new List<NotifyDesc>();
	private List<UserDesc> m_UserDescs = new List<UserDesc>();
	private List<DataDesc> m_DataDescs = new List<DataDesc>();
	private List<HelpDesc> m_HelpDescs = new List<HelpDesc>();
	/// <summary>
	/// Set by Transition to the name of the page being left.
	/// </summary>
	private string m_PreviousPageName;

	/// <summary>
	/// The one action coroutine in flight. While it is non-null, PushButton ignores every button
	/// and SettingsOpen waits. Every coroutine started through ProcessCoroutine must reach
	/// InvalidCoroutine on each exit path, or input stays locked. ShowWeb does this on both its
	/// timeout path and its success path.
	/// </summary>
	private IEnumerator m_ProcessCoroutine = null;


	// ConfirmDialog
	private bool m_ConfirmOkButton = false;
	/// <summary>
	/// True from the start of a Transition until its source-page tween completes. PushButton
	/// returns early while it is set.
	/// </summary>
	private bool m_Transition = false;
	public GameObject m_Dialog;

	// プロフィールページ
	private Transform m_ProfileCarouselTransform;
	private int m_ProfileIndex;
	private int m_GenderIndex;
	private int m_BirthYearIndex = Int32.MaxValue;
	private bool m_IsGenderSelect;
	private bool m_IsBirthYearSelect = false;
	/// <summary>
	/// 12 indexes "東京" in m_Prefectures (0 is "北海道", counting down the array).
	/// </summary>
	private int m_PrefectureIndex = 12;
	private int m_JobIndex;


	/// <summary>
	/// Holds whether the side menu was active when the settings screen opened, so SettingsClose can
	/// restore that state.
	/// </summary>
	private bool m_VisibleSideMenu = false;

	// 非定期購読の購読状況
	private ulong m_NoSubscribedImageHandle;
	// Setup TopPage済み
	private bool m_SetupedTop = false;

	/// <summary>
	/// 設置する項目
	/// </summary>
	private List<ButtonDesc> m_ButtonDescs = new List<ButtonDesc>()
	{
		new ButtonDesc(BUTTON.INVALID, 0, string.Empty, m_Stride2, 0),
		new ButtonDesc(BUTTON.NOTIFY, 2, "運営からのお知らせ", m_Stride1, 0),
		new ButtonDesc(BUTTON.INQUIRY, 1, "お問い合わせ/ご意見・ご要望", m_Stride1, 0),
		new ButtonDesc(BUTTON.INQUIRY_ID, 5, "お問い合わせID", m_Stride1, 0),
		new ButtonDesc(BUTTON.INVALID, 0, string.Empty, 0.0f, 0),
		new ButtonDesc(BUTTON.INVALID, 4, "タップでコピーして、お問い合わせ時にIDをご連絡ください", m_Stride3, 0),
		new ButtonDesc(BUTTON.INVALID, 6, string.Empty, m_Stride2, 0),
		new ButtonDesc(BUTTON.SUBSCRIPTION, 1, "定期購読", m_Stride1, 0),
		new ButtonDesc(BUTTON.PAYMENT, 1, "課金履歴", m_Stride1, 0),
		new ButtonDesc(BUTTON.POINT_INFO, 1, "ポイント内訳", m_Stride1, 0),
		new ButtonDesc(BUTTON.INVALID, 0, string.Empty, m_Stride2, 0),
		new ButtonDesc(BUTTON.REGISTRATION, 1, "ユーザー登録", m_Stride1, 0),
		new ButtonDesc(BUTTON.PROFILE, 1, "プロフィール", m_Stride1, 0),
		new ButtonDesc(BUTTON.INVALID, 0, string.Empty, m_Stride2, 0),
		new ButtonDesc(BUTTON.PUSH_NOTIFICATION, 1, "プッシュ通知", m_Stride1, 0),
		new ButtonDesc(BUTTON.DATA_CLEAR, 1, "データ削除", m_Stride1, 0),
		new ButtonDesc(BUTTON.INVALID, 0, string.Empty, m_Stride2, 0),
		new ButtonDesc(BUTTON.HELP, 1, "ヘルプ", m_Stride1, 0),
		new ButtonDesc(BUTTON.INVALID, 0, string.Empty, m_Stride2, 0),
		new ButtonDesc(BUTTON.TERM_OF_SERVICE, 1, "利用規約", m_Stride1, 0),
		new ButtonDesc(BUTTON.PRIVACY, 1, "プライバシーポリシー", m_Stride1, 0),
		new ButtonDesc(BUTTON.TRADING_INFO, 1, "特定商取引法に基づく表記", m_Stride1, 0),
		new ButtonDesc(BUTTON.SETTLEMENT_INFO, 1, "資金決済法に基づく表記", m_Stride1, 0),
		new ButtonDesc(BUTTON.INVALID, 0, string.Empty, m_Stride2, 0)
	};

	string[] m_Genders = new string[]{
		"男性",
		"女性",
	};

	string[] m_Jobs = new string[]{
		"社会人・公務員",
		"契約社員・派遣社員",
		"自営業",
		"専門職",
		"専業主婦",
		"パート・アルバイト",
		"高校生",
		"大学生・専門学校等",
		"その他",
	};

	string[] m_Prefectures = new string[] {
		"北海道",
		"青森",
		"岩手",
		"宮城",
		"秋田",
		"山形",
		"福島",
		"茨城",
		"栃木",
		"群馬", 
		"埼玉",
		"千葉",
		"東京",
		"神奈川",
		"新潟",
		"富山",
		"石川",
		"福井",
		"山梨",
		"長野",
		"岐阜",
		"静岡",
		"愛知",
		"三重",
		"滋賀",
		"京都",
		"大阪",
		"兵庫",
		"奈良",
		"和歌山",
		"鳥取",
		"島根",
		"岡山",
		"広島",
		"山口",
		"徳島",
		"香川",
		"愛媛",
		"高知",
		"福岡",
		"佐賀",
		"長崎",
		"熊本",
		"大分",
		"宮崎",
		"鹿児島",
		"沖縄",
	};

	/// <summary>
	/// Creates the LoadingSign prefab under Mask before Start runs, so m_LoadingSign exists before
	/// any loading helper can touch it.
	/// </summary>
	void Awake()
	{
		this.threadStorage = null;

		//LoadingSign
		m_LoadingSign = PrefabUtil.Create("prefab/LoadingSign", this.transform.FindChild("Mask")).gameObject;
	}

	/// <summary>
	/// Yields one frame, then copies the SettingsCanvas size onto the panel, the Mask and each
	/// page. Each page therefore spans exactly one screen, and m_SettingSize.x is the full-width
	/// slide distance Transition uses.
	/// </summary>
	IEnumerator Start()
	{
		yield return null;

		RectTransform _CanvasRectTransform = GameObject.Find("SettingsCanvas").GetComponent<RectTransform>();
		GameObject _Mask = this.transform.FindChild("Mask").gameObject;

		float _StatusHeight = 0;		// 高さ補正

		m_SettingSize = _CanvasRectTransform.sizeDelta;
		this.GetComponent<RectTransform>().sizeDelta = _CanvasRectTransform.sizeDelta;
		_Mask.GetComponent<RectTransform>().sizeDelta = _CanvasRectTransform.sizeDelta;
		// The header line is 10 units wider than the screen and 1 unit high.
		_Mask.transform.FindChild("HeaderLine").GetComponent<RectTransform>().sizeDelta = new Vector2(m_SettingSize.x + 10.0f, 1.0f);

		bool _EnableSwitches = true;
		// The auto-download rows are added only for subscribers. AddTopPageItems guards against
		// inserting them twice.
		if (UserManager.getIsSubscriber() && _EnableSwitches) {
			AddTopPageItems();
		}

		//tweensettings(初期位置に置くための)
		string[] _InvisiblePages = new string[] { "TopPage", "NotifyPage", "NotifyInfo", "SubscriptionPage", "SubscriptionAbout", "PaymentPage", "PointInfoPage", "RegistrationPage", "RegistrationLogin", "RegistrationForgetPassword", "RegistrationPrivacyPolicy", "RegistrationChangeMailAddress", "RegistrationChangePassword", "ProfilePage", "PushNotificationPage", "DataClearPage", "HelpPage", "TermOfServicePage", "PrivacyPolicyPage", "TradingLawPage", "SettlementLowPage", "AboutPage" };
		// Every listed name must exist under Mask, because .gameObject is read with no null check.
		// Pages start inactive; Transition activates the destination page when it is shown.
		for (int i = 0; i < _InvisiblePages.Length; i++) {
			GameObject _Page = _Mask.transform.FindChild(_InvisiblePages[i]).gameObject;
			_Page.SetActive(false);
			_Page.GetComponent<RectTransform>().sizeDelta = m_SettingSize;
		}

		//ConfirmDialog
		m_Dialog = this.transform.FindChild("Dialog").gameObject;
		// Dialog buttons report through PushConfirmDialogButton, which stores the choice that
		// IsPushedCancel later reads.
		m_Dialog.GetComponent<Dialog>().m_PushButtonCallback = PushConfirmDialogButton;
		GameObject _BgImage = m_Dialog.transform.FindChild("BgImage").gameObject;
		RectTransform _BgImageRectTransfrom = _BgImage.GetComponent<RectTransform>();
		_BgImageRectTransfrom.sizeDelta = _CanvasRectTransform.sizeDelta;
		_BgImageRectTransfrom.anchoredPosition = new Vector2(0, _StatusHeight);

		// Builds the top page, then parks the panel 100000 units up, off-screen. SettingsOpen
		// later snaps it to one screen height below and slides it into place.
		ProcessCoroutine(TopPage(0));
		this.GetComponent<RectTransform>().anchoredPosition = new Vector2(0.0f, 100000.0f);
	}

	void OnApplicationPause(bool isPause)
	{
		if (!isPause) {
		}
	}

	void OnDestroy()
	{
		if (this.threadStorage != null) {
			this.threadStorage.End();
			this.threadStorage = null;
		}
	}

	//設定画面オープン
	public void ExecSettingsOpen()
	{
		// Fire-and-forget entry point for callers that cannot start a coroutine themselves.
		StartCoroutine(SettingsOpen());
	}

	public IEnumerator SettingsOpen()
	{
		// Waits for any running action to clear m_ProcessCoroutine. Otherwise ProcessCoroutine
		// below would overwrite the tracked reference while that action is still running.
		while (m_ProcessCoroutine != null) { yield return null; }

		// Close deactivates the GameObject, so reopening it first reactivates it and waits one
		// frame before touching layout.
		if (!this.gameObject.activeSelf) {
			this.gameObject.SetActive(true);
			yield return null;
		}

		LinkManager.instance.SetEnableExternalControlBackKey(true);

		if (!m_SetupedTop) {
			// 未セットアップ時
			ProcessCoroutine(TopPage(0));
		} else {
			// 設定画面を開いた時にはスムースにトップページに遷移
			ProcessCoroutine(TopPage(3));
		}

		// Sets the settings canvas sort order to the value of m_BaseFontSize (50). The canvases
		// are then rebuilt at once, so the change applies before the slide starts.
		GameObject.Find ("/Main Camera/SettingsCanvas").GetComponent<Canvas> ().sortingOrder = m_BaseFontSize;
		Canvas.ForceUpdateCanvases ();

		// Starts one full height below the screen and slides to 0. Deep-link routing runs only in
		// OnComplete, 0.35 s later, and still goes through every PushButton guard.
		this.GetComponent<RectTransform>().anchoredPosition = new Vector2(0.0f, -m_SettingSize.y);
		this.GetComponent<RectTransform>().DOAnchorPosY(0.0f, m_SettingsMoveDuration, false).SetEase(Ease.InOutExpo).OnComplete(
			delegate () {
				LinkManager.Scene _Scene = LinkManager.instance.getScene();
				if (_Scene == LinkManager.Scene.NONE) {
					// NONEの場合は、その前に何の画面だったかを調べる
					_Scene = LinkManager.instance.getNowScene();
				}
				// Maps the settings scene to a button. SETTING_REGISTER and SETTING_LOGIN both
				// open registration, and SETTING_ABOUT and SETTING_LICENSE both open About. Any
				// other scene leaves the top page showing.
				switch (_Scene) {			
				case LinkManager.Scene.SETTING_NOTICE:	//運営からのお知らせページ
					PushButton((int)BUTTON.NOTIFY);
					break;
				case LinkManager.Scene.SETTING_SUBSCRIPTION:	//定期購読ページ
					PushButton((int)BUTTON.SUBSCRIPTION);
					break;
				case LinkManager.Scene.SETTING_PAYMENT:	//課金履歴ページ
					PushButton((int)BUTTON.PAYMENT);
					break;
				case LinkManager.Scene.SETTING_REGISTER:	//ユーザー登録ページ
				case LinkManager.Scene.SETTING_LOGIN:	//ユーザー登録ページ
					PushButton((int)BUTTON.REGISTRATION);
					break;
				case LinkManager.Scene.SETTING_PROFILE:	//プロフィールページ
					PushButton((int)BUTTON.PROFILE);
					break;
				case LinkManager.Scene.SETTING_PUSH_NOTIFICATION:	//プッシュ通知ページ
					PushButton((int)BUTTON.PUSH_NOTIFICATION);
					break;
				case LinkManager.Scene.SETTING_DATA_MANAGEMENT:	//データ削除ページ
					PushButton((int)BUTTON.DATA_CLEAR);
					break;
				case LinkManager.Scene.SETTING_HELP:	//ヘルプページ
					PushButton((int)BUTTON.HELP);
					break;
				case LinkManager.Scene.SETTING_PRIVACY:	//プライバシーポリシーページ
					PushButton((int)BUTTON.PRIVACY);
					break;
				case LinkManager.Scene.SETTING_RULE:	//特定商取引法に基づく表記ページ
					PushButton((int)BUTTON.TRADING_INFO);
					break;
				case LinkManager.Scene.SETTING_TRANSACTION:	//資金決済法に基づく表記ページ
					PushButton((int)BUTTON.SETTLEMENT_INFO);
					break;
				case LinkManager.Scene.SETTING_ABOUT:	//about_appページ（このアプリについてページ）
				case LinkManager.Scene.SETTING_LICENSE:	//LICENSEページ（ライセンスページ）
					PushButton((int)BUTTON.ABOUT);
					break;
				case LinkManager.Scene.SETTING_POINT:	//ポイント内訳
					PushButton((int)BUTTON.POINT_INFO);
					break;
				case LinkManager.Scene.SETTING_TERMS:	//利用規約
					PushButton((int)BUTTON.TERM_OF_SERVICE);
					break;
				}
			}
		);

		// Records the side menu's visibility before hiding it; SettingsClose reapplies it.
		m_VisibleSideMenu = LinkManager.instance.findOrCreatePrefab<SideMenuFragment>(LinkManager.Scene.MAGAZINE_SIDE_MENU).gameObject.activeSelf;
		LinkManager.instance.findOrCreatePrefab<SideMenuFragment>(LinkManager.Scene.MAGAZINE_SIDE_MENU).gameObject.SetActive(false);

		// Hides the activity from getOldScene. It then deletes the scene GetBeforeScene(false, 1)
		// returns, unless that is NONE.
		LinkManager.instance.hideActivity(LinkManager.instance.getOldScene());
		LinkManager.Scene _RetScene = LinkManager.instance.GetBeforeScene(false, 1);
		if (_RetScene != LinkManager.Scene.NONE) {
			LinkManager.instance.deleteActivity(_RetScene);
		}

		// Only drops the tracking reference. The TopPage coroutine started above keeps running,
		// but it no longer blocks PushButton.
		InvalidCoroutine();
		ModalLoadingSign.Hide(true);

		// Hides the text field Unity shows above the on-screen keyboard.
		TouchScreenKeyboard.hideInput = true;

		// Scrolls the top page's content back to its start. The null check skips this if the path
		// is missing.
		Transform _TopPageContent = this.transform.FindChild("Mask").FindChild("TopPage/ScrollView/Content");
		if (_TopPageContent != null) {
			_TopPageContent.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
		}
	}

	//設定画面クローズ
	public void Close(bool isAnim = false)
	{
		// Releases the non-subscriber image and zeroes the handle.
		TextureManager.Unload(m_NoSubscribedImageHandle, true);
		m_NoSubscribedImageHandle = 0;

		GameObject.Find ("/Main Camera/SettingsCanvas").GetComponent<Canvas> ().sortingOrder = m_BaseFontSize;
		Canvas.ForceUpdateCanvases ();

		// Animated close slides down and deactivates in OnComplete. The instant path kills running
		// tweens first, so a pending slide cannot move the panel again. DestroyObjects runs right
		// away in both cases, before an animated slide ends.
		if (isAnim) {
			this.GetComponent<RectTransform>().DOAnchorPosY(-m_SettingSize.y, m_SettingsMoveDuration, false).SetEase(Ease.InExpo).OnComplete(
				delegate() {
					this.gameObject.SetActive(false);
				}
			);
		} else {
			this.GetComponent<RectTransform>().DOKill(false);
			this.GetComponent<RectTransform>().SetAnchoredPositionY(-m_SettingSize.y);
			this.gameObject.SetActive(false);
		}

    DestroyObjects();
	}

	/// <summary>
	/// Order matters: back-key control is released, the current activity is ended, and the previous
	/// scene descriptor is re-executed. Then the side menu is restored, the panel slides out, and
	/// the link is finished.
	/// </summary>
	private void SettingsClose()
	{
		LinkManager.instance.SetEnableExternalControlBackKey(false);

		LinkManager.instance.SetActivityEnd(false, false);
		LinkManager.instance.ReExecActivity(LinkManager.instance.GetBeforeSceneDesc(false, 1), true, true);

		LinkManager.instance.findOrCreatePrefab<SideMenuFragment>(LinkManager.Scene.MAGAZINE_SIDE_MENU).gameObject.SetActive(m_VisibleSideMenu);

		Close(true);
		LinkManager.instance.finishLink();
	}

	/// <summary>
	/// 遷移処理
	/// </summary>
	/// <param name="_FromName">遷移元コンポーネント</param>
	/// <param name="_ToName">遷移先コンポーネント</param>
	/// <param name="bBack">Swipe方向</param>
	public void Transition(string _FromName, string _ToName, bool bBack = false, TransitionCallback _Callback = null)
	{
		// Forward: the destination is placed at +width, the source slides to -width, and the
		// destination slides to 0. Back: the source slides to +width and the destination slides
		// from where it was left. For a width of 1080, forward from TopPage moves TopPage 0→-1080
		// and the new page 1080→0; back reverses this. The callback runs after the source is
		// deactivated and m_Transition cleared. The analytics screen view is sent at once for the
		// destination.
		m_Transition = true;
		m_PreviousPageName = _FromName;

		Transform _FromPageTransform = this.transform.FindChild("Mask").FindChild(_FromName);
		Transform _ToPageTransform = this.transform.FindChild("Mask").FindChild(_ToName);
		_ToPageTransform.gameObject.SetActive(true);
		if (bBack) {
			_FromPageTransform.GetComponent<RectTransform>().DOAnchorPosX(m_SettingSize.x, m_PageMoveDuration, false).SetEase(Ease.InOutExpo).OnComplete(
				delegate() {
					_FromPageTransform.gameObject.SetActive(false);
					m_Transition = false;
					if (_Callback != null) {
						_Callback(_FromName, _ToName);
					}
				}
			);
			_ToPageTransform.GetComponent<RectTransform>().DOAnchorPosX(0.0f, m_PageMoveDuration, false).SetEase(Ease.InOutExpo);
		} else {
			_ToPageTransform.GetComponent<RectTransform>().anchoredPosition = new Vector2(m_SettingSize.x, 0.0f);
			_FromPageTransform.GetComponent<RectTransform>().DOAnchorPosX(-m_SettingSize.x, m_PageMoveDuration, false).SetEase(Ease.InOutExpo).OnComplete(
				delegate() {
					_FromPageTransform.gameObject.SetActive(false);
					m_Transition = false;
					if (_Callback != null) {
						_Callback(_FromName, _ToName);
					}
				}
			);
			_ToPageTransform.GetComponent<RectTransform>().DOAnchorPosX(0.0f, m_PageMoveDuration, false).SetEase(Ease.InOutExpo);
		}

		//Google Analytics
		SendGoogleAnalyticsViewScene(_ToName);
	}

	/// <summary>
	/// ロード中の表示機構表示
	/// </summary>
	private void ShowLoadingSign(float _Duration = 0f, float x1 = 0f, float y1 = 0f, float x2 = 0f, float y2 = 0f)
	{
		// The sign sits 70 units below the given points and is 70 units shorter than the screen.
		// It tweens from (x1, y1-70) to (x2, y2-70); with the default zero duration it simply
		// lands at the end point. Each call resets it to indicator mode.
		float _Height = 70.0f;

		Vector2 _Size = new Vector2(m_SettingSize.x, m_SettingSize.y-_Height);
		m_LoadingSign.SetActive(true);
		m_LoadingSign.GetComponent<RectTransform>().sizeDelta = _Size;
		m_LoadingSign.GetComponent<RectTransform>().anchoredPosition = new Vector2(x1, y1 - _Height);
		m_LoadingSign.GetComponent<RectTransform>().DOAnchorPos(new Vector2(x2, y2 - _Height), _Duration, false).SetEase(Ease.InOutExpo);
		m_LoadingSign.transform.FindChild("Indicator").gameObject.SetActive(true);
		m_LoadingSign.transform.FindChild("Text").GetComponent<Text>().text = "読み込み中...";
		m_LoadingSign.transform.FindChild("InfoText").gameObject.SetActive(false);
	}

	/// <summary>
	/// ロード中の表示機構非表示
	/// </summary>
	private void HideLoadingSign()
	{
		m_LoadingSign.SetActive(false);
	}

	/// <summary>
	/// ロード中の表示機構との表示言語車してメッセージを表示
	/// </summary>
	private void ShowMessageOnLoadingSign(string _Message, string _InfoText="")
	{
		// Switches the visible sign to message mode: indicator hidden, info text shown. Its
		// position is left as it is.
		m_LoadingSign.SetActive(true);
		m_LoadingSign.transform.FindChild("Indicator").gameObject.SetActive(false);
		m_LoadingSign.transform.FindChild("Text").GetComponent<Text>().text = _Message;
		m_LoadingSign.transform.FindChild("InfoText").gameObject.SetActive(true);
		m_LoadingSign.transform.FindChild("InfoText").GetComponent<Text>().text = _InfoText;
	}

	/// <summary>
	/// メッセージ表示状態から非表示にする（遷移アニメ）
	/// </summary>
	private void HideMessageOnLoadingSign()
	{
		// Slides the sign one screen width to the right at its current y, then deactivates it in
		// OnMessageMoved.
		m_LoadingSign.GetComponent<RectTransform>().DOAnchorPos(new Vector2(m_SettingSize.x, m_LoadingSign.GetComponent<RectTransform>().anchoredPosition.y), m_PageMoveDuration, false).SetEase(Ease.InOutExpo).OnComplete(OnMessageMoved);
	}

	private void OnMessageMoved()
	{
		HideLoadingSign();
	}

	/// <summary>
	/// ロード中の表示機構表示アニメ中かどうか
	/// </summary>
	private bool IsAnimateLoadingSign()
	{
		// PushButton refuses input while this returns true.
		return DOTween.IsTweening(m_LoadingSign);
	}

	/// <summary>
	/// 汎用的なエラー処理
	/// </summary>
	public void
	ClenaupOnError()
	{
		// Closes the side menu with NORMAL_DELETE, hides the loading sign and unlocks button
		// input.
		LinkManager.instance.findOrCreatePrefab<SideMenuFragment>(LinkManager.Scene.MAGAZINE_SIDE_MENU).OnClickMenuClose(SideMenuFragment.SceneCloseType.NORMAL_DELETE);
		this.HideLoadingSign();
		this.InvalidCoroutine();
	}

	/// <summary>
	/// 確認ダイアログ表示
	/// </summary>
	public WaitForDialog
	ShowConfirmDialog(string Title, string Content, string Button1, string Button2="")
	{
		// ボタン配置
		if (Button2 != string.Empty) {
			//ボタン２つ
			m_Dialog.transform.FindChild("CancelButton").gameObject.SetActive(true);
			// Two buttons: Cancel is shown and OK sits at x 200 with width 400. One button: Cancel
			// is hidden and OK is centred with width 800. The title row is hidden when Title is
			// empty.
			m_Dialog.transform.FindChild("OkButton").gameObject.SetActive(true);
			m_Dialog.transform.FindChild("OkButton").GetComponent<RectTransform>().SetAnchoredPosition(200.0f, -250.0f);
			m_Dialog.transform.FindChild("OkButton").GetComponent<RectTransform>().SetSizeDelta(400.0f, m_Stride3);
		} else {
			//ボタン１つのみ
			m_Dialog.transform.FindChild("CancelButton").gameObject.SetActive(false);
			m_Dialog.transform.FindChild("OkButton").gameObject.SetActive(true);
			m_Dialog.transform.FindChild("OkButton").GetComponent<RectTransform>().SetAnchoredPosition(0.0f, -250.0f);
			m_Dialog.transform.FindChild("OkButton").GetComponent<RectTransform>().SetSizeDelta(800.0f, m_Stride3);
		}

		// タイトルと文章設定
		m_Dialog.SetActive(true);
		m_Dialog.GetComponent<RectTransform>().anchoredPosition = new Vector2(0.0f, 300.0f);
		m_Dialog.transform.FindChild("TitleText").gameObject.SetActive(Title != string.Empty);
		m_Dialog.transform.FindChild("TitleText").GetComponent<Text>().text = Title;
		m_Dialog.transform.FindChild("ContentText").GetComponent<Text>().text = Content;
		m_Dialog.transform.FindChild("ContentText").GetComponent<RectTransform>().SetSizeDeltaY(300.0f);

		return new WaitForDialog(false);
	}

	/// <summary>
	/// ボタンなしのダイアログ表示
	/// </summary>
	private void ShowDialog(string Title, string Content)
	{
		// Passing two empty strings hides the dialog. This dialog has no buttons, so the callback
		// never fires and the caller must hide it this way.
		if (Title == string.Empty && Content == string.Empty) {
			m_Dialog.SetActive(false);
			return;
		}

		m_Dialog.SetActive(true);
		m_Dialog.GetComponent<RectTransform>().SetAnchoredPosition(0.0f, 300.0f);
		m_Dialog.transform.FindChild("CancelButton").gameObject.SetActive(false);
		m_Dialog.transform.FindChild("OkButton").gameObject.SetActive(false);
		m_Dialog.transform.FindChild("TitleText").gameObject.SetActive(Title != string.Empty);
		m_Dialog.transform.FindChild("TitleText").GetComponent<Text>().text = Title;
		m_Dialog.transform.FindChild("ContentText").GetComponent<Text>().text = Content;
		m_Dialog.transform.FindChild("ContentText").GetComponent<RectTransform>().SetSizeDeltaY(400.0f);
	}

	public void PushConfirmDialogButton(bool _Button)
	{
		// true means OK. IsPushedCancel reports any false value as cancel, including the initial
		// one.
		m_ConfirmOkButton = _Button;
	}
	private bool IsPushedCancel()
	{
		return !m_ConfirmOkButton;
	}

	/// <summary>
	/// Web表示
	/// </summary>
	private IEnumerator ShowWeb(string _Url, string _FromPage, string _ToPage)
	{
		// 読み込み開始
		ModalLoadingSign.Show(true, 100);

		// The first call adds and initialises the WebViewObject, ignoring its messages, and leaves
		// it hidden at zero size. Later calls reuse the same component.
		GameObject _WebViewGameObject = this.transform.FindChild("WebViewObject").gameObject;
		WebViewObject _WebViewObject = _WebViewGameObject.GetComponent<WebViewObject>();
		if (_WebViewObject == null) {
			_WebViewObject = _WebViewGameObject.AddComponent<WebViewObject>();
			_WebViewObject.Init(
				(msg) => {
				}, false, true
				);
			_WebViewObject.SetVisibility(false);
			_WebViewObject.gameObject.SetActive(false);
			_WebViewObject.SetCenterPositionWithScale(new Vector2(0.0f, 0.0f), new Vector2(0.0f, 0.0f));
		}

		// Screen width is scaled against 1080 and doubled. For a 1080-wide screen the scale is
		// 2.0, and the header is clamp(100*2 - statusBar, 50, 300). With a 60-unit status bar that
		// gives 140, and the view fills Screen.height - 140 below it.
		float _AspectScale = (float)Screen.width / 1080.0f;
		float _BaseScale = 2.0f;
		float _Scale = _BaseScale * _AspectScale;

		// ヘッダ高さ
		float _HeaderHeight = Mathf.Clamp((m_Stride3 * _Scale) - Util.getStatusBarHeight(), 50.0f, 300.0f);
		// Webビューのサイズ指定（ヘッダより下でセットする
		float _Width = Screen.width;
		float _Height = Screen.height - _HeaderHeight;

		_WebViewObject.SetCenterPositionWithScale(new Vector2(0.0f, _HeaderHeight), new Vector2(_Width, _Height));

		_WebViewObject.SetVisibility(false); // これを有効にすると、描画されなくなる
		_WebViewObject.gameObject.SetActive(true);
		// The relative path such as "privacy" becomes a full URL through GenerateWebviewUrl before
		// loading.
		_Url = NetworkRequest.Api.GenerateWebviewUrl(_Url);
		_WebViewObject.LoadURL(_Url);


		// 待機処理を入れないと、表示されず、非表示の場合その後ずっと表示されないので、コメントを解除しないように！
		yield return new WaitForSeconds(0.5f);

		//Webの読み込み完了するまで待機
		WaitForWebViewLoad _WaitForWebViewLoad = new WaitForWebViewLoad(_WebViewObject, 20.0f);
		yield return _WaitForWebViewLoad;

		//タイムアウト
		ModalLoadingSign.Hide(true);
		// On timeout, the view is hidden and input unlocked without any page change, so the user
		// stays on _FromPage.
		if (_WaitForWebViewLoad.m_TimeoutSeconds <= 0.0f) {
			_WebViewObject.gameObject.SetActive(false);
			InvalidCoroutine();
			yield break;
		}

		// On success the view is shown and slid in, the link is finished and input unlocked. The
		// header line is hidden while the web page is up; HideWeb turns it back on.
		_WebViewObject.SetVisibility(true);
		Transition(_FromPage, _ToPage, false);
		LinkManager.instance.finishLink();
		ModalLoadingSign.Hide();

		InvalidCoroutine();

		this.transform.FindChild("Mask/HeaderLine").gameObject.SetActive(false);
	}

	/// <summary>
	/// Web非表示
	/// </summary>
	private IEnumerator HideWeb(string _FromPage, string _ToPage)
	{
		// Reverses ShowWeb: restores the header line, hides the view, slides back and unlocks
		// input. It has no yield before its end, so the whole body runs inside StartCoroutine.
		this.transform.FindChild("Mask/HeaderLine").gameObject.SetActive(true);

		GameObject _WebViewGameObject = this.transform.FindChild("WebViewObject").gameObject;
		WebViewObject _WebViewObject = _WebViewGameObject.GetComponent<WebViewObject>();
		_WebViewObject.SetVisibility(false);
		_WebViewObject.gameObject.SetActive(false);
		Transition(_FromPage, _ToPage, true);

		InvalidCoroutine();

		yield break;
	}


	/// <summary>
	/// The field is set before StartCoroutine. StartCoroutine runs the enumerator up to its first
	/// yield at once, so a coroutine that calls InvalidCoroutine before yielding leaves the field
	/// null, as HideWeb does.
	/// </summary>
	private Coroutine ProcessCoroutine(IEnumerator _Coroutine)
	{
		m_ProcessCoroutine = _Coroutine;
		return StartCoroutine(m_ProcessCoroutine);
	}

	private void InvalidCoroutine()
	{
		m_ProcessCoroutine = null;
	}

	/// <summary>
	/// ボタンにイベントを追加する。
	/// </summary>
	private void AddButtonEvent(Button _Button, BUTTON Id)
	{
		// Each click first sends the top-level analytics event (IsExternalControl false).
		// PushButton then sends the sub-action event itself. The first event goes out even when
		// PushButton's guards drop the click.
		_Button.onClick.AddListener(
			delegate() {
				SendGoogleAnalyticsButtonEvent((int)Id);
				PushButton((int)Id);
			}
		);
	}
}
