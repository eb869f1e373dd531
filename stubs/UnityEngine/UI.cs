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
	}

	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { listeners.Add(call); }

		public void Invoke()
		{
			foreach (UnityAction a in listeners.ToArray()) a();
		}
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { listeners.Add(call); }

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
}

// The game's code has a using for each of these two namespaces and calls nothing in them; an empty
// type makes each namespace exist.
namespace UnityEngine.SceneManagement
{
	public static class SceneManager { }
}

namespace UnityEngine.Assertions
{
	public static class Assert { }
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;
	using UnityEngine.EventSystems;

	public struct UIVertex
	{
		public Vector3 position;
		public Color32 color;
	}

	public class Graphic : UIBehaviour
	{
		private Material mat;

		public Color color { get; set; } = Color.white;

		public virtual Material material
		{
			get { return mat ?? (mat = new Material(Shader.Find("UI/Default"))); }
			set { mat = value; }
		}

		public RectTransform rectTransform { get { return (RectTransform)transform; } }

		public virtual void SetNativeSize() { }

		/// <summary>
		/// Runs the active vertex effects at once on an empty vertex list; Unity only marks the
		/// graphic for a rebuild later in the frame and gives the effects the real mesh vertices.
		/// </summary>
		public virtual void SetVerticesDirty()
		{
			var effects = GetComponents<BaseVertexEffect>();
			if (effects.Length == 0) return;
			var verts = new List<UIVertex>();
			foreach (var e in effects)
				if (e.IsActive()) e.ModifyVertices(verts);
		}
	}

	public class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic
	{
		public Sprite sprite { get; set; }
		public float fillAmount { get; set; } = 1f;

		public override void SetNativeSize()
		{
			if (sprite != null) rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
		}
	}

	public class Text : MaskableGraphic
	{
		public string text { get; set; } = "";
		public int fontSize { get; set; } = 14;
		public TextAnchor alignment { get; set; }
	}

	public struct SpriteState
	{
		public Sprite highlightedSprite { get; set; }
		public Sprite pressedSprite { get; set; }
		public Sprite disabledSprite { get; set; }
	}

	public class Selectable : UIBehaviour
	{
		public bool interactable { get; set; } = true;
		public SpriteState spriteState { get; set; }
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
	}

	public class Toggle : Selectable
	{
		public class ToggleEvent : UnityEvent<bool> { }

		private bool on;

		public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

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
	}

	public class ScrollRect : UIBehaviour
	{
		public float horizontalNormalizedPosition { get; set; }
	}

	public abstract class LayoutGroup : UIBehaviour
	{
		public RectOffset padding { get; set; } = new RectOffset();
	}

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

	public class GraphicRaycaster : UIBehaviour { }

	public abstract class BaseVertexEffect : UIBehaviour
	{
		protected Graphic graphic { get { return GetComponent<Graphic>(); } }

		public abstract void ModifyVertices(List<UIVertex> verts);
	}

	public class Shadow : BaseVertexEffect
	{
		public Vector2 effectDistance { get; set; } = new Vector2(1, -1);

		/// <summary>
		/// Adds no vertices; Unity's Shadow appends copies of the graphic's vertices offset by
		/// effectDistance.
		/// </summary>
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

	public class TMP_Text : MaskableGraphic
	{
		public string text { get; set; } = "";
		public float fontSize { get; set; } = 36f;
		public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;

		/// <summary>
		/// This is a fixed estimate of half the font size per character; TextMesh Pro measures the
		/// real glyphs.
		/// </summary>
		public float preferredWidth { get { return (text ?? "").Length * fontSize * 0.5f; } }
	}

	public class TextMeshProUGUI : TMP_Text { }
}
