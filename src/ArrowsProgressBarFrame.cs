/*
 * Shows a step count as a row of seven arrows. Each reached arrow has its Filling and Done
 * children turned on.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

class ArrowsProgressBarFrame : GuiFrame
{
    List<ArrowElement> arrows = new List<ArrowElement>();

    public ArrowsProgressBarFrame(FormManager formManager) : base(formManager) { }

    public override string PrefabName
    {
        get
        {
            return "ArrowsProgressBarFrame";
        }
    }

    public override GuiSceneType Scene
    {
        get
        {
            return GuiSceneType.Lobby; 
        }
    }

    protected override void InitFormControls()
    {
        // Looks up Arrow1 through Arrow7 in order, and each arrow starts not done.
        for (int i = 1; i < 8; i++)
        {
            GuiControl arrow = RootControl.Find("Arrow" + i);
            ArrowElement arrowElement = new ArrowElement(arrow);
            arrowElement.IsDone(false);
            arrows.Add(arrowElement);
        }
    }

    /// <summary>
    /// Arrow at index i is lit when i + 1 &lt;= progress. A progress of 3 lights the first three
    /// arrows, 0 or less lights none, and anything above 7 lights all of them.
    /// </summary>
    public void SetProgress(int progress)
    {
        for (int i = 0; i < arrows.Count; i++)
        {
            arrows[i].IsDone(i + 1 <= progress);

        }
    }

    private class ArrowElement
    {
        GuiControl filling, done;

        public ArrowElement(GuiControl arrowRoot)
        {
            filling = arrowRoot.Find("Filling");
            done = arrowRoot.Find("Done");
        }

        /// <summary>
        /// Both children are switched together, so an arrow is either fully lit or fully off.
        /// </summary>
        public void IsDone(bool yes)
        {
            filling.gameObject.SetActive(yes);
            done.gameObject.SetActive(yes);
        }
    }
}
