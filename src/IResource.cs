using System;
using System.Xml;

/// <summary>
/// Something the game loads: OnReady, OnError and OnLoaded are raised with the resource as sender.
/// Each kind of resource overrides the views of its content it has (Data, Xml, Bytes).
/// </summary>
abstract class IResource : IProgress
{
    public event EventHandler OnReady;
    public event EventHandler OnError;
    public event EventHandler OnLoaded;

    private bool finished;

    public IResource(ILogger logger)
    {
        Relevance = 1;
    }

    public object CustomData { get; set; }

    public virtual string Url
    {
        get { return string.Empty; }
    }

    public virtual object Data
    {
        get { return null; }
    }

    public virtual XmlDocument Xml
    {
        get { return null; }
    }

    public virtual byte[] Bytes
    {
        get { return null; }
    }

    public virtual void Load()
    {
    }

    public override double GetProgress()
    {
        return finished ? 1.0 : 0.0;
    }

    protected virtual void FireOnReady()
    {
        finished = true;
        EventHandler handler = OnReady;
        if (handler != null)
        {
            handler(this, EventArgs.Empty);
        }
    }

    protected virtual void FireOnError()
    {
        finished = true;
        EventHandler handler = OnError;
        if (handler != null)
        {
            handler(this, EventArgs.Empty);
        }
    }

    protected virtual void FireOnLoaded()
    {
        EventHandler handler = OnLoaded;
        if (handler != null)
        {
            handler(this, EventArgs.Empty);
        }
    }
}
