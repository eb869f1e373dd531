/// <summary>
/// Ground tile states None 0, Move 1 and MoveAndHide 2.
/// </summary>
enum GroundTileState
{
	None,
	Move,
	MoveAndHide,
}
