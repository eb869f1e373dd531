/// <summary>
/// Goal kinds Win 0 and Take 1, then DestroyBomb jumps to 8, TakeBonus 9, DestroyIce 10.
/// </summary>
enum GoalType
{
	Win,
	Take,

	DestroyBomb = 8,
	TakeBonus,
	DestroyIce,
}
