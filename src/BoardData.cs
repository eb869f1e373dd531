using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// One level of the match-3 board, read from its line of cfg/levels.txt (LocalDataStorage keys the
/// lines by level number, 1-based). A line is a JSON object:
/// {"level":N, "setting":S, "width":W, "height":H, "moves":M, "energy":E, "friendsCount":F,
///  "friendsPrice":P, "goals":[11 counts: 0 bosses, 1-9 piece codes, 10 backs],
///  "spawn":[[code,kind,param,weight],...], "lockTimerBomb":[0,max],
///  "bosses":[{"type","health","shieldColor","prizes":[count by piece code],
///             "abilityParameters","abilityChances","abilityPerOnce":[3 each]}],
///  "board":[H lines of W cells [code,kind,param(,freeze,locked)]; [] an empty cell, [0] nothing],
///  "walls":[[col,row,top,left],...], "backs":[[col,row,level],...]}
/// </summary>
class BoardData
{
	private LocalDataStorage localDataStorage;
	private List<int[]> spawn = new List<int[]>();

	public int WIDTH;
	public int HEIGHT;
	public int Level;
	/// <summary>
	/// The location art of the level (background scene, podium, wall and object sprites).
	/// </summary>
	public int Setting;
	public int MaxMoves;
	public int EnergyPrice;
	/// <summary>
	/// A level with a friends gate needs FriendsCount friends online, or FriendsPrice gems.
	/// </summary>
	public int FriendsCount;
	public int FriendsPrice;
	/// <summary>
	/// Target counts by goal type: index 0 bosses, 1–9 piece codes, 10 backs.
	/// </summary>
	public List<int> Goals = new List<int>();
	public List<BossData> Bosses = new List<BossData>();
	public List<BoardElementData> Gems = new List<BoardElementData>();
	public List<BoardElementData> Walls = new List<BoardElementData>();
	public List<BoardElementData> Backs = new List<BoardElementData>();
	/// <summary>
	/// LocationForm's refill reads [1]: with that many lock timer bombs on the board it draws no
	/// bonus chest.
	/// </summary>
	public int[] lockTimerBombParameters = new int[2];

	public BoardData(LocalDataStorage localDataStorage)
	{
		this.localDataStorage = localDataStorage;
	}

	/// <summary>
	/// Reads the line of the given level (1-based) into fresh lists, and gives the player the
	/// level's setting.
	/// </summary>
	public void SetBoardData(int level, PlayerPersistentData player)
	{
		// Replace: a list given on the line takes the place of its default instead of adding to it.
		JsonSerializerSettings settings = new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace };
		LevelLine line = JsonConvert.DeserializeObject<LevelLine>(localDataStorage.GetLevelDataById(level), settings);

		Level = line.level;
		Setting = line.setting;
		WIDTH = line.width;
		HEIGHT = line.height;
		MaxMoves = line.moves;
		EnergyPrice = line.energy;
		FriendsCount = line.friendsCount;
		FriendsPrice = line.friendsPrice;
		Goals = line.goals;
		spawn = line.spawn;
		lockTimerBombParameters = line.lockTimerBomb;

		Bosses = new List<BossData>();
		foreach (BossLine b in line.bosses)
		{
			BossData boss = new BossData(b.type, b.health);
			boss.ShieldColor = b.shieldColor;
			boss.Prizes = b.prizes;
			boss.Abilities = new BossAbilityData(b.abilityParameters, b.abilityChances, b.abilityPerOnce);
			Bosses.Add(boss);
		}

		Gems = new List<BoardElementData>();
		for (int col = 0; col < line.board.Count; col++)
		{
			for (int row = 0; row < line.board[col].Count; row++)
			{
				int[] cell = line.board[col][row];
				if (cell.Length == 0)
				{
					continue;
				}
				int[] type = new int[3];
				System.Array.Copy(cell, type, System.Math.Min(cell.Length, 3));
				int freezed = cell.Length > 3 ? cell[3] : 0;
				bool locked = cell.Length > 4 && cell[4] != 0;
				Gems.Add(new BoardElementData(type, col, row, freezed, locked));
			}
		}

		Walls = new List<BoardElementData>();
		foreach (int[] w in line.walls)
		{
			BoardElementData wall = new BoardElementData(new int[3], w[0], w[1]);
			wall.TopWall = w[2];
			wall.LeftWall = w[3];
			Walls.Add(wall);
		}

		Backs = new List<BoardElementData>();
		foreach (int[] b in line.backs)
		{
			Backs.Add(new BoardElementData(new int[] { GemTypes.COLOR_BACK, b[2], 0 }, b[0], b[1]));
		}

		player.Setting = Setting;
	}

	/// <summary>
	/// A new piece for the top of the board, drawn by weight from the level's spawn list leaving
	/// out the excluded codes; with nothing left to draw its code is COLOR_NONE. Col and Row are -1.
	/// </summary>
	public BoardElementData GetRandomGem(int[] excluded)
	{
		List<int[]> choice = new List<int[]>();
		int total = 0;
		foreach (int[] s in spawn)
		{
			if (System.Array.IndexOf(excluded, s[0]) < 0 && s[3] > 0)
			{
				choice.Add(s);
				total += s[3];
			}
		}

		int[] type = new int[3];
		int roll = UnityEngine.Random.Range(0, total);
		foreach (int[] s in choice)
		{
			roll -= s[3];
			if (roll < 0)
			{
				System.Array.Copy(s, type, 3);
				break;
			}
		}
		return new BoardElementData(type, -1, -1);
	}

	/// <summary>
	/// A number unique to each cell of the board.
	/// </summary>
	public int GetPosIndex(int col, int row)
	{
		return col * WIDTH + row;
	}

	class LevelLine
	{
		public int level;
		public int setting = 1;
		public int width;
		public int height;
		public int moves;
		public int energy;
		public int friendsCount;
		public int friendsPrice;
		public List<int> goals = new List<int>();
		public List<int[]> spawn = new List<int[]>();
		public int[] lockTimerBomb = new int[2];
		public List<BossLine> bosses = new List<BossLine>();
		public List<List<int[]>> board = new List<List<int[]>>();
		public List<int[]> walls = new List<int[]>();
		public List<int[]> backs = new List<int[]>();
	}

	class BossLine
	{
		public int type;
		public int health;
		public int shieldColor;
		public List<int> prizes = new List<int>();
		public List<int> abilityParameters = new List<int> { 0, 0, 0 };
		public List<int> abilityChances = new List<int> { 0, 0, 0 };
		public List<int> abilityPerOnce = new List<int> { 0, 0, 0 };
	}
}
