using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One named sequence of frames for SpriteAnimator.
/// </summary>
[Serializable]
public class SpriteAnimation
{
	public string name;
	public Sprite[] frames = new Sprite[0];
}

/// <summary>
/// Plays named frame sequences at fps frames per second onto the SpriteRenderer (or UI Image) it
/// sits on. A looping animation starts over after its last frame; otherwise the last frame stays.
/// </summary>
class SpriteAnimator : MonoBehaviour
{
	// Serialized arrays are never null in the engine: an animator without data has none.
	public SpriteAnimation[] animations = new SpriteAnimation[0];
	public bool loop;
	public int fps = 18;

	private SpriteAnimation current;
	private int frame;
	private float timer;
	private bool playing;

	public void Play(string name)
	{
		current = null;
		if (animations != null)
		{
			for (int i = 0; i < animations.Length; i++)
			{
				if (animations[i] != null && animations[i].name == name)
				{
					current = animations[i];
					break;
				}
			}
		}

		frame = 0;
		timer = 0f;
		playing = current != null && current.frames != null && current.frames.Length > 0;
		if (playing)
			ShowFrame();
	}

	private void Update()
	{
		if (!playing)
			return;

		float frameTime = 1f / (fps > 0 ? fps : 1);
		timer += Time.deltaTime;
		while (timer >= frameTime)
		{
			timer -= frameTime;
			frame++;
			if (frame >= current.frames.Length)
			{
				if (loop)
				{
					frame = 0;
				}
				else
				{
					frame = current.frames.Length - 1;
					playing = false;
					break;
				}
			}
		}
		ShowFrame();
	}

	private void ShowFrame()
	{
		Sprite sprite = current.frames[frame];
		SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
		if (spriteRenderer != null)
		{
			spriteRenderer.sprite = sprite;
			return;
		}
		Image image = GetComponent<Image>();
		if (image != null)
			image.sprite = sprite;
	}
}
