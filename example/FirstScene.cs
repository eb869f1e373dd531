using System;
using System.IO;
using System.Net.Sockets;
using System.Xml;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Unity's part of the start, shared by the example and the start test: the paths the engine
/// gives, the first scene's objects that the start-up code looks up by name (blank placeholders),
/// the StartGameManager component, and the stand-in server main.xml points at.
/// </summary>
static class FirstScene
{
	/// <summary>The repository root: the nearest folder above the program that holds src/Assets.</summary>
	public static string FindRoot()
	{
		for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
			if (Directory.Exists(Path.Combine(dir.FullName, "src", "Assets")))
				return dir.FullName;
		throw new DirectoryNotFoundException("no src/Assets above " + AppContext.BaseDirectory);
	}

	/// <summary>Application.dataPath is src/Assets (StreamingAssets and Resources lie in it).</summary>
	public static void SetPaths(string root, string persistentDataPath)
	{
		Application.dataPath = Path.Combine(root, "src", "Assets");
		Directory.CreateDirectory(persistentDataPath);
		Application.persistentDataPath = persistentDataPath;
	}

	/// <summary>
	/// Starts the stand-in server on the 127.0.0.1 port that main.xml's AuthServerUrl names, unless
	/// something already listens there (null then).
	/// </summary>
	public static GameServer.StandInServer StartServer()
	{
		var doc = new XmlDocument();
		doc.Load(Path.Combine(Application.streamingAssetsPath, "cfg", "main.xml"));
		XmlElement root = doc.DocumentElement;
		string url = root["AuthServerUrl"] != null ? root["AuthServerUrl"].InnerText : root.GetAttribute("AuthServerUrl");
		var uri = new Uri(url.Trim());
		if (!uri.IsLoopback)
			throw new InvalidOperationException("main.xml's AuthServerUrl is not on 127.0.0.1: " + url);
		try
		{
			using (var probe = new TcpClient())
			{
				probe.Connect("127.0.0.1", uri.Port);
				Console.WriteLine("[Example] a server already listens on 127.0.0.1:" + uri.Port);
				return null;
			}
		}
		catch (SocketException)
		{
			return GameServer.StandInServer.Start(uri.Port);
		}
	}

	/// <summary>Builds the first scene's placeholders and adds StartGameManager.</summary>
	public static StartGameManager Build()
	{
		new GameObject("LoadingRoot");
		new GameObject("EntitiesRoot");
		new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";

		var uiCamera = new GameObject("UICamera", typeof(Camera));
		var canvas = Child(uiCamera, "Canvas");
		canvas.AddComponent<Canvas>();

		var loading = Child(canvas, "LoadingScreen");
		loading.AddComponent<GuiControl>();
		Child(loading, "PercentSlider").AddComponent<GuiControl>().gameObject.AddComponent<Slider>().maxValue = 100;
		Child(loading, "HintPanel").AddComponent<GuiControl>();
		foreach (string name in new[] { "HintText", "EnvironmentLoadingText", "ClickToContinueText" })
			Child(loading, name).AddComponent<GuiControl>().gameObject.AddComponent<TextMeshProUGUI>();

		// The themes are clips set on the object in the scene: blank ones named after the field.
		var music = new GameObject("MusicRoot").AddComponent<LobbyMusicSourceController>();
		music.MainTheme = new AudioClip { name = "MainTheme" };
		music.GameTheme = new AudioClip { name = "GameTheme" };
		music.WinTheme = new AudioClip { name = "WinTheme" };
		music.LooseTheme = new AudioClip { name = "LooseTheme" };

		return new GameObject("StartGame").AddComponent<StartGameManager>();
	}

	static GameObject Child(GameObject parent, string name)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		return go;
	}
}
