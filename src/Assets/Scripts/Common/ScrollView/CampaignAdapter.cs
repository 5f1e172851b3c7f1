/*
 * Lays out store campaign titles as a single column in a scroll content, one full-width row per
 * title. setCampaignItems creates an ItemCellInfo per title through CellInfoBuilder. Applying each
 * one creates a placeholder below the current content height and grows the content. A
 * VisibleController reports placeholders entering or leaving a viewport rect. The ViewCell action
 * then builds the campaign cell with image, name, term, description, badges and click handler, or
 * destroys it, and the placeholders are collected in the view data for Close.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class CampaignAdapter
{
	public class CellInfoViewData
	{
		public RectTransform scrollView;

		public RectTransform scrollContent;

		public List<GameObject> mObj;

		public UnityAction<StoreCampaignConnection.Title> OnClick;
	}

	/// <summary>
	/// Used to place the top of the visibility rect in setCampaignItems.
	/// </summary>
	private float TabMenuHeight = 140f;

	/// <summary>
	/// Unlike the book shelf builders there is no column grouping. Each title becomes its own row,
	/// applied in insertion order so each sits below the last.
	/// </summary>
	private class CellInfoBuilder
	{
		public CampaignAdapter.CellInfoViewData viewData;

		private List<CampaignAdapter.CellInfo> mCellInfos;

		public CellInfoBuilder(CampaignAdapter.CellInfoViewData view)
		{
			this.mCellInfos = new List<CampaignAdapter.CellInfo>();
			this.viewData = view;
			// Rows read this height as their y offset, so zeroing it makes the list start at the
			// top.
			this.viewData.scrollContent.sizeDelta = new Vector2(0f, 0f);
		}

		public void add(StoreCampaignConnection.Title item)
		{
			this.mCellInfos.Add(new CampaignAdapter.ItemCellInfo(item));
		}

		public void apply()
		{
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

		public abstract void apply(CampaignAdapter.CellInfoViewData view);
	}

	private class ItemCellInfo : CampaignAdapter.CellInfo
	{
		private StoreCampaignConnection.Title item;

		public GameObject prefabEmpty;

		public GameObject prefabCell;

		public ItemCellInfo(StoreCampaignConnection.Title item)
		{
			this.item = item;
			this.prefabEmpty = (Resources.Load("prefab/view_campaign") as GameObject);
			this.prefabCell = (Resources.Load("prefab/view_campaign_cell") as GameObject);
		}

		/// <summary>
		/// Places one placeholder at the current content height and extends the content by its
		/// height. On tablets the placeholder is scaled by 1.6, its height step multiplied by 1.6,
		/// and its width set to canvas width / 1.6 so that after scaling it spans the canvas; a
		/// 1536 wide canvas gives width 960, drawn as 1536.
		/// </summary>
		public override void apply(CampaignAdapter.CellInfoViewData view)
		{
			Vector2 vector = new Vector2(0f, view.scrollContent.sizeDelta.y);
			Vector2 v = new Vector2(0f, -vector.y);
			RectTransform rtrs = PrefabUtil.Create<RectTransform>(this.prefabEmpty, view.scrollContent, false);
			Vector2 vector2 = VectorExtension.Clone(this.prefabEmpty.GetComponent<RectTransform>().sizeDelta);
			if (Util.isTablet())
			{
				rtrs.localScale = new Vector3(1.6f, 1.6f, 1f);
				vector2.y *= 1.6f;
				vector2.x = Constant.Static.RtrsCanvas.sizeDelta.x / 1.6f;
				rtrs.sizeDelta = vector2;
			}
			vector.y += vector2.y;
			view.scrollContent.sizeDelta = vector;
			view.mObj.Add(rtrs.gameObject);
			rtrs.anchoredPosition = new Vector2(v.x, v.y);
			// Building on visibility and destroying on exit keeps only on-screen cells alive.
			// Removing listeners on exit means the next build starts without the previous handler.
			rtrs.GetComponent<ViewCell>().SetVisibleAction(delegate(bool isActive)
			{
				if (isActive)
				{
					this.makeCell(rtrs, this.item, view);
				}
				else
				{
					rtrs.GetComponent<ViewCell>().DestroyRawImages();
					Transform transform = rtrs.FindChild("view_campaign_cell");
					if (transform)
					{
						UnityEngine.Object.DestroyImmediate(transform.gameObject);
					}
					rtrs.GetComponent<Button>().onClick.RemoveAllListeners();
				}
			});
		}

		/// <summary>
		/// Creates the cell child if it is absent, then fills it. Because a hidden cell is
		/// destroyed, badges and colours start from the prefab's state on each build and are only
		/// switched on here.
		/// </summary>
		public void makeCell(RectTransform rtrs, StoreCampaignConnection.Title item, CampaignAdapter.CellInfoViewData view)
		{
			if (!rtrs.FindChild("view_campaign_cell"))
			{
				PrefabUtil.Create<RectTransform>(this.prefabCell, rtrs, false);
			}
			Transform transform = rtrs.FindChild("view_campaign_cell");
			Transform transform2 = transform.FindChild("intent");
			Transform transform3 = transform2.FindChild("thumbnail");
			Transform transform4 = transform2.FindChild("title");
			Transform transform5 = transform2.FindChild("term");
			Transform transform6 = transform2.FindChild("description");
			Transform transform7 = transform2.FindChild("info_badge_new");
			Transform transform8 = transform2.FindChild("info_badge_end");
			Transform transform9 = transform2.FindChild("badge_free");
			Transform transform10 = transform2.FindChild("badge_otoku");
			if (!string.IsNullOrEmpty(item.ImageUrl))
			{
				RawImage componentInChildren = transform3.GetComponent<RawImage>();
				rtrs.GetComponent<ViewCell>().pushRawImagerHandler(TextureManager.Load(ref componentInChildren, item.ImageUrl, -1, -1, true, transform3.GetComponent<RectTransform>().sizeDelta, 1f, false, string.Empty));
			}
			transform4.GetComponent<Text>().text = item.Name;
			// The term stays empty when neither time is set. With a finish time, both times are
			// parsed in the exact yyyy-MM-dd HH:mm:ss form, and the finish part omits its year
			// when both share the same year; with only a start time, the text is the start date
			// followed by the range mark. ParseExact throws a FormatException when a string does
			// not match.
			string text = string.Empty;
			if (!string.IsNullOrEmpty(item.Campaign.FinishTime))
			{
				DateTime dateTime = DateTime.ParseExact(item.Campaign.StartTime, "yyyy-MM-dd HH:mm:ss", null);
				DateTime dateTime2 = DateTime.ParseExact(item.Campaign.FinishTime, "yyyy-MM-dd HH:mm:ss", null);
				if (dateTime.ToString("yyyy") == dateTime2.ToString("yyyy"))
				{
					text = dateTime.ToString("yyyy年M月d日〜") + dateTime2.ToString("M月d日");
				}
				else
				{
					text = dateTime.ToString("yyyy年M月d日〜") + dateTime2.ToString("yyyy年M月d日");
				}
			}
			else if (!string.IsNullOrEmpty(item.Campaign.StartTime))
			{
				DateTime dateTime3 = DateTime.ParseExact(item.Campaign.StartTime, "yyyy-MM-dd HH:mm:ss", null);
				text = dateTime3.ToString("yyyy年M月d日〜");
			}
			transform5.GetComponent<Text>().text = text;
			transform6.GetComponent<Text>().text = item.Campaign.Description;
			// New campaigns show the new badge and tint both the inner and outer images; otherwise
			// campaigns flagged old show the end badge, so at most one of the two badges appears.
			if (item.Campaign.IsNew)
			{
				transform7.gameObject.SetActive(true);
				transform2.GetComponent<Image>().color = Colors.rgb(255, 255, 170);
				transform.GetComponent<Image>().color = Colors.rgb(255, 162, 0);
			}
			else if (item.Campaign.IsOld)
			{
				transform8.gameObject.SetActive(true);
			}
			// Badge 1 activates badge_free, 2 activates badge_otoku, and any other value shows
			// neither.
			switch (item.Badge)
			{
			case 1:
				transform9.gameObject.SetActive(true);
				break;
			case 2:
				transform10.gameObject.SetActive(true);
				break;
			}
			// OnClick fires only when the scroll view has a ScrollRectExt that allows clicks;
			// otherwise the double-click guard is cleared.
			rtrs.GetComponent<Button>().onClick.AddListener(delegate
			{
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
			// The placeholder is activated only after the cell has been filled.
			rtrs.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Releases textures of existing cells, sets the visibility rect, resets the placeholder list
	/// and builds one row per entry of res.Titles. The rect origin y is TabMenuHeight minus the
	/// canvas height plus one cell height (times 1.6 on tablets); a 1334 tall canvas with a 200
	/// tall cell gives 140 - 1334 + 200 = -994 on a phone.
	/// </summary>
	public void setCampaignItems(StoreCampaignConnection.Response res, ref CampaignAdapter.CellInfoViewData view)
	{
		this.DestroyRawImages(view);
		GameObject gameObject = Resources.Load("prefab/view_campaign_cell") as GameObject;
		float num = gameObject.GetComponent<RectTransform>().sizeDelta.y * ((!Util.isTablet()) ? 1f : 1.6f);
		Vector2 sizeDelta = Constant.Static.RtrsCanvas.sizeDelta;
		Rect rect = new Rect(new Vector2(0f, this.TabMenuHeight - sizeDelta.y + num), sizeDelta);
		view.scrollContent.GetComponent<VisibleController>().Setup(rect, ref view.scrollView, delegate(bool isActive, GameObject obj)
		{
			if (obj.GetComponent<ViewCell>())
			{
				obj.GetComponent<ViewCell>().ExecVisibleAction(isActive);
			}
		});
		// Rows append their placeholders here during apply, so the list is created before the
		// builder runs.
		view.mObj = new List<GameObject>();
		CampaignAdapter.CellInfoBuilder cellInfoBuilder = new CampaignAdapter.CellInfoBuilder(view);
		int i = 0;
		int count = res.Titles.Count;
		while (i < count)
		{
			cellInfoBuilder.add(res.Titles[i]);
			i++;
		}
		cellInfoBuilder.apply();
	}

	/// <summary>
	/// Destroys every recorded placeholder and nulls the list, so setCampaignItems must run before
	/// Close and again before any reuse.
	/// </summary>
	public void Close(CampaignAdapter.CellInfoViewData view)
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

	public void DestroyRawImages(CampaignAdapter.CellInfoViewData view)
	{
		// Releases textures for the ViewCells that GetComponentsInChildren finds under the
		// content, including ones from an earlier set call.
		ViewCell[] componentsInChildren = view.scrollContent.GetComponentsInChildren<ViewCell>();
		ViewCell[] array = componentsInChildren;
		for (int i = 0; i < array.Length; i++)
		{
			ViewCell viewCell = array[i];
			viewCell.DestroyRawImages();
		}
	}
}
