/*
 * Writes every message to the Unity console with Debug.Log, ignoring the level; tags, extras and
 * Init do nothing.
 */
using UnityEngine;

class UnityLogger : ILogger
{
	#region ILogger

	public override void AddExtra(string title, string value)
	{
	}

	public override void AddTag(string title, string value)
	{
	}

	public override void Init()
	{
	}

	public override void Send(string message)
	{
		Send(message, ErrorLevel.debug);
	}

	public override void Send(string message, ErrorLevel level)
	{
		Send(string.Empty, message, level);
	}

	public override void Send(string title, string message, ErrorLevel level)
	{
		// When called through the shorter overloads the title is empty, so the output begins with
		// a space.
		Debug.Log(title + " " + message);        
	}

	#endregion
}
