/// <summary>
/// Layer indices with gaps: DEFAULT 0, TFX 1, IRAYCAST 2, WATER 4, UI 5, BOSS 8.
/// </summary>
enum LayerIndex
{
	DEFAULT,
	TFX,
	IRAYCAST,
	WATER = 4,
	UI,
	BOSS = 8
}
