/*
 * Positions a lobby board-selection panel and hides it by moving it off-screen rather than
 * deactivating it. Disable parks the root at HIDE_POSITION while its GameObject stays active, and
 * Enable only calls the base when the root is inactive. So after Disable the panel comes back
 * through SetScreenPosition, not Enable.
 */
using UnityEngine;


class BoardSelectionFrame : GuiFrame
{
    RotateControlEffect rotateEffect;
    Vector3 HIDE_POSITION = new Vector3(3000,3000,0);
    public BoardSelectionFrame(FormManager formManager) : base(formManager) 
    {
    }

    public override GuiSceneType Scene
    {
        get
        {
            return GuiSceneType.Lobby;
        }
    }

    public override string PrefabName
    {
        get
        {
            return "BoardSelectionFrame";
        }
    }

    protected override void InitFormControls()
    {
        var rootTransform = RootControl.transform;
        rotateEffect = rootTransform.GetComponent<RotateControlEffect>();
        if (rotateEffect != null)
        {
            // The effect is stopped first and then given a 180 turn about the Z axis; a prefab
            // without the component skips both.
            rotateEffect.Stop();
            rotateEffect.Rotate(new Vector3(0, 0, 1), 180);
        }
    }

    public void SetScreenPosition(Vector3 pos)
    {
        RootControl.transform.localPosition = pos;
    }

    public override void Enable()
    {
        if (!RootControl.gameObject.activeSelf)
            base.Enable();
    }
    public override void Disable()
    {
        RootControl.transform.localPosition = HIDE_POSITION;
    }
    public override void Dispose()
    {
        // The root is deactivated and detached from its parent before the base disposal runs.
        if (Root != null)
        {
            Root.SetActive(false);
            Root.transform.SetParent(null);
        }
        rotateEffect = null;

        base.Dispose();
    }
}
