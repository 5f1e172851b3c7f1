using UnityEngine;

/// <summary>
/// A component that combines and adds UIScript series Prefab of all screens specified
/// 
///  [Intention]
/// There are UI interactions in common across the screen, let's combine it
/// </summary>
public class IncludePrefab : MonoBehaviour {
	[SerializeField]
	private GameObject[] prefabList;
	[SerializeField]
	private string[] deleteList;

	void Awake() {
		//Combine Prefab specified from the inspector with its own GameObject
		foreach(GameObject prefab in this.prefabList) {
			GameObject prefab_clone = (GameObject)GameObject.Instantiate(prefab);
			Transform prefab_clone_transform = prefab_clone.transform;

			//Processing of deleting"(clone)"that is appended when instantiating
			prefab_clone_transform.name = prefab_clone_transform.name.Replace("(Clone)", string.Empty);
			
			//Completion processing of place adjustment + combination of whole
			prefab_clone_transform.SetParent(this.transform, false);
		}

		//Removes the specified child GameObjects
		Transform transform = GetComponent<Transform>();
		// This runs after the includes, so paths may reach into included prefabs. Destroy takes
		// effect at frame end.
		foreach(var delete in deleteList) {
			var trans = transform.Find(delete);
			if(trans != null) {
				GameObject.Destroy(trans.gameObject);
			}
		}
	}
}
