using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using GameServer;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The game as a test starts it: the stand-in server on a free port, the game's own copy of
/// StreamingAssets whose main.xml points at it, a fresh persistentDataPath, and the start
/// (example/FirstScene) run through the player loop. The GuiLobby scene is engine data, so Boot
/// builds its nodes as the scene loads (Host.SceneLoaded): the base lobby tree below plus the
/// trees a test passes, written as an indented spec (see Build).
/// </summary>
sealed class TestGame : IDisposable
{
	public readonly StandInServer Server;
	readonly string dir = Path.Combine(Path.GetTempPath(), "test-game-" + Guid.NewGuid().ToString("N"));
	public StartGameManager Start;

	public TestGame(string minVersion = null)
	{
		Server = StandInServer.Start(0, minVersion);
		Application.streamingAssetsPath = null;
		FirstScene.SetPaths(FirstScene.FindRoot(), Path.Combine(dir, "persistent"));
		string assets = Path.Combine(dir, "StreamingAssets");
		foreach (string file in Directory.GetFiles(Application.streamingAssetsPath, "*", SearchOption.AllDirectories))
		{
			string to = Path.Combine(assets, Path.GetRelativePath(Application.streamingAssetsPath, file));
			Directory.CreateDirectory(Path.GetDirectoryName(to));
			File.Copy(file, to);
		}
		string mainXml = Path.Combine(assets, "cfg", "main.xml");
		File.WriteAllText(mainXml, File.ReadAllText(mainXml).Replace("127.0.0.1:47100", "127.0.0.1:" + Server.Port));
		Application.streamingAssetsPath = assets;
		Host.Reset();
		FB.LogOut();
	}

	/// <summary>
	/// Builds the first scene and runs the player loop until the condition holds (30 s at most).
	/// The GuiLobby scene gets the base lobby tree and the given trees, a level scene the nodes of
	/// LevelScene. A second Boot is a new start of the app on the same data (the engine is reset
	/// first; PlayerPrefs stay saved).
	/// </summary>
	public void Boot(Func<bool> until, params string[] trees)
	{
		if (Start != null)
			Host.Reset();
		Host.SceneLoaded += root =>
		{
			if (root.name.StartsWith("match3background_"))
				Build(root, LevelScene);
			if (root.name != "GuiLobby") return;
			Build(root, BaseLobby);
			foreach (string tree in trees) Build(root, tree);
			Build(root, BaseFrames);
		};
		Start = FirstScene.Build();
		Assert.True(Host.Run(0, 30, until), "the boot did not get there");
	}

	/// <summary>Boots to the shown lobby (FormManager Ready, LobbySelectLevelForm open) without exceptions.</summary>
	public void Boot(params string[] trees)
	{
		Boot(() => Forms != null && Forms.IsReady("GuiLobby") && Form(FormType.LobbySelectLevelForm).IsOpen, trees);
		Assert.Empty(Host.Exceptions);
	}

	/// <summary>
	/// A new game booted to the lobby with a saved profile at the given level (the levels below it
	/// completed), the daily bonus taken today and no energy due for an hour, so a player past the
	/// tutorial (level 11 on) sees the level map alone; more may change the profile further.
	/// </summary>
	public static TestGame AtLevel(int level, int levelMin = 0, int energy = 50, Action<Login> more = null, params string[] trees)
	{
		var game = new TestGame();
		Login p = game.Prototype();
		p.user.levelCurrent = p.user.levelMax = level;
		p.user.levelMin = levelMin;
		p.user.energyCurrent = energy;
		p.user.energyTime = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 3600;
		p.user.lastBonusId = 0;
		p.lastBonusTime = DateTime.Now;
		more?.Invoke(p);
		game.SaveProfile(p);
		try
		{
			game.Boot(trees);
		}
		catch
		{
			game.Dispose();
			throw;
		}
		return game;
	}

	public PlayerPersistentData Player { get { return Start.GetComponent<PlayerPersistentData>(); } }

	public ClientTransportManager Transport { get { return Start.GetComponent<ClientTransportManager>(); } }

	public FormManager Forms { get { return (FormManager)Field(Start, "formManager"); } }

	public Match3Manager Match3 { get { return (Match3Manager)Field(Forms, "match3Manager"); } }

	/// <summary>The game's manager of the given kind (TutorialManager, LevelManager ...).</summary>
	public T Manager<T>() where T : IGameManager
	{
		return ((List<IGameManager>)Field(Start, "managers")).OfType<T>().Single();
	}

	public GuiForm Form(FormType type) { return Forms.Get(type); }

	/// <summary>The form on top of FormManager's stack (LobbyTopForm, which stays under the others, skipped).</summary>
	public FormType Top { get { return Forms.GetUpperForm(new[] { FormType.LobbyTopForm }); } }

	public static object Field(object o, string name)
	{
		for (Type t = o.GetType(); t != null; t = t.BaseType)
		{
			FieldInfo f = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
			if (f != null) return f.GetValue(o);
		}
		throw new MissingFieldException(o.GetType().Name, name);
	}

	/// <summary>
	/// The node reached by names in turn, each the first of that name below the previous one (the
	/// first below the GuiLobby root); e.g. Node("LobbySelectLevelForm", "LevelHolder3", "LevelButton").
	/// </summary>
	public Transform Node(params string[] names)
	{
		return Node(GameObject.Find("GuiLobby").transform, names);
	}

	/// <summary>As Node(names), starting below the given node.</summary>
	public Transform Node(Transform from, params string[] names)
	{
		Transform t = from;
		foreach (string name in names)
		{
			t = Utils3D.FindTransformByName(t, name);
			Assert.True(t != null, "no node " + string.Join("/", names));
		}
		return t;
	}

	/// <summary>Clicks the Button at that node, as a player can: it must be shown and interactable.</summary>
	public void Click(params string[] names) { Click(Node(names)); }

	public void Click(Transform node)
	{
		Button button = node.GetComponent<Button>();
		Assert.True(button != null && button.gameObject.activeInHierarchy && button.interactable, node.name + " can't be clicked");
		button.onClick.Invoke();
	}

	/// <summary>Presses and releases a key over two frames (GetKeyDown holds in the first).</summary>
	public void Press(KeyCode key)
	{
		Input.SetKey(key, true);
		Host.Tick();
		Input.SetKey(key, false);
		Host.Tick();
	}

	/// <summary>Runs the given number of frames.</summary>
	public void Frames(int count = 1)
	{
		for (int i = 0; i < count; i++) Host.Tick();
	}

	/// <summary>Runs frames of a fixed length until the condition holds or the seconds (real time) have passed.</summary>
	public static bool Until(Func<bool> done, float step = 0.05f, double seconds = 30)
	{
		var clock = System.Diagnostics.Stopwatch.StartNew();
		while (!done())
		{
			if (clock.Elapsed.TotalSeconds > seconds) return false;
			Host.Tick(step);
			System.Threading.Thread.Sleep(1);
		}
		return true;
	}

	/// <summary>What the game writes to the console (its log) while the action runs.</summary>
	public static string Logged(Action action)
	{
		var log = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(log);
		try { action(); }
		finally { Console.SetOut(console); }
		return log.ToString();
	}

	/// <summary>The text of the label at that node.</summary>
	public static string Text(Transform node) { return node.GetComponent<TMPro.TMP_Text>().text; }

	/// <summary>The shipped new-user profile, as LocalDataStorage reads it.</summary>
	public Login Prototype()
	{
		byte[] data = Utils.Decrypt(File.ReadAllBytes(Path.Combine(Application.streamingAssetsPath, "cfg", "user_prototype.json")));
		return JsonConvert.DeserializeObject<Login>(Encoding.UTF8.GetString(data));
	}

	/// <summary>A profile saved by an earlier session, where LocalDataStorage keeps it.</summary>
	public void SaveProfile(Login login)
	{
		PlayerPrefs.SetString("player_prefs_sec", Utils.DecryptBase64(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(login))));
		PlayerPrefs.Save();
	}

	public static Login SavedProfile()
	{
		return JsonConvert.DeserializeObject<Login>(Encoding.UTF8.GetString(Utils.EncryptBase64(PlayerPrefs.GetString("player_prefs_sec"))));
	}

	public void Dispose()
	{
		Host.Reset();
		FB.LogOut();
		Server.Dispose();
		Application.streamingAssetsPath = null;
		Directory.Delete(dir, true);
	}

	// ---- the GuiLobby scene's nodes ----------------------------------------------------------

	/// <summary>
	/// The lobby every test gets: what ShowLobbyForms shows (the level map, the top bar, the
	/// tutorial overlay a player below level 11 gets, the discount offer), the message box the
	/// lobby's back key asks with, and the daily bonus that the level map's Show asks for.
	/// </summary>
	public const string BaseLobby = @"
LobbySelectLevelForm
  BackHolder
  LeftButton: Button
  RightButton: Button
  RltBtnPanel: ScaleControlEffect
    RouletteBtn: Button
    RouletteActiveImage: Image
    Wheel: RotateControlEffect
  MinigameButton: Button
  NestButton: Button
    highlightImage: Image, FadeSpriteEffect
  DiscountButton: Button
    timerText: TextMeshProUGUI, TimerController
  FriendsPanel
    ScrollView: ScrollRect
      Panel: GridLayoutGroup
  FbButton: Button
LobbyTopForm
  buyEnergyButton: Button
  buyDiamondsButton: Button
  settingsButton: Button
  energyText: TextMeshProUGUI
  energyTimer: TextMeshProUGUI
  moneyGoldCountText: TextMeshProUGUI
  moneyStoneCountText: TextMeshProUGUI
  diamondCountText: TextMeshProUGUI
  moneyGoldIcon: Image
  moneyStoneIcon: Image
  diamondIcon: Image
TutorialForm
  content: ScaleControlEffect
    storyTellerImage: Image
    topImage: Image
    topText: TextMeshProUGUI
    bottomText: TextMeshProUGUI
    imageContainer
      checkersBg: Image
      handImage: Image
      Panel: GridLayoutGroup
    nextButton: Button
      glowImage: Image, FadeSpriteEffect
MessageBox: FadeSpriteEffect
  Content: ScaleControlEffect
    messageText: TextMeshProUGUI
    OkButton: Button
      okButtonText: TextMeshProUGUI
    CancelButton: Button
      cancelButtonText: TextMeshProUGUI
DailyBonusForm: FadeSpriteEffect
  Content: MoveControlEffect
    ArrowsProgressBarHolder
    Day1
    Day2
    Day3
    Day4
    Day5
    Day6
    Day7
    TakeButton: Button
      PrizeIcon: Image
      PrizeCount: TextMeshProUGUI
      highlightImage: Image, FadeSpriteEffect
    CancelButton: Button
DiscountForm: FadeSpriteEffect
  Content: MoveControlEffect
    Titleimage: Image, UrlImageLoader
    TitleText: TextMeshProUGUI
    BuyNowButton: Button
    CancelButton: Button
";

	/// <summary>The frame templates under FrameRoot that FormManager.GetFrame clones, shared by the forms.</summary>
	public const string BaseFrames = @"
FrameRoot
  MiniGamePrizeFrame: FadeSpriteEffect, MoveControlEffect, ScaleControlEffect
    image: Image
    text: TextMeshProUGUI, RollTextEffect
  SelectLevelFrame
    LevelButton: Button, ScaleControlEffect
      completeImage: Image
      newLevelImage: Image
      lockedImage: Image
      friendLockImage: Image
      highlightImage: Image, FadeSpriteEffect
    questImage: Image
    LevelText: TextMeshProUGUI
    FriendFramePanel: GridLayoutGroup
  FriendFrame
    CrossImage: Image
    FriendImage: Image, UrlImageLoader
    AddFriend: Button
    FriendRating: TextMeshProUGUI
    FriendLevel: TextMeshProUGUI
  BoardElementFrame: FadeSpriteEffect, MoveControlEffect, ScaleControlEffect, AudioSource
    Icon: Image
    OverlayIcon: SpriteRenderer
    IconWallTop: Image
    IconWallLeft: Image
    FreezeIcon: Image
    CountText: Text
  DailyBonusFrame
    PrizeIcon: Image
    PrizeCount: TextMeshProUGUI
    DayNumText: TextMeshProUGUI
    DayNumTextRecieved: TextMeshProUGUI
  MessageFrame
    Panel: Animator
    Win
      Text: TextMeshProUGUI
    Combo1
      Text: TextMeshProUGUI
    Combo2
      Text: TextMeshProUGUI
    Combo3
      Text: TextMeshProUGUI
    Сompliment1
      Text: TextMeshProUGUI
    Сompliment2
      Text: TextMeshProUGUI
    Сompliment3
      Text: TextMeshProUGUI
    Сompliment4
      Text: TextMeshProUGUI
  ResultLevelFrame
    Icon: Image
    CountText: TextMeshProUGUI, RollTextEffect
    backgroundWin
    backgroundLose
  ArrowsProgressBarFrame
    Arrow1
      Filling: Image
      Done: Image
    Arrow2
      Filling: Image
      Done: Image
    Arrow3
      Filling: Image
      Done: Image
    Arrow4
      Filling: Image
      Done: Image
    Arrow5
      Filling: Image
      Done: Image
    Arrow6
      Filling: Image
      Done: Image
    Arrow7
      Filling: Image
      Done: Image
";

	/// <summary>A level scene's nodes (match3background_N) that LevelAnimManager.ReadObjects reads.</summary>
	public const string LevelScene = @"
objectsPool
clouds
  cloud0
  cloud1
mountains
  mountain0
  mountain1
groundTilePool
  groundTile0
    boss_holder
  groundTile1
    boss_holder
  groundTile2
    boss_holder
  groundTile3
    boss_holder
";

	static Dictionary<string, Type> componentTypes;

	/// <summary>
	/// Builds a node tree under root from a spec: one node a line, two spaces of indent per level,
	/// "Name" or "Name: Component, Component" (types by name from the engine stand-in or the game).
	/// An AudioSource holds a blank clip named after its node.
	/// A node whose parent already has a child of that name is that child (trees merge).
	/// </summary>
	public static void Build(GameObject root, string spec)
	{
		if (componentTypes == null)
			componentTypes = typeof(GameObject).Assembly.GetTypes().Concat(typeof(FormManager).Assembly.GetTypes())
				.Where(t => typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)
				.GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.Single());
		var parents = new List<Transform> { root.transform };
		foreach (string line in spec.Split('\n'))
		{
			if (line.Trim().Length == 0) continue;
			int level = (line.Length - line.TrimStart(' ').Length) / 2;
			string[] parts = line.Trim().Split(':');
			Transform parent = parents[level];
			Transform node = null;
			foreach (Transform child in parent)
				if (child.name == parts[0]) node = child;
			if (node == null)
			{
				node = new GameObject(parts[0]).transform;
				node.SetParent(parent, false);
			}
			if (parts.Length > 1)
				foreach (string type in parts[1].Split(',').Select(s => s.Trim()))
				{
					Component c = node.gameObject.AddComponent(componentTypes[type]);
					// A scene's sound is the clip set on its AudioSource: a blank one named after the node.
					if (c is AudioSource audio) audio.clip = new AudioClip { name = node.name };
				}
			parents.RemoveRange(level + 1, parents.Count - level - 1);
			parents.Add(node);
		}
	}
}
