/*
 * Shows a jackpot prize popup whose colours and visible prize panel depend on the sprite passed to
 * SetData. InitControls runs once after Init and caches the spinning effect image, background,
 * text, three prize panels and animation effects. SetData then recolours these controls, activates
 * one panel and restarts the spin. The take button plays a click sound and hides the form. The
 * show animation fades the root in while scaling the content up from zero.
 */
using UnityEngine.UI;
using TMPro;
using UnityEngine;

internal class JackpotForm : GuiForm
{
    /// <summary>
    /// Angle handed to the rotate effect each time SetData restarts the spin.
    /// </summary>
    private const float ROTATE_ANGLE = 90f;
    /// <summary>
    /// Packed colour values for the spinning effect and the background, in gold and diamond
    /// variants, converted with Utils.HexToColor.
    /// </summary>
    private const uint EFFECT_GOLD_COLOR = 0xFFF4D52B;
    private const uint EFFECT_DIAMOND_COLOR = 0xFFC9DDFF;
    private const uint BG_GOLD_COLOR = 0x48D2AB14;
    private const uint BG_DIAMOND_COLOR = 0x97004B70;
    
    private Button takeButton;
    private RotateControlEffect rotatePrizeEffect;
    private Image rotatePrizeEffectImage;
    private Image formBackgroundImage;
    private TextMeshProUGUI congratulationText;
    private FadeSpriteEffect rootFadeEffect;
    private ScaleControlEffect contentScaleEffect;
    private GuiControl ContentPanel;
    private GuiControl goldPanel;
    private GuiControl diamondPanel;
    private GuiControl platinaPanel;
    /// <summary>
    /// Spin axis: the Z axis, which turns the effect image within the screen plane.
    /// </summary>
    private readonly Vector3 rotateVector = new Vector3(0, 0, 1);

    public JackpotForm(FormManager formManager)
        : base(formManager, null, null)
    {
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }
    public override FormType Type
    {
        get { return FormType.JackpotForm; }
    }
    public override string PrefabName
    {
        get { return "JackpotForm"; }
    }
    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);
        if (Root == null || RootControl == null)
        {
            return;
        }
        InitControls();
    }
    /// <summary>
    /// Lookups are optional, but SetData uses the effect image, background, text, rotate effect and
    /// all three panels without null checks, so the prefab must contain them.
    /// </summary>
    public void InitControls()
    {
        GuiControl guiControl = RootControl.Find("roundEffect");
        if (guiControl != null)
        {
            rotatePrizeEffectImage = guiControl.GetComponent<Image>();
            rotatePrizeEffect = guiControl.GetComponent<RotateControlEffect>();
        }

        guiControl = RootControl.Find("congratulationText");
        if (guiControl != null)
        {
            congratulationText = guiControl.GetComponent<TextMeshProUGUI>();
        }

        guiControl = RootControl.Find("TakeButton");
        if (guiControl != null)
        {
            takeButton = guiControl.GetComponent<Button>();
            takeButton.onClick.AddListener(TakeButtonClick);
        }

        rootFadeEffect = RootControl.GetComponent<FadeSpriteEffect>();
        ContentPanel = RootControl.Find("Content");
        if (ContentPanel != null)
        {
            contentScaleEffect = ContentPanel.GetComponent<ScaleControlEffect>();
        }

        // SetData keeps exactly one of these panels active, chosen by sprite name.
        goldPanel = RootControl.Find("jackpotGoldPanel");
        diamondPanel = RootControl.Find("jackpotDiamondPanel");
        platinaPanel = RootControl.Find("jackpotPlatinaPanel");
        guiControl = RootControl.Find("background");
        if (guiControl != null)
        {
            formBackgroundImage = guiControl.GetComponent<Image>();
        }
    }
    private void TakeButtonClick()
    {
        formManager.PlaySound("click");
        formManager.HideForm(FormType.JackpotForm);
    }

    /// <summary>
    /// A null sprite changes nothing, so the text and colours keep their earlier values. "money_1"
    /// gets gold colours and the gold panel, and "money_2" gets diamond colours and the platina
    /// panel. Any other name gets diamond colours and the diamond panel.
    /// </summary>
    public void SetData(Sprite sprite, string text, Color effectColor)
    {
        if (sprite != null)
        {
            if (sprite.name == "money_1")
            {
                rotatePrizeEffectImage.color = Utils.HexToColor(EFFECT_GOLD_COLOR);
                formBackgroundImage.color = Utils.HexToColor(BG_GOLD_COLOR);
                goldPanel.gameObject.SetActive(true);
                diamondPanel.gameObject.SetActive(false);
                platinaPanel.gameObject.SetActive(false);
            }
            else if (sprite.name == "money_2")
            {
                rotatePrizeEffectImage.color = Utils.HexToColor(EFFECT_DIAMOND_COLOR);
                formBackgroundImage.color = Utils.HexToColor(BG_DIAMOND_COLOR);
                goldPanel.gameObject.SetActive(false);
                diamondPanel.gameObject.SetActive(false);
                platinaPanel.gameObject.SetActive(true);
            }
            else
            {
                rotatePrizeEffectImage.color = Utils.HexToColor(EFFECT_DIAMOND_COLOR);
                formBackgroundImage.color = Utils.HexToColor(BG_DIAMOND_COLOR);
                goldPanel.gameObject.SetActive(false);
                diamondPanel.gameObject.SetActive(true);
                platinaPanel.gameObject.SetActive(false);
            }
            congratulationText.text = text;
            // Stopping first ends any spin left from an earlier call before a new rotation about
            // the Z axis starts.
            rotatePrizeEffect.Stop();
            rotatePrizeEffect.Rotate(rotateVector, ROTATE_ANGLE);
        }
    }

    public override void PlayShowAnimation()
    {
        if(rootFadeEffect != null)
        {
            // Fades the whole form in over half a second while the content scales up.
            rootFadeEffect.AlphaShow(true, 0.5f);
        }
        if (contentScaleEffect != null)
        {
            ContentPanel.transform.localScale = Vector3.zero;
            contentScaleEffect.PlayFormShowAnimation();
        }
    }
    public override void ResetShowAnimation()
    {
        if (rootFadeEffect != null)
        {
            // Restores full opacity so a form reset mid-fade is fully visible.
            rootFadeEffect.SetAlpha(1f);
        }
        if (contentScaleEffect != null)
        {
            contentScaleEffect.Stop();
            ContentPanel.transform.localScale = Vector3.one;
        }
    }
    public override void Show()
    {
        base.Show();
    }

    public override void Hide()
    {
        base.Hide();
    }
    public override void Dispose()
    {
        // Removes the take button listener before dropping the references, so the button no longer
        // calls into this form.
        if (takeButton != null)
        {
            takeButton.onClick.RemoveAllListeners();
        }
        takeButton = null;
        rotatePrizeEffect = null;
        rotatePrizeEffectImage = null;
        congratulationText = null;
        formBackgroundImage = null;

        goldPanel = null;
        diamondPanel = null;
        platinaPanel = null;
        base.Dispose();
    }
}
