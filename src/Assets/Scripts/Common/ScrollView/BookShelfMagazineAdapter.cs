/*
 * Lays out magazines as a grid of rows inside a scroll content, three per row on phones and four
 * on tablets. setBookShelfMagazines feeds each magazine to a CellInfoBuilder, which groups them
 * into row objects. Applying each row grows the content height and places one empty placeholder
 * per magazine. A VisibleController on the content reports placeholders entering or leaving a
 * viewport rect. Each placeholder's ViewCell action then builds the full cell with thumbnail,
 * texts and click handler, or tears it down again, and the placeholders are kept in the shared
 * view data so Close can destroy them.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class BookShelfMagazineAdapter
{
	/// <summary>
	/// Shared state passed between the adapter, the builder and each row: the content that rows
	/// grow, the list of created placeholders that Close destroys, and the callback run on a
	/// confirmed click.
	/// </summary>
	public class CellInfoViewData
	{
		public RectTransform scrollView;

		public RectTransform scrollContent;

		public List<GameObject> mObj;

		public UnityAction<BookShelfMagazineConnection.Magazine> OnClick;
	}

	/// <summary>
	/// Used to place the top of the visibility rect in setBookShelfMagazines.
	/// </summary>
	private float TabMenuHeight = 390f;

	/// <summary>
	/// Splits the incoming sequence into rows of numClms items; a row closes when it fills or when
	/// apply flushes a partial row left over. For example 7 magazines on a phone give rows of 3, 3
	/// and 1.
	/// </summary>
	private class CellInfoBuilder
	{
		public BookShelfMagazineAdapter.CellInfoViewData viewData;

		private int numClms;

		private List<BookShelfMagazineAdapter.CellInfo> mCellInfos;

		private List<BookShelfMagazineConnection.Magazine> mList;

		public CellInfoBuilder(BookShelfMagazineAdapter.CellInfoViewData view)
		{
			this.numClms = ((!Util.isTablet()) ? 3 : 4);
			this.mCellInfos = new List<BookShelfMagazineAdapter.CellInfo>();
			this.mList = new List<BookShelfMagazineConnection.Magazine>();
			this.viewData = view;
			// Each row reads the current content height as its y offset, so zeroing it here makes
			// rows stack from the top.
			this.viewData.scrollContent.sizeDelta = new Vector2(0f, 0f);
		}

		public void NextRow()
		{
			if (this.mList.Count > 0)
			{
				this.mCellInfos.Add(new BookShelfMagazineAdapter.ItemCellInfo(this.mList));
				// A fresh list is needed because the finished row keeps a reference to the old
				// one.
				this.mList = new List<BookShelfMagazineConnection.Magazine>();
			}
		}

		public void add(BookShelfMagazineConnection.Magazine magazine)
		{
			this.mList.Add(magazine);
			if (this.mList.Count == this.numClms)
			{
				this.NextRow();
			}
		}

		/// <summary>
		/// The trailing partial row is flushed here rather than in add, so apply must be called
		/// once after the last add. Rows are applied in order because each positions itself below
		/// the height left by the previous row.
		/// </summary>
		public void apply()
		{
			if (this.mList.Count > 0)
			{
				this.mCellInfos.Add(new BookShelfMagazineAdapter.ItemCellInfo(this.mList));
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

		public abstract void apply(BookShelfMagazineAdapter.CellInfoViewData view);
	}

	private class ItemCellInfo : BookShelfMagazineAdapter.CellInfo
	{
		private List<BookShelfMagazineConnection.Magazine> magazines;

		public GameObject prefabEmpty;

		public GameObject prefabCell;

		public ItemCellInfo(List<BookShelfMagazineConnection.Magazine> magazines)
		{
			this.magazines = magazines;
			this.prefabEmpty = (Resources.Load("prefab/view_bookshelf_magazines") as GameObject);
			this.prefabCell = (Resources.Load("prefab/view_bookshelf_magazine_cell") as GameObject);
		}

		/// <summary>
		/// Places this row directly below the current content height, then extends the content by
		/// one row height. On tablets the row size is doubled and each placeholder scaled by 2, but
		/// the x step is reduced by 105, so with placeholder width w the cells sit at x 0, 2w-105,
		/// 4w-210 and so on.
		/// </summary>
		public override void apply(BookShelfMagazineAdapter.CellInfoViewData view)
		{
			Vector2 vector = new Vector2(0f, view.scrollContent.sizeDelta.y);
			Vector2 v = new Vector2(0f, -vector.y);
			Vector2 vector2 = VectorExtension.Clone(this.prefabEmpty.GetComponent<RectTransform>().sizeDelta);
			if (Util.isTablet())
			{
				vector2 *= 2f;
			}
			vector.y += vector2.y;
			view.scrollContent.sizeDelta = vector;
			int i = 0;
			int count = this.magazines.Count;
			while (i < count)
			{
				BookShelfMagazineConnection.Magazine item = this.magazines[i];
				RectTransform rtrs = PrefabUtil.Create<RectTransform>(this.prefabEmpty, view.scrollContent, false);
				// Recorded so Close can destroy it later; view.mObj must already be a list at this
				// point.
				view.mObj.Add(rtrs.gameObject);
				rtrs.anchoredPosition = new Vector2(v.x, v.y);
				v.x += vector2.x;
				if (Util.isTablet())
				{
					rtrs.localScale = new Vector3(2f, 2f, 1f);
					v.x -= 105f;
				}
				// Builds the cell when the placeholder becomes visible. When it leaves, the action
				// releases its textures, removes the built child and drops click listeners, so the
				// next activation starts from a fresh cell without the old listener.
				rtrs.GetComponent<ViewCell>().SetVisibleAction(delegate(bool isActive)
				{
					if (isActive)
					{
						this.makeCell(rtrs, item, view);
					}
					else
					{
						rtrs.GetComponent<ViewCell>().DestroyRawImages();
						Transform transform = rtrs.FindChild("view_bookshelf_magazine_cell");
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
		/// Creates the cell child only if it is absent and reuses it otherwise, then fills
		/// thumbnail, unread-episode text and title and attaches the click handler.
		/// </summary>
		public void makeCell(RectTransform rtrs, BookShelfMagazineConnection.Magazine item, BookShelfMagazineAdapter.CellInfoViewData view)
		{
			if (!rtrs.FindChild("view_bookshelf_magazine_cell"))
			{
				PrefabUtil.Create<RectTransform>(this.prefabCell, rtrs, false);
			}
			Transform transform = rtrs.FindChild("view_bookshelf_magazine_cell");
			Transform transform2 = transform.FindChild("episode");
			if (!string.IsNullOrEmpty(item.ImageUrl))
			{
				Transform transform3 = transform.FindChild("thumbnail");
				RawImage componentInChildren = transform3.GetComponent<RawImage>();
				// The load handle is pushed onto the ViewCell so DestroyRawImages, on hide or on a
				// new set call, can release it. No load starts when the URL is null or empty.
				rtrs.GetComponent<ViewCell>().pushRawImagerHandler(TextureManager.Load(ref componentInChildren, item.ImageUrl, -1, -1, true, transform3.GetComponent<RectTransform>().sizeDelta, 1f, false, string.Empty));
			}
			transform2.GetComponent<Text>().text = StringUtil.getUnReadEpisode(item.UnreadEpisodeNumber);
			if (Util.isTablet())
			{
				transform2.localScale = new Vector3(0.25f, 0.25f, 1f);
				transform2.GetComponent<Text>().fontSize = 101;
				Vector2 sizeDelta = VectorExtension.Clone(transform2.GetComponent<RectTransform>().sizeDelta);
				sizeDelta *= 2f;
				transform2.GetComponent<RectTransform>().sizeDelta = sizeDelta;
			}
			transform.FindChild("title").GetComponent<Text>().text = StringUtil.getStoreViewString(item.Year, item.Issue, item.Type);
			if (Util.isTablet())
			{
				transform.FindChild("title").localScale = new Vector3(0.25f, 0.25f, 1f);
				transform.FindChild("title").GetComponent<Text>().fontSize = 101;
				Vector2 sizeDelta2 = VectorExtension.Clone(transform.FindChild("title").GetComponent<RectTransform>().sizeDelta);
				sizeDelta2 *= 2f;
				transform.FindChild("title").GetComponent<RectTransform>().sizeDelta = sizeDelta2;
			}
			rtrs.GetComponent<Button>().onClick.AddListener(delegate
			{
				// Clicks pass through the double-click guard. OnClick fires only when the scroll
				// view has a ScrollRectExt reporting clicks enabled; otherwise the guard is
				// cleared instead.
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
	/// Releases textures of cells already under the content, configures visibility, resets the
	/// placeholder list and rebuilds all rows. The visibility rect has the canvas size, and its y
	/// origin is TabMenuHeight minus the canvas height plus one cell height (times 1.1 on tablets);
	/// a 1334 tall canvas and a 300 tall cell give 390 - 1334 + 300 = -644 on a phone.
	/// </summary>
	public void setBookShelfMagazines(List<BookShelfMagazineConnection.Magazine> magazines, ref BookShelfMagazineAdapter.CellInfoViewData view)
	{
		this.DestroyRawImages(view);
		GameObject gameObject = Resources.Load("prefab/view_bookshelf_magazine_cell") as GameObject;
		float num = gameObject.GetComponent<RectTransform>().sizeDelta.y * ((!Util.isTablet()) ? 1f : 1.1f);
		Vector2 sizeDelta = Constant.Static.RtrsCanvas.sizeDelta;
		Rect rect = new Rect(new Vector2(0f, this.TabMenuHeight - sizeDelta.y + num), sizeDelta);
		view.scrollContent.GetComponent<VisibleController>().Setup(rect, ref view.scrollView, delegate(bool isActive, GameObject obj)
		{
			if (obj.GetComponent<ViewCell>())
			{
				obj.GetComponent<ViewCell>().ExecVisibleAction(isActive);
			}
		});
		// Must be set before apply, since each row appends its placeholders here.
		view.mObj = new List<GameObject>();
		// The builder constructor zeroes the content height, so rows from a previous call do not
		// shift the new layout.
		BookShelfMagazineAdapter.CellInfoBuilder cellInfoBuilder = new BookShelfMagazineAdapter.CellInfoBuilder(view);
		int i = 0;
		int count = magazines.Count;
		while (i < count)
		{
			cellInfoBuilder.add(magazines[i]);
			i++;
		}
		cellInfoBuilder.apply();
	}

	/// <summary>
	/// Destroys every recorded placeholder and nulls the list, so setBookShelfMagazines must run
	/// before Close and again before the view data is used once more.
	/// </summary>
	public void Close(BookShelfMagazineAdapter.CellInfoViewData view)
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

	public void DestroyRawImages(BookShelfMagazineAdapter.CellInfoViewData view)
	{
		// Reaches the ViewCells that GetComponentsInChildren returns under the content, including
		// ones created by an earlier set call.
		ViewCell[] componentsInChildren = view.scrollContent.GetComponentsInChildren<ViewCell>();
		ViewCell[] array = componentsInChildren;
		for (int i = 0; i < array.Length; i++)
		{
			ViewCell viewCell = array[i];
			viewCell.DestroyRawImages();
		}
	}
}
