using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LocalPush;
using UnityEngine;
using Xunit;

// Purchases, Facebook, analytics and local pushes in the booted game (TestGame), against the
// stand-in game server.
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

	static InAppPurchaseManager InApp(TestGame game) { return (InAppPurchaseManager)TestGame.Field(game.Forms, "inApp"); }

	/// <summary>The lines the game's logger writes from now on (a backend added to its CommonLogger).</summary>
	static List<string> Log(TestGame game)
	{
		var log = new ListLogger();
		((List<ILogger>)TestGame.Field(TestGame.Field(game.Start, "logger"), "loggers")).Add(log);
		return log.Lines;
	}

	[Fact]
	public void PPointsReply_FillsTheSixGemPacks_TheEnergyAndMovesItems_AndInitData()
	{
		using (var game = new TestGame())
		{
			// With no currency in the config the server answers the start's ppoints with an error.
			string mainXml = Path.Combine(Application.streamingAssetsPath, "cfg", "main.xml");
			string config = File.ReadAllText(mainXml);
			File.WriteAllText(mainXml, config.Replace("<Currency>USD</Currency>", "<Currency></Currency>"));
			game.Boot();
			Assert.True(Host.Run(0, 20, () => game.Server.SentryReports.Any(r => r.Contains("ppoints error"))));
			Assert.False(InApp(game).InitData);
			Application.Quit();

			File.WriteAllText(mainXml, config);
			game.Boot();
			InAppPurchaseManager inApp = InApp(game);
			Assert.True(Host.Run(0, 20, () => inApp.InitData));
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
		using (var game = new TestGame())
		{
			game.Boot();
			PlayerPersistentData player = game.Player;
			InAppPurchaseManager inApp = InApp(game);
			var store = game.Start.GetComponent<AndroidPayWebRequest>();
			List<string> log = Log(game);
			var succeeded = new List<string>();
			inApp.OnPurchaseSucceededUnverified += succeeded.Add;
			Assert.True(Host.Run(0, 20, () => inApp.InitData && player.HasServerRecord));

			PayItem pack = inApp.PointsData.pointsList[2];
			int diamonds = player.DiamondCount;
			inApp.Buy(inApp.GetDiamondsPackSku(2), player.LoginId, pack.pointId);
			Assert.True(Host.Run(0, 5, () => log.Any(l => l.Contains("not paid"))));
			Assert.Equal(diamonds, player.DiamondCount);
			Assert.Empty(succeeded);

			store.AnswerPaidForTests();
			inApp.Buy(inApp.GetDiamondsPackSku(2), player.LoginId, pack.pointId);
			Assert.True(Host.Run(0, 5, () => succeeded.Count > 0));
			Assert.Equal(diamonds + pack.pointSumm, player.DiamondCount);
			Assert.Equal(new[] { "diamonds_3" }, succeeded);
			// One report to each analytics system the config enables.
			Assert.Equal(new[] { "SollerexProxy", "DevToDev" }, log.Where(l => l.Contains("real payment") && l.Contains("diamonds_3") && l.Contains("USD")).Select(l => l.Split(' ')[0]));
			Assert.Empty(Host.Exceptions);
		}
	}

	[Fact]
	public void FacebookLogin_OfANewExtUidSavesItAndGives25Diamonds_TheSameAgainOnlyFetchesFriends()
	{
		using (var game = new TestGame())
		{
			game.Boot();
			PlayerPersistentData player = game.Player;
			var facebook = (FacebookSocialNetwork)TestGame.Field(game.Start, "facebook");
			Assert.True(Host.Run(0, 20, () => player.HasServerRecord));
			Assert.False(player.HasFbAuth);
			int diamonds = player.DiamondCount;

			facebook.Login();
			Assert.Equal("100000000000001", player.ExtUID);
			Assert.Equal(diamonds + 25, player.DiamondCount);
			Assert.Equal("100000000000001", TestGame.SavedProfile().extUid);
			Assert.Null(player.GetFriends());

			facebook.Login();
			Assert.Equal(diamonds + 25, player.DiamondCount);
			Assert.Equal(new[] { "100000000000001", "100000000000002", "100000000000003" }, player.GetFriends().Select(f => f.uid));
			Assert.Equal("Player One", player.GetFriends()[0].Name);
		}
	}

	[Fact]
	public void PushController_SchedulesEnergyBonusAndReturnPushes_AndNothingWhileNotificationsAreOff()
	{
		long refill = CommonConvertUtils.GetEpochTimeSec() + 120;
		using (var game = TestGame.AtLevel(11, energy: 97, more: p => { p.notification = true; p.user.energyMax = 100; p.user.energyTime = refill; }))
		{
			var loc = (LocalizationManager)TestGame.Field(game.Start, "localizationManager");
			var manager = game.Start.GetComponent<LocalPushManager>();

			Assert.Equal(new[] { "notify_energy", "notify_daily_reward", "notify_retention" }.Select(loc.Translate), manager.Scheduled.Select(p => p.AlertBody));
			Assert.All(manager.Scheduled, p => Assert.Equal(loc.Translate("push_title"), p.AlertAction));
			DateTime full = DateTimeOffset.FromUnixTimeSeconds(refill + 2 * 600).LocalDateTime;
			Assert.InRange((manager.Scheduled[0].FireDate - full).TotalSeconds, -2, 2);
			Assert.Equal(DateTime.Today.AddDays(1), manager.Scheduled[1].FireDate);

			// The next language load sets up the pushes again (StartGameManager): with notifications off
			// the earlier ones are cancelled and none is scheduled.
			game.Player.NotificationEnable = false;
			loc.ReInit(1049);
			Assert.True(Host.Run(0, 10, () => loc.Ready));
			Assert.Empty(manager.Scheduled);
		}
	}
}
