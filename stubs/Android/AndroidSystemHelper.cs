// Stands in for the Android system helper plugin (not the real Android plugin): the language comes
// from this machine's culture, KeepForeground keeps the screen awake through the engine, and the
// update dialog is written to the log (a headless run has no one to answer it).
using System.Globalization;
using UnityEngine;

class AndroidSystemHelper : ISystemHelper
{
	// Unity's SleepTimeout.NeverSleep and SleepTimeout.SystemSetting.
	private const int NeverSleep = -1;
	private const int SystemSetting = -2;

	public AndroidSystemHelper(ILogger logger, LocalizationManager loc) : base(logger)
	{
	}

	/// <summary>
	/// The LCID of the machine's UI culture, of its specific culture when it is a neutral one
	/// (e.g. "ru" gives 1049).
	/// </summary>
	public override int GetLanguageCode()
	{
		CultureInfo culture = CultureInfo.CurrentUICulture;
		if (culture.IsNeutralCulture)
			culture = CultureInfo.CreateSpecificCulture(culture.Name);
		return culture.LCID;
	}

	public override void KeepForeground(bool keep)
	{
		Screen.sleepTimeout = keep ? NeverSleep : SystemSetting;
		if (Logger != null)
			Logger.Send("System helper: keep foreground " + keep);
	}

	public override void ShowUpdateMessageBox(string title, string text, string yes, string no)
	{
		if (Logger != null)
			Logger.Send("System helper: update dialog \"" + title + "\": " + text + " [" + yes + "] [" + no + "]", ErrorLevel.warning);
	}
}
