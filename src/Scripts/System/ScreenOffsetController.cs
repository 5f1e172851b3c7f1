/*
 * Component whose Awake is empty, so it adds no behavior.
 */
using UnityEngine;

public class ScreenOffsetController : MonoBehaviour {
    private void Awake () {
    }
}
