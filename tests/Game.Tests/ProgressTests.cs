using System;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using static TestGame;

// The player's progress through the real forms as FormManager builds them from the GuiLobby nodes
// (the gem shop's below, the others' where their tests keep them): a level's end (ResultLevelForm),
// a friends-gated level (BlockLevelForm), energy (BuyEnergyForm) and the gem shop with its
// discount offer (BuyDiamondForm, DiscountForm).
[Collection("Engine")]
public class ProgressTests
{
	public const string BuyDiamondForm = @"
BuyDiamondForm: FadeSpriteEffect
  Content: MoveControlEffect
    diamondCount: TextMeshProUGUI
    TimeText: TextMeshProUGUI, TimerController
    CancelButton: Button
    DiamondShopPanel: GridLayoutGroup
FrameRoot
  DiamondPackFrame
    PackImage: Image
    diamondCount: TextMeshProUGUI
    bonusCount: TextMeshProUGUI
    PriceOffer: Image
      offerText: TextMeshProUGUI
    BuyButton: Button
      buyButtonText: TextMeshProUGUI
";

	static long Now() { return CommonConvertUtils.GetEpochTimeSec(); }

	/// <summary>The store stand-in the game buys through (StartGameManager adds it to itself).</summary>
	static AndroidPayWebRequest Store(TestGame game) { return game.Start.GetComponent<AndroidPayWebRequest>(); }

	/// <summary>Runs the game until the point list (ppoints) has come.</summary>
	static void AwaitPoints(TestGame game)
	{
		Assert.True(Host.Run(0, 10, () => ((InAppPurchaseManager)TestGame.Field(game.Forms, "inApp")).InitData), "no point list");
	}

	[Fact]
	public void LevelEnd_ResultForm_AddsTheCollectedCurrencies_RaisesTheLevel_GivesKeys_MovesGameDifficult()
	{
		using (var game = TestGame.AtLevel(5, more: p => p.user.gameDifficult = 9, trees: new[] { Match3Tests.ResultTree, PetsAndPrizesTests.MiniGameForm }))
		{
			PlayerPersistentData player = game.Player;

			// What LocationForm does at a level's end: the board's collected prizes, then FinishLevel.
			Action<bool, int, int, int, int> end = (win, level, gold, platina, diamonds) =>
			{
				player.GameResultData = new PlayerPersistentData.GameResult { collectedGold = gold, collectedPlatina = platina, collectedDiamonds = diamonds };
				game.Forms.FinishLevel(win, level, 0, 3, 0, DateTime.Now);
				Assert.Equal(FormType.ResultLevelForm, game.Top);
			};
			Func<int[]> money = () => new[] { player.MoneyGoldCount, player.MoneyPlatinaCount, player.DiamondCount, player.KeysCount };

			// Level 5 won: the prizes are added, the level's key with them; the prize frames count up.
			end(true, 5, 100, 5, 2);
			Assert.Equal(new[] { 600, 25, 12, 4 }, money());
			Assert.Equal(6, player.CurrentLevel);
			Assert.Equal(10, player.GameDifficult);
			for (int i = 0; i < 20; i++) Host.Tick(0.25f);
			Transform prizes = game.Node("ResultLevelForm", "PrizePanel");
			Assert.Equal(new[] { "100", "5", "2", "1" }, Enumerable.Range(0, prizes.childCount).Select(i => Text(Utils3D.FindTransformByName(prizes.GetChild(i), "CountText"))));
			// A key won leads to the mini game.
			game.Click("ResultLevelForm", "BackToMapButton");
			Assert.Equal(FormType.MinigameForm, game.Top);

			// Level 6: no key; GameDifficult stays at its top, 10. Back to the map.
			end(true, 6, 0, 0, 0);
			Assert.Equal(new[] { 600, 25, 12, 4 }, money());
			Assert.Equal(7, player.CurrentLevel);
			Assert.Equal(10, player.GameDifficult);
			game.Click("ResultLevelForm", "BackToMapButton");
			Assert.Equal(FormType.LobbySelectLevelForm, game.Forms.GetUpperForm(new[] { FormType.LobbyTopForm, FormType.TutorialForm }));

			// Levels over 6 give three keys; a replayed older level only its prizes.
			end(true, 7, 0, 0, 0);
			Assert.Equal(new[] { 600, 25, 12, 7 }, money());
			end(true, 3, 50, 0, 0);
			Assert.Equal(new[] { 650, 25, 12, 7 }, money());
			Assert.Equal(8, player.CurrentLevel);

			// A loss adds nothing and lowers GameDifficult.
			end(false, 8, 70, 0, 0);
			Assert.Equal(new[] { 650, 25, 12, 7 }, money());
			Assert.Equal(8, player.CurrentLevel);
			Assert.Equal(9, player.GameDifficult);

			// Winning levels 8 and 9 reaches level 10, which has a friends gate: it starts locked.
			end(true, 8, 0, 0, 0);
			end(true, 9, 0, 0, 0);
			Assert.Equal(new[] { 10, 10, 10 }, new[] { player.CurrentLevel, player.MinLevel, player.GameDifficult });
			game.Frames(2);
			Login saved = TestGame.SavedProfile();
			Assert.Equal(new[] { 10, 10, 10 }, new[] { saved.user.levelCurrent, saved.user.levelMin, saved.user.gameDifficult });
			Assert.Equal(new[] { 650, 25, 12, 13 }, new[] { CurrencyType.GOLD, CurrencyType.PLATINA, CurrencyType.EMERALD, CurrencyType.KEY }.Select(c => saved.user.money.GetMoneyData(c)));
			Assert.Empty(Host.Exceptions);
		}
	}

	[Fact]
	public void BlockedLevel_UnlocksFreeWithEnoughFriendsOnline_ElseForItsGemPrice_TooFewGemsOpenTheShop()
	{
		// Level 10 is friends-gated (FriendsCount 3, FriendsPrice 5 in cfg/levels.txt).
		using (var game = TestGame.AtLevel(10, 10, more: p => p.user.money.SetMoneyData(CurrencyType.EMERALD, 3), trees: new[] { LobbyTests.BlockLevelTree, BuyDiamondForm }))
		{
			string[] tile = { "LobbySelectLevelForm", "LevelHolder9", "LevelButton" };
			string[] unlock = { "BlockLevelForm", "UnlockButton" };
			Func<string, string> tr = game.Manager<LocalizationManager>().Translate;
			Action<Action<Login>, Func<bool>> restart = (change, until) =>
			{
				Login p = TestGame.SavedProfile();
				change(p);
				game.SaveProfile(p);
				game.Boot(() => game.Forms != null && game.Forms.IsReady("GuiLobby") && game.Form(FormType.LobbySelectLevelForm).IsOpen && until(), LobbyTests.BlockLevelTree, BuyDiamondForm);
			};

			// No friends, 3 gems: the gate asks 5 gems; unlocking opens the gem shop, nothing is spent.
			game.Click(tile);
			Assert.Equal(FormType.BlockLevelForm, game.Top);
			Assert.Equal(string.Format(tr("unblock_for"), 5), Text(game.Node("BlockLevelForm", "unlockText")));
			Assert.Equal("You need 3 friends who played in the last 5 days to open this level", Text(game.Node("BlockLevelForm", "RequirementText")));
			game.Click(unlock);
			Assert.Equal(FormType.BuyDiamondForm, game.Top);
			Assert.Equal(new[] { 10, 3 }, new[] { game.Player.MinLevel, game.Player.DiamondCount });

			// 10 gems: 5 are paid and the level opens.
			restart(p => p.user.money.SetMoneyData(CurrencyType.EMERALD, 10), () => true);
			game.Click(tile);
			game.Click(unlock);
			Assert.False(game.Form(FormType.BlockLevelForm).IsOpen);
			Assert.Equal(new[] { 9, 5 }, new[] { game.Player.MinLevel, game.Player.DiamondCount });

			// Locked again, signed in with Facebook, the player and both friends online (the
			// player counts among the friends): three open it free.
			foreach (string friend in new[] { "100000000000002", "100000000000003" })
				game.Server.SetStoredLogin(friend, Newtonsoft.Json.JsonConvert.SerializeObject(game.Prototype()));
			restart(p => { p.user.levelMin = 10; p.uid = p.extUid = "100000000000001"; },
				() => game.Player.GetFriends() != null && game.Player.GetFriends().Count(f => f.lastLogin > 0) == 3);
			game.Click(tile);
			Assert.Equal(tr("unblock"), Text(game.Node("BlockLevelForm", "unlockText")));
			game.Click(unlock);
			Assert.False(game.Form(FormType.BlockLevelForm).IsOpen);
			Assert.Equal(new[] { 9, 5 }, new[] { game.Player.MinLevel, game.Player.DiamondCount });
			game.Frames(2);
			Assert.Equal(9, TestGame.SavedProfile().user.levelMin);
			Assert.Empty(Host.Exceptions);
		}
	}

	[Fact]
	public void Energy_RegeneratesUpToTheMaximum_GemsBuyFiveMore_RestoreUnpaidChangesNothing()
	{
		// Saved 20 minutes after the next unit became due: three are due, two fit.
		using (var game = TestGame.AtLevel(12, energy: 48, more: p => p.user.energyTime = Now() - 1200, trees: LobbyTests.BuyEnergyTree))
		{
			AwaitPoints(game);
			PlayerPersistentData player = game.Player;
			Assert.Equal(new[] { 50, 50 }, new[] { player.Energy, player.EnergyMax });
			Assert.Equal("50/50", Text(game.Node("LobbyTopForm", "energyText")));

			game.Click("LobbyTopForm", "buyEnergyButton");
			Assert.Equal(FormType.BuyEnergyForm, game.Top);
			Assert.Equal("10", Text(game.Node("BuyEnergyForm", "diamondCountText")));

			// 5 more for 10 gems; the refill timer starts now, energy being full until then.
			game.Click("BuyEnergyForm", "BuyMaxEnergyCountButton");
			Assert.Equal(new[] { 50, 55, 0 }, new[] { player.Energy, player.EnergyMax, player.DiamondCount });
			Assert.InRange(player.EnergyRestoreTime(), 599, 600);
			Assert.Equal("50/55", Text(game.Node("BuyEnergyForm", "energyCountText")));
			// No gems left: nothing more.
			game.Click("BuyEnergyForm", "BuyMaxEnergyCountButton");
			Assert.Equal(55, player.EnergyMax);

			// The restore purchase: unpaid changes nothing; paid fills the energy.
			game.Click("BuyEnergyForm", "BuyEnergyForVoiceButton");
			game.Frames(3);
			Assert.Equal(50, player.Energy);
			Store(game).AnswerPaidForTests();
			game.Click("BuyEnergyForm", "BuyEnergyForVoiceButton");
			game.Frames(3);
			Assert.Equal(55, player.Energy);
			game.Frames(2);
			Assert.Equal(new[] { 55, 55 }, new[] { TestGame.SavedProfile().user.energyCurrent, TestGame.SavedProfile().user.energyMax });
			Assert.Empty(Host.Exceptions);
		}
	}

	[Fact]
	public void GemShop_TheDiscountOfferLeadsThere_ShowsThePacksOfThePointList_UnpaidBuyAddsNothing()
	{
		using (var game = TestGame.AtLevel(12, trees: BuyDiamondForm))
		{
			AwaitPoints(game);
			LocalizationManager loc = game.Manager<LocalizationManager>();

			// The lobby shown with the point list in (on a device the bundles take longer than the
			// reply): past level 6 the discount button counts down; the offer opens with its title and image.
			game.Forms.ShowLobbyForms();
			Assert.Matches(@"^\d\d:\d\d:\d\d$", Text(game.Node("LobbySelectLevelForm", "DiscountButton", "timerText")));
			Assert.Equal(FormType.DiscountForm, game.Top);
			Assert.Equal("Special offer on gems", Text(game.Node("DiscountForm", "TitleText")));
			Assert.True(Host.Run(0, 5, () => game.Node("DiscountForm", "Titleimage").GetComponent<UnityEngine.UI.Image>().sprite != null), "no offer image");
			// Its Buy now, as the lobby's discount button, opens the gem shop, which shows the time left.
			game.Click("DiscountForm", "BuyNowButton");
			Assert.Equal(FormType.BuyDiamondForm, game.Top);
			game.Click("BuyDiamondForm", "CancelButton");
			game.Click("LobbySelectLevelForm", "DiscountButton");
			Assert.Equal(FormType.BuyDiamondForm, game.Top);
			Assert.Matches(@"^Offer ends in \d\d:\d\d:\d\d$", Text(game.Node("BuyDiamondForm", "TimeText")));
			Assert.Equal("10", Text(game.Node("BuyDiamondForm", "Content", "diamondCount")));
			// Six packs, built from the last to the first, with their gems, price, bonus and badge.
			Transform panel = game.Node("BuyDiamondForm", "DiamondShopPanel");
			var packs = Enumerable.Range(0, panel.childCount).Select(i => panel.GetChild(i)).Reverse().ToList();
			Func<Transform, string, Transform> at = (pack, name) => Utils3D.FindTransformByName(pack, name);
			Assert.Equal(new[] { "50", "110", "240", "520", "1120", "2560" }, packs.Select(k => Text(at(k, "diamondCount"))));
			Assert.Equal(new[] { "0.99 USD", "1.99 USD", "3.99 USD", "7.99 USD", "14.99 USD", "29.99 USD" }, packs.Select(k => Text(at(k, "buyButtonText"))));
			Assert.Equal(string.Format(loc.Translate("bonus"), "10%"), Text(at(packs[1], "bonusCount")));
			Assert.Equal(new[] { false, true, false, false, false, true }, packs.Select(k => at(k, "PriceOffer").gameObject.activeSelf));
			Assert.Equal(loc.Translate("most_popular"), Text(at(packs[1], "offerText")));
			Assert.Equal(loc.Translate("best_price"), Text(at(packs[5], "offerText")));

			// Buying the first pack: unpaid adds nothing; paid adds its gems.
			Action buy = () => at(packs[0], "BuyButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
			buy();
			game.Frames(3);
			Assert.Equal(10, game.Player.DiamondCount);
			Store(game).AnswerPaidForTests();
			string log = Logged(() => { buy(); game.Frames(3); });
			Assert.Equal(60, game.Player.DiamondCount);
			// One report to each analytics system the config enables.
			Assert.Equal(new[] { "SollerexProxy", "DevToDev" }, log.Split('\n').Where(l => l.Contains("real payment") && l.Contains("diamonds_1")).Select(l => l.Trim().Split(' ')[0]));
			Assert.Equal("60", Text(game.Node("LobbyTopForm", "diamondCountText")));
			Assert.Empty(Host.Exceptions);
		}
	}
}
