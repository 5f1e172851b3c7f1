/*
 * Runs the bookshelf screen, listing magazines or titles under two tabs filtered by two
 * magazine-type checkboxes. Start wires the toolbar, builds the tab and checkbox controls with
 * both boxes checked, then OnStart and OnLoad select the delayed or default tab. OnSelectTab
 * starts getMagazines or getTitles only while the matching response is not cached; those
 * coroutines store the response, create the cell view data and render. renderMagazines and
 * renderTitles do nothing until that cell view data exists, then filter the cached list by checked
 * types, log a screen view, and show a message with a back-number button or adapter cells plus a
 * footer.
 */
using CALLEVEL;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BookShelfActivity : MonoBehaviour
{
    /// <summary>
    /// Tab number passed to OnSelectTab before Start created the tab; -1 means none. While it is
    /// set, OnSelectTab skips the scene change, and OnLoad resets it only after selecting that tab.
    /// </summary>
    private int delayTabNo = -1;
    /// <summary>
    /// Tab selected by OnLoad when no delayed request exists; 1 is the magazine tab and 2 the title
    /// tab.
    /// </summary>
    public int DefaultTabNo = 1;
    private Transform TrsToolbar;
    private Transform TrsScrollView;
    private Transform TrsScrollContent;
    private Transform TrsTab;
    private Transform TrsCheckbox;
    private GameObject PrefabViewFooter;
    private Checkbox checkbox;
    private Tab tab;
    /// <summary>
    /// Last coroutine started from Start or OnStart; each start overwrites it.
    /// </summary>
    private IEnumerator coroutine;
    private const string SHIFT_ITEM_NAME = "view_main_titlelayout_title_bookshelf";
    /// <summary>
    /// Tab shown last, so OnSelectTab scrolls back to the top only when the tab actually changes.
    /// </summary>
    private int prevTabNo = -1;
    private BookShelfMagazineAdapter bookShelfMagazineAdapter;
    /// <summary>
    /// Stays null until getMagazines succeeds, and renderMagazines returns early while it is null;
    /// the title cell data below works the same way for renderTitles.
    /// </summary>
    private BookShelfMagazineAdapter.CellInfoViewData bookShelfMagazineCellViewData;
    private BookShelfTitleAdapter bookShelfTitleAdapter;
    private BookShelfTitleAdapter.CellInfoViewData bookShelfTitleCellViewData;
    /// <summary>
    /// Cached responses; while one is null, selecting its tab fetches again, so a failed fetch is
    /// retried on the next selection.
    /// </summary>
    private BookShelfMagazineConnection.Response magazineRes;
    private BookShelfTitleConnection.Response titleRes;

    /// <summary>
    /// Resolves the fixed child paths under Panel once; the rest of the class uses these transforms
    /// without null checks, so every screen update depends on these children existing.
    /// </summary>
    private void Awake()
    {
        Transform transform = base.transform.Find("Panel");
        this.TrsToolbar = transform.FindChild("toolbar");
        this.TrsTab = transform.FindChild("tab");
        this.TrsCheckbox = transform.FindChild("checkbox");
        this.TrsScrollView = transform.FindChild("activity_container/ScrollView");
        this.TrsScrollContent = this.TrsScrollView.FindChild("ScrollContent");
        this.PrefabViewFooter = Resources.Load<GameObject>("prefab/view_content_footer");
    }

    /// <summary>
    /// Removes the message view set by setContentView and destroys every list cell; Object.Destroy
    /// takes effect at the end of the frame, so the children still exist for the rest of this
    /// frame.
    /// </summary>
    private void Clear()
    {
        LinkManager.instance.unsetContentView(this.TrsScrollView);
        foreach (Transform child in this.TrsScrollContent)
        {
            UnityEngine.Object.Destroy(child.gameObject);
        }
    }

    public void OnButtonPointPayment()
    {
        // The point button loses its listeners before the purchase screen opens, so further taps
        // do nothing until PaymentCloseCallback adds the listener back; the scene-group check
        // ignores taps once another screen is current.
        LinkManager.DoubleClickCheck(delegate {
            if (LinkManager.IsSameSceneGroup(LinkManager.instance.getNowScene(), LinkManager.Scene.BOOKSHELF))
            {
                Button component = this.TrsToolbar.Find("view_main_titlelayout/view_main_titlelayout_right_layout").GetComponent<Button>();
                component.onClick.RemoveAllListeners();
                LinkManager.instance.execActivity(LinkManager.Scene.POINT_PURCHASE, -1, new LinkManager.ExecActivityCallback(this.PaymentCloseCallback), -1, -1, -1, true, false, false);
            }
        });
    }

    public void OnButtonMenu()
    {
        LinkManager.DoubleClickCheck(delegate {
            if (LinkManager.IsSameSceneGroup(LinkManager.instance.getNowScene(), LinkManager.Scene.BOOKSHELF))
            {
                // The banner is closed when the menu opens; showNoahBanner, started in OnEnable,
                // likewise waits until the menu is closed before showing it.
                SideMenuFragment.Instance.OnClickMenuOpen();
                NoahManager.instance.closeBanner();
            }
        });
    }

    /// <summary>
    /// no is the active tab number: 1 opens the magazine back-number list, 2 the title list ordered
    /// by kana, and any other value does nothing.
    /// </summary>
    private void OnClickBacknumberButton(int no)
    {
        LinkManager.DoubleClickCheck(delegate {
            switch (no)
            {
                case 1:
                    LinkManager.instance.launchActivity("magazinepocket://back_number/magazine", true);
                    break;

                case 2:
                    LinkManager.instance.launchActivity("magazinepocket://back_number/title?order=kana", true);
                    break;
            }
        });
    }

    /// <summary>
    /// Re-selects the current tab so the list is re-rendered from the cached response with the new
    /// check states; no fetch happens once the response is cached.
    /// </summary>
    public void OnCheckbox()
    {
        this.OnSelectTab(this.tab.GetActiveNo());
    }

    public void OnClickSelectMagazine(BookShelfMagazineConnection.Magazine magazine)
    {
        LinkManager.instance.LaunchViewerMagazine(magazine.Id, true, 0);
    }

    /// <summary>
    /// Passes the title to the episode screen through LinkManager.mParam, replaced with a new
    /// dictionary on each call; connection_type is 2 here, while the campaign screen passes 1.
    /// </summary>
    public void OnClickSelectTitle(int titleId)
    {
        LinkManager.instance.mParam = new Dictionary<string, int>();
        LinkManager.instance.mParam.Add("title_id", titleId);
        LinkManager.instance.mParam.Add("connection_type", 2);
        LinkManager.instance.execActivity(LinkManager.Scene.STORE_EPISODE, 0x13, null, -1, -1, -1, true, false, false);
    }

    private void OnEnable()
    {
        // The banner is shown again every time the screen is enabled, after any open side menu
        // closes.
        base.StartCoroutine(this.showNoahBanner());
    }

    private void OnDisable()
    {
        if (NoahManager.instance != null)
        {
            NoahManager.instance.closeBanner();
        }
    }

    /// <summary>
    /// Reads the tab active when the box is toggled: tab 1 with box 1 or 2 sends the magazine-tab
    /// events, tab 2 the title-tab ones, and other combinations send nothing.
    /// </summary>
    private void OnGaCheckBox(int btnNo)
    {
        int activeNo = this.tab.GetActiveNo();
        switch (activeNo)
        {
            case 1:
                switch (btnNo)
                {
                    case 1:
                        CALLEVEL.GAManager.instance.sendEvent("007_hondana_zasshi_syumaga");
                        return;

                    case 2:
                        CALLEVEL.GAManager.instance.sendEvent("007_hondana_zasshi_betsumaga");
                        return;

                    default:
                        return;
                }

            case 2:
                switch (btnNo)
                {
                    case 1:
                        CALLEVEL.GAManager.instance.sendEvent("007_hondana_sakuhin_syumaga");
                        return;

                    case 2:
                        CALLEVEL.GAManager.instance.sendEvent("007_hondana_sakuhin_betsumaga");
                        return;

                    default:
                        return;
                }
        }
    }

    private void OnGaSelectTab(int no)
    {
        switch (no)
        {
            case 1:
                CALLEVEL.GAManager.instance.sendEvent("007_hondana_zasshi");
                break;
            case 2:
                CALLEVEL.GAManager.instance.sendEvent("007_hondana_sakuhin");
                break;
        }
    }

    /// <summary>
    /// Rebuilds the magazine list from magazineRes; called both by OnSelectTab and by getMagazines
    /// when the fetch completes.
    /// </summary>
    public void renderMagazines()
    {
        if (this.bookShelfMagazineCellViewData != null)
        {
            this.Clear();
            // checkList maps each magazine type registered in Start to its checked state.
            Hashtable checkList = this.checkbox.GetCheckList();
            List<BookShelfMagazineConnection.Magazine> magazines = new List<BookShelfMagazineConnection.Magazine>();
            int num = 0;
            int count = this.magazineRes.Magazines.Count;
            while (num < count)
            {
                // Keeps a magazine only when its Type is checked.
                if ((bool)checkList[this.magazineRes.Magazines[num].Type])
                {
                    magazines.Add(this.magazineRes.Magazines[num]);
                }
                num++;
            }
            // Bit mask of the checked types: type 1 sets bit 1 and type 2 sets bit 2, so with only
            // box 2 checked num3 is 2 and the betsumaga screen view is sent; with both it is 3,
            // with none 0.
            int num3 = 0;
            foreach (DictionaryEntry entry in checkList)
            {
                if ((bool)entry.Value)
                {
                    switch (((int)entry.Key))
                    {
                        case 1:
                            num3 |= 1;
                            break;

                        case 2:
                            num3 |= 2;
                            break;
                    }
                }
            }
            switch (num3)
            {
                case 0:
                    CALLEVEL.GAManager.instance.sendScreenView("007_hondana_zasshi");
                    break;
                
                case 1:
                    CALLEVEL.GAManager.instance.sendScreenView("007_hondana_zasshi_syumaga");
                    break;
                
                case 2:
                    CALLEVEL.GAManager.instance.sendScreenView("007_hondana_zasshi_betsumaga");
                    break;
                
                case 3:
                    CALLEVEL.GAManager.instance.sendScreenView("007_hondana_zasshi_syumaga_betsumaga");
                    break;
            }
            // With nothing to show, the message asks to pick a magazine when no box is checked and
            // otherwise says there is no purchase history; a back-number button is added inside
            // that message view.
            if (magazines.Count == 0)
            {
                this.setBacknumberButton(LinkManager.instance.setContentView(this.TrsScrollView, !this.checkbox.areNoChecklist() ? "購入履歴がありません。" : "雑誌を選択してください。", 300f));
            }
            else
            {
                // A new adapter is made on each render and the cell view data is passed by ref;
                // the footer is added after the cells so it sits below their total height.
                this.bookShelfMagazineAdapter = new BookShelfMagazineAdapter();
                this.bookShelfMagazineAdapter.setBookShelfMagazines(magazines, ref this.bookShelfMagazineCellViewData);
                this.setFooter();
            }
        }
    }

    /// <summary>
    /// Same flow as renderMagazines for titles, except the adapter is created before the list is
    /// filtered, even when nothing ends up shown.
    /// </summary>
    public void renderTitles()
    {
        if (this.bookShelfTitleCellViewData != null)
        {
            this.Clear();
            Hashtable checkList = this.checkbox.GetCheckList();
            this.bookShelfTitleAdapter = new BookShelfTitleAdapter();
            List<BookShelfTitleConnection.Title> titles = new List<BookShelfTitleConnection.Title>();
            for (int i = 0; i < this.titleRes.Titles.Count; i++)
            {
                for (int j = 0; j < this.titleRes.Titles[i].MagazineTypes.Count; j++)
                {
                    // A title can carry several magazine types and is kept when any one is
                    // checked; break stops it being added twice. E.g. types [1, 2] with only box 2
                    // checked: j=0 fails, j=1 adds it.
                    if ((bool)checkList[this.titleRes.Titles[i].MagazineTypes[j]])
                    {
                        titles.Add(this.titleRes.Titles[i]);
                        break;
                    }
                }
            }
            // Same bit mask as in renderMagazines, mapped to the title-tab screen views.
            int num3 = 0;
            foreach (DictionaryEntry entry in checkList)
            {
                if ((bool)entry.Value)
                {
                    switch (((int)entry.Key))
                    {
                        case 1:
                            num3 |= 1;
                            break;

                        case 2:
                            num3 |= 2;
                            break;
                    }
                }
            }
            switch (num3)
            {
                case 0:
                    CALLEVEL.GAManager.instance.sendScreenView("007_hondana_sakuhin");
                    break;
                
                case 1:
                    CALLEVEL.GAManager.instance.sendScreenView("007_hondana_sakuhin_syumaga");
                    break;
                
                case 2:
                    CALLEVEL.GAManager.instance.sendScreenView("007_hondana_sakuhin_betsumaga");
                    break;
                
                case 3:
                    CALLEVEL.GAManager.instance.sendScreenView("007_hondana_sakuhin_syumaga_betsumaga");
                    break;
            }
            if (titles.Count == 0)
            {
                string text = !this.checkbox.areNoChecklist() ? "購入履歴がありません。" : "雑誌を選択してください。";
                this.setBacknumberButton(LinkManager.instance.setContentView(this.TrsScrollView, text, 300f));
            }
            else
            {
                this.bookShelfTitleAdapter.setBookShelfTitles(titles, ref this.bookShelfTitleCellViewData);
                this.setFooter();
            }
        }
    }

    /// <summary>
    /// Called while delayTabNo still holds the delayed number, so that selection skips the scene
    /// change in OnSelectTab; the reset comes afterwards.
    /// </summary>
    private IEnumerator OnLoad()
    {
        if (this.delayTabNo != -1)
        {
            this.OnSelectTab(this.delayTabNo);
            this.delayTabNo = -1;
        }
        else
        {
            this.OnSelectTab(this.DefaultTabNo);
        }
        yield return null;
    }

    /// <summary>
    /// StartCoroutine runs OnLoad at once up to its first yield, so the tab is selected
    /// synchronously during Start, before SetPointPanel runs.
    /// </summary>
    private IEnumerator OnStart()
    {
        this.coroutine = this.OnLoad();
        base.StartCoroutine(this.coroutine);
        yield return null;
    }

    /// <summary>
    /// Polls once per frame while the side menu is open, then shows the banner if the manager
    /// exists.
    /// </summary>
    private IEnumerator showNoahBanner()
    {
        while ((SideMenuFragment.Instance != null) && SideMenuFragment.Instance.isMenuOpen)
        {
            yield return null;
        }
        if (NoahManager.instance != null)
        {
            NoahManager.instance.showBanner();
        }
    }

    /// <summary>
    /// Creates tab and checkbox, which OnSelectTab and the render methods rely on, so no tab
    /// renders before this runs.
    /// </summary>
    private IEnumerator Start()
    {
        // The back-layout button on this toolbar opens the side menu instead of going back.
        Button btn = this.TrsToolbar.Find("view_main_titlelayout/view_episode_titlelayout_backlayout").GetComponent<Button>();
        btn.onClick.RemoveAllListeners();
        btn.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnButtonMenu));
        Transform rightLayout = this.TrsToolbar.Find("view_main_titlelayout/view_main_titlelayout_right_layout");
        // The Point component gets the same name as SHIFT_ITEM_NAME and as the name passed to
        // SetPointPanel below.
        rightLayout.GetComponent<Point>().setShiftItemName("view_main_titlelayout_title_bookshelf");
        Button button3 = rightLayout.GetComponent<Button>();
        button3.onClick.RemoveAllListeners();
        button3.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnButtonPointPayment));
        // The toolbar holds several titles, so the magazine title is hidden and the bookshelf
        // title shown.
        this.TrsToolbar.Find("view_main_titlelayout/view_main_titlelayout_title_magazine").gameObject.SetActive(false);
        this.TrsToolbar.Find("view_main_titlelayout/view_main_titlelayout_title_bookshelf").gameObject.SetActive(true);
        this.tab = new Tab(this.TrsTab, "prefab/view_tab1");
        // Each tab sends its analytics event and then selects itself.
        this.tab.AddTab(1, "雑誌", delegate {
            this.OnGaSelectTab(1);
            this.OnSelectTab(1);
        });
        this.tab.AddTab(2, "作品", delegate {
            this.OnGaSelectTab(2);
            this.OnSelectTab(2);
        });
        this.tab.SetActive(this.DefaultTabNo);
        this.checkbox = new Checkbox(this.TrsCheckbox, "prefab/view_checkbox1");
        // Checkbox anchor offset: 0 on tablets, 20 on other devices.
        float anchorX = !Util.isTablet() ? 20f : 0f;
        this.checkbox.AddCheckbox(1, StringUtil.getMagazineString(1), delegate (int a, int b) {
            this.OnGaCheckBox(1);
            this.OnCheckbox();
        }, -1, anchorX);
        this.checkbox.AddCheckbox(2, StringUtil.getMagazineString(2), delegate (int a, int b) {
            this.OnGaCheckBox(2);
            this.OnCheckbox();
        }, -1, anchorX);
        // Both magazine types start checked, so every item in a response passes the filter at
        // first.
        this.checkbox.Check(1);
        this.checkbox.Check(2);
        this.coroutine = this.OnStart();
        base.StartCoroutine(this.coroutine);
        GaltaZa.instance.SetPointPanel(this.TrsToolbar.gameObject, false, "view_main_titlelayout_title_bookshelf");
        yield break;
    }

    /// <summary>
    /// Before Start has created the tab, the request is only stored in delayTabNo and picked up by
    /// OnLoad.
    /// </summary>
    public void OnSelectTab(int no)
    {
        if (this.tab == null)
        {
            this.delayTabNo = no;
        }
        else
        {
            this.tab.SetActive(no);
            switch (no)
            {
                case 1:
                    // The fetch starts only without a cached response; renderMagazines right after
                    // it returns early because the cell view data does not exist yet, and
                    // getMagazines renders again when the data arrives.
                    if (this.magazineRes == null)
                    {
                        base.StartCoroutine(this.getMagazines());
                    }
                    this.renderMagazines();
                    // The scene change is skipped for the delayed selection made by OnLoad.
                    if (this.delayTabNo == -1)
                    {
                        LinkManager.instance.changeScene(LinkManager.Scene.BOOKSHELF_MAGAZINE);
                    }
                    break;

                case 2:
                    if (this.titleRes == null)
                    {
                        base.StartCoroutine(this.getTitles());
                    }
                    this.renderTitles();
                    if (this.delayTabNo == -1)
                    {
                        LinkManager.instance.changeScene(LinkManager.Scene.BOOKSHELF_TITLE);
                    }
                    break;
            }
            // Keeps the scroll position when the same tab is re-selected, as from OnCheckbox, and
            // resets to the top when switching tabs.
            if (this.prevTabNo != no)
            {
                this.TrsScrollView.GetComponent<ScrollRect>().verticalNormalizedPosition = 1f;
            }
            // Forces layout to update now so the new content sizes apply in this frame.
            Canvas.ForceUpdateCanvases();
            this.prevTabNo = no;
        }
    }

    /// <summary>
    /// Restores the point button listener removed by OnButtonPointPayment once the purchase screen
    /// closes.
    /// </summary>
    private void PaymentCloseCallback()
    {
        Button component = this.TrsToolbar.Find("view_main_titlelayout/view_main_titlelayout_right_layout").GetComponent<Button>();
        component.onClick.RemoveAllListeners();
        component.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnButtonPointPayment));
    }

    /// <summary>
    /// cbase is the message view returned by setContentView; the button prefab goes into its
    /// base/button child.
    /// </summary>
    private void setBacknumberButton(Transform cbase)
    {
        GameObject prefab = Resources.Load<GameObject>("prefab/view_backnumber_button1");
        Transform parent = cbase.FindChild("base/button");
        PrefabUtil.Create<RectTransform>(prefab, parent, false);
        Button component = parent.FindChild("view_backnumber_button1").FindChild("Button").GetComponent<Button>();
        component.onClick.RemoveAllListeners();
        // The tab is read at click time, so the button follows whichever tab is active then.
        component.onClick.AddListener(delegate {
            this.OnClickBacknumberButton(this.tab.GetActiveNo());
        });
    }

    /// <summary>
    /// Appends the footer below the list cells and grows the scroll content to include it.
    /// </summary>
    private void setFooter()
    {
        RectTransform component = this.TrsScrollContent.GetComponent<RectTransform>();
        // The footer sits at minus the current content height, directly under the cells; e.g.
        // content 1200 high and footer 180 high puts it at y -1200 and makes the content 1380.
        Vector2 a = new Vector2(0f, component.sizeDelta.y);
        Vector2 vector2 = new Vector2(0f, -a.y);
        RectTransform transform2 = PrefabUtil.Create<RectTransform>(this.PrefabViewFooter, this.TrsScrollContent, false);
        transform2.anchoredPosition = new Vector2(vector2.x, vector2.y);
        Vector2 b = transform2.GetComponent<RectTransform>().sizeDelta.Clone();
        // On tablets the footer is widened to 2592 and its height counts twice when growing the
        // content, so the same example gives 1560.
        if (Util.isTablet())
        {
            transform2.sizeDelta = new Vector2(2592f, b.y);
            b *= 2f;
        }
        a.y += b.y;
        component.sizeDelta = a;
        // Adds the same back-number button as setBacknumberButton, inside the footer.
        GameObject prefab = Resources.Load<GameObject>("prefab/view_backnumber_button1");
        Transform rTrsInParent = transform2.FindChild("base/button");
        PrefabUtil.Create<RectTransform>(prefab, rTrsInParent, false);
        Button component2 = rTrsInParent.FindChild("view_backnumber_button1").FindChild("Button").GetComponent<Button>();
        component2.onClick.RemoveAllListeners();
        component2.onClick.AddListener(delegate {
            this.OnClickBacknumberButton(this.tab.GetActiveNo());
        });
        transform2.gameObject.SetActive(true);
    }

    /// <summary>
    /// Shows the modal loading sign, waits on the connection, then caches and renders on success.
    /// </summary>
    private IEnumerator getMagazines()
    {
        ModalLoadingSign.Show(false, 100);
        BookShelfMagazineConnection con = new BookShelfMagazineConnection();
        using (con)
        {
            // The connection object is yielded to Unity's coroutine runner; the using block
            // disposes it after the result is read.
            yield return con;
            if (con.IsError())
            {
                // On error the list is cleared and an empty message view shown; magazineRes stays
                // null so the next selection retries.
                this.Clear();
                LinkManager.instance.setContentView(this.TrsScrollView, string.Empty, 0f);
            }
            else
            {
                this.magazineRes = con.res;
                this.bookShelfMagazineCellViewData = new BookShelfMagazineAdapter.CellInfoViewData();
                this.bookShelfMagazineCellViewData.scrollView = this.TrsScrollView.GetComponent<RectTransform>();
                this.bookShelfMagazineCellViewData.scrollContent = this.TrsScrollContent.GetComponent<RectTransform>();
                // Tapping a magazine cell logs its Id and opens the viewer for it.
                this.bookShelfMagazineCellViewData.OnClick = new UnityEngine.Events.UnityAction<BookShelfMagazineConnection.Magazine>(item => {
                    CALLEVEL.GAManager.instance.sendEvent("007_hondana_zasshi_go", "zassi", item.Id);
                    this.OnClickSelectMagazine(item);
                });
                this.renderMagazines();
            }
        }
        // Runs on both paths, after the connection is disposed.
        ModalLoadingSign.Hide(false);
        yield return null;
    }

    /// <summary>
    /// Mirrors getMagazines for the title tab.
    /// </summary>
    private IEnumerator getTitles()
    {
        ModalLoadingSign.Show(false, 100);
        BookShelfTitleConnection con = new BookShelfTitleConnection();
        using (con)
        {
            yield return con;
            if (con.IsError())
            {
                this.Clear();
                LinkManager.instance.setContentView(this.TrsScrollView, string.Empty, 0f);
            }
            else
            {
                this.titleRes = con.res;
                this.bookShelfTitleCellViewData = new BookShelfTitleAdapter.CellInfoViewData();
                this.bookShelfTitleCellViewData.scrollView = this.TrsScrollView.GetComponent<RectTransform>();
                this.bookShelfTitleCellViewData.scrollContent = this.TrsScrollContent.GetComponent<RectTransform>();
                // Tapping a title logs its Id and opens the store episode screen through
                // OnClickSelectTitle.
                this.bookShelfTitleCellViewData.OnClick = new UnityEngine.Events.UnityAction<BookShelfTitleConnection.Title>(item => {
                    CALLEVEL.GAManager.instance.sendEvent("007_hondana_sakuhin_sakuhin", "sakuhin", item.Id);
                    this.OnClickSelectTitle(item.Id);
                });
                this.renderTitles();
            }
        }
        ModalLoadingSign.Hide(false);
        yield return null;
    }
}
