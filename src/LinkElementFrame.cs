/*
 * Draws one animated link segment between board positions. SetData turns a direction into a scale
 * and rotation for the looping animator and moves the root to the given position; PlayAnimation
 * starts a named clip. Hiding moves the root to HIDE_POSITION instead of deactivating it, so after
 * Disable the segment comes back through SetData rather than Enable.
 */
using UnityEngine;
using UnityEngine.UI;


class LinkElementFrame : GuiFrame
{
    SpriteAnimator linkElementAnimator;
    AppConfig config;
    Vector3 horizontalScale = new Vector3(155f, 155f, 1f);
    Vector3 diagonalScale = new Vector3(220f, 220f, 1f);
    Quaternion horizontalRot = Quaternion.Euler(new Vector3(0f, 0f, 0f));
    Quaternion verticalRot = Quaternion.Euler(new Vector3(0f, 0f, 90f));
    Quaternion diagonalLeftToRightRot = Quaternion.Euler(new Vector3(0f, 0f, 45f));
    Quaternion diagonalRightToLeftRot = Quaternion.Euler(new Vector3(0f, 0f, 135f));

    Vector3 HIDE_POSITION = new Vector3(3000,3000,0);

    public LinkElementFrame(FormManager formManager, AppConfig config)
        : base(formManager)
    {
        this.config = config;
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
            return "LinkElementFrame";
        }
    }

    protected override void InitFormControls()
    {
        
        GuiControl container;
        container = RootControl.Find("LinkEffect");
        if (container != null)
        {
            linkElementAnimator = container.GetComponent<SpriteAnimator>();
            // Looping is set once here, so every clip started by PlayAnimation repeats.
            linkElementAnimator.loop = true;
        }
    }

    public void SetData(LinkElementType type, Vector3 pos)
    {
        // Opposite directions share one orientation: HorizontalLeft and HorizontalRight both get
        // scale 155 and no rotation, while DiagonalUpRight and DiagonalDownLeft get 220 at 45
        // degrees. A value not listed keeps the previous transform.
        switch (type)
        {
            case LinkElementType.HorizontalLeft:
            case LinkElementType.HorizontalRight:
                // Unlike PlayAnimation, SetData does not check whether LinkEffect was found.
                linkElementAnimator.transform.localScale = horizontalScale;
                linkElementAnimator.transform.localRotation = horizontalRot;
                break;
            case LinkElementType.VerticalUp:
            case LinkElementType.VerticalDown:
                // Vertical segments reuse horizontalScale and differ only by the 90-degree
                // rotation.
                linkElementAnimator.transform.localScale = horizontalScale;
                linkElementAnimator.transform.localRotation = verticalRot;
                break;
            case LinkElementType.DiagonalUpRight:
            case LinkElementType.DiagonalDownLeft:
                linkElementAnimator.transform.localScale = diagonalScale;
                linkElementAnimator.transform.localRotation = diagonalLeftToRightRot;
                break;
            case LinkElementType.DiagonalUpLeft:
            case LinkElementType.DiagonalDownRight:
                linkElementAnimator.transform.localScale = diagonalScale;
                linkElementAnimator.transform.localRotation = diagonalRightToLeftRot;
                break;
        }

        RootControl.transform.localPosition = pos;
    }

    public void PlayAnimation(string animName)
    {
        if (linkElementAnimator != null)
        {
            linkElementAnimator.Play(animName);
        }

    }

    public override void Enable()
    {
        // The base is called only when the root is inactive; a frame hidden by Disable is still
        // active, so this does nothing for it.
        if (!RootControl.gameObject.activeSelf)
            base.Enable();
    }
    public override void Disable()
    {
        RootControl.transform.localPosition = HIDE_POSITION;
    }
    public override void Dispose()
    {
        if (Root != null)
        {
            Root.SetActive(false);
            Root.transform.SetParent(null);
        }
        linkElementAnimator = null;
        config = null;

        base.Dispose();
    }
}
