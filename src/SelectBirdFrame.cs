/*
 * One slot of the lobby bird picker. SetData colors the slot by pet type; for a non-null PetData
 * it also fills the ability icon, overlay and damage and builds the bird sprite in birdHolder. A
 * null PetData locks the slot and shows the lock image instead. While the slot is unlocked, the
 * prev and next buttons raise OnPrevBirdClick or OnNextBirdClick with this frame. Dispose removes
 * the button listeners and drops the held references.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

class SelectBirdFrame : GuiFrame
{
    /// <summary>
    /// Both handlers receive this frame, so one listener shared by several slots can tell which
    /// slot was clicked.
    /// </summary>
    public delegate void PrevBirdClickHandler(SelectBirdFrame frame);
    public delegate void NextBirdClickHandler(SelectBirdFrame frame);
    public event PrevBirdClickHandler OnPrevBirdClick;
    public event NextBirdClickHandler OnNextBirdClick;

    private Button prevBirdButton;
    private Button nextBirdButton;
    private Image abilityImage;
    private Image abilityOverlayImage;
    private Image birdColorBg;
    private TextMeshProUGUI abilityText;
    private GuiControl lockControl;
    private GuiControl birdHolder;
    private Match3Manager match3Manager;
    private EntityManager entityManager;
    private IPathBuilder pathBuilder;
    private IResourceManager resourceManager;

    private PetData birdData;
    private bool isLocked;
    private const int HD_SCALE_MULTIPLIER = 1;

    /// <summary>
    /// Packed background colors, one per pet type, converted by Utils.HexToColor in SetData.
    /// </summary>
    public const uint VIOLET_BIRD_BG_COLOR = 0xffe233a8u;
    public const uint YELLOW_BIRD_BG_COLOR = 0xffb35210u;
    public const uint GREEN_BIRD_BG_COLOR  = 0xff158615u;
    public const uint RED_BIRD_BG_COLOR    = 0xffdb3a19u;
    public const uint BLUE_BIRD_BG_COLOR   = 0xff1d57ccu;

    public SelectBirdFrame(FormManager formManager, Match3Manager match3Manager,
                           EntityManager entityManager, IResourceManager resourceManager,
                           IPathBuilder pathBuilder) : base(formManager)
    {
        this.match3Manager = match3Manager;
        this.entityManager = entityManager;
        this.resourceManager = resourceManager;
        this.pathBuilder = pathBuilder;
    }

    public bool IsLocked { get { return isLocked; } set { isLocked = value; } }
    public override GuiSceneType Scene { get { return GuiSceneType.Lobby; } }
    public override string PrefabName { get { return "SelectBirdFrame"; } }

    /// <summary>
    /// The lookups are guarded, but SetData later uses lockControl, abilityImage, abilityText and
    /// birdHolder without checks, so those children must exist.
    /// </summary>
    protected override void InitFormControls()
    {
        GuiControl prevEl = RootControl.Find("prevButton");
        if (prevEl != null)
        {
            prevBirdButton = prevEl.GetComponent<Button>();
            if (prevBirdButton != null)
            {
                prevBirdButton.onClick.AddListener(onPrevButtonClick);
            }
        }

        GuiControl nextEl = RootControl.Find("nextButton");
        if (nextEl != null)
        {
            nextBirdButton = nextEl.GetComponent<Button>();
            if (nextBirdButton != null)
            {
                nextBirdButton.onClick.AddListener(onNextButtonClick);
            }
        }

        GuiControl iconEl = RootControl.Find("iconImage");
        if (iconEl != null)
        {
            abilityImage = iconEl.GetComponent<Image>();
        }

        GuiControl overlayIconEl = RootControl.Find("overlayIconImage");
        if (overlayIconEl != null)
        {
            abilityOverlayImage = overlayIconEl.GetComponent<Image>();
        }

        GuiControl countEl = RootControl.Find("countText");
        if (countEl != null)
        {
            abilityText = countEl.GetComponent<TextMeshProUGUI>();
        }

        GuiControl colorEl = RootControl.Find("colorBg");
        if (colorEl != null)
        {
            birdColorBg = colorEl.GetComponent<Image>();
        }

        lockControl = RootControl.Find("lockImage");
        if (lockControl != null)
        {
            // The lock stays hidden until SetData decides that the slot is locked.
            lockControl.gameObject.SetActive(false);
        }

        birdHolder = RootControl.Find("birdHolder");

    }

    public void SetData(PetData data, PetType pType)
    {
        int gem = -1;

        // birdData is set before anything else, so Data reflects the new value even for a null
        // pet.
        birdData = data;

        // gem is assigned only inside this block, so without a "colorBg" child the item data
        // carries -1 as its color.
        if (birdColorBg != null)
        {
            switch (pType)
            {
                case PetType.Purple: 
                  birdColorBg.color = Utils.HexToColor(VIOLET_BIRD_BG_COLOR);
                  gem = 3;
                  break;
                case PetType.Yellow: 
                  birdColorBg.color = Utils.HexToColor(YELLOW_BIRD_BG_COLOR);
                  gem = 1;
                  break;
                case PetType.Green:
                  birdColorBg.color = Utils.HexToColor(GREEN_BIRD_BG_COLOR);
                  gem = 5;
                  break;
                case PetType.Red:
                  birdColorBg.color = Utils.HexToColor(RED_BIRD_BG_COLOR);
                  gem = 2;
                  break;
                case PetType.Blue:
                  birdColorBg.color = Utils.HexToColor(BLUE_BIRD_BG_COLOR);
                  gem = 4;
                  break;
            }
        }
        if (data == null)
        {
            IsLocked = true;
        }
        else
        {
            IsLocked = false;
            int type = -1;
            int subtype = -1;

            // Same mapping as NestFrame's SetAbilityTypeAndSubType: the bombs give type 2 with sub
            // types 1 to 3, Selector gives type 3, and anything else leaves -1.
            switch(data.PetAbility)
            {
                case AbilityType.BombHorizontal: type = 2; subtype = 1; break;
                case AbilityType.BombVertical:   type = 2; subtype = 2; break;
                case AbilityType.BombRound:      type = 2; subtype = 3; break;
                case AbilityType.Selector:       type = 3;  break;
            }

            int[] itemData = new int[]{gem, type, subtype};
            if (abilityImage != null)
            {
                abilityImage.sprite = formManager.GetItemIcon(match3Manager.gemData.getItemFullUniq(itemData, false));
            }

            if (abilityText != null)
            {
                abilityText.text = data.GetDamage().ToString();
            }

            if (abilityOverlayImage != null)
            {
                // A sub type of -1 (Selector or an unmapped ability) disables the overlay image
                // rather than clearing its sprite.
                if (subtype == -1)
                {
                    abilityOverlayImage.enabled = false;
                }
                else
                {
                    abilityOverlayImage.enabled = true;
                    abilityOverlayImage.sprite = formManager.GetItemIcon(match3Manager.gemData.getIconNameByData(itemData));
                }
            }


            CreateBird(data);
        }

        // This runs on both paths; the overlay image is not part of the lock toggle.
        lockControl.gameObject.SetActive(IsLocked);
        abilityImage.gameObject.SetActive(!IsLocked);
        abilityText.gameObject.SetActive(!IsLocked);
        birdHolder.gameObject.SetActive(!IsLocked);
    }

    /// <summary>
    /// The sprite is chosen by PetView, not by grade as in NestFrame.
    /// </summary>
    private void CreateBird(PetData data)
    {
        int view = data.PetView;
        // Takes the first Image found on birdHolder or its children, inactive ones included, so
        // the holder's hierarchy order decides which image is reused.
        var holder = birdHolder.GetComponentsInChildren<Image>(true)[0];

        holder.sprite = formManager.GetPetUpgradeIcon(Convert.ToInt32(data.PetType), data.PetSubType, view);
        holder.material = formManager.GetMaterial(holder.sprite.texture.name);
        holder.SetNativeSize();

        // Example: a 120 by 90 native sprite stays 120 by 90 in HD and becomes 240 by 180
        // otherwise. The width is then capped at 215 while the height stays 180, so the cap can
        // change the aspect ratio.
        int multiplier = formManager.guiResHD? 1: 2;
        holder.rectTransform.sizeDelta = new Vector2(holder.rectTransform.rect.width * multiplier, holder.rectTransform.rect.height * multiplier);

        if (holder.rectTransform.sizeDelta.x > 215f)
        {
            holder.rectTransform.sizeDelta = new Vector2(215f, holder.rectTransform.sizeDelta.y);
        } 
        birdData = data;
        }

    public PetData Data { get { return birdData; } }

    /// <summary>
    /// A locked slot ignores the click; otherwise the event fires only if something has subscribed.
    /// </summary>
    private void onPrevButtonClick()
    {
        if (IsLocked) return;
        if (OnPrevBirdClick != null)
        {
            OnPrevBirdClick(this);
        }
    }

    private void onNextButtonClick()
    {
        if (IsLocked) return;
        if (OnNextBirdClick != null)
        {
            OnNextBirdClick(this);
        }
    }

    /// <summary>
    /// Deactivates and detaches the root and removes every button listener before dropping
    /// references, so the buttons no longer call back into this frame.
    /// </summary>
    public override void Dispose()
    {
        if(Root != null)
        {
            Root.SetActive(false);
            Root.transform.SetParent(null);
        }

        if (prevBirdButton != null)
        {
            prevBirdButton.onClick.RemoveAllListeners();
        }
        if (nextBirdButton != null)
        {
            nextBirdButton.onClick.RemoveAllListeners();
        }
        prevBirdButton = null;
        nextBirdButton = null;

        abilityImage = null;
        abilityOverlayImage = null;

        birdColorBg = null;
        abilityText = null;
        birdHolder = null;

        match3Manager = null;
        entityManager = null;
        pathBuilder = null;
        resourceManager = null;

        base.Dispose();
    }
}
