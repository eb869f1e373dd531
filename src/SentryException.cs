using System;
using System.Collections;
using UnityEngine;

internal class SentryException
{
    public String Type;
    public String Value;
    public String Module;

    /// <summary>
    /// Only the message, type and source are kept. The stack trace is not read here.
    /// </summary>
    public SentryException(Exception e)
    {
        this.Module = e.Source;
        this.Type = e.GetType().Name;
        this.Value = e.Message;
    }

    public SentryException(string log, string stack, LogType logType)
    {
        this.Module = log;
        this.Type = logType.ToString();
        this.Value = stack;
    }

    /// <summary>
    /// The keys "type", "value" and "module" are the field names in the serialized payload.
    /// </summary>
    public Hashtable Serialize()
    {
        var exception = new Hashtable();

        exception["type"] = this.Type;
        exception["value"] = this.Value;
        exception["module"] = Module;

        return exception;
    }
}
