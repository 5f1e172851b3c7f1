/*
 * Lays out book titles in rows inside a scroll content, one per row on phones and two on tablets,
 * creating placeholders up front and full cells only while they are visible. setBookShelfTitles
 * feeds titles to a CellInfoBuilder that groups them into rows. Applying each row grows the
 * content height and positions its placeholders. A VisibleController reports placeholders entering
 * or leaving a viewport rect and forwards this to each ViewCell, whose action builds or removes
 * the cell with its thumbnail, name, author and click handler; Close destroys the placeholders
 * kept in the view data.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class BookShelfTitleAdapter
{
	public class CellInfoViewData
	{
		public RectTransform scrollView;

		public RectTransform scrollContent;

		public List<GameObject> mObj;

		public UnityAction<BookShelfTitleConnection.Title> OnClick;
	}

	/// <summary>
	/// Used to place the top of the visibility rect in setBookShelfTitles.
	/// </summary>
	private float TabMenuHeight = 390f;

	/// <summary>
	/// Groups titles into rows of numClms; a row closes when full, and apply flushes a partial last
	/// row. With two columns, 5 titles give rows of 2, 2 and 1.
	/// </summary>
	private class CellInfoBuilder
	{
		public BookShelfTitleAdapter.CellInfoViewData viewData;

		private int numClms;

		private List<BookShelfTitleAdapter.CellInfo> mCellInfos;

		private List<BookShelfTitleConnection.Title> mList;

		public CellInfoBuilder(BookShelfTitleAdapter.CellInfoViewData view)
		{
			this.numClms = ((!Util.isTablet()) ? 1 : 2);
			this.mCellInfos = new List<BookShelfTitleAdapter.CellInfo>();
			this.mList = new List<BookShelfTitleConnection.Title>();
			this.viewData = view;
			// Each row uses the current content height as its y offset, so starting at zero stacks
			// rows from the top.
			this.viewData.scrollContent.sizeDelta = new Vector2(0f, 0f);
		}

		public void NextRow()
		{
			if (this.mList.Count > 0)
			{
				this.mCellInfos.Add(new BookShelfTitleAdapter.ItemCellInfo(this.mList));
				// Replaced rather than cleared because the finished row keeps the old list.
				this.mList = new List<BookShelfTitleConnection.Title>();
			}
		}

		public void add(BookShelfTitleConnection.Title title)
		{
			this.mList.Add(title);
			if (this.mList.Count == this.numClms)
			{
				this.NextRow();
			}
		}

		/// <summary>
		/// Must run once after the last add so a partial row is not dropped. Rows apply in order
		/// because each sits below the previous one.
		/// </summary>
		public void apply()
		{
			if (this.mList.Count > 0)
			{
				this.mCellInfos.Add(new BookShelfTitleAdapter.ItemCellInfo(this.mList));
			}
			int i = 0;
			int count = this.mCellInfos.Count;
			while (i < count)
			{
				this.mCellInfos[i].apply(this.viewData);
				i++;
			}
		}
	}

	private abstract class CellInfo
	{
		protected CellInfo()
		{
		}

		public abstract void apply(BookShelfTitleAdapter.CellInfoViewData view);
	}

	private class ItemCellInfo : BookShelfTitleAdapter.CellInfo
	{
		private List<BookShelfTitleConnection.Title> titles;

		public GameObject prefabEmpty;

		public GameObject prefabCell;

		public ItemCellInfo(List<BookShelfTitleConnection.Title> titles)
		{
			this.titles = titles;
			this.prefabEmpty = (Resources.Load("prefab/view_bookshelf_titles") as GameObject);
			this.prefabCell = (Resources.Load("prefab/view_bookshelf_title_cell") as GameObject);
		}

		/// <summary>
		/// On tablets the row step is the placeholder size times 1.1375, and each placeholder is
		/// scaled by the same factor, shifted right by 40 and followed by an extra 50 gap. With
		/// width w the first cell lands at x 40 and the second at 1.1375w + 90.
		/// </summary>
		public override void apply(BookShelfTitleAdapter.CellInfoViewData view)
		{
			Vector2 vector = new Vector2(0f, view.scrollContent.sizeDelta.y);
			Vector2 v = new Vector2(0f, -vector.y);
			Vector2 vector2 = VectorExtension.Clone(this.prefabEmpty.GetComponent<RectTransform>().sizeDelta);
			if (Util.isTablet())
			{
				vector2 *= 1.1375f;
			}
			vector.y += vector2.y;
			view.scrollContent.sizeDelta = vector;
			int i = 0;
			int count = this.titles.Count;
			while (i < count)
			{
				BookShelfTitleConnection.Title item = this.titles[i];
				RectTransform rtrs = PrefabUtil.Create<RectTransform>(this.prefabEmpty, view.scrollContent, false);
				view.mObj.Add(rtrs.gameObject);
				rtrs.gameObject.SetActive(true);
				if (Util.isTablet())
				{
					rtrs.anchoredPosition = new Vector2(v.x + 40f, v.y);
					rtrs.localScale = new Vector3(1.1375f, 1.1375f, 1f);
					v.x += 50f;
				}
				else
				{
					rtrs.anchoredPosition = new Vector2(v.x, v.y);
				}
				v.x += vector2.x;
				// Builds the cell on becoming visible. On leaving, the action releases textures,
				// destroys the built child and removes click listeners, so a later activation does
				// not keep the old handler.
				rtrs.GetComponent<ViewCell>().SetVisibleAction(delegate(bool isActive)
				{
					if (isActive)
					{
						this.makeCell(rtrs, item, view);
					}
					else
					{
						rtrs.GetComponent<ViewCell>().DestroyRawImages();
						Transform transform = rtrs.FindChild("view_bookshelf_title_cell");
						if (transform)
						{
							UnityEngine.Object.DestroyImmediate(transform.gameObject);
						}
						rtrs.GetComponent<Button>().onClick.RemoveAllListeners();
					}
				});
				i++;
			}
		}

		/// <summary>
		/// Creates the cell child only if it is absent, then fills thumbnail, name and author under
		/// its "intent" child and clears the description.
		/// </summary>
		public void makeCell(RectTransform rtrs, BookShelfTitleConnection.Title item, BookShelfTitleAdapter.CellInfoViewData view)
		{
			if (!rtrs.FindChild("view_bookshelf_title_cell"))
			{
				PrefabUtil.Create<RectTransform>(this.prefabCell, rtrs, false);
			}
			Transform transform = rtrs.FindChild("view_bookshelf_title_cell");
			Transform transform2 = transform.FindChild("intent");
			if (!string.IsNullOrEmpty(item.ImageUrl))
			{
				Transform transform3 = transform2.FindChild("thumbnail");
				RawImage componentInChildren = transform3.GetComponent<RawImage>();
				// Registering the load handle with the ViewCell lets DestroyRawImages release it
				// later. An empty URL leaves the thumbnail untouched.
				rtrs.GetComponent<ViewCell>().pushRawImagerHandler(TextureManager.Load(ref componentInChildren, item.ImageUrl, -1, -1, true, transform3.GetComponent<RectTransform>().sizeDelta, 1f, false, string.Empty));
			}
			transform2.FindChild("title").GetComponent<Text>().text = item.Name;
			transform2.FindChild("author").GetComponent<Text>().text = item.Author;
			transform2.FindChild("description").GetComponent<Text>().text = string.Empty;
			rtrs.GetComponent<Button>().onClick.AddListener(delegate
			{
				// OnClick runs only when the scroll view's ScrollRectExt exists and reports clicks
				// enabled; otherwise the double-click guard is cleared.
				LinkManager.DoubleClickCheck(new LinkManager.ClickEvent(delegate
				{
					ScrollRectExt component = view.scrollView.GetComponent<ScrollRectExt>();
					if (component != null && component.IsEnableClick())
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

	/// <summary>
	/// Releases textures of existing cells, configures visibility, resets the placeholder list and
	/// rebuilds the rows. Unlike the magazine layout, the rect origin adds no cell height: y is
	/// TabMenuHeight minus the canvas height, for example 390 - 1334 = -944 for a 1334 tall canvas.
	/// </summary>
	public void setBookShelfTitles(List<BookShelfTitleConnection.Title> titles, ref BookShelfTitleAdapter.CellInfoViewData view)
	{
		this.DestroyRawImages(view);
		Vector2 sizeDelta = Constant.Static.RtrsCanvas.sizeDelta;
		Rect rect = new Rect(new Vector2(0f, this.TabMenuHeight - sizeDelta.y), sizeDelta);
		view.scrollContent.GetComponent<VisibleController>().Setup(rect, ref view.scrollView, delegate(bool isActive, GameObject obj)
		{
			if (obj.GetComponent<ViewCell>())
			{
				obj.GetComponent<ViewCell>().ExecVisibleAction(isActive);
			}
		});
		// Must exist before apply, since rows append their placeholders to it.
		view.mObj = new List<GameObject>();
		BookShelfTitleAdapter.CellInfoBuilder cellInfoBuilder = new BookShelfTitleAdapter.CellInfoBuilder(view);
		int i = 0;
		int count = titles.Count;
		while (i < count)
		{
			cellInfoBuilder.add(titles[i]);
			i++;
		}
		cellInfoBuilder.apply();
	}

	/// <summary>
	/// Destroys each recorded placeholder and nulls the list, so setBookShelfTitles must run before
	/// Close and again before any further use.
	/// </summary>
	public void Close(BookShelfTitleAdapter.CellInfoViewData view)
	{
		int i = 0;
		int count = view.mObj.Count;
		while (i < count)
		{
			UnityEngine.Object.Destroy(view.mObj[i]);
			i++;
		}
		view.mObj.Clear();
		view.mObj = null;
	}

	public void DestroyRawImages(BookShelfTitleAdapter.CellInfoViewData view)
	{
		// Reaches the ViewCells that GetComponentsInChildren returns under the content, including
		// ones from an earlier set call.
		ViewCell[] componentsInChildren = view.scrollContent.GetComponentsInChildren<ViewCell>();
		ViewCell[] array = componentsInChildren;
		for (int i = 0; i < array.Length; i++)
		{
			ViewCell viewCell = array[i];
			viewCell.DestroyRawImages();
		}
	}
}
