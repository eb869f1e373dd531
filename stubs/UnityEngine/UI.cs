// Stand-in for the Unity engine (not Unity's code): UnityEvents, the uGUI widgets and
// TextMeshPro texts. Widgets keep the state the game sets and reads; events really call their
// listeners; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase
	{
		internal readonly List<Delegate> listeners = new List<Delegate>();

		public void RemoveAllListeners() { listeners.Clear(); }

		public int GetPersistentEventCount() { return 0; }

		/// <summary>Runtime listeners, for a host that wants to know whether anything listens.</summary>
		public int ListenerCount { get { return listeners.Count; } }
	}

	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { listeners.Add(call); }

		public void RemoveListener(UnityAction call) { listeners.Remove(call); }

		public void Invoke()
		{
			foreach (UnityAction a in listeners.ToArray()) a();
		}
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { listeners.Add(call); }

		public void RemoveListener(UnityAction<T0> call) { listeners.Remove(call); }

		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> a in listeners.ToArray()) a(arg0);
		}
	}
}

namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour
	{
		public virtual bool IsActive() { return isActiveAndEnabled; }
	}

	public class EventSystem : UIBehaviour
	{
		public static EventSystem current { get; set; }
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; internal set; }
	}

	public static class SceneManager
	{
		public static int sceneCount { get { return 1; } }
	}
}

namespace UnityEngine.Assertions
{
	public static class Assert
	{
		public static void IsTrue(bool condition) { if (!condition) Debug.LogError("Assertion failed"); }

		public static void IsNotNull(object value) { if (value == null) Debug.LogError("Assertion failed: value is null"); }
	}
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;
	using UnityEngine.EventSystems;

	public struct UIVertex
	{
		public Vector3 position;
		public Vector3 normal;
		public Color32 color;
		public Vector2 uv0;
		public Vector2 uv1;
		public Vector4 tangent;
	}

	public class Graphic : UIBehaviour
	{
		private Material mat;

		public Color color { get; set; } = Color.white;

		public bool raycastTarget { get; set; } = true;

		public virtual Material material
		{
			get { return mat ?? (mat = new Material(Shader.Find("UI/Default"))); }
			set { mat = value; }
		}

		public RectTransform rectTransform { get { return (RectTransform)transform; } }

		public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }

		public virtual void SetNativeSize() { }

		public virtual void SetVerticesDirty()
		{
			var effects = GetComponents<BaseVertexEffect>();
			if (effects.Length == 0) return;
			var verts = new List<UIVertex>();
			foreach (var e in effects)
				if (e.IsActive()) e.ModifyVertices(verts);
		}

		public virtual void SetAllDirty() { SetVerticesDirty(); }

		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
		{
			var c = color;
			c.a = alpha;
			color = c;
		}
	}

	public class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }

		public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

		public Sprite sprite { get; set; }
		public Sprite overrideSprite { get; set; }
		public float fillAmount { get; set; } = 1f;
		public Type type { get; set; }
		public FillMethod fillMethod { get; set; }
		public bool preserveAspect { get; set; }
		public bool fillClockwise { get; set; } = true;
		public int fillOrigin { get; set; }

		public override void SetNativeSize()
		{
			if (sprite != null) rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
		}
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }
	}

	public class Text : MaskableGraphic
	{
		public string text { get; set; } = "";
		public int fontSize { get; set; } = 14;
		public TextAnchor alignment { get; set; }
		public Font font { get; set; }
		public float lineSpacing { get; set; } = 1f;
		public bool supportRichText { get; set; } = true;
	}

	public struct SpriteState
	{
		public Sprite highlightedSprite { get; set; }
		public Sprite pressedSprite { get; set; }
		public Sprite disabledSprite { get; set; }
	}

	public class Selectable : UIBehaviour
	{
		public enum Transition { None, ColorTint, SpriteSwap, Animation }

		public bool interactable { get; set; } = true;
		public SpriteState spriteState { get; set; }
		public Transition transition { get; set; } = Transition.ColorTint;
		public Graphic targetGraphic { get; set; }

		public Image image { get { return GetComponent<Image>(); } }

		public virtual bool IsInteractable() { return interactable; }
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
	}

	public class ToggleGroup : UIBehaviour
	{
		public bool allowSwitchOff { get; set; }
	}

	public class Toggle : Selectable
	{
		public class ToggleEvent : UnityEvent<bool> { }

		private bool on;

		public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

		public ToggleGroup group { get; set; }

		public Graphic graphic { get; set; }

		// Setting isOn to a new value calls the listeners, as in Unity.
		public bool isOn
		{
			get { return on; }
			set
			{
				if (on == value) return;
				on = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float> { }

		private float val;

		public float minValue { get; set; }
		public float maxValue { get; set; } = 1f;
		public bool wholeNumbers { get; set; }
		public SliderEvent onValueChanged { get; set; } = new SliderEvent();

		public float value
		{
			get { return val; }
			set
			{
				float v = Mathf.Clamp(value, minValue, maxValue);
				if (wholeNumbers) v = Mathf.Round(v);
				if (v == val) return;
				val = v;
				onValueChanged.Invoke(v);
			}
		}

		public float normalizedValue
		{
			get { return maxValue == minValue ? 0 : (val - minValue) / (maxValue - minValue); }
			set { this.value = minValue + (maxValue - minValue) * value; }
		}
	}

	public class Scrollbar : Selectable
	{
		public float value { get; set; }
		public float size { get; set; }
	}

	public class ScrollRect : UIBehaviour
	{
		public RectTransform content { get; set; }
		public bool horizontal { get; set; } = true;
		public bool vertical { get; set; } = true;
		public float horizontalNormalizedPosition { get; set; }
		public float verticalNormalizedPosition { get; set; }
		public Vector2 normalizedPosition
		{
			get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
			set { horizontalNormalizedPosition = value.x; verticalNormalizedPosition = value.y; }
		}
		public Vector2 velocity { get; set; }

		public void StopMovement() { velocity = Vector2.zero; }
	}

	public class Mask : UIBehaviour
	{
		public bool showMaskGraphic { get; set; } = true;
	}

	public abstract class LayoutGroup : UIBehaviour
	{
		public RectOffset padding { get; set; } = new RectOffset();
		public TextAnchor childAlignment { get; set; }
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		public float spacing { get; set; }
		public bool childForceExpandWidth { get; set; } = true;
		public bool childForceExpandHeight { get; set; } = true;
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

	public class GridLayoutGroup : LayoutGroup
	{
		public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }

		public Vector2 cellSize { get; set; } = new Vector2(100, 100);
		public Vector2 spacing { get; set; }
		public Constraint constraint { get; set; }
		public int constraintCount { get; set; } = 2;

		private readonly List<Transform> laidOut = new List<Transform>();

		// The layout rebuild: when its active children change, they are placed cell by cell, line by
		// line from the upper left, the grid centred on the group (padding and alignment aside).
		private void LateUpdate()
		{
			var children = new List<Transform>();
			foreach (Transform t in transform)
				if (t.gameObject.activeSelf) children.Add(t);
			bool same = children.Count == laidOut.Count;
			for (int i = 0; same && i < children.Count; i++) same = children[i] == laidOut[i];
			if (same) return;
			laidOut.Clear();
			laidOut.AddRange(children);
			if (children.Count == 0) return;
			int n = children.Count;
			int columns = constraint == Constraint.FixedColumnCount ? constraintCount
				: constraint == Constraint.FixedRowCount ? (n + constraintCount - 1) / constraintCount
				: Math.Max(1, (int)((((RectTransform)transform).rect.width + spacing.x) / (cellSize.x + spacing.x)));
			columns = Math.Max(1, columns);
			int lines = (n + columns - 1) / columns;
			for (int i = 0; i < n; i++)
				children[i].localPosition = new Vector3(((i % columns) - (columns - 1) / 2f) * (cellSize.x + spacing.x),
					((lines - 1) / 2f - i / columns) * (cellSize.y + spacing.y), 0);
		}
	}

	public class LayoutElement : UIBehaviour
	{
		public float minWidth { get; set; } = -1;
		public float minHeight { get; set; } = -1;
		public float preferredWidth { get; set; } = -1;
		public float preferredHeight { get; set; } = -1;
	}

	public class ContentSizeFitter : UIBehaviour { }

	public class CanvasScaler : UIBehaviour
	{
		public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
		public float matchWidthOrHeight { get; set; }
	}

	public class GraphicRaycaster : UIBehaviour
	{
		public bool ignoreReversedGraphics { get; set; } = true;
	}

	public abstract class BaseVertexEffect : UIBehaviour
	{
		protected Graphic graphic { get { return GetComponent<Graphic>(); } }

		public abstract void ModifyVertices(List<UIVertex> verts);
	}

	public class Shadow : BaseVertexEffect
	{
		public Color effectColor { get; set; } = new Color(0, 0, 0, 0.5f);
		public Vector2 effectDistance { get; set; } = new Vector2(1, -1);
		public bool useGraphicAlpha { get; set; } = true;

		public override void ModifyVertices(List<UIVertex> verts) { }
	}

	public class Outline : Shadow { }
}

namespace TMPro
{
	using UnityEngine;
	using UnityEngine.UI;

	public enum TextAlignmentOptions
	{
		TopLeft = 257, Top = 258, TopRight = 260, Left = 513, Center = 514, Right = 516,
		BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052
	}

	public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate }

	public class TMP_Text : MaskableGraphic
	{
		public string text { get; set; } = "";
		public float fontSize { get; set; } = 36f;
		public bool enableAutoSizing { get; set; }
		public float fontSizeMin { get; set; }
		public float fontSizeMax { get; set; }
		public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
		public bool enableWordWrapping { get; set; } = true;
		public bool richText { get; set; } = true;
		public TextOverflowModes overflowMode { get; set; }
		public float characterSpacing { get; set; }
		public float lineSpacing { get; set; }
		public Color faceColor { get { return color; } set { color = value; } }

		public float preferredWidth { get { return (text ?? "").Length * fontSize * 0.5f; } }
		public float preferredHeight { get { return fontSize; } }

		public void SetText(string value) { text = value; }

		public void ForceMeshUpdate() { }
	}

	public class TextMeshProUGUI : TMP_Text { }

	public class TextMeshPro : TMP_Text { }
}
