/*
 * Passes a click on this object's Button to another control. Starting at the parent and moving up
 * one level at a time, it invokes the first enabled Button that lacks this component, or else
 * switches on the first such Toggle.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Reflection.ObfuscationAttribute(Exclude = true, ApplyToMembers = false)]
class ClickTransparent : MonoBehaviour
{
	Button button = null;
	
	void OnEnable()
	{
		if (button == null)
		{
			button = gameObject.GetComponent<Button>();
		}
		
		if (button != null)
		{
			button.onClick.AddListener(Click);
		}
	}
	
	void OnDisable()
	{
		if (button != null)
		{
			button.onClick.RemoveAllListeners();
		}
	}

	void Click ()
	{
		Transform parent = transform.parent;
		while(parent != null)
		{
			// Inactive children are included, so each level's search also covers the subtrees
			// already searched at lower levels.
			Button[] buttons = parent.gameObject.GetComponentsInChildren<Button>(true);
			for(int i = 0; i < buttons.Length; i++)
			{
				if(buttons[i].GetComponent<ClickTransparent>() == null && buttons[i].enabled)
				{
					buttons[i].onClick.Invoke();
					return;
				}
			}
			
			UnityEngine.UI.Toggle[] toggles = parent.gameObject.GetComponentsInChildren<UnityEngine.UI.Toggle>(true);
			for(int i = 0; i < toggles.Length; i++)
			{
				if(toggles[i].GetComponent<ClickTransparent>() == null && toggles[i].enabled)
				{
					toggles[i].isOn = true;
					return;
				}
			}
			
			parent = parent.parent;
		}
	}
}
