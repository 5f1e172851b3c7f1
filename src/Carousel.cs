/*
 * Runs a paged, scrollable strip of UI objects on this RectTransform, driven by pointer and drag
 * events plus per-frame easing. A load method (LoadObjects, LoadInstanceObjects, LoadTexts,
 * addObjects or refleshObjects) fills m_Objects and ends in Setup. Setup sizes the items, picks
 * the stride, builds the indicators and sets m_Setuped, and the pointer and drag handlers and most
 * of Update do nothing until that flag is set. Dragging shifts m_OffsetPosition directly, and
 * ending a drag snaps m_TargetPosition to a whole page. Update then eases the offset toward the
 * target, LocateObjects lays the objects out one stride apart, and UpdateIndicators picks the
 * object nearest the origin as selected.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Carousel : MonoBehaviour
{
	public delegate void ChangeStateToIdleCallBack(Carousel _Carousel);
	public delegate void ClickCallback(Carousel _Carousel, BaseEventData bed);
	public delegate void DragCallback(Carousel _Carousel, BaseEventData bed);
	public delegate void IndexChangedCallback(Carousel _Carousel, int indexDiff);
	public delegate void PagedCallback(Carousel _Carousel);

	/// <summary>
	/// Bit flags tested by IsHorizontal (bit 4096) and IsLoop (bits 1 and 2). For example,
	/// LOOP_HORIZONTAL 4097 sets both, LOOP_VERTICAL 2 is loop only, NOLOOP_LEFTSIDE 4100 is
	/// horizontal only, and NOLOOP_TOPSIDE 16 sets neither.
	/// </summary>
	public enum MODE
	{
		LOOP_HORIZONTAL = 4097,
		LOOP_VERTICAL = 2,
		NOLOOP_LEFTSIDE = 4100,
		NOLOOP_RIGHTSIDE = 4104,
		NOLOOP_TOPSIDE = 16,
		NOLOOP_BOTTOMSIDE = 32,
		HORIZONTAL_MASK = 4096,
		LOOP_MASK = 3,
	}

	/// <summary>
	/// IDLE allows auto paging, DRAG follows the pointer, and MOVE eases m_OffsetPosition toward
	/// m_TargetPosition in Update until it snaps back to IDLE.
	/// </summary>
	private enum STATE
	{
		IDLE = 0,
		DRAG = 1,
		MOVE = 2,
	}

	public ClickCallback m_ClickDownCallback;
	public ClickCallback m_ClickUpCallback;
	public PagedCallback m_PagedCallback;
	public DragCallback m_BeginDragCallback;
	public DragCallback m_DragCallback;
	public DragCallback m_EndDragCallback;
	public IndexChangedCallback m_IndexChangedCallback;
	public ChangeStateToIdleCallBack m_ChangeStateToIdleCallBack;
	public float m_IndicatorOffset;
	public bool m_AutoPaging;
	public bool m_Fade;
	public bool m_Cursor;
	public bool m_PageConstraint;
	public int m_SelectedIndex;
	public int m_ChangedIndex;
	public Carousel m_PropagateCarousel;
	public Carousel m_PropagateCarouselAlways;
	[SerializeField]
	private STATE m_State;
	/// <summary>
	/// Added to the cross-axis coordinate of both the offset and the target in Setup, so the whole
	/// strip sits shifted across its scroll axis.
	/// </summary>
	private float m_ObjectOffset;
	/// <summary>
	/// Distance between neighbouring objects along the scroll axis. Page k is centred when the axis
	/// component of m_OffsetPosition equals k * m_Stride.
	/// </summary>
	private float m_Stride;
	private float m_DragStartTime;
	private float m_MoveAngle;
	[SerializeField]
	private int m_OffsetIndex;
	/// <summary>
	/// Running page index for loop modes. Its sign picks the wrap direction in LocateObjects, and
	/// under m_PageConstraint it limits each drag to one page. Auto paging decrements it.
	/// </summary>
	private int m_LoopOffsetIndex;
	/// <summary>
	/// Counts OnDrag calls since the drag began, so m_MoveAngle is fixed from the second drag event
	/// only.
	/// </summary>
	private int m_MoveAngleState;
	private int m_AddObjectOffset;
	/// <summary>
	/// Set by Setup and cleared whenever the object list is rebuilt. Input handlers and Update bail
	/// out while it is false.
	/// </summary>
	private bool m_Setuped;
	private bool m_PropagateParent;
	private bool m_PropagateParentAlways;
	/// <summary>
	/// True from pointer down until a drag begins, so the click-up callback fires only for presses
	/// that did not become drags.
	/// </summary>
	private bool m_PointerDown;
	private Sprite m_IndicatorSprite;
	private Sprite m_CursorSprite;
	/// <summary>
	/// Easing factor for the MOVE state. The per-frame fraction is deltaTime * m_Attenuation /
	/// 0.01, capped at 0.5 in Update.
	/// </summary>
	public float m_Attenuation = 0.3f;
	public float m_FlickSensitivity = 2.5f;
	public float m_IndicatorStride = 25f;
	public float m_IndicatorScale = 0.2f;
	public float m_AutoPagingWait = 4f;
	public bool m_Indicator = true;
	public bool m_EnableEventOnClick = true;
	public bool m_EnableEventOnDrag = true;
	public MODE m_Mode = MODE.LOOP_HORIZONTAL;
	public Color m_IndicatorColor = new Color(1f, 1f, 1f, 1f);
	public Color m_IndicatorSelectedColor = new Color(1f, 0f, 0f, 1f);
	public Color m_CursorColor = new Color(0.5f, 0.5f, 0.5f, 0.25f);
	public int m_DefaultIndex = -1;
	private Vector2 m_DragStartPosition = Vector2.zero;
	private Vector2 m_DragPosition = Vector2.zero;
	/// <summary>
	/// Scroll position the strip eases toward. Its axis component is a multiple of m_Stride once a
	/// page is chosen.
	/// </summary>
	private Vector2 m_TargetPosition = Vector2.zero;
	/// <summary>
	/// Current scroll position. LocateObjects puts object 0 here and each later object one stride
	/// further back.
	/// </summary>
	private Vector2 m_OffsetPosition = Vector2.zero;
	/// <summary>
	/// Per-item size. When either component is zero, Setup grows it to the largest object rect;
	/// otherwise Setup forces every object to this size.
	/// </summary>
	private Vector2 m_ObjectSize = Vector2.zero;
	private Vector2 m_DragMove = Vector2.zero;
	private float m_PagingWait = 4f;
	private int m_SelectedIndexPrevious = -1;
	/// <summary>
	/// Source strings that decide how each object is created. Its count, not m_Objects.Count,
	/// drives how many indicators Setup adds.
	/// </summary>
	private List<string> m_ObjectList = new List<string>();
	private List<GameObject> m_Objects = new List<GameObject>();
	private List<GameObject> m_Indicators = new List<GameObject>();
	/// <summary>
	/// Remote images still fading in from alpha 0; FadeImages drops each one once it is fully
	/// opaque.
	/// </summary>
	private List<RawImage> m_FadeImages = new List<RawImage>();
	/// <summary>
	/// Handles returned by TextureManager.Load, passed to TextureManager.Unload when objects are
	/// rebuilt or destroyed.
	/// </summary>
	private List<ulong> m_ReleaseHandles = new List<ulong>();
	private GameObject[] m_CursorLines = new GameObject[2];
	public Color m_TextColor = Color.gray;
	private bool m_CanSetStartOffsetPosition = true;

	private void Awake()
	{
	}

	public void ChangeFlickSensitivity(float _FlickSensitivity)
	{
		m_FlickSensitivity = _FlickSensitivity;
	}

	/// <summary>
	/// Adds a Mask so items outside this rect are clipped, then builds objects from the given
	/// strings. A zero Stride or size is derived from the content in Setup.
	/// </summary>
	public void LoadObjects(string[] ObjectList, float Stride = 0f, float ObjectWidth = 0f, float ObjectHeight = 0f, float ObjectOffset = 0f, string TexGroupName = "")
	{
		m_ObjectList.AddRange(ObjectList);
		m_Stride = Stride;
		m_ObjectSize = new Vector2(ObjectWidth, ObjectHeight);
		m_ObjectOffset = ObjectOffset;
		gameObject.AddComponent<Mask>();
		LoadObjectsInternal(TexGroupName);
	}

	public void LoadInstanceObjects(string[] ObjectList, float Stride = 0f, float ObjectWidth = 0f, float ObjectHeight = 0f, float ObjectOffset = 0f)
	{
		m_ObjectList.AddRange(ObjectList);
		m_Stride = Stride;
		m_ObjectSize = new Vector2(ObjectWidth, ObjectHeight);
		m_ObjectOffset = ObjectOffset;
		if (gameObject.GetComponent<Mask>() == null)
		{
			gameObject.AddComponent<Mask>();
		}
		// Only entries containing "instance" are used here: each is looked up as a direct child by
		// name, and missing children are skipped silently.
		for (int i = 0; i < m_ObjectList.Count; i++)
		{
			if (m_ObjectList[i].IndexOf("instance") != -1)
			{
				Transform child = transform.Find(m_ObjectList[i]);
				if (child != null)
				{
					m_Objects.Add(child.gameObject);
				}
			}
		}
		Setup();
	}

	public int getObjectCount()
	{
		return m_Objects.Count;
	}

	public List<GameObject> getObjects()
	{
		return m_Objects;
	}

	public int GetOffsetIndex()
	{
		return m_OffsetIndex;
	}

	public void setPropagateParentAlways(bool flag)
	{
		m_PropagateParentAlways = flag;
	}

	public bool isFirstIndex()
	{
		return m_SelectedIndex == 0;
	}

	public bool isLastIndex()
	{
		return m_SelectedIndex == m_Objects.Count - 1;
	}

	public bool isMoveLeft()
	{
		if (IsHorizontal())
		{
			return m_DragMove.x > 0f;
		}
		return m_DragMove.y > 0f;
	}

	public bool isMoveRight()
	{
		if (IsHorizontal())
		{
			return m_DragMove.x < 0f;
		}
		return m_DragMove.y < 0f;
	}

	public bool IsMoving(float _Threshold)
	{
		Vector2 diff = m_TargetPosition - m_OffsetPosition;
		float distance = IsHorizontal() ? diff.x : diff.y;
		if (_Threshold < Mathf.Abs(distance))
		{
			return true;
		}
		return false;
	}

	public bool IsMovingHorizontal(float _Threshold)
	{
		Vector2 diff = m_TargetPosition - m_OffsetPosition;
		if (_Threshold < Mathf.Abs(diff.x))
		{
			return true;
		}
		return false;
	}

	public bool IsMovingVertical(float _Threshold)
	{
		Vector2 diff = m_TargetPosition - m_OffsetPosition;
		if (_Threshold < Mathf.Abs(diff.y))
		{
			return true;
		}
		return false;
	}

	public void AdjustMoveHorizontal()
	{
		m_OffsetPosition.x = m_TargetPosition.x;
	}

	public void AdjustMoveVertical()
	{
		m_OffsetPosition.y = m_TargetPosition.y;
	}

	/// <summary>
	/// Appends objects. m_AddObjectOffset makes LoadObjectsInternal create only the new entries,
	/// and Setup then adds indicators only for the difference between the list and the existing
	/// indicators.
	/// </summary>
	public void addObjects(string[] ObjectList, string TexGroupName = "")
	{
		m_AddObjectOffset = m_ObjectList.Count;
		m_ObjectList.AddRange(ObjectList);
		m_Setuped = false;
		LoadObjectsInternal(TexGroupName);
	}

	/// <summary>
	/// Rebuilds from a new list. Objects named with "instance" are existing children, so they are
	/// kept rather than destroyed, and remote texture handles are released before reloading.
	/// </summary>
	public void refleshObjects(string[] ObjectList, string TexGroupName = "")
	{
		m_AddObjectOffset = 0;
		for (int i = 0; i < m_Objects.Count; i++)
		{
			if (m_Objects[i] != null && m_Objects[i].name.IndexOf("instance") == -1)
			{
				Object.Destroy(m_Objects[i]);
			}
		}
		for (int i = 0; i < m_ReleaseHandles.Count; i++)
		{
			TextureManager.Unload(m_ReleaseHandles[i], true);
		}
		m_ReleaseHandles.Clear();
		m_FadeImages.Clear();
		m_ObjectList = new List<string>(ObjectList);
		m_Objects = new List<GameObject>();
		m_Setuped = false;
		LoadObjectsInternal(TexGroupName);
	}

	private void LoadObjectsInternal(string TexGroupName = "")
	{
		GameObject parent = gameObject;
		// Starts at m_AddObjectOffset so earlier entries are not created twice. Each string is
		// routed by the first substring it contains, so an entry holding both "prefab/" and "http"
		// is treated as a prefab.
		for (int i = m_AddObjectOffset; i < m_ObjectList.Count; i++)
		{
			if (m_ObjectList[i].IndexOf("prefab/") != -1)
			{
				Transform created = PrefabUtil.Create(m_ObjectList[i], gameObject.transform, false);
				m_Objects.Add(created.gameObject);
			}
			else if (m_ObjectList[i].IndexOf("instance") != -1)
			{
				Transform child = transform.Find(m_ObjectList[i]);
				if (child != null)
				{
					m_Objects.Add(child.gameObject);
				}
			}
			else if (m_ObjectList[i].IndexOf("http") != -1)
			{
				GameObject obj = new GameObject("Object_" + i);
				obj.isStatic = true;
				obj.transform.SetParent(parent.transform, false);
				RawImage image = obj.AddComponent<RawImage>();
				m_ReleaseHandles.Add(TextureManager.Load(ref image, m_ObjectList[i], -1, -1, true, m_ObjectSize, 1f, false, TexGroupName));
				// Only one remote image fades in at a time: it starts transparent while the fade
				// list is empty. Later ones are parked far off screen until the next LocateObjects
				// places them.
				if (m_FadeImages.Count == 0)
				{
					obj.GetComponent<RawImage>().color = new Color(1f, 1f, 1f, 0f);
					m_FadeImages.Add(image);
				}
				else
				{
					obj.GetComponent<RectTransform>().anchoredPosition = new Vector2(100000f, 0f);
				}
				m_Objects.Add(obj);
			}
			else
			{
				GameObject obj = new GameObject("Object_" + i);
				obj.isStatic = true;
				obj.transform.SetParent(parent.transform, false);
				Image image = obj.AddComponent<Image>();
				// Any other string is loaded as a Sprite from Resources and shown at its native
				// size, so Setup can measure it when no size was given.
				image.sprite = Resources.Load<Sprite>(m_ObjectList[i]);
				image.SetNativeSize();
				m_Objects.Add(obj);
			}
		}
		Setup();
	}

	/// <summary>
	/// Builds one centred Text object per string with the built-in Arial font. The widest preferred
	/// text width becomes every item's width before Setup runs.
	/// </summary>
	public void LoadTexts(List<string> TextList, Color _Color, float Stride, int FontSize = 30)
	{
		gameObject.AddComponent<Mask>();
		m_TextColor = _Color;
		m_Stride = Stride;
		float maxWidth = 0f;
		for (int i = 0; i < TextList.Count; i++)
		{
			GameObject obj = new GameObject("Object_" + i);
			obj.isStatic = true;
			obj.transform.SetParent(gameObject.transform, false);
			Text text = obj.AddComponent<Text>();
			text.font = Resources.GetBuiltinResource(typeof(Font), "Arial.ttf") as Font;
			text.fontSize = FontSize;
			text.text = TextList[i];
			text.color = _Color;
			text.alignment = TextAnchor.MiddleCenter;
			if (maxWidth < text.preferredWidth)
			{
				maxWidth = text.preferredWidth;
			}
			m_Objects.Add(obj);
		}
		for (int i = 0; i < m_Objects.Count; i++)
		{
			RectTransform rectTransform = m_Objects[i].GetComponent<RectTransform>();
			Rect rect = rectTransform.rect;
			if (IsHorizontal())
			{
				rect.width = m_Stride;
			}
			else
			{
				rect.height = m_Stride;
			}
			rect.width = maxWidth;
			rectTransform.sizeDelta = new Vector2(rect.width, rect.height);
		}
		Setup();
	}

	public void DestoryObjects()
	{
		ResetObjects(true);
	}

	/// <summary>
	/// Unloads Resources sprites on Image objects and optionally destroys the objects and releases
	/// remote textures. It then returns every setting to its field default and drops all indicators
	/// and cursor lines. m_PropagateCarouselAlways, m_ChangeStateToIdleCallBack and the
	/// m_EnableEventOn flags are left as they are.
	/// </summary>
	public void ResetObjects(bool ExecDestroyObjects = false)
	{
		for (int i = 0; i < m_Objects.Count; i++)
		{
			if (m_Objects[i] != null && m_Objects[i].GetComponent<Image>() != null && m_Objects[i].GetComponent<Image>().sprite != null)
			{
				Resources.UnloadAsset(m_Objects[i].GetComponent<Image>().sprite.texture);
				Resources.UnloadAsset(m_Objects[i].GetComponent<Image>().sprite);
				m_Objects[i].GetComponent<Image>().sprite = null;
			}
			if (ExecDestroyObjects)
			{
				Object.Destroy(m_Objects[i]);
			}
		}
		if (ExecDestroyObjects)
		{
			for (int i = 0; i < m_ReleaseHandles.Count; i++)
			{
				TextureManager.Unload(m_ReleaseHandles[i], true);
			}
		}
		// Cleared even without destroying, so handles kept alive in that case are no longer
		// tracked here.
		m_ReleaseHandles.Clear();
		m_ClickDownCallback = null;
		m_ClickUpCallback = null;
		m_PagedCallback = null;
		m_BeginDragCallback = null;
		m_DragCallback = null;
		m_EndDragCallback = null;
		m_IndexChangedCallback = null;
		m_Attenuation = 0.3f;
		m_FlickSensitivity = 2.5f;
		m_IndicatorStride = 25f;
		m_IndicatorOffset = 0f;
		m_IndicatorScale = 0.2f;
		m_AutoPagingWait = 4f;
		m_AutoPaging = false;
		m_Indicator = true;
		m_Mode = MODE.LOOP_HORIZONTAL;
		m_Fade = false;
		m_Cursor = false;
		m_PageConstraint = false;
		m_IndicatorColor = new Color(1f, 1f, 1f, 1f);
		m_IndicatorSelectedColor = new Color(1f, 0f, 0f, 1f);
		m_CursorColor = new Color(0.5f, 0.5f, 0.5f, 0.25f);
		m_DefaultIndex = -1;
		m_SelectedIndex = 0;
		m_PropagateCarousel = null;
		m_State = STATE.IDLE;
		m_DragStartPosition = Vector2.zero;
		m_DragPosition = Vector2.zero;
		m_TargetPosition = Vector2.zero;
		m_OffsetPosition = Vector2.zero;
		m_ObjectSize = Vector2.zero;
		m_DragMove = Vector2.zero;
		m_ObjectOffset = 0f;
		m_Stride = 0f;
		m_DragStartTime = 0f;
		m_PagingWait = 4f;
		m_MoveAngle = 0f;
		m_SelectedIndexPrevious = -1;
		m_OffsetIndex = 0;
		m_LoopOffsetIndex = 0;
		m_MoveAngleState = 0;
		m_ObjectList = new List<string>();
		m_Objects = new List<GameObject>();
		for (int i = 0; i < m_Indicators.Count; i++)
		{
			if (m_Indicators[i] != null)
			{
				Object.Destroy(m_Indicators[i]);
			}
		}
		for (int i = 0; i < m_CursorLines.Length; i++)
		{
			if (m_CursorLines[i] != null)
			{
				Object.Destroy(m_CursorLines[i]);
			}
		}
		m_Indicators = new List<GameObject>();
		m_FadeImages = new List<RawImage>();
		m_CursorLines = new GameObject[2];
		m_TextColor = Color.gray;
		m_Setuped = false;
		m_PropagateParent = false;
		m_PointerDown = false;
		m_IndicatorSprite = null;
		m_CursorSprite = null;
		m_AddObjectOffset = 0;
	}

	/// <summary>
	/// Runs the full destroying reset so the child objects and remote textures go with this
	/// component.
	/// </summary>
	private void OnDestroy()
	{
		DestoryObjects();
		for (int i = 0; i < m_Indicators.Count; i++)
		{
			if (m_Indicators[i] != null)
			{
				Resources.UnloadAsset(m_Indicators[i].GetComponent<Image>().sprite.texture);
				Resources.UnloadAsset(m_Indicators[i].GetComponent<Image>().sprite);
				m_Indicators[i].GetComponent<Image>().sprite = null;
			}
		}
		for (int i = 0; i < 2; i++)
		{
			if (m_CursorLines[i] != null)
			{
				Resources.UnloadAsset(m_CursorLines[i].GetComponent<Image>().sprite.texture);
				Resources.UnloadAsset(m_CursorLines[i].GetComponent<Image>().sprite);
				m_CursorLines[i].GetComponent<Image>().sprite = null;
			}
		}
	}

	public void SetPosition(float x, float y)
	{
		gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(x, y);
	}

	public void SetSize(float w, float h)
	{
		gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(w, h);
	}

	/// <summary>
	/// Shifts both offset and target by the same amount, so the strip jumps without triggering an
	/// easing animation.
	/// </summary>
	public void SetOffsetAndTargetPosition(float offset)
	{
		if (IsHorizontal())
		{
			m_OffsetPosition.x += offset;
			m_TargetPosition.x += offset;
		}
		else
		{
			m_OffsetPosition.y += offset;
			m_TargetPosition.y += offset;
		}
		LocateObjects(true);
	}

	/// <summary>
	/// Builds ObjectCount new dots, so a zero or negative count adds none. When m_Cursor is set it
	/// also builds two thin lines at plus and minus half a stride, spanning the rect across the
	/// scroll axis.
	/// </summary>
	private void SetupIndictors(int ObjectCount)
	{
		m_IndicatorSprite = Resources.Load<Sprite>("res/white_dot_50x50");
		m_CursorSprite = Resources.Load<Sprite>("res/white_dot_10x10");
		if (m_Indicator)
		{
			for (int i = 0; i < ObjectCount; i++)
			{
				GameObject indicator = new GameObject("PageIndicator_" + i);
				indicator.isStatic = true;
				Image image = indicator.AddComponent<Image>();
				image.sprite = m_IndicatorSprite;
				image.SetNativeSize();
				indicator.transform.SetParent(gameObject.transform);
				// Dots are scaled down from their native sprite size by m_IndicatorScale, 0.2 by
				// default.
				indicator.GetComponent<RectTransform>().localScale = new Vector2(m_IndicatorScale, m_IndicatorScale);
				GameObject outside = PrefabUtil.Create("prefab/ProceduralCircle", indicator.transform, false).gameObject;
				outside.name = "Outside_" + i;
				m_Indicators.Add(indicator);
			}
		}
		if (m_Cursor)
		{
			Vector2 size = gameObject.GetComponent<RectTransform>().rect.size;
			Vector2 lineSize = IsHorizontal() ? new Vector2(2f, size.y) : new Vector2(size.x, 2f);
			Vector2 linePosition = IsHorizontal() ? new Vector2(m_Stride * 0.5f, 0f) : new Vector2(0f, m_Stride * 0.5f);
			m_CursorLines[0] = new GameObject("CursorLine_0");
			m_CursorLines[0].isStatic = true;
			Image image0 = m_CursorLines[0].AddComponent<Image>();
			image0.sprite = m_CursorSprite;
			image0.SetNativeSize();
			m_CursorLines[0].isStatic = true;
			m_CursorLines[0].transform.SetParent(gameObject.transform);
			m_CursorLines[0].GetComponent<Image>().color = m_CursorColor;
			m_CursorLines[0].GetComponent<RectTransform>().sizeDelta = lineSize;
			m_CursorLines[0].GetComponent<RectTransform>().anchoredPosition = linePosition;
			m_CursorLines[1] = new GameObject("CursorLine_1");
			m_CursorLines[1].isStatic = true;
			Image image1 = m_CursorLines[1].AddComponent<Image>();
			image1.sprite = m_CursorSprite;
			image1.SetNativeSize();
			m_CursorLines[1].isStatic = true;
			m_CursorLines[1].transform.SetParent(gameObject.transform);
			m_CursorLines[1].GetComponent<Image>().color = m_CursorColor;
			m_CursorLines[1].GetComponent<RectTransform>().sizeDelta = lineSize;
			m_CursorLines[1].GetComponent<RectTransform>().anchoredPosition = -linePosition;
		}
		SetIndicators(0);
	}

	private void Setup()
	{
		// A zero component means "measure": the size grows to the largest rect width and height
		// among the objects, so mixed image sizes all fit in one stride.
		if (m_ObjectSize.x == 0f || m_ObjectSize.y == 0f)
		{
			for (int i = 0; i < m_Objects.Count; i++)
			{
				if (m_ObjectSize.x < m_Objects[i].GetComponent<RectTransform>().rect.width)
				{
					m_ObjectSize.x = m_Objects[i].GetComponent<RectTransform>().rect.width;
				}
				if (m_ObjectSize.y < m_Objects[i].GetComponent<RectTransform>().rect.height)
				{
					m_ObjectSize.y = m_Objects[i].GetComponent<RectTransform>().rect.height;
				}
			}
		}
		else
		{
			for (int i = 0; i < m_Objects.Count; i++)
			{
				m_Objects[i].GetComponent<RectTransform>().sizeDelta = m_ObjectSize;
			}
		}
		// Without an explicit stride, items sit edge to edge along the scroll axis.
		if (m_Stride == 0f)
		{
			m_Stride = IsHorizontal() ? m_ObjectSize.x : m_ObjectSize.y;
		}
		SetupIndictors(m_ObjectList.Count - m_Indicators.Count);
		m_TargetPosition = Vector2.zero;
		m_OffsetPosition = Vector2.zero;
		// These modes start with the last object at the origin. With 5 objects and stride 100, the
		// offset is 400, putting object 4 at 0 and object 0 at 400.
		if (m_Mode == MODE.NOLOOP_LEFTSIDE || m_Mode == MODE.LOOP_HORIZONTAL)
		{
			m_OffsetPosition.x = m_Stride * (m_Objects.Count - 1);
			m_TargetPosition.x = m_Stride * (m_Objects.Count - 1);
		}
		else if (m_Mode == MODE.NOLOOP_BOTTOMSIDE)
		{
			m_OffsetPosition.y = m_Stride * (m_Objects.Count - 1);
			m_TargetPosition.y = m_Stride * (m_Objects.Count - 1);
		}
		if (m_DefaultIndex != -1)
		{
			if (IsHorizontal())
			{
				m_OffsetPosition.x = Mathf.Clamp(0f, m_Stride * m_DefaultIndex, m_Objects.Count - 1);
			}
			else
			{
				m_OffsetPosition.y = Mathf.Clamp(0f, m_Stride * m_DefaultIndex, m_Objects.Count - 1);
			}
		}
		if (IsHorizontal())
		{
			m_OffsetPosition.y += m_ObjectOffset;
			m_TargetPosition.y += m_ObjectOffset;
		}
		else
		{
			m_OffsetPosition.x += m_ObjectOffset;
			m_TargetPosition.x += m_ObjectOffset;
		}
		// Seeds the page index from the start offset so the first constrained drag is limited
		// relative to the starting page. For example, an offset of 400 with stride 100 gives 4.
		if (m_PageConstraint && IsLoop())
		{
			if (IsHorizontal())
			{
				m_OffsetIndex = (int)(m_OffsetPosition.x / m_Stride);
			}
			else
			{
				m_OffsetIndex = (int)(m_OffsetPosition.y / m_Stride);
			}
			m_LoopOffsetIndex = m_OffsetIndex;
		}
		LocateObjects(true);
		m_Setuped = true;
	}

	public void OnPointerDown(BaseEventData bed)
	{
		if (!m_Setuped)
		{
			return;
		}
		if (m_ClickDownCallback != null)
		{
			m_ClickDownCallback(this, bed);
		}
		if (!m_EnableEventOnClick)
		{
			return;
		}
		// Only cleared here and set again when a move settles; nothing in this class reads it.
		if (m_CanSetStartOffsetPosition)
		{
			m_CanSetStartOffsetPosition = false;
		}
		m_PointerDown = true;
	}

	public void OnPointerUp(BaseEventData bed)
	{
		if (!m_Setuped)
		{
			return;
		}
		if (m_ClickUpCallback != null && m_PointerDown)
		{
			m_ClickUpCallback(this, bed);
		}
	}

	public void OnBeginDrag(BaseEventData bed)
	{
		if (!m_Setuped)
		{
			return;
		}
		if (m_BeginDragCallback != null)
		{
			m_BeginDragCallback(this, bed);
		}
		if (!m_EnableEventOnDrag)
		{
			return;
		}
		// A single object cannot page, so dragging is ignored, though the begin-drag callback has
		// already fired.
		if (m_Objects.Count <= 1)
		{
			return;
		}
		PointerEventData pointer = bed as PointerEventData;
		// Converted into this transform's space so drag deltas compare with object positions and
		// m_Stride.
		Vector2 position = transform.InverseTransformPoint(pointer.position);
		m_DragStartPosition = position;
		m_DragPosition = position;
		m_DragStartTime = Time.time;
		// Resets per-gesture state. The pointer-down flag is cleared so releasing after this drag
		// does not fire the click-up callback.
		m_State = STATE.IDLE;
		m_MoveAngleState = 0;
		m_PropagateParent = false;
		m_PointerDown = false;
		if (m_PropagateCarousel != null)
		{
			m_PropagateCarousel.OnBeginDrag(bed);
		}
		if (m_PropagateCarouselAlways != null && m_PropagateParentAlways)
		{
			m_PropagateCarouselAlways.OnBeginDrag(bed);
		}
	}

	public void OnDrag(BaseEventData bed)
	{
		if (!m_Setuped)
		{
			return;
		}
		if (m_DragCallback != null)
		{
			m_DragCallback(this, bed);
		}
		if (!m_EnableEventOnDrag)
		{
			return;
		}
		if (m_Objects.Count <= 1)
		{
			return;
		}
		PointerEventData pointer = bed as PointerEventData;
		Vector2 position = transform.InverseTransformPoint(pointer.position);
		// Per-event delta. Only the scroll-axis component is kept below, and it is added straight
		// to the offset so the strip tracks the finger.
		m_DragMove = position - m_DragPosition;
		m_DragPosition = position;
		m_State = STATE.DRAG;
		float move = 0f;
		if (IsHorizontal())
		{
			m_DragMove.y = 0f;
			move = m_DragMove.x;
		}
		else
		{
			m_DragMove.x = 0f;
			move = m_DragMove.y;
		}
		// Rubber band at the ends of a non-looping strip: dragging past the first or last page
		// moves at half speed.
		if (!IsLoop())
		{
			if (m_SelectedIndex == 0 && move < 0f)
			{
				m_DragMove *= 0.5f;
			}
			if (m_SelectedIndex == m_Objects.Count - 1 && 0f < move)
			{
				m_DragMove *= 0.5f;
			}
		}
		m_OffsetPosition += m_DragMove;
		m_MoveAngleState++;
		if (m_MoveAngleState == 2)
		{
			m_MoveAngle = Mathf.Atan2(m_DragMove.y, m_DragMove.x) * Mathf.Rad2Deg;
		}
		// Forwards to m_PropagateCarousel only when the fixed angle lies between 45 and 135
		// degrees either way for a horizontal strip, or within 45 degrees of the x axis for a
		// vertical one. It records that it forwarded so OnEndDrag forwards too.
		// m_PropagateCarouselAlways uses the opposite ranges.
		if (m_PropagateCarousel != null)
		{
			if (IsHorizontal())
			{
				if ((45f < m_MoveAngle && m_MoveAngle < 135f) || (-135f < m_MoveAngle && m_MoveAngle < -45f))
				{
					m_PropagateCarousel.OnDrag(bed);
					m_PropagateParent = true;
				}
			}
			else if (Mathf.Abs(m_MoveAngle) < 45f || 135f < Mathf.Abs(m_MoveAngle))
			{
				m_PropagateCarousel.OnDrag(bed);
				m_PropagateParent = true;
			}
		}
		if (m_PropagateCarouselAlways != null && m_PropagateParentAlways)
		{
			if (IsHorizontal())
			{
				if (Mathf.Abs(m_MoveAngle) < 45f || 135f < Mathf.Abs(m_MoveAngle))
				{
					m_PropagateCarouselAlways.OnDrag(bed);
				}
			}
			else if ((45f < m_MoveAngle && m_MoveAngle < 135f) || (-135f < m_MoveAngle && m_MoveAngle < -45f))
			{
				m_PropagateCarouselAlways.OnDrag(bed);
			}
		}
	}

	public void OnEndDrag(BaseEventData bed)
	{
		if (!m_Setuped)
		{
			return;
		}
		if (m_EndDragCallback != null)
		{
			m_EndDragCallback(this, bed);
		}
		if (!m_EnableEventOnDrag)
		{
			return;
		}
		if (m_Objects.Count <= 1)
		{
			return;
		}
		PointerEventData pointer = bed as PointerEventData;
		Vector2 position = transform.InverseTransformPoint(pointer.position);
		// Total displacement since the drag began, unlike the per-event delta used in OnDrag.
		m_DragMove = position - m_DragStartPosition;
		m_DragStartPosition = position;
		m_SelectedIndexPrevious = m_SelectedIndex;
		float dragTime = Time.time - m_DragStartTime;
		// A quick gesture, 0.15 s or less, adds m_FlickSensitivity times the drag distance as
		// extra throw. Slower drags drop it.
		float flick = (IsHorizontal() ? m_DragMove.x : m_DragMove.y) * m_FlickSensitivity;
		float direction = Mathf.Sign(flick);
		float objectLength = IsHorizontal() ? m_ObjectSize.x : m_ObjectSize.y;
		// Pulls the rounding point toward the drag direction by 95% of the gap between items.
		// Mathf.Sign treats zero as positive.
		float margin = Mathf.Clamp((m_Stride - objectLength) * 0.95f, 0f, m_Stride) * Mathf.Sign(flick);
		if (0.15f < dragTime)
		{
			flick = 0f;
		}
		m_OffsetIndex = 0;
		float pageRate = 1f;
		if (IsHorizontal())
		{
			direction = direction > 0f ? 1f : 0f;
			// Truncation plus direction rounds forward drags up and backward drags down. With
			// stride 100, item width 80 (margin 19) and offset 230: a slow +40 drag gives
			// (230+100+19)/100 = 3, a fast one adds flick 100 for 4, and a slow -40 drag gives
			// (230-19)/100 = 2.
			m_OffsetIndex = (int)((m_OffsetPosition.x + direction * m_Stride * pageRate + flick + margin) / m_Stride);
		}
		else
		{
			direction = direction > 0f ? 1f : 0f;
			m_OffsetIndex = (int)((m_OffsetPosition.y + direction * m_Stride * pageRate + flick + margin) / m_Stride);
		}
		if (!IsLoop())
		{
			m_OffsetIndex = Mathf.Clamp(m_OffsetIndex, 0, m_Objects.Count - 1);
		}
		// Limits the result to one page from where the gesture started: the previous selected
		// index for non-loop strips, or the running loop index for loop strips.
		if (m_PageConstraint)
		{
			if (!IsLoop())
			{
				m_OffsetIndex = Mathf.Clamp(m_OffsetIndex, m_SelectedIndexPrevious - 1, m_SelectedIndexPrevious + 1);
			}
			else
			{
				m_LoopOffsetIndex = m_OffsetIndex = Mathf.Clamp(m_OffsetIndex, m_LoopOffsetIndex - 1, m_LoopOffsetIndex + 1);
			}
		}
		if (IsHorizontal())
		{
			m_TargetPosition.x = m_OffsetIndex * m_Stride;
		}
		else
		{
			m_TargetPosition.y = m_OffsetIndex * m_Stride;
		}
		m_State = STATE.MOVE;
		m_PagingWait = m_AutoPagingWait;
		if (m_PropagateCarousel != null && m_PropagateParent)
		{
			m_PropagateCarousel.OnEndDrag(bed);
		}
		if (m_PropagateCarouselAlways != null && m_PropagateParentAlways)
		{
			m_PropagateCarouselAlways.OnEndDrag(bed);
		}
	}

	/// <summary>
	/// Makes the last drag's page the selected one. It only writes the x components, so it affects
	/// horizontal strips.
	/// </summary>
	public void ResetPageIndex()
	{
		m_SelectedIndex = m_OffsetIndex;
		m_TargetPosition.x = m_OffsetIndex * m_Stride;
		if (m_State == STATE.IDLE)
		{
			m_OffsetPosition.x = m_TargetPosition.x;
			LocateObjects(false);
		}
	}

	private void Update()
	{
		// Runs before the setup check so remote images keep fading in during a reload.
		FadeImages();
		if (!m_Setuped)
		{
			return;
		}
		// LocateObjects and UpdateIndicators index into m_Objects, so an empty strip must stop
		// here.
		if (m_Objects.Count == 0)
		{
			return;
		}
		if (m_State == STATE.IDLE)
		{
			// Every m_AutoPagingWait seconds of idleness, the target moves back one stride. Drags
			// and JumpToPageIndex restart this wait.
			if (m_AutoPaging && 1 < m_Objects.Count)
			{
				m_PagingWait -= Time.deltaTime;
				if (m_PagingWait <= 0f)
				{
					m_PagingWait = m_AutoPagingWait;
					if (IsHorizontal())
					{
						m_TargetPosition.x -= m_Stride;
					}
					else
					{
						m_TargetPosition.y -= m_Stride;
					}
					m_LoopOffsetIndex--;
					m_State = STATE.MOVE;
				}
			}
		}
		else if (m_State == STATE.MOVE)
		{
			Vector2 diff = m_TargetPosition - m_OffsetPosition;
			// With the default 0.3 this is 30 * deltaTime; at 60 fps that is 0.5, so the strip
			// covers half the remaining distance each frame.
			float rate = Time.deltaTime * (m_Attenuation / 0.01f);
			if (rate > 0.5f)
			{
				rate = 0.5f;
			}
			diff *= rate;
			m_OffsetPosition += diff;
			float distance = Mathf.Abs(IsHorizontal() ? diff.x : diff.y);
			// Once a frame's step falls under half a unit, the position snaps exactly to the
			// target and the paged callback fires before the state becomes IDLE.
			if (distance < 0.5f)
			{
				if (m_PagedCallback != null)
				{
					m_PagedCallback(this);
				}
				m_State = STATE.IDLE;
				m_OffsetPosition = m_TargetPosition;
				m_CanSetStartOffsetPosition = true;
				if (m_ChangeStateToIdleCallBack != null)
				{
					m_ChangeStateToIdleCallBack(this);
				}
			}
		}
		LocateObjects(false);
		// UpdateIndicators may change m_SelectedIndex; the callback receives the signed
		// difference, e.g. 2 to 3 reports +1.
		int previousIndex = m_SelectedIndex;
		UpdateIndicators();
		if (m_IndexChangedCallback != null && previousIndex != m_SelectedIndex)
		{
			m_IndexChangedCallback(this, m_SelectedIndex - previousIndex);
		}
	}

	private void FadeImages()
	{
		for (int i = 0; i < m_FadeImages.Count; i++)
		{
			Color color = m_FadeImages[i].color;
			// Alpha rises 5 per second, so a fade from 0 to 1 takes about 0.2 s.
			color.a += 5f * Time.deltaTime;
			if (1f < color.a)
			{
				color.a = 1f;
			}
			m_FadeImages[i].color = color;
		}
		m_FadeImages.RemoveAll(v => 1f <= v.color.a);
	}

	/// <summary>
	/// Places object i at m_OffsetPosition minus i strides. With m_Fade, alpha falls with distance
	/// from the origin. In LOOP_HORIZONTAL, objects pushed past the rect width are wrapped to the
	/// other end.
	/// </summary>
	private void LocateObjects(bool bSetup)
	{
		Vector2 position = m_OffsetPosition;
		Vector2 step = Vector2.zero;
		if (IsHorizontal())
		{
			step.x = m_Stride;
		}
		else
		{
			step.y = m_Stride;
		}
		Vector2 size = gameObject.GetComponent<RectTransform>().sizeDelta;
		// Number of strides in half the rect. For a width of 500 and stride 100 it is 5 / 2 = 2,
		// so the fade reaches alpha 0.05 two strides out.
		int halfCount = (int)((IsHorizontal() ? size.x : size.y) / m_Stride) / 2;
		for (int i = 0; i < m_Objects.Count; i++)
		{
			if (m_Fade)
			{
				float fadeRate = 0.95f / (m_Stride * halfCount);
				float alpha = Mathf.Clamp01(1f - Mathf.Abs(IsHorizontal() ? position.x : position.y) * fadeRate);
				if (m_Objects[i].GetComponent<RawImage>())
				{
					m_Objects[i].GetComponent<RawImage>().color = new Color(1f, 1f, 1f, alpha);
				}
				else if (m_Objects[i].GetComponent<Text>())
				{
					m_TextColor.a = alpha;
					m_Objects[i].GetComponent<Text>().color = m_TextColor;
				}
			}
			m_Objects[i].GetComponent<RectTransform>().anchoredPosition = position;
			position -= step;
		}
		Vector2 firstPosition = m_Objects[0].GetComponent<RectTransform>().anchoredPosition;
		Vector2 lastPosition = m_Objects[m_Objects.Count - 1].GetComponent<RectTransform>().anchoredPosition;
		if (m_Mode == MODE.LOOP_HORIZONTAL)
		{
			// With a positive loop index, objects right of the rect width move, one stride apart,
			// beyond the last object. Otherwise objects left of minus the width move ahead of the
			// first. It repeats until a pass moves nothing.
			if (0 < m_LoopOffsetIndex)
			{
				while (true)
				{
					bool moved = false;
					for (int i = 0; i < m_Objects.Count; i++)
					{
						if (size.x < m_Objects[i].GetComponent<RectTransform>().anchoredPosition.x)
						{
							lastPosition -= step;
							m_Objects[i].GetComponent<RectTransform>().anchoredPosition = lastPosition;
							moved = true;
						}
					}
					if (!moved)
					{
						break;
					}
				}
			}
			else
			{
				while (true)
				{
					bool moved = false;
					for (int i = m_Objects.Count - 1; 0 <= i; i--)
					{
						if (m_Objects[i].GetComponent<RectTransform>().anchoredPosition.x < -size.x)
						{
							firstPosition += step;
							m_Objects[i].GetComponent<RectTransform>().anchoredPosition = firstPosition;
							moved = true;
						}
					}
					if (!moved)
					{
						break;
					}
				}
			}
		}
	}

	private void UpdateIndicators()
	{
		// The selected object keeps its index while it is within stride - 10 of the origin. For
		// stride 100, reaching 90 or beyond triggers a search for the nearest active other object.
		Vector2 selectedPosition = m_Objects[m_SelectedIndex].GetComponent<RectTransform>().anchoredPosition;
		float selectedOffset = 0f;
		if (IsHorizontal())
		{
			selectedOffset = selectedPosition.x;
		}
		else
		{
			selectedOffset = selectedPosition.y;
		}
		if (selectedOffset <= -m_Stride + 10f || selectedOffset >= m_Stride - 10f)
		{
			float nearest = 9999f;
			for (int i = 0; i < m_Objects.Count; i++)
			{
				if (!m_Objects[i].activeSelf || i == m_SelectedIndex)
				{
					continue;
				}
				Vector2 objectPosition = m_Objects[i].GetComponent<RectTransform>().anchoredPosition;
				float distance = 0f;
				if (IsHorizontal())
				{
					distance = Mathf.Abs(-objectPosition.x);
				}
				else
				{
					distance = Mathf.Abs(-objectPosition.y);
				}
				if (distance < nearest)
				{
					nearest = distance;
					m_SelectedIndex = i;
				}
			}
			SetIndicators(m_SelectedIndex);
		}
	}

	/// <summary>
	/// Lays out the dots from m_IndicatorStride * (count / 2) downward and colours only Index as
	/// selected. Five dots at stride 25 land at 50, 25, 0, -25, -50, with dot 0 first. Out-of-range
	/// indices are ignored.
	/// </summary>
	private void SetIndicators(int Index)
	{
		if (!m_Indicator)
		{
			return;
		}
		if (Index < 0 || m_Indicators.Count <= Index)
		{
			return;
		}
		float x = m_IndicatorStride * (m_Indicators.Count / 2);
		float y = m_IndicatorOffset;
		if (!IsHorizontal())
		{
			x = m_IndicatorOffset;
			y = m_IndicatorStride * (m_Indicators.Count / 2);
		}
		for (int i = 0; i < m_Indicators.Count; i++)
		{
			m_Indicators[i].transform.SetParent(gameObject.transform);
			m_Indicators[i].GetComponent<RectTransform>().anchoredPosition = new Vector2(x, y);
			if (IsHorizontal())
			{
				x -= m_IndicatorStride;
			}
			else
			{
				y -= m_IndicatorStride;
			}
		}
		for (int i = 0; i < m_Indicators.Count; i++)
		{
			m_Indicators[i].GetComponent<Image>().color = m_IndicatorColor;
		}
		m_Indicators[Index].GetComponent<Image>().color = m_IndicatorSelectedColor;
	}

	private bool IsHorizontal()
	{
		return (m_Mode & MODE.HORIZONTAL_MASK) != 0;
	}

	private bool IsLoop()
	{
		return (m_Mode & MODE.LOOP_MASK) != 0;
	}

	/// <summary>
	/// Clamps the page to the object range in every mode. When immediate, it snaps and sets the
	/// selection now; otherwise it starts a MOVE and leaves the selection to UpdateIndicators as
	/// the strip arrives.
	/// </summary>
	public void JumpToPageIndex(int _PageIndex, bool _Immediately = false)
	{
		m_SelectedIndexPrevious = m_SelectedIndex;
		_PageIndex = Mathf.Clamp(_PageIndex, 0, m_Objects.Count - 1);
		if (IsHorizontal())
		{
			m_TargetPosition.x = _PageIndex * m_Stride;
		}
		else
		{
			m_TargetPosition.y = _PageIndex * m_Stride;
		}
		if (_Immediately)
		{
			m_OffsetPosition = m_TargetPosition;
			m_SelectedIndexPrevious = _PageIndex;
			m_SelectedIndex = _PageIndex;
			m_State = STATE.IDLE;
		}
		else
		{
			m_State = STATE.MOVE;
		}
		m_PagingWait = m_AutoPagingWait;
		LocateObjects(false);
	}
}
