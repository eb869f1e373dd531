/*
 * Places a small lobby icon: SetPosition moves the root in its parent's local space, and SetColor
 * tints the "Icon" image. The tint is silently skipped if the prefab has no such child.
 */
using UnityEngine;
using UnityEngine.UI;

class PointFrame : GuiFrame
{
    private Image iconImage;

    public PointFrame(FormManager formManager) : base(formManager)
    {
    }

    public override GuiSceneType Scene { get { return GuiSceneType.Lobby; } }
    public override string PrefabName { get { return "PointFrame"; } }

    protected override void InitFormControls()
    {
        GuiControl iconEl = RootControl.Find("Icon");
        if (iconEl != null)
        {
            iconImage = iconEl.GetComponent<Image>();
        }
    }

    public void SetPosition(Vector3 pos)
    {
        RootControl.transform.localPosition = pos;
    }
    public void SetColor(Color color)
    {
        if (iconImage != null)
        {
            iconImage.color = color;
        }
    }
}
