/*
 * Implements ILogger on top of Sos. Init connects only when the config is present and has Sos
 * enabled, and registers a Unity log callback so Unity exceptions are sent as fatal fold messages
 * with their stack trace. Send overloads map each ErrorLevel to the matching Sos method, with info
 * going to Transport; levels not listed are ignored.
 */
using System;
using UnityEngine;

class SosLogger : ILogger
{
	private AppConfig config;

	public SosLogger(AppConfig config)
	{
		this.config = config;
	}

	#region ILogger

	public override void Init()
	{
		if (config != null && config.SosEnabled)
		{
			Sos.SetOn(config.SosIp, config.SosPort);
			Application.RegisterLogCallback(LogCallback);
		}
	}

	private void LogCallback(string condition,string stackTrace,LogType logType)
    {
        if(logType == LogType.Exception)
        {
			Send(string.Format("EXCEPTION: {0}", condition), stackTrace, ErrorLevel.exception);
        }
    }

	public override void Send(string message)
	{
		// A message without a level is logged as debug.
		Send(message, ErrorLevel.debug);
	}

	public override void Send(string message, ErrorLevel level)
	{
		switch (level)
		{
			case ErrorLevel.info:
				Sos.Transport(message);
				break;

			case ErrorLevel.debug:
				Sos.Debug(message);
				break;

			case ErrorLevel.error:
				Sos.Error(message);
				break;

			case ErrorLevel.exception:
				Sos.Fatal(message);
				break;

			case ErrorLevel.trace:
				Sos.Trace(message);
				break;

			case ErrorLevel.warning:
				Sos.Warning(message);
				break;
		}
	}

	public override void Send(string title, string message, ErrorLevel level)
	{
		switch (level)
		{
			case ErrorLevel.info:
				Sos.Transport(title, message);
				break;

			case ErrorLevel.debug:
				Sos.Debug(title, message);
				break;

			case ErrorLevel.error:
				Sos.Error(title, message);
				break;

			case ErrorLevel.exception:
				Sos.Fatal(title, message);
				break;

			case ErrorLevel.trace:
				Sos.Trace(title, message);
				break;

			case ErrorLevel.warning:
				Sos.Warning(title, message);
				break;
		}
	}

	/// <summary>
	/// Extras and tags are accepted but not sent.
	/// </summary>
	public override void AddExtra(string title, string value)
	{
	}

	public override void AddTag(string title, string value)
	{
	}


	#endregion
}
