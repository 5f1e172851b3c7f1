// Stand-in for Unity's UnityEngine.SceneManagement (engine not available here): no scene is in the build,
// so loading one logs Unity's error and loads nothing.
namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Additive = 1 }

	public static class SceneManager
	{
		public static void LoadScene(string sceneName, LoadSceneMode mode) =>
			Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.\nTo add a scene to the build settings use the menu File->Build Settings...");
		public static bool UnloadScene(string sceneName) => false;
	}
}
