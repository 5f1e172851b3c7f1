/*
 * Displays the account's point balance in a child named "Text". The static pointStack is shared by
 * every Point, refreshed from the server on enable or by reloadPoint, and capped at 99999 for
 * display.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class Point : MonoBehaviour {

	private static int pointStack = 0;
	private IEnumerator coroutine;
	private string shiftItemName = string.Empty;

	void OnEnable() {
		reloadPoint (true);
	}

	public static void setPoint(int point) {
		pointStack = point;
	}

	public static int getPoint() {
		return pointStack;
	}
	/// <summary>
	/// For example, 123456 shows as 99999; smaller values, negatives included, pass through
	/// unchanged.
	/// </summary>
	public static int MaxLimit(int _point)
	{
		if(_point > 99999 )
		{
			_point = 99999;
		}
		
		return _point;
	}

	public void setShiftItemName(string name) {
		shiftItemName = name;
	}
	public string getShiftItemName() {
		return shiftItemName;
	}

	public void reloadPoint(bool isUpdate = true) {
		// StartCoroutine needs an active object, so inactive instances skip the reload; any
		// running fetch is stopped first.
		if(base.gameObject.activeInHierarchy)
		{
			if (coroutine != null) {
				StopCoroutine(coroutine);
				coroutine = null;
			}

			coroutine = getPoint(isUpdate);
			StartCoroutine(coroutine);
		}
	}

	/// <summary>
	/// With isUpdate false the cached value is only redrawn; a failed fetch sets the shared balance
	/// to 0.
	/// </summary>
	private IEnumerator getPoint(bool isUpdate) {
		if (isUpdate) {
			using (AccountPointConnection con = new AccountPointConnection ("point")) {
				yield return con;
				if (!con.IsError ()) {
					pointStack = con.res.point;
				} else {
					pointStack = 0;
				}
			}
		}
		transform.Find ("Text").GetComponent<Text> ().text = MaxLimit(pointStack).ToString ();
	}
}
