/// <summary>
/// Minigame states, numbered from None at 0 through Reset at 6.
/// </summary>
enum MinigameState
{
	None,
	Show,
	WaitShow,
	WaitBoxScale,
	Play,
	WaitPrizeFly,
	Reset
}
