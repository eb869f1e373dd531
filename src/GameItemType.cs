/// <summary>
/// Piece codes that BoardElementFrame treats apart: a back tile under a cell (GemTypes.COLOR_BACK)
/// and the boss's spawn on the board (GemTypes.COLOR_JUMP_GEM, the jumping "boss_01" piece), which
/// the player cannot touch.
/// </summary>
enum GameItemType
{
	BOSS_SPAWN = 13,
	BACK_ELEMENT = 22
}
