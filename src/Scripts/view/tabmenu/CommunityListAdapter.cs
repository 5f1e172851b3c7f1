/*
 * Lays out community title cells as placeholders stacked down a content RectTransform. Each
 * placeholder is filled with its title prefab, thumbnail and click handler only while
 * VisibleController reports it visible. setCommunityList first releases raw images held by
 * existing ViewCells and builds the visibility rectangle. It then creates a fresh mObj list and
 * applies one ItemCellInfo per community in order, each one growing the content height. Close
 * destroys the placeholders recorded in mObj.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class CommunityListAdapter
{
	/// <summary>
	/// 99 * 1.5 = 148.5, used as an offset in the visibility rectangle.
	/// </summary>
	float TabMenuHeight = 99f*1.5f;

    public CommunityListAdapter()
    {
    }

    public void setCommunityList(CommunityConnection.Response res, ref CommunityListAdapter.CellInfoViewData view)
    {
        // Raw images held by cells of a previous list are released before the layout is rebuilt.
        DestroyRawImages(view);

        GameObject prefab = Resources.Load<GameObject>("prefab/view_community_title_cell");

        var size_y = prefab.GetComponent<RectTransform>().sizeDelta.y * (Util.isTablet() == true ? 1f : 1f);
		Vector2 backSize = Constant.Static.RtrsCanvas.sizeDelta * 1.6f;
        // Example: a 1080x1920 canvas gives backSize 1728x3072. With a prefab height of 300, the
        // rectangle starts at y 148.5 - 3072 + 300 = -2623.5 and ends at 448.5.
        Rect screenRect = new Rect(new Vector2(0, TabMenuHeight - backSize.y + size_y), backSize);

        view.scrollContent.gameObject.GetComponent<VisibleController>().Setup(screenRect, ref view.scrollView, (bool isActive, GameObject obj) =>
        {
            // Objects without a ViewCell are skipped.
            if (obj.GetComponent<ViewCell>())
            {
                obj.GetComponent<ViewCell>().ExecVisibleAction(isActive);
            }
        });

        view.mObj = new System.Collections.Generic.List<GameObject>();
        var builder = new CommunityListAdapter.CellInfoBuilder(view);
        for (int booknum = 0, booknummax = res.Communities.Count; booknum < booknummax; ++booknum)
        {
            builder.add(res.Communities[booknum]);
        }
        builder.apply();
    }
    

    public void Close(CommunityListAdapter.CellInfoViewData view)
    {
        // Requires the mObj list created by setCommunityList.
        for (int bookNum = 0, bookNumMax = view.mObj.Count; bookNum < bookNumMax; ++bookNum)
        {
            UnityEngine.Object.Destroy(view.mObj[bookNum]);
        }
        view.mObj.Clear();
        view.mObj = null;
    }

    public void DestroyRawImages(CommunityListAdapter.CellInfoViewData view)
    {
        // Collects every ViewCell under the content, whether currently shown or not.
        var vcs = view.scrollContent.GetComponentsInChildren<ViewCell>();
        foreach (var vc in vcs)
        {
            vc.DestroyRawImages();
        }
    }

    /// <summary>
    /// A class, so the builder and every cell share one instance and see later changes to its
    /// fields.
    /// </summary>
    public class CellInfoViewData
    {
        public RectTransform scrollView;
        public RectTransform scrollContent;
        public List<GameObject> mObj;
        public UnityAction<CommunityConnection.Community> OnClick;
    }

    // 用意されたリストを展開するように修正
    private class CellInfoBuilder
    {
        public CommunityListAdapter.CellInfoViewData viewData;	// こんなに簡単でいいのかわからんが

        private List<CommunityListAdapter.CellInfo> mCellInfos;

        public CellInfoBuilder(CommunityListAdapter.CellInfoViewData view)
        {
            this.mCellInfos = new System.Collections.Generic.List<CommunityListAdapter.CellInfo>();

            this.viewData = view;
            // Height restarts at zero; each apply appends its cell below the current height.
            this.viewData.scrollContent.sizeDelta = new Vector2(0f, 0f);
        }

        public void add(CommunityConnection.Community item)
        {
            this.mCellInfos.Add(new CommunityListAdapter.ItemCellInfo(item));
        }

        public void apply()
        {
            for (int i = 0, imax = this.mCellInfos.Count; i < imax; ++i)
            {
                this.mCellInfos[i].apply(this.viewData);
            }
        }

    }

    // Cell用情報情報
    private abstract class CellInfo
    {
        public abstract void apply(CommunityListAdapter.CellInfoViewData view);
    }

    // コミュニティCell
    private class ItemCellInfo : CommunityListAdapter.CellInfo
    {
        private CommunityConnection.Community item; // コミュニティ情報

        public GameObject prefabEmpty;
        public GameObject prefabCell;

        // -------------------------------------------------------------
        public ItemCellInfo(CommunityConnection.Community item)
        {
            this.item						= item;
            // Both prefabs are loaded by resource path for every item.
            prefabEmpty						= Resources.Load<GameObject>("prefab/view_community_title");
            prefabCell						= Resources.Load<GameObject>("prefab/view_community_title_cell");
        }

        // -------------------------------------------------------------
        // 適用
        public override void apply(CommunityListAdapter.CellInfoViewData view)
        {
            // Worked example with prefab height 300: the first cell sits at y -21.625 and content
            // becomes 321.625; the second sits at -343.25 and content becomes 643.25.
            Vector2 size = new Vector2(0, view.scrollContent.sizeDelta.y);
            float adjust_posy = 0f;
            float adjust_sizey = 0f;

            if (Util.isTablet() == true)
            {
                adjust_posy = 21.625f;
                adjust_sizey = 21.625f;
            }
            else
            {
                adjust_posy = 21.625f;
                adjust_sizey = 21.625f;
            }
            size.y += adjust_sizey;

            var pos = new Vector2(adjust_posy, -size.y);
            var rtrs = PrefabUtil.Create<RectTransform>(prefabEmpty, view.scrollContent, false);
            var prefabRectTransform = prefabEmpty.GetComponent<RectTransform>();
            // The cell height comes from prefabEmpty's RectTransform, so every cell has the same
            // height.
            var cellSize = prefabRectTransform.sizeDelta.Clone();
            size.y += cellSize.y;

            view.scrollContent.sizeDelta = size;

            view.mObj.Add(rtrs.gameObject);

            rtrs.anchoredPosition = new Vector2(pos.x, pos.y);
            rtrs.gameObject.SetActive(true);

            // On hide, images are released first, then the child is destroyed and the listeners
            // are removed, so the next show adds exactly one click listener.
            rtrs.GetComponent<ViewCell>().SetVisibleAction((bool isActive) =>
            {
                if (isActive == true)
                {
                    makeCell(rtrs, item, view);
                }
                else
                {
                    rtrs.GetComponent<ViewCell>().DestroyRawImages();
                    var useObj = rtrs.Find("view_community_title_cell");
                    if (useObj)
                    {
                        UnityEngine.Object.DestroyImmediate(useObj.gameObject);
                    }
                    rtrs.GetComponent<Button>().onClick.RemoveAllListeners();
                }
            });

        }

        public void makeCell(RectTransform rtrs, CommunityConnection.Community item, CommunityListAdapter.CellInfoViewData view)
        {
            // Reuses an existing child instead of creating a second one.
            if (!rtrs.Find("view_community_title_cell"))
            {
                PrefabUtil.Create<RectTransform>(prefabCell, rtrs, false);
            }

            var rt_view = rtrs.Find("view_community_title_cell");
            var rt_view_base = rt_view.Find("intent/view");
            // The thumbnail is loaded only when ImageUrl is non-empty; otherwise it is left as the
            // prefab has it.
            if (!string.IsNullOrEmpty(item.ImageUrl))
            {
                var rt_trs_thumbnail = rt_view_base.Find("thumbnail");
                var RT_trs_thumbnail = rt_trs_thumbnail.GetComponent<UnityEngine.UI.RawImage>();
                var UseManager = rtrs.GetComponent<ViewCell>();
                // The handle from TextureManager.Load is handed to the cell's ViewCell, whose
                // DestroyRawImages runs on hide and in setCommunityList.
                UseManager.pushRawImagerHandler(TextureManager.Load(ref RT_trs_thumbnail, item.ImageUrl, -1, -1, true, rt_trs_thumbnail.GetComponent<RectTransform>().sizeDelta));
            }

            var rt_title = rt_view_base.Find("title");
            var rtrs_title = rt_title.GetComponent<UnityEngine.UI.Text>();

            // コメント
            var rt_comment_number = rt_view_base.Find("comment_number");
            var rtrs_comment_number = rt_comment_number.GetComponent<UnityEngine.UI.Text>();

            var rt_updated = rt_view_base.Find("updated");
            var rtrs_updated = rt_updated.GetComponent<UnityEngine.UI.Text>();

            rtrs_title.text = item.Name;
            rtrs_comment_number.text = item.ComentNumber.ToString();
            rtrs_updated.text = item.Updated;
            
            rtrs.GetComponent<Button>().onClick.AddListener(() =>
            {
                LinkManager.DoubleClickCheck(new LinkManager.ClickEvent(() =>
                {
                    // OnClick runs only when a ScrollRectExt is present and reports clicks as
                    // enabled; otherwise ClearDoubleClickCheck is called instead.
                    var scrollView = view.scrollView.GetComponent<UnityEngine.UI.ScrollRectExt>();
                    if (scrollView != null && scrollView.IsEnableClick())
                    {
                        view.OnClick(item);
                    }
                    else
                    {
                        LinkManager.ClearDoubleClickCheck();
                    }
                }));
            });
        }
    }
}
