/// <summary>
/// Tutorial steps numbered from BoukanHello at 0 upward, with None at -1. Explicit values leave 31
/// and 33 unassigned, so ShopUpgradeClue is 30, ShopUpgradeClueReady is 32, and BoukanGoAhead at 34
/// runs on to DailyGiftTomorrowClose2 at 44. Inserting a member shifts the implicit values after
/// it, up to the next explicit one.
/// </summary>
enum TutorialState
{
	None	= -1,
	
	// [ Start ]
	BoukanHello = 0,
	ClickOnFirstLevel,
	
	// [ Level ]
	ClueHello,
	ClueFight,
	ClueAutoAttack,
	ClueWin,
	ClueInCage,
	
	WantsToHelp,
	HowToSelect,
	SelectFirstGreenLine,
	SelectFirstRedLine,
	GoToMap,
	SeeClue,
	ClearWay,
	HighlightGoals,
	HighlightMoves,
	HighlightReady,
	RedAttackMessage,
	SelectRedAttack,
	GreenAttackMessage,
	ShowGreenBomb,
	SelectGreenBomb,
	HowToMakeBomb,
	MinigameGetClue,
	SelectorMessage,
	SelectYellowSelector,
	SelectorUpgradeMessage,
	
	// [ Auto pet ] 
	GoToBirdShop,
	ShopFindClue,
	ShopClickOnClue,
	ShopUpgradeClue,
	ShopUpgradeClueReady = 32,
	
	BoukanGoAhead = 34,
	BlockedWayMessage,
	UnlockWayWithFriends,
	UnlockWayWithDiamonds,
	
	ShowMap,
	BlockedWayWaitClick,


	// [ End ]
	DailyGiftInfo,
	DailyGiftTomorrow,
	DailyGiftTomorrowClose,
    DailyGiftInfo2,
    DailyGiftTomorrowClose2,
}
