/// <summary>
/// Base of the managers that StartGameManager drives: Start once they are all created, then Update
/// and LateUpdate every frame, the application's pause, resume and focus, and Dispose on quit.
/// </summary>
abstract class IGameManager
{
	public IGameManager(ILogger logger)
	{
		Logger = logger;
	}

	protected ILogger Logger { get; private set; }

	public virtual void Start()
	{
	}

	public virtual void Update()
	{
	}

	public virtual void LateUpdate()
	{
	}

	public virtual void Dispose()
	{
	}

	public virtual void OnPause()
	{
	}

	public virtual void OnResume()
	{
	}

	public virtual void OnFocus(bool focus)
	{
	}
}
