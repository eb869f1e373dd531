using System.Collections;

/// <summary>
/// One stack frame of a Sentry event. Source is the method's signature, shown as the context line.
/// </summary>
internal class ExceptionFrame
{
    public string Filename;
    public string Module;
    public string Function;
    public string Source;
    public int LineNumber;
    public int ColumnNumber;

    /// <summary>
    /// The keys are the field names of a frame in the serialized payload.
    /// </summary>
    public Hashtable Serialize()
    {
        var frame = new Hashtable();

        frame["filename"] = this.Filename;
        frame["module"] = this.Module;
        frame["function"] = this.Function;
        frame["context_line"] = this.Source;
        frame["lineno"] = this.LineNumber;
        frame["colno"] = this.ColumnNumber;

        return frame;
    }
}
