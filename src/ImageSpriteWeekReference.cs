using UnityEngine;

/// <summary>
/// Only the sheet and sprite names are stored, not a sprite asset.
/// </summary>
public class ImageSpriteWeekReference : MonoBehaviour
{
    public string     SpriteSheet     = string.Empty;
    public string     Sprite          = string.Empty;
    
	// Use this for initialization
	void Start ()
    {
	
	}
	
	// Update is called once per frame
	void Update ()
    {
	
	}
}
