/*
 * Answers board queries for a gem grid: which cells a gem can chain with, which cells a bomb or
 * selector covers, where a gem drops, whether walls block a step, and how to pair gems for a
 * reshuffle. The four setters store references to the owner's grid, wall and back maps and pet
 * table, and every query reads them live, so the setters must run before any query. Lookups take
 * (row, col) while frames are stored as frames[col][row] and walls and backs as map[col][row].
 * Chain searches go through canSelect, which checks colour, adjacency and walls via
 * canMovePointFromWalls and checkConers. getShuffles also rewrites type codes and lock flags in
 * the board data.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

class BoardSelectLogic
{
	public const int INTERACTIVE_RADIUS = 27;
	public const int MAX_TURNS_SEARCH = 10;
	public const int MAX_GEMS_PER_TURN_SEARCH = 3;
	public const int MAX_SHIFFLES_SEARCH = 10;
	public const int MAX_GEMS_PER_SHIFFLES_SEARCH = 3;


	//0 - elements
	List<List<BoardElementFrame>> frames;
	Dictionary<PetType, PetData> pets;
	//0 - col, 1 - row, 0 - top wall, 1 - left wall
	Dictionary<int, Dictionary<int, BoardElementFrame>> walls;
	//0 - col, 1 - row
	Dictionary<int, Dictionary<int, BoardElementFrame>> backs;

	int boardWidth;
	int boardHeight;

	/// <summary>
	/// Pairs of indexes into the four-wall list that canMovePointFromWalls builds for a diagonal
	/// step; checkConers blocks the step when both walls of any pair are set, so pairs (0,2),
	/// (1,3), (0,1) and (2,3) are tested while (0,3) and (1,2) are not.
	/// </summary>
	public List<LogicPoint> CORNER_SEARCH_INDEXES = new List<LogicPoint>{
		new LogicPoint(0,+2),
		new LogicPoint(1,+3),
		new LogicPoint(0,+1),
		new LogicPoint(2,+3)
	};
	/// <summary>
	/// Four orthogonal offsets; GetCollidedNeighbours adds x to Row and y to Col.
	/// </summary>
	public List<LogicPoint> COLLISION_SEARCH_INDEXES = new List<LogicPoint>{
		new LogicPoint(0, +1),
		new LogicPoint(0, -1),
		new LogicPoint(+1, 0),
		new LogicPoint(-1, 0)
	};
	/// <summary>
	/// Orthogonal offsets first, then diagonals; the chain searches take the first neighbour that
	/// fits in this order, so the order decides which chain is found.
	/// </summary>
	public List<LogicPoint> NEIGHBOURHOOD_INDEXES = new List<LogicPoint>{
		new LogicPoint(0, +1),
		new LogicPoint(0, -1),
		new LogicPoint(+1, 0),
		new LogicPoint(-1, 0),
		new LogicPoint(-1, +1),
		new LogicPoint(-1, -1),
		new LogicPoint(+1, +1),
		new LogicPoint(+1, -1)
	};
	/// <summary>
	/// Plus shape reaching three cells each way on both axes, 13 points with the centre listed
	/// once; getBombSelection returns it for type code 25 whatever the pet.
	/// </summary>
	public List<LogicPoint> GEM_CROSS_LEVELS = new List<LogicPoint>{
		new LogicPoint(-3, 0), new LogicPoint(-2, 0), new LogicPoint(-1, 0), new LogicPoint(0, 0), new LogicPoint(+1, 0), new LogicPoint(+2, 0), new LogicPoint(+3, 0),
		new LogicPoint(0, -3), new LogicPoint(0, -2), new LogicPoint(0, -1), new LogicPoint(0, +1), new LogicPoint(0, +2), new LogicPoint(0, +3)
	};
	/// <summary>
	/// Entry k reaches k+2 cells each side on the x axis, so entry 0 has 5 points and entry 4 has
	/// 13; getBombSelection picks the entry as PetGrade / 5, or 1 with no pet.
	/// </summary>
	public List<List<LogicPoint>> GEM_HORIZONTAL_LEVELS = new List<List<LogicPoint>>{
		new List<LogicPoint>{
			                 new LogicPoint(-2, 0), new LogicPoint(-1, 0), new LogicPoint(0, 0),
			                 new LogicPoint(+1, 0), new LogicPoint(+2, 0)
		},
		new List<LogicPoint>{
			new LogicPoint(-3, 0), new LogicPoint(-2, 0), new LogicPoint(-1, 0), new LogicPoint(0, 0),
			                new LogicPoint(+1, 0), new LogicPoint(+2, 0), new LogicPoint(+3, 0)
		},
		new List<LogicPoint>{
			new LogicPoint(-4, 0), new LogicPoint(-3, 0), new LogicPoint(-2, 0), new LogicPoint(-1, 0), new LogicPoint(0, 0),
			               new LogicPoint(+1, 0), new LogicPoint(+2, 0), new LogicPoint(+3, 0), new LogicPoint(+4, 0)
		},
		new List<LogicPoint>{
			new LogicPoint(-5, 0), new LogicPoint(-4, 0), new LogicPoint(-3, 0), new LogicPoint(-2, 0), new LogicPoint(-1, 0), new LogicPoint(0, 0),
			                      new LogicPoint(+1, 0), new LogicPoint(+2, 0), new LogicPoint(+3, 0), new LogicPoint(+4, 0), new LogicPoint(+5, 0)
		},
		new List<LogicPoint>{
			new LogicPoint(-6, 0), new LogicPoint(-5, 0), new LogicPoint(-4, 0), new LogicPoint(-3, 0), new LogicPoint(-2, 0), new LogicPoint(-1, 0), new LogicPoint(0, 0),
			                      new LogicPoint(+1, 0), new LogicPoint(+2, 0), new LogicPoint(+3, 0), new LogicPoint(+4, 0), new LogicPoint(+5, 0), new LogicPoint(+6, 0)
		}
	};

	/// <summary>
	/// Same reach per entry as GEM_HORIZONTAL_LEVELS, laid along the y axis instead.
	/// </summary>
	public List<List<LogicPoint>> GEM_VERTICAL_LEVELS = new List<List<LogicPoint>>{
		new List<LogicPoint>{
			                 new LogicPoint(0, -2), new LogicPoint(0, -1), new LogicPoint(0, 0),
			                 new LogicPoint(0, +1), new LogicPoint(0, +2)
		},
		new List<LogicPoint>{
			new LogicPoint(0, -3), new LogicPoint(0, -2), new LogicPoint(0, -1), new LogicPoint(0, 0),
			                new LogicPoint(0, +1), new LogicPoint(0, +2), new LogicPoint(0, +3)
		},
		new List<LogicPoint>{
			new LogicPoint(0, -4), new LogicPoint(0, -3), new LogicPoint(0, -2), new LogicPoint(0, -1), new LogicPoint(0, 0),
			               new LogicPoint(0, +1), new LogicPoint(0, +2), new LogicPoint(0, +3), new LogicPoint(0, +4)
		},
		new List<LogicPoint>{
			new LogicPoint(0, -5), new LogicPoint(0, -4), new LogicPoint(0, -3), new LogicPoint(0, -2), new LogicPoint(0, -1), new LogicPoint(0, 0),
			                      new LogicPoint(0, +1), new LogicPoint(0, +2), new LogicPoint(0, +3), new LogicPoint(0, +4), new LogicPoint(0, +5)
		},
		new List<LogicPoint>{
			new LogicPoint(0, -6), new LogicPoint(0, -5), new LogicPoint(0, -4), new LogicPoint(0, -3), new LogicPoint(0, -2), new LogicPoint(0, -1), new LogicPoint(0, 0),
			                      new LogicPoint(0, +1), new LogicPoint(0, +2), new LogicPoint(0, +3), new LogicPoint(0, +4), new LogicPoint(0, +5), new LogicPoint(0, +6)
		}
	};

	/// <summary>
	/// Area shapes, each listing the centre first: a plus (5), a 3x3 square (9), a diamond of
	/// radius 2 (13), a 5x5 square (25), a diamond of radius 3 (25) and a 7x7 square (49). Any
	/// index used on it must lie in 0..5.
	/// </summary>
	public List<List<LogicPoint>> GEM_SELECTOR_LEVELS = new List<List<LogicPoint>>{
		new List<LogicPoint>{
			                 new LogicPoint(0, 0),
			               new LogicPoint(-1, 0), new LogicPoint(+1, 0),
			                 new LogicPoint(0, -1),
			                 new LogicPoint(0, +1)
		},
		new List<LogicPoint>{
			new LogicPoint(0, 0),
			new LogicPoint(-1, -1), new LogicPoint(0, -1), new LogicPoint(+1, -1),
			new LogicPoint(-1, 0), new LogicPoint(+1, 0),
			new LogicPoint(-1, +1), new LogicPoint(0, +1), new LogicPoint(+1, +1)
		},
		new List<LogicPoint>{
			new LogicPoint(0, 0),
			                 new LogicPoint(0, -2),
			                 new LogicPoint(-1, -1), new LogicPoint(0, -1), new LogicPoint(+1, -1),
			new LogicPoint(-2, 0), new LogicPoint(-1, 0), new LogicPoint(+1, 0), new LogicPoint(+2, 0),
			                 new LogicPoint(-1, +1), new LogicPoint(0, +1), new LogicPoint(+1, +1),
			                 new LogicPoint(0, +2)
		},
		new List<LogicPoint>{
			new LogicPoint(0, 0),
			new LogicPoint(-2,-2), new LogicPoint(-1,-2), new LogicPoint(0,-2), new LogicPoint(+1,-2), new LogicPoint(+2,-2),
			new LogicPoint(-2,-1), new LogicPoint(-1,-1), new LogicPoint(0,-1), new LogicPoint(+1,-1), new LogicPoint(+2,-1),
			new LogicPoint(-2,0),  new LogicPoint(-1,0),                  new LogicPoint(+1,0),  new LogicPoint(+2,0),
			new LogicPoint(-2,+1), new LogicPoint(-1,+1), new LogicPoint(0,+1), new LogicPoint(+1,+1), new LogicPoint(+2,+1),
			new LogicPoint(-2,+2), new LogicPoint(-1,+2), new LogicPoint(0,+2), new LogicPoint(+1,+2), new LogicPoint(+2,+2)
		},
		new List<LogicPoint>{
			new LogicPoint(0, 0),
			                 new LogicPoint(0,-3),
			                 new LogicPoint(-1,-2), new LogicPoint(0,-2), new LogicPoint(+1,-2),
			new LogicPoint(-2,-1), new LogicPoint(-1,-1), new LogicPoint(0,-1), new LogicPoint(+1,-1), new LogicPoint(+2,-1),
			new LogicPoint(-3,0),  new LogicPoint(-2,0),  new LogicPoint(-1,0), new LogicPoint(+1,0),  new LogicPoint(+2,0),  new LogicPoint(+3,0),
			new LogicPoint(-2,+1), new LogicPoint(-1,+1), new LogicPoint(0,+1), new LogicPoint(+1,+1), new LogicPoint(+2,+1),
			                 new LogicPoint(-1,+2), new LogicPoint(0,+2),        new LogicPoint(+1,+2),
			                                      new LogicPoint(0,+3)
		},
		new List<LogicPoint>{
			new LogicPoint(0, 0),
			new LogicPoint(-3,-3), new LogicPoint(-2,-3), new LogicPoint(-1,-3), new LogicPoint(0,-3), new LogicPoint(+1,-3), new LogicPoint(+2,-3), new LogicPoint(+3,-3),
			new LogicPoint(-3,-2), new LogicPoint(-2,-2), new LogicPoint(-1,-2), new LogicPoint(0,-2), new LogicPoint(+1,-2), new LogicPoint(+2,-2), new LogicPoint(+3,-2),
			new LogicPoint(-3,-1), new LogicPoint(-2,-1), new LogicPoint(-1,-1), new LogicPoint(0,-1), new LogicPoint(+1,-1), new LogicPoint(+2,-1), new LogicPoint(+3,-1),
			new LogicPoint(-3,0),  new LogicPoint(-2,0),  new LogicPoint(-1,0),  			           new LogicPoint(+1,0), new LogicPoint(+2,0), new LogicPoint(+3,0),
			new LogicPoint(-3,+1), new LogicPoint(-2,+1), new LogicPoint(-1,+1), new LogicPoint(0,+1), new LogicPoint(+1,+1), new LogicPoint(+2,+1), new LogicPoint(+3,+1),
			new LogicPoint(-3,+2), new LogicPoint(-2,+2), new LogicPoint(-1,+2), new LogicPoint(0,+2), new LogicPoint(+1,+2), new LogicPoint(+2,+2), new LogicPoint(+3,+2),
			new LogicPoint(-3,+3), new LogicPoint(-2,+3), new LogicPoint(-1,+3), new LogicPoint(0,+3), new LogicPoint(+1,+3), new LogicPoint(+2,+3), new LogicPoint(+3,+3)
		}
	};

	public BoardSelectLogic ()
	{
	}
	/// <summary>
	/// Stores the grid reference, so later changes by the owner are seen here; width and height
	/// bound the scans in getPossibleMoves and getShuffles.
	/// </summary>
	public void SetBoardData(List<List<BoardElementFrame>> frames, int boardWidth, int boardHeight)
	{
		this.frames = frames;
		this.boardWidth = boardWidth;
		this.boardHeight = boardHeight;
	}
	/// <summary>
	/// The wall map is keyed by col, then row; as hasWallBeetween reads it, a wall cell's TopWall
	/// lies between it and col-1 in the same row, and its LeftWall between it and row-1 in the same
	/// col.
	/// </summary>
	public void SetWallsData(Dictionary<int, Dictionary<int, BoardElementFrame>> walls)
	{
		this.walls = walls;
	}
	public void SetBacksData(Dictionary<int, Dictionary<int, BoardElementFrame>> backs) 
	{
		this.backs = backs;
	}
	/// <summary>
	/// getCurrentPetByColor looks pets up by casting a gem's first type code to PetType.
	/// </summary>
	public void SetPetData(Dictionary<PetType, PetData> pets)
	{
		this.pets = pets;
	}


	/// <summary>
	/// Cells outside the grid count as not full, so the board edge and the -1 col read as empty.
	/// </summary>
	bool isFullFrame(int row, int col){
		bool b = false;
		if ((col >= 0 && col < frames.Count) && (row >= 0 && row < frames[col].Count)) {
			b = frames [col] [row].Data != null;
			return b;
		}
		return b;
	}

	/// <summary>
	/// Returns null outside the grid; the frame itself may still hold null Data for an empty cell.
	/// </summary>
	public BoardElementFrame getFrame(int row, int col){
		if ((col >= 0 && col < frames.Count) && (row >= 0 && row < frames[col].Count)) {
			return frames[col][row];
		}
		return null;
	}

	/// <summary>
	/// Collects the distinct orthogonal neighbours of the selected gems that can collide, leaving
	/// out those with first type code 9, frozen or locked ones. Each selected frame must have Data.
	/// Contains keeps a neighbour shared by two selected gems only once, and order follows the
	/// selection, then the offset order.
	/// </summary>
	public List<BoardElementFrame> GetCollidedNeighbours (List<BoardElementFrame> selectedList)
	{
		List<BoardElementFrame> list = new List<BoardElementFrame>();
		for (int i = 0; i < selectedList.Count; i++) {
			for (int j = 0; j < COLLISION_SEARCH_INDEXES.Count; j++) {
				LogicPoint p = new LogicPoint (selectedList [i].Data.Row + COLLISION_SEARCH_INDEXES [j].x, selectedList [i].Data.Col + COLLISION_SEARCH_INDEXES [j].y);
				BoardElementFrame neibFrame = getFrame (p.x, p.y);
				if (neibFrame != null && neibFrame.Data != null && neibFrame.Data.CanCollide) {
					if (neibFrame.Data.ElementType [0] == 9 && neibFrame.Data.ElementType [0] != 0) {
						continue;
					}
					if (neibFrame.Data.Freezed > 0 || neibFrame.Data.Locked){
						continue;
					}
					if (!list.Contains (neibFrame)) {
						list.Add (neibFrame);
					}
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Returns the cell a gem drops into: straight down (col+1) if it is empty and no top wall is
	/// there, else diagonally when the line above the target stays filled and the walls allow the
	/// step. null means no place. With col -1, row 3 the straight check looks at (3,0).
	/// </summary>
	public LogicPoint getBottomPlace (BoardElementData gem){
		int cCol = gem.Col;
		int cRow = gem.Row;

		if (!isFullFrame(cRow, cCol+1) && getTopWall(cRow,cCol+1) == 0) {
			return new LogicPoint(cRow, cCol+1);
		}
		// A gem at col -1 only gets the straight check; the diagonal cells are not tried.
		if (cCol == - 1) return null;
		// Row-1 is tried before row+1, so when both are free the gem goes to row-1; this step
		// passes dCol 1 and dRow -1 to canMovePointFromWalls.
		if (!isFullFrame(cRow-1, cCol+1) && isEmptyLine(cRow-1,cCol+1) && canMovePointFromWalls(gem,1,-1)) {
			return new LogicPoint(cRow-1, cCol + 1);
		}
		if (!isFullFrame(cRow+1, cCol+1) && isEmptyLine(cRow+1,cCol+1) && canMovePointFromWalls(gem,1, 1)) {
			return new LogicPoint(cRow+1, cCol + 1);
		}
		return null;
	}

	/// <summary>
	/// Walks from col toward -1 in the same row: a top wall at (row, i+1) ends the walk with true,
	/// the first filled frame gives true only if it cannot fall, and running past -1 with nothing
	/// found gives false. For row 2, col 4 it reads wall (2,5) and frame (2,4), then wall (2,4) and
	/// frame (2,3), on to wall (2,0).
	/// </summary>
	public bool isEmptyLine (int row, int col){
		for (int i = col; i >= -1; i--) {
			BoardElementFrame frame = getFrame (row, i);
			BoardElementFrame wallFrame = getWall (row, i + 1);
			if (wallFrame != null && wallFrame.Data != null && wallFrame.Data.TopWall != 0) {
				return true;
			}
			if (frame != null && frame.Data != null) {
				return !frame.Data.CanFall;
			}
		}
		return false;
	}

	/// <summary>
	/// Only an unlocked, unfrozen selector gets a shape; the pet matched by its colour picks the
	/// entry through PetView, and with no pet entry 1, the 3x3 square, is used. The result is the
	/// shared field list itself, so changing it changes the field.
	/// </summary>
	public List<LogicPoint> getSelectorSelection(BoardElementData gem)
	{
		if (gem == null) return null;
		if (gem.IsSelector && !gem.Locked && gem.Freezed == 0)
		{
			PetData pet = getCurrentPetByColor(gem.ElementType[0]);
			int petView = (pet == null)?1:pet.PetView;
			return GEM_SELECTOR_LEVELS[petView];
		}
		return null;
	}
	/// <summary>
	/// Locked or frozen gems get null. Code 25 gets the cross; other bombs choose by
	/// ElementType[2]: 1 horizontal line, 2 vertical line, 3 selector shape, 4 the 7x7 square, any
	/// other value null. The level is PetGrade / 5, so grade 7 gives 1 and a horizontal reach of 3.
	/// </summary>
	public List<LogicPoint> getBombSelection(BoardElementData gem){
		if (gem == null) return null;
		if (gem.IsBomb || gem.ElementType[0] == 25) {
			if (!gem.Locked && gem.Freezed == 0){
				PetData pet = getCurrentPetByColor(gem.ElementType[0]);

				if (gem.ElementType [0] == 25) {
					return GEM_CROSS_LEVELS;
				}
				int petView = (pet == null) ? 1 : pet.PetGrade / 5;
				switch (gem.ElementType [2]) {
				case 1:
					return GEM_HORIZONTAL_LEVELS [petView];
				case 2:
					return GEM_VERTICAL_LEVELS [petView];
				case 3:
					return GEM_SELECTOR_LEVELS [petView];
				case 4:
					return GEM_SELECTOR_LEVELS [5];
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Returns null when the colour has no pet; pets must already be set.
	/// </summary>
	public PetData getCurrentPetByColor(int elementColor){
		if (pets.ContainsKey ((PetType)elementColor)) {
			return pets [(PetType)elementColor];
		}
		return null;
	}
	/// <summary>
	/// Decides whether a one-cell step of dCol, dRow from the gem crosses a wall. Orthogonal steps
	/// read the single wall between the two cells, taken at the cell with the larger index.
	/// Diagonal steps gather the four wall edges that meet at the shared corner and let checkConers
	/// decide. Any other delta, including 0,0, returns true.
	/// </summary>
	public bool canMovePointFromWalls (BoardElementData from, int dCol, int dRow){
		List<int>corners = new List<int> ();
		if (dRow == -1 && dCol == 0) {
			return getLeftWall (from.Row, from.Col) == 0;
		} else if (dRow == 1 && dCol == 0) {
			return getLeftWall (from.Row + 1, from.Col) == 0;
		} else if (dRow == 0 && dCol == 1) {
			return getTopWall (from.Row, from.Col + 1) == 0;
		} else if (dRow == 0 && dCol == -1) {
			return getTopWall (from.Row, from.Col) == 0;
		} else if (dRow == -1 && dCol == -1) {
			// Each diagonal branch lists its edges in a fixed order, because checkConers pairs
			// them by position through CORNER_SEARCH_INDEXES.
			corners.Add (getTopWall (from.Row - 1, from.Col));
			corners.Add (getLeftWall (from.Row, from.Col - 1));
			corners.Add (getTopWall (from.Row, from.Col));
			corners.Add (getLeftWall (from.Row, from.Col));
			return checkConers(corners);
		} else if (dRow == -1 && dCol == 1) {
			corners.Add (getLeftWall (from.Row, from.Col));
			corners.Add (getTopWall (from.Row, from.Col + 1));
			corners.Add (getLeftWall (from.Row, from.Col + 1));
			corners.Add (getTopWall (from.Row - 1, from.Col + 1));
			return checkConers(corners);
		} else if (dRow == 1 && dCol == -1) {
			corners.Add (getLeftWall (from.Row + 1, from.Col - 1));
			corners.Add (getTopWall (from.Row + 1, from.Col));
			corners.Add (getLeftWall (from.Row + 1, from.Col));
			corners.Add (getTopWall (from.Row, from.Col));
			return checkConers(corners);
		} else if (dRow == 1 && dCol == 1) {
			corners.Add (getTopWall (from.Row, from.Col + 1));
			corners.Add (getLeftWall (from.Row + 1, from.Col));
			corners.Add (getTopWall (from.Row + 1, from.Col + 1));
			corners.Add (getLeftWall (from.Row + 1, from.Col + 1));
			return checkConers(corners);
		}
		return true;
	}

	/// <summary>
	/// Gives false unless exactly four values arrive, then blocks when both walls of a listed pair
	/// are set. With [1,0,1,0] pair (0,2) blocks; with [1,0,0,1] no listed pair has both set, so
	/// the step is allowed.
	/// </summary>
	bool checkConers(List<int> corners){
		if (corners.Count != CORNER_SEARCH_INDEXES.Count) {
			return false;
		}

		for (int i = 0; i < CORNER_SEARCH_INDEXES.Count; i++) {
			LogicPoint p = CORNER_SEARCH_INDEXES [i];
			if (corners [p.x] != 0 && corners [p.y] != 0) {
				return false;
			}
		}

		return true;
	}
		
	/// <summary>
	/// The position difference is the step, so cells more than one apart get true from the fallback
	/// in canMovePointFromWalls.
	/// </summary>
	public bool canSeeTwoElementsFromWalls (BoardElementData fromFrame, BoardElementData  toFrame){
		return canMovePointFromWalls(fromFrame,toFrame.Col - fromFrame.Col, toFrame.Row - fromFrame.Row);
	}

	/// <summary>
	/// Keyed by col, then row; null when either key is missing.
	/// </summary>
	public BoardElementFrame getBack(int row, int col) {
		if (backs.ContainsKey (col) && backs [col].ContainsKey(row)) {
			return backs [col] [row];
		}
		return null;
	}

	public BoardElementFrame getWall(int row, int col){
		if (walls.ContainsKey (col) && walls [col].ContainsKey(row)) {
			return walls [col] [row];
		}
		return null;
	}

	/// <summary>
	/// 0 means no wall, also for cells missing from the map.
	/// </summary>
	public int getTopWall(int row, int col){
		BoardElementFrame frame = getWall (row, col);
		if (frame != null && frame.Data != null) {
			return frame.Data.TopWall;
		}
		return 0;
	}
	public int getLeftWall(int row, int col){
		BoardElementFrame frame = getWall (row, col);
		if (frame != null && frame.Data != null) {
			return frame.Data.LeftWall;
		}
		return 0;
	}
	public bool hasWallBetweenElements(BoardElementData fromFrame, BoardElementData toFrame){
		return hasWallBeetween(fromFrame.Row, fromFrame.Col, toFrame.Row, toFrame.Col);
	}
	/// <summary>
	/// Only orthogonal neighbours are tested; diagonal or distant pairs give false, unlike
	/// canMovePointFromWalls, which handles diagonals.
	/// </summary>
	public bool hasWallBeetween (int fromRow, int fromCol, int toRow, int toCol){
		int d_col = toCol - fromCol;
		int d_row = toRow - fromRow;
		BoardElementFrame wall = null;
		if (d_col == 0 && d_row == 1) {
			wall = getWall (fromRow + 1, fromCol);
			if (wall != null && wall.Data != null && wall.Data.LeftWall != 0) {
				return true;
			}
		} else if (d_col == 0 && d_row == -1) {
			wall = getWall (fromRow, fromCol);
			if (wall != null && wall.Data != null  && wall.Data.LeftWall != 0) {
				return true;
			}
		} else if (d_col == 1 && d_row == 0) {
			wall = getWall (fromRow, fromCol + 1);
			if (wall != null && wall.Data != null  && wall.Data.TopWall != 0) {
				return true;
			}
		} else if (d_col == -1 && d_row == 0) {
			wall = getWall (fromRow, fromCol);
			if (wall != null && wall.Data != null && wall.Data.TopWall != 0) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Scans rows, then cols, for playable gems that can start a selection, grows a chain of up to
	/// three from each with foundPosibleTurn, and keeps chains of three that pass
	/// CheckTurnWithSelector. A gem can appear in several kept chains.
	/// </summary>
	public List<List<BoardElementFrame>> getPossibleMoves(){
		int i = 0, j = 0;
		BoardElementFrame frame;
		List<List<BoardElementFrame>> possibleMoves = new List<List<BoardElementFrame>>();

		int rows = boardHeight;
		int cols = boardWidth;

		for (i = 0; i < rows; i++) {
			for (j = 0; j < cols; j++) {
				frame = getFrame (i, j);
				if (frame != null && frame.Data != null && frame.Data.Playable && frame.Data.CanSelectOnMouseDown) {
					List<BoardElementFrame> turn = new List<BoardElementFrame>();
					turn.Add (frame);
					foundPosibleTurn (frame, turn);
					if (turn.Count > 2 && CheckTurnWithSelector(turn)) {
						possibleMoves.Add (turn);
					}
					// Checked after each start gem, so at most MAX_TURNS_SEARCH chains come back.
					if (possibleMoves.Count >= MAX_TURNS_SEARCH) return possibleMoves;
				}
			}
		}
		return possibleMoves;
	}

	/// <summary>
	/// Greedy and depth-first: it takes the first neighbour in NEIGHBOURHOOD_INDEXES order that
	/// canSelect accepts, recurses from it and stops. It does not back up when that branch ends
	/// short, so a start gem can yield fewer than three even when another path exists.
	/// </summary>
	void foundPosibleTurn(BoardElementFrame gem, List<BoardElementFrame> turn){

		List<BoardElementFrame> list = new List<BoardElementFrame>();
		BoardElementFrame neibor;
		int cCol = 0;
		int cRow = 0;
		for (int j = 0; j < NEIGHBOURHOOD_INDEXES.Count; j++) {
			if (turn.Count >= MAX_GEMS_PER_TURN_SEARCH) {
				break;
			}
			cCol = gem.Data.Col + NEIGHBOURHOOD_INDEXES [j].y;
			cRow = gem.Data.Row + NEIGHBOURHOOD_INDEXES [j].x;
			neibor = getFrame (cRow, cCol);

			bool checkType = true;
			if (neibor != null && neibor.Data != null && neibor.Data.CanSelect &&  !turn.Contains(neibor)) {
				// An unlocked selector start skips the colour check for default, unlocked
				// neighbours and same-colour ones; a non-default or locked neighbour of another
				// colour keeps the check, which canSelect then refuses unless code 23 is involved.
				if (gem.Data.IsSelector && !gem.Data.Locked) {
					checkType = false;
					if (!neibor.Data.IsDefault || neibor.Data.Locked) {
						if (neibor.Data.ElementType [0] != gem.Data.ElementType [0]) {
							checkType = true;
						}
					}
				}
				if (canSelect(gem.Data, neibor.Data, checkType)) {
					turn.Add(neibor);
					if (turn.Count < MAX_GEMS_PER_TURN_SEARCH) {
						foundPosibleTurn (neibor, turn);
					}
					break;
				} 
			}
		}
	}

	/// <summary>
	/// Finds the last member whose ElementType[1] is 3 and compares its colour with its chain
	/// neighbours; when both exist the later check decides, so [red, selector red, blue] gives
	/// false and [blue, selector red, red] gives true. A chain without such a member passes.
	/// </summary>
	bool CheckTurnWithSelector(List<BoardElementFrame> turn){
		bool returnValue = true;
		int index = -1;
		for (int i = 0; i < turn.Count; i++) {
			if (turn [i].Data != null && turn [i].Data.ElementType [1] == 3) {
				index = i;
			}
		}
		if (index != -1) {
			if (index - 1 >= 0) {
				if (turn [index - 1].Data.ElementType [0] != turn [index].Data.ElementType [0]) {
					returnValue = false;
				} else {
					returnValue = true;
				}
			}
			if (index + 1 < turn.Count) {
				if (turn [index + 1].Data.ElementType [0] != turn [index].Data.ElementType [0]) {
					returnValue = false;
				} else {
					returnValue = true;
				}
			}
		}
		return returnValue;
	}

	/// <summary>
	/// Two gems link when colours match (or either has code 23, or checkType is false), they lie at
	/// most one apart in both row and col, diagonals included, and the walls allow the step.
	/// </summary>
	public bool canSelect(BoardElementData fromFrame, BoardElementData toFrame, bool checkType){
		if (fromFrame == null || toFrame == null) return false;
		if (checkType && fromFrame.ElementType[0] != toFrame.ElementType[0] && fromFrame.ElementType [0] != 23 && toFrame.ElementType [0] != 23) {
			return false;
		}
		LogicPoint p1 = new LogicPoint (fromFrame.Row, fromFrame.Col);
		LogicPoint p2 = new LogicPoint (toFrame.Row, toFrame.Col);
		if (Math.Abs (p1.x - p2.x) > 1 || Math.Abs (p1.y - p2.y) > 1) {
			return false;
		}
		return canSeeTwoElementsFromWalls (fromFrame, toFrame);
	}

	/// <summary>
	/// Frozen or locked gems cannot start a selection; null data also gives false.
	/// </summary>
	public bool canSelectOnMouseDown(BoardElementData data){
		if (data == null) return false;
		if (data.Freezed > 0 || data.Locked)return false;
		return true;
	}

	/// <summary>
	/// Same greedy walk as foundPosibleTurn, but with no colour check and both gems required
	/// unlocked, giving chains of up to MAX_GEMS_PER_SHIFFLES_SEARCH positions that getShuffles can
	/// recolour.
	/// </summary>
	void foundNearsGems (BoardElementFrame gem, List<BoardElementFrame> turn){
		List<BoardElementFrame> list = new List<BoardElementFrame>();
		BoardElementFrame neibor;
		int cCol = 0;
		int cRow = 0;
		for (int j = 0; j < NEIGHBOURHOOD_INDEXES.Count; j++) {
			if (turn.Count >= MAX_GEMS_PER_SHIFFLES_SEARCH) {
				break;
			}
			cCol = gem.Data.Col + NEIGHBOURHOOD_INDEXES [j].y;
			cRow = gem.Data.Row + NEIGHBOURHOOD_INDEXES [j].x;
			neibor = getFrame (cRow, cCol);

			if (neibor != null && neibor.Data != null && neibor.Data.CanSelect && !gem.Data.Locked && !neibor.Data.Locked && !turn.Contains(neibor)) {

				if (canSelect (gem.Data, neibor.Data, false)) {
					turn.Add (neibor);
					if (turn.Count >= MAX_GEMS_PER_SHIFFLES_SEARCH) {
						break;
					}
					foundNearsGems (neibor, turn);
					break;
				}
			}
		}
	}
	/// <summary>
	/// Builds a flat list in which entries 2k and 2k+1 form one pair. It collects unlocked
	/// interactable gems, up to 10 colour-blind chains and buckets for type codes 1 to 5, then
	/// either recolours one chain in place or pairs chain members with gems of one bucket colour,
	/// and finally pairs the leftovers at random. Returns null when no three positions link
	/// anywhere.
	/// </summary>
	public List<BoardElementFrame> getShuffles(){
		List<BoardElementFrame> shuffles = new List<BoardElementFrame> ();
		BoardElementFrame frame = null;
		int cols = boardWidth;
		int rows = boardHeight;
		List<List<BoardElementFrame>> elements = new List<List<BoardElementFrame>> ();
		for (int i = 0; i < 5; i++) {
			elements.Add (new List<BoardElementFrame> ());
		}
		List<List<BoardElementFrame>> possibleMoves = new List<List<BoardElementFrame>>();
		List<BoardElementFrame> turn = null;
		List<BoardElementFrame> checkedFrames = new List<BoardElementFrame> ();
		int count = 0;
		// Column-major scan; locked gems and code 23 are kept out of every list.
		for (int i = 0; i < cols; i++) {
			for (int j = 0; j < rows; j++) {
				frame = getFrame (j, i);
				if (frame == null || frame.Data == null || !frame.Data.Interactable) {
					continue;
				}
				count ++;
				if (!frame.Data.Locked && frame.Data.ElementType [0] != 23) {
					if (frame.Data.CanSelect) {
						checkedFrames.Add (frame);
						if (possibleMoves.Count < 10) {
							turn = new List<BoardElementFrame> ();
							turn.Add (frame);
							foundNearsGems (frame, turn);
							if (turn.Count > 2) {
								possibleMoves.Add (turn);
							}
						}
					}
					// Codes 1..5 map to buckets 0..4; gems that can start a selection go to the
					// front and move-only ones to the back, so a bucket's first entry can start
					// one whenever any member can.
					int index = frame.Data.ElementType [0] - 1;
					if (frame.Data.CanSelectOnMouseDown) {
						if (index < elements.Count) {
							elements [index].Insert (0, frame);
						}
					} else if(frame.Data.CanSelectOnMouseMove) {
						if (index < elements.Count) {
							elements [index].Add (frame);
						}
					}
				}
			}
		}

		if (possibleMoves.Count == 0) {
			return null;
		}

		// Keeps only buckets with three or more gems and a start-capable first entry; going
		// backwards stops RemoveAt from shifting unvisited indexes.
		for (int i = elements.Count - 1; i >= 0; i--) {
			if (elements [i].Count < 3 || !elements[i][0].Data.CanSelectOnMouseDown) {
				elements.RemoveAt (i);
				continue;
			}
		}
		BoardElementFrame startFrame = null;
		BoardElementFrame middleFrame = null;
		int index2 = 0;

		// With no usable bucket, the first chain whose head can start a selection is recoloured by
		// copying the head's type codes into members 1 and 2; those three leave the pool before
		// the rest is paired. null when no head qualifies.
		if (elements.Count == 0) {
			
			for (int i = 0; i < possibleMoves.Count; i++) {
				turn = possibleMoves [i];
				if (turn [0].Data.CanSelectOnMouseDown) {
					int index = checkedFrames.IndexOf (turn [0]);
					if (index != -1) {
						checkedFrames.RemoveAt (index);
					}
					turn [0].Data.ElementType.CopyTo (turn [1].Data.ElementType, 0);
					index = checkedFrames.IndexOf (turn [1]);
					if (index != -1) {
						checkedFrames.RemoveAt (index);
					}
					turn [0].Data.ElementType.CopyTo (turn [2].Data.ElementType, 0);
					index = checkedFrames.IndexOf (turn [2]);
					if (index != -1) {
						checkedFrames.RemoveAt (index);
					}
					// Each pass pairs two random leftovers; Random.Range with ints excludes the
					// upper bound, and with an odd count one gem stays unpaired.
					while (checkedFrames.Count > 1) {
						//GET COMMON TURN
						int index3 = UnityEngine.Random.Range (0, checkedFrames.Count);
						startFrame = checkedFrames [index3];
						checkedFrames.RemoveAt (index3);
						int index4 = UnityEngine.Random.Range (0, checkedFrames.Count);
						middleFrame = checkedFrames [index4];
						checkedFrames.RemoveAt (index4);
						if (startFrame == null || middleFrame == null) {
							Sos.Debug ("ERROR: shuffle 4");
						}

						shuffles.Add (startFrame);
						shuffles.Add (middleFrame);
					}
					return shuffles;
				}
			}
			return null;
		} 

		// Picks a random bucket and a random chain; cmp is the bucket's colour.
		int index5 = UnityEngine.Random.Range (0, elements.Count);
		List<BoardElementFrame> random_elements = elements[index5];
		turn = possibleMoves [UnityEngine.Random.Range (0, possibleMoves.Count)];
		int cmp = random_elements[0].Data.ElementType[0];

		startFrame = turn [0];
		// A head of another colour that cannot start a selection is paired with the bucket's first
		// gem and dropped from the chain. startFrame still holds that old head, so the next
		// branch, which needs colour cmp, is skipped after this one.
		if (startFrame.Data.ElementType [0] != cmp && !startFrame.Data.CanSelectOnMouseDown) {
			middleFrame = random_elements [0];
			random_elements.RemoveAt (0);

			startFrame = turn [0];
			turn.RemoveAt (0);

			shuffles.Add (startFrame);
			shuffles.Add (middleFrame);
			if (startFrame == null || middleFrame == null) {
				Sos.Debug ("ERROR: shuffle 1");
			}
			index2 = checkedFrames.IndexOf (startFrame);
			if (index2 != -1) {
				checkedFrames.RemoveAt (index2);
			}
			index2 = checkedFrames.IndexOf (middleFrame);
			if (index2 != -1) {
				checkedFrames.RemoveAt (index2);
			}
		}

		// A head of colour cmp that cannot start a selection swaps type codes and lock flags with
		// the bucket's first gem right in the data, through new three-element arrays, and that gem
		// goes back on the end of the bucket.
		if (startFrame.Data.ElementType [0] == cmp && !startFrame.Data.CanSelectOnMouseDown) {
			middleFrame = random_elements [0];
			random_elements.RemoveAt (0);

			startFrame = turn [0];
			turn.RemoveAt (0);
			int index3 = random_elements.IndexOf (startFrame);
			if (index3 != -1) {
				random_elements.RemoveAt (index3);
			}
			int[] start_store = new int[3];
			int[] middle_store = new int[3];
			startFrame.Data.ElementType.CopyTo (start_store, 0);
			middleFrame.Data.ElementType.CopyTo (middle_store, 0);
			startFrame.Data.ElementType = middle_store;
			middleFrame.Data.ElementType = start_store;
			bool locked = middleFrame.Data.Locked;
			middleFrame.Data.Locked = startFrame.Data.Locked;
			startFrame.Data.Locked = locked;

			index3 = checkedFrames.IndexOf (startFrame);
			if (index3 != -1) {
				checkedFrames.RemoveAt (index3);
			}
			index3 = checkedFrames.IndexOf (middleFrame);
			if (index3 != -1) {
				checkedFrames.RemoveAt (index3);
			}

			random_elements.Add (middleFrame);
		}

		// Chain members already in the bucket stay as they are: they leave both the chain and the
		// bucket, walking backwards so RemoveAt skips nothing.
		for (int i = turn.Count - 1; i >= 0; i--) {
			startFrame = turn [i];
			index2 = random_elements.IndexOf (startFrame);
			if (index2 >= 0) {
				turn.RemoveAt (i);
				random_elements.RemoveAt (index2);
				index2 = checkedFrames.IndexOf (startFrame);
				if (index2 != -1) {
					checkedFrames.RemoveAt (index2);
				}
				index2 = checkedFrames.IndexOf (middleFrame);
				if (index2 != -1) {
					checkedFrames.RemoveAt (index2);
				}
			}
		}

		// Each remaining chain member is paired with a random bucket gem, which is then used up.
		for(int i = 0; i < turn.Count; i++) {
			startFrame = turn [i];
			int turnedIndex = UnityEngine.Random.Range (0, random_elements.Count);
			middleFrame = random_elements [turnedIndex];
			random_elements.RemoveAt (turnedIndex);
			shuffles.Add (startFrame);
			shuffles.Add (middleFrame);
			if (startFrame == null || middleFrame == null) {
				Sos.Debug ("ERROR: shuffle 2");
			}
			index2 = checkedFrames.IndexOf (startFrame);
			if (index2 != -1) {
				checkedFrames.RemoveAt (index2);
			}
			turnedIndex = checkedFrames.IndexOf (middleFrame);
			if (turnedIndex != -1) {
				checkedFrames.RemoveAt (turnedIndex);
			}
		}

		// Leftover gems are paired at random as in the recolour path; an odd one stays unpaired.
		while (checkedFrames.Count > 1) {
			//GET COMMON TURN
			int index3 = UnityEngine.Random.Range (0, checkedFrames.Count);
			startFrame = checkedFrames [index3];
			checkedFrames.RemoveAt (index3);
			int index4 = UnityEngine.Random.Range (0, checkedFrames.Count);
			middleFrame = checkedFrames [index4];
			checkedFrames.RemoveAt (index4);
			if (startFrame == null || middleFrame == null) {
				Sos.Debug ("ERROR: shuffle 3");
			}

			shuffles.Add (startFrame);
			shuffles.Add (middleFrame);
		}
		return shuffles;
	}
}
