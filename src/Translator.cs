/// <summary>
/// Translates keys for code that holds no LocalizationManager (MessageBox), handing on to the
/// game's LocalizationManager, which registers itself here when it is created. Before that, a key
/// comes back as it is.
/// </summary>
static class Translator
{
	public static LocalizationManager Manager { get; set; }

	public static string Translate(string key)
	{
		LocalizationManager manager = Manager;
		return manager != null ? manager.Translate(key) : key;
	}
}
