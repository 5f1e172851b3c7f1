/*
 * Builds a row of toggle buttons from one prefab under a parent transform and tracks each button's
 * on/off state by a number the caller chooses. mCheckboxes maps that number to the created
 * RectTransform, and mCheckFlags maps it to a bool. Display reads the flags to show each box's On
 * or Off child, and every state change or resize calls it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;


public class Checkbox
{
	public delegate void CheckTab(int no, int userData);

	public GameObject mPrefabCheckbox;
	public Hashtable mCheckboxes;

	public Hashtable mCheckFlags;
	public Transform mParent;

	public Vector2 defaultButtonSize = new Vector2 (810, 70);

	public Checkbox(Transform p, string name) {
		mPrefabCheckbox = Resources.Load<GameObject> (name);
		mCheckboxes = new Hashtable ();
		mCheckFlags = new Hashtable ();
		mParent = p;
	}

	public Checkbox(Transform p, ref GameObject prefab) {
		mPrefabCheckbox = prefab;
		mCheckboxes = new Hashtable ();
		mCheckFlags = new Hashtable ();
		mParent = p;
	}

	public Transform AddCheckbox(int no, string name, CheckTab callback, int userData = -1, float anchorX = 0) {
		var obj = PrefabUtil.Create<RectTransform> (mPrefabCheckbox, mParent, false);

		obj.FindChild ("Button/On/Label").GetComponent<Text> ().text = name;
		obj.FindChild ("Button/Off/Label").GetComponent<Text> ().text = name;

		// The toggle runs before the callback, so the callback sees the new state; both run inside
		// LinkManager.DoubleClickCheck.
		obj.FindChild ("Button").GetComponent<Button> ().onClick.AddListener (() => {
			LinkManager.DoubleClickCheck(() => {
				OnClickBox(no);
				callback(no, userData);
			});
		});


		obj.FindChild ("Button/On/Label").GetComponent<RectTransform> ().anchoredPosition = new Vector2 (anchorX, 0);
		obj.FindChild ("Button/Off/Label").GetComponent<RectTransform> ().anchoredPosition = new Vector2 (anchorX, 0);

		// Hashtable.Add throws on a number already present, so each number can be added only once;
		// new boxes start unchecked.
		mCheckboxes.Add (no, obj);
		mCheckFlags.Add (no, false);

		Resize ();
		return obj;
	}

	public void Check(int no) {
		mCheckFlags [no] = !((bool)mCheckFlags [no]);
		Display ();
	}

	public void On(int no) {
		// Setting a number that was never passed to AddCheckbox adds a flag only: Display walks
		// mCheckboxes and ignores it, but the check queries below still count it.
		mCheckFlags [no] = true;
		Display ();
	}

	public void Off(int no) {
		mCheckFlags [no] = false;
		Display ();
	}

	public void Resize(Vector2 buttonSize = default(Vector2)) {
		if (buttonSize == Vector2.zero) {
			buttonSize = defaultButtonSize;
		}
		// The width is split evenly over all boxes: the default 810 over 3 boxes gives 270 each,
		// or 432 on a tablet. Labels get twice the button size.
		buttonSize.x /= mCheckboxes.Count;

		if (Util.isTablet()) {
			buttonSize.x *= 1.6f;
		}

		foreach(int no in mCheckboxes.Keys) {
			RectTransform tr = (RectTransform)mCheckboxes [no];
			tr.FindChild ("Button").GetComponent<RectTransform> ().sizeDelta = buttonSize;
			tr.FindChild ("Button/On/Label").GetComponent<RectTransform> ().sizeDelta = buttonSize*2;
			tr.FindChild ("Button/Off/Label").GetComponent<RectTransform> ().sizeDelta = buttonSize*2;
		}
		Display ();
	}

	private void Display() {
		foreach (int no in mCheckboxes.Keys) {
			RectTransform tr = (RectTransform)mCheckboxes [no];
			if ((bool)mCheckFlags [no]) {
				tr.FindChild ("Button/On").gameObject.SetActive (true);
				tr.FindChild ("Button/Off").gameObject.SetActive (false);
			} else {
				tr.FindChild ("Button/On").gameObject.SetActive (false);
				tr.FindChild ("Button/Off").gameObject.SetActive (true);
			}
		}
	}

	public void OnClickBox(int no) {
		Check (no);
	}

	/// <summary>
	/// Returns the live table, so changes made by the caller alter this object's state.
	/// </summary>
	public Hashtable GetCheckList() {
		return mCheckFlags;
	}

	//	全てのチェックが外されているか
	public bool areNoChecklist() {
		bool hasCheck = false;
		foreach (int no in mCheckFlags.Keys) {
			if ((bool)mCheckFlags [no]) {
				hasCheck = true;
				break;
			}
		}
		return !hasCheck;
	}

	/// <summary>
	/// １つでも選択されているチェックボタンがあるか
	/// </summary>
	public bool HasSelectedCheckBox()
	{
		foreach( var item in mCheckFlags)
		{
			bool check = (bool)( ( DictionaryEntry )item ).Value;
			if( check )
				return true;
		}

		return false;
	}
}
