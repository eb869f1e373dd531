// Stand-in for the Unity engine (not Unity's code): the player loop of a headless engine.
// The host program (or a test) calls Host.Tick to run one frame: Start once before a behaviour's
// first Update, Update, coroutines, LateUpdate, then the objects destroyed during the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public static class Host
	{
		private static readonly List<GameObject> roots = new List<GameObject>();
		private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		private static readonly List<Object> pendingDestroy = new List<Object>();
		private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		private static readonly Stopwatch clock = Stopwatch.StartNew();
		private static double lastTick = -1;

		/// <summary>Exceptions thrown by the game's messages and coroutines; Unity logs them and goes on.</summary>
		public static readonly List<Exception> Exceptions = new List<Exception>();

		/// <summary>URLs passed to Application.OpenURL (no browser here).</summary>
		public static readonly List<string> OpenedUrls = new List<string>();

		public static bool QuitRequested { get; internal set; }

		internal static double RealTime { get { return clock.Elapsed.TotalSeconds; } }

		/// <summary>Runs one frame; the frame time is the real time since the last one.</summary>
		public static void Tick()
		{
			double now = RealTime;
			float dt = lastTick < 0 ? 1f / Math.Max(1, Application.targetFrameRate > 0 ? Application.targetFrameRate : 30) : (float)(now - lastTick);
			Tick(dt);
		}

		/// <summary>Runs one frame of the given length in seconds.</summary>
		public static void Tick(float deltaTime)
		{
			lastTick = RealTime;
			Time.Advance(deltaTime);
			Input.BeginFrame();
			SceneLoads();

			foreach (var b in behaviours.ToArray())
			{
				if (b.started || !Alive(b)) continue;
				b.started = true;
				object r = Invoke(b, "Start", null);
				if (r is IEnumerator e) b.StartCoroutine(e);
			}
			foreach (var b in behaviours.ToArray())
				if (b.started && Alive(b)) Invoke(b, "Update", null);
			foreach (var b in behaviours.ToArray())
			{
				if (b.destroyed || !b.gameObject.activeInHierarchy) { b.coroutines.Clear(); continue; }
				foreach (var co in b.coroutines.ToArray()) co.Step();
				b.coroutines.RemoveAll(c => c.done);
			}
			foreach (var b in behaviours.ToArray())
				if (b.started && Alive(b)) Invoke(b, "LateUpdate", null);
			foreach (var b in behaviours.ToArray())
				if (b.started && Alive(b)) Invoke(b, "OnRenderObject", null);

			EndOfFrame();
		}

		/// <summary>
		/// Runs frames at the target frame rate until Application.Quit, the condition, or a limit
		/// (0 = none). Returns true when the condition was met.
		/// </summary>
		public static bool Run(int maxFrames = 0, double maxSeconds = 0, Func<bool> until = null)
		{
			double start = RealTime;
			for (int frame = 0; ; frame++)
			{
				if (until != null && until()) return true;
				if (QuitRequested) return false;
				if (maxFrames > 0 && frame >= maxFrames) return false;
				if (maxSeconds > 0 && RealTime - start >= maxSeconds) return false;
				double frameStart = RealTime;
				Tick();
				int rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : 30;
				double left = 1.0 / rate - (RealTime - frameStart);
				if (left > 0) Thread.Sleep(TimeSpan.FromSeconds(left));
			}
		}

		public static void SendApplicationQuit() { Broadcast("OnApplicationQuit", null); PlayerPrefs.Save(); }

		/// <summary>Drops every object, asset and setting of the engine, for a fresh start.</summary>
		public static void Reset()
		{
			foreach (var r in roots.ToArray()) r.DestroyNow();
			roots.Clear();
			behaviours.Clear();
			pendingDestroy.Clear();
			Exceptions.Clear();
			OpenedUrls.Clear();
			SceneLoaded = null;
			QuitRequested = false;
			lastTick = -1;
			Time.Reset();
			Input.Reset();
			AssetBundle.UnloadAll();
			PlayerPrefs.Reload();
			Application.ResetLog();
		}

		private static void Broadcast(string message, object arg)
		{
			foreach (var b in behaviours.ToArray())
				if (Alive(b)) Invoke(b, message, arg == null ? null : new[] { arg });
		}

		private static bool Alive(MonoBehaviour b)
		{
			return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;
		}

		private static void EndOfFrame()
		{
			while (pendingDestroy.Count > 0)
			{
				var list = pendingDestroy.ToArray();
				pendingDestroy.Clear();
				foreach (var o in list) o.DestroyNow();
			}
			behaviours.RemoveAll(b => b.destroyed);
		}

		internal static void QueueDestroy(Object o)
		{
			if (!pendingDestroy.Contains(o)) pendingDestroy.Add(o);
		}

		internal static void RegisterRoot(GameObject go)
		{
			if (!go.isAsset && !roots.Contains(go)) roots.Add(go);
		}

		internal static void UnregisterRoot(GameObject go) { roots.Remove(go); }

		internal static IEnumerable<GameObject> Roots() { return roots.ToArray(); }

		internal static IEnumerable<GameObject> AllObjects()
		{
			foreach (var r in roots.ToArray())
				foreach (var t in r.transform.Descendants()) yield return t.gameObject;
		}

		internal static IEnumerable<Component> AllComponents()
		{
			foreach (var go in AllObjects())
				foreach (var c in go.components.ToArray()) yield return c;
		}

		internal static void ComponentAdded(Component c)
		{
			var mb = c as MonoBehaviour;
			if (mb == null || behaviours.Contains(mb)) return;
			behaviours.Add(mb);
			if (mb.enabled && mb.gameObject.activeInHierarchy) Invoke(mb, "OnEnable", null);
		}

		// Sends OnEnable/OnDisable to the behaviours whose object changed its state in the hierarchy.
		internal static void ActiveChanged(GameObject go, bool nowActive)
		{
			foreach (var c in go.components.ToArray())
				if (c is MonoBehaviour mb && mb.enabled && behaviours.Contains(mb))
					Invoke(mb, nowActive ? "OnEnable" : "OnDisable", null);
			foreach (var child in go.transform.children.ToArray())
				if (child.gameObject.activeSelf) ActiveChanged(child.gameObject, nowActive);
		}

		/// <summary>Calls a message method found by name, as Unity does; exceptions are logged.</summary>
		internal static object Invoke(MonoBehaviour target, string name, object[] args)
		{
			MethodInfo m = Find(target.GetType(), name, args == null ? 0 : args.Length);
			if (m == null) return null;
			try
			{
				return m.Invoke(target, m.GetParameters().Length == 0 ? null : args);
			}
			catch (TargetInvocationException e)
			{
				Report(e.InnerException ?? e);
				return null;
			}
		}

		internal static void Report(Exception e)
		{
			Exceptions.Add(e);
			Debug.LogException(e);
		}

		private static MethodInfo Find(Type type, string name, int argc)
		{
			if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name || m.IsGenericMethodDefinition) continue;
					int n = m.GetParameters().Length;
					if (n == argc || n == 0) { found = m; break; }
				}
				if (found != null) break;
			}
			methods[(type, name)] = found;
			return found;
		}

		private static readonly List<AsyncOperation> sceneLoads = new List<AsyncOperation>();

		/// <summary>
		/// Raised with the blank root of a scene just loaded from a bundle; scene content is engine
		/// data, so a host that needs nodes in it builds them here.
		/// </summary>
		public static event Action<GameObject> SceneLoaded;

		internal static void QueueSceneLoad(AsyncOperation op) { sceneLoads.Add(op); }

		// A scene asked for in one frame is loaded at the start of the next one.
		private static void SceneLoads()
		{
			foreach (var op in sceneLoads.ToArray())
			{
				sceneLoads.Remove(op);
				var root = new GameObject(op.sceneName);
				SceneLoaded?.Invoke(root);
				op.Complete();
			}
		}
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		private object waitingOn;
		private float waitUntil;
		private int waitFrame;
		private bool waiting;
		internal bool done;

		internal Coroutine(IEnumerator routine)
		{
			stack.Push(routine);
		}

		internal bool Runs(IEnumerator routine)
		{
			foreach (var e in stack)
				if (ReferenceEquals(e, routine)) return true;
			return false;
		}

		private bool Ready()
		{
			if (!waiting) return true;
			if (Time.frameCount <= waitFrame) return false;
			switch (waitingOn)
			{
				case WaitForSeconds _: return Time.time >= waitUntil;
				case WWW w: return w.isDone;
				case AsyncOperation op: return op.isDone;
				case Coroutine c: return c.done;
				default: return true;
			}
		}

		internal void Step()
		{
			while (!done)
			{
				if (!Ready()) return;
				waiting = false;
				IEnumerator top = stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					done = true;
					Host.Report(e);
					return;
				}
				if (!more)
				{
					stack.Pop();
					if (stack.Count == 0) done = true;
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator nested)
				{
					stack.Push(nested);
					continue;
				}
				waiting = true;
				waitingOn = current;
				waitFrame = Time.frameCount;
				if (current is WaitForSeconds ws) waitUntil = Time.time + ws.seconds;
				// yield null and the like resume on the next frame.
				return;
			}
		}
	}
}
