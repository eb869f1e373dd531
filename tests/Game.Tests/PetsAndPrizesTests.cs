using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using static TestGame;

// Pets and prizes through the real forms as FormManager builds them from the GuiLobby nodes below:
// the pet shop with its info and upgrade forms and the top-up with gems (BirdShopForm,
// BirdInfoForm, BirdUpgradeForm, NotEnoughForm), the mini game with its jackpot (MiniGameForm,
// JackpotForm) and the daily bonus (DailyBonusForm, in the base lobby).
[Collection("Engine")]
public class PetsAndPrizesTests
{
	public const string BirdShopForm = @"
BirdShopForm
  StateGradient: Image
  BacklightGradientTop: Image
  BacklightGradientBottom: Image
  BackToMapButton: Button
  ButtonPanel: GridLayoutGroup
  ScrollView: ScrollRect
    Panel: GridLayoutGroup
FrameRoot
  SwitchBirdFrame
    FruitButton: Image, Button
      fruitIcon: Image
      highlightImage: Image, FadeSpriteEffect
  NestGridFrame: GridLayoutGroup
  NestFrame
    NestIcon: Image
    BirdImage: Image
    PetSelected: Image, RotateControlEffect
    highlightImage: Image, FadeSpriteEffect
    BirdName
      birdNameText: TextMeshProUGUI
    ButtonPanel
      UpgradeAvalibleButton: Button
      UpgradeButton: Button
        iconImage: Image
        overlayIconImage: Image
        damageText: TextMeshProUGUI
";

	public const string BirdInfoForm = @"
BirdInfoForm: FadeSpriteEffect
  Content: MoveControlEffect
    titleText: TextMeshProUGUI
    MessageText: TextMeshProUGUI
    OkButton: Button
    CancelButton: Button
";

	public const string BirdUpgradeForm = @"
BirdUpgradeForm: FadeSpriteEffect
  Content: MoveControlEffect
    birdNameText: TextMeshProUGUI
    titleLevelBackground: Image
      titileLevelText: TextMeshProUGUI
    fruitImage: Image
    birdImage: Image
    LevelProgressBar: Image
    attackPowerText: TextMeshProUGUI, RollTextEffect
    abilityName: TextMeshProUGUI
    iconImage: Image
    overlayIconImage: Image
    BirdUpgradePanel
      BirdLevelPanel: GridLayoutGroup
    CostPanel: GridLayoutGroup
    BirdNew
      newText: TextMeshProUGUI
    UpgradeButton: Button
      upgradeButtonText: TextMeshProUGUI
      highlightImage: Image, FadeSpriteEffect
    CancelButton: Button
    EffectContainer
    levelFireworkHolder
    attackFireworkHolder
    abilityFireworkHolder
    FlyingPrizeContainer
FrameRoot
  BirdLevelUpgradeFrame
    background: Image
    havingBirdImage: Image
    birdImage: Image
    birdLevelText: TextMeshProUGUI
";

	public const string NotEnoughForm = @"
NotEnoughForm: FadeSpriteEffect
  Content: MoveControlEffect
    goldHolder
    platinaHolder
    diamondHolder
    UpgradeButton: Button
      highlightImage: Image, FadeSpriteEffect
    CancelButton: Button
";

	public const string MiniGameForm = @"
MiniGameForm
  LeftDecor: MoveControlEffect
  RightDecor: MoveControlEffect
  EmptyBox: MoveControlEffect
  FullBox: MoveControlEffect
    BoxPanel
      boxHolder_0
      boxHolder_1
      boxHolder_2
      boxHolder_3
      boxHolder_4
      boxHolder_5
      boxHolder_6
      boxHolder_7
      boxHolder_8
    PrizePanel
      boxHolder_0
      boxHolder_1
      boxHolder_2
      boxHolder_3
      boxHolder_4
      boxHolder_5
      boxHolder_6
      boxHolder_7
      boxHolder_8
  KeyCountContainer: MoveControlEffect
    keyIcon: Image, ScaleControlEffect
    BuyKeyButton: Button
      buyKeyText: TextMeshProUGUI
      diamondCountText: TextMeshProUGUI
  CurrentKeyCount
    currentKeyCountText: TextMeshProUGUI
  BackToMapButton: Button
  EffectContainer
  FlyingPrizeContainer
FrameRoot
  MiniGameFrame: ScaleControlEffect, FadeSpriteEffect
    BoxButton: Image, Button
";

	public const string JackpotForm = @"
JackpotForm: FadeSpriteEffect
  background: Image
  Content: ScaleControlEffect
    roundEffect: Image, RotateControlEffect
    congratulationText: TextMeshProUGUI
    jackpotGoldPanel
    jackpotDiamondPanel
    jackpotPlatinaPanel
    TakeButton: Button
";

	static LocalizationManager Loc(TestGame game) { return (LocalizationManager)TestGame.Field(game.Forms, "localizationManager"); }

	/// <summary>A player past the tutorials (level 12) with the given gold, platina and gems, booted to the lobby.</summary>
	static TestGame Player12(int gold, int platina, int gems, Action<Login> more, params string[] trees)
	{
		return TestGame.AtLevel(12, more: p =>
		{
			p.user.money = new Money();
			p.user.money.SetMoneyData(CurrencyType.GOLD, gold);
			p.user.money.SetMoneyData(CurrencyType.PLATINA, platina);
			p.user.money.SetMoneyData(CurrencyType.EMERALD, gems);
			p.user.money.SetMoneyData(CurrencyType.KEY, 0);
			more(p);
		}, trees: trees);
	}

	/// <summary>The shop's nest of a pet: the grids go Green, Yellow, Red, Purple, Blue, three subtypes each.</summary>
	static Transform Nest(TestGame game, int grid, int subType)
	{
		return game.Node("BirdShopForm", "Panel").GetChild(grid).GetChild(subType - 1);
	}

	[Fact]
	public void PetShop_InfoAndUpgrade_ChargeGoldAndPlatina_ShortMoneyOpensNotEnough_WhereGemsTopItUp()
	{
		// Yellow 1.1 at grade 10, whose price is 1000 gold and 5 platina.
		using (var game = Player12(1800, 20, 100, p => p.user.pets["1"].currentLevel = 10, BirdShopForm, BirdInfoForm, BirdUpgradeForm, NotEnoughForm))
		{
			PlayerPersistentData player = game.Player;
			PetData yellow = player.GetPetData(PetType.Yellow, 1);
			LocalizationManager loc = Loc(game);

			// The shop: an owned pet's nest has its name and buttons, a missing one is greyed out.
			game.Click("LobbySelectLevelForm", "NestButton");
			Assert.Equal(FormType.BirdShopForm, game.Top);
			Assert.False(game.Form(FormType.LobbySelectLevelForm).IsOpen);
			Transform nest = Nest(game, 1, 1);
			Assert.Equal(loc.PetNickname(1, 1), Text(Utils3D.FindTransformByName(nest, "birdNameText")));
			Assert.True(Utils3D.FindTransformByName(nest, "ButtonPanel").gameObject.activeSelf);
			Assert.False(Utils3D.FindTransformByName(Nest(game, 1, 2), "ButtonPanel").gameObject.activeSelf);

			// Info: the pet's name and story; OK closes it.
			game.Click(Utils3D.FindTransformByName(nest, "UpgradeAvalibleButton"));
			Assert.Equal(FormType.BirdInfoForm, game.Top);
			Assert.Equal(loc.PetDescription(1, 1), Text(game.Node("BirdInfoForm", "MessageText")));
			game.Click("BirdInfoForm", "OkButton");
			Assert.Equal(FormType.BirdShopForm, game.Top);

			// Upgrade: the price from pets.json is charged and the grade goes up (and is saved).
			game.Click(Utils3D.FindTransformByName(nest, "UpgradeButton"));
			Assert.Equal(FormType.BirdUpgradeForm, game.Top);
			game.Click("BirdUpgradeForm", "UpgradeButton");
			Host.Tick(0.6f); // the level-up fireworks and messages
			Host.Tick(0.6f);
			Assert.Equal(11, yellow.PetGrade);
			Assert.Equal("11", Text(game.Node("BirdUpgradeForm", "titileLevelText")));
			Assert.Equal(new[] { 800, 15, 100 }, new[] { player.MoneyGoldCount, player.MoneyPlatinaCount, player.DiamondCount });
			Assert.Equal(11, TestGame.SavedProfile().user.pets["1"].currentLevel);

			// 1100 gold and 10 platina are due, 800 gold and 15 platina held: NotEnoughForm asks 54
			// gems for the 300 gold missing and charges nothing yet.
			game.Click("BirdUpgradeForm", "UpgradeButton");
			Assert.Equal(FormType.NotEnoughForm, game.Top);
			Assert.Equal("300", Text(game.Node("NotEnoughForm", "goldHolder", "CountText")));
			Assert.Equal("10", Text(game.Node("NotEnoughForm", "platinaHolder", "CountText")));
			Assert.Equal("54", Text(game.Node("NotEnoughForm", "diamondHolder", "CountText")));
			Assert.Equal(11, yellow.PetGrade);
			Assert.Equal(800, player.MoneyGoldCount);

			// The top-up takes the gems, the gold held and the platina due, and upgrades the pet.
			game.Click("NotEnoughForm", "UpgradeButton");
			Assert.Equal(FormType.BirdUpgradeForm, game.Top);
			Assert.Equal(12, yellow.PetGrade);
			Assert.Equal(new[] { 0, 5, 46 }, new[] { player.MoneyGoldCount, player.MoneyPlatinaCount, player.DiamondCount });

			// A gold-only top-up after it (Red 2.1 at grade 1: 100 gold) takes no platina.
			game.Click("BirdUpgradeForm", "CancelButton");
			game.Click(Utils3D.FindTransformByName(Nest(game, 2, 1), "UpgradeButton"));
			game.Click("BirdUpgradeForm", "UpgradeButton");
			game.Click("NotEnoughForm", "UpgradeButton");
			Assert.Equal(2, player.GetPetData(PetType.Red, 1).PetGrade);
			Assert.Equal(new[] { 0, 5 }, new[] { player.MoneyGoldCount, player.MoneyPlatinaCount });

			// Back to the map.
			game.Click("BirdUpgradeForm", "CancelButton");
			game.Click("BirdShopForm", "BackToMapButton");
			Assert.Equal(FormType.LobbySelectLevelForm, game.Top);
			Assert.Empty(Host.Exceptions);
		}
	}

	static int[] Money(PlayerPersistentData p) { return new[] { p.MoneyGoldCount, p.MoneyPlatinaCount, p.DiamondCount, p.KeysCount }; }

	/// <summary>The first box of the mini game still closed.</summary>
	static Transform ClosedBox(TestGame game)
	{
		for (int i = 0; i < 9; i++)
		{
			Transform button = Utils3D.FindTransformByName(game.Node("MiniGameForm", "BoxPanel", "boxHolder_" + i), "BoxButton");
			if (button.gameObject.activeInHierarchy) return button;
		}
		return null;
	}

	/// <summary>Lets the boxes' and prizes' animations run (a full board is laid anew 2 s after its last box).</summary>
	static void Play(float seconds)
	{
		for (float t = 0; t < seconds; t += 0.1f) Host.Tick(0.1f);
	}

	[Fact]
	public void MiniGame_AKeyOpensABoxForALottoAward_NoKeyNothing_KeysForGems_AndTheJackpotForm()
	{
		// Full energy of 100 (no energy prizes) and every pet owned (no pet prizes).
		Action<Login> more = p =>
		{
			p.user.energyCurrent = p.user.energyMax = 100;
			for (int type = 1; type <= 5; type++)
				for (int sub = 2; sub <= 3; sub++)
					p.user.pets[(type * 3 - 3 + sub).ToString()] = new PetServerData { type = type + "." + sub, currentLevel = 1 };
		};
		using (var game = Player12(0, 0, 1000, more, MiniGameForm, JackpotForm))
		{
			PlayerPersistentData player = game.Player;
			game.Click("LobbySelectLevelForm", "MinigameButton");
			Assert.Equal(FormType.MinigameForm, game.Top);
			Play(2);

			// No key: the box stays shut and nothing is given.
			Transform box = ClosedBox(game);
			game.Click(box);
			Play(1);
			Assert.Equal(new[] { 0, 0, 1000, 0 }, Money(player));
			Assert.True(box.gameObject.activeInHierarchy);

			// Three keys for three times game.xml's EMERALD->KEY rate (5 gems).
			Assert.Equal("15", Text(game.Node("MiniGameForm", "BuyKeyButton", "diamondCountText")));
			game.Click("MiniGameForm", "BuyKeyButton");
			Assert.Equal(new[] { 0, 0, 985, 3 }, Money(player));

			// Each box takes a key and gives gold, platina or gems from lotto.xml's line for the
			// player's lane (level 12 - 1: 210, 21 and 6 at most); the full amount is a jackpot.
			int[] full = { 210, 21, 6 };
			for (int open = 0; open < 200 && !game.Form(FormType.JackpotForm).IsOpen; open++)
			{
				if (player.KeysCount == 0)
					game.Click("MiniGameForm", "BuyKeyButton");
				int[] before = Money(player);
				game.Click(ClosedBox(game));
				int[] gain = Money(player).Zip(before, (a, b) => a - b).ToArray();
				Assert.Equal(-1, gain[3]);
				int won = Array.FindIndex(gain, g => g > 0);
				Assert.True(won >= 0 && won < 3 && gain.Count(g => g != 0) == 2 && gain[won] <= full[won], string.Join(",", gain));
				Play(4);
				if (game.Form(FormType.JackpotForm).IsOpen)
				{
					Assert.Equal(full[won], gain[won]);
					string panel = new[] { "jackpotGoldPanel", "jackpotPlatinaPanel", "jackpotDiamondPanel" }[won];
					Assert.True(game.Node("JackpotForm", panel).gameObject.activeSelf);
				}
			}
			Assert.Equal(FormType.JackpotForm, game.Top);
			game.Click("JackpotForm", "TakeButton");
			Assert.Equal(FormType.MinigameForm, game.Top);
			Assert.Empty(Host.Exceptions);
		}
	}

	[Fact]
	public void DailyBonus_ShownWhenDue_TakingItAddsTheDaysMoneyAndRecordsTheDay()
	{
		// Days 0 to 2 taken, the last one yesterday.
		using (var game = Player12(0, 0, 0, p => { p.user.lastBonusId = 2; p.lastBonusTime = DateTime.Now.AddDays(-1); }, BirdShopForm))
		{
			Assert.True(game.Form(FormType.DailyBonusForm).IsOpen);

			// Day 3 of game.xml is 300 gold.
			Assert.Equal("300", Text(game.Node("DailyBonusForm", "TakeButton", "PrizeCount")));
			game.Click("DailyBonusForm", "TakeButton");
			Assert.False(game.Form(FormType.DailyBonusForm).IsOpen);
			Assert.Equal(300, game.Player.MoneyGoldCount);
			Assert.Equal(3, game.Player.LastBonusId);
			Assert.Equal(DateTime.Today, game.Player.LastBonusTime.Date);
			Login saved = TestGame.SavedProfile();
			Assert.Equal(3, saved.user.lastBonusId);
			Assert.Equal(300, saved.user.money.GetMoneyData(CurrencyType.GOLD));

			// Taken today: the map shown again does not offer it.
			game.Click("LobbySelectLevelForm", "NestButton");
			game.Click("BirdShopForm", "BackToMapButton");
			Assert.Equal(FormType.LobbySelectLevelForm, game.Top);
			Assert.False(game.Form(FormType.DailyBonusForm).IsOpen);
			Assert.Empty(Host.Exceptions);
		}
	}
}
