// Stand-in for the Unity engine (not Unity's code): objects, game objects, components and
// transforms of a headless engine, with the members the game's scripts use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum HideFlags { None = 0, HideAndDontSave = 61 }

	public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

	public class Object
	{
		private static int nextId;
		private int id = ++nextId;
		internal bool destroyed;

		public string name { get; set; }
		public HideFlags hideFlags { get; set; }

		public override string ToString() { return (name ?? "") + " (" + GetType().Name + ")"; }

		public override bool Equals(object other) { return other is Object o ? this == o : (other == null && destroyed); }

		public override int GetHashCode() { return id; }

		private static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		// Destroy takes effect at the end of the current frame, as in Unity.
		public static void Destroy(Object obj)
		{
			if (!IsNull(obj)) Host.QueueDestroy(obj);
		}

		internal virtual void DestroyNow() { destroyed = true; }

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Instantiate((Object)original, position, rotation);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null) return original.CloneShallow();
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject clone = source.CloneTree(map);
			clone.name = source.name + "(Clone)";
			clone.transform.position = position;
			clone.transform.rotation = rotation;
			clone.ActivateClone();
			return original is GameObject ? clone : (Object)map[original];
		}

		internal Object CloneShallow()
		{
			var copy = (Object)MemberwiseClone();
			copy.id = ++nextId;
			return copy;
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		private bool active = true;
		internal bool isAsset;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, false) { }

		public GameObject(string name, params Type[] components) : this(name, false)
		{
			foreach (var t in components) AddComponent(t);
		}

		internal GameObject(string name, bool asset)
		{
			this.name = name;
			isAsset = asset;
			tag = "Untagged";
			// Every object gets a RectTransform as its transform here, where Unity gives a plain
			// Transform to objects that are not UI.
			var tr = new RectTransform();
			tr.Attach(this);
			components.Add(tr);
			if (!asset) Host.RegisterRoot(this);
		}

		public Transform transform { get { return (Transform)components[0]; } }

		public GameObject gameObject { get { return this; } }

		public int layer { get; set; }

		public string tag { get; set; }

		public bool CompareTag(string t) { return tag == t; }

		public bool activeSelf { get { return active; } }

		public bool activeInHierarchy
		{
			get
			{
				if (destroyed || !active) return false;
				var p = transform.parent;
				return p == null || p.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (active == value) return;
			bool before = activeInHierarchy;
			active = value;
			if (before != activeInHierarchy) Host.ActiveChanged(this, !before);
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type)) return transform;
			var c = (Component)Activator.CreateInstance(type, true);
			c.Attach(this);
			components.Add(c);
			if (!isAsset) Host.ComponentAdded(c);
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (var c in components)
				if (c is T t) return t;
			return default(T);
		}

		public T[] GetComponents<T>()
		{
			var list = new List<T>();
			foreach (var c in components)
				if (c is T t) list.Add(t);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			var all = GetComponentsInChildren<T>(includeInactive);
			return all.Length > 0 ? all[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var list = new List<T>();
			Collect(this, includeInactive, list);
			return list.ToArray();
		}

		private static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
		{
			if (!includeInactive && !go.activeInHierarchy) return;
			foreach (var c in go.components)
				if (c is T t) list.Add(t);
			foreach (var child in go.transform.children)
				Collect(child.gameObject, includeInactive, list);
		}

		public static GameObject Find(string name)
		{
			if (name == null) return null;
			if (name.Contains("/"))
			{
				string[] parts = name.Trim('/').Split('/');
				foreach (var root in Host.Roots())
				{
					if (root.name != parts[0] || !root.activeInHierarchy) continue;
					var t = root.transform;
					for (int i = 1; i < parts.Length && t != null; i++) t = t.Find(parts[i]);
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
				return null;
			}
			foreach (var go in Host.AllObjects())
				if (go.name == name && go.activeInHierarchy) return go;
			return null;
		}

		/// <summary>
		/// An undefined tag gives an empty array here, unlike Unity, which throws; FindWithTag then
		/// gives null instead of throwing.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			var list = new List<GameObject>();
			foreach (var go in Host.AllObjects())
				if (go.tag == tag && go.activeInHierarchy) list.Add(go);
			return list.ToArray();
		}

		public static GameObject FindWithTag(string tag)
		{
			var all = FindGameObjectsWithTag(tag);
			return all.Length > 0 ? all[0] : null;
		}

		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			var go = new GameObject(type.ToString());
			// Only a MeshRenderer is added here; Unity's primitives also get a MeshFilter and a
			// collider.
			go.AddComponent<MeshRenderer>();
			return go;
		}

		/// <summary>
		/// No OnDestroy message is sent here when objects or components are destroyed; Unity sends
		/// it to the destroyed behaviours.
		/// </summary>
		internal override void DestroyNow()
		{
			if (destroyed) return;
			bool wasActive = activeInHierarchy;
			foreach (var child in transform.children.ToArray()) child.gameObject.DestroyNow();
			if (wasActive)
				foreach (var c in components)
					if (c is MonoBehaviour mb && mb.enabled) Host.Invoke(mb, "OnDisable", null);
			foreach (var c in components) c.destroyed = true;
			transform.SetParentInternal(null);
			Host.UnregisterRoot(this);
			destroyed = true;
		}

		internal GameObject CloneTree(Dictionary<object, object> map)
		{
			var clone = new GameObject(name, true) { layer = layer, tag = tag, active = active };
			map[this] = clone;
			clone.components.Clear();
			foreach (var c in components)
			{
				// MemberwiseClone copies every field, private and non-serialized ones too, while
				// Unity's Instantiate copies only serialized fields and leaves the rest at their
				// initial values.
				var cc = (Component)c.CloneShallow();
				cc.Attach(clone);
				cc.ResetEngineState();
				clone.components.Add(cc);
				map[c] = cc;
			}
			clone.transform.children.Clear();
			clone.transform.SetParentInternal(null);
			foreach (var child in transform.children)
			{
				var cg = child.gameObject.CloneTree(map);
				cg.transform.SetParentInternal(clone.transform);
			}
			foreach (var c in clone.components) c.RemapReferences(map);
			return clone;
		}

		internal void ActivateClone()
		{
			if (transform.parent == null) Host.RegisterRoot(this);
			foreach (var t in transform.Descendants()) t.gameObject.isAsset = false;
			foreach (var t in transform.Descendants())
				foreach (var c in t.gameObject.components) Host.ComponentAdded(c);
		}
	}

	public class Component : Object
	{
		private GameObject owner;

		internal void Attach(GameObject go) { owner = go; }

		internal virtual void ResetEngineState() { }

		internal void RemapReferences(Dictionary<object, object> map)
		{
			for (var type = GetType(); type != null && type != typeof(Object); type = type.BaseType)
			{
				foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.Name == nameof(owner) && type == typeof(Component)) continue;
					object v = f.GetValue(this);
					if (v == null) continue;
					// Each UnityEvent field of a clone starts empty here, while Unity's copy keeps
					// the listeners set up in the editor.
					if (v is Events.UnityEventBase)
						f.SetValue(this, Activator.CreateInstance(f.FieldType, true));
					else if (map.TryGetValue(v, out object mapped))
						f.SetValue(this, mapped);
				}
			}
		}

		public GameObject gameObject { get { return owner; } }

		public Transform transform { get { return owner.transform; } }

		public new string name { get { return owner.name; } set { owner.name = value; } }

		public string tag { get { return owner.tag; } set { owner.tag = value; } }

		public bool CompareTag(string t) { return owner.CompareTag(t); }

		public Renderer renderer { get { return owner.GetComponent<Renderer>(); } }

		public T GetComponent<T>() { return owner.GetComponent<T>(); }

		public T[] GetComponents<T>() { return owner.GetComponents<T>(); }

		public T[] GetComponentsInChildren<T>(bool includeInactive) { return owner.GetComponentsInChildren<T>(includeInactive); }

		internal override void DestroyNow()
		{
			if (destroyed) return;
			// Destroying a Transform destroys its whole game object here; Unity refuses and logs
			// an error instead.
			if (this is Transform) { owner.DestroyNow(); return; }
			if (this is MonoBehaviour mb && mb.enabled && owner.activeInHierarchy) Host.Invoke(mb, "OnDisable", null);
			owner.components.Remove(this);
			destroyed = true;
		}
	}

	public class Behaviour : Component
	{
		private bool isEnabled = true;

		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				if (isEnabled == value) return;
				isEnabled = value;
				if (this is MonoBehaviour mb && gameObject != null && gameObject.activeInHierarchy)
					Host.Invoke(mb, value ? "OnEnable" : "OnDisable", null);
			}
		}

		public bool isActiveAndEnabled { get { return isEnabled && gameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool started;
		internal List<Coroutine> coroutines = new List<Coroutine>();

		internal override void ResetEngineState()
		{
			started = false;
			coroutines = new List<Coroutine>();
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var co = new Coroutine(routine);
			coroutines.Add(co);
			co.Step();
			return co;
		}

		// Stops the coroutine that runs this very enumerator; a new enumerator stops nothing, as in Unity.
		public void StopCoroutine(IEnumerator routine)
		{
			foreach (var co in coroutines)
				if (co.Runs(routine)) co.done = true;
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null) routine.done = true;
		}

		public void StopAllCoroutines()
		{
			foreach (var co in coroutines)
				co.done = true;
		}
	}

	public class Transform : Component, IEnumerable
	{
		internal List<Transform> children = new List<Transform>();
		private Transform parentTransform;
		private Vector3 localPos;
		private Quaternion localRot = Quaternion.identity;
		private Vector3 localScl = Vector3.one;

		internal override void ResetEngineState()
		{
			children = new List<Transform>();
			parentTransform = null;
		}

		public Transform parent
		{
			get { return parentTransform; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform p) { SetParent(p, true); }

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == this) return;
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			bool before = gameObject.activeInHierarchy;
			SetParentInternal(p);
			if (p == null) Host.RegisterRoot(gameObject); else Host.UnregisterRoot(gameObject);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				localScl = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			if (before != gameObject.activeInHierarchy) Host.ActiveChanged(gameObject, !before);
		}

		private static float Div(float a, float b) { return b == 0 ? a : a / b; }

		internal void SetParentInternal(Transform p)
		{
			if (parentTransform != null) parentTransform.children.Remove(this);
			parentTransform = p;
			if (p != null) p.children.Add(this);
		}

		internal IEnumerable<Transform> Descendants()
		{
			yield return this;
			foreach (var c in children.ToArray())
				foreach (var d in c.Descendants()) yield return d;
		}

		public int childCount { get { return children.Count; } }

		public Transform GetChild(int index) { return children[index]; }

		public Transform Find(string n)
		{
			Transform t = this;
			foreach (var part in n.Split('/'))
			{
				Transform found = null;
				foreach (var c in t.children)
					if (c.name == part) { found = c; break; }
				if (found == null) return null;
				t = found;
			}
			return t;
		}

		public Transform FindChild(string n) { return Find(n); }

		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

		public Vector3 localPosition { get { return localPos; } set { localPos = value; } }

		public Quaternion localRotation { get { return localRot; } set { localRot = value; } }

		public Vector3 localScale { get { return localScl; } set { localScl = value; } }

		public Vector3 lossyScale
		{
			get
			{
				Vector3 s = parentTransform == null ? Vector3.one : parentTransform.lossyScale;
				return new Vector3(s.x * localScl.x, s.y * localScl.y, s.z * localScl.z);
			}
		}

		public Quaternion rotation
		{
			get { return parentTransform == null ? localRot : parentTransform.rotation * localRot; }
			set { localRot = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}

		public Vector3 position
		{
			get { return parentTransform == null ? localPos : parentTransform.TransformPoint(localPos); }
			set { localPos = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 s = lossyScale;
			return position + rotation * new Vector3(p.x * s.x, p.y * s.y, p.z * s.z);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 s = lossyScale;
			Vector3 v = Quaternion.Inverse(rotation) * (p - position);
			return new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));
		}

		public void Rotate(Vector3 axis, float angle) { localRot = localRot * Quaternion.AngleAxis(angle, axis); }
	}

	public sealed class RectTransform : Transform
	{
		public Vector2 anchoredPosition
		{
			get { return new Vector2(localPosition.x, localPosition.y); }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}

		public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);

		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);

		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

		public Rect rect
		{
			get
			{
				Vector2 size = sizeDelta;
				var p = parent as RectTransform;
				if (p != null)
				{
					Rect pr = p.rect;
					size = new Vector2(size.x + pr.width * (anchorMax.x - anchorMin.x), size.y + pr.height * (anchorMax.y - anchorMin.y));
				}
				return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
			}
		}
	}
}
