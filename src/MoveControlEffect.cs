/*
 * Moves the GameObject's local position toward a target using one of two handlers hooked onto its
 * GuiControl's OnUpdate. Move covers the start-to-target distance in a fixed time, stepping by the
 * elapsed fraction of that duration. MoveConstantSpeed instead steps a fixed distance per second
 * along the normalized direction, and Slowdown can reduce that speed until the control stops. Both
 * stop at the target when the squared distance travelled from the start reaches the squared
 * start-to-target distance; they then unsubscribe and raise OnMoveFinish. Pause freezes either
 * handler, and a new move, Stop, Reset or Dispose each detach both handlers first.
 */
using UnityEngine;
using System;
using System.Reflection;

[Obfuscation(Exclude = true, ApplyToMembers = false)]
class MoveControlEffect : MonoBehaviour
{
    private GuiControl RootControl;
    private bool inTransition;

    private float startTime = -1.0f;
    private float finishTime = -1.0f;

    private float transitionTime = 1;
    private Vector3 startPos = Vector3.zero;
    private Vector3 targetPos = Vector3.zero;

    /// <summary>
    /// Scratch values that are recomputed on every tick.
    /// </summary>
    private Vector3 direction;
    private Vector3 shiftPos;

    /// <summary>
    /// Squared start-to-target distance, compared with the squared distance travelled so that no
    /// square roots are needed.
    /// </summary>
    private float directionSqrMagnitude;
    private float currentSqrMagnitude;

    public event EventHandler OnMoveFinish;

    private bool pause;

    /// <summary>
    /// Clearing the pause restores the full constant speed, so resuming after a Slowdown moves at
    /// moveSpeed again.
    /// </summary>
    public bool Pause
    {
        get { return pause; }
        set {
            pause = value;
            if (!pause)
            {
                currentMoveSpeed = moveSpeed;
            }
        }
    }



    public void Start()
    {
        RootControl = gameObject.GetComponent<GuiControl>();
    }

    public void Move(Vector3 pos, float time)
    {
        if (RootControl == null)
        {
            RootControl = gameObject.GetComponent<GuiControl>();
        }

        if (RootControl != null)
        {
            transitionTime = time;
            // A handler from either kind of earlier move may still be attached, so both are
            // removed.
            if (inTransition)
            {
                RootControl.OnUpdate -= TransitionUpdate;
                RootControl.OnUpdate -= ConstantSpeedTransitionUpdate;
            }

            Pause = false;

            startTime = Time.time;
            finishTime = Time.time + transitionTime;

            RootControl.OnUpdate += TransitionUpdate;

            inTransition = true;

            // Positions are local, so the target is in the parent's space.
            startPos = RootControl.transform.localPosition;
            targetPos = pos;

            directionSqrMagnitude = (targetPos - startPos).sqrMagnitude;
        }
    }

    private void TransitionUpdate(object sender, EventArgs e)
    {
        if (RootControl == null)
        {
            return;
        }

        startTime += Time.deltaTime;

        if (Pause)
        {
            // While paused, the clock and the deadline advance together, so the remaining time is
            // kept.
            finishTime += Time.deltaTime;
            return;
        }

        // On the finishing frame the control is placed on the target before the finish is
        // reported.
        if (startTime >= finishTime)
        {
            gameObject.transform.localPosition = targetPos;

            RootControl.OnUpdate -= TransitionUpdate;
            inTransition = false;

            if (OnMoveFinish != null)
            {
                OnMoveFinish(null, EventArgs.Empty);
            }
            return;
        }

        // The guard avoids dividing by a zero duration; with 0 the first tick normally passes the
        // finish check and places the control on the target.
        if (transitionTime > 0)
        {
            direction = (targetPos - startPos);
            // Each frame adds the elapsed fraction of the whole path: 10 units in 2 s with a 0.1 s
            // frame moves 0.5 units.
            shiftPos = direction * (Time.deltaTime / transitionTime) + gameObject.transform.localPosition;
            // If the step would overshoot, the control is placed on the target instead.
            if ((shiftPos - startPos).sqrMagnitude >= directionSqrMagnitude)
            {
                gameObject.transform.localPosition = targetPos;
            }
            else
            {
                gameObject.transform.localPosition = shiftPos;
            }
        }
    }

    /// <summary>
    /// Stops the move without placing the control on the target or raising OnMoveFinish.
    /// </summary>
    public void Reset()
    {
        if (RootControl == null)
        {
            return;
        }

        RootControl.OnUpdate -= TransitionUpdate;
        RootControl.OnUpdate -= ConstantSpeedTransitionUpdate;
        inTransition = false;
    }

    /// <summary>
    /// moveSpeed is the requested units per second; currentMoveSpeed is the speed actually applied,
    /// which is lowered while a slowdown runs.
    /// </summary>
    private float moveSpeed;
    private float currentMoveSpeed;
    private bool isSlowdownActive;
    private float slowdownSpeed;

    public void MoveConstantSpeed(Vector3 pos, float speed)
    {
        if (RootControl == null)
        {
            RootControl = gameObject.GetComponent<GuiControl>();
        }

        if (RootControl != null)
        {
            if (inTransition)
            {
                RootControl.OnUpdate -= TransitionUpdate;
                RootControl.OnUpdate -= ConstantSpeedTransitionUpdate;
            }

            Pause = false;

            startTime = Time.time;

            RootControl.OnUpdate += ConstantSpeedTransitionUpdate;

            inTransition = true;

            startPos = RootControl.transform.localPosition;
            targetPos = pos;
            moveSpeed = speed;
            currentMoveSpeed = moveSpeed;
            isSlowdownActive = false;

            directionSqrMagnitude = (targetPos - startPos).sqrMagnitude;
            // Runs one step at once, so the control moves on the frame of the call instead of
            // waiting for the next Update.
            ConstantSpeedTransitionUpdate(this, EventArgs.Empty);
        }
    }

    private void ConstantSpeedTransitionUpdate(object sender, EventArgs e)
    {
        if (RootControl == null)
        {
            return;
        }

        // A paused move keeps running while a slowdown is active, so Slowdown can bring a paused
        // control to rest.
        if (Pause && !isSlowdownActive)
        {
            startTime += Time.deltaTime;
            return;
        }

        if(isSlowdownActive) {
            // Speed drops by slowdownSpeed per frame, not per second: speed 5 with slowdown 1
            // reaches 0 on the fifth frame, and once the value dips below 0 it is clamped and the
            // slowdown ends, leaving the control at rest until Pause is cleared.
            currentMoveSpeed -= slowdownSpeed;
            if(currentMoveSpeed < 0) {
                isSlowdownActive = false;
                currentMoveSpeed = 0;
            }
        }

        direction = (targetPos - startPos);
        direction.Normalize();
        // The distance per frame is speed times deltaTime along the unit direction: speed 200 with
        // a 0.02 s frame moves 4 units.
        shiftPos = direction * currentMoveSpeed * Time.deltaTime + gameObject.transform.localPosition;
        var currentSqrMagnitude = (shiftPos - startPos).sqrMagnitude;
        // Reaching or passing the target places the control on it and ends the move.
        if (currentSqrMagnitude >= directionSqrMagnitude)
        {
            gameObject.transform.localPosition = targetPos;

            RootControl.OnUpdate -= ConstantSpeedTransitionUpdate;
            inTransition = false;

            if (OnMoveFinish != null)
            {
                OnMoveFinish(null, EventArgs.Empty);
            }
        }
        else
        {
            gameObject.transform.localPosition = shiftPos;
        }
    }

    /// <summary>
    /// Ignored when no move is running; each call starts the slowdown again from the full speed.
    /// </summary>
    public void Slowdown(float speed) {
        if(!inTransition) {
            return;
        }

        slowdownSpeed = speed;
        currentMoveSpeed = moveSpeed;
        isSlowdownActive = true;
    }

    /// <summary>
    /// Like Reset, but it also clears Pause.
    /// </summary>
    public void Stop()
    {
        if (RootControl != null)
        {
            RootControl.OnUpdate -= TransitionUpdate;
            RootControl.OnUpdate -= ConstantSpeedTransitionUpdate;

        }
        inTransition = false;
        Pause = false;
    }

    /// <summary>
    /// Detaches both handlers and drops the control reference; a later move looks it up again.
    /// </summary>
    public void Dispose()
    {
        if (RootControl != null)
        {
            RootControl.OnUpdate -= TransitionUpdate;
            RootControl.OnUpdate -= ConstantSpeedTransitionUpdate;
        }

        RootControl = null;
    }
}
