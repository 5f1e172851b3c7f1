/*
 * Builds a grid of first-episode cells, two per row on phones and three on tablets, filling each
 * cell only while it is visible. setFirstEpisodeItems releases cached images, sets up the
 * VisibleController with a window derived from the canvas and placeholder sizes, and passes every
 * episode unfiltered to CellInfoBuilder, which groups them into rows. Each ItemCellInfo places
 * scaled placeholders below the previous row and registers a visibility action that builds the
 * thumbnail, title and caption in makeCell or removes them. The shared CellInfoViewData holds the
 * running content height and the placeholder list that Close destroys.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections.Generic;

public class FirstEpisodeAdapter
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
        public UnityAction<FirstEpisodeConnection.Episode> OnClick;
    }
    /// <summary>
    /// Offset that lifts the visible window, used only in setFirstEpisodeItems.
    /// </summary>
    private float TabMenuHeight = 140.0f;

    public void setFirstEpisodeItems(List<FirstEpisodeConnection.Episode> episodes, ref CellInfoViewData view)
    {
        // Remove DisplayCacheImage.
        DestroyRawImages(view);

        GameObject prefab = Resources.Load<GameObject>("prefab/view_first_episode");
        // Window padding is one placeholder height plus 200.
        float totalHeight = prefab.GetComponent<RectTransform>().sizeDelta.y + 200.0f;
        Vector2 viewSize = Constant.Static.RtrsCanvas.sizeDelta * 1.2f;
        // With a canvas height of 1000 and a 300-high placeholder, viewSize.y is 1200, totalHeight
        // is 500 and the window's y is 140 - 1200 + 500 = -560.
        Rect rect = new Rect(new Vector2(0, TabMenuHeight - viewSize.y + totalHeight), viewSize);
        

        // Visibility changes reach only objects carrying a ViewCell.
        view.scrollContent.GetComponent<VisibleController>().Setup(rect ,ref view.scrollView, (isActive, obj) =>
        {
            if (obj.GetComponent<ViewCell>())
            {
                obj.GetComponent<ViewCell>().ExecVisibleAction(isActive);
            }
        });

        // Placeholders created by this build are collected here for Close.
        view.mObj = new List<GameObject>();
        CellInfoBuilder builder = new CellInfoBuilder(view);

        for (int i = 0, l = episodes.Count; i < l; i++)
        {
            builder.add(episodes[i]);
        }
        builder.apply();
    }

    /// <summary>
    /// アダプタを破棄.
    /// </summary>
    public void Close(CellInfoViewData view)
    {
        // Needs mObj from a previous setFirstEpisodeItems; it is null after Close.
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
        // Only active ViewCells are returned, since includeInactive is not passed.
        ViewCell[] vcells = view.scrollContent.GetComponentsInChildren<ViewCell>();
        foreach (ViewCell vcell in vcells)
        {
            vcell.DestroyRawImages();
        }
    }

    #region Builder
    /// <summary>
    /// ビルダークラス.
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
        List<FirstEpisodeConnection.Episode> mList;

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        /// <param name="view">共通情報データ.</param>
        public CellInfoBuilder(CellInfoViewData view)
        {
            // Column count decides when add closes a row.
            numClms = Util.isTablet() ? 3 : 2;
            mCellInfos = new List<CellInfo>();
            mList = new List<FirstEpisodeConnection.Episode>();

            viewData = view;
            // Row layout treats a zero height as the first row, so the cursor is reset before
            // building.
            viewData.scrollContent.sizeDelta = new Vector2(0, 0);
        }
        /// <summary>
        /// アイテムを折り返し.
        /// </summary>
        public void NextRow()
        {
            if (mList.Count > 0)
            {
                // The row keeps this list by reference, hence a new list afterwards.
                mCellInfos.Add(new ItemCellInfo(mList));
                mList = new List<FirstEpisodeConnection.Episode>();
            }
        }
        /// <summary>
        /// アイテムを追加.
        /// </summary>
        public void add(FirstEpisodeConnection.Episode magazine)
        {
            mList.Add(magazine);
            // Rows close as soon as they are full; seven episodes on a phone give rows of 2, 2 and
            // 2 here plus a final 1 from apply.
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
            if (mList.Count > 0)
            {
                // Flushes a trailing partial row before laying out every row in order.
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
    /// CellInfo型.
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
    /// CellInfo実装クラス.
    /// </summary>
    class ItemCellInfo : CellInfo
    {
        /// <summary>
        /// 処理中のアイテムリスト.
        /// </summary>
        List<FirstEpisodeConnection.Episode> items = null;
        public GameObject prefabEmpty = null;
        public GameObject prefabCell = null;

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public ItemCellInfo(List<FirstEpisodeConnection.Episode> items)
        {
            this.items = items;

            // Loaded per row; prefabEmpty sizes the layout and prefabCell is the content created
            // on visibility.
            prefabEmpty = Resources.Load<GameObject>("prefab/view_first_episode");
            prefabCell = Resources.Load<GameObject>("prefab/view_first_episode_cell");
        }

        /// <summary>
        /// アイテムに合ったプレハブを表示に差し込む.
        /// </summary>
        /// <param name="view">表示要素データ.</param>
        public override void apply(CellInfoViewData view)
        {
            Vector2 pos = new Vector2(0, view.scrollContent.sizeDelta.y);

            float x = 0.0f;
            float y = 0.0f;

            if (Util.isTablet())
            {
                // First-row margin is 16.2 on tablets and 9 on phones; later rows are separated by
                // 40.
                y = pos.y == 0 ? 16.2f : 40;
                x = 9.0f;
            }
            else
            {
                y = pos.y == 0 ? 9.0f : 40;
                x = 9.0f;
            }
            pos.y += y;

            Vector2 position = new Vector2(x, -pos.y);
            Vector2 padding = VectorExtension.Clone(prefabEmpty.GetComponent<RectTransform>().sizeDelta);
            if(Util.isTablet())
            {
                // Spacing matches the 1.6 localScale later given to each tablet placeholder.
                padding *= 1.6f;
            }
            pos.y += padding.y;

            // Content height grows before placement so the next row starts below this one.
            view.scrollContent.sizeDelta = pos;
            for (int i = 0, l = items.Count; i < l; i++)
            {
                FirstEpisodeConnection.Episode item = items[i];

                RectTransform rtrs = PrefabUtil.Create<RectTransform>(prefabEmpty, view.scrollContent, false);

                view.mObj.Add(rtrs.gameObject);
                rtrs.gameObject.SetActive(true);
                rtrs.anchoredPosition = new Vector2(position.x, position.y);

                // On a phone with a 300-wide placeholder the columns start at x 9 and 318.
                position.x += padding.x;
                if (Util.isTablet())
                {
                    rtrs.localScale = new Vector3(1.6f, 1.6f, 1f);
                    position.x += 16.2f;
                }
                else
                {
                    position.x += 9.0f;
                }

                // When shown, the content is built; when hidden, images, the content child and
                // click listeners are removed so that listeners do not pile up on the next show.
                rtrs.GetComponent<ViewCell>().SetVisibleAction(delegate (bool isActive)
                {
                    if (isActive)
                    {
                        this.makeCell(rtrs, item, view);
                    }
                    else
                    {
                        rtrs.GetComponent<ViewCell>().DestroyRawImages();
                        Transform t = rtrs.FindChild("view_first_episode_cell");
                        if (t)
                        {
                            // Immediate removal lets a makeCell in the same frame see the child as
                            // gone and recreate it.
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
        public void makeCell(RectTransform rtrs, FirstEpisodeConnection.Episode item, CellInfoViewData view)
        {
            // Content is created only once per placeholder and then found by path beneath
            // view_first_episode_cell.
            if (!rtrs.FindChild("view_first_episode_cell"))
            {
                PrefabUtil.Create<RectTransform>(prefabCell, rtrs, false);
            }

            Transform trsBase = rtrs.FindChild("view_first_episode_cell/base/intent");
            Transform trsCaption = rtrs.FindChild("view_first_episode_cell/caption/intent");


            // 描画.
            if (!string.IsNullOrEmpty(item.ImageUrl))
            {
                Transform trs = trsBase.FindChild("thumbnail");
                RawImage ri = trs.GetComponent<RawImage>();
                // The load result is handed to the ViewCell so its image can be released on hide
                // or rebuild.
                rtrs.GetComponent<ViewCell>().pushRawImagerHandler(TextureManager.Load(ref ri, item.ImageUrl, -1, -1, true, trs.GetComponent<RectTransform>().sizeDelta));
            }
            trsBase.FindChild("title").GetComponent<Text>().text = item.Name;

            if (Util.isTablet())
            {
                // Under a placeholder already scaled by 1.6, a title scale of 0.3125 and a rect
                // widened by 1.6 occupy 1.6 × 0.3125 = 0.5 of the original rect in the parent's
                // space, with the font set to 101.
                trsBase.FindChild("title").localScale = new Vector3(0.3125f, 0.3125f, 1f);
                trsBase.FindChild("title").GetComponent<Text>().fontSize = 101;
                Vector2 titleSize = VectorExtension.Clone(trsBase.FindChild("title").GetComponent<RectTransform>().sizeDelta);
                titleSize *= 1.6f;
                trsBase.FindChild("title").GetComponent<RectTransform>().sizeDelta = titleSize;
            }

            // The caption gets the same tablet treatment with font size 81.
            trsCaption.FindChild("title").GetComponent<Text>().text = item.ShortDescription;
            if (Util.isTablet())
            {
                trsCaption.FindChild("title").localScale = new Vector3(0.3125f, 0.3125f, 1f);
                trsCaption.FindChild("title").GetComponent<Text>().fontSize = 81;
                Vector2 captionSize = VectorExtension.Clone(trsCaption.FindChild("title").GetComponent<RectTransform>().sizeDelta);
                captionSize *= 1.6f;
                trsCaption.FindChild("title").GetComponent<RectTransform>().sizeDelta = captionSize;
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

            // The placeholder is activated again after its content is built, as in apply.
            rtrs.gameObject.SetActive(true);
        }
    }
    #endregion
}
