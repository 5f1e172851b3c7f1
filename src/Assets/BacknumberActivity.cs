/*
 * Drives the back-number screen, which lists titles and magazines under three tabs: a
 * ranking-style title list, a kana-ordered title list with search and an index bar, and a magazine
 * list. Start builds the tabs and two magazine-type checkboxes, then replays any tab request that
 * arrived before the tab existed. Selecting a tab fetches its data once through a connection
 * coroutine. Each render clears the scroll content and filters items by the checked magazine
 * types. Every render resizes the list container to fit the header in use. The static
 * m_IndexPositions list is shared with the kana index bar: Clear refills it with one NaN per kana,
 * and PushButton scrolls to the stored position.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;
using Debug = UnityEngine.Debug;

/**
 * 作品・雑誌一覧
 */
public class BacknumberActivity : MonoBehaviour
{
    /// <summary>
    /// Romanised index keys, used to build the names of the index-bar buttons. Their order must
    /// match m_Charactors_JP, m_Charactors_No and m_IndexPositions, because the same index selects
    /// the button, the tracking number and the scroll position.
    /// </summary>
    public static readonly string[] m_Charactors_EN = { "a", "ka", "sa", "ta", "na", "ha", "ma", "ya", "ra", "wa", "wo", "n" };
    public static readonly string[] m_Charactors_JP = { "あ", "か", "さ", "た", "な", "は", "ま", "や", "ら", "わ", "を", "ん" };
    /// <summary>
    /// Tracking values sent by PushButton, one per index key, so pressing the first key reports 1
    /// and pressing the last reports 12.
    /// </summary>
    public static readonly int[] m_Charactors_No = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 };
    /// <summary>
    /// Scroll positions for each kana index. Clear resets the list to twelve NaN entries;
    /// PushButton uses 0 for any entry still NaN.
    /// </summary>
    public static List<float> m_IndexPositions = new List<float>();
    
    private const string TabName2 = "５０音順";
	private const string TabName3 = "雑誌";

    private Transform TrsToolbar;
    private Transform TrsScrollView;
    private Transform TrsScrollContent;
	private Transform TrsTab;
	private Transform TrsCheckbox;

    /// <summary>
    /// The index bar and the search header are created together the first time renderTitlesKana
    /// runs. Until then both stay null, so other renders check m_IndexBarTransform before hiding
    /// them.
    /// </summary>
    private Transform m_IndexBarTransform = null;
    private Transform m_SearchHeaderTransform = null;

    private IEnumerator coroutine;
    private Checkbox checkbox;
	private Tab tab;

	private BacknumberMagazineAdapter magazineAdapter;
	private BacknumberTitleAdapter    titleAdapterKana;
	private BacknumberTitleAdapter    titleAdapterRecommend;

	private BacknumberMagazineAdapter.CellInfoViewData   magazineCellViewData;
	private BacknumberTitleAdapter.CellInfoViewData      titleCellViewDataKana;
	private BacknumberTitleAdapter.CellInfoViewData      titleCellViewDataRecommend;

	private StoreMagazineConnection.Response magazineRes;
    private StoreTitleConnection.Response    titleRes;
    private List<StoreTitleConnection.Title> m_SearchedTitles;

    /// <summary>
    /// A tab number requested through OnSelectTab before Start created the tab; -1 means none is
    /// pending. While it is set, OnSelectTab skips the scene change, because OnLoad resets it only
    /// after replaying the tab.
    /// </summary>
    private int delayTabNo = -1;
	/// <summary>
	/// The last tab shown. The scroll view is reset to the top only when the tab actually changes,
	/// so checkbox toggles keep the current scroll position.
	/// </summary>
	private int prevTabNo  = -1;

	// 表示可能な雑誌タイプ
	public int[] DisplayMagazineTypes = new int[] { 1, 2 };

    /// <summary>
    /// Caches the panel children in Awake. Awake runs before Start, so later lookups can use these
    /// transforms.
    /// </summary>
    private void Awake() {
        Transform _PanelBackNumber = transform.Find("Panel");
        TrsToolbar = _PanelBackNumber.Find("toolbar");
        TrsTab = _PanelBackNumber.Find("tab");
		TrsCheckbox = _PanelBackNumber.Find("checkbox");
        TrsScrollView = _PanelBackNumber.Find("activity_container/ScrollView");
        TrsScrollContent = TrsScrollView.Find("ScrollContent");
    }
    

    /// <summary>
    /// Runs as a coroutine but finishes in one frame. It wires the toolbar buttons, builds three
    /// tabs and two checkboxes, checks both boxes, then starts OnStart. The first tab's label comes
    /// from the ranking name that getTitles stored on LinkManager on an earlier visit.
    /// </summary>
    private IEnumerator Start() {
        transform.Find("Panel/CaptionPanel/Text").GetComponent<Text>().text = "現在配信中の漫画一覧だよ";

        Button btn = TrsToolbar.Find("view_main_titlelayout/view_episode_titlelayout_backlayout").GetComponent<Button>();
        // RemoveAllListeners before AddListener keeps each button bound to a single handler if
        // Start runs again on the same objects.
        btn.onClick.RemoveAllListeners();
        btn.onClick.AddListener(OnButtonMenu);
        Button btn2 = TrsToolbar.Find("view_main_titlelayout/view_main_titlelayout_right_layout").GetComponent<Button>();
        btn2.onClick.RemoveAllListeners();
        btn2.onClick.AddListener(OnButtonPointPayment);
        TrsToolbar.Find("view_main_titlelayout/view_main_titlelayout_title_magazine").gameObject.SetActive(false);
        TrsToolbar.Find("view_main_titlelayout/view_main_titlelayout_title_backnumber").gameObject.SetActive(true);

        string tabName = LinkManager.instance.backnumberTitleName;

        tab = new Tab(TrsTab, "prefab/view_tab1");
        // タブ追加
        tab.AddTab(1, tabName, delegate () {
            OnGaSelectTab(1);
            OnSelectTab(1);
        });
        // タブ追加
        tab.AddTab(2, TabName2, delegate () {
            OnGaSelectTab(2);
            OnSelectTab(2);
        });
        // タブ追加
        tab.AddTab(3, TabName3, delegate () {
            OnGaSelectTab(3);
            OnSelectTab(3);
        });

        checkbox = new Checkbox(TrsCheckbox, "prefab/view_checkbox1");

		// Tablets get no horizontal offset for the checkboxes; other devices shift them by 20.
		float anchorX = Util.isTablet() ? 0f : 20f;

		// チェックボックス追加
		checkbox.AddCheckbox(1, StringUtil.getMagazineString(1), (int idx, int id) => {
            OnGaCheckBox(1);
            OnCheckbox();
        }, -1, anchorX);
        // チェックボックス追加
        checkbox.AddCheckbox(2, StringUtil.getMagazineString(2), (int idx, int id) => {
            OnGaCheckBox(2);
            OnCheckbox();
        }, -1, anchorX);

        // Both magazine types start checked, so the first render of any tab shows every item.
        checkbox.Check(1);
        checkbox.Check(2);

        // OnStart in turn starts OnLoad, which replays a tab that was requested before the tab
        // object existed.
        coroutine = OnStart();
        StartCoroutine(coroutine);
        GaltaZa.instance.SetPointPanel(TrsToolbar.gameObject, false, String.Empty);
        yield break;
    }

	/// <summary>
	/// Drops references to the adapters, view data, tab, checkbox and search results when the
	/// object is destroyed.
	/// </summary>
	private void OnDestroy()
	{
		this.magazineCellViewData = null;
		this.magazineAdapter = null;
		this.titleCellViewDataKana = null;
		this.titleCellViewDataRecommend = null;
		this.titleAdapterRecommend = null;
        this.titleAdapterKana = null;
		this.tab = null;
		this.checkbox = null;
        this.m_SearchedTitles = null;
    }

	private IEnumerator OnStart() {
        coroutine = OnLoad();
        StartCoroutine(coroutine);
        yield return null;
    }

    /// <summary>
    /// Applies a pending tab request. delayTabNo is still set during the OnSelectTab call, so that
    /// call skips its scene change; it is reset to -1 only afterwards.
    /// </summary>
    private IEnumerator OnLoad() {
        if (delayTabNo != -1) {
			OnSelectTab(delayTabNo);
			delayTabNo = -1;
		}
        yield return null;
    }

	/// <summary>
	/// 一覧再読み込み。
	/// </summary>
	public void reloadActivity() {
        switch(tab.GetActiveNo()){
            case 1:
                LinkManager.instance.changeScene(LinkManager.Scene.BACK_NUMBER3);
                StartCoroutine(getTitles(tab.GetActiveNo()));
                break;
            case 2:
                LinkManager.instance.changeScene(LinkManager.Scene.BACK_NUMBER1);
                StartCoroutine(getTitles(tab.GetActiveNo()));
                break;
            case 3:
                LinkManager.instance.changeScene(LinkManager.Scene.BACK_NUMBER2);
                StartCoroutine(getMagazines());
                break;

        }
		
		Point __Point = TrsToolbar.Find("view_main_titlelayout/view_main_titlelayout_right_layout").GetComponent<Point>();
		__Point.reloadPoint(true);
	}

    /// <summary>
    /// DoubleClickCheck wraps the handler. The side menu opens only while the current scene is in
    /// the same group as BACK_NUMBER1.
    /// </summary>
    public void OnButtonMenu() {
        LinkManager.DoubleClickCheck(() => {
            if (LinkManager.IsSameSceneGroup(LinkManager.instance.getNowScene(), LinkManager.Scene.BACK_NUMBER1)) {
                SideMenuFragment.Instance.OnClickMenuOpen();
            }
        });
    }
    
    // タブ・表示切り替え・作品タップのGAイベント
    private void OnGaSelectTab(int no) {
        switch (no) {
            case 1:
                CALLEVEL.GAManager.instance.sendEvent("004_backnumber_osusume");
                break;
            case 2:
                CALLEVEL.GAManager.instance.sendEvent("004_backnumber_50on");
                break;
            case 3:
                CALLEVEL.GAManager.instance.sendEvent("004_backnumber_zasshi");
                break;
        }
    }

	/// <summary>
	/// If Start has not built the tab yet, the request is stored in delayTabNo and replayed by
	/// OnLoad. When data is missing, the fetch coroutine is started and the render call below
	/// returns early because its view data is still null; the coroutine renders when the response
	/// arrives. If the data is already cached, the render runs immediately with the current
	/// checkbox state.
	/// </summary>
	public void OnSelectTab(int no) {
        if (this.tab == null)
        {
            this.delayTabNo = no;
            return;
        }

		this.tab.SetActive(no);

        switch (no) {
			case 1:
				if (titleRes == null) {
					StartCoroutine(getTitles(no));
				}
				renderTitlesRecommend();
                if (this.delayTabNo == -1) {
                    LinkManager.instance.changeScene(LinkManager.Scene.BACK_NUMBER3);
                }
				break;
			case 2:
				if (titleRes == null) {
					StartCoroutine(getTitles(no));
				}
				this.renderTitlesKana(false, true);
                if (this.delayTabNo == -1) {
                    LinkManager.instance.changeScene(LinkManager.Scene.BACK_NUMBER1);
                }
				break;
			case 3:
				if (magazineRes == null) {
					StartCoroutine(this.getMagazines());
				}
				renderMagazines();
                if (this.delayTabNo == -1) {
                    LinkManager.instance.changeScene(LinkManager.Scene.BACK_NUMBER2);
                }
				break;
        }

		// Scrolls to the top only on a real tab change. Canvas.ForceUpdateCanvases then applies
		// the layout changes from the render in this frame.
		if (this.prevTabNo != no) {
			TrsScrollView.GetComponent<ScrollRect>().verticalNormalizedPosition = 1.0f;
		}
        Canvas.ForceUpdateCanvases();
        this.prevTabNo = no;
    }

    // チェックボックスのGAイベント
    private void OnGaCheckBox(int btnNo) {
        switch (tab.GetActiveNo()) {
            case 1:
                switch (btnNo) {
                    case 1:
                        CALLEVEL.GAManager.instance.sendEvent("004_backnumber_osusume_syumaga");
                        break;
                    case 2:
                        CALLEVEL.GAManager.instance.sendEvent("004_backnumber_osusume_betsumaga");
                        break;
                }
                break;
            case 2:
                switch (btnNo) {
                    case 1:
                        CALLEVEL.GAManager.instance.sendEvent("004_backnumber_50on_syumaga");
                        break;
                    case 2:
                        CALLEVEL.GAManager.instance.sendEvent("004_backnumber_50on_betsumaga");
                        break;
                }
                break;
            case 3:
                switch (btnNo) {
                    case 1:
                        CALLEVEL.GAManager.instance.sendEvent("004_backnumber_zasshi_syumaga");
                        break;
                    case 2:
                        CALLEVEL.GAManager.instance.sendEvent("004_backnumber_zasshi_betsumaga");
                        break;
                }
                break;
        }
    }

    /// <summary>
    /// A checkbox toggle re-renders the active tab through OnSelectTab. The cached data is filtered
    /// again and no new fetch is made.
    /// </summary>
    public void OnCheckbox() {
        OnSelectTab(tab.GetActiveNo());
    }

	/// <summary>
	/// Packs the checked magazine types into a bitmask: type 1 sets bit 1 and type 2 sets bit 2.
	/// Both checked gives 3, only type 2 gives 2, and none gives 0. The active tab and the mask
	/// then choose which screen view is reported.
	/// </summary>
	private void GA_SendScreenView(Hashtable checklist) {
		int checked_index = 0;
		foreach (System.Collections.DictionaryEntry entry in checklist) {
			if (((bool)entry.Value) == true) {
				switch ((int)entry.Key) {
					case 1:
						checked_index = checked_index | 1;
						break;
					case 2:
						checked_index = checked_index | 2;
						break;
				}
			}
		}

		switch (tab.GetActiveNo()) {
			case 1:
				switch (checked_index) {
					case 0:
						CALLEVEL.GAManager.instance.sendScreenView("004_backnumber_osusume");  // ★おすすめ_全作品表示
						break;
					case 1:
						CALLEVEL.GAManager.instance.sendScreenView("004_backnumber_osusume_syumaga");
						break;
					case 2:
						CALLEVEL.GAManager.instance.sendScreenView("004_backnumber_osusume_betsumaga");
						break;
					case 3:
						CALLEVEL.GAManager.instance.sendScreenView("004_backnumber_osusume_syumaga_betsumaga");
						break;
				}
				break;
			case 2:
				switch (checked_index) {
					case 0:
						CALLEVEL.GAManager.instance.sendScreenView("004_backnumber_50on");  // ★50音順_全作品表示
						break;
					case 1:
						CALLEVEL.GAManager.instance.sendScreenView("004_backnumber_50on_syumaga");
						break;
					case 2:
						CALLEVEL.GAManager.instance.sendScreenView("004_backnumber_50on_betsumaga");
						break;
					case 3:
						CALLEVEL.GAManager.instance.sendScreenView("004_backnumber_50on_syumaga_betsumaga");
						break;
				}
				break;
			case 3:
				switch (checked_index) {
					case 0:
						CALLEVEL.GAManager.instance.sendScreenView("004_backnumber_zasshi");  // ★雑誌_全作品表示
						break;
					case 1:
						CALLEVEL.GAManager.instance.sendScreenView("004_backnumber_zasshi_syumaga");
						break;
					case 2:
						CALLEVEL.GAManager.instance.sendScreenView("004_backnumber_zasshi_betsumaga");
						break;
					case 3:
						CALLEVEL.GAManager.instance.sendScreenView("004_backnumber_zasshi_syumaga_betsumaga");
						break;
				}
				break;
		}
	}

	/// <summary>
	/// Builds the same bitmask as GA_SendScreenView, then picks an event name for a title tap. Tab
	/// 1 has names for masks 1, 2 and 3. Tab 2 has names only for 1 and 2. Tab 3 has none. When no
	/// name is chosen the string stays empty and nothing is sent.
	/// </summary>
	private void GA_SendEvent(Hashtable checklist, int titleId) {
		int checked_index = 0;
		foreach (System.Collections.DictionaryEntry entry in checklist) {
			if (((bool)entry.Value) == true) {
				switch ((int)entry.Key) {
					case 1:
						checked_index = checked_index | 1;
						break;
					case 2:
						checked_index = checked_index | 2;
						break;
				}
			}
		}

		string eventName = string.Empty;
		switch (tab.GetActiveNo()) {
			case 1:
				switch (checked_index) {
					case 1:
						eventName = "004_backnumber_osusume_syumaga";
						break;
					case 2:
						eventName = "004_backnumber_osusume_betsumaga";
						break;
					case 3:
						eventName = "004_backnumber_osusume"; // おすすめ(全表示)
                        break;
				}
				break;
			case 2:
				switch (checked_index) {
					case 1:
						eventName = "004_backnumber_50on_syumaga";
						break;
					case 2:
						eventName = "004_backnumber_50on_betsumaga";
						break;
				}
				break;
			case 3:
				break;
		}
        if (!eventName.IsNullOrEmpty()) {
            CALLEVEL.GAManager.instance.sendEvent(eventName, "sakuhin", titleId);
        }
	}

	/// <summary>
	/// Shows the loading sign while the magazine request runs. Yielding the connection waits for
	/// the response. On success it stores the response and builds the cell view data that
	/// renderMagazines requires, then renders. On error it clears the list and shows an empty
	/// message. The loading sign is hidden on both paths.
	/// </summary>
	private IEnumerator getMagazines() {
		ModalLoadingSign.Show(false, 100);
		using (StoreMagazineConnection con = new StoreMagazineConnection())
		{
			yield return con;
			if (!con.IsError())
			{
				magazineRes = con.res;
                magazineCellViewData = new BacknumberMagazineAdapter.CellInfoViewData();
                magazineCellViewData.scrollView  = TrsScrollView.GetComponent<RectTransform>();
				magazineCellViewData.scrollContent   = TrsScrollContent.GetComponent<RectTransform>();
                magazineCellViewData.OnClick 		= this.OnClickSelectMagazine;
				
                renderMagazines();
			}
			else
			{
				this.Clear();
				LinkManager.instance.setContentView(TrsScrollView, String.Empty);
			}
		}
		ModalLoadingSign.Hide(false);

		yield return null;
	}

    /// <summary>
    /// Returns early until getMagazines has built the view data, which also guarantees magazineRes
    /// is set. It keeps only magazines whose Type is checked. When nothing matches, the message
    /// depends on whether any box is checked. It hides the kana index bar and search header and
    /// places the container 490 below the top. For example, with a canvas height of 1920 and a top
    /// height of 40, the container height is 1920 - 490 + 40 = 1470.
    /// </summary>
    public void renderMagazines() {
        if (magazineCellViewData == null) {
            return;
        }
        this.Clear();

        Hashtable checklist = checkbox.GetCheckList();

		GA_SendScreenView(checklist);

        List<StoreMagazineConnection.Magazine> viewItems = new List<StoreMagazineConnection.Magazine>();
        for (int i = 0, max = magazineRes.Magazines.Count; i < max; i++) {
            if ((bool)checklist[magazineRes.Magazines[i].Type] == true) {
                viewItems.Add(magazineRes.Magazines[i]);
            }
        }

        this.magazineAdapter = new BacknumberMagazineAdapter();
        if (viewItems.Count == 0)
        {
            string message = checkbox.areNoChecklist() ? "雑誌を選択してください。" : "雑誌はありません。";
            LinkManager.instance.setContentView(TrsScrollView, message);
        }
        else {
			magazineAdapter.setMagazines(viewItems, ref magazineCellViewData);
		}

        if (m_IndexBarTransform != null) {
            m_IndexBarTransform.gameObject.SetActive(false);
            m_SearchHeaderTransform.gameObject.SetActive(false);
        }

        RectTransform rtrsPanelContainer = transform.Find("Panel/activity_container").GetComponent<RectTransform>();
        Vector2 _PosPanel = rtrsPanelContainer.anchoredPosition;
        Vector2 _SizePanel = rtrsPanelContainer.sizeDelta;
        rtrsPanelContainer.anchoredPosition = new Vector2(_PosPanel.x, -490);
        rtrsPanelContainer.sizeDelta = new Vector2(_SizePanel.x, Constant.Static.RtrsCanvas.sizeDelta.y - 490 + Constant.Static.RtrsCanvasTop.sizeDelta.y);
    }

	/// <summary>
	/// Fetches titles once for both title tabs. It builds the kana view data first, renders tab 2
	/// if requested, then sorts the shared list by IndexRecommend and builds the recommend view
	/// data. Only the tab given by no is rendered. On success, the ranking name relabels tab 1 and
	/// is saved on LinkManager for the next Start.
	/// </summary>
	private IEnumerator getTitles(int no) {
		ModalLoadingSign.Show(false, 100);
		using (StoreTitleConnection con = new StoreTitleConnection())
		{
			yield return con;
			if (!con.IsError())
			{
				titleRes = con.res;
                
				#region 五十音順
				titleCellViewDataKana = new BacknumberTitleAdapter.CellInfoViewData();
				titleCellViewDataKana.scrollView = this.TrsScrollView.GetComponent<RectTransform>();
				titleCellViewDataKana.scrollContent = TrsScrollContent.GetComponent<RectTransform>();
				titleCellViewDataKana.OnClick = item => { this.OnClickSelectTitle(item.Id); };

				if (no == 2)
                {
					renderTitlesKana();
				}
			    #endregion
				#region おすすめ
				// Sort reorders titleRes.Titles in place. The kana and recommend renders therefore
				// each re-sort before filtering, and the search loop sees whichever order was
				// applied last.
				titleRes.Titles.Sort((a, b) => a.IndexRecommend - b.IndexRecommend);

				titleCellViewDataRecommend = new BacknumberTitleAdapter.CellInfoViewData();
				titleCellViewDataRecommend.scrollView = this.TrsScrollView.GetComponent<RectTransform>();
				titleCellViewDataRecommend.scrollContent = TrsScrollContent.GetComponent<RectTransform>();
				titleCellViewDataRecommend.OnClick = item => { this.OnClickSelectTitle(item.Id); };

				if (no == 1) {
					renderTitlesRecommend();
				}

				tab.SetTextStrings(1, titleRes.RankingName, titleRes.RankingName);
				LinkManager.instance.backnumberTitleName = titleRes.RankingName;
                #endregion
            }
			else {
				this.Clear();
				LinkManager.instance.setContentView(TrsScrollView, String.Empty);
			}
		}
		ModalLoadingSign.Hide(false);

		yield return null;
	}

    /// <summary>
    /// Renders the kana tab either from the full list (_Searched false) or from m_SearchedTitles
    /// (_Searched true). On the first call it also creates the index bar and search header. With
    /// _Init set and text still in the search box, it runs the search instead and returns, so the
    /// filtered results are restored.
    /// </summary>
    public void renderTitlesKana(bool _Searched = false, bool _Init = false) {
        if (titleCellViewDataKana == null) {
            return;
        }
        this.Clear();
        
        // 検索ボックス周りのプレファブ読み込み処理
        if (m_IndexBarTransform == null)
        {
            // 索引バー生成
            m_IndexBarTransform = PrefabUtil.Create("prefab/ListIndexBar", transform, false);
            m_SearchHeaderTransform = PrefabUtil.Create("prefab/ListSearchHeader", transform, false);

            StringUtil.isRunningTextCalueChanged = false;
            InputField InputFieldSearchEng = m_SearchHeaderTransform.Find<InputField>("SearchBox/searchview/innerview/InputField");

            // 入力信じがあったら実行する
            InputFieldSearchEng.onEndEdit.RemoveAllListeners();
            // Submitting the search box logs a tracking event and starts a search with a short
            // loading delay.
            InputFieldSearchEng.onEndEdit.AddListener((str) =>
            {
                // ★検索する場合_「検索する」タップ
                CALLEVEL.GAManager.instance.sendEvent("004_backnumber_50onsearch_submit");

                this.OnEndInputSearchBox(true);
                System.GC.Collect();
            });

            // 入力され更新されたで実行する
            InputFieldSearchEng.onValueChanged.RemoveAllListeners();
            // Each edit passes the new text and the field to StringUtil.OnInputFieldValueChanged.
            InputFieldSearchEng.onValueChanged.AddListener(str => StringUtil.OnInputFieldValueChanged(str, InputFieldSearchEng));

            // 余計な操作を開放する
            InputFieldSearchEng.gameObject.AddComponent<BacknumberSearchInputfield>();
        }

        // 検索画面から該当せずに戻ってきた場合
        if (_Init)
        {
            InputField InputFieldSearchEng = m_SearchHeaderTransform.Find<InputField>("SearchBox/searchview/innerview/InputField");
            // 入力の文字が空では無かったなら検索
            if (!string.IsNullOrEmpty(InputFieldSearchEng.text))
            {
                this.OnEndInputSearchBox(false);
                return;
            }
        }


        Hashtable checklist = checkbox.GetCheckList();
        GA_SendScreenView(checklist);

        List<StoreTitleConnection.Title> viewItems = new List<StoreTitleConnection.Title>();
        List<StoreTitleConnection.Title> Titles;
        // The full list is re-sorted by IndexKana in place. Search results keep the order in which
        // the search loop collected them.
        if (!_Searched) {
            Titles = this.titleRes.Titles;
            Titles.Sort((a, b) => a.IndexKana - b.IndexKana);
        } else {
            Titles = this.m_SearchedTitles;
        }

        // A title is kept if any of its magazine types is checked. The inner break stops the title
        // from being added twice when both of its types are checked.
        for (int i = 0, max = Titles.Count; i < max; i++){
            for (int k = 0, max2 = Titles[i].MagazineTypes.Count; k < max2; k++) {
                if ((bool)checklist[Titles[i].MagazineTypes[k]] == true) {
                    viewItems.Add(Titles[i]);
                    break;
                }
            }
        }
        Titles = null;

        // The full list gets a new adapter and shows the index bar. Search results reuse the
        // existing adapter and hide the index bar, because the stored kana positions describe the
        // full list.
        if (!_Searched) {
            titleAdapterKana = null;
            titleAdapterKana = new BacknumberTitleAdapter();
            if (viewItems.Count == 0) {
                string message = checkbox.areNoChecklist() ? "雑誌を選択してください。" : "作品はありません。";
                LinkManager.instance.setContentView(TrsScrollView, message);
            } else {
                titleAdapterKana.setTitlesKana(viewItems, ref titleCellViewDataKana, true);
            }
            m_IndexBarTransform.gameObject.SetActive(true);
        } else {
			if (viewItems.Count == 0) {
				string message = checkbox.areNoChecklist() ? "雑誌を選択してください。" : "検索キーワードに該当する作品はありませんでした";
				LinkManager.instance.setContentView(TrsScrollView, message);
			} else {
                titleAdapterKana.setTitlesKana(viewItems, ref titleCellViewDataKana, false);
			}
			m_IndexBarTransform.gameObject.SetActive(false);
		}

        // 絶対にスクロールポジションを初期化しておく
        TrsScrollContent.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        TrsScrollView.GetComponent<ScrollRect>().velocity = Vector2.zero;

        // 索引表示中は検索ヘッダーは必ず表示
        m_SearchHeaderTransform.gameObject.SetActive(true);
        #region 索引バー表示処理


        // ActivityBackNumber , ScrollView 高さ調整
        // - 490 = スクロールビューの位置
        // - 120 = 検索ヘッダーの高さ
        const float fSearchHeaderBarHeight = 490;
        // Together these constants place the list 490 + 120 = 610 below the top, leaving room for
        // the search header.
        const float fSearchBoxBarHeight = 120;

        // activity_container
        RectTransform rtrsPanelContainer = transform.Find("Panel/activity_container").GetComponent<RectTransform>();
        Vector2 _PosPanel = rtrsPanelContainer.anchoredPosition;
        Vector2 _SizePanel = rtrsPanelContainer.sizeDelta;
        // For example, with a canvas height of 1920 and a top height of 0, the container is placed
        // at -610 and is 1920 - 610 = 1310 tall.
        float fSizeDelta_Panel = Constant.Static.RtrsCanvas.sizeDelta.y - fSearchHeaderBarHeight - fSearchBoxBarHeight;
        rtrsPanelContainer.anchoredPosition = new Vector2(_PosPanel.x, -fSearchHeaderBarHeight - fSearchBoxBarHeight);
        rtrsPanelContainer.sizeDelta = new Vector2(_SizePanel.x, fSizeDelta_Panel + Constant.Static.RtrsCanvasTop.sizeDelta.y);

        // The index bar starts 30 below the list top, at -640.
        float fIndexPos = -fSearchHeaderBarHeight - fSearchBoxBarHeight - 30;

        // ListIndexBar size
        RectTransform rtrsIndexbar = m_IndexBarTransform.GetComponent<RectTransform>();
        Vector2 _Pos = rtrsIndexbar.anchoredPosition;
        Vector2 _Size = rtrsIndexbar.sizeDelta;
        // The height is divided by the bar's x scale so that the scaled bar fits the container. It
        // then loses 60 less twice the top height. With a height of 1310, scale 1 and top 0, that
        // gives 1310 - 60 = 1250.
        float fIndexSizeDelta = fSizeDelta_Panel / m_IndexBarTransform.localScale.x;
        float fIndexSizeScale = 60;
        fIndexSizeDelta = fIndexSizeDelta - (fIndexSizeScale  - (Constant.Static.RtrsCanvasTop.sizeDelta.y * 2));

        m_IndexBarTransform.GetComponent<RectTransform>().anchoredPosition = new Vector2(_Pos.x, fIndexPos);
        m_IndexBarTransform.GetComponent<RectTransform>().sizeDelta = new Vector2(_Size.x, fIndexSizeDelta);

        // ListIndexBar Button
        float fIndexBarHeight = fIndexSizeDelta / m_Charactors_EN.Length;
        float fIndexDefaultPos = -20;

        // ListIndexBar Button Cursor
        Transform trsCursor = m_IndexBarTransform.Find("Cursor");
        RectTransform rtrsCursor = trsCursor.GetComponent<RectTransform>();
        Vector2 _PosCursor = rtrsCursor.anchoredPosition;
        rtrsCursor.anchoredPosition = new Vector2(_PosCursor.x, fIndexDefaultPos - 8);

        // Buttons are placed from y = -20 downward, one button height apart. Copying i into _Id
        // gives each click handler its own index; the for-loop variable is shared across
        // iterations, so capturing i directly would give every button the final value.
        for (int i = 0; i < m_Charactors_EN.Length; i++) {
            trsCursor = m_IndexBarTransform.Find(StringBufferTemporary.Sbt.small + "Button_" + m_Charactors_EN[i]);
            rtrsCursor = trsCursor.GetComponent<RectTransform>();
            _PosCursor = rtrsCursor.anchoredPosition;
            rtrsCursor.anchoredPosition = new Vector2(_PosCursor.x, fIndexDefaultPos);

            fIndexDefaultPos -= fIndexBarHeight;
            int _Id = i;
            trsCursor.GetComponent<Button>().onClick.RemoveAllListeners();
            trsCursor.GetComponent<Button>().onClick.AddListener(() => PushButton(_Id, true));
        }

        // Selects the first key, which moves the cursor there, highlights it, and scrolls to its
        // stored position without sending a tracking event.
        PushButton(0);
        #endregion
    }


    // 入力決定タイミング
    private void OnEndInputSearchBox(bool _IsSearchEnd) {
        // オブジェクトが有効でなければ何もしない
        if (!this.gameObject.activeInHierarchy) {
            return;
        }
            float fWaitTime = 0f;

            // このフレーム内で検索が完了した時だけロード表示
            if (_IsSearchEnd) {
                fWaitTime = 0.5f;
            }
            StartCoroutine(coroutineInputSearchBox(fWaitTime));
    }

    private IEnumerator coroutineInputSearchBox(float _waitTime) {
        if(_waitTime > 0f) {
            ModalLoadingSign.Show(false, 100);
            yield return new WaitForSeconds(_waitTime);
            ModalLoadingSign.Hide(false);
        }

        // Truncate4byteUTF and ToHiragana are applied to the query. Name and author are compared
        // with a half-width, lower-case form of it, and the kana fields are compared with the
        // hiragana form. A match in any of the four fields keeps the title.
        string _Word = m_SearchHeaderTransform.Find("SearchBox/searchview/innerview/InputField").GetComponent<InputField>().text;
        _Word = StringUtil.Truncate4byteUTF(_Word).ToHiragana();

        // The result list is replaced on every search. An empty query renders the full kana list
        // instead of an empty result.
        m_SearchedTitles = new List<StoreTitleConnection.Title>();

        if (_Word != String.Empty) {
            string _WordLower = StringUtil.TransZen2Han(_Word).ToLower();

            for (int i = 0, max = titleRes.Titles.Count;i < max;i++) {
                StoreTitleConnection.Title _Title = titleRes.Titles[i];
                if (_Title._Name.IndexOf(_WordLower) >= 0    || _Title._Author.IndexOf(_WordLower) >= 0
                ||  _Title._NameKana.IndexOf(_Word) >= 0     || _Title._AuthorKana.IndexOf(_Word) >= 0) {
                    m_SearchedTitles.Add(_Title);
                }
            }

            renderTitlesKana(true);
        } else {
            this.renderTitlesKana();
        }
    }

	/// <summary>
	/// Returns early until getTitles has built the recommend view data. It re-sorts by
	/// IndexRecommend because the kana render may have reordered the shared list. It then filters
	/// by checked types in the same way as the kana list and hides the index bar and search header.
	/// It uses the same 490 layout as renderMagazines.
	/// </summary>
	public void renderTitlesRecommend() {
        if (titleCellViewDataRecommend == null) {
            return;
        }
        this.Clear();

        Hashtable checklist = checkbox.GetCheckList();

		GA_SendScreenView(checklist);

        List<StoreTitleConnection.Title> viewItems = new List<StoreTitleConnection.Title>();
        titleRes.Titles.Sort((a, b) => a.IndexRecommend - b.IndexRecommend);
        for (int i = 0, max = titleRes.Titles.Count; i < max; i++) {
            for (int k = 0, max2 = titleRes.Titles[i].MagazineTypes.Count; k < max2; k++) {
                if ((bool)checklist[titleRes.Titles[i].MagazineTypes[k]] == true) {
                    viewItems.Add(titleRes.Titles[i]);
                    break;
                }
            }
        }

        this.titleAdapterRecommend = new BacknumberTitleAdapter();
        if (viewItems.Count == 0)
        {
            string message = checkbox.areNoChecklist() ? "雑誌を選択してください。" : "作品はありません。";
            LinkManager.instance.setContentView(TrsScrollView, message);
        } else {
			titleAdapterRecommend.setTitlesRecommend(viewItems, ref titleCellViewDataRecommend, titleRes.SubcaptionDisplay, titleRes.SubcaptionName);
		}

        if (m_IndexBarTransform != null) {
            m_IndexBarTransform.gameObject.SetActive(false);
            m_SearchHeaderTransform.gameObject.SetActive(false);
        }

        RectTransform rtrsPanelContainer = transform.Find("Panel/activity_container").GetComponent<RectTransform>();
        Vector2 _PosPanel = rtrsPanelContainer.anchoredPosition;
        Vector2 _SizePanel = rtrsPanelContainer.sizeDelta;
        rtrsPanelContainer.anchoredPosition = new Vector2(_PosPanel.x, -490);
        rtrsPanelContainer.sizeDelta = new Vector2(_SizePanel.x, Constant.Static.RtrsCanvas.sizeDelta.y - 490 + Constant.Static.RtrsCanvasTop.sizeDelta.y);
    }

    /// <summary>
    /// Moves the cursor 8 below the chosen key and colours that key red and the others white. It
    /// then scrolls to the key's stored position. A NaN entry scrolls to 0. An index beyond the
    /// stored list leaves the scroll unchanged. Zeroing the velocity stops inertia from carrying
    /// the list past the target.
    /// </summary>
    public void PushButton(int _Id, bool isGaAction = false) {
        if (isGaAction)
        {
            // ★50音タップ
            CALLEVEL.GAManager.instance.sendEvent("004_backnumber_50onsentaku", "50onsentaku", m_Charactors_No[_Id]);
        }
        Vector2 vec = m_IndexBarTransform.Find(StringBufferTemporary.Sbt.medium + "Button_" + m_Charactors_EN[_Id]).GetComponent<RectTransform>().anchoredPosition;
        m_IndexBarTransform.Find("Cursor").GetComponent<RectTransform>().anchoredPosition = new Vector2(vec.x, vec.y - 8);

        for(int i = 0;i < m_Charactors_EN.Length;i++) {
            Text _TxtItem = m_IndexBarTransform.Find(StringBufferTemporary.Sbt.medium + "Button_" + m_Charactors_EN[i] + "/Text").GetComponent<Text>();
            _TxtItem.color = i == _Id ? Color.red : Color.white;
        }
        if (m_IndexPositions.Count > 0 && _Id < m_IndexPositions.Count) {
            float fPos = 0f;
            if (!float.IsNaN(m_IndexPositions[_Id])) {
                fPos = m_IndexPositions[_Id];
            }
            vec = TrsScrollContent.GetComponent<RectTransform>().anchoredPosition;
            TrsScrollContent.GetComponent<RectTransform>().anchoredPosition = new Vector2(vec.x, fPos);

            TrsScrollView.GetComponent<ScrollRect>().velocity = Vector2.zero;
        }
    }
    
	/// <summary>
	/// Reports the tap, then opens the episode store for the title, passing the title id and a
	/// connection type of 1 through LinkManager.mParam.
	/// </summary>
	public void OnClickSelectTitle(int titleId) {
		Hashtable checklist = checkbox.GetCheckList();
		GA_SendEvent(checklist, titleId);

        LinkManager.instance.mParam = new Dictionary<string, int>{
            {"title_id", titleId},
            {"connection_type", 1},
        };
        LinkManager.instance.execActivity(LinkManager.Scene.STORE_EPISODE, 19);
    }

    public void OnClickSelectMagazine(StoreMagazineConnection.Magazine magazine) {
        // The second argument is true for any magazine whose Badge is not 1.
        LinkManager.instance.LaunchViewerMagazine(magazine.Id, magazine.Badge != 1, 0);
    }

	/// <summary>
	/// Removes the purchase button's listeners before opening the purchase screen, so further taps
	/// do nothing while it is open. PaymentCloseCallback restores the handler when the screen
	/// closes.
	/// </summary>
	public void OnButtonPointPayment()
    {
        LinkManager.DoubleClickCheck(() =>
        {
            if (LinkManager.IsSameSceneGroup(LinkManager.instance.getNowScene(), LinkManager.Scene.BACK_NUMBER1))
            {
                Button btn2 = TrsToolbar.Find("view_main_titlelayout/view_main_titlelayout_right_layout").GetComponent<Button>();
                btn2.onClick.RemoveAllListeners();
                LinkManager.instance.execActivity(LinkManager.Scene.POINT_PURCHASE, -1, PaymentCloseCallback);
            }
        });
	}
    
    private void PaymentCloseCallback() {
        Button btn2 = TrsToolbar.Find("view_main_titlelayout/view_main_titlelayout_right_layout").GetComponent<Button>();
        btn2.onClick.RemoveAllListeners();
        btn2.onClick.AddListener(OnButtonPointPayment);
    }

	/// <summary>
	/// Removes any message view and destroys every list cell. It then resets the index positions to
	/// one NaN per kana, so PushButton scrolls to 0 until a real position is written. Unity
	/// destroys the cells at the end of the frame, so they are still children while the rest of
	/// this frame runs.
	/// </summary>
	private void Clear() {
        LinkManager.instance.unsetContentView(TrsScrollView);

		foreach (Transform child in TrsScrollContent) {
			Destroy(child.gameObject);
		}
        m_IndexPositions.Clear();
		for (int j = 0, max = m_Charactors_JP.Length; j < max; j++) {
			m_IndexPositions.Add(float.NaN);
		}
	}
}
