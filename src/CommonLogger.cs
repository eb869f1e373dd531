/*
 * Fans every logging call out to a list of loggers that Init builds once. When a config is
 * present, that list is a UnityLogger plus the Sos and Sentry loggers the config enables, and each
 * of those two is initialized before it is added. Until Init runs, or when config is null, the
 * list is empty and every Send, AddExtra and AddTag call does nothing.
 */
using System.Collections.Generic;
using UnityEngine;

internal class CommonLogger : ILogger
{
    private readonly List<ILogger> loggers = new List<ILogger>();
    private AppConfig config;
    private GameObject root;

    public CommonLogger(AppConfig config, GameObject root)
    {
        this.config = config;
        this.root = root;
    }

    public override void Init()
    {
        if (config != null)
        {
            loggers.Add(new UnityLogger());

            if (config.SosEnabled)
            {
                ILogger logger = new SosLogger(config);
                logger.Init();
                loggers.Add(logger);
            }

            if (config.SentryEnabled)
            {
                ILogger logger = new SentryLogger(config, root);
                logger.Init();
                loggers.Add(logger);
            }
        }
    }

    public override void Send(string message)
    {
        // Plain messages default to debug level, which SentryLogger drops, so they reach only the
        // other loggers.
        Send(message, ErrorLevel.debug);
    }

    public override void Send(string message, ErrorLevel level)
    {
        foreach (var logger in loggers)
        {
            logger.Send(message, level);
        }
    }

    public override void Send(string title, string message, ErrorLevel level)
    {
        foreach (var logger in loggers)
        {
            logger.Send(title, message, level);
        }
    }

    public override void AddExtra(string title, string value)
    {
        foreach (var logger in loggers)
        {
            logger.AddExtra(title, value);
        }
    }

    public override void AddTag(string title, string value)
    {
        foreach (var logger in loggers)
        {
            logger.AddTag(title, value);
        }
    }
}
