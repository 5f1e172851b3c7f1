/*
 * Shows one title's episode list as a panel that slides in from the side. onCreate or
 * reloadActivity starts a coroutine that shows a loading sign, refreshes the point balance in the
 * header and fetches episodes through a store or bookshelf connection, chosen by connectionType.
 * On success the response is cached in episodeRes and renderEpisodes lays out the banner, title
 * and comment, orders the episodes by sortNo and has TitleAdapter build cells into viewData,
 * filtered by refineNo. The sort tab and the refine dialog rebuild those cells from the cached
 * response without fetching again. sortNo and refineNo are packed into one int that goes to the
 * viewer and comes back through setFunctionParam.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class TitleActivity : MonoBehaviour
{
    private Transform TrsScrollView;
    private Transform TrsScrollContent;
    private Transform TrsScrollHeader;
    private RectTransform sortTab;

    private TitleAdapter Adapter;
    /// <summary>
    /// Last successful episode response; sorting reorders its Episodes list in place, and refining
    /// rebuilds cells from whatever order it currently has.
    /// </summary>
    private EpisodeConnectionBase.Response episodeRes;
    private EpisodeListAdapter.CellInfoViewData viewData;

    /// <summary>
    /// 1 picks the store connection and 2 the bookshelf connection; only 2 adds the back-number
    /// footer in renderEpisodes.
    /// </summary>
    private int connectionType;
    public int nowTitleId;
    /// <summary>
    /// Handle returned by TextureManager.Load for the banner; 0 means no banner texture is held.
    /// </summary>
    private ulong mBannerRawImageHandler;
    /// <summary>
    /// Set at the end of renderEpisodes and reset by Clear, so Clear does nothing until something
    /// has been rendered.
    /// </summary>
    private bool isRendered = false;
    /// <summary>
    /// Lets onDestroy hide the loading sign when the panel is destroyed while a load is still
    /// running.
    /// </summary>
    private bool isShowedModalLoadingSign = false;

    public delegate void MenuOpenAction();

    // Singleton(※リソースロード前にCanvasが必要なためインスタンス作成はCanvasを基準に)
    private static TitleActivity instance;
    public static TitleActivity Instance
    {
        get
        {
            if (instance == null)
            {
                // The Top object must exist before first access; otherwise Find returns null and
                // this getter throws.
                Transform parent = GameObject.Find("Main Camera/Canvas/Top").GetComponent<Transform>();
                instance = PrefabUtil.FindOrCreate<TitleActivity>("prefab/activity_title", parent);
            }
            return instance;
        }
    }

    // 目次にて選択された作品ID
    public static int oldTitleId = -1;

    [ShowOnly]
    public bool isMenuOpen = false;
    [ShowOnly]
    public bool isTitleInfoOpen = false;

    private RectTransform rtrs;
    /// <summary>
    /// Hidden x position of the panel, which closing slides back to; opening always slides to 0.
    /// </summary>
    private float defaultSideMenuPosX;
    /// <summary>
    /// Dimming image on this object, faded in behind the panel while it is open.
    /// </summary>
    private Image imgMask;

    private bool isTablet;
    private int sortNo = 0;
    private int refineNo;
    /// <summary>
    /// Static copies of the sort and refine choice that outlive this instance.
    /// </summary>
    public static int oldSortNo;
    public static int oldRefineNo;

    private void Awake()
    {
        isMenuOpen = false;
        isTitleInfoOpen = false;
        isTablet = Util.isTablet();

        Transform thisTransform = this.transform;

        TrsScrollView = thisTransform.Find("view_title/ScrollView");
        TrsScrollContent = thisTransform.Find("view_title/ScrollView/ScrollContent");
        TrsScrollHeader = thisTransform.Find("view_title/Header");

        rtrs = thisTransform.Find("view_title").GetComponent<RectTransform>();
        // for tablet
        if (isTablet)
        {
            // On tablets the panel starts one canvas width to the right, off screen; phones keep
            // the prefab position.
            Vector2 dst = new Vector2(Constant.Static.RtrsCanvas.sizeDelta.x, 0);
            rtrs.anchoredPosition = dst;
            rtrs.localPosition = dst;
        }
        // Read after the tablet move, so on tablets closing returns the panel to the off-screen
        // spot set above.
        defaultSideMenuPosX = rtrs.anchoredPosition.x;
        imgMask = GetComponent<Image>();
        // Kept disabled until a menu animation starts so the mask does not cover anything while
        // the panel is hidden.
        imgMask.enabled = false;

        rtrs.Find("Header/Left").GetComponent<Button>().onClick.AddListener(() =>
        {
            LinkManager.DoubleClickCheck(() =>
            {
                // Back only acts in the two episode scenes: it slides the panel out, destroys it
                // once the slide ends, then ends the activity.
                if(LinkManager.instance.getNowScene() == LinkManager.Scene.BOOKSHELF_EPISODE || LinkManager.instance.getNowScene() == LinkManager.Scene.STORE_EPISODE)
                {
                    OnClickMenuClose(true);
                    LinkManager.instance.SetActivityEnd(false, false);
                }
            });
        });
        rtrs.Find("Header/Right").GetComponent<Button>().onClick.AddListener(() =>
        {
            LinkManager.DoubleClickCheck(() =>
            {
                if(LinkManager.instance.getNowScene() == LinkManager.Scene.BOOKSHELF_EPISODE || LinkManager.instance.getNowScene() == LinkManager.Scene.STORE_EPISODE)
                {
                    OnButtonPointPayment();
                }
            });
        });
        TrsScrollContent.Find("InfoButton").GetComponent<Button>().onClick.AddListener(() =>
        {
            LinkManager.DoubleClickCheck(() =>
            {
                // Reads episodeRes when clicked, so the dialog shows whichever title was loaded
                // last.
                ModalDialog.ShowDialogTitleInfo(new ModalDialog.DialogTitleInfoParam()
                {
                    Name = episodeRes.Title.Name,
                    Author = episodeRes.Title.Author,
                    Introduction = episodeRes.Title.Introduction,
                    ImageUrl = episodeRes.Title.AuthorImageUrl
                });
            });
        });
        sortTab = TrsScrollContent.Find("Function/Sort_Tab").GetComponent<RectTransform>();
        sortTab.GetComponent<Button>().onClick.AddListener(() =>
        {
            LinkManager.DoubleClickCheck(() =>
            {
                OnClickSortButton();
            });
        });
        TrsScrollContent.Find("Function/RefineButton").GetComponent<Button>().onClick.AddListener(() =>
        {
            LinkManager.DoubleClickCheck(() =>
            {
                ModalDialog.ShowDialogTitleRefine(new ModalDialog.DialogTitleRefine()
                {
                    refineNo = this.refineNo,
                    OKAction = (int refineNo) =>
                    {
                        // The analytics value is one-based (refineNo + 1) while the stored refine
                        // number stays zero-based.
                        CALLEVEL.GAManager.instance.sendEvent("018_sakuhinepisodelist_shiborikomi", "sort", refineNo + 1);
                        refineEpisodes(refineNo);
                    }
                });
            });
        });
    }

    void Start()
    {
        CALLEVEL.GAManager.instance.sendScreenView("018_sakuhinepisodelist");
    }

    /// <summary>
    /// トレーラー動画再生後に目次を表示するため追加
    /// </summary>
    public void reloadActivity()
    {
        // Reloads nowTitleId without calling Clear first, unlike onCreate.
        StartCoroutine(tryLoadEpisodeImpl(nowTitleId));
    }

    public void onCreate(int titleId)
    {
        // The hardware back key closes and destroys the panel the same way the header's left
        // button does.
        LinkManager.instance.SetPushBackKeyCallback(() =>
        {
            OnClickMenuClose(true);
        });
        oldTitleId = titleId;
        // Wipes a previously shown title and keeps the object active so the coroutine below can
        // run on it.
        this.Clear(true);
        StartCoroutine(tryLoadEpisode(titleId));
    }

    /// <summary>
    /// Called directly from the closing paths; hides a pending loading sign before the object is
    /// destroyed.
    /// </summary>
    void onDestroy()
    {
        if (isShowedModalLoadingSign)
        {
            ModalLoadingSign.Hide();
            isShowedModalLoadingSign = false;
        }
        try
        {
            Destroy(gameObject);
        }
        catch (Exception) {/* エピソードタイトルをタップした時と完全読み終わって戻る時がかぶると起こる気がするので。(´･ω･`) */}
    }

    IEnumerator tryLoadEpisode(int titleId)
    {
        // Runs the load as its own coroutine, so this one ends at once and does not wait for the
        // load to finish.
        StartCoroutine(tryLoadEpisodeImpl(titleId));
        yield break;
    }

    IEnumerator tryLoadEpisodeImpl(int titleId)
    {
        ModalLoadingSign.Show();
        isShowedModalLoadingSign = true;
        nowTitleId = titleId;
        // The point refresh starts a separate coroutine and runs alongside the episode request.
        ReloadUpdatePoint(true);
        // Lets a frame pass so the loading sign is drawn before the request starts.
        yield return null;

        using (EpisodeConnectionBase con = this.getEpisodeConnection(titleId))
        {
            // Waits here until the connection finishes; the using block disposes it on both the
            // success and the error path.
            yield return con;
            if (!con.IsError())
            {
                this.episodeRes = con.res;
                this.renderEpisodes();
            }
            else
            {
                // On error the old content is wiped and the scroll view shows an empty content
                // view instead of a list.
                Clear();
                LinkManager.instance.setContentView(TrsScrollView, string.Empty);
            }
        }
        ModalLoadingSign.Hide();
        isShowedModalLoadingSign = false;
        yield return null;
    }

    public void ReloadUpdatePoint(bool isUpdate = true)
    {
        // Unity cannot start a coroutine on an inactive GameObject, so an inactive panel skips the
        // point refresh.
        if (gameObject.activeSelf)
        {
            StartCoroutine(UpdatePoint(isUpdate));
        }
    }

    IEnumerator UpdatePoint(bool isUpdate)
    {
        // With isUpdate the balance is fetched first; a failed fetch stops here and leaves the
        // header text as it was.
        if (isUpdate)
        {
            using (AccountPointConnection con = new AccountPointConnection("TitleActivity"))
            {
                yield return con;
                if (con.IsError()) { yield break; }
                Point.setPoint(con.res.point);
            }
        }
        if (TrsScrollHeader != null)
        {
            var txt = TrsScrollHeader? TrsScrollHeader.Find<Text>( "Right/Text" ): null;
            if (txt != null) {
                // Displays the stored balance passed through Point.MaxLimit, so with isUpdate
                // false only the cached value is shown again.
                txt.text = Point.MaxLimit(Point.getPoint()).ToString();
            }
        }
    }

    private void renderEpisodes()
    {
        if (TrsScrollView == null) return;

        viewData = new EpisodeListAdapter.CellInfoViewData();
        viewData.scrollView = TrsScrollView.GetComponent<RectTransform>();
        viewData.scrollContent = TrsScrollContent.GetComponent<RectTransform>();
        // Height of the fixed header above the first cell. The tablet value equals the banner,
        // comment and function heights set below: 978.75 + 175.5 + 156 = 1310.25.
        viewData.ContentHeaderSize = isTablet ? 1310.25f : 903;
        viewData.ScrollAdjustSize = 0;
        viewData.OnClick = (EpisodeConnectionBase.Episode item) => {
            OnClickSelectEpisode(item);
        };
        if (isTablet)
        {
            // Tablet layout stretches the header elements to 2592 wide and stacks them: comment at
            // -978.75, function row at -1154.25 (978.75 + 175.5).
            TrsScrollContent.GetComponent<RectTransform>().sizeDelta = new Vector2(0, 1154.25f);
            TrsScrollContent.Find("Banner").GetComponent<RectTransform>().sizeDelta = new Vector2(2592, 978.75f);
            TrsScrollContent.Find("Comment").GetComponent<RectTransform>().sizeDelta = new Vector2(2592, 175.5f);
            TrsScrollContent.Find("Function").GetComponent<RectTransform>().sizeDelta = new Vector2(2592, 156);
            TrsScrollContent.Find("InfoButton").GetComponent<RectTransform>().sizeDelta = new Vector2(270, 121.5f);
            TrsScrollContent.Find("Shadow").GetComponent<RectTransform>().sizeDelta = new Vector2(2592, 297);
            TrsScrollContent.Find("Title").GetComponent<RectTransform>().sizeDelta = new Vector2(2073.6f, 151.2f);
            TrsScrollContent.Find("Comment").GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -978.75f);
            TrsScrollContent.Find("Function").GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -1154.25f);
            TrsScrollContent.Find("InfoButton").GetComponent<RectTransform>().anchoredPosition = new Vector2(2271.375f, -853.875f);
            TrsScrollContent.Find("Shadow").GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -681.75f);
            TrsScrollContent.Find("Title").GetComponent<RectTransform>().anchoredPosition = new Vector2(162, -879f);
        }
        TrsScrollContent.gameObject.SetActive(true);

        // Banner
        if (mBannerRawImageHandler != 0)
        {
            // Unloads the previous title's banner before loading the new one; the new handle is
            // kept so Clear can release it.
            TextureManager.Unload(mBannerRawImageHandler);
        }
        Transform bannerTransform = TrsScrollContent.Find("Banner");
        RawImage bannerRawImage = bannerTransform.GetComponent<RawImage>();
        mBannerRawImageHandler = TextureManager.Load(ref bannerRawImage, episodeRes.Title.BannerImageUrl, -1, -1, true, bannerTransform.GetComponent<RectTransform>().sizeDelta, 1f, false, string.Empty);
        // title
        TrsScrollContent.Find("Title").GetComponent<Text>().text = episodeRes.Title.Name;
        // comment
        TrsScrollContent.Find("Comment/Text").GetComponent<Text>().text = episodeRes.Title.Comment;

        // Must run before setEpisodes so the cells are built in the order the sort tab shows.
        InitSortEpisode();
        Adapter = new TitleAdapter();
        this.Adapter.setEpisodes(episodeRes.Episodes, ref viewData, refineNo);
        // When no cells were built, for example because the refine filter matched nothing, the
        // content is sized to the header plus 450, scrolling is clamped and a no-match message is
        // shown 300 below.
        if (viewData.mObj.Count == 0)
        {
            RectTransform contentRtrs = TrsScrollContent.GetComponent<RectTransform>();
            contentRtrs.sizeDelta = new Vector2(0, viewData.ContentHeaderSize + 450);
            TrsScrollView.GetComponent<ScrollRectExt>().movementType = ScrollRect.MovementType.Clamped;
            LinkManager.instance.setContentView(TrsScrollView, "条件に該当する話はありませんでした", -300);
        }
        else
        {
            TrsScrollView.GetComponent<ScrollRectExt>().movementType = ScrollRect.MovementType.Elastic;
        }

        // Only bookshelf listings (connection type 2) get the footer with the back-number button.
        if (connectionType == 2)
        {
            setFooter();
        }
        isRendered = true;
    }

    public void OnClickMenuOpen(MenuOpenAction callback = null, bool isGameObjectDelete = false)
    {
        // Ignores the toggle while a tween targets this transform, so repeated taps do not queue
        // extra animations.
        if (!DOTween.IsTweening(transform))
        {
            isMenuOpen = !isMenuOpen;
            // Opening slides the panel to x 0 and fades the mask to alpha 0.5; closing reverses
            // both, each over 0.25 seconds.
            rtrs.DOAnchorPosX(isMenuOpen ? 0 : defaultSideMenuPosX, 0.25f).SetEase(Ease.InOutExpo);
            imgMask.DOColor(new Color(0, 0, 0, isMenuOpen ? 0.5f : 0), 0.25f).OnStart(() =>
            {
                // The mask is enabled at the start of both directions so the fade is visible, then
                // left enabled only if the menu ended up open.
                imgMask.enabled = true;
            }).OnComplete(() =>
            {
                imgMask.enabled = isMenuOpen;
                Button btn = GetComponent<Button>();
                if (isMenuOpen)
                {
                    // While open, this object's Button gets a listener that does nothing; closing
                    // removes every listener.
                    btn.onClick.AddListener(() => { });
                }
                else
                {
                    btn.onClick.RemoveAllListeners();
                }
                if (callback != null)
                {
                    callback();
                }
                // Destroying waits for the animation's completion, so the slide-out finishes
                // before the object goes away.
                if (isGameObjectDelete)
                {
                    onDestroy();
                }
            });
        }
    }
    public bool OnClickMenuClose(bool isGameObjectDelete = false)
    {
        // Closes only an open panel whose rectangle is not already animating; otherwise it can
        // still destroy the panel and reports false.
        if (isMenuOpen && !DOTween.IsTweening(rtrs))
        {
            OnClickMenuOpen(null, isGameObjectDelete);
            // Content is cleared and the scroll is reset to the top while the slide-out animation
            // runs.
            Clear();
            TrsScrollView.GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
            GameObject vComic = GameObject.Find((string)(StringBufferTemporary.Sbt.medium + "Main Camera/Canvas/Top" + "/activity_viewer"));
            if (vComic)
            {
                // Brings back the viewer object under the canvas if one exists, so the screen
                // behind the panel is visible again.
                vComic.SetActive(true);
            }
            return true;
        }
        else
        {
            if (isGameObjectDelete)
            {
                onDestroy();
            }
            return false;
        }
    }

    /// <summary>
    /// Releases the banner texture, blanks the texts, destroys the cell and footer objects, removes
    /// the content view message and sets the object's active state to isActive.
    /// </summary>
    private void Clear(bool isActive = false)
    {
        if(!isRendered)
        {
            return;// なんかバグりそうな気がするので念のため。
        }
        // Banner
        TextureManager.Unload(mBannerRawImageHandler);
        mBannerRawImageHandler = 0;
        // Title
        TrsScrollContent.Find("Title").GetComponent<Text>().text = String.Empty;
        // comment
        TrsScrollContent.Find("Comment/Text").GetComponent<Text>().text = String.Empty;
        // エピソード
        foreach (Transform pnlTransform in viewData.scrollContent.transform)
        {
            if (pnlTransform.GetComponent<ViewCell>())
            {
                // Only children carrying ViewCell are removed; the fixed header objects under the
                // same content stay.
                Destroy(pnlTransform.gameObject);
            }
        }
        // 読み放題終了のお知らせ
        Transform Footer = TrsScrollContent.Find("view_content_footer");
        if (Footer)
        {
            Destroy(Footer.gameObject);
        }
        LinkManager.instance.unsetContentView(TrsScrollView);
        this.transform.gameObject.SetActive(isActive);
        isRendered = false;
    }

    public void OnClickSelectEpisode(EpisodeConnectionBase.Episode item)
    {
        // Badge 2 or 3 closes and destroys the panel before the viewer opens; other badges leave
        // the panel in place.
        bool isSuperEnd = (item.Badge == 2 || item.Badge == 3);
        if (isSuperEnd)
        {
            OnClickMenuClose(true);
            ModalLoadingSign.Hide();
        }
        // Passes the current sort and refine choice packed into one int, so the same list settings
        // can be restored later.
        LinkManager.instance.LaunchViewer(item.Magazine.Id, item.Id, isSuperEnd, 0, convertFunctionParam());
    }

    public void setConnectionType(int no)
    {
        connectionType = no;
    }

    private EpisodeConnectionBase getEpisodeConnection(int titleId)
    {
        switch (connectionType)
        {
            case 1:
                return new StoreEpisodeConnection(titleId);
            case 2:
                return new BookShelfEpisodeConnection(titleId);
            default:
                // Any type other than 1 or 2 yields no connection.
                return null;
        }
    }

    public void setFunctionParam(int no)
    {
        // Negative input is treated as 0, meaning sort 0 and refine 0.
        if(no < 0)
        {
            no = 0;
        }
        // Bit 0 is the sort choice and the higher bits are the refine number; for example 5 gives
        // sortNo 1 and refineNo 2.
        oldSortNo = sortNo = no & 0x01;
        oldRefineNo = refineNo = (no >> 1);
    }

    private int convertFunctionParam()
    {
        return convertFunctionParam(sortNo, refineNo);
    }

    public static int convertFunctionParam(int sortNo, int refineNo)
    {
        // Inverse of setFunctionParam: sort 1 with refine 2 gives (2 << 1) + 1 = 5.
        return (refineNo << 1) + sortNo;
    }

    public void OnButtonPointPayment()
    {
        LinkManager.instance.execActivity(LinkManager.Scene.POINT_PURCHASE, -1, null);
    }

    private void setFooter()
    {
        RectTransform contentRtrs = TrsScrollContent.GetComponent<RectTransform>();
        // The footer is placed right after the current content height and the content is then
        // grown by the footer's height.
        Vector2 lastPos = new Vector2(0, contentRtrs.sizeDelta.y);

        Vector2 footerSize, footerPos;
        footerPos = new Vector2(0, -lastPos.y);
        GameObject footerObj = Resources.Load<GameObject>("prefab/view_content_footer");
        RectTransform footerRtrs = PrefabUtil.Create<RectTransform>(footerObj, TrsScrollContent);
        footerRtrs.anchoredPosition = new Vector2(footerPos.x, footerPos.y);
        footerSize = footerRtrs.GetComponent<RectTransform>().sizeDelta.Clone();
        if (isTablet)
        {
            // On tablets the footer's height counts double, for example a footer 300 high adds 600
            // to the content height.
            footerSize = footerSize * 2;
        }
        lastPos.y += footerSize.y;
        contentRtrs.sizeDelta = lastPos;
        // button
        GameObject rootButtonObj = Resources.Load<GameObject>("prefab/view_backnumber_button1");
        Transform base_button = footerRtrs.transform.Find("base/button");
        PrefabUtil.Create<RectTransform>(rootButtonObj, base_button);
        var btn1 = base_button.Find("view_backnumber_button1/Button").GetComponent<Button>();
        btn1.onClick.RemoveAllListeners();
        btn1.onClick.AddListener(() =>
        {
            LinkManager.DoubleClickCheck(() =>
            {
                // Opens the back-number episode list for the current title's Id.
                LinkManager.instance.launchActivity("magazinepocket://back_number/episode?title_id=" + episodeRes.Title.Id, true);
            });
        });
        if (isTablet)
        {
            Vector2 spFootSize = footerRtrs.sizeDelta.Clone();
            // Tablet footer is widened to the 2592 width of the other header elements; its height
            // is kept.
            spFootSize = new Vector2(2592, spFootSize.y);
            footerRtrs.sizeDelta = spFootSize;
        }
        footerRtrs.gameObject.SetActive(true);
        
    }

    public void InitSortEpisode()
    {
        // Sets the tab label, then reorders episodeRes.Episodes in place to match sortNo.
        if(sortNo == 0)
        {
            sortTab.Find("Text").GetComponent<Text>().text = "最新話から表示";
        }
        else
        {
            sortTab.Find("Text").GetComponent<Text>().text = "一話目から表示";
        }
        // ソートしてなかったら作品情報0話目が最新話に来ちゃうのでソートする
        if(sortNo == 0)
        {
            // sortNo 0 orders by ascending Index.
            this.episodeRes.Episodes.Sort((EpisodeConnectionBase.Episode a, EpisodeConnectionBase.Episode b) =>
            {
                return a.Index - b.Index;
            });
        }
        else if (this.episodeRes.Episodes.Count > 0)
        {
            EpisodeConnectionBase.Episode item = this.episodeRes.Episodes[0];
            // For sortNo 1 an episode with Index 0 that is currently first stays at the head and
            // the rest are reversed, for example indices 0,1,2,3 become 0,3,2,1.
            if (item.Index == 0)
            {
                this.episodeRes.Episodes.RemoveAt(0);
                this.episodeRes.Episodes.Sort((EpisodeConnectionBase.Episode a, EpisodeConnectionBase.Episode b) =>
                                             {
                    return b.Index - a.Index;
                });
                this.episodeRes.Episodes.Insert(0, item);
            }
            else
            {
                this.episodeRes.Episodes.Sort((EpisodeConnectionBase.Episode a, EpisodeConnectionBase.Episode b) =>
                {
                    return b.Index - a.Index;
                });
            }
        }
    }

    /// <summary>
    /// ソートボタンクリック時に処理
    /// </summary>
    public void OnClickSortButton()
    {
        // Toggles sortNo between 0 and 1.
        sortNo = 1 - sortNo;
        TitleActivity.oldSortNo = sortNo;
        // 最新化する時はテーブルはクリアしないといけない。
        if (sortNo == 0)
        {
            sortTab.Find("Text").GetComponent<Text>().text = "最新話から表示";
            CALLEVEL.GAManager.instance.sendEvent("018_sakuhinepisodelist_new");
        }
        else
        {
            sortTab.Find("Text").GetComponent<Text>().text = "一話目から表示";
            CALLEVEL.GAManager.instance.sendEvent("018_sakuhinepisodelist_1wa");
        }

        // With no episodes only the label changes; Episodes[0] below is read only inside this
        // check.
        if (this.episodeRes.Episodes.Count != 0)
        {
            foreach (Transform pnlTransform in viewData.scrollContent.transform)
            {
                if (pnlTransform.GetComponent<ViewCell>())
                {
                    Destroy(pnlTransform.gameObject);
                }
            }
            Transform Footer = TrsScrollContent.Find("view_content_footer");
            // Destroy takes effect at the end of the frame, so Footer still tests true further
            // down and is used to decide whether to rebuild it.
            if (Footer)
                Destroy(Footer.gameObject);

            // ソート処理
            if (sortNo == 0)
            {
                // 日付順
                this.episodeRes.Episodes.Sort((EpisodeConnectionBase.Episode a, EpisodeConnectionBase.Episode b) =>
                {
                    return a.Index - b.Index;
                });
            }
            else
            {
                // Indexがゼロのエピソードだけ先頭行・逆順
                EpisodeConnectionBase.Episode item = this.episodeRes.Episodes[0];
                if (item.Index == 0)
                {
                    this.episodeRes.Episodes.RemoveAt(0);
                    this.episodeRes.Episodes.Sort((EpisodeConnectionBase.Episode a, EpisodeConnectionBase.Episode b) =>
                    {
                        return b.Index - a.Index;
                    });
                    this.episodeRes.Episodes.Insert(0, item);
                }
                else
                {
                    this.episodeRes.Episodes.Sort((EpisodeConnectionBase.Episode a, EpisodeConnectionBase.Episode b) =>
                    {
                        return b.Index - a.Index;
                    });
                }
            }

            // 再描画
            Adapter = new TitleAdapter();
            // Rebuilds cells from the newly sorted list with the current refine filter.
            this.Adapter.setEpisodes(episodeRes.Episodes, ref viewData, refineNo);
            // Removes any earlier no-match message before deciding whether to show it again.
            LinkManager.instance.unsetContentView(TrsScrollView);
            if (viewData.mObj.Count == 0)
            {
                RectTransform contentRtrs = TrsScrollContent.GetComponent<RectTransform>();
                contentRtrs.sizeDelta = new Vector2(0, viewData.ContentHeaderSize + 450);
                TrsScrollView.GetComponent<ScrollRectExt>().movementType = ScrollRect.MovementType.Clamped;
                LinkManager.instance.setContentView(TrsScrollView, "条件に該当する話はありませんでした", -300);
            }
            else
            {
                TrsScrollView.GetComponent<ScrollRectExt>().movementType = ScrollRect.MovementType.Elastic;
            }
            if(Footer)
                setFooter();
        }
    }

    // 絞り込み
    public void refineEpisodes(int refineNo)
    {
        // Stores the refine choice and rebuilds the cells from the current order; the list is not
        // sorted again.
        this.refineNo = refineNo;
        TitleActivity.oldRefineNo = refineNo;
        foreach (Transform pnlTransform in viewData.scrollContent.transform)
        {
            if (pnlTransform.GetComponent<ViewCell>())
            {
                Destroy(pnlTransform.gameObject);
            }
        }
        Transform Footer = TrsScrollContent.Find("view_content_footer");
        if (Footer)
            Destroy(Footer.gameObject);
        
        // 再描画
        Adapter = new TitleAdapter();
        // Unlike the sort button, this rebuild runs even when there are no episodes, in which case
        // the no-match message is shown.
        this.Adapter.setEpisodes(episodeRes.Episodes, ref viewData, refineNo);
        LinkManager.instance.unsetContentView(TrsScrollView);
        if (viewData.mObj.Count == 0)
        {
            RectTransform contentRtrs = TrsScrollContent.GetComponent<RectTransform>();
            contentRtrs.sizeDelta = new Vector2(0, viewData.ContentHeaderSize + 450);
            TrsScrollView.GetComponent<ScrollRectExt>().movementType = ScrollRect.MovementType.Clamped;
            LinkManager.instance.setContentView(TrsScrollView, "条件に該当する話はありませんでした", -300);
        }
        else
        {
            TrsScrollView.GetComponent<ScrollRectExt>().movementType = ScrollRect.MovementType.Elastic;
        }
        // Footer still tests true because Destroy is deferred to the end of the frame, so a footer
        // that existed before is added again.
        if (Footer)
            setFooter();
    }
}
