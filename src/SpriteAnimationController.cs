/*
 * Plays a flipbook in which frame i is shown on renderers[i]: each step hides every distinct
 * renderer GameObject, then shows the one for the current frame with frames[i] assigned. Start
 * builds the deduplicated holder list, OnEnable resets the playback and shows frame 0, and
 * OnDisable clears all the sprites. The renderers array needs at least as many entries as frames.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Sprite animation controller.
/// </summary>
public class SpriteAnimationController : MonoBehaviour
{
    public int fps = 18;
    public bool loop;
    public Sprite[] frames;
    public SpriteRenderer[] renderers;
    private float timer;

    public int currentFrame { get; private set; }
    List<GameObject> srHolders = new List<GameObject>();


    void Start()
    {
        timer = 0;
        // Starting at -1 means the first advance lands on frame 0.
        currentFrame = -1;

        fillGoList();
    }


    void fillGoList()
    {
        srHolders.Clear();

        if( renderers != null )
        {
            for( int i = 0; i < renderers.Length; i++ )
            {
                GameObject goHolder = renderers[ i ].gameObject;

                // Several renderers can share one GameObject, and each object is listed only once.
                if( srHolders.Contains( goHolder ) == false )
                {
                    srHolders.Add( goHolder );
                }
            }
        }
    }
    
    void OnEnable()
    {
        timer = 0f;
        currentFrame = -1;
        
        if( frames != null && renderers != null && renderers.Length > 0 && frames.Length > 0)
        {
            renderers[0].gameObject.SetActive( true );
            renderers[0].sprite = frames[0];
        }
    }

    void OnDisable()
    {
        if( renderers != null )
        {
            for( int i = 0; i < renderers.Length; i++ )
            {
                renderers[i].sprite = null;
            }
        }
    }

    public bool Playing
    {
        // True while currentFrame is below frames.Length or looping is on; a finished non-looping
        // clip reads false.
        get { return (frames != null && ((frames.Length > currentFrame) || loop)); }
    }

    void Update()
    {
        if( frames == null || frames.Length == 0 || renderers == null || renderers.Length == 0 || srHolders.Count == 0 )
        {
            Debug.LogError( "Empty SpriteAnimationController" );
            return;
        }

        // An fps of 0 is treated as 1 frame per second.
        float fr = (fps == 0) ? 1f : fps;
        float fTime = 1f / fr;

        // The timer grows only in the else branch, so a frame that advances adds no deltaTime. At
        // 18 fps the interval is about 0.0556 s, and a timer of 0.12 steps two frames and keeps
        // about 0.0089.
        if( timer > fTime )
        {
            while( timer > fTime )
            {
                timer -= fTime;

                currentFrame++;

                // Wraps to frame 0 only when looping; otherwise currentFrame runs past the end.
                if( frames.Length <= currentFrame && loop )
                {
                    currentFrame = 0;
                }
            }

            // Past the end of a non-looping clip nothing is redrawn, so the last shown frame stays
            // visible.
            if( frames.Length > currentFrame )
            {
                for( int i = 0; i < srHolders.Count; i++ )
                {
                    srHolders[ i ].SetActive( false );
                }

                renderers[currentFrame].gameObject.SetActive( true );
                renderers[ currentFrame ].sprite = frames[ currentFrame ];
            }
        }
        else
        {
            timer += Time.deltaTime;
        }
    }
}
