// Stand-in for Unity's text types in namespace UnityEngine (engine not available here), used by the UI's Text:
// values held, nothing is laid out or drawn.
namespace UnityEngine
{
	public enum TextAnchor { UpperLeft = 0, MiddleCenter = 4, MiddleRight = 5 }
	public enum HorizontalWrapMode { Wrap, Overflow }
	public enum FontStyle { Normal = 0, Italic = 2 }

	public struct TextGenerationSettings { }

	// Nothing is laid out: Populate only answers that it could.
	public sealed class TextGenerator
	{
		public bool Populate(string str, TextGenerationSettings settings) { return true; }
	}
}
