/// <summary>
/// Animation step of a board piece; BoardElementFrame's update handlers, onMoveFinish and
/// onFadeFinish move a frame through these, and LocationForm waits for Finish.
/// </summary>
enum ElementMoveState
{
	None,
	FlyUp,
	FlyUpReady,
	WaitHighlight,
	FlyToPet,
	FlyToPetReady,
	FlyToBossWait,
	FlyToBoss,
	FlyAwayFromBoss,
	FlyAwayFromBossWait,
	BossWaitHit,
	AlphaStartHide,
	AlphaHide,
	AlphaHideReady,
	FallDown,
	FlyToBoard,
	FlyToBoardReady,
	JumpStart,
	Jump,
	JumpReady,
	MoveToPoints,
	MoveToPointsWait,
	MoveToPosition,
	Finish
}
