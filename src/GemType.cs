/// <summary>
/// Gem kind held in ElementType[1]; Normal is GemTypes.TYPE_DEFAULT (1).
/// </summary>
enum GemType
{
	Normal = 1
}
