using System;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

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
	/// Boots a player at the given level (below it completed), the daily bonus already taken today
	/// and no energy due for an hour, so the lobby opens on the level map alone.
	/// </summary>
	static TestGame Lobby(int level, int levelMin = 0, int energy = 50, Action<Login> more = null, params string[] trees)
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
		game.Boot(trees);
		return game;
	}

	static string Text(Transform node) { return node.GetComponent<TMP_Text>().text; }

	string TileText(TestGame game, int holder)
	{
		return Text(game.Node("BackHolder", "LevelHolder" + holder, "LevelText"));
	}

	[Fact]
	public void LevelMap_PagesTwentyLevels_ATileOpensItsStart_ALockedOneNothing_AFriendLockedOneTheBlockWindow()
	{
		using (var game = Lobby(21, trees: StartLevelTree))
		{
			// Level 21 is on the second page; it may go back to the first, and no further right.
			Assert.Equal(FormType.LobbySelectLevelForm, game.Top);
			Assert.Equal("21", TileText(game, 0));
			Assert.Equal("", TileText(game, 1));
			game.Click("RightButton");
			Assert.Equal("21", TileText(game, 0));
			game.Click("LeftButton");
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
			game.Click(game.Node("LevelHolder3", "LevelButton"));
			Assert.Equal(FormType.StartLevelForm, game.Top);
			Assert.Equal(3, game.Forms.LevelId);
			Assert.Equal(4, ((Match3Manager)TestGame.Field(game.Forms, "match3Manager")).boardData.Level);
		}

		// The current level at the player's lowest level waits for friends: the block window.
		using (var game = Lobby(10, 10, trees: BlockLevelTree))
		{
			Transform tile = game.Node("LevelHolder9");
			Assert.True(game.Node(tile, "friendLockImage").gameObject.activeSelf);
			game.Click(game.Node(tile, "LevelButton"));
			Assert.True(game.Form(FormType.BlockLevelForm).IsOpen);
			Assert.Equal(string.Format(Translator.Translate("unblock_for"), 5), Text(game.Node("BlockLevelForm", "unlockText")));
			Assert.Empty(Host.Exceptions);
		}
	}
}
