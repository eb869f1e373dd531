/// <summary>
/// Level frame states, numbered from NewLevel at 0 through FriendLockLevel at 3.
/// </summary>
enum LevelFrameState
{
	NewLevel,
	CompleteLevel,
	LockedLevel,
	FriendLockLevel,
}
