/// <summary>
/// Prize animation states, each fly state followed by its Ready state, with Finish at 7 and the
/// pulse and waiting states at 8 to 11.
/// </summary>
enum MinigamePrizeState
{
	None,
	FlyDownFast,
	FlyDownFastReady,

	FlyDownSlow,
	FlyDownSlowReady,

	FlyUp,
	FlyUpReady,

	Finish,

	FlyUpPulseToBig,
	FlyUpPulseToSmall,
	FlyUpWaitingBig,
	FlyUpWaitingSmall,

}
