/*
 * Holds a sprite sheet name and, for each animation, its frame sprite names as strings.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Serializable wrapper around one string array, so the Inspector can show an array of frame lists.
/// </summary>
[System.Serializable]
public class SpriteAnimatorWeekReferenceAnim
{
    public string[] Frames;
}

public class SpriteAnimatorWeekReference : MonoBehaviour
{
    public string                       SpriteSheet     = string.Empty;
    public SpriteAnimatorWeekReferenceAnim[] Animations      = null;
    /// <summary>
    /// Unity does not serialize nested lists.
    /// </summary>
    public List<List<string>>           AnimationFrames = new List<List<string>>();
    
	// Use this for initialization
	void Start ()
    {
	}
	
	// Update is called once per frame
	void Update ()
    {
	}
}
