/*
 * Plays a chain of scale steps on this object. The steps are driven by its GuiControl's OnUpdate
 * event, not by Unity's Update. Scale takes matching lists of target scales and durations and
 * consumes them from the front. Each step moves linearly from the current scale to its target over
 * its duration. After the last step, the scale is set exactly to the final target and
 * OnScaleFinish fires. The preset methods build such lists.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[System.Reflection.ObfuscationAttribute(Exclude = true, ApplyToMembers = false)]
class ScaleControlEffect : MonoBehaviour
{
	GuiControl RootControl = null;
	float startTime = -1;
	float finishTime = -1;
	float transitionTime = 1;
	
	Vector3 startScale = Vector3.zero;
	Vector3 targetScale = Vector3.one;
	
	bool inTransition = false;
	
	List<Vector3> scaleList = null;
	List<float> timeList = null;
	
	public event EventHandler OnScaleFinish;
	
	public void Start()
	{
		RootControl = gameObject.GetComponent<GuiControl>();
	}
	
	public void Scale(List<Vector3> scales, List<float> times)
	{
		if (RootControl == null)
		{
			RootControl = gameObject.GetComponent<GuiControl>();
		}
		
		if (RootControl != null)
		{
			if (times == null || times.Count == 0)
			{
				transitionTime = 0;
			}
			else
			{
				// The caller's list is kept and shortened in place as steps run.
				timeList = times;
				transitionTime = timeList[0];
				timeList.RemoveAt(0);
			}
			
			if (scales == null || scales.Count == 0)
			{
				targetScale = Vector3.one;
			}
			else
			{
				scaleList = scales;
				targetScale = scaleList[0];
				scaleList.RemoveAt(0);
			}
			
			// Unsubscribing first keeps a restart from attaching TransitionUpdate twice.
			if (inTransition)
			{
				RootControl.OnUpdate -= TransitionUpdate;
			}
			startTime = Time.time;
			finishTime = Time.time + transitionTime;
			
			RootControl.OnUpdate += TransitionUpdate;
			inTransition = true;
			
			startScale = RootControl.transform.localScale;
		}
	}
	
	void TransitionUpdate(object sender, EventArgs e)
	{
		if (RootControl == null)
			return;
		
		// startTime serves as a running clock, advanced by frame time and compared with
		// finishTime.
		startTime += Time.deltaTime;
		
		if (startTime >= finishTime)
		{
			// Each step takes one entry from each list, so times needs at least as many remaining
			// entries as scales.
			if (scaleList.Count > 0)
			{
				transitionTime = timeList[0];
				timeList.RemoveAt(0);
				
				targetScale = scaleList[0];
				scaleList.RemoveAt(0);
				
				startTime = Time.time;
				finishTime = Time.time + transitionTime;
				startScale = RootControl.transform.localScale;
			}
			else
			{
				RootControl.OnUpdate -= TransitionUpdate;
				inTransition = false;
				
				gameObject.transform.localScale = targetScale;
				
				if (OnScaleFinish != null)
				{
					OnScaleFinish(this, EventArgs.Empty);
				}
			}
		}
		else
		{
			Vector3 dscale = targetScale - startScale;
			// Example: going from 1 to 1.2 over 0.25 s, a 0.05 s frame adds 0.2 * 0.05 / 0.25 =
			// 0.04. The final snap to targetScale removes any leftover from uneven frames.
			Vector3 delta = dscale * (Time.deltaTime / transitionTime);
			
			gameObject.transform.localScale += delta;
		}
	}
	
	/// <summary>
	/// Returns the scale to 1 at once. Stop instead leaves the scale where the step reached.
	/// Neither raises OnScaleFinish.
	/// </summary>
	public void Reset()
	{
		if (RootControl != null)
		{
			RootControl.OnUpdate -= TransitionUpdate;
			inTransition = false;

			gameObject.transform.localScale = Vector3.one;
		}
	}
	
	public void Stop()
	{
		if (RootControl != null)
		{
			RootControl.OnUpdate -= TransitionUpdate;
		}
		
		inTransition = false;
	}
	
	/// <summary>
	/// Stretches wide, then tall, then back to 1, over 0.25 + 0.1 + 0.1 = 0.45 s.
	/// </summary>
	public void DefaultScaleAnim()
	{
		List<Vector3> scales = new List<Vector3>() { 
			new Vector3(1.2f, 1, 1), 
			new Vector3(1, 1.2f, 1), 
			new Vector3(1f, 1f, 1)
		};
		
		List<float> times = new List<float>() { 0.25f, 0.1f, 0.1f };
		
		Scale(scales, times);
	}
	
	/// <summary>
	/// Seven steps totalling 3 * 0.1 + 4 * 0.08 = 0.62 s.
	/// </summary>
	public void PlayGemAnimation()
	{
		List<Vector3> scales = new List<Vector3>() {
			new Vector3(1.2f, 1, 1), 
			new Vector3(1, 1.2f, 1), 
			new Vector3(1f, 1f, 1),
			new Vector3(1f, 1.1f, 1),
			new Vector3(1f, 1f, 1),
			new Vector3(1f, 1.1f, 1),
			new Vector3(1f, 1f, 1)
		};
		
		List<float> times = new List<float>() { 0.1f, 0.1f, 0.1f, 0.08f, 0.08f, 0.08f, 0.08f };
		
		Scale(scales, times);
	}
	
	/// <summary>
	/// A bounce over 4 * 0.1 = 0.4 s that ends at scale 1.
	/// </summary>
	public void PlayFormShowAnimation()
	{
		List<Vector3> scales = new List<Vector3>() {
			new Vector3(1.1f, 1.1f, 1), 
			new Vector3(1f, 1f, 1), 
			new Vector3(1.05f, 1.05f, 1),
			new Vector3(1f, 1f, 1)
		};
		
		List<float> times = new List<float>() { 0.1f, 0.1f, 0.1f, 0.1f };
		
		Scale(scales, times);
	}
	
	public void Dispose()
	{
		if (RootControl != null)
		{
			RootControl.OnUpdate -= TransitionUpdate;
		}
		
		if (scaleList != null)
		{
			scaleList.Clear();
		}
		
		if (timeList != null)
		{
			timeList.Clear();
		}
		
		RootControl = null;
	}
}
