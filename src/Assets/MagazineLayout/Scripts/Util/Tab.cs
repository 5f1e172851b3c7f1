/*
 * Builds a row of tab buttons from one prefab and keeps at most one of them shown as selected.
 * Each tab is created under a shared parent and stored in a Hashtable by a caller-chosen number.
 * Adding a tab re-divides the row width among all tabs and redraws. A click passes through
 * LinkManager.DoubleClickCheck, switches the selection, then runs the caller's callback, and each
 * redraw shows the On child of the selected tab and the Off child of the others. The Set* methods
 * restyle one tab's On and Off parts together and need a number already passed to AddTab.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class Tab {
	public GameObject mPrefabTab;
	/// <summary>
	/// Maps each tab number, boxed as an int key, to the RectTransform of its instance;
	/// Hashtable.Add in AddTab throws if the same number is added twice.
	/// </summary>
	public System.Collections.Hashtable mTabs;
	public Transform mParent;
	/// <summary>
	/// -1 means no tab has been added yet; the first AddTab replaces it and later ones leave it
	/// alone.
	/// </summary>
	public int mActiveNo = -1;

	public Tab(Transform p, string name)
	{
		// name is a Resources path; the prefab must contain Button with On/Label and Off/Label
		// children, since every method finds them by these paths.
		mPrefabTab = Resources.Load<GameObject>(name);
		mTabs = new System.Collections.Hashtable();
		mParent = p;
	}

	public GameObject AddTab(int no, string name, SelectTab callback)
	{
		RectTransform Tab = PrefabUtil.Create<RectTransform>(mPrefabTab, mParent, false);
		// Both labels start with the same text; SetTextStrings can give the selected and
		// unselected states different strings later.
		Tab.transform.FindChild("Button/On/Label").GetComponent<Text>().text = name;
		Tab.transform.FindChild("Button/Off/Label").GetComponent<Text>().text = name;
		
		// The callback runs even when the clicked tab is already selected, because OnClickTab's
		// early return only skips the redraw.
		Tab.transform.FindChild("Button").GetComponent<Button>().onClick.AddListener(() =>
		{
			// 連続タッチを禁止（飛ばし読み1.9.7）
			LinkManager.DoubleClickCheck(() => {
				OnClickTab(no);
				// コールバック設定
				callback.Invoke();
			});
		});

		mTabs.Add(no, Tab);

		if (mActiveNo == -1)
		{
			mActiveNo = no;
		}

		// Runs before the caller gets the tab, so every existing tab's width and On/Off state
		// already match the new count.
		Resize();

		return Tab.gameObject;
	}

	public void SetActive(int no)
	{
		// There is no range check: a number with no tab is stored anyway, and Display then shows
		// every tab in its Off state.
		mActiveNo = no;
		Display();
	}
	private void Resize()
	{
		// The 1080-wide row is split evenly: with 3 tabs each gets 360, or 576 on a tablet. Each
		// label then gets double that, 720 by 248 on a phone.
		Vector3 tabSize = new Vector3(1080, 124, 0);
		tabSize.x /= mTabs.Count;
		if (Util.isTablet())
		tabSize.x *= 1.6f;
		foreach(int no in mTabs.Keys)
		{
			var tab = (RectTransform)mTabs[no];
			tab.transform.FindChild("Button/On/Label").GetComponent<RectTransform>().sizeDelta = tabSize*2;
			tab.transform.FindChild( "Button/Off/Label" ).GetComponent<RectTransform>().sizeDelta = tabSize*2;
		}
		// 表示反映
		Display();
	}

	private void Display()
	{
		foreach( int no in mTabs.Keys )
		{
			var tab = (RectTransform)mTabs[no];
			if( no == mActiveNo )
			{
				tab.transform.FindChild("Button/On").gameObject.SetActive(true);
				tab.transform.FindChild("Button/Off").gameObject.SetActive(false);
			}
			else
			{
				tab.transform.FindChild("Button/On").gameObject.SetActive(false);
				tab.transform.FindChild("Button/Off").gameObject.SetActive(true);
			}
		}
	}

	public void OnClickTab(int no)
	{
		// すでにタブが選択されていたら何もしない
		if ( mActiveNo == no ) return;
		SetActive( no );
	}

	public delegate void SelectTab();
	public void SetColors(int _TabNo, Color _BaseColor, Color _TextColor)
	{
		// A number that is not in mTabs gives null here, and the next line throws.
		RectTransform Tab = (RectTransform)mTabs[_TabNo];
		Transform Button = Tab.transform.FindChild("Button");
		Transform ButtonOn = Button.transform.FindChild("On");
		Transform ButtonOff = Button.transform.FindChild("Off");

		// The selected look uses the base color for the BG1 background and the text color for its
		// label; the unselected look uses the base color for both border and label.
		ButtonOn.transform.FindChild("BG1").GetComponent<Image>().color = _BaseColor;
		ButtonOn.transform.FindChild("Label").GetComponent<Text>().color = _TextColor;

		ButtonOff.transform.FindChild("Border").GetComponent<UnityEngine.UI.ProceduralImage.ProceduralImage>().color = _BaseColor;
		ButtonOff.transform.FindChild("Label").GetComponent<Text>().color = _BaseColor;
	}

	public void SetTextAlignment(int _TabNo, TextAnchor _Alignment, HorizontalWrapMode _HorizontalWrapMode)
	{
		RectTransform Tab = (RectTransform)mTabs[_TabNo];
		Transform Button = Tab.transform.FindChild("Button");
		Text LabelOn = Button.transform.FindChild("On/Label").GetComponent<Text>();
		Text LabelOff = Button.transform.FindChild("Off/Label").GetComponent<Text>();

		LabelOn.alignment = _Alignment;
		LabelOn.horizontalOverflow = _HorizontalWrapMode;

		LabelOff.alignment = _Alignment;
		LabelOff.horizontalOverflow = _HorizontalWrapMode;
	}
	public void SetTextStyle(int _TabNo, FontStyle _FontStyle)
	{
		RectTransform Tab = (RectTransform)mTabs[_TabNo];
		Transform Button = Tab.transform.FindChild("Button");
		
		Button.transform.FindChild("On").FindChild("Label").GetComponent<Text>().fontStyle = _FontStyle;
		Button.transform.FindChild("Off").FindChild("Label").GetComponent<Text>().fontStyle = _FontStyle;
	}
	/// <summary>
	/// Resize overwrites the labels' sizeDelta on every later AddTab, so a _SizeDelta set here only
	/// lasts if it is applied after all tabs exist.
	/// </summary>
	public void SetTextPositions(int _TabNo, Vector2 _AnchoredPosition, Vector2 _Pivot,Vector2 _AnchorMin, Vector2 _AnchorMax, Vector2 _SizeDelta)
	{
		RectTransform Tab = (RectTransform)mTabs[_TabNo];
		Transform Button = Tab.transform.FindChild("Button");
		RectTransform TextRectTransformOn = Button.transform.FindChild("On").FindChild("Label").GetComponent<RectTransform>();
		RectTransform TextRectTransformOff = Button.transform.FindChild("Off").FindChild("Label").GetComponent<RectTransform>();

		TextRectTransformOn.anchoredPosition = _AnchoredPosition;
		TextRectTransformOn.pivot = _Pivot;
		TextRectTransformOn.anchorMax = _AnchorMax;
		TextRectTransformOn.anchorMin = _AnchorMin;
		TextRectTransformOn.sizeDelta = _SizeDelta;

		TextRectTransformOff.anchoredPosition = _AnchoredPosition;
		TextRectTransformOff.pivot = _Pivot;
		TextRectTransformOff.anchorMax = _AnchorMax;
		TextRectTransformOff.anchorMin = _AnchorMin;
		TextRectTransformOff.sizeDelta = _SizeDelta;
	}

	public void SetTextStrings(int _TabNo, string _TextOn, string _TextOff)
	{
		RectTransform Tab = (RectTransform)mTabs[_TabNo];
		Transform Button = Tab.transform.FindChild("Button");

		Button.transform.FindChild("On").FindChild("Label").GetComponent<Text>().text = _TextOn;
		Button.transform.FindChild("Off").FindChild("Label").GetComponent<Text>().text = _TextOff;
	}

	public void SetTintTransition(int _TabNo, Selectable.Transition _Transition)
	{
		RectTransform Tab = (RectTransform)mTabs[_TabNo];
		Transform Button = Tab.transform.FindChild("Button");
		Button.GetComponent<Button>().transition = _Transition;
	}

	/// <summary>
	/// Gets the active no.
	/// </summary>
	/// <returns>The active no.</returns>
	public int GetActiveNo()
	{
		return mActiveNo;
	}
}
