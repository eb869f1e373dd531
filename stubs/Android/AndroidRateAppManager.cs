// Stands in for the Android rate-the-app helper (not the real Android plugin): Vote opens the
// game's page in the store app through Application.OpenURL.
using UnityEngine;

class AndroidRateAppManager : IRateAppManager
{
	/// <summary>
	/// Android package id of the store page. This stand-in is no installed package, so it holds a
	/// placeholder id.
	/// </summary>
	private const string PackageName = "com.example.game";

	public AndroidRateAppManager(ILogger logger) : base(logger)
	{
	}

	public override void Vote()
	{
		string url = "market://details?id=" + PackageName;
		if (Logger != null)
			Logger.Send("Rate app: opening the store page " + url);
		Application.OpenURL(url);
	}
}
