/*
 * Turns exceptions and messages into JsonPacket objects for the DSN given at construction and
 * hands each one to LoadFromUrl together with the DSN's SentryURI and the DSN itself. Every
 * Capture overload ends in Send, which sets the logger name first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;

internal class RavenClient
{
    /// <summary>
    /// May be null, in which case Send drops packets without an error.
    /// </summary>
    private LoadFromUrl loadFromUrl;

    public RavenClient(String dsn, LoadFromUrl loadFromUrl)
    {
        this.CurrentDSN = new DSN(dsn);
        this.Logger = "Unity3D";
        this.loadFromUrl = loadFromUrl;
    }

    public DSN CurrentDSN { get; set; }

    public string Logger { get; set; }

    public void CaptureException(Exception e)
    {
        CaptureException(e, null, null);
    }

    public void CaptureException(Exception e, Dictionary<string, string> tags)
    {
        CaptureException(e, tags, null);
    }

    public void CaptureException(Exception e, Dictionary<string, string> tags, Dictionary<string, string> extra)
    {
        var packet = new JsonPacket(CurrentDSN.ProjectID, e);
        packet.Level = ErrorLevel.error;
        packet.Tags = tags;
        packet.Extra = extra;
        this.Send(packet, this.CurrentDSN);
    }

    public void CaptureException(Exception e, Dictionary<string, string> tags, Dictionary<string, string> extra, string message)
    {
        // Builds the packet from text rather than from the exception object: "message : source" is
        // the first text argument and the stack trace string is the second.
        var packet = new JsonPacket(CurrentDSN.ProjectID, string.Format("{0} : {1}", message, e.Source), e.StackTrace, LogType.Exception);
        packet.Level = ErrorLevel.error;
        packet.Tags = tags;
        packet.Extra = extra;
        this.Send(packet, this.CurrentDSN);
    }

    public void CaptureMessage(string message)
    {
        this.CaptureMessage(message, ErrorLevel.info, null, null);
    }

    public void CaptureMessage(string message, ErrorLevel level)
    {
        this.CaptureMessage(message, level, null, null);
    }

    public void CaptureMessage(string message, ErrorLevel level, Dictionary<string, string> tags)
    {
        this.CaptureMessage(message, level, tags, null);
    }

    public void CaptureMessage(string message, ErrorLevel level, Dictionary<string, string> tags, Dictionary<string, string> extra)
    {
        this.CaptureMessage(message, level, tags, extra, String.Empty);
    }

    public void CaptureMessage(string message, ErrorLevel level, Dictionary<string, string> tags, Dictionary<string, string> extra, string info)
    {
        // Copies extra so the caller's dictionary is not changed; a null extra starts as an empty
        // dictionary.
        var extraWithTime = extra != null ? new Dictionary<string, string>(extra) : new Dictionary<string, string>();
        // Dictionary.Add throws if extra already holds a "playTime" or "time" key, and the same
        // applies to "Info" below.
        extraWithTime.Add("playTime", Time.realtimeSinceStartup.ToString());
        extraWithTime.Add("time", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff"));

        JsonPacket packet;
        // At exception level the info text is passed as the stack-trace argument, so a call from
        // SentryLogger's log callback puts the Unity stack trace there. Other levels store
        // non-empty info under "Info" in the extras.
        if (level != ErrorLevel.exception)
        {
            packet = new JsonPacket(CurrentDSN.ProjectID);
            if (!string.IsNullOrEmpty(info))
            {
                extraWithTime.Add("Info", info);
            }

            packet.Extra = extraWithTime;
        }
        else
        {
            packet = new JsonPacket(CurrentDSN.ProjectID, message, info, LogType.Exception);
        }

        packet.Message = message;
        packet.Level = level;
        packet.Tags = tags;
        this.Send(packet, this.CurrentDSN);
    }

    public void Send(JsonPacket packet, DSN dsn)
    {
        // The logger name is set on each packet at send time, so a change to the Logger property
        // affects only later sends.
        packet.Logger = this.Logger;
        if (loadFromUrl != null)
        {
            loadFromUrl.Load(dsn.SentryURI, packet, dsn);
        }
    }
}
