/*
 * Records when the splash started, then shows a loading sign and loads the Main scene additively.
 */
using UnityEngine;

public class Boot : MonoBehaviour {

	public static float startSplashTime_ = 0;

	void Awake() {
		startSplashTime_ = Time.realtimeSinceStartup;
		Canvas.ForceUpdateCanvases ();
    }

	void Start () {
        ModalLoadingSign.Show(false, 100);

		UnityEngine.SceneManagement.SceneManager.LoadScene("Main", UnityEngine.SceneManagement.LoadSceneMode.Additive);
	}
}
