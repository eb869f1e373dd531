/*
 * Checks two start-up services against real files. A raw resource for a file that does not exist
 * must report through OnError and never OnReady, and the localization manager must load a lng XML
 * file and translate from it. Each test resets the engine host, points the engine paths at its own
 * folders and waits on loading with Until. xUnit disposes the class after each test, which deletes
 * the Temp folders.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;
using static TestGame;

// The core that start-up runs through: the resource path's error branch (ResourceManager →
// AssetBundleLoader → WWW) and the localization's lng file.
[Collection("Engine")]
public class CoreTests : IDisposable
{
	readonly System.Collections.Generic.List<string> temp = new System.Collections.Generic.List<string>();

	/// <summary>A new folder name under the temp path, deleted with what is in it after the test.</summary>
	string Temp()
	{
		// Each call gives a unique path but creates no folder; the caller creates it or hands it
		// on.
		temp.Add(Path.Combine(Path.GetTempPath(), "core-tests-" + Guid.NewGuid().ToString("N")));
		return temp[temp.Count - 1];
	}

	public void Dispose()
	{
		foreach (string dir in temp)
			if (Directory.Exists(dir)) Directory.Delete(dir, true);
	}

	/// <summary>
	/// Walks up from the test binary's folder to the first one holding
	/// src/Assets/StreamingAssets/cfg/main.xml, and throws if no parent has it.
	/// </summary>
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
		// Cleared so that the StreamingAssets path is derived again from the new dataPath; setting
		// the persistent path also drops any PlayerPrefs loaded from the old one.
		Application.streamingAssetsPath = null;
		Application.persistentDataPath = Temp();
		new GameObject("LoadingRoot");
	}

	static ResourceManager NewResourceManager(AppConfig cfg, ILogger logger)
	{
		return new ResourceManager(logger, new LoadingScheduler(cfg, logger), cfg, new Profiler(logger));
	}

	[Fact]
	public void ResourcePath_AMissingFileReachesOnError()
	{
		ResetEngine(RepoAssets());
		var cfg = new AppConfig();
		var resources = NewResourceManager(cfg, new UnityLogger());

		IResource missing = resources.GetRawResource(Application.streamingAssetsPath + "/cfg/missing.xml", false);
		bool failed = false;
		missing.OnReady += (s, e) => Assert.Fail("a missing file is not ready");
		missing.OnError += (s, e) => failed = s == missing;
		missing.Load();
		Assert.True(Until(() => failed));
		Assert.Null(missing.Bytes);
	}

	[Fact]
	public void LocalizationManager_TranslatesFromTheLngFile_AndWrapsAMissingKey()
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
		Assert.True(Until(() => loc.Ready));
		// The file holds a backslash and an n, which Translate turns into a real newline; the
		// upper-case key finds the same entry, and a key with no entry comes back wrapped in !_
		// and _!.
		Assert.Equal("Play\nnow", loc.Translate("PLAY_BUTTON"));
		Assert.Equal("!_no_such_key_!", loc.Translate("no_such_key"));
	}
}
