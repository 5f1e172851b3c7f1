/*
 * Builds a vertically scrolling list of episode cells, one per row on phones and two on tablets,
 * and fills each cell only while it is on screen. setEpisodes releases cached images, sets up the
 * VisibleController with a window derived from the canvas size, filters the episodes by refineNo
 * and feeds the rest to CellInfoBuilder, which groups them into rows. Each row, an ItemCellInfo,
 * places empty placeholders below the previous row and registers a visibility action that creates
 * the real cell content in makeCell or tears it down. The shared CellInfoViewData carries the
 * running content height in scrollContent.sizeDelta.y and collects every placeholder in mObj,
 * which Close destroys, so Close needs a prior setEpisodes.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// EpisodeListItem表示アダプタ.
/// </summary>
public class EpisodeListAdapter
{
    /// <summary>
    /// 表示要素データ.
    /// </summary>
    public class CellInfoViewData
    {
        /// <summary>
        /// Scroll View.
        /// </summary>
        public RectTransform scrollView;
        /// <summary>
        /// Scroll Content.
        /// </summary>
        public RectTransform scrollContent;

        /// <summary>
        /// GameObject Rect base.
        /// </summary>
        public List<GameObject> mObj;
        /// <summary>
        /// クリック時のイベント.
        /// </summary>
        public UnityAction<EpisodeConnectionBase.Episode> OnClick;
        /// <summary>
        /// Extra height above the first row; it is added both to the visible window's height and to
        /// the first row's top margin.
        /// </summary>
        public float ContentHeaderSize;
        /// <summary>
        /// Shifts the bottom edge of the visible window that is handed to the VisibleController.
        /// </summary>
        public float ScrollAdjustSize;
    }

    /// <summary>
    /// セット.
    /// </summary>
    public void setEpisodes(List<EpisodeConnectionBase.Episode> episodes, ref CellInfoViewData view, int refineNo = 0)
    {
        // Remove DisplayCacheImage.
        DestroyRawImages(view);

        // The visible window starts from the canvas size and is made taller by the header height.
        Vector2 viewSize = VectorExtension.Clone(Constant.Static.RtrsCanvas.sizeDelta);
        viewSize.y += view.ContentHeaderSize;
        // The window's y origin is ScrollAdjustSize + ContentHeaderSize - viewSize.y; with a
        // canvas height of 1334, a header of 100 and no adjustment, viewSize.y is 1434 and y is
        // 100 - 1434 = -1334.
        Rect rect = new Rect(new Vector2(0, view.ScrollAdjustSize + view.ContentHeaderSize - viewSize.y), viewSize);
        // Visibility changes are forwarded only to objects carrying a ViewCell; anything else
        // under the content is ignored.
        view.scrollContent.GetComponent<VisibleController>().Setup(rect, ref view.scrollView, (isActive, obj) =>
        {
            if (obj.GetComponent<ViewCell>())
            {
                obj.GetComponent<ViewCell>().ExecVisibleAction(isActive);
            }
        });

        // Each call starts a fresh list that the row objects fill as they create placeholders;
        // Close destroys only what is in this list.
        view.mObj = new List<GameObject>();
        // The builder constructor resets the content size to zero, so layout restarts at the top
        // of the content.
        CellInfoBuilder builder = new CellInfoBuilder(view);

        // refineNo 0, or any value other than 1 to 3, keeps every episode.
        for (int i = 0, l = episodes.Count; i < l; i++)
        {
            // Filter 1 drops episodes already viewed.
            if(refineNo == 1 && episodes[i].IsViewed)
            {
                continue;
            }
            // Filter 2 drops episodes whose Badge is 1, the paid badge in makeCell.
            if(refineNo == 2 && episodes[i].Badge == 1)
            {
                continue;
            }
            // Filter 3 drops an episode if either of the two previous filters would.
            if(refineNo == 3 && (episodes[i].IsViewed || episodes[i].Badge == 1))
            {
                continue;
            }
            builder.add(episodes[i]);
        }
        // Flushes the last partial row and lays all rows out in order, each reading the height
        // left by the one before.
        builder.apply();
    }

    /// <summary>
    /// アダプタを破棄.
    /// </summary>
    public void Close(CellInfoViewData view)
    {
        // view.mObj must be non-null here; after one Close it is null, so a second Close without a
        // new setEpisodes throws.
        for (int i = 0, l = view.mObj.Count; i < l; i++)
        {
            Object.Destroy(view.mObj[i]);
        }
        view.mObj.Clear();
        view.mObj = null;
    }

    /// <summary>
    /// DisplayCacheImageを破棄.
    /// </summary>
    /// <param name="view"></param>
    public void DestroyRawImages(CellInfoViewData view)
    {
        // Unity's GetComponentsInChildren without the includeInactive flag returns only active
        // cells.
        ViewCell[] vcells = view.scrollContent.GetComponentsInChildren<ViewCell>();
        foreach(ViewCell vcell in vcells)
        {
            vcell.DestroyRawImages();
        }
    }
    #region Builder
    /// <summary>
    /// 縦アイテム用ビルダー.
    /// </summary>
    class CellInfoBuilder
    {
        /// <summary>
        /// 共通情報データ.
        /// </summary>
        public CellInfoViewData viewData;
        /// <summary>
        /// 列数.
        /// </summary>
        int numClms = 0;
        /// <summary>
        /// アイテムのビルド済みリスト.
        /// </summary>
        List<CellInfo> mCellInfos;
        /// <summary>
        /// 処理中のアイテムリスト.
        /// </summary>
        List<EpisodeConnectionBase.Episode> mList;

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        /// <param name="view">共通情報データ.</param>
        public CellInfoBuilder(CellInfoViewData view)
        {
            // Column count decides when add starts a new row.
            numClms = Util.isTablet()?2:1;
            mCellInfos = new List<CellInfo>();
            mList = new List<EpisodeConnectionBase.Episode>();

            viewData = view;
            // Row layout uses this height as a running cursor and treats zero as the first row, so
            // it must be reset before any row applies.
            viewData.scrollContent.sizeDelta = new Vector2(0, 0);
        }
        /// <summary>
        /// アイテムを折り返し.
        /// </summary>
        public void NextRow()
        {
            // An empty pending list produces no row.
            if (mList.Count > 0)
            {
                mCellInfos.Add(new ItemCellInfo(mList));
                // The finished row keeps the old list by reference, so a new list is needed rather
                // than clearing it.
                mList = new List<EpisodeConnectionBase.Episode>();
            }
        }
        /// <summary>
        /// アイテムを追加.
        /// </summary>
        public void add(EpisodeConnectionBase.Episode item)
        {
            mList.Add(item);
            // Rows flush as soon as they reach the column count; five episodes on a tablet give
            // rows of 2 and 2 here, and the last 1 is flushed by apply.
            if (mList.Count == numClms)
            {
                NextRow();
            }
        }
        /// <summary>
        /// 要素を配置.
        /// </summary>
        public void apply()
        {
            // Flushes a final row that did not fill every column.
            if (mList.Count > 0)
            {
                mCellInfos.Add(new ItemCellInfo(mList));
            }
            for (int i = 0, l = mCellInfos.Count; i < l; i++)
            {
                mCellInfos[i].apply(viewData);
            }
        }
    }
    #endregion

    #region CellInfo
    /// <summary>
    /// Cellの情報.
    /// </summary>
    abstract class CellInfo
    {
        /// <summary>
        /// アイテムに合ったプレハブを表示に差し込む.
        /// </summary>
        /// <param name="view">表示要素データ.</param>
        public abstract void apply(CellInfoViewData view);
    }

    /// <summary>
    /// One row of episodes: positions its placeholders and supplies the content built when each
    /// becomes visible.
    /// </summary>
    class ItemCellInfo : CellInfo
    {
        /// <summary>
        /// 処理中のアイテムリスト.
        /// </summary>
        List<EpisodeConnectionBase.Episode> items = null;
        /// <summary>
        /// Badge and issue sprites chosen in makeCell from the magazine type and the episode's
        /// Badge value.
        /// </summary>
        public Sprite badgeImageWeekly1 = null;
        public Sprite badgeImageWeekly2 = null;
        public Sprite badgeImageMonthly1 = null;
        public Sprite badgeImageMonthly2 = null;
        public Sprite badgeImageFree = null;
        public Sprite badgeImagePayment = null;
        public Sprite badgeImageCoin = null;
        public Sprite badgeImageBuy = null;
        /// <summary>
        /// prefabEmpty is the placeholder whose size sets row height and column spacing;
        /// prefabEpisodeCell is the content created inside it when visible.
        /// </summary>
        public GameObject prefabEmpty = null;
        public GameObject prefabEpisodeCell = null;

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public ItemCellInfo(List<EpisodeConnectionBase.Episode> items)
        {
            this.items = items;

            // Sprites and prefabs are loaded through Resources in every row's constructor.
            badgeImageWeekly1 = Resources.Load<Sprite>("res/base_number3@3x");
            badgeImageWeekly2 = Resources.Load<Sprite>("res/base_number7@3x");
            badgeImageMonthly1 = Resources.Load<Sprite>("res/base_number6@3x");
            badgeImageMonthly2 = Resources.Load<Sprite>("res/base_number8@3x");
            badgeImageFree = Resources.Load<Sprite>("res/bdg_free2@3x");
            badgeImagePayment = Resources.Load<Sprite>("res/bdg_point@3x");
            badgeImageCoin = Resources.Load<Sprite>("res/bdg_pointbase2@3x");
            badgeImageBuy = Resources.Load<Sprite>("res/bdg_buy@3x");
            
            prefabEmpty = Resources.Load<GameObject>("prefab/view_episodes");
            prefabEpisodeCell = Resources.Load<GameObject>("prefab/view_episode_cell");
        }

        /// <summary>
        /// アイテムに合ったプレハブを表示に差し込む.
        /// </summary>
        /// <param name="view">表示要素データ.</param>
        public override void apply(CellInfoViewData view)
        {
            // The current content height is where this row begins.
            Vector2 pos = new Vector2(0, view.scrollContent.sizeDelta.y);

            float x = 0.0f;
            float y = 0.0f;

            if (Util.isTablet())
            {
                x = 64.0f;
                // The first row gets a top margin plus the header height and later rows a fixed 20
                // gap; on a phone with header H and a 200-high placeholder the first row ends at
                // 209 + H and the second starts at 229 + H.
                y = pos.y == 0 ? 16.2f + view.ContentHeaderSize : 20;
            }
            else
            {
                x = 11.0f;
                y = pos.y == 0 ? 9.0f + view.ContentHeaderSize : 20;
            }
            pos.y += y;

            // y is negated because rows run downward from the content's top.
            Vector2 position = new Vector2(x, -pos.y);
            Vector2 padding = VectorExtension.Clone(prefabEmpty.GetComponent<RectTransform>().sizeDelta);
            if (Util.isTablet())
            {
                // Spacing is scaled by the same 1.1375 factor later set as each tablet
                // placeholder's localScale.
                padding *= 1.1375f;
            }
            pos.y += padding.y;

            // The content height grows before placeholders are created, so the next row starts
            // below this one.
            view.scrollContent.sizeDelta = pos;
            for (int i = 0, l = items.Count; i < l; i++)
            {
                EpisodeConnectionBase.Episode item = items[i];

                RectTransform rtrs = PrefabUtil.Create<RectTransform>(prefabEmpty, view.scrollContent, false);

                view.mObj.Add(rtrs.gameObject);
                rtrs.gameObject.SetActive(true);
                rtrs.anchoredPosition = new Vector2(position.x, position.y);

                // x advances by one placeholder width; on tablets a 60 gap separates the two
                // columns, while phone rows hold one cell.
                position.x += padding.x;
                if (Util.isTablet())
                {
                    rtrs.localScale = new Vector3(1.1375f, 1.1375f, 1f);
                    position.x += 60.0f;
                }

                // When shown, the cell content is built; when hidden, images are released, the
                // content child is removed and click listeners are cleared, so the next makeCell
                // does not add a second listener.
                rtrs.GetComponent<ViewCell>().SetVisibleAction(delegate (bool isActive)
                {
                    if (isActive)
                    {
                        // rtrs and item are declared inside the loop, so each closure keeps its
                        // own placeholder and episode.
                        this.makeCell(rtrs, item, view);
                    }
                    else
                    {
                        rtrs.GetComponent<ViewCell>().DestroyRawImages();
                        Transform t = rtrs.Find("view_episode_cell");
                        if(t)
                        {
                            // DestroyImmediate removes the child at once, unlike Object.Destroy,
                            // which waits for the end of the frame, so a makeCell later in the
                            // same frame does not find the old child and skip creating one.
                            UnityEngine.Object.DestroyImmediate(t.gameObject);
                        }
                        rtrs.GetComponent<Button>().onClick.RemoveAllListeners();
                    }
                });
            }
        }
        
        /// <summary>
        /// アイテム表示.
        /// </summary>
        /// <param name="rtrs">動的生成されたプレハブのRect.</param>
        /// <param name="item">アイテム要素.</param>
        /// <param name="view">表示要素データ.</param>
        public void makeCell(RectTransform rtrs, EpisodeConnectionBase.Episode item, CellInfoViewData view)
        {
            // Content is created only when the placeholder lacks it, and is then looked up by the
            // name view_episode_cell.
            if (!rtrs.Find("view_episode_cell"))
            {
                PrefabUtil.Create<RectTransform>(prefabEpisodeCell, rtrs, false);
            }
            Transform pObj = rtrs.Find("view_episode_cell");

            // 描画.
            Transform intent = pObj.Find("intent");
            if (!string.IsNullOrEmpty(item.ImageUrl))
            {
                Transform trs = intent.FindChild("thumbnail");
                RawImage ri = trs.GetComponent<RawImage>();
                // The texture load result is pushed to the ViewCell so that DestroyRawImages can
                // release it when the cell hides or the list is rebuilt.
                rtrs.GetComponent<ViewCell>().pushRawImagerHandler(TextureManager.Load(ref ri, item.ImageUrl, -1, -1, true, trs.GetComponent<RectTransform>().sizeDelta));
            }
            intent.Find("title").GetComponent<Text>().text = item.Name;

            // An empty or null subtitle removes the subtitle node instead of leaving blank text;
            // the description below works the same way.
            if (item.SubTitle != string.Empty && item.SubTitle != null)
            {
                intent.Find("subtitle").GetComponent<Text>().text = item.SubTitle;
            }
            else
            {
                Transform trsSubTitle = intent.Find("subtitle");
                if (trsSubTitle != null)
                {
                    Object.Destroy(trsSubTitle.gameObject);
                }
            }

            if (item.FeaturedText != string.Empty && item.FeaturedText != null)
            {
                intent.Find("description").GetComponent<Text>().text = item.FeaturedText;
            }
            else
            {
                Transform trsDescription = intent.Find("description");
                if (trsDescription != null)
                {
                    Object.Destroy(trsDescription.gameObject);
                }
            }

            // The issue label is shown only when there is a magazine with a non-empty issue and a
            // nonzero year; otherwise its node is removed.
            if (item.Magazine == null || item.Magazine.Issue == string.Empty || item.Magazine.Year == 0)
            {
                Transform trsEpisode = intent.Find("episode");
                if (trsEpisode != null)
                {
                    Object.Destroy(trsEpisode.gameObject);
                }
            }
            else
            {
                intent.Find("episode/Text").GetComponent<Text>().text = StringUtil.getIssueString(item.Magazine.Year, item.Magazine.Issue, item.Magazine.Type);
                Sprite sprite = null;
                // Badge 1 selects the second sprite of each pair; a type other than 1 or 2 leaves
                // the sprite null.
                switch (item.Magazine.Type)
                {
                    case 1: // 週刊.
                        sprite = (item.Badge == 1) ? badgeImageWeekly2 : badgeImageWeekly1;
                        break;
                    case 2: // 月刊.
                        sprite = (item.Badge == 1) ? badgeImageMonthly2 : badgeImageMonthly1;
                        break;
                }
                intent.Find("episode").GetComponent<Image>().sprite = sprite;
            }

            Transform trsbadge = intent.Find("badge/view_badge");

            // Badge values outside 0 to 3 keep the prefab's default badge sprite and text.
            switch (item.Badge)
            {
                case 0: // 無料 / 付与ポイントあり.
                    trsbadge.GetComponent<Image>().sprite = badgeImageCoin;
                    trsbadge.Find("Text").GetComponent<Text>().text = (StringBufferTemporary.Sbt.small + "+" + item.Point + "p");
                    // The text is raised by 10 to fit the coin base sprite; case 0 shows earned
                    // points and case 1 the price.
                    trsbadge.Find("Text").GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 10);
                    break;
                case 1: // 有料.
                    trsbadge.GetComponent<Image>().sprite = badgeImagePayment;
                    trsbadge.Find("Text").GetComponent<Text>().text = (StringBufferTemporary.Sbt.small + item.PaymentPoint + "p");
                    break;
                case 2: // 無料.
                    trsbadge.GetComponent<Image>().sprite = badgeImageFree;
                    Transform delBadge = trsbadge.Find("Text");
                    if (delBadge != null)
                    {
                        // The free and bought badges are image only, so their text node is
                        // removed.
                        Object.Destroy(delBadge.gameObject);
                    }
                    break;
                case 3:
                    trsbadge.GetComponent<Image>().sprite = badgeImageBuy;
                    Transform delBadge2 = trsbadge.Find("Text");
                    if (delBadge2 != null)
                    {
                        Object.Destroy(delBadge2.gameObject);
                    }
                    break;
            }

            // A separate points badge appears only when points are earned and the main badge is
            // not already showing them (Badge 0); the title is then narrowed by 243 to make room.
            if (item.Point > 0 && item.Badge != 0)
            {
                Transform pt_badge = intent.Find("badge_p/view_badge");
                pt_badge.GetComponent<Image>().sprite = badgeImageCoin;
                pt_badge.Find("Text").GetComponent<Text>().text = StringBufferTemporary.Sbt.small + "+" + item.Point + "p";
                pt_badge.Find("Text").GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 10);

                Vector2 titleSize = VectorExtension.Clone(intent.Find("title").GetComponent<RectTransform>().sizeDelta);
                titleSize.x -= 243;
                intent.Find("title").GetComponent<RectTransform>().sizeDelta = titleSize;
            }
            else
            {
                Transform pt_badgeObj = intent.Find("badge_p");
                if (pt_badgeObj != null)
                {
                    Object.Destroy(pt_badgeObj.gameObject);
                }
            }

            // Background tint goes by priority: first episode (with a red title), then privileged
            // and featured, then viewed; other episodes keep the prefab colours.
            if (item.IsFirstEpisode)
            {
                intent.GetComponent<Image>().color = Colors.rgb(255, 251, 140);
                intent.Find("title").GetComponent<Text>().color = Colors.rgb(230, 0, 18);
            }
            else if (item.IsPrivilegeEpisode && item.isFeatured)
            {
                intent.GetComponent<Image>().color = Colors.rgb(255, 251, 140);
            }
            else if (item.IsViewed)
            {
                intent.GetComponent<Image>().color = Colors.rgb(198, 198, 198);
            }

            // クリック設定.
            rtrs.GetComponent<Button>().onClick.AddListener(delegate
            {
                LinkManager.DoubleClickCheck(delegate
                {
                    ScrollRectExt scrollViewExt = view.scrollView.GetComponent<ScrollRectExt>();
                    if (scrollViewExt != null && scrollViewExt.IsEnableClick())
                    {
                        view.OnClick(item);
                    }
                    else
                    {
                        LinkManager.ClearDoubleClickCheck();
                    }
                });
            });
        }
    }
    #endregion
}
