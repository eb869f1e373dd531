using TMPro;
using UnityEngine;

/// <summary>
/// Localises the TextMeshPro label it sits on. The label's first text (OriginalText) is the key;
/// it may also be given in the "!_key_!" form. A key the localization has no text for comes back
/// from Translate wrapped as "!_key_!"; the label then keeps the text it holds now, so texts that
/// are not keys (numbers, names, labels the code fills) stay as they are.
/// </summary>
class TextControl : MonoBehaviour
{
	private const string MissingPrefix = "!_";
	private const string MissingSuffix = "_!";

	private TextMeshProUGUI label;

	public string OriginalText { get; set; }

	public void ApplyLocalization(LocalizationManager localizationManager)
	{
		if (label == null)
			label = GetComponent<TextMeshProUGUI>();

		if (label == null || localizationManager == null)
			return;

		if (OriginalText == null)
			OriginalText = label.text;

		string key = Unwrap(OriginalText);
		if (string.IsNullOrEmpty(key))
			return;
		string text = localizationManager.Translate(key);
		if (!IsWrapped(text))
			label.text = text;
	}

	private static bool IsWrapped(string text)
	{
		return text != null && text.Length >= MissingPrefix.Length + MissingSuffix.Length
			&& text.StartsWith(MissingPrefix) && text.EndsWith(MissingSuffix);
	}

	private static string Unwrap(string text)
	{
		if (!IsWrapped(text))
			return text;
		return text.Substring(MissingPrefix.Length, text.Length - MissingPrefix.Length - MissingSuffix.Length);
	}
}
