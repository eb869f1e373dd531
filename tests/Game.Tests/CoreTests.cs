using System;
using System.IO;
using System.Text;
using System.Threading;
using Jalvivio.Common.Utils.Zlib;
using TMPro;
using UnityEngine;
using Xunit;

// The core that start-up runs through: the resource path (ResourceManager → AssetBundleLoader →
// WWW), the config, the localization and the zlib helpers.
[Collection("Engine")]
public class CoreTests : IDisposable
{
	readonly System.Collections.Generic.List<string> temp = new System.Collections.Generic.List<string>();

	/// <summary>A new folder name under the temp path, deleted with what is in it after the test.</summary>
	string Temp()
	{
		temp.Add(Path.Combine(Path.GetTempPath(), "core-tests-" + Guid.NewGuid().ToString("N")));
		return temp[temp.Count - 1];
	}

	public void Dispose()
	{
		foreach (string dir in temp)
			if (Directory.Exists(dir)) Directory.Delete(dir, true);
	}

	static string RepoAssets()
	{
		for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
			if (File.Exists(Path.Combine(dir.FullName, "src", "Assets", "StreamingAssets", "cfg", "main.xml")))
				return Path.Combine(dir.FullName, "src", "Assets");
		throw new DirectoryNotFoundException("src/Assets");
	}

	void ResetEngine(string dataPath)
	{
		Host.Reset();
		Application.dataPath = dataPath;
		Application.streamingAssetsPath = null;
		Application.persistentDataPath = Temp();
		new GameObject("LoadingRoot");
	}

	static bool TickUntil(Func<bool> done)
	{
		for (int i = 0; i < 400 && !done(); i++)
		{
			Host.Tick(0.05f);
			Thread.Sleep(2);
		}
		return done();
	}

	static ResourceManager NewResourceManager(AppConfig cfg, ILogger logger)
	{
		return new ResourceManager(logger, new LoadingScheduler(cfg, logger), cfg, new Profiler(logger));
	}

	[Fact]
	public void ShippedMainXml_IsReadThroughTheResourcePath_AndMissingFilesReachOnError()
	{
		ResetEngine(RepoAssets());
		var cfg = new AppConfig();
		ILogger logger = new UnityLogger();
		var resources = NewResourceManager(cfg, logger);
		var paths = new PathBuilder(false, true, cfg);

		IResource mainXml = resources.GetStreamXml(paths.GetMainXml(), false);
		bool ready = false;
		mainXml.OnReady += (s, e) => ready = true;
		mainXml.Load();
		Assert.True(TickUntil(() => ready));

		cfg.Read(mainXml);
		Assert.Equal("http://127.0.0.1:47100", cfg.AuthServerUrl);
		Assert.Equal(new[] { 1049, 1033 }, cfg.AvailableLanguages);
		Assert.Equal(1033, cfg.DefaultLanguage);
		Assert.Empty(cfg.GraphServers);
		Assert.True(cfg.UpdateRes);
		Assert.Equal("http://127.0.0.1:47100/update-sd/update-sd.xml?v=", paths.GetUpdateBundleXmlUrl());
		Assert.True(cfg.SentryEnabled);
		Assert.False(cfg.SosEnabled);
		Assert.Equal("http://127.0.0.1:47100/api/1/store/", new DSN(cfg.DsnUrl).SentryURI);

		IResource missing = resources.GetRawResource(Application.streamingAssetsPath + "/cfg/missing.xml", false);
		bool failed = false;
		missing.OnReady += (s, e) => Assert.Fail("a missing file is not ready");
		missing.OnError += (s, e) => failed = s == missing;
		missing.Load();
		Assert.True(TickUntil(() => failed));
		Assert.Null(missing.Bytes);
	}

	[Fact]
	public void SentryLogger_PostsWarningsAndLoggedErrorsToTheDsnSink()
	{
		using (var server = GameServer.StandInServer.Start(0))
		{
			string assets = Temp();
			Directory.CreateDirectory(Path.Combine(assets, "StreamingAssets", "cfg"));
			File.WriteAllText(Path.Combine(assets, "StreamingAssets", "cfg", "main.xml"),
				File.ReadAllText(Path.Combine(RepoAssets(), "StreamingAssets", "cfg", "main.xml")).Replace(":47100", ":" + server.Port));
			ResetEngine(assets);
			var cfg = new AppConfig();
			IResource mainXml = NewResourceManager(cfg, new UnityLogger()).GetStreamXml(new PathBuilder(false, true, cfg).GetMainXml(), false);
			mainXml.Load();
			Assert.True(TickUntil(() => mainXml.Xml != null));
			cfg.Read(mainXml);

			var sentry = new SentryLogger(cfg, new GameObject("Main"));
			sentry.Init();
			sentry.Send("debug is not sent");
			sentry.Send("low on energy", ErrorLevel.warning);
			Debug.LogError("boom");
			Assert.True(TickUntil(() => server.SentryReports.Count >= 2));

			Assert.All(server.SentryReports, r => Assert.Contains("sentry_key=public", r));
			var warning = Newtonsoft.Json.Linq.JObject.Parse(server.SentryReports[0].Split('\n', 2)[1]);
			Assert.Equal("low on energy", (string)warning["message"]);
			Assert.Equal("warning", (string)warning["level"]);
			var error = Newtonsoft.Json.Linq.JObject.Parse(server.SentryReports[1].Split('\n', 2)[1]);
			Assert.Equal("EXCEPTION: boom", (string)error["message"]);
			Assert.Equal("exception", (string)error["level"]);
		}
	}

	[Fact]
	public void LocalizationManager_TranslatesFromTheLngFile_AndTextControlShowsMissingKeysUnwrapped()
	{
		string assets = Temp();
		Directory.CreateDirectory(Path.Combine(assets, "StreamingAssets", "lng"));
		// play_button is text 4: 0x6A000004.
		File.WriteAllText(Path.Combine(assets, "StreamingAssets", "lng", "1033.xml"),
			"<?xml version=\"1.0\" encoding=\"utf-8\"?><root><t name=\"1778384900\">Play\\nnow</t></root>");
		ResetEngine(assets);
		var cfg = new AppConfig();
		ILogger logger = new UnityLogger();
		var loc = new LocalizationManager(logger, new PathBuilder(false, true, cfg), NewResourceManager(cfg, logger), cfg);

		loc.ReInit(1033);
		Assert.True(TickUntil(() => loc.Ready));
		Assert.Equal("Play\nnow", loc.Translate("PLAY_BUTTON"));
		Assert.Equal("!_no_such_key_!", loc.Translate("no_such_key"));
		Assert.Equal("Play\nnow", Translator.Translate("play_button"));

		var canvas = new GameObject("Canvas");
		TextControl Label(string text)
		{
			var go = new GameObject(text);
			go.transform.SetParent(canvas.transform);
			go.AddComponent<TextMeshProUGUI>().text = text;
			var control = go.AddComponent<TextControl>();
			control.ApplyLocalization(loc);
			return control;
		}
		Assert.Equal("Play\nnow", Label("play_button").GetComponent<TextMeshProUGUI>().text);
		TextControl missing = Label("no_such_key");
		Assert.Equal("no_such_key", missing.GetComponent<TextMeshProUGUI>().text);

		missing.OriginalText = "!_play_button_!";
		missing.ApplyLocalization(loc);
		Assert.Equal("Play\nnow", missing.GetComponent<TextMeshProUGUI>().text);
	}

	[Fact]
	public void ZipUtils_RoundTripsThroughZlib()
	{
		string text = "{\"level\":1,\"text\":\"" + new string('x', 3000) + "\"}";
		byte[] plain = Encoding.UTF8.GetBytes(text);

		byte[] zipped = ZipUtils.GetZipBytes(plain);
		Assert.True(zipped.Length < plain.Length);
		Assert.Equal(0x78, zipped[0]);
		Assert.Equal(plain, ZipUtils.GetUnZipBytes(zipped));
		Assert.Equal(plain, ZFile.UnZip(zipped));
		Assert.Equal(plain, ZFile.ZipByteDecompress(zipped));

		Assert.Equal(text, ZipUtils.GetUnZipBase64DecodeXorString(ZipUtils.GetBase64ZipXorString(text, "key"), "key"));
		Assert.Throws<ZStreamException>(() => ZipUtils.GetUnZipBytes(plain));
	}

	[Fact]
	public void TimerController_CountsDownInGameTime_AndEndsOnce()
	{
		ResetEngine(RepoAssets());
		var go = new GameObject("TimeText");
		var label = go.AddComponent<TextMeshProUGUI>();
		var timer = go.AddComponent<TimerController>();
		int ends = 0;
		timer.OnTimerEnd += () => ends++;

		timer.StartTimer(3661, "Ends in");
		Assert.Same(label, timer.TimerText);
		Assert.Equal("Ends in 01:01:01", label.text);
		Host.Tick(1.5f);
		Assert.Equal("Ends in 01:01:00", label.text);
		Host.Tick(3660f);
		Host.Tick(1f);
		Assert.Equal(1, ends);
		Assert.Equal("Ends in 00:00:00", label.text);
	}

	[Fact]
	public void LobbyMusic_PlaysTheThemeAskedFor_OnlyWhileMusicIsEnabled()
	{
		ResetEngine(RepoAssets());
		var cfg = new AppConfig();
		ILogger logger = new UnityLogger();
		var main = new GameObject("Main");
		var transport = main.AddComponent<ClientTransportManager>();
		var storage = new LocalDataStorage(new PathBuilder(false, true, cfg), cfg, NewResourceManager(cfg, logger), logger, main, transport, new FacebookSocialNetwork(cfg, logger));
		var player = main.AddComponent<PlayerPersistentData>();
		var login = new Login { music = false, user = new UserData { pets = new System.Collections.Generic.Dictionary<string, PetServerData>() } };
		player.Init(login, storage, new System.Collections.Generic.List<int>(), null, transport, false);

		var music = new GameObject("MusicRoot").AddComponent<LobbyMusicSourceController>();
		music.MainTheme = new AudioClip { name = "main" };
		music.WinTheme = new AudioClip { name = "win" };
		music.Init(player, true);
		AudioSource source = music.GetComponent<AudioSource>();
		music.PlayMainTheme();
		Assert.Same(music.MainTheme, source.clip);
		Assert.False(source.isPlaying);

		player.MusicEnable = true;
		Host.Tick(0.05f);
		Assert.True(source.isPlaying);
		music.PlayWinTheme();
		Assert.Same(music.WinTheme, source.clip);
		Assert.True(source.isPlaying && source.loop);

		player.MusicEnable = false;
		Host.Tick(0.05f);
		Assert.False(source.isPlaying);
		music.StopAll();
		player.MusicEnable = true;
		Host.Tick(0.05f);
		Assert.False(source.isPlaying);
	}
}
