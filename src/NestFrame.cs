/*
 * Shows one bird's nest slot in the lobby. InitFormControls looks up the prefab's child images,
 * texts and buttons once. SetData then fills them from a PetData, picking the bird sprite by type,
 * sub type and grade, and the ability icon through the match-3 manager's gem data. A null PetData
 * draws an empty, greyed nest with the buttons and name hidden. The two buttons pass the stored
 * PetData to whichever of OnPetUpgradeClick or OnPetInfoClick the owner has assigned, and
 * EnableUpgradeHighlight toggles a fading highlight.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

class NestFrame : GuiFrame
{
    /// <summary>
    /// Factor applied to the bird's native sprite size when the GUI runs in HD; SetData uses 3 in
    /// its place otherwise.
    /// </summary>
    const float BIRD_SIZE_MULTIPLIER = 1.5f;
    const float HD_SCALE_MULTIPLIER = 1.0f;

    private Image nestIcon;
    private Image abilityIcon;
    private Image abilityOverlay;
    private Image birdImage;
    private TextMeshProUGUI abilityDamageText;
    private TextMeshProUGUI birdNameText;
    private GuiControl birdNameGui;

    private RotateControlEffect rotateEffect;
    private Image rotateEffectImage;
    private FadeSpriteEffect highlightFadeEffect;

    private Button upgradeButton;
    private Button upgradeAvaliableButton;
    private GuiControl buttonPanel;

    /// <summary>
    /// Holds the last PetData that SetData stored; Data returns it and both click handlers receive
    /// it.
    /// </summary>
    private PetData upgradePetData;
    /// <summary>
    /// Signature shared by the upgrade and info click callbacks; each one is raised only while
    /// assigned.
    /// </summary>
    public delegate void OnPetUpgradeClickHandler(PetData data);
    public OnPetUpgradeClickHandler OnPetUpgradeClick;
    public OnPetUpgradeClickHandler OnPetInfoClick;

    private readonly Match3Manager match3Manager;

    public NestFrame(FormManager formManager, Match3Manager match3Manager,
                     LocalizationManager localizationManager) : base(formManager)
    {
        this.match3Manager = match3Manager;
        // localizationManager is set here and later used by PetNickname to translate bird names.
        this.localizationManager = localizationManager;
    }

    public PetData Data { get { return upgradePetData; } }
    public override GuiSceneType Scene { get { return GuiSceneType.Lobby; } }
    public override string PrefabName { get { return "NestFrame"; } }

    /// <summary>
    /// Each lookup is guarded, so a prefab missing a child leaves that field null. SetData and
    /// EnableUpgradeHighlight still dereference birdImage, nestIcon, buttonPanel, birdNameGui and
    /// highlightFadeEffect without checks, so those children must exist.
    /// </summary>
    protected override void InitFormControls()
    {
        GuiControl nestIconEl = RootControl.Find("NestIcon");
        if (nestIconEl != null)
        {
            nestIcon = nestIconEl.GetComponent<Image>();
        }

        GuiControl iconEl = RootControl.Find("iconImage");
        if (iconEl != null)
        {
            abilityIcon = iconEl.GetComponent<Image>();
        }

        GuiControl overlayIconEl = RootControl.Find("overlayIconImage");
        if (overlayIconEl != null)
        {
            abilityOverlay = overlayIconEl.GetComponent<Image>();
        }

        GuiControl birdEl = RootControl.Find("BirdImage");
        if (birdEl != null)
        {
            birdImage = birdEl.GetComponent<Image>();
        }
        GuiControl damageEl = RootControl.Find("damageText");
        if (damageEl != null)
        {
            abilityDamageText = damageEl.GetComponent<TextMeshProUGUI>();
        }

        birdNameGui = RootControl.Find("BirdName");
        GuiControl petNameEl = RootControl.Find("birdNameText");
        if (petNameEl != null)
        {
            birdNameText = petNameEl.GetComponent<TextMeshProUGUI>();
        }

        // The "UpgradeAvalibleButton" child is wired to BirdStoryButtonClick, so pressing it
        // raises OnPetInfoClick rather than OnPetUpgradeClick.
        GuiControl upgradeAvaliableEl = RootControl.Find("UpgradeAvalibleButton");
        if (upgradeAvaliableEl != null)
        {
            upgradeAvaliableButton = upgradeAvaliableEl.GetComponent<Button>();
            upgradeAvaliableButton.onClick.AddListener(BirdStoryButtonClick);
        }
        GuiControl upgradeEl = RootControl.Find("UpgradeButton");
        if (upgradeEl != null)
        {
            upgradeButton = upgradeEl.GetComponent<Button>();
            upgradeButton.onClick.AddListener(UpgradeButtonClick);
        }

        GuiControl selectedEl = RootControl.Find("PetSelected");
        if (selectedEl != null)
        {
            rotateEffectImage = selectedEl.GetComponent<Image>();
            rotateEffect = selectedEl.GetComponent<RotateControlEffect>();
        }

        buttonPanel = RootControl.Find("ButtonPanel");

        GuiControl highlightControl = RootControl.Find("highlightImage");
        if (highlightControl != null)
        {
            highlightFadeEffect = highlightControl.GetComponent<FadeSpriteEffect>();
            // The highlight starts hidden and appears only after EnableUpgradeHighlight(true).
            highlightFadeEffect.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// pType, petSubType and petGrade drive the bird sprite and the selection ring even when data
    /// is null, so an empty slot still shows the outline of its bird.
    /// </summary>
    public void SetData(PetData data, PetType pType, int petSubType, int petGrade, bool active, string birdInfo)
    {
        // Integer division groups grades in steps of five: grades 0 to 4 give stage 1, grade 7
        // gives 2, grade 10 gives 3.
        birdImage.sprite = formManager.GetPetUpgradeIcon(Convert.ToInt32(pType), petSubType, petGrade/5 + 1);
        birdImage.material = formManager.GetMaterial(birdImage.sprite.texture.name);
        // SetNativeSize resets the rect to the sprite's pixel size, so the scaling below starts
        // from that size on every call instead of compounding. For example, a 100 by 80 sprite
        // becomes 150 by 120 in HD and 300 by 240 otherwise.
        birdImage.SetNativeSize();
        RectTransform imageRect = birdImage.rectTransform;
        float width = imageRect.rect.width;
        float height = imageRect.rect.height;
        float multiplier = formManager.guiResHD? NestFrame.BIRD_SIZE_MULTIPLIER: 3f;
        birdImage.rectTransform.sizeDelta = new Vector2(width * multiplier, height * multiplier);
        nestIcon.sprite = formManager.GetBigItemIcon("nest");

        if (rotateEffect != null && rotateEffectImage != null)
        {
            // An active slot shows the rotating ring tinted by pet type. Stop is called before
            // Rotate on every call, and an inactive slot stops the effect before hiding it.
            if (active)
            {
                rotateEffect.gameObject.SetActive(true);
                rotateEffect.Stop();
                rotateEffect.Rotate(new Vector3(0f, 0f, 1f), 90);

                // A pet type missing from this switch leaves the ring at whatever color it had
                // before.
                switch(pType)
                {
                    case PetType.Blue:   rotateEffectImage.color = new Color32(53,220,255,255); break;
                    case PetType.Green:  rotateEffectImage.color = new Color32(117,255,78,255); break;
                    case PetType.Purple: rotateEffectImage.color = new Color32(177,148,254,255); break;
                    case PetType.Red:    rotateEffectImage.color = new Color32(255,94,88,255); break;
                    case PetType.Yellow: rotateEffectImage.color = new Color32(255,233,87,255); break;
                }
            }
            else
            {
                rotateEffect.Stop();
                rotateEffect.gameObject.SetActive(false);
            }
        }

        // For an empty slot the nest turns grey and the bird is drawn black. upgradePetData is not
        // touched on this path, so Data keeps the last non-null pet.
        if (data == null)
        {
            nestIcon.color = Color.grey;
            birdImage.color = Color.black;
            buttonPanel.gameObject.SetActive(false);
            birdNameGui.gameObject.SetActive(false);
        }
        else
        {
            nestIcon.color = Color.white;
            birdImage.color = Color.white;
            buttonPanel.gameObject.SetActive(true);
            birdNameGui.gameObject.SetActive(true);
            if (birdNameText != null)
            {
                birdNameText.text = PetNickname((int)data.PetType, data.PetSubType);
            }

            // When formManager or abilityIcon is null this whole block is skipped, including
            // storing data in upgradePetData.
            if (abilityIcon != null && formManager != null)
            {
                int abilityType, abilitySubType;
                int color = GetGemColor(data.PetType);
                SetAbilityTypeAndSubType(data.PetAbility, out abilityType, out abilitySubType);
                // The array holds color, ability type and sub type in the order gemData reads
                // them. A pet type or ability that is not mapped leaves -1 in its position.
                int[] abilityData = new int[]{color, abilityType, abilitySubType};
                if (abilityIcon != null)
                {
                    abilityIcon.sprite = formManager.GetItemIcon(match3Manager.gemData.getItemFullUniq(abilityData, false));
                }
                if (abilityDamageText != null)
                {
                    abilityDamageText.text = data.GetDamage().ToString();
                }
                if (abilityOverlay != null)
                {
                    // A sub type of -1 comes from Selector or an unmapped ability. The overlay is
                    // then blanked with a null sprite and a clear color, while the image itself
                    // stays enabled.
                    if (abilitySubType == -1)
                    {
                        abilityOverlay.sprite = null;
                        abilityOverlay.color = Color.clear;
                    }
                    else
                    {
                        abilityOverlay.sprite = formManager.GetItemIcon(match3Manager.gemData.getIconNameByData(abilityData));
                        abilityOverlay.color = Color.white;
                    }
                }

                upgradePetData = data;
            }
        }
    }

    /// <summary>
    /// Maps an ability to the type and sub type ints used by the gem data. The three bombs share
    /// type 2 with sub types 1, 2 and 3; Selector gives type 3 with sub type -1; any other ability
    /// gives -1 for both.
    /// </summary>
    private void SetAbilityTypeAndSubType(AbilityType ablitityType, out int type, out int subtype)
    {
        type = -1;
        subtype = -1;
        switch(ablitityType)
        {
            case AbilityType.BombHorizontal: type = 2; subtype = 1; break;
            case AbilityType.BombVertical:   type = 2; subtype = 2; break;
            case AbilityType.BombRound:      type = 2; subtype = 3; break;
            case AbilityType.Selector:       type = 3;  break;
        }
    }

    /// <summary>
    /// Returns the gem color index for a pet type, or -1 for any type not listed.
    /// SelectBirdFrame.SetData uses the same mapping.
    /// </summary>
    private int GetGemColor(PetType petType)
    {
        int color = -1;
        switch(petType)
        {
            case PetType.Purple: color = 3; break;
            case PetType.Yellow: color = 1; break;
            case PetType.Green:  color = 5; break;
            case PetType.Red:    color = 2; break;
            case PetType.Blue:   color = 4; break;
        }
        return color;
    }

    /// <summary>
    /// Builds a key such as "bird_2_1" from the numeric pet type and sub type, then returns its
    /// translation.
    /// </summary>
    private string PetNickname(int type, int subtype)
    {
        string petKey = string.Format("bird_{0}_{1}", type.ToString(), subtype.ToString());
        return localizationManager.Translate(petKey);
    }

    private void UpgradeButtonClick()
    {
        if (OnPetUpgradeClick != null)
        {
            OnPetUpgradeClick(upgradePetData);
        }
    }

    private void BirdStoryButtonClick()
    {
        if (OnPetInfoClick != null)
        {
            OnPetInfoClick(upgradePetData);
        }
    }

    /// <summary>
    /// Scales RootControl on x and y while copying z from Root's current scale.
    /// </summary>
    public void setScale(float scale)
    {
        RootControl.transform.localScale = new Vector3(scale, scale, Root.transform.localScale.z);
    }

    /// <summary>
    /// Enabling activates the object if it is hidden, then calls AlphaShow on every enable, even
    /// when the highlight is already showing. Disabling only deactivates the object, with no fade.
    /// </summary>
    public void EnableUpgradeHighlight(bool enable)
    {
        if (enable)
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

    public override void Dispose()
    {
        base.Dispose();
    }
}
