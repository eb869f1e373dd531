using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// One Sentry event. A packet made from an exception carries its message, the exception and the
/// stack frames; one made from a log line carries the line and its stack text as the exception;
/// a plain one carries only what the caller sets.
/// </summary>
internal class JsonPacket
{
    private string eventId;
    private string project;
    private string timestamp;
    private SentryStacktrace stacktrace;

    public JsonPacket(string projectId)
    {
        this.eventId = Guid.NewGuid().ToString("N");
        this.project = projectId;
        this.timestamp = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss");
        this.Level = ErrorLevel.error;
    }

    public JsonPacket(string projectId, Exception e) : this(projectId)
    {
        this.Message = e.Message;
        this.Exception = new SentryException(e);
        this.stacktrace = new SentryStacktrace(e);
        if (this.stacktrace.Frames.Count == 0)
        {
            this.stacktrace = null;
        }
    }

    public JsonPacket(string projectId, string log, string stack, LogType logType) : this(projectId)
    {
        this.Message = log;
        this.Exception = new SentryException(log, stack, logType);
    }

    public string Message { get; set; }

    public ErrorLevel Level { get; set; }

    public string Logger { get; set; }

    public Dictionary<string, string> Tags { get; set; }

    public Dictionary<string, string> Extra { get; set; }

    public SentryException Exception { get; set; }

    /// <summary>
    /// The event as JSON, with the exception and the stack frames under their interface names.
    /// </summary>
    public string Serialize()
    {
        var packet = new Hashtable();

        packet["event_id"] = this.eventId;
        packet["project"] = this.project;
        packet["timestamp"] = this.timestamp;
        packet["platform"] = "csharp";
        packet["level"] = this.Level.ToString();
        packet["logger"] = this.Logger;
        packet["message"] = this.Message;
        packet["tags"] = this.Tags;
        packet["extra"] = this.Extra;

        if (this.Exception != null)
        {
            packet["sentry.interfaces.Exception"] = this.Exception.Serialize();
        }

        if (this.stacktrace != null)
        {
            var frames = new Hashtable();
            frames["frames"] = this.stacktrace.Serialize();
            packet["sentry.interfaces.Stacktrace"] = frames;
        }

        return JsonConvert.SerializeObject(packet);
    }
}
