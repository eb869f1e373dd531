/*
 * Sends warning, error, exception and fatal messages to Sentry through a RavenClient, and drops
 * debug and info calls. After Init it also forwards Unity's own Error and Exception log entries.
 * The client, tags and extras are static, so all instances share them and each Init replaces them.
 * AddTag and AddExtra therefore change them for every instance.
 */
using System;
using System.Collections.Generic;
using Debug = UnityEngine.Debug;
using UnityEngine;

internal class SentryLogger : ILogger
{
    /// <summary>
    /// Stays null until some instance's Init runs with Sentry enabled, and every Send checks for
    /// that.
    /// </summary>
    private static RavenClient ravenClient;
    private AppConfig config;
    private LoadFromUrl loadFromUrl;
    private GameObject root;

    public SentryLogger(AppConfig config, GameObject root)
    {
        this.config = config;
        this.root = root;
    }

    #region logger settings

    private static Dictionary<string, string> _tags = new Dictionary<string, string>();
    private static Dictionary<string, string> _extra = new Dictionary<string, string>();

    #endregion

    public override void Init()
	{
	    if (config != null && config.SentryEnabled == true)
	    {
	        if (root != null)
	        {
	            // Without a root, no LoadFromUrl exists and RavenClient discards every packet.
	            loadFromUrl = root.AddComponent<LoadFromUrl>();
	        }

            ravenClient = new RavenClient(config.DsnUrl, loadFromUrl);

            // Replacing the dictionaries discards any tags or extras that were added before Init.
            _tags = new Dictionary<string, string>();
            // Enum.GetName returns null when Platform holds no named TargetPlatform value.
            _tags.Add("clientType", Enum.GetName(typeof (TargetPlatform), config.Platform));
            _tags.Add("clientVersion", config.Version);

            _extra = new Dictionary<string, string>();

            if (string.IsNullOrEmpty(config.CurrentBrowser) == false)
            {
                _extra.Add("Current Browser", config.CurrentBrowser);
            }
            _extra.Add("Unity version", Application.unityVersion);

            Application.RegisterLogCallback(LogCallback);
        }
    }

    private void LogCallback(string condition, string stackTrace, LogType logType)
    {
        if (logType == LogType.Exception || logType == LogType.Error)
        {
            // Entries whose condition mentions UnityEngine.Behaviour.get_isActiveAndEnabled are
            // not forwarded.
            if (condition.Contains("UnityEngine.Behaviour.get_isActiveAndEnabled") == false)
            {
                // The condition becomes the title and the stack trace the detail; at exception
                // level RavenClient passes that detail as the packet's stack-trace text.
                Send(string.Format("EXCEPTION: {0}", condition), stackTrace, ErrorLevel.exception);
            }
            
        }
    }

    public override void Send(string message)
    {
        Send(message, ErrorLevel.debug);
    }

    public override void Send(string message, ErrorLevel level)
    {
        if (ravenClient != null)
        {
            if (level == ErrorLevel.warning || level == ErrorLevel.exception
                || level == ErrorLevel.error || level == ErrorLevel.fatal)
            {
                ravenClient.CaptureMessage(message, level, _tags, _extra);
            }
        }
    }

    public override void Send(string title, string message, ErrorLevel level)
    {
        if (ravenClient != null)
        {
            if (level == ErrorLevel.warning || level == ErrorLevel.exception
                || level == ErrorLevel.error || level == ErrorLevel.fatal)
            {
                // The title is sent as the message and the message as the info text.
                ravenClient.CaptureMessage(title, level, _tags, _extra, message);
            }
        }
    }

    public override void AddExtra(string title, string value)
    {
        // The indexer overwrites a duplicate key instead of throwing.
        _extra[title] = value;
    }

    public override void AddTag(string title, string value)
    {
        _tags[title] = value;
    }
}
