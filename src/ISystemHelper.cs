/// <summary>
/// The platform's services that the game asks of the device: the system language (as an LCID),
/// keeping the app in the foreground during long work, and the store's update prompt. One helper
/// serves the whole game through Instance once Set has been called.
/// </summary>
abstract class ISystemHelper : IGameManager
{
	public ISystemHelper(ILogger logger) : base(logger)
	{
	}

	public static ISystemHelper Instance { get; private set; }

	public static void Set(ISystemHelper helper)
	{
		Instance = helper;
	}

	public abstract int GetLanguageCode();

	public abstract void KeepForeground(bool keep);

	public abstract void ShowUpdateMessageBox(string title, string message, string yesText, string noText);
}
