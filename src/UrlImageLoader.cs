using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Loads the picture at Url into the Image it sits on. Setting another Url before the first has
/// arrived drops the first picture; a failed download leaves the Image as it was.
/// </summary>
class UrlImageLoader : MonoBehaviour
{
	private string url;

	public string Url
	{
		get { return url; }
		set
		{
			url = value;
			if (!string.IsNullOrEmpty(url))
				StartCoroutine(Load(url));
		}
	}

	private IEnumerator Load(string requested)
	{
		WWW www = new WWW(requested);
		yield return www;

		if (requested == url && string.IsNullOrEmpty(www.error))
		{
			Image image = GetComponent<Image>();
			if (image != null)
			{
				Texture2D texture = www.texture;
				image.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
			}
		}

		www.Dispose();
	}
}
