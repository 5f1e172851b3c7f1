// Stand-in for the Procedural UI Image asset (UnityEngine.UI.ProceduralImage; nothing is drawn here): an Image
// with a border width, and the uniform corner-radius modifier component. They only hold their values.
namespace UnityEngine.UI.ProceduralImage
{
	public class ProceduralImage : Image
	{
		public float BorderWidth { get; set; }
	}
}

// The scripts use it without the UnityEngine.UI.ProceduralImage namespace.
public class UniformModifier : UnityEngine.MonoBehaviour
{
	public float Radius { get; set; }
}
