/*
 * Counts a number shown in a TextMeshProUGUI label from one integer to another, over a duration
 * chosen from the size of the change, and updates the text each frame from a handler on the
 * GuiControl's OnUpdate. SetupTransition needs Init to have run, and it is ignored while a count
 * is running or when both values are equal.
 */
using System;
using System.Reflection;
using TMPro;
using UnityEngine;

[Obfuscation(Exclude = true, ApplyToMembers = false)]
class RollTextEffect : MonoBehaviour
{
    private float finalTime = 0;
    private int finalValue = 0;
    private int currentValue = 0;
    private bool inTransition = false;
    private TextMeshProUGUI moneyValueLabel;

    private GuiControl RootControl;

    private int transValue;
    private float transTime;

    /// <summary>
    /// Must run before SetupTransition, which subscribes through RootControl and writes to the
    /// label.
    /// </summary>
    public void Init(GuiControl root, TextMeshProUGUI text)
    {
        RootControl = gameObject.GetComponent<GuiControl>();
        moneyValueLabel = text;
    }

    public void Dispose()
    {
        if (inTransition)
        {
            RootControl.OnUpdate -= OnUpdate;
            inTransition = false;
        }
        RootControl = null;
        moneyValueLabel = null;
    }

    public void SetupTransition(int from, int to)
    {
        if (inTransition)
        {
            return;
        }

        if (from == to)
            return;

        transTime = 0;
        // The size of the change sets the duration: under 100 takes 0.5 s, under 10 000 takes 1 s,
        // under 1 000 000 takes 1.5 s, and anything larger takes 2 s.
        transValue = Math.Abs(to - from);

        if (transValue < 100)
        {
            transTime = 0.5f;
        }
        else if (transValue >= 100 && transValue < 10000)
        {
            transTime = 1;
        }
        else if (transValue >= 10000 && transValue < 1000000)
        {
            transTime = 1.5f;
        }
        else if (transValue >= 1000000)
        {
            transTime = 2f;
        }

        // From here on the value is the signed difference, so counting down works too.
        transValue = to - from;

        finalTime = Time.time + transTime;
        finalValue = to;
        currentValue = from;
        RootControl.OnUpdate += OnUpdate;
        inTransition = true;
    }

    private void OnUpdate(object sender, EventArgs e)
    {
        // Past the deadline the exact final value is written and the handler is removed.
        if (Time.time > finalTime)
        {
            moneyValueLabel.text = finalValue.ToString();
            RootControl.OnUpdate -= OnUpdate;
            inTransition = false;
        }
        else
        {
            // Works back from the final value by the time left: counting from 0 to 100 over 1 s
            // with 0.25 s left shows 100 - 25 = 75; the cast truncates toward zero.
            currentValue = (int)(finalValue - (finalTime - Time.time) * (transValue) / transTime);
            moneyValueLabel.text = currentValue.ToString();
        }
    }

    /// <summary>
    /// Ends a running count and clears the label instead of showing the final value.
    /// </summary>
    public void Stop()
    {
        if (inTransition)
        {
            moneyValueLabel.text = string.Empty;
            RootControl.OnUpdate -= OnUpdate;
            inTransition = false;
        }
    }
}
