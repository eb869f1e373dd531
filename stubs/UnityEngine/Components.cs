// Stand-in for the Unity engine (not Unity's code): engine components. They keep the state the
// game sets and reads; nothing is drawn or played.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }

	public enum TextAnchor
	{
		UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight
	}

	public interface ICanvasRaycastFilter
	{
		bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public bool isPlaying { get; private set; }

		/// <summary>The clip of the last PlayOneShot; no sound is made.</summary>
		public AudioClip lastOneShot { get; private set; }

		public void Play() { isPlaying = clip != null; }
		public void Stop() { isPlaying = false; }
		public void Pause() { isPlaying = false; }

		public void PlayOneShot(AudioClip c, float volumeScale) { lastOneShot = c; }
	}

	public struct AnimatorStateInfo
	{
		internal string stateName;
		internal float enteredAt;

		public int nameHash { get { return Animator.StringToHash(stateName); } }
		public float length { get { return 1f; } }

		// There is no animation data: a state runs for one second of game time.
		public float normalizedTime { get { return (Time.time - enteredAt) / length; } }

		public bool IsName(string name) { return name == stateName || name == "Base Layer." + stateName; }
	}

	public struct AnimatorTransitionInfo
	{
		public float normalizedTime { get { return 1f; } }
	}

	/// <summary>Without a controller it stays in the state "idle"; a parameter set enters it anew.</summary>
	public class Animator : Behaviour
	{
		private float enteredAt;

		public static int StringToHash(string name) { return name == null ? 0 : name.GetHashCode(); }

		public void SetInteger(string name, int value) { enteredAt = Time.time; }
		public void SetTrigger(string name) { enteredAt = Time.time; }

		public bool IsInTransition(int layerIndex) { return false; }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo { stateName = "idle", enteredAt = enteredAt };
		}

		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo { stateName = "", enteredAt = enteredAt };
		}

		public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) { return new AnimatorTransitionInfo(); }
	}

	public class Camera : Behaviour
	{
		public static Camera main
		{
			get
			{
				var go = GameObject.FindWithTag("MainCamera") ?? GameObject.Find("Main Camera");
				return go != null ? go.GetComponent<Camera>() : null;
			}
		}

		public int cullingMask { get; set; } = -1;
		public RenderTexture targetTexture { get; set; }
		public Rect pixelRect { get; set; } = new Rect(0, 0, Screen.width, Screen.height);

		// Nothing is drawn: the stand-in has no renderer.
		public void Render() { }

		// A plain projection: world x/y map to screen pixels around the screen centre.
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 local = transform.InverseTransformPoint(position);
			return new Vector3(local.x + Screen.width / 2f, local.y + Screen.height / 2f, local.z);
		}
	}

	public enum LightType { Spot, Directional, Point }

	public class Light : Behaviour
	{
		public LightType type { get; set; } = LightType.Point;
		public float intensity { get; set; } = 1f;
	}

	public class Renderer : Component
	{
		private Material mat;

		public int sortingOrder { get; set; }

		public Material material
		{
			get { return mat ?? (mat = new Material(Shader.Find("Diffuse"))); }
			set { mat = value; }
		}
	}

	public class MeshRenderer : Renderer { }

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public class LineRenderer : Renderer
	{
		public void SetPosition(int index, Vector3 position) { }
	}

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }

		public void Play() { isPlaying = true; }
	}

	public class Canvas : Behaviour
	{
		public bool overrideSorting { get; set; }
		public int sortingOrder { get; set; }
	}
}
