/*
 * Spins the GuiControl's transform about an axis at a given rate in degrees per second, through a
 * handler on the control's OnUpdate. It runs until Stop or Dispose, and Pause holds the current
 * angle.
 */
using UnityEngine;
using System;
using System.Reflection;

[Obfuscation(Exclude = true, ApplyToMembers = false)]
class RotateControlEffect : MonoBehaviour
{
    private GuiControl RootControl;
    private bool inTransition;
    private float rotateSpeed;
    private Vector3 rotateAxis;
    private bool pause;

    private float startTime = -1.0f;
    private float finishTime = -1.0f;

    public bool Pause
    {
        get { return pause; }
        set {
            pause = value;
        }
    }

    public void Start()
    {
        RootControl = gameObject.GetComponent<GuiControl>();
    }

    public void Rotate(Vector3 rotateAxis, float speed)
    {
        if (RootControl == null)
        {
            RootControl = gameObject.GetComponent<GuiControl>();
        }

        if (RootControl != null)
        {
            // Removing the old handler first keeps a repeated Rotate call from spinning the
            // control at twice the rate.
            if (inTransition)
            {
                RootControl.OnUpdate -= TransitionUpdate;
            }

            Pause = false;
            this.rotateAxis = rotateAxis;
            rotateSpeed = speed;

            RootControl.OnUpdate += TransitionUpdate;
            inTransition = true;

        }
    }
    /// <summary>
    /// Leaves the control at its current orientation.
    /// </summary>
    public void Stop()
    {
        if (RootControl == null)
        {
            return;
        }

        RootControl.OnUpdate -= TransitionUpdate;        
        inTransition = false;

    }

    private void TransitionUpdate(object sender, EventArgs e)
    {
        if (RootControl == null)
        {
            return;
        }

        if (Pause)
        {
            return;
        }
        // The angle is scaled by frame time, so speed 90 turns the control a quarter turn per
        // second about the axis in local space.
        RootControl.transform.Rotate(rotateAxis, rotateSpeed * Time.deltaTime);
    }    

    /// <summary>
    /// Detaches the handler and drops the reference; a later Rotate looks up the control again.
    /// </summary>
    public void Dispose()
    {
        if (RootControl != null)
        {
            RootControl.OnUpdate -= TransitionUpdate;
        }

        RootControl = null;
    }
}
