/// <summary>
/// A game event for analytics: the kind is the event, its public members are the parameters.
/// </summary>
abstract class CustomEventData
{
}

/// <summary>
/// The client has started: whether the profile is new and the client version.
/// </summary>
class InitClientData : CustomEventData
{
	public bool LoginNew { get; set; }
	public string Version { get; set; }
}

/// <summary>
/// A pet won in the mini game, the level it was won on and the keys bought for it.
/// </summary>
class GetPetWinData : CustomEventData
{
	public string PetType { get; set; }
	public int LevelId { get; set; }
	public int AddKeys { get; set; }
}

/// <summary>
/// A finished level: won or lost, seconds played, moves left and moves bought.
/// </summary>
class LevelCompleteData : CustomEventData
{
	public int LevelId { get; set; }
	public bool Success { get; set; }
	public int Time { get; set; }
	public int RemainingMoves { get; set; }
	public int AddMoves { get; set; }
}

/// <summary>
/// The rate-us form was closed, rated or not.
/// </summary>
class RateUsData : CustomEventData
{
	public bool RateUsSuccess { get; set; }
}

/// <summary>
/// One showing of the roulette: whether it was spun, an advert was watched and the reward taken.
/// </summary>
class RouletteEventData : CustomEventData
{
	public bool SpinRoulette { get; set; }
	public bool AdvertSuccess { get; set; }
	public bool GetRouletteReward { get; set; }
}
