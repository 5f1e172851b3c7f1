/*
 * Looks up the canvas RectTransforms by path on first use of Static, so both must exist by then.
 */
using UnityEngine;


namespace Constant {
	public class Static {
		public static RectTransform RtrsCanvas = GameObject.Find ("Main Camera/Canvas").GetComponent<RectTransform>();
		public static RectTransform RtrsCanvasTop = GameObject.Find ("Main Camera/Canvas/Top").GetComponent<RectTransform> ();
	}
}
