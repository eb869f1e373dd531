/// <summary>
/// Sends the player to rate the game in the platform's store.
/// </summary>
abstract class IRateAppManager : IGameManager
{
	public IRateAppManager(ILogger logger) : base(logger)
	{
	}

	public abstract void Vote();
}
