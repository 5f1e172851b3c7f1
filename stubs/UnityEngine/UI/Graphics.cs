// Stand-in for Unity's UI (UnityEngine.UI/Events/EventSystems), engine not available here: values held, nothing drawn.
// This file: Graphic, VertexHelper, Text, Image, RawImage, Mask.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	// The mesh a Graphic would draw: nothing is drawn here, so it keeps nothing.
	public class VertexHelper { }

	// A Graphic whose vertices changed calls its OnPopulateMesh once in the frame's LateUpdate (nothing is drawn).
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		bool m_VertsDirty;
		Color m_Color = Color.white;
		public virtual Color color { get { return m_Color; } set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); } }
		public virtual bool raycastTarget { get; set; } = true;
		public RectTransform rectTransform { get { return transform as RectTransform; } }

		internal void SetVerticesDirty() { m_VertsDirty = true; }
		public virtual void SetNativeSize() { }

		protected override void OnEnable() { base.OnEnable(); SetVerticesDirty(); }
		protected virtual void OnPopulateMesh(VertexHelper vh) { }

		void LateUpdate()
		{
			if (!m_VertsDirty) return;
			m_VertsDirty = false;
			OnPopulateMesh(new VertexHelper());
		}
	}

	// Text size is a plain estimate (no font is read): a character is 0.6 x fontSize wide (1 x fontSize if not ASCII),
	// a line is 1.2 x fontSize high; with Wrap the lines break at the rect's width.
	public class Text : Graphic
	{
		string m_Text = "";
		TextGenerator m_Generator;

		public virtual string text
		{
			get { return m_Text; }
			set { if (value == null) value = ""; if (m_Text == value) return; m_Text = value; SetVerticesDirty(); }
		}
		public Font font { get; set; }
		public int fontSize { get; set; } = 14;
		public FontStyle fontStyle { get; set; } = FontStyle.Normal;
		public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;
		public HorizontalWrapMode horizontalOverflow { get; set; } = HorizontalWrapMode.Wrap;
		public TextGenerator cachedTextGenerator { get { return m_Generator ?? (m_Generator = new TextGenerator()); } }

		public TextGenerationSettings GetGenerationSettings(Vector2 extents) { return new TextGenerationSettings(); }

		float CharWidth(char c) { return fontSize * (c < 0x80 ? 0.6f : 1f); }
		float LineWidth(string line) { float w = 0; foreach (char c in line) w += CharWidth(c); return w; }

		public virtual float preferredWidth
		{
			get { float w = 0; foreach (string line in m_Text.Split('\n')) w = Mathf.Max(w, LineWidth(line)); return w; }
		}

		public virtual float preferredHeight
		{
			get
			{
				float width = horizontalOverflow == HorizontalWrapMode.Wrap && rectTransform != null ? rectTransform.rect.width : 0;
				int lines = 0;
				foreach (string line in m_Text.Split('\n'))
					lines += width > 0 ? Mathf.Max(1, Mathf.CeilToInt(LineWidth(line) / width)) : 1;
				return lines * fontSize * 1.2f;
			}
		}
	}

	public class Image : Graphic
	{
		Sprite m_Sprite;
		public Sprite sprite { get { return m_Sprite; } set { if (m_Sprite == value) return; m_Sprite = value; SetVerticesDirty(); } }

		// The rect takes the sprite's size in pixels.
		public override void SetNativeSize()
		{
			if (sprite == null || rectTransform == null) return;
			rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
		}
	}

	public class RawImage : Graphic
	{
		Texture m_Texture;
		public Texture texture { get { return m_Texture; } set { if (m_Texture == value) return; m_Texture = value; SetVerticesDirty(); } }

		// The rect takes the texture's size in pixels.
		public override void SetNativeSize()
		{
			if (texture == null || rectTransform == null) return;
			rectTransform.sizeDelta = new Vector2(texture.width, texture.height);
		}
	}

	public class Mask : UIBehaviour { }
}
