/*
 * Lobby button for picking a pet type. InitFormControls finds the background and icon images, the
 * button and a highlight effect by name. SetData picks both sprites from the pet type and stores
 * it, and a click raises OnFruitButtonClick with that stored type. While enabled, the highlight
 * pulses through FadeSpriteEffect.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

class SwitchBirdFrame : GuiFrame
{
    public delegate void FruitButtonClickHandler(PetType petType);
    public event FruitButtonClickHandler OnFruitButtonClick;

    /// <summary>
    /// Prefix joined with the numeric pet type to form the key of the background icon.
    /// </summary>
    private const string FRUIT_BUTTON = "s_b_";

    private Button FruitButton;

    private Image fruitIcon;
    private Image fruitButtonImage;

    private PetType petType;

    private FadeSpriteEffect highlightFadeEffect;

    private readonly Match3Manager match3Manager;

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
            return "SwitchBirdFrame";
        }
    }

    public SwitchBirdFrame(FormManager formManager, Match3Manager match3Manager) : base(formManager)
    {
        this.match3Manager = match3Manager;
    }

    protected override void InitFormControls()
    {
        var fruitBackground = RootControl.Find("FruitButton");
        if (fruitBackground!=null)
        {
            fruitButtonImage = fruitBackground.GetComponent<Image>();
        }

        var fruitIconControl = RootControl.Find("fruitIcon");
        if(fruitIconControl!=null)
        {
            fruitIcon = fruitIconControl.GetComponent<Image>();            
        }
        
        // The same "FruitButton" node serves as both the background Image and the Button.
        var btn = RootControl.Find("FruitButton");
        if (btn != null)
        {
            FruitButton = btn.GetComponent<Button>();
            FruitButton.onClick.AddListener(onFruitButtonClick);
        }

        var hightlight = RootControl.Find("highlightImage");
        if (hightlight != null)
        {
            highlightFadeEffect = hightlight.GetComponent<FadeSpriteEffect>();
            // Hidden until EnableHighlight(true) is called.
            highlightFadeEffect.gameObject.SetActive(false);
        }
    }

    private void onFruitButtonClick()
    {
        if (OnFruitButtonClick!= null)
        {
            OnFruitButtonClick(petType);
        }
    }
    /// <summary>
    /// Must follow InitFormControls, and both images must have been found.
    /// </summary>
    public void SetData(PetType petType)
    {
        // For example, a pet type with numeric value 3 gives the key "s_b_3".
        var uniq = FRUIT_BUTTON + (int)petType;
        fruitButtonImage.sprite = formManager.GetBigItemIcon(uniq);
        // The icon key comes from gemData for the pet type, with fixed second and third parts 1
        // and 0.
        fruitIcon.sprite = formManager.GetItemIcon(match3Manager.gemData.getItemFullUniq(new int[] { (int)petType, 1, 0 }, false));
        this.petType = petType;
    }

    /// <summary>
    /// Works like SelectLevelFrame's highlight: an endless pulse with 0.7 s legs while enabled,
    /// hidden otherwise.
    /// </summary>
    public void EnableHighlight(bool enable)
    {
        if(enable)
        {
            if (!highlightFadeEffect.gameObject.activeSelf)
            {
                highlightFadeEffect.gameObject.SetActive(true);
            }                

            highlightFadeEffect.AlphaShow(true, 0.7f, -1);
        }
        else
        {
            if (highlightFadeEffect.gameObject.activeSelf)
            {
                highlightFadeEffect.gameObject.SetActive(false);
            }
        }
    }    

   

    /// <summary>
    /// Leaves all cleanup to the base frame.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
    }
}
