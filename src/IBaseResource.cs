/// <summary>
/// Base for loadable resources that tracks a url, the owning ResourceManager and a ResourceState.
/// Load acts on the current state: WaitCreation hands the resource to the manager, Ready and
/// ErrorLoad fire their events again for late subscribers, and any other state does nothing.
/// SetState fires the matching event only when the state actually changes, so setting the same
/// state twice is silent. Subclasses supply StartLoadingObject, and Dispose returns the state to
/// WaitCreation so the next Load starts over.
/// </summary>
abstract class IBaseResource : IResource
{
    protected string url = string.Empty;

    protected ResourceManager resourceManager;
    protected ResourceState state;
	private ILogger logger;

    //--

    public IBaseResource(string url, ResourceManager resourceManager, ILogger logger)
        : base(logger)
    {
        this.resourceManager = resourceManager;
        this.url = url;
		this.logger = logger;
    }

    public ResourceState State
    {
        get { return state; }
    }

    public override string Url
    {
        get { return url; }
    }

    //--

    private void LoadResource()
    {
        resourceManager.Load(this);
    }

    //-- Overrides --------------------------

    public override void Load()
    {
        switch (State)
        {
            case ResourceState.WaitCreation: LoadResource(); break;
            case ResourceState.Ready: FireOnReady(); break;
            case ResourceState.ErrorLoad: FireOnError(); break;
        }
    }

    //- Setters
    public void SetState(ResourceState value)
    {
        if (State == value)
            return;

        state = value;
        switch (State)
        {
            case ResourceState.Ready: FireOnReady(); break;
            case ResourceState.ErrorLoad: FireOnError(); break;
            case ResourceState.Loaded: FireOnLoaded(); break;
        }
    }

    // abstract methods
    public abstract void StartLoadingObject();

    public virtual void Dispose()
    {
        state = ResourceState.WaitCreation;
    }

	protected ILogger Logger
	{
		get { 
			return logger; 
		}
	}
}
