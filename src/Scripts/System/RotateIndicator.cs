/*
 * Turns its own transform in discrete 30-degree steps, ten per second, while enabled, starting
 * from an angle taken from the time since startup.
 */
using System.Collections;
using UnityEngine;

public class RotateIndicator : MonoBehaviour {

	private Transform trsImg;
	private float angle;

	void OnEnable() {
		trsImg = GetComponent<Transform>();
		angle = Time.realtimeSinceStartup;
		StartCoroutine(rotate());
	}

	private IEnumerator rotate() {
		while (true) {
			angle += Time.deltaTime;
			float angleDeg = (int)(angle * 10) * -30;
			trsImg.SetLocalEulerAnglesZ(angleDeg);

			yield return null;
		}
	}

}
