using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TestGame;

// The match-3 rules a turn of LocationForm rests on: the shipped levels.txt read into BoardData,
// BoardSelectLogic's link, blast, fall, move-search and shuffle rules over a grid of
// BoardElementFrames (frames[col][row], as LocationForm builds it), and BoardData's refill draw;
// then levels played through LocationForm itself in the game booted by the start (example/).
[Collection("Engine")]
public class Match3Tests
{
	/// <summary>
	/// BoardData over the shipped levels.txt, decoded as the game reads it; the lines go into
	/// LocalDataStorage's level table keyed as its reader keys them.
	/// </summary>
	static BoardData Levels(out PlayerPersistentData player)
	{
		Host.Reset();
		var storage = new LocalDataStorage(null, new AppConfig(), null, null, null, null, new FacebookSocialNetwork(null, null));
		var table = (Dictionary<int, string>)typeof(LocalDataStorage)
			.GetField("levelData", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(storage);
		byte[] file = Utils.Decrypt(File.ReadAllBytes(Path.Combine(FirstScene.FindRoot(), "src/Assets/StreamingAssets/cfg/levels.txt")));
		foreach (string line in System.Text.Encoding.UTF8.GetString(file).Split('\n', StringSplitOptions.RemoveEmptyEntries))
		{
			int start = line.IndexOf("\"level\":") + 8;
			table[int.Parse(line.Substring(start, line.IndexOf(",", start) - start))] = line;
		}
		player = new GameObject("player").AddComponent<PlayerPersistentData>();
		return new BoardData(storage);
	}

	/// <summary>
	/// A board from text lines, top line first: a digit 1-5 is a plain gem of that colour, 0
	/// nothing (a hole), L a link gem, # a wall block, . an empty cell.
	/// </summary>
	static List<List<BoardElementFrame>> Board(params string[] lines)
	{
		var frames = new List<List<BoardElementFrame>>();
		for (int col = 0; col < lines.Length; col++)
		{
			var line = new List<BoardElementFrame>();
			for (int row = 0; row < lines[col].Length; row++)
			{
				char c = lines[col][row];
				var frame = new BoardElementFrame(null, null, null);
				if (c != '.')
				{
					int code = c == 'L' ? GemTypes.COLOR_LINK : c == '#' ? GemTypes.COLOR_WALL : c - '0';
					frame.Data = new BoardElementData(new[] { code, 1, 0 }, col, row);
				}
				line.Add(frame);
			}
			frames.Add(line);
		}
		return frames;
	}

	static BoardSelectLogic Logic(List<List<BoardElementFrame>> frames, Dictionary<int, Dictionary<int, BoardElementFrame>> walls = null, Dictionary<PetType, PetData> pets = null)
	{
		var logic = new BoardSelectLogic();
		logic.SetBoardData(frames, frames[0].Count, frames.Count);
		logic.SetWallsData(walls ?? new Dictionary<int, Dictionary<int, BoardElementFrame>>());
		logic.SetBacksData(new Dictionary<int, Dictionary<int, BoardElementFrame>>());
		logic.SetPetData(pets ?? new Dictionary<PetType, PetData>());
		return logic;
	}

	static Dictionary<int, Dictionary<int, BoardElementFrame>> Walls(params int[][] walls)
	{
		var d = new Dictionary<int, Dictionary<int, BoardElementFrame>>();
		foreach (int[] w in walls)
		{
			var data = new BoardElementData(new int[3], w[0], w[1]) { TopWall = w[2], LeftWall = w[3] };
			if (!d.ContainsKey(w[0])) d[w[0]] = new Dictionary<int, BoardElementFrame>();
			d[w[0]][w[1]] = new BoardElementFrame(null, null, null) { Data = data };
		}
		return d;
	}

	static BoardElementData Gem(int[] type, int col = 3, int row = 3, int freezed = 0, bool locked = false)
	{
		return new BoardElementData(type, col, row, freezed, locked);
	}

	[Fact]
	public void LevelLine_ParsesIntoBoardGoalsMovesAndBosses()
	{
		var board = Levels(out PlayerPersistentData player);
		try
		{
			board.SetBoardData(14, player);
			Assert.Equal(14, board.Level);
			Assert.Equal(3, board.Setting);
			Assert.Equal(3, player.Setting);
			Assert.Equal(9, board.WIDTH);
			Assert.Equal(9, board.HEIGHT);
			Assert.Equal(25, board.MaxMoves);
			Assert.Equal(11, board.Goals.Count);
			Assert.Equal(1, board.Goals[0]);
			BossData boss = Assert.Single(board.Bosses);
			Assert.Equal("boss_4", boss.GetUniqId());
			Assert.Equal(2500, boss.Health);
			Assert.Equal(2500, boss.StartHealth);
			Assert.Equal(2, boss.ShieldColor);
			Assert.Equal(new[] { 30, 20, 25 }, boss.Abilities.AbilityChances);
			Assert.Equal(new[] { 0, 2, 3 }, boss.Abilities.AbilityParameters);
			Assert.Equal(new[] { 2, 3, 1 }, boss.Abilities.AbilityPerOnecess);
			Assert.Equal(50, boss.Prizes[GemTypes.COLOR_MONEY_1]);
			Assert.Equal(81, board.Gems.Count);
			Assert.All(board.Gems, g => Assert.Equal(board.Gems.IndexOf(g), board.GetPosIndex(g.Col, g.Row)));

			// Level 1: the tutorial's cells, (row, col) as LocationForm's tutorial lists give them.
			board.SetBoardData(1, player);
			Assert.Equal(1, player.Setting);
			Func<int, int, int> code = (row, col) => board.Gems.Find(g => g.Row == row && g.Col == col).ElementType[0];
			Assert.All(new[] { (3, 1), (4, 0), (5, 0), (6, 0), (6, 1), (7, 1), (7, 2) }, p => Assert.Equal(1, code(p.Item1, p.Item2)));
			Assert.All(new[] { (4, 2), (5, 2), (6, 2) }, p => Assert.Equal(5, code(p.Item1, p.Item2)));
			Assert.All(new[] { (3, 2), (4, 1), (5, 1), (6, 3), (7, 3) }, p => Assert.Equal(2, code(p.Item1, p.Item2)));

			// Frozen and caged gems, walls and backs.
			board.SetBoardData(7, player);
			Assert.Equal(board.Backs.Count, board.Goals[10]);
			Assert.All(board.Backs, b => Assert.Equal((int)GameItemType.BACK_ELEMENT, b.ElementType[0]));
			Assert.Contains(board.Gems, g => g.Row == 2 && g.Col == 7 && g.Freezed == 2 && g.IsFreezed);
			board.SetBoardData(9, player);
			Assert.Equal(6, board.Gems.FindAll(g => g.Locked).Count);
			board.SetBoardData(8, player);
			Assert.Contains(board.Walls, w => w.Col == 6 && w.Row == 3 && w.TopWall == GemTypes.UNBREAKABLE_WALL_VALUE);
			Assert.Empty(board.Bosses);

			// The friends gate.
			board.SetBoardData(10, player);
			Assert.True(board.FriendsCount > 0 && board.FriendsPrice > 0);
			board.SetBoardData(9, player);
			Assert.Equal(0, board.FriendsCount);
		}
		finally
		{
			Host.Reset();
		}
	}

	[Fact]
	public void GetRandomGem_DrawsFromTheSpawnListButNeverAnExcludedCode()
	{
		var board = Levels(out PlayerPersistentData player);
		try
		{
			board.SetBoardData(5, player);
			var seen = new HashSet<int>();
			for (int i = 0; i < 300; i++)
			{
				BoardElementData gem = board.GetRandomGem(new[] { 7, 1, 2 });
				seen.Add(gem.ElementType[0]);
				Assert.Equal(-1, gem.Col);
				Assert.Equal(-1, gem.Row);
			}
			Assert.Equal(new HashSet<int> { 3, 4, 5 }, seen);
			Assert.Contains(7, DrawCodes(board, new int[0]));
			Assert.Equal(GemTypes.COLOR_NONE, board.GetRandomGem(new[] { 1, 2, 3, 4, 5, 7 }).ElementType[0]);
		}
		finally
		{
			Host.Reset();
		}
	}

	static HashSet<int> DrawCodes(BoardData board, int[] excluded)
	{
		var seen = new HashSet<int>();
		for (int i = 0; i < 300; i++)
			seen.Add(board.GetRandomGem(excluded).ElementType[0]);
		return seen;
	}

	[Fact]
	public void Link_SameColourOrLinkGem_EightNeighbours_WallsAndTheDiagonalCornerRule()
	{
		var frames = Board(
			"112",
			"1L2",
			"331");
		var logic = Logic(frames);
		Func<int, int, BoardElementData> at = (row, col) => frames[col][row].Data;

		Assert.True(logic.canSelect(at(0, 0), at(1, 0), true));   // next in the line
		Assert.True(logic.canSelect(at(0, 0), at(0, 1), true));   // line below
		Assert.True(logic.canSelect(at(0, 0), at(1, 1), true));   // diagonal onto a link gem
		Assert.True(logic.canSelect(at(1, 1), at(2, 0), true));   // a link gem takes any colour
		Assert.False(logic.canSelect(at(0, 0), at(2, 2), true));  // two cells away
		Assert.False(logic.canSelect(at(1, 0), at(2, 0), true));  // another colour
		Assert.True(logic.canSelect(at(1, 0), at(2, 0), false));
		Assert.False(logic.canSelect(at(0, 0), null, true));

		// A left wall of (row 1, col 0) parts it from row 0; a top wall of (row 0, col 1) parts it
		// from the line above.
		logic = Logic(frames, Walls(new[] { 0, 1, 0, 1 }, new[] { 1, 0, 1, 0 }));
		Assert.False(logic.canSelect(at(0, 0), at(1, 0), true));
		Assert.False(logic.canSelect(at(1, 0), at(0, 0), true));
		Assert.False(logic.canSelect(at(0, 0), at(0, 1), true));
		Assert.True(logic.hasWallBetweenElements(at(0, 0), at(1, 0)));
		Assert.False(logic.hasWallBetweenElements(at(0, 0), at(1, 1)));

		// Diagonal (0,0)-(1,1): one wall segment at the corner lets it through; two segments
		// crossing the corner, or both around one of the two cells, close it.
		Assert.True(Logic(frames, Walls(new[] { 1, 0, 1, 0 })).canSelect(at(0, 0), at(1, 1), true));
		Assert.False(Logic(frames, Walls(new[] { 1, 0, 1, 0 }, new[] { 1, 1, 1, 0 })).canSelect(at(0, 0), at(1, 1), true));
		Assert.False(Logic(frames, Walls(new[] { 0, 1, 0, 1 }, new[] { 1, 1, 0, 1 })).canSelect(at(0, 0), at(1, 1), true));
		Assert.False(Logic(frames, Walls(new[] { 1, 0, 1, 0 }, new[] { 0, 1, 0, 1 })).canSelect(at(0, 0), at(1, 1), true));
		Assert.False(Logic(frames, Walls(new[] { 1, 1, 1, 1 })).canSelect(at(0, 0), at(1, 1), true));
	}

	[Fact]
	public void BlastArea_OfBombsSelectorsXAndDynamite_GrowsWithThePet()
	{
		var logic = Logic(Board("1"));
		Func<List<LogicPoint>, string> shape = points =>
		{
			var s = new List<string>();
			foreach (var p in points) s.Add(p.x + ":" + p.y);
			s.Sort(StringComparer.Ordinal);
			return string.Join(" ", s);
		};

		// No pet of the colour: line bombs reach 3 cells each way, a round bomb the 3x3 block.
		Assert.Equal("-1:0 -2:0 -3:0 0:0 1:0 2:0 3:0", shape(logic.getBombSelection(Gem(new[] { 1, 2, 1 }))));
		Assert.Equal("0:-1 0:-2 0:-3 0:0 0:1 0:2 0:3", shape(logic.getBombSelection(Gem(new[] { 1, 2, 2 }))));
		Assert.Equal(9, logic.getBombSelection(Gem(new[] { 1, 2, 3 })).Count);
		Assert.Equal(49, logic.getBombSelection(Gem(new[] { 8, 2, 4 })).Count);
		Assert.Equal("-1:0 -2:0 -3:0 0:-1 0:-2 0:-3 0:0 0:1 0:2 0:3 1:0 2:0 3:0", shape(logic.getBombSelection(Gem(new[] { 25, 1, 0 }))));
		Assert.Equal(9, logic.getSelectorSelection(Gem(new[] { 1, 3, 0 })).Count);

		// Locked or frozen pieces and plain gems blast nothing.
		Assert.Null(logic.getBombSelection(Gem(new[] { 1, 2, 1 }, locked: true)));
		Assert.Null(logic.getBombSelection(Gem(new[] { 1, 2, 1 }, freezed: 1)));
		Assert.Null(logic.getBombSelection(Gem(new[] { 1, 1, 0 })));
		Assert.Null(logic.getSelectorSelection(Gem(new[] { 1, 1, 0 })));

		// A yellow pet of grade 10: line bombs reach 4 cells each way (grade / 5), a selector the
		// 5x5 block of its view.
		var pet = new PetData(PetType.Yellow, 1, 10, new PetPrototype());
		logic = Logic(Board("1"), pets: new Dictionary<PetType, PetData> { { PetType.Yellow, pet } });
		Assert.Equal(9, logic.getBombSelection(Gem(new[] { 1, 2, 1 })).Count);
		Assert.Equal(7, logic.getBombSelection(Gem(new[] { 2, 2, 1 })).Count);
		Assert.Equal(25, logic.getSelectorSelection(Gem(new[] { 1, 3, 0 })).Count);

		// The blast marks which walls it breaks: a row breaks left walls, a column top walls.
		Func<int[], int> blaze = type => { var g = Gem(new[] { 3, 1, 0 }); g.SetBlazeByGem(Gem(type)); return g.Blazed; };
		Assert.Equal(GemTypes.BLAZE_HORIZONTAL, blaze(new[] { 1, 2, 1 }));
		Assert.Equal(GemTypes.BLAZE_VERTICAL, blaze(new[] { 1, 2, 2 }));
		Assert.Equal(3, blaze(new[] { 1, 2, 3 }));
		Assert.Equal(3, blaze(new[] { 25, 1, 0 }));
	}

	[Fact]
	public void Falling_DropsStraightDown_SlidesPastABlockedLine_RefillsFromAbove_AndStaysOnTheBoard()
	{
		var frames = Board(
			"123",
			"4.5",
			"123",
			"000");
		var logic = Logic(frames);
		LogicPoint to = logic.getBottomPlace(frames[0][1].Data);
		Assert.Equal(1, to.x);
		Assert.Equal(1, to.y);
		Assert.Null(logic.getBottomPlace(frames[2][1].Data));

		// A top wall over the empty cell stops the straight drop; the line above it is open, so
		// nothing slides in sideways either.
		logic = Logic(frames, Walls(new[] { 1, 1, 1, 0 }));
		Assert.Null(logic.getBottomPlace(frames[0][1].Data));

		// Under a wall block nothing falls straight in, so a neighbour slides in diagonally.
		frames = Board(
			"123",
			"4#5",
			"1.3",
			"000");
		to = Logic(frames).getBottomPlace(frames[1][0].Data);
		Assert.Equal(1, to.x);
		Assert.Equal(2, to.y);

		// A new gem enters above line 0 (Col -1) and drops into an empty top cell of its row.
		frames = Board(
			"1.3",
			"456",
			"000");
		logic = Logic(frames);
		var spawned = new BoardElementData(new[] { 2, 1, 0 }, -1, 1);
		to = logic.getBottomPlace(spawned);
		Assert.Equal(1, to.x);
		Assert.Equal(0, to.y);
		spawned.Row = 0;
		Assert.Null(logic.getBottomPlace(spawned));

		// On every shipped level a falling piece lands on the board (LocationForm indexes
		// frames[col][row] with the answer): nothing lies under the last line.
		var board = Levels(out PlayerPersistentData player);
		try
		{
			for (int level = 1; level <= 20; level++)
			{
				board.SetBoardData(level, player);
				frames = new List<List<BoardElementFrame>>();
				for (int col = 0; col < board.HEIGHT; col++)
				{
					frames.Add(new List<BoardElementFrame>());
					for (int row = 0; row < board.WIDTH; row++)
						frames[col].Add(new BoardElementFrame(null, null, null));
				}
				var walls = new Dictionary<int, Dictionary<int, BoardElementFrame>>();
				foreach (BoardElementData w in board.Walls)
				{
					if (!walls.ContainsKey(w.Col)) walls[w.Col] = new Dictionary<int, BoardElementFrame>();
					walls[w.Col][w.Row] = new BoardElementFrame(null, null, null) { Data = w };
				}
				// The worst case: every piece that can fall has gone, the fixed ones stay.
				foreach (BoardElementData gem in board.Gems)
					if (!gem.CanFall)
						frames[gem.Col][gem.Row].Data = gem;
				logic = Logic(frames, walls);
				foreach (BoardElementData gem in board.Gems)
				{
					if (!gem.CanFall)
						continue;
					to = logic.getBottomPlace(gem);
					Assert.True(to == null || (to.y < board.HEIGHT && to.x >= 0 && to.x < board.WIDTH), "level " + level);
				}
			}
		}
		finally
		{
			Host.Reset();
		}
	}

	[Fact]
	public void NoMove_IsFound_AndTheShuffleMakesOne()
	{
		for (int seed = 1; seed <= 20; seed++)
		{
			UnityEngine.Random.InitState(seed);
			// No two gems of one colour touch, even diagonally.
			var frames = Board(
				"1234",
				"3412",
				"1234",
				"3412");
			var logic = Logic(frames);
			Assert.Empty(logic.getPossibleMoves());

			// The pairs are swapped as LocationForm.shuffle swaps them.
			List<BoardElementFrame> pairs = logic.getShuffles();
			Assert.NotNull(pairs);
			Assert.Equal(0, pairs.Count % 2);
			for (int i = 0; i < pairs.Count; i += 2)
			{
				int[] a = (int[])pairs[i].Data.ElementType.Clone();
				pairs[i].ChangeIcon(pairs[i + 1].Data.ElementType);
				pairs[i].SaveChangedIcon();
				pairs[i + 1].ChangeIcon(a);
				pairs[i + 1].SaveChangedIcon();
			}

			List<List<BoardElementFrame>> moves = logic.getPossibleMoves();
			Assert.NotEmpty(moves);
			foreach (var move in moves)
			{
				Assert.Equal(3, move.Count);
				Assert.True(logic.canSelect(move[0].Data, move[1].Data, true));
				Assert.True(logic.canSelect(move[1].Data, move[2].Data, true));
			}
		}

		// A board of blocks and single gems has nothing to chain, even ignoring colour.
		Assert.Null(Logic(Board("1#2", "###", "3#4")).getShuffles());
	}

	// ---- Levels played through LocationForm in the booted game ----------------------------------

	/// <summary>The level screen: the LocationForm nodes its InitControls looks up, the sound root, the frames it clones.</summary>
	internal const string LocationTree = @"
SoundRoot: AudioSource
  three_gem: AudioSource
LocationForm
  CheckersBg: Image
  PodiumBg: Image
  Match3PanelBlocker: Image
  ShieldImage: ScaleControlEffect
  Panel: GridLayoutGroup
  BackToMapButton: Button
  movesCountText: TextMeshProUGUI
  levelTitleText: TextMeshProUGUI
  MovesGreenEggImage
  MovesOrangeEggImage
  MovesRedEggImage: ScaleControlEffect
  LinkEffectContainer
  SelectionEffectContainer
  HitEffectContainer
  ExplodeElementsContainer
  WallsContainer
  BacksContainer
  violetPetHolder
  redPetHolder
  greenPetHolder
  bluePetHolder
  yellowPetHolder
  bossHolder
  goalContainer
  BossHealthBarHolder
  abilityShadowPanel
  violetAbilityHolder
  redAbilityHolder
  greenAbilityHolder
  blueAbilityHolder
  yellowAbilityHolder
  MsgCompleteHolder
  MsgComplementHolder
  MsgComboHolder
  FormBlocker
  Match3Board
  musicToggle: Toggle
  soundFxToggle: Toggle
  TopPanel
    leftHighlight: FadeSpriteEffect
    rightHighlight: FadeSpriteEffect
    leftPanelDiamonCountText: TextMeshProUGUI
  yellowSelected: ScaleControlEffect, RotateControlEffect
  redSelected: ScaleControlEffect, RotateControlEffect
  violetSelected: ScaleControlEffect, RotateControlEffect
  blueSelected: ScaleControlEffect, RotateControlEffect
  greenSelected: ScaleControlEffect, RotateControlEffect
LevelGoalsForm
  darkBg: FadeSpriteEffect
  Panel: MoveControlEffect
    goalsContainer: GridLayoutGroup
FrameRoot
  GoalBigFrame
    Icon: Image
    Count: TextMeshProUGUI
    GoalText: TextMeshProUGUI
  LinkElementFrame
    LinkEffect: SpriteAnimator
  BoardSelectionFrame: RotateControlEffect
  GoalFrame
    Icon: Image
    Count: TextMeshProUGUI
    CompleteImage
  AbilityFrame
    ShowInfoButton: Button
    ShowAbilityBuyButton: Button
    abilityImage: Image
    abilityOverlayImage: Image
    abilityHighlightImage: Image
    abilityFillerImage: Image
    abilityFillerDarkImage: Image
    abilityDamageImage: Image
    levelImage: Image
    abilityBuyImage: Image
    abilityDamageText: TextMeshProUGUI
    abilityBuyText: TextMeshProUGUI
    petNameText: TextMeshProUGUI
    petLevelText: TextMeshProUGUI
    IconPanel: ScaleControlEffect
    InfoPanel
  BossHealthBarFrame
    HealthBarBg
    HealthBar: Image
    HealthBarDark: Image
    HealthText: TextMeshProUGUI, ScaleControlEffect
";

	/// <summary>The offer of more moves when a level's moves run out.</summary>
	internal const string EndMoveTree = @"
EndMoveForm
  BuyButton: Button
  CancelButton: Button
  messageText: TextMeshProUGUI
  buyButtonText: TextMeshProUGUI
  priceText: TextMeshProUGUI
  movesCountText: TextMeshProUGUI
";

	/// <summary>The window a level ends on, won or lost (its prize card is in TestGame.BaseFrames).</summary>
	internal const string ResultTree = @"
ResultLevelForm
  TitleText: TextMeshProUGUI
  reasonText: TextMeshProUGUI
  ShareButton: Button
  ReplayButton: Button
    energyCountText: TextMeshProUGUI
  BackToMapButton: Button
    highlightImage: FadeSpriteEffect
  Background: Image
  BacklightGradientPanel: Image
  podiumLeftImage: Image
  podiumRightImage: Image
  prizeCollectLeftImage: Image
  prizeCollectRightImage: Image
  TreesBackground: Image
  Podium
    halo0: Image
      petHolder
    halo1: Image
      petHolder
    halo2: Image
      petHolder
    halo3: Image
      petHolder
    halo4: Image
      petHolder
  PrizePanel
  EffectContainer
  KeyStartPosition
  diamond
  gold
  platina
  FlyingPrizeContainer
";

	/// <summary>
	/// The game (TestGame) booted to the lobby with a saved player at a level, the level screens'
	/// trees and the store's point list in; and a level's play in it.
	/// </summary>
	sealed class Game : IDisposable
	{
		readonly TestGame game;

		public Game(int level)
		{
			game = TestGame.AtLevel(level, trees: new[] { LocationTree, EndMoveTree, ResultTree, LobbyTests.StartLevelTree });
			Assert.True(Host.Run(0, 30, () => ((InAppPurchaseManager)TestGame.Field(Forms, "inApp")).InitData), "the store has no points");
			// The board's grid as the scene sets it: 152-unit cells, nine to a line.
			var grid = game.Node("LocationForm", "Panel").GetComponent<GridLayoutGroup>();
			grid.cellSize = new Vector2(152, 152);
			grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
			grid.constraintCount = 9;
		}

		public TestGame Test { get { return game; } }
		public FormManager Forms { get { return game.Forms; } }
		public PlayerPersistentData Player { get { return game.Player; } }
		public LocationForm Location { get { return (LocationForm)game.Form(FormType.Location); } }
		public string State { get { return TestGame.Field(Location, "State").ToString(); } }
		public int Moves { get { return (int)TestGame.Field(Location, "Moves"); } }
		public Dictionary<int, int> Goals { get { return (Dictionary<int, int>)TestGame.Field(Location, "goalList"); } }
		public List<List<BoardElementFrame>> Frames { get { return (List<List<BoardElementFrame>>)TestGame.Field(Location, "frames"); } }

		/// <summary>
		/// Opens the player's level (or an earlier one, a replay) as the player does: its map tile,
		/// then Play in the start window; clicks through the loading screen and waits for the board
		/// to settle. adjust may change the level's data, which the tile has set, first.
		/// </summary>
		public void Open(Action<BoardData> adjust = null, int level = 0)
		{
			game.Click(game.Node("LevelHolder" + ((level > 0 ? level : Player.CurrentLevel) - 1) % 20, "LevelButton"));
			if (adjust != null) adjust(game.Match3.boardData);
			game.Click("StartLevelForm", "PlayButton");
			Assert.True(Until(() =>
			{
				Input.SetMouseButton(0, game.Manager<LevelManager>().Ready);
				return Location.IsOpen;
			}), "the level did not open");
			Input.SetMouseButton(0, false);
			Assert.True(Until(() => State == "NONE"), "the board did not settle: " + State);
			Assert.Empty(Host.Exceptions);
		}

		/// <summary>Three linked gems of one colour, found with the game's own link rule.</summary>
		public List<BoardElementFrame> Chain(int colour)
		{
			var all = new List<BoardElementFrame>();
			Frames.ForEach(all.AddRange);
			foreach (var a in all)
				foreach (var b in all)
					foreach (var c in all)
						if (a.Data != null && a.Data.ElementType[0] == colour && a.Data.IsDefault && b != a && c != a && c != b
							&& game.Match3.selectLogic.canSelect(a.Data, b.Data, true) && game.Match3.selectLogic.canSelect(b.Data, c.Data, true))
							return new List<BoardElementFrame> { a, b, c };
			return null;
		}

		/// <summary>Presses the left button on the first gem, drags over the others, lets go.</summary>
		public void Drag(List<BoardElementFrame> chain)
		{
			foreach (var frame in chain)
			{
				Input.mousePosition = frame.GetScreenPosition() + new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
				Input.SetMouseButton(0, true);
				Host.Tick(0.05f);
			}
			Input.SetMouseButton(0, false);
			Host.Tick(0.05f);
		}

		public void Dispose() { game.Dispose(); }
	}

	[Fact]
	public void Play_DraggingAChainOfThree_SpendsAMove_CountsTheGoal_AndRefillsTheBoard()
	{
		// Level 17: plain gems between walls; 15 each of colours 1 to 3 to take. The top line's
		// first three cells made colour 3, so the chain takes the top-left cell (0,0) too.
		using (var game = new Game(17))
		{
			game.Open(board => board.Gems.ForEach(g => { if (g.Col == 0 && g.Row < 3) g.ElementType = new[] { 3, 1, 0 }; }));
			Assert.Equal(25, game.Moves);
			Assert.Equal(15, game.Goals[3]);

			List<BoardElementFrame> chain = game.Chain(3);
			game.Drag(chain);
			Assert.Equal(24, game.Moves);
			Assert.True(Until(() => game.State == "NONE"), "the turn did not end: " + game.State);

			Assert.Equal(12, game.Goals[3]);
			Assert.All(game.Frames, line => Assert.All(line, f => Assert.NotNull(f.Data)));
			Assert.All(chain, f => Assert.True(f.Data.ElementType[0] >= 1 && f.Data.ElementType[0] <= 5));
			Assert.Empty(Host.Exceptions);
		}
	}

	[Fact]
	public void Play_TwoGemsAndALinkGemBesideThem_AreTakenAsAMove()
	{
		// Level 13: two gems of colour 1, one below the other, then the link gem beside the second.
		using (var game = new Game(13))
		{
			game.Open();
			var chain = new List<BoardElementFrame> { game.Frames[1][1], game.Frames[2][1], game.Frames[2][2] };
			Assert.Equal(new[] { 1, 1, GemTypes.COLOR_LINK }, chain.ConvertAll(f => f.Data.ElementType[0]));
			game.Drag(chain);
			Assert.Equal(24, game.Moves);
			Assert.True(Until(() => game.State == "NONE"), "the turn did not end: " + game.State);
			Assert.Empty(Host.Exceptions);
		}
	}

	[Fact]
	public void Play_TheLevelsMusicAndSoundToggles_TurnTheThemeAndTheSoundsOffAndOn()
	{
		// The toggles start off: the first tap turns each on, as the settings already are.
		using (var game = new Game(17))
		{
			game.Open();
			AudioSource music = GameObject.Find("MusicRoot").GetComponent<AudioSource>();
			var sound = (AudioSource)TestGame.Field(game.Test.Node("SoundRoot").GetComponent<SoundSourceController>(), "source");
			Toggle musicToggle = game.Test.Node("LocationForm", "musicToggle").GetComponent<Toggle>();
			Toggle soundToggle = game.Test.Node("LocationForm", "soundFxToggle").GetComponent<Toggle>();
			Assert.True(music.isPlaying);
			Assert.Equal("GameTheme", music.clip.name);

			// Off: the theme stops, a chain's third gem makes no sound.
			musicToggle.isOn = soundToggle.isOn = true;
			musicToggle.isOn = soundToggle.isOn = false;
			game.Test.Frames();
			Assert.False(music.isPlaying);
			game.Drag(game.Chain(3));
			Assert.Null(sound.lastOneShot);
			Assert.True(Until(() => game.State == "NONE"), "the turn did not end: " + game.State);

			// On again: the theme plays, the next chain's third gem sounds.
			musicToggle.isOn = soundToggle.isOn = true;
			game.Test.Frames();
			Assert.True(music.isPlaying);
			game.Drag(game.Chain(3));
			Assert.Equal("three_gem", sound.lastOneShot.name);
		}
	}

	[Fact]
	public void Play_TheLastGoalWinsTheLevel_AndTheLastMoveWithTheStoreUnpaidLosesIt()
	{
		// Won: level 17 with three gems of colour 3 its only goal.
		using (var game = new Game(17))
		{
			int difficulty = game.Player.GameDifficult;
			game.Open(board => { board.Goals[1] = board.Goals[2] = 0; board.Goals[3] = 3; });
			game.Drag(game.Chain(3));
			string log = Logged(() =>
			{
				Assert.True(Until(() => game.State == "STATE_END_GAME"), "no victory: " + game.State);
				Assert.True(Until(() => !game.Location.IsOpen), "the level did not end");
			});
			Assert.Contains("custom event LevelCompleteData {\"LevelId\":17,\"Success\":true", log);
			Assert.True(game.Forms.Get(FormType.ResultLevelForm).IsOpen);
			Assert.True(game.Forms.IsFormOnTop(FormType.LobbyTopForm));
			Assert.True((bool)TestGame.Field(game.Forms.Get(FormType.ResultLevelForm), "isWin"));
			Assert.Equal(difficulty + 1, game.Player.GameDifficult);
		}

		// Lost: a replay of level 17 at level 18 with one move; the store offers more moves, the
		// purchase is not paid, the player gives up and the level ends lost, back to the lobby.
		using (var game = new Game(18))
		{
			game.Open(board => board.MaxMoves = 1, 17);
			game.Drag(game.Chain(3));
			Assert.True(Until(() => game.Forms.IsFormOnTop(FormType.EndMoveForm)), "no offer of moves: " + game.State);
			Assert.Equal(0, game.Moves);
			var endMove = game.Forms.Get(FormType.EndMoveForm);
			((Button)TestGame.Field(endMove, "buyButton")).onClick.Invoke();
			Until(() => false, 0.05f, 1);
			Assert.Equal(0, game.Moves);
			Assert.True(game.Location.IsOpen);
			string log = Logged(() =>
			{
				((Button)TestGame.Field(endMove, "cancelButton")).onClick.Invoke();
				Assert.True(Until(() => !game.Location.IsOpen), "the level did not end");
			});
			Assert.Contains("custom event LevelCompleteData {\"LevelId\":17,\"Success\":false", log);
			Assert.True(game.Forms.Get(FormType.ResultLevelForm).IsOpen);
			Assert.True(game.Forms.IsFormOnTop(FormType.LobbyTopForm));
			Assert.False((bool)TestGame.Field(game.Forms.Get(FormType.ResultLevelForm), "isWin"));
			Assert.Equal(18, game.Player.CurrentLevel);
		}
	}

	[Fact]
	public void Play_ALinkOrDynamiteCannonShootsItsPieceOntoThePlainGemBelowIt()
	{
		// Level 13's two dynamite cannons start charged, level 11's link cannon charges as the
		// board settles; by the first turn's end each has shot. The chain lies far above them;
		// level 11's oil, which may spread onto the link cannon's target first, is left out.
		foreach (var (level, colour) in new[] { (13, 2), (11, 4) })
			using (var game = new Game(level))
			{
				game.Open(board => board.Gems.ForEach(g => { if (g.ElementType[0] == GemTypes.COLOR_INFECTION) g.ElementType[0] = GemTypes.COLOR_A; }));
				var cannons = new List<BoardElementData>();
				game.Frames.ForEach(line => cannons.AddRange(line.ConvertAll(f => f.Data).FindAll(d => d != null && d.ElementType[0] == GemTypes.COLOR_CANNON && d.ElementType[1] >= GemTypes.CANNON_LINK_GEM)));
				Assert.Equal(level == 13 ? 2 : 1, cannons.Count);
				game.Drag(game.Chain(colour));
				Assert.True(Until(() => game.State == "NONE"), "the turn did not end: " + game.State);
				Assert.All(cannons, c => Assert.Equal(c.ElementType[1] == GemTypes.CANNON_LINK_GEM ? GemTypes.COLOR_LINK : GemTypes.COLOR_DYNAMITE, game.Frames[c.Col + 1][c.Row].Data.ElementType[0]));
			}
	}

	[Fact]
	public void Tutorial_Level6sSelectorStep_IsDoneWithTheChainItPointsAt()
	{
		// Next on the selector's message, then a drag
		// over the cells the step lists: three yellow pieces, the selector among them.
		using (var game = new Game(6))
		{
			TestGame t = game.Test;
			var tutorial = t.Manager<TutorialManager>();
			game.Open();
			t.Click("TutorialForm", "nextButton");
			Assert.Equal(TutorialState.SelectYellowSelector, tutorial.GetCurrentState());
			var cells = ((List<LogicPoint>)TestGame.Field(game.Location, "tutorialSelectList")).ConvertAll(p => game.Frames[p.y][p.x]);
			Assert.Contains(cells, f => f.Data.IsSelector);
			game.Drag(cells);
			Assert.Equal(19, game.Moves);
			Assert.True(Until(() => tutorial.GetCurrentState() == TutorialState.SelectorUpgradeMessage), "the step was not done: " + game.State);
		}
	}
}
