// Stand-in for the Unity engine (not Unity's code): time, input, screen, application, log,
// player prefs and system info of a headless engine. The host program sets the paths, the screen
// and the input; nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		/// <summary>
		/// In this stub fixedTime is the same as time; in Unity it is the time at which the latest
		/// FixedUpdate step began.
		/// </summary>
		public static float fixedTime { get { return time; } }
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; private set; }
		public static float realtimeSinceStartup { get { return (float)Host.RealTime; } }

		internal static void Advance(float dt)
		{
			deltaTime = dt * timeScale;
			time += deltaTime;
			frameCount++;
		}

		internal static void Reset()
		{
			time = 0;
			deltaTime = 0;
			frameCount = 0;
			timeScale = 1f;
		}
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow,
		RightShift = 303, LeftShift, RightControl, LeftControl,
		Mouse0 = 323, Mouse1, Mouse2
	}

	/// <summary>Input state that the host or a test sets; edges are seen for one frame.</summary>
	public static class Input
	{
		private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
		private static HashSet<KeyCode> current = new HashSet<KeyCode>();
		private static HashSet<KeyCode> previous = new HashSet<KeyCode>();

		public static Vector3 mousePosition { get; set; }

		/// <summary>Host side: presses or releases a mouse button (0 left, 1 right, 2 middle).</summary>
		public static void SetMouseButton(int button, bool down) { SetKey(KeyCode.Mouse0 + button, down); }

		/// <summary>Host side: presses or releases a key.</summary>
		public static void SetKey(KeyCode key, bool down)
		{
			if (down) held.Add(key); else held.Remove(key);
		}

		internal static void BeginFrame()
		{
			previous = current;
			current = new HashSet<KeyCode>(held);
		}

		internal static void Reset()
		{
			held.Clear();
			current.Clear();
			previous.Clear();
			mousePosition = Vector3.zero;
		}

		public static bool GetKey(KeyCode key) { return current.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return current.Contains(key) && !previous.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return !current.Contains(key) && previous.Contains(key); }
		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

		/// <summary>
		/// Only Fire1 is known here, held by mouse button 0 or left Control, and any other name
		/// gives false; Unity throws for a button that is not set up in its Input Manager.
		/// </summary>
		public static bool GetButton(string buttonName)
		{
			return buttonName == "Fire1" && (GetMouseButton(0) || GetKey(KeyCode.LeftControl));
		}
	}

	public static class Screen
	{
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
		public static bool showCursor { get; set; } = true;
		public static bool lockCursor { get; set; }
		public static int sleepTimeout { get; set; }
	}

	public enum CursorMode { Auto, ForceSoftware }

	public static class Cursor
	{
		public static Texture2D texture { get; private set; }

		/// <summary>
		/// Only the texture is kept; the hotspot and mode are ignored and no cursor changes.
		/// </summary>
		public static void SetCursor(Texture2D tex, Vector2 hotspot, CursorMode mode) { texture = tex; }
	}

	public enum FullScreenMovieControlMode { Full, Minimal, CancelOnInput, Hidden }

	public static class Handheld
	{
		// No video is shown; the call returns at once as if the movie had ended.
		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode)
		{
			Debug.Log("PlayFullScreenMovie: " + path);
			return true;
		}
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4,
		WindowsWebPlayer = 5, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13
	}

	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		private static string data;
		private static string streaming;
		private static string persistent;
		private static LogCallback logCallback;
		private static readonly HashSet<string> scenes = new HashSet<string>();

		/// <summary>The project's Assets folder; StreamingAssets and Resources lie in it.</summary>
		public static string dataPath
		{
			get { return data ?? Path.Combine(Directory.GetCurrentDirectory(), "Assets"); }
			set { data = value; }
		}

		public static string streamingAssetsPath
		{
			get { return streaming ?? Path.Combine(dataPath, "StreamingAssets"); }
			set { streaming = value; }
		}

		public static string persistentDataPath
		{
			get { return persistent ?? Path.Combine(Path.GetTempPath(), "unity-standin"); }
			set { persistent = value; PlayerPrefs.Reload(); }
		}

		public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;

		/// <summary>
		/// The value is only stored and nothing paces frames by it; Unity's default is -1, not 30.
		/// </summary>
		public static int targetFrameRate { get; set; } = 30;

		public static string unityVersion { get { return "4.6-standin"; } }

		public static void Quit()
		{
			if (Host.QuitRequested) return;
			Host.QuitRequested = true;
			Host.SendApplicationQuit();
		}

		/// <summary>
		/// No browser opens as in Unity; the URL is only recorded in Host.OpenedUrls and logged.
		/// </summary>
		public static void OpenURL(string url)
		{
			Host.OpenedUrls.Add(url);
			Debug.Log("OpenURL: " + url);
		}

		// Unity 4: one callback at a time; a new one replaces the old.
		public static void RegisterLogCallback(LogCallback handler) { logCallback = handler; }

		internal static void ResetLog() { logCallback = null; scenes.Clear(); }

		internal static void Log(string condition, string stackTrace, LogType type)
		{
			Console.WriteLine(type == LogType.Log ? condition : "[" + type + "] " + condition);
			if (type == LogType.Exception && !string.IsNullOrEmpty(stackTrace)) Console.WriteLine(stackTrace);
			var cb = logCallback;
			if (cb == null) return;
			// As in Unity, an exception thrown by a log callback does not reach the code that logged.
			try
			{
				cb(condition, stackTrace, type);
			}
			catch (Exception e)
			{
				Console.WriteLine("[Exception] in a log callback: " + e);
			}
		}

		internal static void AddScene(string name) { scenes.Add(name); }

		internal static void RemoveScene(string name) { scenes.Remove(name); }

		public static bool CanStreamedLevelBeLoaded(string levelName) { return scenes.Contains(levelName); }

		public static AsyncOperation LoadLevelAdditiveAsync(string levelName)
		{
			var op = new AsyncOperation { sceneName = levelName };
			if (scenes.Contains(levelName)) Host.QueueSceneLoad(op);
			else
			{
				Debug.LogError("Level '" + levelName + "' couldn't be loaded: it is in no loaded asset bundle.");
				op.Complete();
			}
			return op;
		}

		/// <summary>
		/// Only logs; Unity would load the scene with this build index.
		/// </summary>
		public static void LoadLevel(int index) { Debug.Log("LoadLevel " + index + ": this stand-in has no built-in scenes"); }
	}

	public class AsyncOperation : YieldInstruction
	{
		internal string sceneName;
		private bool complete;

		public bool isDone { get { return complete; } }

		internal void Complete() { complete = true; }
	}

	public static class Debug
	{
		public static void Log(object message) { Application.Log(Convert.ToString(message), Environment.StackTrace, LogType.Log); }

		public static void LogWarning(object message) { Application.Log(Convert.ToString(message), Environment.StackTrace, LogType.Warning); }

		public static void LogError(object message) { Application.Log(Convert.ToString(message), Environment.StackTrace, LogType.Error); }

		public static void LogException(Exception exception)
		{
			Application.Log(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
	}

	/// <summary>Kept in a JSON file under persistentDataPath, written on Save and on quit.</summary>
	public static class PlayerPrefs
	{
		private static Dictionary<string, JsonElement> values;
		private static string loadedFrom;

		private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		internal static void Reload() { values = null; }

		private static Dictionary<string, JsonElement> Values
		{
			get
			{
				string path = FilePath;
				if (values == null || loadedFrom != path)
				{
					values = File.Exists(path)
						? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path)) ?? new Dictionary<string, JsonElement>()
						: new Dictionary<string, JsonElement>();
					loadedFrom = path;
				}
				return values;
			}
		}

		private static void Set(string key, object value) { Values[key] = JsonSerializer.SerializeToElement(value); }

		public static void SetString(string key, string value) { Set(key, value); }
		public static void SetInt(string key, int value) { Set(key, value); }

		public static string GetString(string key) { return GetString(key, ""); }

		public static string GetString(string key, string defaultValue)
		{
			return Values.TryGetValue(key, out JsonElement v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;
		}

		public static int GetInt(string key) { return GetInt(key, 0); }

		public static int GetInt(string key, int defaultValue)
		{
			return Values.TryGetValue(key, out JsonElement v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out int i) ? i : defaultValue;
		}

		public static bool HasKey(string key) { return Values.ContainsKey(key); }

		public static void Save()
		{
			if (values == null) return;
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
		}
	}

	public static class SystemInfo
	{
		private static string deviceId;

		// Stable on one machine: a hash of the machine id (or the host name).
		public static string deviceUniqueIdentifier
		{
			get
			{
				if (deviceId == null)
				{
					string seed = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
					using (var md5 = MD5.Create())
					{
						var sb = new StringBuilder();
						foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(seed))) sb.Append(b.ToString("x2"));
						deviceId = sb.ToString();
					}
				}
				return deviceId;
			}
		}

		public static string deviceModel { get { return "Headless stand-in"; } }
		public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
		public static bool supportsShadows { get { return false; } }
		/// <summary>
		/// Taken from the .NET GC's total available memory in MiB, not from the device's physical
		/// memory as in Unity.
		/// </summary>
		public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
	}
}
