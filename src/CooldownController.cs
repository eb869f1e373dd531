/*
 * Drives a cooldown fill on this object's Image. StartCooldown records a start and a finish time.
 * Update then advances an elapsed counter by frame time and writes the elapsed fraction as
 * fillAmount. When the finish is reached, StopTimer resets the times and sets the fill back to 1.
 * Disabling the object pauses the timer and enabling it resumes.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Reflection.ObfuscationAttribute(Exclude = true, ApplyToMembers = false)]
class CooldownController : MonoBehaviour
{
	bool isTimerStarted = false;
	bool isTimerPaused = false;
	
	float initialGameTime = -1;
	float startInitGameTime = -1;
	float finishInitGameTime = -1;
	
	Image image = null;
	
	public void SetProgressVisible(bool visible)
	{
		if (image != null)
		{
			if (image.enabled && !visible)
			{
				image.enabled = false;
			}
			else if (!image.enabled && visible)
			{
				image.enabled = true;
			}
		}
	}
	
	public bool Manual
	{
		set;
		get;
	}
	
	public float GetProgress()
	{
		if (image != null)
		{
			return image.fillAmount;
		}
		
		return 0;
	}
	
	public void SetProgress(float val)
	{
		if (image != null)
		{
			image.fillAmount = val;
		}
	}
	
	public bool IsInCooldown
	{
		get
		{
			return isTimerStarted || isTimerPaused;
		}
	}
	
	void Start()
	{
		image = gameObject.GetComponent<Image>();
	}
	
	void OnEnable()
	{
		ResumeTimer();
	}
	
	void OnDisable()
	{
		PauseTimer();
	}
	
	void Update()
	{
		if (image == null)
		{
			image = gameObject.GetComponent<Image>();
			
			if (image == null)
				return;
		}
		
		if (!isTimerStarted)
			return;
		
		startInitGameTime += Time.deltaTime;
		
		if (startInitGameTime >= finishInitGameTime)
		{
			StopTimer();
		}
		else
		{
			SetCooldown();
		}
	}
	
	public void StartCooldown(float timer)
	{
		// A zero duration is ignored. A negative one puts the finish before the start, so the
		// first Update stops the timer.
		if (timer == 0)
			return;
		
		initialGameTime = (float)Time.time;
		startInitGameTime = initialGameTime;
		finishInitGameTime = startInitGameTime + (float)timer;
		
		SetCooldown();
		
		isTimerStarted = true;
	}
	
	void SetCooldown()
	{
		if (image != null)
		{
			// Example: started at time 10 with a 4-second timer, the counter reads 11 after 1
			// second of frames, so fill = (11 - 10) / (14 - 10) = 0.25.
			image.fillAmount = ((float)startInitGameTime - (float)initialGameTime) / ((float)finishInitGameTime - (float)initialGameTime);
		}
	}
	
	public void StopTimer()
	{
		if (isTimerStarted)
		{
			isTimerStarted = false;
			isTimerPaused = false;
			
			initialGameTime = -1;
			startInitGameTime = -1;
			finishInitGameTime = -1;
			
			image.fillAmount = 1;
		}
	}
	
	public void PauseTimer()
	{
		if (isTimerStarted)
		{
			startInitGameTime = -1;
			isTimerPaused = true;
		}
	}
	
	public void ResumeTimer()
	{
		if (isTimerPaused)
		{
			// The counter jumps to the current game time, so time spent while disabled counts
			// toward the cooldown.
			startInitGameTime = (float)Time.time;
			
			SetCooldown();
		}
	}
}
