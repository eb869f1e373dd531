/*
 * Wraps a lobby prefab whose root carries a GridLayoutGroup. It exposes the root control and lets
 * callers set the cell width and horizontal spacing.
 */
using UnityEngine;
using UnityEngine.UI;


class NestGridFrame : GuiFrame
{
    public PetType NestGridColor;

    public NestGridFrame(FormManager formManager) : base(formManager)
    {
    }

    public override GuiSceneType Scene { get { return GuiSceneType.Lobby; } }
    public override string PrefabName { get { return "NestGridFrame"; } }

    public GuiControl GetRootControl()
    {
        return RootControl;
    }

    /// <summary>
    /// Only the x components change, so cell height and vertical spacing keep their prefab values.
    /// Without a GridLayoutGroup the call does nothing.
    /// </summary>
    public void SetWidthCellAndSpacing(int cellWidth, int spaceWidth)
    {
        GridLayoutGroup layout = RootControl.GetComponent<GridLayoutGroup>();
        if (layout != null)
        {
            layout.cellSize = new Vector2(cellWidth, layout.cellSize.y);
            layout.spacing = new Vector2(spaceWidth, layout.spacing.y);
        }
    }

}
