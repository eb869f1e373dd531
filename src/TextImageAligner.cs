using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lays out a label and an icon side by side (text, spacing, icon), the pair centred on this
/// object, so the icon follows the text whatever its length. Recalculate runs after the text
/// changes, e.g. once localization has been applied.
/// </summary>
class TextImageAligner : MonoBehaviour
{
	public TextMeshProUGUI text;
	public Image image;
	public float spacing = 5f;

	public void Recalculate()
	{
		RectTransform textRect = text.rectTransform;
		RectTransform imageRect = image.rectTransform;

		float textWidth = text.preferredWidth;
		float imageWidth = imageRect.sizeDelta.x;
		float left = -(textWidth + spacing + imageWidth) / 2f;

		textRect.sizeDelta = new Vector2(textWidth, textRect.sizeDelta.y);
		textRect.anchoredPosition = new Vector2(left + textRect.pivot.x * textWidth, textRect.anchoredPosition.y);
		imageRect.anchoredPosition = new Vector2(left + textWidth + spacing + imageRect.pivot.x * imageWidth, imageRect.anchoredPosition.y);
	}
}
