/// <summary>
/// One piece of the board (a gem, an object, a wall cell or a back tile). ElementType holds the
/// piece code (GemTypes.COLOR_*), the gem kind (TYPE_DEFAULT, TYPE_BOMB, TYPE_SELECTOR) and a
/// parameter (bomb shape, level, charge). Col is the cell's line from the top and Row its place in
/// that line, so a board is addressed frames[Col][Row]. The Can* flags follow from the code alone;
/// freeze and lock are state kept beside it.
/// </summary>
class BoardElementData
{
	public int[] ElementType;
	/// <summary>
	/// The type before a preview change; BoardElementFrame copies into it and back from it.
	/// </summary>
	public int[] OldElementType;

	public int Col;
	public int Row;
	/// <summary>
	/// Freeze level; above 0 the piece is frozen (fly copies are made with -1).
	/// </summary>
	public int Freezed;
	public bool Locked;
	public bool Interactable = true;

	/// <summary>
	/// Wall strengths on the cell's top and left edges; 0 is no wall and 255 a wall that never
	/// breaks.
	/// </summary>
	public int TopWall;
	public int LeftWall;

	/// <summary>
	/// Prize amount shown on the piece and collected with it.
	/// </summary>
	public int Count;
	/// <summary>
	/// Turns a spent cannon waits before it recharges.
	/// </summary>
	public int Counter;
	/// <summary>
	/// Set by a blast: bit 1 breaks left walls, bit 2 top walls.
	/// </summary>
	public int Blazed;

	/// <summary>
	/// Target cell of a jump, or the cannon a new piece comes from; below 0 until set.
	/// </summary>
	public int NextCol = -1;
	public int NextRow = -1;

	public bool IsSelected;
	public bool IsHovered;
	public bool IsPreview;
	public bool NeedFallAnim;
	public bool HasShield;

	public BoardElementData(int[] type, int col, int row, int freezed, bool locked)
	{
		ElementType = (int[])type.Clone();
		OldElementType = new int[ElementType.Length];
		Col = col;
		Row = row;
		Freezed = freezed;
		Locked = locked;
	}

	public BoardElementData(int[] type, int col, int row)
		: this(type, col, row, 0, false)
	{
	}

	int Code
	{
		get { return ElementType[0]; }
	}

	/// <summary>
	/// Gem kinds apply to the colours and the X gem, as GemData names them.
	/// </summary>
	int Kind
	{
		get { return (Playable || Code == GemTypes.COLOR_X) ? ElementType[1] : 0; }
	}

	/// <summary>
	/// The five colours the pets collect.
	/// </summary>
	public bool Playable
	{
		get { return Code >= GemTypes.COLOR_A && Code <= GemTypes.COLOR_E; }
	}

	public bool IsDefault
	{
		get { return Kind == GemTypes.TYPE_DEFAULT; }
	}

	public bool IsBomb
	{
		get { return Kind == GemTypes.TYPE_BOMB; }
	}

	public bool IsSelector
	{
		get { return Kind == GemTypes.TYPE_SELECTOR; }
	}

	public bool IsFreezed
	{
		get { return Freezed > 0; }
	}

	/// <summary>
	/// Can be part of a chain: the colours and the link gem, which matches any colour.
	/// </summary>
	public bool CanSelect
	{
		get { return Playable || Code == GemTypes.COLOR_LINK; }
	}

	/// <summary>
	/// Can start a chain; a selector only joins one.
	/// </summary>
	public bool CanSelectOnMouseDown
	{
		get { return Playable && !IsSelector; }
	}

	public bool CanSelectOnMouseMove
	{
		get { return CanSelect; }
	}

	/// <summary>
	/// Is hit by a chain passing next to it (LocationForm.blowUp handles each of these codes).
	/// </summary>
	public bool CanCollide
	{
		get
		{
			switch (Code)
			{
				case GemTypes.COLOR_DIAMOND:
				case GemTypes.COLOR_KEY:
				case GemTypes.COLOR_BONUS:
				case GemTypes.COLOR_CHANGE:
				case GemTypes.COLOR_JUMP_GEM:
				case GemTypes.COLOR_INFECTION:
				case GemTypes.COLOR_LEVEL_OBJECT:
				case GemTypes.COLOR_CANNON:
				case GemTypes.COLOR_LOCK_TIMER_BOMB:
				case GemTypes.COLOR_DYNAMITE:
				case GemTypes.COLOR_DETONATOR:
					return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Drops into an empty cell below; barriers, cannons, infection, jumping pieces, wall blocks and
	/// holes stay where they are.
	/// </summary>
	public bool CanFall
	{
		get
		{
			switch (Code)
			{
				case GemTypes.COLOR_DIAMOND:
				case GemTypes.COLOR_KEY:
				case GemTypes.COLOR_X:
				case GemTypes.COLOR_BONUS:
				case GemTypes.COLOR_MONEY_1:
				case GemTypes.COLOR_MONEY_2:
				case GemTypes.COLOR_CHANGE:
				case GemTypes.COLOR_LINK:
				case GemTypes.COLOR_DYNAMITE:
					return true;
			}
			return Playable;
		}
	}

	public bool CanFreeze
	{
		get
		{
			switch (Code)
			{
				case GemTypes.COLOR_DIAMOND:
				case GemTypes.COLOR_KEY:
				case GemTypes.COLOR_X:
				case GemTypes.COLOR_BONUS:
				case GemTypes.COLOR_CANNON:
				case GemTypes.COLOR_LINK:
				case GemTypes.COLOR_DYNAMITE:
				case GemTypes.COLOR_DETONATOR:
					return true;
			}
			return Playable;
		}
	}

	/// <summary>
	/// Can sit in a cage (the pieces blowUp unlocks).
	/// </summary>
	public bool CanLock
	{
		get { return Playable || Code == GemTypes.COLOR_LINK; }
	}

	/// <summary>
	/// Is reached by a blast; nothing, wall blocks, freeze marks and backs are not.
	/// </summary>
	public bool CanBlaze
	{
		get
		{
			switch (Code)
			{
				case GemTypes.COLOR_NONE:
				case GemTypes.COLOR_WALL:
				case GemTypes.COLOR_EMPTY_FREEZE:
				case GemTypes.COLOR_BACK:
					return false;
			}
			return true;
		}
	}

	/// <summary>
	/// Can be taken over by infection, a jumping piece or a cannon shot.
	/// </summary>
	public bool CanInfect
	{
		get { return Playable; }
	}

	/// <summary>
	/// Has a highlighted ("over") sprite, as GemData.getStatePrefixByType gives.
	/// </summary>
	public bool CanHighlight
	{
		get { return (Code >= GemTypes.COLOR_A && Code <= GemTypes.COLOR_X) || Code == GemTypes.COLOR_LINK; }
	}

	/// <summary>
	/// Marks this piece as hit by the given bomb: a horizontal line breaks left walls, a vertical
	/// line top walls, any other blast (round, X, dynamite cross) both.
	/// </summary>
	public void SetBlazeByGem(BoardElementData bomb)
	{
		int blaze = GemTypes.BLAZE_HORIZONTAL | GemTypes.BLAZE_VERTICAL;
		if (bomb.ElementType[0] != GemTypes.COLOR_DYNAMITE)
		{
			switch (bomb.ElementType[2])
			{
				case GemTypes.BOMB_HORIZONTAL:
					blaze = GemTypes.BLAZE_HORIZONTAL;
					break;
				case GemTypes.BOMB_VERTICAL:
					blaze = GemTypes.BLAZE_VERTICAL;
					break;
			}
		}
		Blazed |= blaze;
	}
}
