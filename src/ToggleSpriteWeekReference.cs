using UnityEngine;

public class ToggleSpriteWeekReference : MonoBehaviour
{
    /// <summary>
    /// Each button state pairs a sprite name with its sheet name. Unlike the other components,
    /// these fields start null, not empty.
    /// </summary>
    public string     highlightedSprite;
    public string     highlightedSpriteSheet;
    public string     pressedSprite;
    public string     pressedSpriteSheet;
    public string     disabledSprite;
    public string     disabledSpriteSheet;

	// Use this for initialization
	void Start ()
    {
	
	}
	
	// Update is called once per frame
	void Update ()
    {
	
	}
}
