/*
 * Lays out a scrolling list of community comments. Each comment gets an empty placeholder cell
 * stacked down a content RectTransform, and the cell is filled with its real prefab only while it
 * is visible. setCommunityComment must run first: it reads the tablet flag once, gives
 * VisibleController a padded visibility rectangle, creates the shared mObj list and applies one
 * ItemCellInfo per comment. Each apply places its placeholder below the current content height and
 * then grows that height, so cells must be applied in order. appendCommunityComment extends the
 * same layout through the stored builder, and Close destroys the placeholders recorded in mObj.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
public class CommunityCommentAdapter
{
    /// <summary>
    /// Keeps the cell infos in order together with a copy of the view struct. The copy shares the
    /// caller's RectTransforms and mObj list, but not later reassignments of the caller's fields.
    /// </summary>
    private class CellInfoBuilder
    {
        public CommunityCommentAdapter.CellInfoViewData viewData;
        private System.Collections.Generic.List<CommunityCommentAdapter.CellInfo> mCellInfos;
        public CellInfoBuilder(CommunityCommentAdapter.CellInfoViewData view)
        {
            this.mCellInfos = new System.Collections.Generic.List<CommunityCommentAdapter.CellInfo>();
            this.viewData = view;
            // Layout restarts at zero height here, because every apply reads the current content
            // height as the top of its cell.
            this.viewData.scrollContent.sizeDelta = new Vector2(0f, 0f);
        }
        public void add(CommunityCommentConnection.Comment item)
        {
            this.mCellInfos.Add(new CommunityCommentAdapter.ItemCellInfo(item));
        }
        public void apply()
        {
            for (int i = 0, imax = this.mCellInfos.Count; i < imax; ++i)
            {
                this.mCellInfos[i].apply(this.viewData);
            }
        }
        /// <summary>
        /// 追加
        /// </summary>
        public void append(CommunityCommentConnection.Comment item)
        {
            // Unlike add, this places the cell at once, below everything that apply or earlier
            // append calls already laid out.
            var cellInfo = new CommunityCommentAdapter.ItemCellInfo(item);
            this.mCellInfos.Add(cellInfo);
            cellInfo.apply(this.viewData);
        }

    }

    /// <summary>
    /// This is a struct passed by value, so assigning a field on a copy does not reach the caller.
    /// The list and RectTransforms it references are shared.
    /// </summary>
    public struct CellInfoViewData
    {
        public RectTransform scrollView;
        public RectTransform scrollContent;
        public GameObject prefab;
        public GameObject prefabMy;
        public GameObject prefabEmpty;
        public System.Collections.Generic.List<GameObject> mObj;

        public UnityEngine.Events.UnityAction<CommunityCommentConnection.Comment> OnClickMenu;
        public UnityEngine.Events.UnityAction<CommunityCommentConnection.Comment> OnClickComment;
        public UnityEngine.Events.UnityAction<int> OnClickResNo;

        public float ContentHeaderSize;
        public float ScrollAdjustSize;

    }

    /// <summary>
    /// Minimum placeholder height; apply raises any smaller computed height to this value.
    /// </summary>
    private const float TEXT_HEIGHT = 230f;

    // Cell用情報情報
    private abstract class CellInfo
    {
        public abstract void apply(CommunityCommentAdapter.CellInfoViewData view);
    }

    /*** Comment ***/
    private class ItemCellInfo : CommunityCommentAdapter.CellInfo
    {
        private CommunityCommentConnection.Comment item;  // Comment情報
        private GameObject usePrefab;                     // 参照Prefab

        private UnityEngine.UI.Button btnMenu;
        private UnityEngine.UI.Button btnReply;
        private UnityEngine.UI.Button btnResp;
        /// <summary>
        /// True while the three button fields hold listeners added by makeCell; removeCell checks
        /// it before clearing them.
        /// </summary>
        private bool isSetButton = false;

        /// <summary>
        /// Reply number parsed from the comment text. The reply-target button does nothing unless
        /// it is above zero.
        /// </summary>
        private int resNo;

        // -------------------------------------------------------------
        public ItemCellInfo(CommunityCommentConnection.Comment item)
        {
            this.item = item;
        }

        // -------------------------------------------------------------
        // 適用
        public override void apply(CommunityCommentAdapter.CellInfoViewData view)
        {
            float posx = 0f;
            var prev_sizeDelta = view.scrollContent.sizeDelta;
            var setSizeDelta = new UnityEngine.Vector2(posx, prev_sizeDelta.y);
            float adjust_posy = 0f;
            float adjust_sizey = 0f;

            // m_IsTablet is the static flag set in setCommunityComment, so apply relies on that
            // call having run.
            if (m_IsTablet)
            {
                adjust_posy = 21.625f;
                adjust_sizey = 21.625f;
            }
            else
            {
                adjust_posy = 21.625f;
                adjust_sizey = 21.625f;
            }

            // Worked trace: with content height 0, the cell top is 21.625 and the placeholder sits
            // at y -21.625. A measured text height of 60 gives 60/2+180 = 210, which is raised to
            // 230, so content grows to 251.625 and the next placeholder sits at y -273.25.
            setSizeDelta.y += adjust_sizey;
            var pos = new Vector2(adjust_posy, -setSizeDelta.y);

            item.posY = setSizeDelta.y;

            // 自分のコメントはアイコン表示に差が増えたので
            usePrefab = item.Account.IsMySelf ? view.prefabMy : view.prefab;

            var rtrs = PrefabUtil.Create<RectTransform>(view.prefabEmpty, view.scrollContent, false);
            rtrs.anchoredPosition = new Vector2(pos.x, pos.y);
            rtrs.gameObject.SetActive(true);

            // Registered so that Close can destroy the placeholder later.
            view.mObj.Add(rtrs.gameObject);

            // 本文
            string work = StringBufferTemporary.Sbt.large + StringUtil.TruncateHtmlTag(item.Text);
            // resNo is read from the HTML-stripped text before ChangeTextResponsNo rewrites it. It
            // is kept both on the comment and in this cell for the reply-target button.
            item.resNo = resNo = StringUtil.GetCommentResponsNo(work);

            var text = rtrs.Find("base/button_comment/comment").GetComponent<Text>();
            // item.Text is replaced with the converted text, so makeCell shows it without
            // converting again.
            item.Text = null;
            item.Text = StringBufferTemporary.Sbt.large + StringUtil.ChangeTextResponsNo(work);
            text.text = item.Text;

            // サイズ調整
            var c_size_h = text.preferredHeight;
            var setting_size = c_size_h / 2 + 180f;  // +180 は 上下のマージンです
            if (setting_size < TEXT_HEIGHT) setting_size = TEXT_HEIGHT;
            rtrs.sizeDelta = new Vector2(1080, setting_size);

            setSizeDelta.y += setting_size;
            // Content height grows immediately, so the next apply or append starts below this
            // cell.
            view.scrollContent.sizeDelta = setSizeDelta;

            // 横幅調整
            if (m_IsTablet)
            {
                // Example: a canvas width of 2400 adds 240 to the placeholder width; makeCell then
                // widens the comment button and text by twice that, 480.
                float addWitdh = (float)(Constant.Static.RtrsCanvas.sizeDelta.x - 2160f);

                rtrs.sizeDelta += new Vector2(addWitdh, 0f);
            }

            // The placeholder's own "base" child was only needed to measure the text height; after
            // this the cell stays empty until it becomes visible.
            UnityEngine.Object.DestroyImmediate(rtrs.Find("base").gameObject);     // ここで作らないようにしたけどね
            // The ViewCell action builds the full cell on show and tears it down on hide, so only
            // visible comments hold real content.
            rtrs.GetComponent<ViewCell>().SetVisibleAction((bool isActive) =>
            {
                if (isActive == true)
                {
                    makeCell(rtrs, this.item, view);
                }
                else
                {
                    removeCell(rtrs);
                }
            });
        }

        // -------------------------------------------------------------
        private void removeCell(RectTransform rtrs)
        {
            // Uses the same name lookup as makeCell; if no such child exists, nothing is removed.
            var useObj = rtrs.Find(usePrefab.name);
            if (useObj)
            {
                // Listeners are cleared before destruction, and the flag is reset so a later hide
                // does not touch the buttons again.
                if (isSetButton == true)
                {
                    isSetButton = false;
                    btnMenu.onClick.RemoveAllListeners();
                    btnReply.onClick.RemoveAllListeners();
                    btnResp.onClick.RemoveAllListeners();
                }

                UnityEngine.Object.DestroyImmediate(useObj.gameObject);
            }
        }

        // -------------------------------------------------------------
        private void makeCell(RectTransform rtrs, CommunityCommentConnection.Comment item, CommunityCommentAdapter.CellInfoViewData view)
        {
            // Reuses an existing child of this prefab instead of creating a second one.
            if (!rtrs.Find(usePrefab.name))
            {
                PrefabUtil.Create(usePrefab, rtrs, false);
            }

            var rtrsChild = rtrs.Find(usePrefab.name).GetComponent<RectTransform>();

            var rt_trs_base = rtrsChild.Find("base");
            var rt_button_comment = rt_trs_base.Find("button_comment").GetComponent<RectTransform>();
            var rt_comment = rt_trs_base.Find("button_comment/comment").GetComponent<RectTransform>();
            var text = rt_comment.GetComponent<UnityEngine.UI.Text>();

            // For example, SeqNo 12 yields "12 " followed by the nickname.
            var tempSBT = StringBufferTemporary.Sbt.medium + (item.SeqNo).ToString() + " " + item.Account.NickName;
            rt_trs_base.Find("button_name/name").GetComponent<UnityEngine.UI.Text>().text = tempSBT;
            rt_trs_base.Find("posttime").GetComponent<UnityEngine.UI.Text>().text = item.ElapsedTime; // 投稿時間

            text.text = item.Text;    // 本文

            // サイズ調整
            rt_button_comment.SetSizeDeltaY(text.preferredHeight);
            // Copies the placeholder size computed in apply, so the visible child fills the space
            // reserved for it.
            rtrsChild.sizeDelta = rtrs.sizeDelta;

            // 横幅調整
            if (m_IsTablet == true)
            {
                float workWidth = (Constant.Static.RtrsCanvas.sizeDelta.x - 2160f);
                rt_button_comment.sizeDelta += new Vector2(workWidth * 2, 0);
                rt_comment.sizeDelta += new Vector2(workWidth * 2, 0);
            }

            isSetButton = true;

            btnMenu  = rt_trs_base.Find("button").GetComponent<UnityEngine.UI.Button>();
            btnReply = rt_trs_base.Find("button_reply").GetComponent<UnityEngine.UI.Button>();
            btnResp  = rt_button_comment.GetComponent<UnityEngine.UI.Button>();

            // メニューボタン押下
            btnMenu.onClick.AddListener(() =>
            {
                LinkManager.DoubleClickCheck(new LinkManager.ClickEvent(() =>
                {
                    // The menu callback runs only when the scroll view has a ScrollRectExt that
                    // reports clicks as enabled; otherwise ClearDoubleClickCheck is called
                    // instead.
                    var scrollView = view.scrollView.GetComponent<UnityEngine.UI.ScrollRectExt>();
                    if (scrollView != null && scrollView.IsEnableClick())
                    {
                        view.OnClickMenu(item);
                    }
                    else
                    {
                        LinkManager.ClearDoubleClickCheck();
                    }
                }));
            });

            // 返信ボタン押下
            btnReply.onClick.AddListener(() =>
            {
                LinkManager.DoubleClickCheck(new LinkManager.ClickEvent(() =>
                {
                    // Passes this comment's sequence number as the number to reply to.
                    view.OnClickResNo(item.SeqNo);
                }));
            });

            // 返信先 #ボタン押下
            btnResp.onClick.AddListener(() =>
            {
                // Reads the resNo field set in apply at click time, so taps on comments without a
                // reply number do nothing.
                if (resNo > 0)
                {
                    LinkManager.DoubleClickCheck(new LinkManager.ClickEvent(() =>
                    {
                        var scrollView = view.scrollView.GetComponent<UnityEngine.UI.ScrollRectExt>();
                        if (scrollView != null && scrollView.IsEnableClick())
                        {
                            // レス番表示は、コメントの返信番号でOK
                            view.OnClickComment(item);
                        }
                        else
                        {
                            LinkManager.ClearDoubleClickCheck();
                        }
                    }));
                }
            });
        }
    }

    // 用意されたリストを展開するように修正
    private CommunityCommentAdapter.CellInfoBuilder builder;
    /// <summary>
    /// Static, so the tablet check runs once for all adapter instances, on the first
    /// setCommunityComment call.
    /// </summary>
    private static bool m_IsInit = false;
    private static bool m_IsTablet = false;

    /// <summary>
    /// CommunityCommentConnectionをセットする
    /// </summary>
    public void setCommunityComment(CommunityCommentConnection.Response res, ref CommunityCommentAdapter.CellInfoViewData view)
    {
        if (!m_IsInit)
        {
            m_IsInit = true;
            m_IsTablet = Util.isTablet();
        }

        // Example: canvas height 1920, header 100 and scroll adjust 50 give backSize.y
        // 1920+100+22440 = 24460. The rectangle then runs from y -13090 to 11370, which is the
        // unpadded band -1870..150 extended by 11220 on each side.
        Vector2 backSize = Constant.Static.RtrsCanvas.sizeDelta.Clone();
        backSize.y += view.ContentHeaderSize;

        float adjustViewRange = 11220f;    // 保険でここを大きくしておく

        backSize.y += adjustViewRange * 2;

        Rect screenRect = new Rect(new Vector2(0, view.ScrollAdjustSize + view.ContentHeaderSize - backSize.y + adjustViewRange), backSize);

        view.scrollContent.GetComponent<VisibleController>().Setup(screenRect, ref view.scrollView, (bool isActive, GameObject obj) =>
        {
            obj.GetComponent<ViewCell>().ExecVisibleAction(isActive);
        });

        // Must be created before the builder, which copies the struct and so shares this list
        // reference.
        view.mObj = new System.Collections.Generic.List<GameObject>();

        this.builder = new CommunityCommentAdapter.CellInfoBuilder(view);
        for (int booknum = 0, booknummax = res.Comments.Count; booknum < booknummax; ++booknum)
        {
            this.builder.add(res.Comments[booknum]);
        }
        this.builder.apply();
    }

    /// <summary>
    /// コメント追加読み込み
    /// </summary>
    public void appendCommunityComment(CommunityCommentConnection.Response res)
    {
        // Uses the builder stored by setCommunityComment; the new cells go below the existing
        // ones.
        for (int booknum = 0, booknummax = res.Comments.Count; booknum < booknummax; ++booknum)
        {
            this.builder.append(res.Comments[booknum]);
        }
    }
    

    // -------------------------------------------------------------
    public void Close(CommunityCommentAdapter.CellInfoViewData view)
    {
        if (view.mObj != null)
        {
            for (int bookNum = 0, bookNumMax = view.mObj.Count; bookNum < bookNumMax; ++bookNum)
            {
                // Unity's Destroy is deferred until the end of the frame, while the list is
                // cleared right away.
                UnityEngine.Object.Destroy(view.mObj[bookNum]);
            }
            view.mObj.Clear();
        }
        // Only this copy's mObj is set to null, because the struct is passed by value. Dropping
        // the builder means append needs a new setCommunityComment call.
        view.mObj = null;
        this.builder = null;
    }
}
