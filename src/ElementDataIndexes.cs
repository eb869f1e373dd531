/// <summary>
/// Positions in BoardElementData.ElementType: the piece code (GemTypes.COLOR_*) and the gem kind.
/// </summary>
enum ElementDataIndexes
{
	HIT_VALUE_INDEX = 0,
	ICON_TYPE_INDEX = 1
}
