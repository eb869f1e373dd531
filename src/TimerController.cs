using System;
using TMPro;
using UnityEngine;

/// <summary>
/// Counts down on the TextMeshPro label it sits on, in game time, showing "hh:mm:ss" after the
/// text given to StartTimer (if any). At zero it stops and raises OnTimerEnd once.
/// </summary>
class TimerController : MonoBehaviour
{
	public event Action OnTimerEnd;

	private TextMeshProUGUI timerText;
	private string text;
	private double endTime;
	private bool running;

	public TextMeshProUGUI TimerText
	{
		get
		{
			if (timerText == null)
				timerText = GetComponent<TextMeshProUGUI>();
			return timerText;
		}
	}

	public void StartTimer(long seconds, string endText)
	{
		text = endText;
		endTime = Time.time + (double)seconds;
		running = true;
		ShowTime(seconds);
	}

	private void Update()
	{
		if (!running)
			return;

		long left = (long)Math.Ceiling(endTime - Time.time);
		if (left > 0)
		{
			ShowTime(left);
			return;
		}

		running = false;
		ShowTime(0);
		if (OnTimerEnd != null)
			OnTimerEnd();
	}

	private void ShowTime(long seconds)
	{
		if (TimerText == null)
			return;

		string time = Utils.getDateTime((int)seconds, false, true, true, true, true, true);
		TimerText.text = string.IsNullOrEmpty(text) ? time : text + " " + time;
	}
}
