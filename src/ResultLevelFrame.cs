/*
 * Shows one prize entry on the level result screen: an icon chosen by prize type, a count, and a
 * win or lose background. SetData sets all of them at once. RollTheText animates the count through
 * the RollTextEffect on the count text, and GetIconScreenPosition converts the icon's position to
 * a screen point using the UI camera.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

class ResultLevelFrame : GuiFrame
{
    private TextMeshProUGUI countText;
    private Image iconImage;
    private RollTextEffect rollText;
    private GuiControl backgroundWin;
    private GuiControl backgroundLose;

    public ResultLevelFrame(FormManager formManager) : base(formManager)
    {
    }

    public override GuiSceneType Scene { get { return GuiSceneType.Lobby; } }
    public override string PrefabName { get { return "ResultLevelFrame"; } }

    protected override void InitFormControls()
    {
        GuiControl iconEl = RootControl.Find("Icon");
        if (iconEl != null)
        {
            iconImage = iconEl.GetComponent<Image>();
        }

        GuiControl countEl = RootControl.Find("CountText");
        if (countEl != null)
        {
            countText = countEl.GetComponent<TextMeshProUGUI>();
            // The roll effect sits on the same object as the count text and is bound to it and the
            // root here.
            rollText = countEl.GetComponent<RollTextEffect>();
            if (rollText != null)
            {
                rollText.Init(RootControl, countText);
            }
        }

        backgroundWin = RootControl.Find("backgroundWin");
        backgroundLose = RootControl.Find("backgroundLose");
        if (backgroundLose != null)
        {
            // Only the lose background is hidden at start; the win background keeps its prefab
            // state until SetData runs.
            backgroundLose.gameObject.SetActive(false);
        }
    }

    public void SetData(string prizeType, int count, bool isWin)
    {
        // Without a form manager nothing is updated, including the count and the backgrounds.
        if (formManager == null)
        {
            return;
        }

        if (countText != null)
        {
            countText.text = count.ToString();
        }

        if (backgroundWin != null)
        {
            backgroundWin.gameObject.SetActive(isWin);
        }
        if (backgroundLose != null)
        {
            backgroundLose.gameObject.SetActive(!isWin);
        }

        if (iconImage != null)
        {
            iconImage.sprite = formManager.GetItemIcon(prizeType);
        }
    }

    public Vector3 GetIconScreenPosition()
    {
        return Utils.GetScreenPosition(iconImage.transform, Utils3D.FindUiCamera().transform);
    }

    /// <summary>
    /// Equal values write the number at once. Different values go through rollText, which is null
    /// when the count object has no RollTextEffect.
    /// </summary>
    public void RollTheText(int from, int to)
    {
        if (from != to) 
        {
            rollText.SetupTransition(from, to);
        } 
        else
        {
            countText.text = to.ToString();
        }
    }

    /// <summary>
    /// Deactivates the root and detaches it from its parent, then clears the cached controls before
    /// base.Dispose.
    /// </summary>
    public override void Dispose()
    {
        if(Root != null)
        {
            Root.SetActive(false);
            Root.transform.SetParent(null);
        }
        countText = null;
        iconImage = null;
        backgroundWin = null;
        backgroundLose = null;
        base.Dispose();
    }
}
