// Stand-in for Unity's text types in namespace UnityEngine (engine not available here), used by the UI's Text:
// values held, nothing is laid out or drawn.
namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum HorizontalWrapMode { Wrap, Overflow }
	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

	public struct TextGenerationSettings
	{
		public Font font;
		public int fontSize;
		public FontStyle fontStyle;
		public TextAnchor textAnchor;
		public HorizontalWrapMode horizontalOverflow;
		public Vector2 generationExtents;
	}

	// Nothing is laid out: Populate only answers that it could.
	public sealed class TextGenerator
	{
		public bool Populate(string str, TextGenerationSettings settings) { return true; }
	}
}
