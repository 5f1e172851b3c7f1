/*
 * Builds and drives the magazine list screen, with one weekly tab and one monthly tab. Each tab
 * has a row of issue buttons above a horizontal carousel of vertically scrolling episode lists.
 * Start wires the toolbar and tab buttons, may build the tutorial carousel, then runs OnLoad
 * through ProcessCoroutine. OnLoad requests the magazine data, then calls SetupTabs,
 * SetupCarousels and ShowTabAndMagazine. ShowTabAndMagazine applies any deep-link parameters and
 * calls ShowMagazine, which fills episode lists lazily through SetupMagazines. The touch and drag
 * handlers share m_DragState, m_IsTapNow and the current scroll view fields to decide whether a
 * gesture pages the carousel, scrolls a list or triggers a pull-to-refresh reload, and static
 * fields keep the response and selections across instances of the activity.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using System.Collections;
using System.Collections.Generic;
using LitJson;

using Object = UnityEngine.Object;

/// <summary>
/// 漫画一覧のアクティビティ
/// </summary>
public class MainActivity : MonoBehaviour
{
	/// <summary>
	/// Group name passed to the tutorial carousel loader and to NetworkRequest.ApiDelete, so both
	/// refer to the same group of this activity's requests.
	/// </summary>
	public const string TEX_GROUP_NAME = "TexMainActivity";

	// 週刊誌
	private const int MAGAZINE_TYPE_WEEKLY = 1;
	// 月刊誌
	private const int MAGAZINE_TYPE_MONTHLY = 2;

	/// <summary>
	/// Y scale for the selected and unselected tab headers; the selected one is drawn at full
	/// height and the other is shrunk to 95%.
	/// </summary>
	public const float TAB_SIZE_ACTIVE = 1.0f;
	public const float TAB_SIZE_INACTIVE = 0.95f;

	/// <summary>
	/// 接続情報（キャッシュ）
	/// </summary>
	private static MagazineAllConnection.Response m_MagazineConnectRes = null;

	/// <summary>
	/// タブ番号(1:週刊誌、2:月刊誌)
	/// </summary>
	private static int m_SelectTabNo = 1;
	/// <summary>
	/// Selected issue per tab, indexed by tab number minus one. The value is the issue's position
	/// among magazines of that type, in response order, not a magazine id. Being static, it
	/// survives when the activity is recreated.
	/// </summary>
	private static int[] m_SelectMagazineNo = new int[2];

	/// <summary>
	/// Set outside this class and read by ShowStrageCheckPopup, which clears the flag after showing
	/// the dialog once; the MBytes value is shown in the dialog text and drives the "later"
	/// threshold.
	/// </summary>
	public static bool m_ShowStrageCheckPopup = false;
	public static float m_ShowStrageCheckMBytes = 0f;

	/// <summary>
	/// True while the web view page is open; ShowWebView sets it, and HideWeb, Awake and OnDestroy
	/// reset it.
	/// </summary>
	public static bool m_ShowWebView = false;

	/// <summary>
	/// Result of GetImageList, kept static; once it is non-empty, later calls to GetImageList
	/// return without another request.
	/// </summary>
	private static string m_MagazinImageList = string.Empty;

	//==============================================================

	/// <summary>
	/// タブ番号、雑誌番号を指定。
	/// （他アクティビティからの戻り時に使用）
	/// </summary>
	/// <param name="_TabNo"></param>
	/// <param name="_MagazineId"></param>
	public static void SetTabNoAndMagazineId(int _TabNo, int _MagazineId)
	{
		// 戻るボタンでなく、spotlight指定だったらそちらに合わせる
		if (LinkManager.instance.hasParam("magazine_type"))
		{
			// A deep-link magazine_type parameter wins over the tab passed in, but only when it is
			// 1 or 2; any other value keeps the caller's tab.
			int _LinkTabNo = LinkManager.instance.getParam("magazine_type");
			if ((_LinkTabNo == MAGAZINE_TYPE_WEEKLY) || (_LinkTabNo == MAGAZINE_TYPE_MONTHLY))
			{
				_TabNo = _LinkTabNo;
			}
		}


		// Looks up the tab's button bar by absolute scene path, because this static method has no
		// instance to search from; if the bar is not found, the selection is still stored.
		GameObject _TabGameObject = null;
		if (_TabNo == MAGAZINE_TYPE_WEEKLY)
		{
			_TabGameObject = GameObject.Find((string)(StringBufferTemporary.Sbt.medium + "Main Camera/Canvas/Top" + @"/activity_main/Panel/tabs_weekly"));
		}
		else
		{
			_TabGameObject = GameObject.Find((string)(StringBufferTemporary.Sbt.medium + "Main Camera/Canvas/Top" + @"/activity_main/Panel/tabs_monthly"));
		}

		if (_TabGameObject != null)
		{
			// Moving the bar to the last sibling draws it above the other tab's bar.
			_TabGameObject.transform.SetAsLastSibling();
		}

		m_SelectTabNo = _TabNo;
		// _TabNo must be 1 or 2 here, since it indexes the two-element array after subtracting
		// one; the second argument is stored as a position within the tab.
		m_SelectMagazineNo[_TabNo-1] = _MagazineId;
	}

//==============================================================

	private Color32 m_Red = new Color32(230, 1, 18, 255);
	/// <summary>
	/// Weekly content uses the red color and monthly content the blue one, for bar backgrounds and
	/// button colors.
	/// </summary>
	private Color32 m_Blue = new Color32(2, 71, 157, 255);

	// 雑誌情報
	private List<MagazineAdapter> m_MagazineAdapters = new List<MagazineAdapter>();
	/// <summary>
	/// Indexed by position in the response's magazines list, in parallel with m_MagazineAdapters.
	/// Both lists get one entry per magazine in OnLoad, and the adapter slots start as null until
	/// SetupMagazine fills them.
	/// </summary>
	private List<MagazineAdapter.CellInfoViewData> m_MagazineCellViewDatas = new List<MagazineAdapter.CellInfoViewData>();

	// 週刊誌/月刊誌のタブボタン群
	private List<Checkbox>[] m_MagazineButtons = new List<Checkbox>[2];

	// 雑誌の週/月切り替えカルーセル
	private Carousel[] m_Carousels = new Carousel[2];

	// リフレッシュとカルーセルのドラッグ処理用
	private int m_DragState;						// 0 未定, 1 横スクロール, 2 縦スクロール
	/// <summary>
	/// Pointer position at BeginDrag, in this transform's local space; OnDrag, OnDragFromBanner and
	/// OnEndDrag measure distance and angle from it.
	/// </summary>
	private Vector2 m_DragStartPosition = Vector2.zero;

	/// <summary>
	/// Vertical offset written by OnDragFromBanner and applied each frame in UpdateScroll while it
	/// is not close to zero; OnEndDrag resets it to zero.
	/// </summary>
	private float m_ScrollOffsetY;
	/// <summary>
	/// Content position captured by GetCurrentScroll(false) at drag start; UpdateScroll adds
	/// m_ScrollOffsetY to this base rather than to the live position, so offsets do not pile up
	/// between frames.
	/// </summary>
	private Vector2 m_ScrollPosition = Vector2.zero;

	// 週刊誌/月刊誌1回目のドラッグにおけるPageIndex初期化用
	private bool[] m_1stDragBegins = new bool[] { true, true };

	/// <summary>
	/// Current tab's visible scroll view, its content and its pull-to-refresh icon, found by
	/// GetCurrentScroll. All three become null when the scroll view is not found.
	/// </summary>
	private GameObject m_CurrentScrollView;
	private GameObject m_CurrentScrollContent;
	private GameObject m_CurrentRefreshSign;
	/// <summary>
	/// Height taken from the canvas when sizing carousels; the refresh threshold is how far, in
	/// content units, the list must be pulled down before release reloads.
	/// </summary>
	private float m_TabMenuHeight = 350f;
	private float m_PullRefleshThreshld = 200f;

	/// <summary>
	/// Set from ShowTabAndMagazine's argument and consumed once by the next ShowMagazine, which
	/// then tears down adapters and rebuilds the tab.
	/// </summary>
	private bool m_ForceReloadMagazine;
	/// <summary>
	/// Set while a button click drives the carousel, so the carousel's index-changed callback does
	/// not overwrite the button highlight during the jump; cleared in the paged callback.
	/// </summary>
	private bool m_OnClickMagazineButton;
	/// <summary>
	/// False from the start of OnLoad until ShowTabAndMagazine finishes. While it is false, index
	/// changes do not highlight a button.
	/// </summary>
	private bool m_ShowTabAndMagazine;
	/// <summary>
	/// Per tab, whether SetupMagazines has already run for it, so switching pages does not rebuild
	/// the episode lists.
	/// </summary>
	private bool[] m_SetupedMagazine = new bool[2];

	/// <summary>
	/// Tracks whether OnLoad showed the modal loading sign, so OnDestroy can hide it if the
	/// activity is torn down mid-load.
	/// </summary>
	private bool isShowedModalLoadingSign;

    private bool m_isTablet;

	private Transform TrsToolbar;
	private Transform TrsNoContent;
	private RectTransform rtrsTabL;
	private RectTransform rtrsTabR;
	private RectTransform rtrsTabsWeekly;
	private RectTransform rtrsTabsMonthly;

	private GameObject PrefabViewMagazineEpisode;
	private GameObject PrefabViewMagazineEpisodeEmpty;
	private GameObject PrefabViewMagazineWeekdaySeparator;
	private GameObject PrefabCheckBox;

	/// <summary>
	/// Counter raised by each SetupMagazines call. A delayed SetupMagazine coroutine compares its
	/// captured value with this and quits if a newer setup has started.
	/// </summary>
	private uint m_tabUpdateCount;

	// Web用
	private int hideMagazineCarouselNo = 1;
	/// <summary>
	/// Resource paths handed to the tutorial carousel, one page each, in display order.
	/// </summary>
	readonly string[] ImageList = new string[] {
		"res/tutorial_02@3x",
		"res/tutorial_03@3x",
		"res/tutorial_04@3x",
		"res/tutorial_05@3x",
		"prefab/TutorialSelect",
	};

	// スワイプ縦横判定の関連
	private Vector2 m_TapOnPos;
	private Vector2 m_TapOffPos;
	/// <summary>
	/// True from a touch-began until the gesture turns into a swipe, is cancelled, or the screen
	/// becomes unable to take input.
	/// </summary>
	private bool m_IsTapNow = false;
	/// <summary>
	/// Exposed through IsScrollMoving. It is set at drag start, on a touch that lands while content
	/// is still moving, and when a short vertical flick is applied in UpdateTouch.
	/// </summary>
	private bool m_IsScrollMove = false;
	/// <summary>
	/// Set when the tutorial is shown; it makes UpdateTouch ignore touches for the rest of this
	/// instance's life.
	/// </summary>
	private bool isTutorial = false;
	/// <summary>
	/// Motion classification recomputed in LateUpdate each frame; UpdateTouch reads it on the next
	/// touch-began.
	/// </summary>
	private enum ScrollMoveType
	{
		NONE,				//なにもしてない
		UNCERTAIN,			//不明
		HORIZON,			//横
		VERTICAL,			//縦
	};
	/// <summary>
	/// LateUpdate resets this to NONE every frame and then reclassifies, so it describes only the
	/// motion seen in the last frame.
	/// </summary>
	private ScrollMoveType m_ScrollMoveTypeOld = ScrollMoveType.NONE;

//==============================================================

	/// <summary>
	/// 起動
	/// </summary>
	private void Awake()
	{
		// Refreshes the canvas scaler before anything reads canvas sizes, since SetupCarousel and
		// SetupTabs lay out from them.
		Constant.Static.RtrsCanvas.GetComponent<CanvasScalerController>().UpdateScreen(false, false);

		using (new TimeLog("MainActivity.Awake"))
		{
			// Tablet mode changes the width used to divide tab buttons and the web view arrow
			// offsets.
			m_isTablet = Util.isTablet();
			m_tabUpdateCount = 0;

			Transform trsBase = transform.Find("Panel");

			// 「目次」「雑誌」ボタンのバー
			TrsToolbar = trsBase.Find("toolbar");

			// 「マガシンラック」タブ
			rtrsTabL = trsBase.Find("tab/TabL").GetComponent<RectTransform>();
			rtrsTabR = trsBase.Find("tab/TabR").GetComponent<RectTransform>();

			// 雑誌タブスクロールバー追加
			rtrsTabsWeekly = trsBase.Find("tabs_weekly").GetComponent<RectTransform>();
			rtrsTabsMonthly = trsBase.Find("tabs_monthly").GetComponent<RectTransform>();

			// 背景色を設定
			rtrsTabsWeekly.GetComponent<Image>().color = m_Red;
			rtrsTabsMonthly.GetComponent<Image>().color = m_Blue;

			// プレファブを事前ロード
			PrefabViewMagazineEpisode = Resources.Load<GameObject>("prefab/view_magazine_episode");
			PrefabViewMagazineEpisodeEmpty = Resources.Load<GameObject>("prefab/view_magazine_episode_empty");
			PrefabViewMagazineWeekdaySeparator = Resources.Load<GameObject>("prefab/view_magazine_weekday_separator");
			PrefabCheckBox = Resources.Load<GameObject>("prefab/view_checkbox1");

			// A new instance starts with the web view closed, even though the flag is static.
			m_ShowWebView = false;
		}
	}

	/// <summary>
	/// 開始
	/// </summary>
	/// <returns></returns>
	private IEnumerator Start()
	{
		using (new TimeLog("MainActivity.Start"))
		{
			// Hides the debug info object if one exists in the scene.
			SetDebugInfo();

			// 戻るボタン
			var btn0 = TrsToolbar.Find("view_main_titlelayout/view_episode_titlelayout_backlayout").GetComponent<Button>();
			// Listeners are cleared first so that a reused button does not keep handlers from an
			// earlier instance.
			btn0.onClick.RemoveAllListeners();
			btn0.onClick.AddListener(() =>
				{
					OnButtonMenu();
				}
			);

			// ポイント購入ボタン
			var btn1 = TrsToolbar.Find("view_main_titlelayout/view_main_titlelayout_right_layout").GetComponent<Button>();
			btn1.onClick.RemoveAllListeners();
			btn1.onClick.AddListener(OnButtonPointPayment);

			// 「マガジンラック」タブ
			rtrsTabL.GetComponent<Button>().onClick.AddListener(() =>
				{
					TransformExtensions.SetLocalScaleY(rtrsTabL, TAB_SIZE_ACTIVE);
					TransformExtensions.SetLocalScaleY(rtrsTabR, TAB_SIZE_INACTIVE);

					OnClickTab(1);
				}
			);
			rtrsTabR.GetComponent<Button>().onClick.AddListener(() =>
				{
					TransformExtensions.SetLocalScaleY(rtrsTabL, TAB_SIZE_INACTIVE);
					TransformExtensions.SetLocalScaleY(rtrsTabR, TAB_SIZE_ACTIVE);

					OnClickTab(2);
				}
			);

			// The tutorial is shown only if the user has not seen it. Marking information and
			// notice as requested, and waiting half a second, runs before the point panel and the
			// first load.
			if (!UserManager.getTutorialViewed())
			{
				isTutorial = true;
				// These flags are set on the popup manager when the tutorial starts.
				PopupManager.instance.InformationRequested = true;
				PopupManager.instance.NoticeRequested = true;
				StartCoroutine(SetupTutorial());
				yield return new WaitForSeconds(0.5f);
			}

			// 上部バーをポイント表示用パネルとして登録
			GaltaZa.instance.SetPointPanel(TrsToolbar.gameObject, false);

			yield return null;

			// The first load forces a full magazine reload; it runs through ProcessCoroutine so a
			// later reload or pull-to-refresh can stop it.
			ProcessCoroutine(OnLoad(true));
		}
	}

	/// <summary>
	/// 毎フレーム処理
	/// </summary>
	void Update()
	{
		// タッチの判定
		UpdateTouch();

		// スクロールの判定
		UpdateScroll();
	}

	/// <summary>
	/// Runs after Update each frame to classify the current tab's motion. It also snaps a slowly
	/// drifting carousel and damps leftover vertical velocity once the finger is up.
	/// </summary>
	void LateUpdate()
	{
		// Reset first, so a frame with no carousel, an invalid tab or no qualifying motion reports
		// NONE.
		m_ScrollMoveTypeOld = ScrollMoveType.NONE;

		// カルーセルとスクロールの判定
		if (m_Carousels != null)
		{
			if ((1 <= m_SelectTabNo) &&
				(m_SelectTabNo <= 2) &&
				(m_Carousels[m_SelectTabNo - 1] != null))
			{
				// A horizontal speed above 5 counts as paging, and vertical checks are skipped for
				// that frame.
				if (m_Carousels[m_SelectTabNo - 1].IsMovingHorizontal(5f))
				{
					m_ScrollMoveTypeOld = ScrollMoveType.HORIZON;
				}
				else
				{
					// When no finger is down and the carousel still creeps sideways slower than 5
					// but above 0.1, AdjustMoveHorizontal is called to settle it.
					if ((m_IsTapNow == false) &&
						(m_Carousels[m_SelectTabNo - 1].IsMovingHorizontal(0.1f)))
					{
						m_Carousels[m_SelectTabNo-1].AdjustMoveHorizontal();
					}

					// Refreshes the current scroll view references without touching the refresh
					// icon or the saved scroll base.
					GetCurrentScroll(true);

					ScrollRectExt sr = m_CurrentScrollView.GetComponent<ScrollRectExt>();
					// A vertical velocity above 10 means the list is scrolling; between 5 and 10
					// with no finger down, the velocity is zeroed so the list stops instead of
					// drifting.
					if (Mathf.Abs(sr.velocity.y) > 10.0f)
					{
						m_ScrollMoveTypeOld = ScrollMoveType.VERTICAL;
					}
					else if (m_IsTapNow == false)
					{
						if (Mathf.Abs(sr.velocity.y) > 5.0f)
						{
							sr.velocity = Vector2.zero;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// 終了
	/// </summary>
	void OnDestroy()
	{
		// Hides the loading sign only if this instance showed it, so a sign shown by someone else
		// is left alone.
		if (isShowedModalLoadingSign)
		{
			ModalLoadingSign.Hide();
			isShowedModalLoadingSign = false;
		}

		// Tears down buttons, carousels and adapters, and removes the TEX_GROUP_NAME requests
		// before the object goes away.
		DestroyObjects();

		m_ShowWebView = false;
	}

	/// <summary>
	/// ロード
	/// </summary>
	/// <returns></returns>
	private IEnumerator OnLoad(bool _ForceReloadMagazine)
	{
		// A load counts as first when no cached response exists yet, which also covers a previous
		// load that failed.
		bool _FirstLoad = false;

		using (new TimeLog("MainActivity.OnLoad: Connection"))
		{
			// ポイントコネクト
			if (m_MagazineConnectRes != null)
			{
				// A cached response means the screen was loaded before, so only the point display
				// is refreshed here.
				reloadPoint();
			}

			// Moving this activity to the first sibling draws it behind its siblings while
			// loading.
			transform.SetAsFirstSibling();
			// Multi-touch is turned off before the lists are built, since the gesture code reads
			// only the first touch.
			Input.multiTouchEnabled = false;
			// Shown before the request and hidden after setup. isShowedModalLoadingSign lets
			// OnDestroy clean up if the activity dies in between.
			ModalLoadingSign.Show(false);
			isShowedModalLoadingSign = true;
			m_ShowTabAndMagazine = false;
			// Shows the remembered tab right away, before any data arrives, so the header matches
			// the previous selection.
			ShowTab(m_SelectTabNo);

			if (m_MagazineConnectRes == null)
			{
				_FirstLoad = true;

				PopupManager.instance.showPopup();
			}

			// Cleared before the request so that a failed request leaves null, which selects the
			// no-content branch below.
			m_MagazineConnectRes = null;

			using (MagazineAllConnection con = new MagazineAllConnection())
			{
				// Yielding the connection waits for the request to finish before the response is
				// checked.
				yield return con;

				if (! con.IsError())
				{
					m_MagazineConnectRes = con.res;
				}
			}
		}

		using (new TimeLog("MainActivity.OnLoad: Setup", true))
		{
			// Everything from a previous load is destroyed before rebuilding, and unused assets
			// are released afterwards.
			DestroyObjects();
			Resources.UnloadUnusedAssets();

			if (m_MagazineConnectRes != null)
			{
				if (_FirstLoad)
				{
					// Default issue positions are set only on a first load; later reloads keep the
					// user's selections.
					SetFirstLoad();
				}

				// One null adapter and one cell view entry are added per magazine, so both lists
				// line up with the response's magazines list by index.
				for (int i = 0; i < m_MagazineConnectRes.magazines.Count; i ++)
				{
					m_MagazineAdapters.Add(null);

					MagazineAdapter.CellInfoViewData _Data = new MagazineAdapter.CellInfoViewData();
					_Data.prefabEpisode = PrefabViewMagazineEpisode;
					_Data.prefabEpisodeE = PrefabViewMagazineEpisodeEmpty;
					_Data.prefabSeparator = PrefabViewMagazineWeekdaySeparator;
					// Episode clicks from every list go to OnClickEpisode, which opens the viewer.
					_Data.OnClick = (int id, MagazineAllConnection.Episode ep) =>
					{
						OnClickEpisode(id, ep);
					};
					m_MagazineCellViewDatas.Add(_Data);
				}

				// タブ中のボタンをセットアップ
				SetupTabs();

				// カルーセルをセットアップ
				SetupCarousels();

				// タブ+雑誌を表示開始
				StartCoroutine (ShowTabAndMagazine (_ForceReloadMagazine, true));
			}
			else
			{
				// If the request failed, a no-content view with a reload button replaces the tabs.
				TrsNoContent = LinkManager.instance.setContentView(transform.Find("Panel"), string.Empty);

				GameObject prefabBacknumberButton = Resources.Load<GameObject>("prefab/view_magazine_reload");
				Transform batrs = TrsNoContent.Find("base/button");
				var obj = PrefabUtil.Create< RectTransform > (prefabBacknumberButton, batrs, false);
				var btn = obj.Find("Button").GetComponent<Button>();

				btn.onClick.RemoveAllListeners();
				// The reload button is guarded against double taps and restarts OnLoad through
				// reloadActivity.
				btn.onClick.AddListener(() =>
					{
						LinkManager.DoubleClickCheck(() =>
						{
							reloadActivity();
						});
					}
				);
			}

			// Hidden here as well as in ShowTabAndMagazine, which runs as its own coroutine and
			// may finish later.
			ModalLoadingSign.Hide();
			isShowedModalLoadingSign = false;

			// The storage dialog, IAP check and image-list request all run once per load, whether
			// the request succeeded or not.
			this.ShowStrageCheckPopup();
			this.CloseSplashActivity();

			// Marks the tracked coroutine as finished, so IsFinishProcessing becomes true.
			InvalidCoroutine();
		}
	}

	/// <summary>
	/// Initial selection on a first load: position 3 in the weekly tab and 2 in the monthly tab, or
	/// position 0 in the weekly tab for subscribers.
	/// </summary>
	private void SetFirstLoad()
	{
		m_SelectMagazineNo[0] = 3;
		m_SelectMagazineNo[1] = 2;

		if (UserManager.getIsSubscriber())
		{
			m_SelectMagazineNo[0] = 0;
		}
	}

	/// <summary>
	/// Stops any tracked coroutine before restarting the load, so two OnLoad runs never overlap.
	/// </summary>
	public void reloadActivity()
	{
		if(m_ProcessCoroutine != null)
		{
			StopCoroutine(m_ProcessCoroutine);
			m_ProcessCoroutine = null;
		}

		InvalidCoroutine();

		ProcessCoroutine(OnLoad(true));
	}

	/// <summary>
	/// Looks up the Point component on the toolbar's right layout and asks it to reload; nothing
	/// happens if it is not found.
	/// </summary>
	private void reloadPoint()
	{
		Point trsFndPoint = TrsToolbar.Find< Point > ("view_main_titlelayout/view_main_titlelayout_right_layout");
		if (trsFndPoint != null)
		{
			trsFndPoint.reloadPoint(true);
		}
	}

	private System.Collections.IEnumerator m_ProcessCoroutine;

	/// <summary>
	/// Keeps at most one tracked coroutine, stopping the previous one before starting the new one;
	/// the returned Coroutine comes from StartCoroutine.
	/// </summary>
	public Coroutine ProcessCoroutine(System.Collections.IEnumerator _Coroutine)
	{
		if (m_ProcessCoroutine != null)
		{
			StopCoroutine(m_ProcessCoroutine);
		}
		m_ProcessCoroutine = _Coroutine;
		return StartCoroutine(m_ProcessCoroutine);
	}

	/// <summary>
	/// Clears the tracked coroutine and hides the loading sign; coroutines call this when they
	/// finish so IsFinishProcessing turns true.
	/// </summary>
	private void InvalidCoroutine()
	{
		m_ProcessCoroutine = null;
		ModalLoadingSign.Hide();
	}

	/// <summary>
	/// True when no tracked coroutine is running, that is, after InvalidCoroutine ran or before
	/// anything was started.
	/// </summary>
	public bool IsFinishProcessing()
	{
		return m_ProcessCoroutine == null;
	}

	/// <summary>
	/// Waits one frame, then builds the tutorial carousel under the settings canvas. If a carousel
	/// with the tutorial name already exists, it returns without building a second one.
	/// </summary>
	private IEnumerator SetupTutorial()
	{
		yield return null;
		RectTransform _CanvasRectTransform = GameObject.Find("SettingsCanvas").GetComponent<RectTransform>();
		RectTransform _ParentRectTransform = GameObject.Find("SettingsOffset").GetComponent<RectTransform>();
		if (_ParentRectTransform.Find("TotorialCarousel") != null)
		{
			yield break;
		}
		// The carousel does not loop, needs a fixed flick strength to change page, and is sized to
		// the settings canvas; each page change reports a screen view through TutorialIndexChange.
		Transform _ImagesTransform = PrefabUtil.Create("prefab/Carousel", _ParentRectTransform.transform, false);
		Carousel _ImagesCarousel = _ImagesTransform.GetComponent<Carousel>();
		_ImagesCarousel.name = "TotorialCarousel";
		_ImagesCarousel.m_Mode = global::Carousel.MODE.NOLOOP_RIGHTSIDE;
		_ImagesCarousel.m_FlickSensitivity = 4.0f;
		_ImagesCarousel.m_PageConstraint = true;
		_ImagesCarousel.m_IndicatorOffset = -700;
		_ImagesCarousel.m_IndicatorStride = 40;
		_ImagesCarousel.m_IndicatorScale = 0.5f;
		_ImagesCarousel.m_IndicatorColor = new Color(1.0f, 1.0f, 1.0f, 0.5f);
		_ImagesCarousel.m_IndicatorSelectedColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		_ImagesCarousel.m_IndexChangedCallback = TutorialIndexChange;
		_ImagesCarousel.LoadObjects(ImageList, _CanvasRectTransform.sizeDelta.x, 0, 0, 0, TEX_GROUP_NAME);
		_ImagesCarousel.SetPosition(0, 0);
		_ImagesCarousel.SetSize(_CanvasRectTransform.sizeDelta.x, _CanvasRectTransform.sizeDelta.y);
		//最初のページ注意書き
		Transform _FirstPageTransform = PrefabUtil.Create("prefab/TutorialFirstPage", _ParentRectTransform.transform, false);
		_FirstPageTransform.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
	}

	// Carousel.indexの数と合わせれば良い
	private void TutorialIndexChange(Carousel _Carousel, int indexDiff)
	{
		// Converts the zero-based page to a one-based number padded to three digits; page index 2
		// gives the suffix 003.
		int GANumber = _Carousel.m_SelectedIndex + 1;

		CALLEVEL.GAManager.instance.sendScreenView((string)(StringBufferTemporary.Sbt.small + "017_tutorial_" + GANumber.ToString("000")));
	}
	
	/// <summary>
	/// タブ中のボタンをセットアップ
	/// </summary>
	private void SetupTabs()
	{
		// Button lists are rebuilt from scratch, one Checkbox per magazine, per tab, in response
		// order.
		m_MagazineButtons[0] = new List<Checkbox>();
		m_MagazineButtons[1] = new List<Checkbox>();

		Transform trsTabsW = transform.Find("Panel/tabs_weekly");
		Transform trsTabsM = transform.Find("Panel/tabs_monthly");

		// Each weekly or monthly magazine adds one button to its bar. The button's user data is
		// its position in that tab, so OnClickMagazine gets the same position that
		// m_SelectMagazineNo uses.
		for (int i = 0; i < m_MagazineConnectRes.magazines.Count; i ++)
		{
			MagazineAllConnection.Magazine _Magazine = m_MagazineConnectRes.magazines[i];
			Transform _FndCheckbox = null;
			Color32 _PanelColor = m_Red;

			//====================================================================
			// 週刊誌
			//
			if (_Magazine.type == MAGAZINE_TYPE_WEEKLY)
			{
				// The button's label shows the issue value followed by a suffix for its type.
				Checkbox _MagazineButton = new Checkbox(trsTabsW, ref PrefabCheckBox);

				_FndCheckbox = _MagazineButton.AddCheckbox(1, (string)(StringBufferTemporary.Sbt.small + _Magazine.issue + "号"), (int _No, int _UserData) =>
					{
						OnClickMagazine(0, _UserData);
					},
					m_MagazineButtons[0].Count);
				// The name is built from the magazine id and issue.
				_FndCheckbox.name = (string)(StringBufferTemporary.Sbt.small + "check_" + _Magazine.id + "_" + _Magazine.issue);

				// Check(1) is called when the button is created; ShowMagazine later sets On/Off to
				// mark the shown issue.
				_MagazineButton.Check(1);

				m_MagazineButtons[0].Add(_MagazineButton);

				_PanelColor = m_Red;
			}

			//====================================================================
			// 月刊誌
			//
			else if (_Magazine.type == MAGAZINE_TYPE_MONTHLY)
			{
				Checkbox _MagazineButton = new Checkbox(trsTabsM, ref PrefabCheckBox);

				_FndCheckbox = _MagazineButton.AddCheckbox(1, (string)(StringBufferTemporary.Sbt.small + _Magazine.issue + "月号"), (int _No, int _UserData) =>
					{
						OnClickMagazine(1, _UserData);
					},
					m_MagazineButtons[1].Count);
				_FndCheckbox.name = (string)(StringBufferTemporary.Sbt.small + "check_" + _Magazine.id + "_" + _Magazine.issue);

				_MagazineButton.Check(1);

				m_MagazineButtons[1].Add(_MagazineButton);

				_PanelColor = m_Blue;
			}

			//ボタンを角丸に
			Transform trf = _FndCheckbox.Find("Button/Off/BG1");
			// Rounds the corners of the off-state background.
			trf.GetComponent< UniformModifier > ().Radius = 30.0f;

			// チェックボックスの初期色
			Transform trsOn0 = _FndCheckbox.Find("Button/On/Border");
			// The on-state border and check mark are hidden, and the panel, on-state background
			// and off-state label take the tab color.
			trsOn0.gameObject.SetActive(false);
			Transform trsOn1 = _FndCheckbox.Find("Button/On/Check");
			trsOn1.gameObject.SetActive(false);
			_FndCheckbox.GetComponent<Image>().color = _PanelColor;
			_FndCheckbox.Find("Button/On/BG1").GetComponent<Image>().color = _PanelColor;
			_FndCheckbox.Find("Button/Off/Label").GetComponent<Text>().color = _PanelColor;
		}

		// 週刊誌/月刊誌のボタンサイズを設定
		float _BarHeight = trsTabsW.GetComponent<RectTransform>().sizeDelta.y;
		// Buttons share the bar width equally, minus 5 for spacing. On a phone with 4 weekly
		// issues, that is 1080 / 4 = 270, so each button is 265 wide and the bar height minus 30
		// tall.
		float _SpaceX = 5f;
		float _SpaceY = 30f;

		for (int i = 0; i < 2; i ++)
		{
			// The base width is 1536 on tablets and 1080 otherwise.
			float _BarWidth = (m_isTablet ? 1536f : 1080f) / m_MagazineButtons[i].Count;
			Vector2 _ButtonSize = new Vector2(_BarWidth - _SpaceX, _BarHeight - _SpaceY);
			for (int j = 0; j < m_MagazineButtons[i].Count; j ++)
			{
				m_MagazineButtons[i][j].Resize(_ButtonSize);
			}
		}
	}

	/// <summary>
	/// カルーセルをセットアップ
	/// </summary>
	private void SetupCarousels()
	{
		// Carousels are stored at tab number minus one, and each is named MagazineCarousel_ plus
		// the tab number, which ShowTab, DestroyObjects and GetCurrentScroll look up by name.
		m_Carousels[0] = SetupCarousel(MAGAZINE_TYPE_WEEKLY);
		m_Carousels[1] = SetupCarousel(MAGAZINE_TYPE_MONTHLY);
	}

	/// <summary>
	/// カルーセル（一枚）をセットアップ
	/// </summary>
	/// <param name="_MagazineType">雑誌タイプ(MAGAZINE_TYPE_WEEKLY or MAGAZINE_TYPE_MONTHLY)</param>
	/// <returns></returns>
	private Carousel SetupCarousel(int _MagazineType)
	{
		// ベース座標の取得
		Vector2 _BaseSize = Constant.Static.RtrsCanvas.sizeDelta;

		// 全体の親オブジェクト
		Transform _ParentObject = PrefabUtil.Create(
			"prefab/Carousel",
			transform.Find("Panel"),
			false);
		Carousel _Carousel = _ParentObject.gameObject.GetComponent<Carousel>();
		_Carousel.name = "MagazineCarousel_" + _MagazineType;
		// The carousel does not loop, keeps to whole pages and shows no page indicator.
		_Carousel.m_Mode = Carousel.MODE.NOLOOP_LEFTSIDE;
		_Carousel.m_FlickSensitivity = 4;
		_Carousel.m_PageConstraint = true;
		_Carousel.m_Indicator = false;

		//====================================================================
		// 雑誌分ループ
		//
		List<string> _ObjectList = new List<string>();
		// 時系列に並んでいる想定で逆順に処理する
		for (int i = m_MagazineConnectRes.magazines.Count - 1; 0 <= i; i --)
		{
			// Magazines are walked from last to first, so carousel page 0 holds the last magazine
			// of this type. With 4 weekly issues, position 3 is page 0 and position 0 is page 3,
			// hence the count-1-index conversions below.
			if (m_MagazineConnectRes.magazines[i].type == _MagazineType)
			{
				Transform _Object = PrefabUtil.Create(
					"prefab/MagazineScrollView",
					_ParentObject,
					false);
				// The suffix is the page index, which GetCurrentScroll rebuilds to find the
				// visible scroll view.
				_Object.gameObject.name = (string)(StringBufferTemporary.Sbt.medium + "instance_ScrollView_" + _MagazineType + @"_" + _ObjectList.Count);

				RectTransform _Rect = _Object.gameObject.GetComponent<RectTransform>();
				// Each list is the canvas height minus the tab menu and a further 300 units.
				_Rect.sizeDelta = new Vector2(_BaseSize.x, _BaseSize.y - m_TabMenuHeight - 300);

				// Drag events on each scroll view go to this class's handlers, which decide
				// between paging the carousel and scrolling the list.
				EventTrigger _EventTrigger = _Object.gameObject.AddComponent<EventTrigger>();
				var _BeginDrag = new EventTrigger.Entry();
				var _Drag = new EventTrigger.Entry();
				var _EndDrag = new EventTrigger.Entry();

				_BeginDrag.eventID = EventTriggerType.BeginDrag;
				_Drag.eventID = EventTriggerType.Drag;
				_EndDrag.eventID = EventTriggerType.EndDrag;

				_BeginDrag.callback.AddListener(OnBeginDrag);
				_Drag.callback.AddListener(OnDrag);
				_EndDrag.callback.AddListener(OnEndDrag);

				_EventTrigger.triggers.Add(_BeginDrag);
				_EventTrigger.triggers.Add(_Drag);
				_EventTrigger.triggers.Add(_EndDrag);

				// The scroll view and content are stored under the magazine's position in the full
				// list, which is the index SetupMagazine reads.
				m_MagazineCellViewDatas [i].scrollView = _Object.GetComponent< RectTransform > ();
				m_MagazineCellViewDatas [i].scrollContent = _Object.Find("ScrollContent").GetComponent< RectTransform > ();

				_ObjectList.Add(_Object.gameObject.name);
			}
		}

		//====================================================================
		// コールバック設定
		//
		_Carousel.m_PagedCallback = (Carousel __Carousel) =>
		{
			int _TabNo = _MagazineType - 1;
			// Converts the settled page back to a position in the tab. Page 0 of 4 gives position
			// 3, and ShowMagazine then updates buttons and the saved selection.
			int _MagazineNo = _ObjectList.Count - 1 - __Carousel.m_SelectedIndex;
			ShowMagazine(_TabNo, _MagazineNo, true, false);
			m_OnClickMagazineButton = false;
		};

		_Carousel.m_IndexChangedCallback = (Carousel __Carousel, int indexDiff) =>
		{
			// While a button click is driving the carousel, the buttons are left as the click set
			// them; otherwise every button is turned On and the one for the new page is turned
			// Off.
			if (! m_OnClickMagazineButton)
			{
				int _TabNo = _MagazineType - 1;
		
				int _MagazineNo = _ObjectList.Count - 1 - __Carousel.m_SelectedIndex;
		
				List<Checkbox> _MagazineButtons = m_MagazineButtons[_TabNo];
				for (int i = 0; i < _MagazineButtons.Count; i ++)
				{
					_MagazineButtons[i].On(1);
				}
				
				// Before ShowTabAndMagazine has finished, no button is turned Off here.
				if (m_ShowTabAndMagazine)
				{
					_MagazineButtons[_MagazineNo].Off(1);
				}
			}
		};

		// Any drag that reaches the carousel itself turns off vertical scrolling on every list
		// until the drag ends.
		_Carousel.m_BeginDragCallback = (Carousel __Carousel, BaseEventData bed) =>
		{
			EnableVerticalScroll(false);
		};

		_Carousel.m_DragCallback = (Carousel __Carousel, BaseEventData bed) =>
		{
			EnableVerticalScroll(false);
		};

		// 移動感の変更
		_Carousel.m_FlickSensitivity = 5;
		// These flick and damping values replace the flick strength set above.
		_Carousel.m_Attenuation = 0.15f;

		// サイズ設定
		_Carousel.SetPosition(0, - m_TabMenuHeight * 0.5f);

		// Pages are placed by instance name in reverse magazine order, each one canvas width wide,
		// under a carousel shifted down by half the tab menu height.
		_Carousel.LoadInstanceObjects(_ObjectList.ToArray(), _BaseSize.x, _BaseSize.x, _BaseSize.y - m_TabMenuHeight, 0);
		_Carousel.SetSize(_BaseSize.x, (_BaseSize.y - m_TabMenuHeight));

		// A light grey background is set and the mask is turned off.
		_Carousel.GetComponent<Image>().color = new Color(239f / 255f, 239f / 255f, 239f / 255f, 1f);
		_Carousel.GetComponent<Mask>().enabled = false;

		// Putting the carousel first among its siblings draws it behind the tab bars.
		_Carousel.transform.SetAsFirstSibling();

		return _Carousel;
	}

	/// <summary>
	/// 雑誌をセットアップ
	/// </summary>
	/// <param name="_SelectTabNo">選択中のタブ番号(1:週刊誌、2:月刊誌)</param>
	private void SetupMagazines(int _SelectTabNo)
	{
		using (new TimeLog("MainActivity.SetupMagazines"))
		{
			// Finds the global index of the selected issue of this type, so it can be built at
			// once; every other issue of the type is queued with a delay.
			List<int> _DelayList = new List<int>();
			int _DelayFirst = -1;
			for (int i = 0, i_max = m_MagazineConnectRes.magazines.Count; i < i_max; i ++)
			{
				if (m_MagazineConnectRes.magazines[i].type == _SelectTabNo)
				{
					// _DelayList.Count equals the number of this type's issues seen so far, which
					// is the current issue's position in the tab. For weekly issues at global
					// indices 1, 3, 5, 7 with position 2 selected, the first is 5 and the rest are
					// 1, 3, 7.
					if ((_DelayFirst == -1) && (m_SelectMagazineNo[_SelectTabNo - 1] == _DelayList.Count))
					{
						_DelayFirst = i;
					}
					else
					{
						_DelayList.Add(i);
					}
				}
			}

			// Raised before starting coroutines, so earlier delayed setups see a different value
			// and quit.
			m_tabUpdateCount ++;

			if (_DelayFirst != -1)
			{
				// The selected issue is built without delay so the visible page fills first.
				StartCoroutine(SetupMagazine(_DelayFirst, 0f, m_tabUpdateCount));
			}

			// The remaining issues are staggered at 0.3, 0.4, 0.5 seconds and so on, spreading the
			// work over frames.
			float _DelayTime = 0.3f;
			for (int i = 0, i_max = _DelayList.Count; i < i_max; i ++)
			{
				StartCoroutine(SetupMagazine(_DelayList[i], _DelayTime, m_tabUpdateCount));
				_DelayTime += 0.1f;
			}
		}
	}

	/// <summary>
	/// 雑誌（一冊）をセットアップ
	/// </summary>
	/// <param name="i">雑誌リストの添字</param>
	/// <param name="wait">開始前に待つ秒数</param>
	/// <param name="updateCount">呼び出し時のタブ更新回数</param>
	/// <returns></returns>
	private IEnumerator SetupMagazine(int i, float wait, uint updateCount)
	{
		// After the wait, the state may have changed, so everything is checked again below.
		if (wait > 0f)
		{
			yield return new WaitForSeconds(wait);
		}

		List<MagazineAllConnection.Magazine> _Magazines = m_MagazineConnectRes != null ? m_MagazineConnectRes.magazines : null;
		// Quits if a newer SetupMagazines has started, or if the response was cleared or has no
		// magazines, for example after a reload.
		if (updateCount != m_tabUpdateCount || _Magazines == null || _Magazines.Count == 0)
		{
			yield break;
		}

		MagazineAllConnection.Magazine _Magazine = _Magazines [i];

		MagazineAdapter.CellInfoViewData _Data = m_MagazineCellViewDatas [i];

		// A fresh adapter fills this magazine's list through the shared cell view data, which also
		// holds the scroll view and content set in SetupCarousel.
		m_MagazineAdapters[i] = new MagazineAdapter();
		m_MagazineAdapters [i].setMagazine (_Magazine, ref _Data, this);

		Vector2 _BaseSize = Constant.Static.RtrsCanvas.sizeDelta;
		// The visibility rect starts one list height down and spans the canvas size;
		// VisibleController reports which cells enter or leave it.
		Rect _ViewRect = new Rect (0, -_Data.scrollView.sizeDelta.y, _BaseSize.x, _BaseSize.y);

		_Data.scrollContent.GetComponent<VisibleController>().Setup(
			_ViewRect,
			ref _Data.scrollView,
			(isActive, obj) =>
			{
				// Cells named view_magazine_episode_empty forward visibility to their ViewCell;
				// every other cell is simply activated.
				if (obj.name == "view_magazine_episode_empty")
				{
					obj.GetComponent<ViewCell>().ExecVisibleAction(isActive);
				}
				else
				{
					obj.SetActive(true);
				}
			}
		);

		yield break;
	}

	/// <summary>
	/// カルーセル縦スクロールのON/OFF
	/// </summary>
	/// <param name="_Flag"></param>
	private void EnableVerticalScroll(bool _Flag)
	{
		// Applies to every list in both carousels. Scroll control is turned off in every case,
		// whatever the flag.
		for (int i = 0; i < 2; i ++)
		{
			for (int j = 0; j < m_Carousels[i].getObjects().Count; j ++)
			{
				ScrollRectExt _Scroll = m_Carousels[i].getObjects()[j].GetComponent<ScrollRectExt>();
				_Scroll.vertical = _Flag;
				// EnableScrollControl(false) is called on each scroll view along with setting the
				// vertical flag.
				_Scroll.EnableScrollControl(false);
			}
		}
	}

	/// <summary>
	/// 全オブジェクトを破棄
	/// </summary>
	private void DestroyObjects()
	{
		// Adapters and both cell lists are cleared here, so OnLoad must add fresh entries before
		// any setup runs again.
		DestroyNoContent ();
		DestroyAdapters(true);

		// Children are collected first and destroyed afterwards, because DestroyImmediate removes
		// them at once and would shift GetChild indices during the loop.
		List<GameObject> _DestroyObjects = new List<GameObject>();

		if (rtrsTabsWeekly != null)
		{
			for (int i = 0; i < rtrsTabsWeekly.childCount; i ++)
			{
				_DestroyObjects.Add(rtrsTabsWeekly.GetChild(i).gameObject);
			}
		}

		if (rtrsTabsMonthly != null)
		{
			for (int i = 0; i < rtrsTabsMonthly.childCount; i ++)
			{
				_DestroyObjects.Add(rtrsTabsMonthly.GetChild(i).gameObject);
			}
		}

		for (int i = 0; i < _DestroyObjects.Count; i ++)
		{
			Object.DestroyImmediate(_DestroyObjects[i]);
		}

		// Carouselを破棄
		for (int i = 0; i < 2; i ++)
		{
			//====================================================================
			// カルーセルを破棄
			//
			if ((m_Carousels != null) &&
				(m_Carousels[i] != null))
			{
				// Carousel objects are destroyed, the slot is cleared, and any object still found
				// under the carousel name is removed too.
				m_Carousels[i].DestoryObjects();
				m_Carousels[i] = null;
			}

			//====================================================================
			// 週刊誌/月刊誌のボタンを破棄
			if ((m_MagazineButtons != null) &&
				(m_MagazineButtons[i] != null))
			{
				for (int j=0 ; j < m_MagazineButtons[i].Count; j ++)
				{
					m_MagazineButtons[i][j] = null;
				}

				m_MagazineButtons[i] = null;
			}

			// Button lists are set to null, and SetupTabs creates new ones.
			if (transform != null)
			{
				Transform trans = transform.Find((string)(StringBufferTemporary.Sbt.small + "Panel/MagazineCarousel_" + (1 + i)));
				if (trans != null)
				{
					Object.DestroyImmediate(trans.gameObject);
				}
			}

		}

		// Removes the TEX_GROUP_NAME requests.
		NetworkRequest.ApiDelete (TEX_GROUP_NAME);
	}

	/// <summary>
	/// Closes every live adapter. When _ClearArray is true, the adapter and cell lists are also
	/// emptied; ShowMagazine passes false to keep the slots and scroll views for a rebuild.
	/// </summary>
	private void DestroyAdapters(bool _ClearArray)
	{
		for(int i=0; i<m_MagazineAdapters.Count; i++) {
			DestroyAdapter (i);
		}
		if (_ClearArray) {
			m_MagazineCellViewDatas.Clear ();
			m_MagazineAdapters.Clear();
		}
	}

	/// <summary>
	/// Closes the adapter with its cell data and clears the slot; null slots are skipped, so
	/// calling this twice is harmless.
	/// </summary>
	private void DestroyAdapter(int _Index)
	{
		if (m_MagazineAdapters[_Index] != null)
		{
			m_MagazineAdapters[_Index].Close(m_MagazineCellViewDatas[_Index]);
			m_MagazineAdapters[_Index] = null;
		}
	}

	/// <summary>
	/// Removes the no-content view left by a failed load, if there is one.
	/// </summary>
	private void DestroyNoContent()
	{
		if (TrsNoContent != null)
		{
			Object.DestroyImmediate(TrsNoContent.gameObject);
			TrsNoContent = null;
		}
	}

	/// <summary>
	/// 指定したタブを表示
	/// </summary>
	/// <param name="_MagazineType">雑誌タイプ(MAGAZINE_TYPE_WEEKLY or MAGAZINE_TYPE_MONTHLY)</param>
	private void ShowTab(int _MagazineType)
	{
		// Shows the chosen tab's bar, scales the headers and reports a screen view. Any value
		// other than 1 is treated as monthly.
		if (_MagazineType == MAGAZINE_TYPE_WEEKLY)
		{
			rtrsTabsWeekly.gameObject.SetActive(true);
			rtrsTabsMonthly.gameObject.SetActive(false);
			TransformExtensions.SetLocalScaleY(rtrsTabL, TAB_SIZE_ACTIVE);
			TransformExtensions.SetLocalScaleY(rtrsTabR, TAB_SIZE_INACTIVE);

			CALLEVEL.GAManager.instance.sendScreenView("003_gotop_syumaga");
		}
		else
		{
			rtrsTabsWeekly.gameObject.SetActive(false);
			rtrsTabsMonthly.gameObject.SetActive(true);
			TransformExtensions.SetLocalScaleY(rtrsTabL, TAB_SIZE_INACTIVE);
			TransformExtensions.SetLocalScaleY(rtrsTabR, TAB_SIZE_ACTIVE);

			CALLEVEL.GAManager.instance.sendScreenView("003_gotop_betsumaga");
		}

		// カルーセルのアクティブ化
		for (int i = 1; i <= 2; i ++)
		{
			// Only the matching carousel stays active, and missing carousels are skipped, so this
			// works before the data has loaded.
			Transform _Carousel = transform.Find((string)(StringBufferTemporary.Sbt.small + "Panel/" + "MagazineCarousel_" + i));
			if (_Carousel != null)
			{
				_Carousel.gameObject.SetActive(_MagazineType == i);
			}
		}
	}

	/// <summary>
	/// 指定した雑誌を表示
	/// </summary>
	/// <param name="_TabNo">タブ番号(0:週刊誌、1:月刊誌)</param>
	/// <param name="_MagazineNo">雑誌番号</param>
	/// <param name="_JumpCarousel">カルーセルに反映するフラグ</param>
	/// <param name="_JumpImmediately">すぐ反映するフラグ</param>
	private void ShowMagazine(int _TabNo, int _MagazineNo, bool _JumpCarousel, bool _JumpImmediately)
	{
		// A pending forced reload is used up here. Adapters are closed, the tab is marked unbuilt,
		// and SetupMagazines runs again below.
		if (m_ForceReloadMagazine)
		{
			m_ForceReloadMagazine = false;
			m_SetupedMagazine[_TabNo] = false;
			DestroyAdapters (false);
		}

		// Lists for a tab are built only once, on the first call for that tab or after a forced
		// reload.
		if (m_SetupedMagazine[_TabNo] == false)
		{
			// 雑誌をセットアップ
			SetupMagazines (_TabNo + 1);
			m_SetupedMagazine[_TabNo] = true;
		}

		// タブのボタンを押し戻し
		List<Checkbox> _MagazineButtons = m_MagazineButtons[_TabNo];
		// Every button is turned On, then the one at _MagazineNo is turned Off to mark the shown
		// issue; _MagazineNo must be within the tab's button count.
		for (int i = 0; i < _MagazineButtons.Count; i ++)
		{
			_MagazineButtons[i].On(1);
		}

		// 表示中雑誌を強調
		_MagazineButtons[_MagazineNo].Off(1);

		// カルーセルに反映
		if (_JumpCarousel)
		{
			// Converts the position to a page index: with 4 buttons, position 0 is page 3.
			m_Carousels[_TabNo].JumpToPageIndex(_MagazineButtons.Count - _MagazineNo - 1, _JumpImmediately);
		}

		// Saves the selection so the next ShowTabAndMagazine or GetCurrentScroll uses it.
		m_SelectMagazineNo[_TabNo] = _MagazineNo;
	}

	/// <summary>
	/// タブと選択中の雑誌を表示へ
	/// </summary>
	/// <param name="_ForceReloadMagazine"></param>
	public void GoShowTabAndMagazine(bool _ForceReloadMagazine)
	{
		// Public entry that runs ShowTabAndMagazine without clearing a splash screen.
		StartCoroutine(ShowTabAndMagazine(_ForceReloadMagazine));
	}

	private IEnumerator ShowTabAndMagazine(bool _ForceReloadMagazine, bool eraseSplash = false)
	{
		// Shown at the start of each pass and hidden near the end once the tab and issue are
		// applied.
		ModalLoadingSign.Show(false);

		switch(LinkManager.instance.getScene())
		{
			//例)magazinepocket://magazine?magazine_type=1&magazine_id=7 or magazinepocket://magazine/1/7 で
			//第7回の週刊誌に飛ぶことができる
		case LinkManager.Scene.MAGAZINE:
			{
				// With a type, the id is turned into a position among that type's magazines. An id
				// that is not found gives position 0, and an invalid type falls back to weekly.
				if (LinkManager.instance.hasParam("magazine_type"))	//存在すれば
				{
					int _Type = LinkManager.instance.getParam("magazine_type");
					switch (_Type)
					{
						case MAGAZINE_TYPE_WEEKLY:
						case MAGAZINE_TYPE_MONTHLY:
						//有効な値
						break;
						default:
						//無効な値
						_Type = MAGAZINE_TYPE_WEEKLY;
						break;
					}
					// A missing magazine_id reads as 0.
					int _MagazineId = LinkManager.instance.getParam("magazine_id", 0);
					int _MagazineNo = 0;
					int max = m_MagazineConnectRes.magazines.Count;
					int tab = 0;
					// tab counts only magazines of the chosen type. For weekly ids 10, 12, 15 in
					// that order, id 15 gives position 2.
					for (int i = 0; i < max; i ++)
					{
						if (m_MagazineConnectRes.magazines[i].type == _Type)
						{
							if (m_MagazineConnectRes.magazines[i].id == _MagazineId)
							{
								_MagazineNo = tab;
								break;
							}

							//idの照合をpagerのページ番号の添え字に変換
							tab ++;
						}
					}
					SetTabNoAndMagazineId(_Type, _MagazineNo);
				}
				else if (LinkManager.instance.hasParam("magazine_id"))
				{
					// With only an id, the type is first taken from the matching magazine, with
					// weekly as the default; then its position among that type is found as above.
					int _MagazineId = LinkManager.instance.getParam("magazine_id", 0);
					int _MagazineNo = 0;
					int _Type = MAGAZINE_TYPE_WEEKLY;
					{
						int max = m_MagazineConnectRes.magazines.Count;
						for (int i = 0; i < max; i ++)
						{
							if (m_MagazineConnectRes.magazines[i].id == _MagazineId)
							{
								_Type = m_MagazineConnectRes.magazines[i].type;
								break;
							}
						}
					}

					{
						int max = m_MagazineConnectRes.magazines.Count;
						int tab = 0;
						for (int i = 0; i < max; i ++)
						{
							if (m_MagazineConnectRes.magazines[i].type == _Type)
							{
								if (m_MagazineConnectRes.magazines[i].id == _MagazineId)
								{
									_MagazineNo = tab;
									break;
								}

								//idの照合をpagerのページ番号の添え字に変換
								tab++;
							}
						}
					}
					SetTabNoAndMagazineId(_Type, _MagazineNo);
				}
			}
			break;
		case LinkManager.Scene.MAGAZINE_NEW:
			{
				if (LinkManager.instance.hasParam("magazine_type"))
				{
					int _Type = LinkManager.instance.getParam("magazine_type");
					switch (_Type)
					{
					case MAGAZINE_TYPE_WEEKLY:
					case MAGAZINE_TYPE_MONTHLY:
						//有効な値
						break;
					default:
						//無効な値
						_Type = MAGAZINE_TYPE_WEEKLY;
						break;
					}

					// A new-issue link selects position 0 of the requested type, or of the weekly
					// tab if the type is invalid.
					SetTabNoAndMagazineId(_Type, 0);
				}
			}
			break;
		case LinkManager.Scene.MAGAZINE_FREE:
			{
				if (LinkManager.instance.hasParam("magazine_type"))
				{
					int _Type = LinkManager.instance.getParam("magazine_type");
					int _MagazineNo = 0;

					switch(_Type)
					{
					case MAGAZINE_TYPE_WEEKLY:
						// A free link selects position 3 for weekly and 2 for monthly, limited to
						// the existing buttons below.
						_MagazineNo = 3;

						break;
					case MAGAZINE_TYPE_MONTHLY:
						_MagazineNo = 2;

						break;
					default:
						//無効な値
						_Type = MAGAZINE_TYPE_WEEKLY;
						_MagazineNo = 3;

						break;
					}

					// Keeps the position inside the button list. With only 2 weekly buttons,
					// position 3 becomes 1.
					_MagazineNo = Mathf.Clamp(_MagazineNo, 0, m_MagazineButtons[_Type - 1].Count - 1);

					SetTabNoAndMagazineId(_Type, _MagazineNo);
				}

			}
			break;
		}

		// Stored for ShowMagazine, which consumes it and resets it to false.
		m_ForceReloadMagazine = _ForceReloadMagazine;
		ShowTab (m_SelectTabNo);
		if (m_MagazineConnectRes != null)
		{
			// Issues are shown only if the response exists, jumping the carousel at once to the
			// saved position.
			ShowMagazine (m_SelectTabNo - 1, m_SelectMagazineNo[m_SelectTabNo-1], true, true);
		}

		// Once this runs, the carousel's index-changed callback may highlight buttons.
		ModalLoadingSign.Hide(true);
		m_ShowTabAndMagazine = true;

		// Only the first pass after OnLoad removes the boot camera, if one is still in the scene.
		if (eraseSplash)
		{
			//初回起動スプラッシュ消去
			GameObject boot_camera = GameObject.Find ("Boot Camera");
			if (boot_camera != null)
			{
				GameObject.DestroyImmediate (boot_camera);
				boot_camera = null;
			}

			yield return null;
		}
		
		yield break;
	}

	private void CloseSplashActivity()
	{
		// Runs once per load, after setup: checks the IAP system and starts the image-list
		// request.
		IAPManager.instance.CheckInitSystem();
		StartCoroutine(GetImageList());
	}

	/// <summary>
	/// カレントスクロール要素の取得
	/// </summary>
	/// <param name="isTransformOnly"></param>
	private void GetCurrentScroll(bool isTransformOnly = false)
	{
		// Turns the saved position into the page index used in the scroll view names. With 4
		// pages, position 0 maps to instance_ScrollView_<tab>_3.
		int _MagazineNo = m_Carousels[m_SelectTabNo - 1].getObjects().Count - 1 - m_SelectMagazineNo[m_SelectTabNo - 1];
		Transform _ScrollViewTransform = transform.Find((string)(
			StringBufferTemporary.Sbt.medium +
			@"Panel/MagazineCarousel_" +
			m_SelectTabNo +
			@"/instance_ScrollView_" +
			m_SelectTabNo +
			@"_" +
			_MagazineNo));
		if (_ScrollViewTransform != null)
		{
			m_CurrentScrollView = _ScrollViewTransform.gameObject;
			m_CurrentScrollContent = m_CurrentScrollView.transform.Find("ScrollContent").gameObject;
			m_CurrentRefreshSign = m_CurrentScrollView.transform.Find("RefreshSign").gameObject;

			// A full lookup also hides and unrotates the refresh icon and saves the content
			// position as the base for UpdateScroll.
			if (isTransformOnly == false)
			{
				TransformExtensions.SetLocalEulerAnglesZ(m_CurrentRefreshSign.transform, 0f);
				m_CurrentRefreshSign.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
				m_ScrollPosition = m_CurrentScrollContent.GetComponent<RectTransform>().anchoredPosition;
			}
		}
		else
		{
			// If the view is not found, all three references become null.
			m_CurrentScrollContent = m_CurrentScrollView = m_CurrentRefreshSign = null;
		}
	}

	/// <summary>
	/// ページインデックスの初期化
	/// </summary>
	private void ResetPageIndex()
	{
		// Resets the carousel's page index and then lines the buttons up with it.
		int _CarouselNo = m_SelectTabNo - 1;
		m_Carousels[_CarouselNo].ResetPageIndex();

		//チェックボックスの整列
		List<Checkbox> _CheckBoxes = m_MagazineButtons[_CarouselNo];
		for (int i = 0; i < _CheckBoxes.Count; i ++)
		{
			_CheckBoxes[i].On(1);
		}
		int _ObjectsCount = m_Carousels[_CarouselNo].getObjects().Count - 1;
		// The offset index counts pages in carousel order, so it is converted to a tab position
		// the same way as elsewhere.
		int _MagazineNo = _ObjectsCount - m_Carousels[_CarouselNo].GetOffsetIndex();
		_CheckBoxes[_MagazineNo].Off(1);
	}

	/// <summary>
	/// メニューボタン
	/// </summary>
	public void OnButtonMenu(bool _IsDirectOpen = false)
	{
		// Button taps go through the double-tap guard and open the side menu only while the
		// magazine scene group is current; a direct open skips both checks.
		if (_IsDirectOpen == false)
		{
			LinkManager.DoubleClickCheck(() =>
			{
				if (LinkManager.IsSameSceneGroup(LinkManager.Scene.MAGAZINE))
				{
					SideMenuFragment.Instance.OnClickMenuOpen();
				}
			});
		}
		else
		{
			SideMenuFragment.Instance.OnClickMenuOpen();
		}
	}

	/// <summary>
	/// ポイントボタン
	/// </summary>
	void OnButtonPointPayment()
	{
		// Opens point purchase, but only while the magazine scene group is current, and only once
		// per double tap.
		LinkManager.DoubleClickCheck(() =>
		{
			if (LinkManager.IsSameSceneGroup(LinkManager.Scene.MAGAZINE))
			{
				LinkManager.instance.execActivity(LinkManager.Scene.POINT_PURCHASE, -1, null, -1, -1, -1, true, false, false);
			}
		});
	}

	/// <summary>
	/// 雑誌タブを押した時の処理
	/// </summary>
	/// <param name="_TabNo"></param>
	private void OnClickTab(int _TabNo)
	{
		// Reports the tab, puts its bar on top, saves the tab, clears the TEX_GROUP_NAME requests
		// and redisplays with a forced rebuild.
		if (_TabNo == MAGAZINE_TYPE_WEEKLY)
		{
			CALLEVEL.GAManager.instance.sendEvent("003_gotop_syumaga");

			rtrsTabsWeekly.SetAsLastSibling();
		}
		else if (_TabNo == MAGAZINE_TYPE_MONTHLY)
		{
			CALLEVEL.GAManager.instance.sendEvent("003_gotop_betsumaga");

			rtrsTabsMonthly.SetAsLastSibling();
		}

		m_SelectTabNo = _TabNo;

		// 雑誌が表示されないバグの対応
		NetworkRequest.ApiDelete(TEX_GROUP_NAME);

		// true forces ShowMagazine to close the tab's adapters and build them again.
		StartCoroutine (ShowTabAndMagazine (true));
	}

	/// <summary>
	/// 雑誌ボタンを押した時の処理
	/// </summary>
	/// <param name="_TabNo"></param>
	/// <param name="_MagazineNo"></param>
	private void OnClickMagazine(int _TabNo, int _MagazineNo)
	{
		// Set before the jump so the carousel's index-changed callback leaves the buttons alone
		// until the page settles.
		m_OnClickMagazineButton = true;

		if (_TabNo == 0)
		{
			CALLEVEL.GAManager.instance.sendEvent("003_gotop_syumaga");
		}
		else if (_TabNo == 1)
		{
			CALLEVEL.GAManager.instance.sendEvent("003_gotop_betsumaga");
		}

		ShowMagazine(_TabNo, _MagazineNo, true, false);
	}

	/// <summary>
	/// エピソード一覧のボタンを押した時
	/// </summary>
	private void OnClickEpisode(int magazineId, MagazineAllConnection.Episode episode)
	{
		// Passes the magazine id, episode id and availability to the viewer launcher.
		LinkManager.instance.LaunchViewer(magazineId, episode.id, episode.isAvailable);
	}

	/// <summary>
	/// ビギンドラッグのコールバック
	/// </summary>
	/// <param name="bed"></param>
	private void OnBeginDrag(BaseEventData bed)
	{
		// architecture can not exec these methods, when app shutdown.
		if (ModalLoadingSign.m_IsShow || ! LinkManager.IsSameSceneGroup(LinkManager.Scene.MAGAZINE))
		{
			return;
		}

		// Any drag start is ignored while the loading sign is up or another scene group is
		// current. Otherwise the start point is saved in local space and the direction is left
		// undecided.
		PointerEventData ped = (PointerEventData) bed;
		Vector2 position = transform.InverseTransformPoint(ped.position);

		// ドラッグ開始位置を保存
		m_DragStartPosition = position;
		m_DragState = 0;

		// The carousel gets every drag start, so it can follow if the drag later turns out to be
		// horizontal.
		m_Carousels[m_SelectTabNo - 1].OnBeginDrag(bed);

		// Full lookup: saves the list's current position and resets the refresh icon for this
		// drag.
		GetCurrentScroll(false);

		m_IsScrollMove = true;
		m_ScrollMoveTypeOld = ScrollMoveType.UNCERTAIN;

		// すでに横移動してる場合(=慣性によるスクロールのアニメが再生されているとき)は縦スクロール不可
		if (m_Carousels[m_SelectTabNo - 1].IsMovingHorizontal(100.0f) == true)
		{
			// If the carousel is already sliding fast from a previous flick, this drag is locked
			// to paging.
			m_DragState = 1;		// 強制で横スクロール
			m_ScrollMoveTypeOld = ScrollMoveType.VERTICAL;
		}
	}

	/// <summary>
	/// バナー用
	/// </summary>
	public void OnBeginDragFromBanner(Carousel _Carousel, BaseEventData bed)
	{
		// Called for drags that begin on a banner; it performs a normal drag start and then stops
		// vertical scrolling on all lists.
		if (ModalLoadingSign.m_IsShow || ! LinkManager.IsSameSceneGroup(LinkManager.Scene.MAGAZINE))
		{
			return;
		}

		OnBeginDrag(bed);
		EnableVerticalScroll(false);
	}

	/// <summary>
	/// ドラッグのコールバック
	/// </summary>
	/// <param name="bed"></param>
	private void OnDrag(BaseEventData bed)
	{
		// The direction is decided on the first event that has moved more than 10 units from the
		// start, and later events follow that decision.
		if (ModalLoadingSign.m_IsShow || ! LinkManager.IsSameSceneGroup(LinkManager.Scene.MAGAZINE))
		{
			return;
		}

		PointerEventData ped = (PointerEventData) bed;

		// １回目のチェック
		if (m_DragState == 0)
		{
			// Below 10 units the gesture stays undecided, so small jitters are not taken as a
			// swipe.
			Vector2 position = transform.InverseTransformPoint(ped.position);
			float distance = Vector2.Distance(position, m_DragStartPosition);
			if (distance > 10f)
			{
				//====================================================================
				// スワイプ角度を調べてスクロール方向を決定
				// m_DragState = 1 横スクロール, 2 縦スクロール
				//
				Vector2 offset = position - m_DragStartPosition;
				// Angles within 45 degrees of the horizontal axis page the carousel. An offset of
				// (20, 5) is about 14 degrees and pages; (3, 20) is about 81 degrees and scrolls.
				float angle = Mathf.Atan2(offset.y, offset.x) * Mathf.Rad2Deg;
				if ((Mathf.Abs(angle) < 45f) || (135f < Mathf.Abs(angle)))
				{
					//====================================================================
					// 横スクロール
					//
					m_IsTapNow = false;			// スワイプしたのでタップの処理はしない
					// Horizontal: cancels the tap and stops inertia in every list of both
					// carousels, so no list keeps moving under the paging.
					m_DragState = 1;
					m_ScrollMoveTypeOld = ScrollMoveType.HORIZON;

					//各スクロールビューの慣性を止める
					for (int i = 0; i < 2; i ++)
					{
						for (int j = 0; j < m_Carousels[i].getObjects().Count; j ++)
						{
							ScrollRectExt _Scroll = m_Carousels[i].getObjects()[j].GetComponent<ScrollRectExt>();
							_Scroll.velocity = Vector2.zero;
						}
					}
				}
				else
				{
					//====================================================================
					// 縦スクロール
					//
					m_Carousels[m_SelectTabNo-1].AdjustMoveHorizontal();

					// Vertical: the carousel snaps to its page, and the full lookup saves the base
					// position before the list is moved.
					GetCurrentScroll();

					m_IsTapNow = false;		// スワイプしたのでタップの処理はしない
					m_DragState = 2;
					m_ScrollMoveTypeOld = ScrollMoveType.VERTICAL;
					EnableVerticalScroll(true);

					// Vertical scrolling is turned on, and the content is moved by the distance
					// already covered, so the list catches up with the finger.
					RectTransform _Rect = m_CurrentScrollContent.GetComponent<RectTransform>();
					TransformExtensions.AddAnchoredPositionY(_Rect, offset.y);
				}
			}
		}

		// ２回目のチェック
		if (m_DragState == 1)
		{
			//====================================================================
			// 横スクロール（カルーセル）
			//
			ped.position = new Vector2(ped.position.x, 0f);
			// Receives the event with its y set to zero, so the carousel follows horizontal motion
			// only.
			m_Carousels[m_SelectTabNo - 1].OnDrag(bed);
		}

		//「下にスワイプして更新」画像の表示
		float _Value = Mathf.Clamp(m_PullRefleshThreshld + m_CurrentScrollContent.GetComponent<RectTransform>().anchoredPosition.y, 0f, m_PullRefleshThreshld);
		// The icon fades in as the list is pulled past its top. With threshold 200 and content y
		// of -100, the value is 100 and alpha is 0.5, giving -180 degrees; at -200 or below, alpha
		// is 1.
		float _Alpha = 1.0f - (_Value/m_PullRefleshThreshld);
		m_CurrentRefreshSign.GetComponent<Image>().SetColorA(_Alpha);	//フェード
		m_CurrentRefreshSign.transform.SetLocalEulerAnglesZ(-_Alpha * 360);		//回転
	}

	/// <summary>
	/// バナー用
	/// </summary>
	public void OnDragFromBanner(Carousel _Carousel, BaseEventData bed)
	{	
		// Banner drags set a vertical offset for UpdateScroll instead of moving the content
		// directly.
		if (ModalLoadingSign.m_IsShow || ! LinkManager.IsSameSceneGroup(LinkManager.Scene.MAGAZINE))
		{
			return;
		}

		PointerEventData ped = (PointerEventData) bed;
		Vector2 position = transform.InverseTransformPoint(ped.position);

		Vector2 offset = position - m_DragStartPosition;

		// オフセットが半額になる対処
		m_ScrollOffsetY = offset.y * 0.5f;

		// Halving compensates for banner offsets arriving doubled; a vertical angle also stops the
		// banner carousel from taking drag events until OnEndDragFromBanner turns them back on.
		float angle = Mathf.Atan2(offset.y, offset.x) * Mathf.Rad2Deg;
		if ((Mathf.Abs(angle) < 45f) || (135f < Mathf.Abs(angle)))
		{
			// 横スクロールの時は何もしない
		}
		else
		{
			// 縦スクロールの時はCarouselのドラッグ処理を無効にする
			_Carousel.m_EnableEventOnDrag = false;
		}

		// The state is marked vertical whatever the angle, so the end handler takes the scroll and
		// refresh path.
		m_DragState = 2;
	}

	/// <summary>
	/// エンドドラッグのコールバック
	/// </summary>
	/// <param name="bed"></param>
	private void OnEndDrag(BaseEventData bed)
	{
		if (ModalLoadingSign.m_IsShow || ! LinkManager.IsSameSceneGroup(LinkManager.Scene.MAGAZINE))
		{
			return;
		}
	
		// Vertical scrolling is turned back on at every drag end, including paging drags that
		// turned it off.
		EnableVerticalScroll(true);

		PointerEventData ped = (PointerEventData) bed;
		// A paging drag ends the carousel drag and lines the buttons up with the page it lands on.
		if (m_DragState == 1)
		{
			//横スクロール
			ped.position = new Vector2(ped.position.x, 0f);
			m_Carousels[m_SelectTabNo - 1].OnEndDrag(bed);

			m_1stDragBegins[m_SelectTabNo - 1] = false;
			ResetPageIndex();

			//タップの処理を無効化(念のため)
			m_IsTapNow = false;
		}
		else
		{
			// A drag that ends while still undecided is classified here by the same 10-unit
			// distance and 45-degree rule as OnDrag.
			if (m_DragState == 0)
			{
				Vector2 position = transform.InverseTransformPoint(ped.position);
				float distance = Vector2.Distance(position, m_DragStartPosition);
				if (distance > 10f)
				{
					Vector2 offset = position - m_DragStartPosition;
					float angle = Mathf.Atan2(offset.y, offset.x) * Mathf.Rad2Deg;
					if ((Mathf.Abs(angle) < 45f) || (135f < Mathf.Abs(angle)))
					{
						ped.position = new Vector2(ped.position.x, 0f);
						m_Carousels[m_SelectTabNo - 1].OnEndDrag(bed);

						m_1stDragBegins[m_SelectTabNo - 1] = false;
						ResetPageIndex();

						//タップの処理を無効化(念のため)
						m_IsTapNow = false;
					}
					else
					{
						//縦スクロールの最後の処理

						m_DragState = 2;		// 強制で縦スクロール
						// A short vertical drag is treated as a flick: the offset is doubled,
						// applied to the content, and turned into a velocity 10 times that size.
						EnableVerticalScroll(true);
						offset.y *= 2;

						RectTransform _Rect = (m_CurrentScrollContent == null) ? null : m_CurrentScrollContent.GetComponent<RectTransform>();
						if (_Rect != null)
						{
							TransformExtensions.AddAnchoredPositionY(_Rect, offset.y);
						}
						ScrollRectExt _Scroll = (m_CurrentScrollView == null) ? null : m_CurrentScrollView.GetComponent<ScrollRectExt>();
						if (_Scroll != null)
						{
							// An offset of 15 becomes 30, moving the content by 30 and setting the
							// velocity to 300.
							_Scroll.velocity = new Vector2(0, offset.y * 10);
							m_IsTapNow = false;
						}
					}
				}
			}
			else
			{
				//タップの処理を無効化
				m_IsTapNow = false;
			}

			//====================================================================
			// リフレッシュ
			if (m_PullRefleshThreshld + m_CurrentScrollContent.GetComponent<RectTransform>().anchoredPosition.y < 0f)
			{
				// Releasing after pulling more than the threshold past the top, for example with
				// content y at -250 and threshold 200, reloads the whole screen through
				// ProcessCoroutine.
				ProcessCoroutine(OnLoad(true));
			}
		}

		// The refresh icon is hidden at the end of every drag.
		if (m_CurrentRefreshSign != null)
		{
			m_CurrentRefreshSign.GetComponent<Image>().SetColorA(0f);
		}

		// Stops UpdateScroll from applying a banner offset after the drag.
		m_ScrollOffsetY = 0.0f;
	}

	/// <summary>
	/// バナー用
	/// </summary>
	public void OnEndDragFromBanner(Carousel _Carousel, BaseEventData bed)
	{
		// Turns banner carousel drag events back on before the shared end handler runs.
		_Carousel.m_EnableEventOnDrag = true;
		OnEndDrag(bed);
		
		//タップの処理を無効化(念のため)
		m_IsTapNow = false;
	}

	/// <summary>
	/// 入力判定(タップ専用)
	/// </summary>
	private void UpdateTouch()
	{
		//====================================================================
		// architecture can not exec these methods, when app shutdown.
		if (isTutorial || ModalLoadingSign.m_IsShow || ! LinkManager.IsSameSceneGroup(LinkManager.Scene.MAGAZINE))
		{
			// Touches are ignored during the tutorial, while loading, and outside the magazine
			// scene group, and the tap flag is cleared.
			m_IsTapNow = false;		// 一応タップの処理を無効化する
			return;
		}

		// Reads only the first touch, in line with multi-touch being turned off in OnLoad.
		if (Input.touchCount > 0)
		{
			if (Input.touches[0].phase == TouchPhase.Began)
			{
				// A new touch starts undecided. If the previous frame saw motion, the touch counts
				// as a scroll, not a tap.
				m_DragState = 0;
				m_IsTapNow = true;
				m_TapOnPos = Input.touches[0].position;

				m_IsScrollMove = (m_ScrollMoveTypeOld != ScrollMoveType.NONE) ? true : false;
			}
			else if (Input.touches[0].phase == TouchPhase.Ended)
			{
				// Handles quick swipes that ended before any drag event decided a direction.
				if ((m_IsTapNow == true) &&
					(m_DragState == 0))
				{
					m_TapOffPos  = Input.touches[0].position;

					// Moves of 3 pixels or less count as a tap and are left alone; horizontal ones
					// are ignored too.
					if (Vector2.Distance(m_TapOffPos, m_TapOnPos) > 3f)
					{
						Vector2 _Dragdiff = m_TapOffPos - m_TapOnPos;
						// スワイプ角度を調べてスクロール方向を決定
						float angle = Mathf.Atan2(_Dragdiff.y, _Dragdiff.x) * Mathf.Rad2Deg;
						if ((Mathf.Abs(angle) < 45f) || (135f < Mathf.Abs(angle)))
						{
							//何もしない
						}
						else
						{
							// A vertical flick is applied only when the current tab's carousel
							// exists and is not sliding sideways.
							if ((m_Carousels != null) &&
								(1 <= m_SelectTabNo) &&
								(m_SelectTabNo <= 2) &&
								(m_Carousels[m_SelectTabNo - 1] != null) &&
								(m_Carousels[m_SelectTabNo - 1].IsMovingHorizontal(0.1f) == false)
							)
							{
								EnableVerticalScroll(true);
								GetCurrentScroll(true);
								// Same flick rule as OnEndDrag: a 20 pixel swipe becomes a move of
								// 40 and a velocity of 400.
								_Dragdiff.y *= 2;

								RectTransform _Rect = (m_CurrentScrollContent == null) ? null : m_CurrentScrollContent.GetComponent<RectTransform>();
								if (_Rect != null)
								{
									TransformExtensions.AddAnchoredPositionY(_Rect, _Dragdiff.y);
								}
								ScrollRectExt _Scroll = (m_CurrentScrollView == null) ? null : m_CurrentScrollView.GetComponent<ScrollRectExt>();
								if (_Scroll != null)
								{
									_Scroll.velocity = new Vector2(0, _Dragdiff.y * 10);

									m_IsScrollMove = true;
								}
							}
						}
					}
				}
			}
			else if (Input.touches[0].phase == TouchPhase.Canceled)
			{
				// A cancelled touch is never treated as a tap.
				m_IsTapNow = false;
			}
		}
	}

	/// <summary>
	/// スクロール処理
	/// </summary>
	private void UpdateScroll()
	{
		//====================================================================
		// スクロール処理
		if (! Mathf.Approximately(m_ScrollOffsetY, 0f))
		{
            // Runs only while a banner drag has set a nonzero offset, and applies it to the base
            // saved at drag start, so the position does not drift from frame to frame.
            Vector2 _Position = m_ScrollPosition;
            _Position.y += m_ScrollOffsetY;
			m_CurrentScrollContent.GetComponent<RectTransform>().anchoredPosition = _Position;

			//「下にスワイプして更新」画像の表示
			float _Value = Mathf.Clamp(m_PullRefleshThreshld + m_CurrentScrollContent.GetComponent<RectTransform>().anchoredPosition.y, 0f, m_PullRefleshThreshld);
			float _Alpha = 1.0f - (_Value/m_PullRefleshThreshld);
			m_CurrentRefreshSign.GetComponent<Image>().SetColorA(_Alpha);	//フェード
			m_CurrentRefreshSign.transform.SetLocalEulerAnglesZ(-_Alpha * 360);		//回転
		}
	}

	/// <summary>
	/// スクロール中かどうかを返します。
	/// </summary>
	/// <returns></returns>
	public bool IsScrollMoving()
	{
		// Returns m_IsScrollMove, which is set in the cases listed at its declaration.
		if (m_IsScrollMove)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// 容量チェック
	/// </summary>
	private void ShowStrageCheckPopup()
	{
		// The flag is cleared before the dialog is shown, so it appears once per request.
		if (m_ShowStrageCheckPopup)
		{
			m_ShowStrageCheckPopup = false;

			//====================================================================
			// 容量が大きければダイアログを表示
			//
			CALLEVEL.GAManager.instance.sendScreenView("014_datadelete");

			var _Dialog = new SystemDialog.Dialog3Button();
			// The size is formatted with two decimals for the message.
			var _MBytes = string.Format("{0:F}", m_ShowStrageCheckMBytes);
			_Dialog.Text = (string)(StringBufferTemporary.Sbt.medium + "現在の保存容量" + _MBytes + "MB\n保存データ容量が大きくなっています。\n古い漫画データを削除しますか？\n削除しても再度閲覧は可能です");
			_Dialog.Button1Text = "はい";
			_Dialog.Button2Text = "あとで";
			_Dialog.Button3Text = "いいえ";
			// Yes resets the stored threshold to 0 and opens the data management screen after the
			// dialog closes.
			_Dialog.Action1 = () =>
			{
				CALLEVEL.GAManager.instance.sendEvent("014_datadelete_yes");

				SystemDialog.HideWithCallback(
					() =>
					{
						UserManager.setCheckStrageSize(0);

						//一定容量削除ページへ遷移
						LinkManager.instance.launchActivity("magazinepocket://setting/data_management", true);
					},
					true
				);
			};

			_Dialog.Action2 = () =>
			{
				CALLEVEL.GAManager.instance.sendEvent("014_datadelete_later");

				SystemDialog.HideWithCallback(() =>
				{
					//前回の容量から600MB増えたら再表示
					int _i = (int)m_ShowStrageCheckMBytes / 600;
					// Later stores the next multiple of 600 above the current size: 1300 MB gives
					// 1300/600 = 2, so the threshold is 1800.
					UserManager.setCheckStrageSize((_i + 1) * 600);
				}, true);
			};

			_Dialog.Action3 = () =>
			{
				CALLEVEL.GAManager.instance.sendEvent("014_datadelete_no");

				SystemDialog.HideWithCallback(
					() =>
					{
						// No resets the stored threshold to 0.
						UserManager.setCheckStrageSize(0);
					},
					true
				);
			};

			SystemDialog.ShowDialog3Button(_Dialog, 400f);
		}
		else
		{
			//====================================================================
			// 残り容量が100MBを切っていたらダイアログを表示
			//
			long _AvailableStorageSize = Util.GetAvailableStorageSize();
			// Otherwise, the OK dialog is shown when the free storage value from
			// Util.GetAvailableStorageSize is under 100.
			if (_AvailableStorageSize < 100L)
			{
				SystemDialog.ShowDialogOk(new SystemDialog.DialogOk()
				{
					Text = "残りの保存容量が100MBを切りました\n\n古い漫画データを削除するか\n他のアプリケーションの削除をおすすめいたします。"
				}, 256f);
			}
		}
	}

	/// <summary>
	/// 画像リストを取得する
	/// </summary>
	/// <returns></returns>
	private IEnumerator GetImageList()
	{
		// Only the first successful result is kept. Non-subscribers and users with auto-download
		// off skip the request.
		if (m_MagazinImageList != string.Empty)
		{
			yield break;
		}

		if (! UserManager.getIsSubscriber())
		{
			yield break;
		}

		if (! UserManager.isAutoDownload())
		{
			yield break;
		}

		// A single attempt with no retry; on error the cached list stays empty, so the next load
		// tries again.
		using(var api = new ApiConnectionBase("magazine/image_list", "GET", null, "GetImageList", ApiConnection.RETRY_MODE.NO_RETRY_AND_THRU))
		{
			yield return api;

			if (api.IsError())
			{
				yield break;
			}

			// The list starts with 1| when Wi-Fi only is on and 0| otherwise, then the magazine id
			// and a comma, then episode|url, for each image not yet in the file cache.
			StringBufferTemporary.Sbt _MagazinImageList = StringBufferTemporary.Sbt.large;

			int _MagazineId = api.GetJsonData().GetInt("magazine_id");
			JsonData _Episodes = api.GetJsonData()["episodes"];

			if (UserManager.isEnableOnWifi())
			{
				_MagazinImageList.Add("1|");
			}
			else
			{
				_MagazinImageList.Add("0|");
			}
			_MagazinImageList.Add(StringBufferTemporary.Sbt.medium + _MagazineId + @",");
			for (int i=0; i<_Episodes.Count;i ++)
			{
				int _EpisodeId = _Episodes[i].GetInt("episode_id");
				JsonData _ImageUrls = _Episodes[i]["image_urls"];

				for (int j=0; j<_ImageUrls.Count; j ++)
				{
					// Images already in the cache for this magazine and episode are left out.
					if (! FileCacheUtil.IsExist(_ImageUrls[j].ToString(), _MagazineId, _EpisodeId))
					{
						_MagazinImageList.Add(StringBufferTemporary.Sbt.medium + _EpisodeId + @"|");
						_MagazinImageList.Add(StringBufferTemporary.Sbt.medium + _ImageUrls[j].ToString() + @",");
					}
				}
			}

			if ((string)_MagazinImageList != string.Empty)
			{
				m_MagazinImageList = (string)_MagazinImageList;
			}
		}
	}

	/// <summary>
	/// アプリケーションポーズ
	/// </summary>
	/// <param name="_PauseStatus"></param>
	/// <remarks>アプリケーションがバックグラウンドになると呼ばれます。</remarks>
	private void OnApplicationPause(bool _PauseStatus)
	{
		// Only the change into the paused state calls the Java class's static Start; resuming does
		// nothing.
		if (! _PauseStatus)
		{
			return;
		}

		using (AndroidJavaClass jc = new AndroidJavaClass ("com.bradefen.downloader.DownloaderService")) {
			jc.CallStatic ("Start");
		}
	}

	/// <summary>
	/// デバッグ情報の設定
	/// </summary>
	private void SetDebugInfo()
	{
		//====================================================================
		// デバッグ情報を非表示
		//
		var _DebugInfo = GameObject.Find("Main Camera/Canvas/Top/DebugInfo");
		// The debug info object is hidden if it is present.
		if (_DebugInfo != null)
			_DebugInfo.SetActive(false);
	}

	/// <summary>
	/// Opens the web view page. It creates the web view object once, fits it between the header and
	/// footer, loads the URL, waits up to 20 seconds, then hides the visible carousel and starts
	/// the button updater.
	/// </summary>
	public IEnumerator ShowWebView(string _Url)
	{
		m_ShowWebView = true;
		// The external back-key control is turned on while the page is open, and turned off again
		// on failure and in HideWeb.
		LinkManager.instance.SetEnableExternalControlBackKey(true);

		ModalLoadingSign.Show(true);

		GameObject _WebViewGameObject = this.transform.Find("WebViewPage/WebViewObject").gameObject;
		var _WebViewObject =_WebViewGameObject.GetComponent<WebViewObject>();
		// The component is added and set up only once; later calls reuse it.
		if (_WebViewObject == null)
		{
			_WebViewObject = _WebViewGameObject.AddComponent<WebViewObject>();
			_WebViewObject.Init(
				(msg) =>
				{
				},
				false,
				true
			);
			_WebViewObject.SetCenterPositionWithScale(Vector2.zero, Vector2.zero);
		}
		_WebViewObject.SetVisibility(false);

		GameObject _Header = this.transform.Find("WebViewPage/Header").gameObject;
		GameObject _Footer = this.transform.Find("WebViewPage/Footer").gameObject;

		// The header height includes its downward offset; heights are in canvas units until scaled
		// below.
		float _HeaderHeight = _Header.GetComponent<RectTransform>().sizeDelta.y - _Header.GetComponent<RectTransform>().anchoredPosition.y;
		float _FooterHeight = _Footer.GetComponent<RectTransform>().sizeDelta.y;
		float _ViewHeight = Screen.height - _HeaderHeight - _FooterHeight;
		float _ScreenHeight = Screen.height;

		// Canvas units are converted to pixels by screen width over 1080, or over 2592 on tablets.
		// A 1440 pixel phone gives 1.333, so a 200 unit header is about 267 pixels.
		float _Scale = (float)(Screen.width) / (Util.isTablet() ? 2592f : 1080f);
		_HeaderHeight = _HeaderHeight * _Scale;
		_FooterHeight = _FooterHeight * _Scale;
		_ViewHeight = _ScreenHeight - _HeaderHeight - _FooterHeight;

		// The web view starts just under the header and fills the screen height minus the header
		// and footer.
		_WebViewObject.SetCenterPositionWithScale(new Vector2(0, _HeaderHeight), new Vector2(Screen.width, _ViewHeight));

		// Hardware acceleration is turned on when the reported OS version parses to 19 or more.
		if (System.Int32.Parse(Util.getOSVersion(true)) >= 19)
		{
			_WebViewObject.SetHardwareAccelerated(true);
		}

		_WebViewObject.SetVisibility(false);

		_WebViewObject.LoadURL(_Url);

		// The view stays hidden while it loads; after half a second, WaitForWebViewLoad waits up
		// to 20 seconds.
		yield return new WaitForSeconds(0.5f);

		WaitForWebViewLoad _WaitForWebViewLoad = new WaitForWebViewLoad(_WebViewObject, 20f);
		yield return _WaitForWebViewLoad;

		ModalLoadingSign.Hide(true);

		//Web表示に失敗した場合
		if (0 >= _WaitForWebViewLoad.m_TimeoutSeconds)
		{
			// A non-positive remaining time means the load timed out. The flags and back-key
			// control are reset, and the page is never shown.
			m_ShowWebView = false;
			LinkManager.instance.SetEnableExternalControlBackKey(false);

			InvalidCoroutine();
			yield break;
		}

		//表示中のカルーセルを隠す
		for (int i=1; i<3; i++)
		{
			// The first active carousel is hidden and its number saved, so HideWeb can show it
			// again.
			Transform _Check = this.transform.Find((string)(StringBufferTemporary.Sbt.small + "Panel/" + "MagazineCarousel_" + i));
			if ((_Check != null) && (_Check.gameObject.activeSelf == true))
			{
				hideMagazineCarouselNo = i;
				_Check.gameObject.SetActive(false);
				break;
			}
		}

		this.transform.Find("WebViewPage").gameObject.SetActive(true);


		this.transform.Find ("WebViewPage/CaptionText").GetComponent< Text > ().color = Color.white;

		_WebViewObject.SetVisibility(true);

		// The back key is routed to BackKeyCallbackWeb while the page is open, and HideWeb removes
		// it.
		GaltaZa.instance.RegisterBackKeyCallback(BackKeyCallbackWeb, 0, true);

		// Kept in a field so HideWeb can stop the arrow updater.
		m_UpdateWebViewCoroutine = UpdateWebViewButtons();
		StartCoroutine(m_UpdateWebViewCoroutine);

		// Marks the tracked coroutine as finished once the page is shown.
		InvalidCoroutine();
	}

	/// <summary>
	/// Hides and destroys the web view component, restores the hidden carousel, stops the arrow
	/// updater, and removes the back-key routing.
	/// </summary>
	public void HideWeb()
	{
		var _WebViewGameObject = this.transform.Find("WebViewPage/WebViewObject").gameObject;
		if (_WebViewGameObject == null)
		{
			return;
		}
		var _WebViewObject = _WebViewGameObject.GetComponent<WebViewObject>();
		if (_WebViewObject != null)
		{
			_WebViewObject.SetVisibility(false);

			_WebViewObject.SetHardwareAccelerated(false);

			// Destroy removes the component at the end of the frame; ShowWebView makes a new one
			// next time.
			GameObject.Destroy(_WebViewObject);

			// Only the carousel saved by ShowWebView is reactivated.
			Transform _Check = this.transform.Find((string)(StringBufferTemporary.Sbt.small + "Panel/" + "MagazineCarousel_" + hideMagazineCarouselNo));
			if (_Check != null)
			{
				_Check.gameObject.SetActive(true);
			}
		}

		this.transform.Find("WebViewPage").gameObject.SetActive(false);

		//Webviewを閉じるにあわせて、ボタン位置の更新をやめる
		if (m_UpdateWebViewCoroutine != null)
		{
			StopCoroutine(m_UpdateWebViewCoroutine);
			m_UpdateWebViewCoroutine = null;
		}

		// When the current scene is the event scene, SetActivityEnd(false, false) is called.
		if (LinkManager.instance.getNowScene() == LinkManager.Scene.EVENT)
		{
			LinkManager.instance.SetActivityEnd(false, false);
		}

		GaltaZa.instance.RemoveBackKeyCallback(BackKeyCallbackWeb, 0, true);
		LinkManager.instance.SetEnableExternalControlBackKey(false);
		m_ShowWebView = false;
	}

	/// <summary>
	/// Closes the page on back key only if LinkManager allows the back key; with no LinkManager, it
	/// is allowed.
	/// </summary>
	private void BackKeyCallbackWeb(int _UserData)
	{
		bool isEnableBackKey = true;
		if (LinkManager.instance != null)
		{
			isEnableBackKey = LinkManager.instance.IsEnableBackKey(false);
		}

		if (isEnableBackKey)
		{
			LinkManager.DoubleClickCheck(()=>
			{
				HideWeb();
			});
		}
	}

	/// <summary>
	/// Does nothing unless the page is active; otherwise it steps back in the web view's history
	/// when possible.
	/// </summary>
	private void GoBackWebView()
	{
		var _WebViewPage = this.transform.Find("WebViewPage");
		if (_WebViewPage.gameObject.activeSelf == false)
		{
			return;
		}

		var _UniWebView = _WebViewPage.Find<WebViewObject>("WebViewObject");
		// The forward variant below follows the same rule.
		if (_UniWebView.CanGoBack())
		{
			_UniWebView.GoBack();
		}
	}

	private void GoForwardWebView()
	{
		var _WebViewPage = this.transform.Find("WebViewPage");
		if (_WebViewPage.gameObject.activeSelf == false)
		{
			return;
		}

		var _UniWebView = _WebViewPage.Find<WebViewObject>("WebViewObject");
		if (_UniWebView.CanGoForward())
		{
			_UniWebView.GoForward();
		}

	}

	//============================================
	// WebView上の左右の矢印ボタンの位置調整
	//
	private System.Collections.IEnumerator m_UpdateWebViewCoroutine = null;

	/// <summary>
	/// Runs until HideWeb stops it, refreshing the arrow buttons every half second.
	/// </summary>
	private IEnumerator UpdateWebViewButtons()
	{
		while (true)
		{
			Transform _WebViewPage = this.transform.Find("WebViewPage");
			var _UniWebView = _WebViewPage.Find<WebViewObject>("WebViewObject");
			// While the web view is missing, it waits and checks again instead of touching the
			// buttons.
			if (_UniWebView == null)
			{
				yield return new WaitForSeconds(0.5f);
				continue;
			}
			var _BackButton = _WebViewPage.Find("Footer/BackButton");
			var _ForwardButton = _WebViewPage.Find("Footer/ForwardButton");

			// The arrows sit 300 units from the center on tablets and 150 on phones.
			_BackButton.GetComponent<RectTransform>().anchoredPosition = m_isTablet ? new Vector2(-300f, 0f) : new Vector2(-150f, 0f);
			_ForwardButton.GetComponent<RectTransform>().anchoredPosition = m_isTablet ? new Vector2(300f, 0f) : new Vector2(150f, 0f);

			// Each arrow shows the normal sprite and accepts taps only when the web view can move
			// in that direction; otherwise it shows the second sprite and is disabled.
			if (_UniWebView.CanGoBack())
			{
				_BackButton.GetComponent<Image>().sprite = Resources.Load<Sprite>("res/btn_arrowright@3x");
				_BackButton.GetComponent<Button>().interactable = true;
			}
			else
			{
				_BackButton.GetComponent<Image>().sprite = Resources.Load<Sprite>("res/btn_arrowright2@3x");
				_BackButton.GetComponent<Button>().interactable = false;
			}
			if (_UniWebView.CanGoForward())
			{
				_ForwardButton.GetComponent<Image>().sprite = Resources.Load<Sprite>("res/btn_arrowright@3x");
				_ForwardButton.GetComponent<Button>().interactable = true;

			}
			else
			{
				_ForwardButton.GetComponent<Image>().sprite = Resources.Load<Sprite>("res/btn_arrowright2@3x");
				_ForwardButton.GetComponent<Button>().interactable = false;
			}
			yield return new WaitForSeconds(0.5f);
		}
	}

	/// <summary>
	/// The _Id argument is ignored; the page is closed in every case.
	/// </summary>
	private void CloseWebViewButton(int _Id)
	{
		HideWeb();
	}
}
