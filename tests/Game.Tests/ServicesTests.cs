using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using LocalPush;
using UnityEngine;
using Xunit;

// Purchases, Facebook, analytics and local pushes, joined as StartGameManager joins them, against
// the stand-in game server.
[Collection("Engine")]
public class ServicesTests
{
	class ListLogger : ILogger
	{
		public readonly List<string> Lines = new List<string>();
		public override void Init() { }
		public override void Send(string message) { Lines.Add(message); }
		public override void Send(string message, ErrorLevel logPriority) { Lines.Add(message); }
		public override void Send(string title, string message, ErrorLevel logPriority = ErrorLevel.debug) { Lines.Add(title + " " + message); }
		public override void AddExtra(string title, string value) { }
		public override void AddTag(string title, string value) { }
	}

	class ThrowingAnalytics : IAnalyticsSystem
	{
		public void TutorialEventSend(TutorialAnalyticsParams tutorialEven) { throw new InvalidOperationException(); }
		public void UserLevelUpSend(int level, Dictionary<string, int> values) { throw new InvalidOperationException(); }
		public void AccrualResourcesSend(string currencyName, int amount, ResourcesAccuralType accrualType) { throw new InvalidOperationException(); }
		public void InAppPurchase(ConsumptionResourcesData data) { throw new InvalidOperationException(); }
		public void RealPaymentSend(string paymentId, float inAppPrice, string inAppName, string inAppCurrencyISOCode) { throw new InvalidOperationException(); }
		public void CustomEventSend(CustomEventData data) { throw new InvalidOperationException(); }
	}

	readonly ListLogger logger = new ListLogger();

	AppConfig cfg;
	GameObject main;
	ClientTransportManager transport;
	FacebookSocialNetwork facebook;
	LocalDataStorage storage;

	static string RepoAssets()
	{
		for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
			if (File.Exists(Path.Combine(dir.FullName, "src", "Assets", "StreamingAssets", "cfg", "main.xml")))
				return Path.Combine(dir.FullName, "src", "Assets");
		throw new DirectoryNotFoundException("src/Assets");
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

	ResourceManager NewResourceManager()
	{
		return new ResourceManager(logger, new LoadingScheduler(cfg, logger), cfg, new Profiler(logger));
	}

	/// <summary>
	/// A fresh engine on the shipped data, the config read from main.xml pointing at server, and
	/// the objects StartGameManager makes before the profile is read.
	/// </summary>
	void Boot(GameServer.StandInServer server)
	{
		string assets = Path.Combine(Path.GetTempPath(), "services-tests-" + Guid.NewGuid().ToString("N"));
		string cfgDir = Path.Combine(assets, "StreamingAssets", "cfg");
		Directory.CreateDirectory(cfgDir);
		foreach (string file in Directory.GetFiles(Path.Combine(RepoAssets(), "StreamingAssets", "cfg")))
			File.Copy(file, Path.Combine(cfgDir, Path.GetFileName(file)));
		string mainXml = Path.Combine(cfgDir, "main.xml");
		File.WriteAllText(mainXml, File.ReadAllText(mainXml).Replace(":47100", ":" + (server != null ? server.Port : 1)));

		Host.Reset();
		Application.dataPath = assets;
		Application.streamingAssetsPath = null;
		Application.persistentDataPath = Path.Combine(assets, "persistent");
		new GameObject("LoadingRoot");
		cfg = new AppConfig();
		var paths = new PathBuilder(false, true, cfg);
		var resources = NewResourceManager();
		IResource config = resources.GetStreamXml(paths.GetMainXml(), false);
		config.Load();
		Assert.True(TickUntil(() => config.Xml != null));
		cfg.Read(config);

		main = new GameObject("StartGameManager");
		transport = main.AddComponent<ClientTransportManager>();
		facebook = new FacebookSocialNetwork(cfg, logger);
		storage = new LocalDataStorage(paths, cfg, resources, logger, main, transport, facebook);
	}

	PlayerPersistentData ReadProfile()
	{
		bool read = false;
		storage.ReadComplete += (s, e) => read = true;
		storage.Read();
		Assert.True(TickUntil(() => read));
		return storage.GetPlayerPersistentData();
	}

	InAppPurchaseManager NewInApp(out AndroidPayWebRequest store, GameAnalyticsManager analytics)
	{
		store = main.AddComponent<AndroidPayWebRequest>();
		store.Init(logger, cfg);
		return new InAppPurchaseManager(store, logger, transport, analytics);
	}

	[Fact]
	public void PPointsReply_FillsTheSixGemPacks_TheEnergyAndMovesItems_AndInitData()
	{
		using (var server = GameServer.StandInServer.Start(0))
		{
			Boot(server);
			AndroidPayWebRequest store;
			var inApp = NewInApp(out store, null);
			transport.StartAuth(logger, cfg, "ppoints-player");
			Assert.True(TickUntil(() => transport.isOnline));

			transport.SendCommand("ppoints", cfg.PaymentName, "");
			Assert.True(TickUntil(() => server.Commands.Count(c => c.Key == "ppoints") == 1));
			TickUntil(() => logger.Lines.Any(l => l.Contains("ppoints error")));
			Assert.False(inApp.InitData);

			transport.SendCommand("ppoints", cfg.PaymentName, cfg.Currency);
			Assert.True(TickUntil(() => inApp.InitData));
			Assert.Equal(8, inApp.PointsData.pointsList.Count);
			for (int i = 0; i < 6; i++)
				Assert.Equal("diamonds_" + (i + 1), inApp.GetDiamondsPackSku(i));
			Assert.Equal(1114376, inApp.PayItemEnergy.pointId);
			Assert.Equal("0.99 USD", inApp.PayItemEnergy.pointCurrency);
			Assert.Equal(1114375, inApp.PayItemMoves.pointId);
		}
	}

	[Fact]
	public void GemPackBuy_IsCreditedAndReported_OnlyWhenTheStoreAnswersPaid()
	{
		using (var server = GameServer.StandInServer.Start(0))
		{
			Boot(server);
			PlayerPersistentData player = ReadProfile();
			var analytics = new GameAnalyticsManager(cfg, new List<IAnalyticsSystem> { new DevToDevAnalytics(player.LocalUID, logger) }, logger);
			AndroidPayWebRequest store;
			var inApp = NewInApp(out store, analytics);
			inApp.OnPurchaseSucceededUnverifiedExt += player.OnPurchaseSucceededExt;
			var succeeded = new List<string>();
			inApp.OnPurchaseSucceededUnverified += succeeded.Add;
			storage.AttachServer();
			Assert.True(TickUntil(() => inApp.InitData && player.HasServerRecord));

			PayItem pack = inApp.PointsData.pointsList[2];
			int diamonds = player.DiamondCount;
			inApp.Buy(inApp.GetDiamondsPackSku(2), player.LoginId, pack.pointId);
			TickUntil(() => logger.Lines.Any(l => l.Contains("not paid")));
			Assert.Equal(diamonds, player.DiamondCount);
			Assert.Empty(succeeded);

			store.AnswerPaidForTests();
			inApp.Buy(inApp.GetDiamondsPackSku(2), player.LoginId, pack.pointId);
			Assert.True(TickUntil(() => succeeded.Count > 0));
			Assert.Equal(diamonds + pack.pointSumm, player.DiamondCount);
			Assert.Equal(new[] { "diamonds_3" }, succeeded);
			Assert.Single(logger.Lines, l => l.Contains("real payment") && l.Contains("diamonds_3") && l.Contains("USD"));
		}
	}

	[Fact]
	public void FacebookLogin_OfANewExtUidSavesItAndGives25Diamonds_TheSameAgainOnlyFetchesFriends()
	{
		using (var server = GameServer.StandInServer.Start(0))
		{
			Boot(server);
			PlayerPersistentData player = ReadProfile();
			storage.AttachServer();
			Assert.True(TickUntil(() => player.HasServerRecord));
			Assert.False(player.HasFbAuth);
			int diamonds = player.DiamondCount;

			facebook.Login();
			Assert.Equal("100000000000001", player.ExtUID);
			Assert.Equal(diamonds + 25, player.DiamondCount);
			string saved = Encoding.UTF8.GetString(Utils.EncryptBase64(PlayerPrefs.GetString("player_prefs_sec")));
			Assert.Contains("\"extUid\":\"100000000000001\"", saved);
			Assert.Null(player.GetFriends());

			facebook.Login();
			Assert.Equal(diamonds + 25, player.DiamondCount);
			Assert.Equal(new[] { "100000000000001", "100000000000002", "100000000000003" }, player.GetFriends().Select(f => f.uid));
			Assert.Equal("Player One", player.GetFriends()[0].Name);
		}
	}

	[Fact]
	public void CustomEvent_ReachesEveryAnalyticsSystem_EvenAfterOneThrows()
	{
		Boot(null);
		var sollerex = main.AddComponent<SollerexProxyAnalytics>();
		sollerex.Init(cfg, logger, "uid-1", false);
		var systems = new List<IAnalyticsSystem> { new ThrowingAnalytics(), sollerex, new DevToDevAnalytics("uid-1", logger) };
		var analytics = new GameAnalyticsManager(cfg, systems, logger);

		analytics.CustomEventSend(new RateUsData { RateUsSuccess = true });

		Assert.Single(logger.Lines, l => l.StartsWith("Analytics CustomEventSend failed in ThrowingAnalytics"));
		Assert.Single(logger.Lines, l => l.StartsWith("SollerexProxy [uid-1]: custom event RateUsData {\"RateUsSuccess\":true}"));
		Assert.Single(logger.Lines, l => l.StartsWith("DevToDev [uid-1]: custom event RateUsData {\"RateUsSuccess\":true}"));
	}

	[Fact]
	public void PushController_SchedulesEnergyBonusAndReturnPushes_AndNothingWhileNotificationsAreOff()
	{
		Boot(null);
		var player = main.AddComponent<PlayerPersistentData>();
		long now = CommonConvertUtils.GetEpochTimeSec();
		var login = new Login
		{
			notification = true,
			lastBonusTime = DateTime.Now,
			user = new UserData { pets = new Dictionary<string, PetServerData>(), energyCurrent = 97, energyMax = 100, energyTime = now + 120, lastBonusId = 0 }
		};
		player.Init(login, storage, new List<int>(), null, transport, false);
		var loc = new LocalizationManager(logger, new PathBuilder(false, true, cfg), NewResourceManager(), cfg);
		var manager = main.AddComponent<LocalPushManager>();
		var controller = main.AddComponent<LocalPushController>();

		controller.Init(manager, loc, player, null, logger);

		Assert.Equal(new[] { "notify_energy", "notify_daily_reward", "notify_retention" }.Select(loc.Translate), manager.Scheduled.Select(p => p.AlertBody));
		Assert.All(manager.Scheduled, p => Assert.Equal(loc.Translate("push_title"), p.AlertAction));
		Assert.InRange((manager.Scheduled[0].FireDate - DateTime.Now).TotalSeconds, 120 + 2 * 600 - 5, 120 + 2 * 600);
		Assert.Equal(DateTime.Today.AddDays(1), manager.Scheduled[1].FireDate);

		player.NotificationEnable = false;
		Host.SendApplicationPause(true);
		Assert.Empty(manager.Scheduled);
	}
}
