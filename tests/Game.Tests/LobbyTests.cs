/*
 * Drives the lobby through TestGame, which boots the game with the form trees given as text and
 * lets a test click nodes by name, press keys and step frames. The tests check the top form, texts
 * and the saved profile, and most games end by asserting that Host recorded no exceptions. The
 * three tree strings list each window's nodes one per line, with depth shown by two-space indent
 * and components after the colon. The Engine collection keeps these tests from running alongside
 * others that share the static engine state.
 */
using System;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using static TestGame;

// The lobby's jobs through the real forms as FormManager builds and joins them (TestGame): the
// level map, starting a level, the tutorial's first lobby steps, the message box and the back key.
[Collection("Engine")]
public class LobbyTests
{
	/// <summary>The level's start window and the goal and pet cards it clones.</summary>
	internal const string StartLevelTree = @"
StartLevelForm: FadeSpriteEffect
  Content: ScaleControlEffect
    levelTitleText: TextMeshProUGUI
    energyCountText: TextMeshProUGUI
    MovesGreenEggImage: Image
    movesCountText: TextMeshProUGUI
    goalContainer: GridLayoutGroup
    birdsContainer: GridLayoutGroup
    PlayButton: Button
    CloseButton: Button
FrameRoot
  GoalBigFrame
    Icon: Image
    Count: TextMeshProUGUI
    GoalText: TextMeshProUGUI
  SelectBirdFrame
    colorBg: Image
    birdHolder
      birdImage: Image
    iconImage: Image
    overlayIconImage: Image
    countText: TextMeshProUGUI
    lockImage: Image
    prevButton: Button
    nextButton: Button
";

	/// <summary>The window of a level locked until friends (or gems) open it, and its reason card.</summary>
	internal const string BlockLevelTree = @"
BlockLevelForm: FadeSpriteEffect
  Content: ScaleControlEffect
    ReasonBlockHolder
    diamondCount: TextMeshProUGUI
    UnlockButton: Button
      unlockText: TextMeshProUGUI
      unlockDiamond: Image
      highlightImage: Image, FadeSpriteEffect
    CancelButton: Button
FrameRoot
  BlockLevelFrame
    RequirementStateImage: Image
    RequirementText: TextMeshProUGUI
    AddFriendsButton: Button
      highlightImage: Image, FadeSpriteEffect
";

	/// <summary>The energy shop.</summary>
	internal const string BuyEnergyTree = @"
BuyEnergyForm: FadeSpriteEffect
  Content: MoveControlEffect
    energyCountText: TextMeshProUGUI
    birdEffect: Image, RotateControlEffect
    BuyEnergyForVoiceButton: Image, Button
      voicesCount: TextMeshProUGUI
    BuyMaxEnergyCountButton: Image, Button
      diamondCountText: TextMeshProUGUI
    CancelButton: Button
";

	/// <summary>
	/// Reads the level label of the tile in slot holder, counted from 0, under BackHolder; an empty
	/// string means the slot shows no level.
	/// </summary>
	static string TileText(TestGame game, int holder)
	{
		return Text(game.Node("BackHolder", "LevelHolder" + holder, "LevelText"));
	}

	[Fact]
	public void LevelMap_PagesTwentyLevels_ATileOpensItsStart_ALockedOneNothing_AFriendLockedOneTheBlockWindow()
	{
		using (var game = TestGame.AtLevel(21, trees: StartLevelTree))
		{
			// Level 21 is on the second page; it may go back to the first, and no further right.
			Assert.Equal(FormType.LobbySelectLevelForm, game.Top);
			// With twenty tiles a page, level 21 sits in slot 0 of the second page, and slot 1 is
			// blank because level 22 is not reached; RightButton then leaves the page as it is.
			Assert.Equal("21", TileText(game, 0));
			Assert.Equal("", TileText(game, 1));
			game.Click("RightButton");
			Assert.Equal("21", TileText(game, 0));
			game.Click("LeftButton");
			// Frames steps the game before the labels are read. Page one then holds levels 1 to 20
			// in slots 0 to 19, and a second LeftButton does nothing.
			game.Frames();
			Assert.Equal("1", TileText(game, 0));
			Assert.Equal("20", TileText(game, 19));
			game.Click("LeftButton");
			Assert.Equal("1", TileText(game, 0));
			game.Click("RightButton");
			game.Frames();
			Assert.Equal("21", TileText(game, 0));

			// A locked tile does nothing; a completed one opens the start of its level.
			game.Click(game.Node("LevelHolder5", "LevelButton"));
			Assert.Equal(FormType.LobbySelectLevelForm, game.Top);
			game.Click("LeftButton");
			game.Frames();
			// Back on page one, slot 3 is level 4: Forms.LevelId keeps the index 3 and the board
			// data keeps the level number 4.
			game.Click(game.Node("LevelHolder3", "LevelButton"));
			Assert.Equal(FormType.StartLevelForm, game.Top);
			Assert.Equal(3, game.Forms.LevelId);
			Assert.Equal(4, game.Match3.boardData.Level);
			Assert.Empty(Host.Exceptions);
		}

		// The current level at the player's lowest level waits for friends: the block window.
		using (var game = TestGame.AtLevel(10, 10, trees: BlockLevelTree))
		{
			// Slot 9 of page one is level 10. Its friend lock shows, and a click opens the block
			// window, whose unlock text is unblock_for formatted with 5.
			Transform tile = game.Node("LevelHolder9");
			Assert.True(game.Node(tile, "friendLockImage").gameObject.activeSelf);
			game.Click(game.Node(tile, "LevelButton"));
			Assert.True(game.Form(FormType.BlockLevelForm).IsOpen);
			Assert.Equal(string.Format(Translator.Translate("unblock_for"), 5), Text(game.Node("BlockLevelForm", "unlockText")));
			Assert.Empty(Host.Exceptions);
		}
	}

	[Fact]
	public void StartLevel_TooLittleEnergyOpensTheEnergyShop_ElseThePetChosenAndTheEnergySpentTheLevelLoads()
	{
		using (var game = TestGame.AtLevel(12, energy: 3, trees: new[] { StartLevelTree, BuyEnergyTree }))
		{
			// Energy 3 is below the 5 shown on the start window, so Play swaps that window for the
			// energy shop and spends nothing.
			game.Click(game.Node("LevelHolder11", "LevelButton"));
			Assert.Equal("5", Text(game.Node("StartLevelForm", "energyCountText")));
			game.Click("StartLevelForm", "PlayButton");
			Assert.Equal(FormType.BuyEnergyForm, game.Top);
			Assert.False(game.Form(FormType.StartLevelForm).IsOpen);
			Assert.Equal(3, game.Player.Energy);
		}

		// A player who also has Clue's second kind picks it on the yellow card (the second).
		using (var game = TestGame.AtLevel(12, more: p => p.user.pets.Add("2", new PetServerData { type = "1.2", currentLevel = 1 }), trees: StartLevelTree))
		{
			game.Click(game.Node("LevelHolder11", "LevelButton"));
			// The second card of birdsContainer is the yellow one. Its nextButton moves it from
			// kind 1 to kind 2, and the saved profile at once has pet 2 active and pet 1 inactive.
			Transform yellow = game.Node("StartLevelForm", "birdsContainer").GetChild(1);
			game.Click(game.Node(yellow, "nextButton"));
			Assert.Equal(2, game.Player.GetActivePets()[PetType.Yellow].PetSubType);
			var pets = TestGame.SavedProfile().user.pets;
			Assert.Equal((int)PetState.Active, pets["2"].state);
			Assert.Equal((int)PetState.Inactive, pets["1"].state);

			game.Click("StartLevelForm", "PlayButton");
			// Play leaves 45 energy, both in the player and in the saved profile, and closes every
			// form.
			Assert.Equal(45, game.Player.Energy);
			Assert.Equal(45, TestGame.SavedProfile().user.energyCurrent);
			Assert.Equal(FormType.None, game.Top);
			var level = game.Manager<LevelManager>();
			Assert.True(Host.Run(0, 20, () => level.Ready), "the level did not load");
			Assert.NotNull(GameObject.Find("match3background_3"));
			// The loaded level's pets include the yellow pet of the second kind chosen above.
			Assert.Contains("Yellow_2_1", level.GetPets().Select(e => e.Uniq));
			Assert.Empty(Host.Exceptions);
		}
	}

	[Fact]
	public void Tutorial_ANewPlayerIsGreeted_NextPointsAtTheFirstLevel_WhichStartsAtOnce_NextLeadsToItsFirstLine()
	{
		// On a device whose locale writes decimals with a comma.
		CultureInfo.CurrentCulture = new CultureInfo("ru-RU");
		using (var game = new TestGame())
		{
			// Booted without AtLevel, the game starts as a new player, so the tutorial's greeting
			// is on top.
			game.Boot(Match3Tests.LocationTree);
			var tutorial = game.Manager<TutorialManager>();
			Assert.Equal(FormType.TutorialForm, game.Top);
			Assert.Equal(TutorialState.BoukanHello, tutorial.GetCurrentState());
			// The fractional anchor of 0.5 checks that a decimal value is read right under the
			// comma culture set above.
			Assert.Equal(new Vector2(0.5f, 0.5f), game.Node("TutorialForm", "content").GetComponent<RectTransform>().anchorMin);
			Assert.Contains(Translator.Translate("bird_5_1"), Text(game.Node("TutorialForm", "topText")));

			game.Click("TutorialForm", "nextButton");
			Assert.Equal(TutorialState.ClickOnFirstLevel, tutorial.GetCurrentState());
			Assert.Equal(Translator.Translate("tutorial_02_1"), Text(game.Node("TutorialForm", "topText")));
			Assert.Equal(Translator.Translate("tutorial_02_2"), Text(game.Node("TutorialForm", "bottomText")));
			// At this step Next is hidden and the first tile is highlighted, so only the tile
			// moves the tutorial on.
			Assert.False(game.Node("TutorialForm", "nextButton").gameObject.activeSelf);
			Transform first = game.Node("LevelHolder0");
			Assert.True(game.Node(first, "highlightImage").gameObject.activeSelf);

			// On levels 1-3 the tutorial's tile starts the level without the start window.
			game.Click(game.Node(first, "LevelButton"));
			// No form is left on top and energy reads 45, as after a normal start, while
			// FormManager sits in its WaitLevelManager state.
			Assert.Equal(FormType.None, game.Top);
			Assert.Equal(45, game.Player.Energy);
			Assert.Equal(1, game.Match3.boardData.Level);
			Assert.Equal("WaitLevelManager", TestGame.Field(game.Forms, "state").ToString());

			// In the level Next passes Clue's steps around the auto attack, HowToSelect's too, and
			// the board is the player's for the first green line.
			var level = game.Manager<LevelManager>();
			// Ticks until the Location form opens, pressing mouse button 0 once the level is
			// ready; the button is released afterwards.
			Assert.True(Host.Run(0, 30, () => { Input.SetMouseButton(0, level.Ready); return game.Form(FormType.Location).IsOpen; }), "the level did not open");
			Input.SetMouseButton(0, false);
			Transform next = game.Node("TutorialForm", "nextButton");
			// Runs at most 2000 ticks of 0.05 s, clicking Next whenever the tutorial form is on
			// top and its button is visible, until the state reaches HowToSelect; one more click
			// then leaves the board to the player.
			for (int i = 0; i < 2000 && tutorial.GetCurrentState() != TutorialState.HowToSelect; i++)
			{
				if (game.Top == FormType.TutorialForm && next.gameObject.activeInHierarchy) game.Click(next);
				Host.Tick(0.05f);
			}
			game.Click(next);
			Assert.Equal(TutorialState.SelectFirstGreenLine, tutorial.GetCurrentState());
			Assert.Equal(FormType.Location, game.Top);
			Assert.Empty(Host.Exceptions);
		}
	}

	[Fact]
	public void MessageBox_TheLobbysQuitQuestion_CancelKeepsTheGame_AcceptQuits()
	{
		using (var game = TestGame.AtLevel(12))
		{
			// Escape on the lobby opens the quit question, whose buttons read yes and no.
			game.Press(KeyCode.Escape);
			Assert.Equal(FormType.MessageBox, game.Top);
			Assert.Equal(Translator.Translate("lobby_exit_game"), Text(game.Node("MessageBox", "messageText")));
			Assert.Equal(Translator.Translate("yes_text"), Text(game.Node("MessageBox", "okButtonText")));
			Assert.Equal(Translator.Translate("no_text"), Text(game.Node("MessageBox", "cancelButtonText")));

			// Cancel closes the box and leaves the lobby on top with no quit request; a second
			// Escape followed by OkButton then sets Host.QuitRequested.
			game.Click("MessageBox", "CancelButton");
			Assert.False(game.Form(FormType.MessageBox).IsOpen);
			Assert.Equal(FormType.LobbySelectLevelForm, game.Top);
			Assert.False(Host.QuitRequested);

			game.Press(KeyCode.Escape);
			game.Click("MessageBox", "OkButton");
			Assert.False(game.Form(FormType.MessageBox).IsOpen);
			Assert.True(Host.QuitRequested);
			Assert.Empty(Host.Exceptions);
		}
	}

	[Fact]
	public void BackKey_ClosesTheTopForm_OnTheLobbyAsksToQuit()
	{
		using (var game = TestGame.AtLevel(12, trees: StartLevelTree))
		{
			// The first Escape closes the start window. On the lobby a second Escape opens the
			// message box, and a third closes that box as Cancel would, without quitting.
			game.Click(game.Node("LevelHolder11", "LevelButton"));
			Assert.Equal(FormType.StartLevelForm, game.Top);
			game.Press(KeyCode.Escape);
			Assert.False(game.Form(FormType.StartLevelForm).IsOpen);
			Assert.Equal(FormType.LobbySelectLevelForm, game.Top);

			game.Press(KeyCode.Escape);
			Assert.Equal(FormType.MessageBox, game.Top);
			game.Press(KeyCode.Escape);
			Assert.False(game.Form(FormType.MessageBox).IsOpen);
			Assert.Equal(FormType.LobbySelectLevelForm, game.Top);
			Assert.False(Host.QuitRequested);
			Assert.Empty(Host.Exceptions);
		}
	}
}
