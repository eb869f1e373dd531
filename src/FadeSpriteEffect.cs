/*
 * Fades every Graphic and SpriteRenderer under the GameObject's GuiControl, including inactive
 * ones, by changing their alpha from a handler hooked onto that control's OnUpdate event.
 * AlphaShow sets the alpha to the starting end (0 when showing, 1 when hiding), records a start
 * and finish time and subscribes TransitionUpdate. Each frame that handler adds a signed slice of
 * the alpha range until the finish time, where it sets the end value exactly. With a loop count of
 * 0 the fade ends, the handler is removed and OnFadeFinish is raised. With -1 the direction flips
 * and the timer restarts, so the alpha pulses until Reset or Dispose detaches the handler and
 * restores full opacity.
 */
using UnityEngine;
using System;
using System.Reflection;
using UnityEngine.UI;
using TMPro;

[Obfuscation(Exclude = true, ApplyToMembers = false)]
class FadeSpriteEffect : MonoBehaviour
{
    /// <summary>
    /// The control whose OnUpdate drives the fade and whose subtree is recolored; it is looked up
    /// lazily, so AlphaShow works even before Start has run.
    /// </summary>
    private GuiControl RootControl;

    /// <summary>
    /// True while TransitionUpdate is subscribed; AlphaShow checks it and unsubscribes first, so a
    /// restarted fade does not run two handlers at once.
    /// </summary>
    private bool inTransition;

    /// <summary>
    /// TransitionUpdate advances this by deltaTime on each tick and compares it with finishTime, so
    /// it serves as the running clock of the current leg.
    /// </summary>
    private float startTime = -1.0f;
    private float finishTime = -1.0f;

    /// <summary>
    /// 1 fades toward opaque and -1 toward transparent; it is the sign of the alpha step in
    /// TransitionUpdate.
    /// </summary>
    private int transitionState = 1;
    private float transitionTime = 1;
    /// <summary>
    /// 0 plays one fade; -1 makes the fade bounce back and forth without end.
    /// </summary>
    private int loopCount = 0;

    public event EventHandler OnFadeFinish;

    public void Start()
    {
        RootControl = gameObject.GetComponent<GuiControl>();
    }

    public void SetAlpha(float alpha)
    {
        if (RootControl == null)
        {
            RootControl = gameObject.GetComponent<GuiControl>();
        }

        if (RootControl != null)
        {
            // Passing true includes inactive children, so hidden parts also carry the new alpha
            // when they are shown later.
            var graphics = RootControl.GetComponentsInChildren<Graphic>(true);

            for (int i = 0; i < graphics.Length; i++)
            {
                
                    // Text components are written through the TextMeshProUGUI type's color
                    // property and other Graphics through the base one; in both cases only alpha
                    // changes and RGB is kept.
                    if(graphics[i] is TextMeshProUGUI)
                    {
                        var temp = (graphics[i] as TextMeshProUGUI).color;
                        (graphics[i] as TextMeshProUGUI).color = new Color(temp.r, temp.g, temp.b, alpha);
                        }
                    else
                    {
                        graphics[i].color = new Color(graphics[i].color.r, graphics[i].color.g, graphics[i].color.b, alpha);
                    }
            }

            // SpriteRenderers are not Graphics, so they are collected in a separate pass.
            var sprites = RootControl.GetComponentsInChildren<SpriteRenderer>(true);
            for (int i = 0; i < sprites.Length; i++)
            {
                sprites[i].color = new Color(sprites[i].color.r, sprites[i].color.g, sprites[i].color.b, alpha);
            }
        }
    }
    /// <summary>
    /// Adds a delta to the current alpha instead of setting it, so a fade builds on the value
    /// reached in earlier frames; unlike SetAlpha it does not look up RootControl itself.
    /// </summary>
    private void AddAlpha(float alpha)
    {
        if (RootControl == null)
        {
            return;
        }

        if (RootControl != null)
        {
            var graphics = RootControl.GetComponentsInChildren<Graphic>(true);
            for (int i = 0; i < graphics.Length; i++)
            {
                if (graphics[i] is TextMeshProUGUI)
                {
                    var temp = (graphics[i] as TextMeshProUGUI).color;
                    (graphics[i] as TextMeshProUGUI).color = new Color(temp.r, temp.g, temp.b, temp.a + alpha);
                }
                else
                {
                    graphics[i].color = new Color(graphics[i].color.r, graphics[i].color.g, graphics[i].color.b, graphics[i].color.a + alpha);
                }
            }

            var sprites = RootControl.GetComponentsInChildren<SpriteRenderer>(true);
            for (int i = 0; i < sprites.Length; i++)
            {
                sprites[i].color = new Color(sprites[i].color.r, sprites[i].color.g, sprites[i].color.b, sprites[i].color.a + alpha);
            }
        }
    }

    public void AlphaShow(bool show, float time)
    {
        // A loop value of 0 plays the fade once.
        AlphaShow(show, time, 0);
    }
    public void AlphaShow(bool show, float time, int loop)
    {
        if (RootControl == null)
        {
            RootControl = gameObject.GetComponent<GuiControl>();
        }

        if (RootControl != null)
        {
            transitionTime = time;
            // Removes the handler of a fade that is still running, so the new fade replaces it.
            if (inTransition)
            {
                RootControl.OnUpdate -= TransitionUpdate;
            }

            loopCount = loop;

            transitionState = show ? 1 : -1;

            // Sets the starting end, e.g. show=true starts at 0 and climbs to 1.
            SetAlpha(show ? 0 : 1);

            startTime = Time.time;
            finishTime = Time.time + transitionTime;

            // From here on, GuiControl.Update calls TransitionUpdate every frame.
            RootControl.OnUpdate += TransitionUpdate;

            inTransition = true;
        }
    }

    private void TransitionUpdate(object sender, EventArgs e)
    {
        if (RootControl == null)
        {
            return;
        }

        startTime += Time.deltaTime;

        // At the end the alpha is set exactly to 1 or 0, which discards any rounding error from
        // the per-frame steps.
        if (startTime >= finishTime)
        {
            if (transitionState == 1)
            {
                SetAlpha(1);
            }
            else
            {
                SetAlpha(0);
            }

            if (loopCount == 0)
            {
                RootControl.OnUpdate -= TransitionUpdate;
                inTransition = false;

                if (OnFadeFinish != null)
                {
                    OnFadeFinish(null, EventArgs.Empty);
                }
            }
            else if (loopCount == -1)
            {
                // In endless mode the direction reverses and a new leg of the same length starts
                // from now, so the alpha bounces between 0 and 1.
                transitionState = transitionState * -1;
                startTime = Time.time;
                finishTime = Time.time + transitionTime;
            }
            else
            {
                loopCount--;
            }
            return;
        }

        // The step is the fraction of the leg that passed this frame: with transitionTime 0.7 and
        // a 0.02 s frame, alpha rises by about 0.029.
        AddAlpha(transitionState * Time.deltaTime / transitionTime);
    }

    /// <summary>
    /// Leaves everything fully opaque and stops any fade without raising OnFadeFinish.
    /// </summary>
    public void Reset()
    {
        if (RootControl != null)
        {
            SetAlpha(1);
            RootControl.OnUpdate -= TransitionUpdate;
            inTransition = false;
        }
    }

    /// <summary>
    /// Like Reset, but it also drops RootControl, so a later AlphaShow has to look it up again.
    /// </summary>
    public void Dispose()
    {
        if (RootControl != null)
        {
            SetAlpha(1);
            RootControl.OnUpdate -= TransitionUpdate;
        }

        RootControl = null;
    }
}
