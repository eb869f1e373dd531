/*
 * Stores a sprite sheet name and a sprite name as strings.
 */
using UnityEngine;

public class SpriteRendererWeekReference : MonoBehaviour
{
    public string     SpriteSheet     = string.Empty;
    public string     Sprite          = string.Empty;
    
}
