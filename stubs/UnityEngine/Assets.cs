// Stand-in for the Unity engine (not Unity's code): assets, asset bundles, Resources and WWW.
// Missing art is a blank placeholder: an asset bundle here is a plain text file listing its
// assets, one a line as "Type name" (e.g. "Sprite money_1", "Scene GuiLobby"); a GameObject line may
// name children and components: "GameObject boss_1/idle SpriteAnimationController".
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		private readonly byte[] data;

		public TextAsset() : this(new byte[0]) { }

		internal TextAsset(byte[] data) { this.data = data; }

		public string text { get { return Encoding.UTF8.GetString(data); } }

		public byte[] bytes { get { return data; } }
	}

	public enum TextureFormat
	{
		Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12,
		RGBA4444 = 13, PVRTC_RGB2 = 30, PVRTC_RGBA2 = 31, PVRTC_RGB4 = 32, PVRTC_RGBA4 = 33, ETC_RGB4 = 34
	}

	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, Default = 7 }

	public class Texture : Object
	{
		public int width { get; protected set; } = 2;
		public int height { get; protected set; } = 2;
	}

	public class Texture2D : Texture
	{
		public Texture2D() : this(2, 2) { }

		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, false) { }

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width;
			this.height = height;
			this.format = format;
		}

		public TextureFormat format { get; private set; }

		// Image bytes are not decoded here: the texture keeps a blank placeholder of its size.
		public bool LoadImage(byte[] data) { return data != null && data.Length > 0; }
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			this.width = width;
			this.height = height;
		}

		/// <summary>
		/// Create only returns true and no GPU texture is made, unlike Unity, which allocates the
		/// render texture on the graphics device.
		/// </summary>
		public bool Create() { return true; }
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; internal set; }

		public Rect rect { get; internal set; }

		public Vector2 pivot { get; internal set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture != null ? texture.name : "" };
		}
	}

	public class Shader : Object
	{
		/// <summary>
		/// Find gives a new shader of any name here, so it never returns null, unlike Unity, which
		/// returns null for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		public Material(Shader shader) { this.shader = shader; }

		public Material(string contents) { shader = new Shader { name = contents }; }

		internal Material() { }

		public Shader shader { get; set; }

		/// <summary>
		/// The texture is ignored and nothing is stored, unlike Unity, where the material keeps the
		/// texture under that property name.
		/// </summary>
		public void SetTexture(string propertyName, Texture texture) { }

		public void SetTextureOffset(string propertyName, Vector2 offset) { }

		public void SetTextureScale(string propertyName, Vector2 scale) { }
	}

	public class AudioClip : Object { }

	/// <summary>A stand-in bundle: blank placeholder assets of the types and names its file lists.</summary>
	public class AssetBundle : Object
	{
		private static readonly List<AssetBundle> loaded = new List<AssetBundle>();
		private readonly List<Object> assets = new List<Object>();
		private readonly List<string> scenes = new List<string>();

		internal static AssetBundle FromBytes(byte[] data)
		{
			if (data == null || Array.IndexOf(data, (byte)0) >= 0) return null;
			var bundle = new AssetBundle();
			var objects = new Dictionary<string, GameObject>();
			foreach (string raw in Encoding.UTF8.GetString(data).Split('\n'))
			{
				string line = raw.Trim();
				if (line.Length == 0 || line.StartsWith("#")) continue;
				int space = line.IndexOf(' ');
				if (space <= 0) return null;
				string type = line.Substring(0, space);
				string name = line.Substring(space + 1).Trim();
				if (type == "Scene")
				{
					bundle.scenes.Add(name);
					continue;
				}
				if (type == "GameObject")
				{
					GameObject go = Placeholder.CreateObject(name, objects);
					if (go == null) return null;
					if (go.transform.parent == null) bundle.assets.Add(go);
					continue;
				}
				Object asset = Placeholder.Create(type, name);
				if (asset == null) return null;
				bundle.assets.Add(asset);
			}
			foreach (var s in bundle.scenes) Application.AddScene(s);
			loaded.Add(bundle);
			return bundle;
		}

		internal static void UnloadAll()
		{
			foreach (var b in loaded.ToArray()) b.Unload(false);
		}

		public Object mainAsset { get { return assets.Count > 0 ? assets[0] : null; } }

		public Object[] LoadAll() { return assets.ToArray(); }

		public void Unload(bool unloadAllLoadedObjects)
		{
			foreach (var s in scenes) Application.RemoveScene(s);
			loaded.Remove(this);
			if (unloadAllLoadedObjects)
				foreach (var a in assets) a.destroyed = true;
		}
	}

	internal static class Placeholder
	{
		/// <summary>
		/// A "GameObject" line: "path [Component ...]". A path "a/b" makes b a child of the object a
		/// listed before it; the words after the path name components to add, by type name
		/// (UnityEngine's or the game's own, e.g. "GameObject boss_1/idle SpriteAnimationController").
		/// Only objects without a parent are assets of the bundle.
		/// </summary>
		internal static GameObject CreateObject(string line, Dictionary<string, GameObject> objects)
		{
			string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			string path = words[0];
			int slash = path.LastIndexOf('/');
			GameObject parent = null;
			if (slash >= 0 && !objects.TryGetValue(path.Substring(0, slash), out parent)) return null;
			var go = new GameObject(path.Substring(slash + 1), true);
			if (parent != null) go.transform.SetParentInternal(parent.transform);
			for (int i = 1; i < words.Length; i++)
			{
				Type t = ComponentType(words[i]);
				if (t == null) return null;
				go.AddComponent(t);
			}
			objects[path] = go;
			return go;
		}

		private static Type ComponentType(string name)
		{
			Type t = typeof(Object).Assembly.GetType("UnityEngine." + name) ?? typeof(Object).Assembly.GetType("UnityEngine.UI." + name);
			if (t == null)
				foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
					if ((t = a.GetType(name)) != null) break;
			return t != null && typeof(Component).IsAssignableFrom(t) ? t : null;
		}

		internal static Object Create(string type, string name)
		{
			Object o;
			switch (type)
			{
				case "GameObject": o = new GameObject(name, true); break;
				case "Sprite": o = Sprite.Create(new Texture2D { name = name }, new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f)); break;
				case "Texture2D": o = new Texture2D(); break;
				case "Material": o = new Material(Shader.Find("Sprites/Default")); break;
				case "AudioClip": o = new AudioClip(); break;
				case "TextAsset": o = new TextAsset(); break;
				case "Shader": o = new Shader(); break;
				default: return null;
			}
			o.name = name;
			return o;
		}
	}

	/// <summary>
	/// Loads from Application.dataPath/Resources: text files give TextAssets; art files
	/// (.prefab, .png, .mat, .wav ...) give blank placeholders of their kind.
	/// </summary>
	public static class Resources
	{
		private static readonly List<Object> loaded = new List<Object>();

		private static readonly Dictionary<string, string> kinds = new Dictionary<string, string>
		{
			{ ".txt", "TextAsset" }, { ".xml", "TextAsset" }, { ".json", "TextAsset" }, { ".bytes", "TextAsset" },
			{ ".csv", "TextAsset" }, { ".html", "TextAsset" }, { ".prefab", "GameObject" }, { ".png", "Texture2D" },
			{ ".jpg", "Texture2D" }, { ".psd", "Texture2D" }, { ".tga", "Texture2D" }, { ".mat", "Material" },
			{ ".wav", "AudioClip" }, { ".mp3", "AudioClip" }, { ".ogg", "AudioClip" }
		};

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static Object Load(string path, Type systemTypeInstance)
		{
			string dir = Path.Combine(Application.dataPath, "Resources", Path.GetDirectoryName(path) ?? "");
			if (!Directory.Exists(dir)) return null;
			foreach (string file in Directory.GetFiles(dir, Path.GetFileName(path) + ".*"))
			{
				if (Path.GetFileNameWithoutExtension(file) != Path.GetFileName(path)) continue;
				if (!kinds.TryGetValue(Path.GetExtension(file).ToLowerInvariant(), out string kind)) continue;
				Object o;
				if (kind == "TextAsset") o = new TextAsset(File.ReadAllBytes(file));
				else if (kind == "Texture2D" && systemTypeInstance == typeof(Sprite)) o = Placeholder.Create("Sprite", path);
				else o = Placeholder.Create(kind, path);
				o.name = Path.GetFileName(path);
				if (!systemTypeInstance.IsInstanceOfType(o)) continue;
				loaded.Add(o);
				return o;
			}
			return null;
		}

		public static T[] FindObjectsOfTypeAll<T>() where T : Object
		{
			var list = new List<T>();
			foreach (var o in loaded)
				if (o is T t && !o.destroyed) list.Add(t);
			foreach (var c in Host.AllComponents())
				if (c is T t) list.Add(t);
			return list.ToArray();
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			// The operation is finished before it is returned, so a caller waiting on it never
			// waits a frame, unlike Unity, where unloading runs asynchronously.
			loaded.RemoveAll(o => o.destroyed);
			var op = new AsyncOperation();
			op.Complete();
			return op;
		}
	}

	/// <summary>
	/// A path or file:// URL reads the file; http(s) URLs make real requests (GET, or POST with a
	/// body and headers). The work runs in the background; isDone tells when it has ended.
	/// </summary>
	public class WWW : IDisposable
	{
		private static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
		private readonly Task task;
		private byte[] data;
		private string err;
		private AssetBundle bundle;
		private bool bundleRead;

		public WWW(string url) : this(url, null, (Dictionary<string, string>)null) { }

		public WWW(string url, byte[] postData) : this(url, postData, (Dictionary<string, string>)null) { }

		public WWW(string url, byte[] postData, Hashtable headers) : this(url, postData, ToDictionary(headers)) { }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			responseHeaders = new Dictionary<string, string>();
			if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
				task = Request(url, postData, headers);
			else
				task = Task.Run(() => ReadFile(url));
		}

		private static Dictionary<string, string> ToDictionary(Hashtable headers)
		{
			if (headers == null) return null;
			var d = new Dictionary<string, string>();
			foreach (DictionaryEntry e in headers) d[e.Key.ToString()] = Convert.ToString(e.Value);
			return d;
		}

		private void ReadFile(string location)
		{
			string path = location.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? Uri.UnescapeDataString(location.Substring(7)) : location;
			int query = path.IndexOf('?');
			if (query >= 0) path = path.Substring(0, query);
			try
			{
				data = File.ReadAllBytes(path);
			}
			catch (Exception)
			{
				err = "Couldn't open file " + path;
			}
		}

		private async Task Request(string address, byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, address);
				if (postData != null)
				{
					request.Content = new ByteArrayContent(postData);
					request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
				}
				if (headers != null)
				{
					foreach (var h in headers)
					{
						if (request.Content != null && h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
						{
							request.Content.Headers.Remove(h.Key);
							request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
						}
						else request.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
				}
				using (var response = await http.SendAsync(request).ConfigureAwait(false))
				{
					foreach (var h in response.Headers) responseHeaders[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
					data = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					if (!response.IsSuccessStatusCode) err = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				err = e.InnerException != null ? e.InnerException.Message : e.Message;
			}
		}

		public string url { get; private set; }

		public bool isDone { get { return task.IsCompleted; } }

		/// <summary>
		/// Progress is only ever 0 or 1 here, unlike Unity, which reports partial download progress
		/// between them.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }

		public Dictionary<string, string> responseHeaders { get; private set; }

		public string error { get { return isDone ? err : null; } }

		public byte[] bytes { get { return isDone ? data : null; } }

		public string text { get { return isDone && data != null ? Encoding.UTF8.GetString(data) : ""; } }

		public Texture2D texture
		{
			get
			{
				// Each read gives a new blank 2x2 texture, because LoadImage here keeps the size.
				// Unity instead decodes the downloaded image into a texture of the image's size.
				var t = new Texture2D();
				t.LoadImage(bytes);
				return t;
			}
		}

		public AssetBundle assetBundle
		{
			get
			{
				if (!bundleRead && isDone && err == null)
				{
					bundleRead = true;
					bundle = AssetBundle.FromBytes(data);
					if (bundle == null) Debug.LogError("The asset bundle '" + url + "' can't be loaded because it is not a valid asset bundle.");
				}
				return bundle;
			}
		}

		/// <summary>
		/// Dispose does nothing, so a running request goes on to its end or its 60-second timeout,
		/// unlike Unity, which aborts the download.
		/// </summary>
		public void Dispose() { }
	}
}
