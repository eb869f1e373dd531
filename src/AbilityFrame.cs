/*
 * Shows one pet's ability icon, a two-layer charge bar and the pet's name, grade and damage
 * labels, and turns the emptying of the bar into ability-ready callbacks. InitFormControls looks
 * up the child controls once. Assigning Data then fills them through SetData or clears them
 * through ResetData. During play the caller passes counts to SetProgress and SetDamageProgress,
 * which subtract count/maxAbilityChargeSteps from a saved fraction, and SaveProgress or
 * SaveDamageProgress commits the result as the new baseline. When the dark bar reaches zero, or
 * after GiveMeBombNow, the next EnableAbility(false) raises OnAbilityReady or OnAbilityReadyNow.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using TMPro;

class AbilityFrame : GuiFrame
{
    /// <summary>
    /// The array handed to subscribers is elementType, the same array SetData used to pick the
    /// icons.
    /// </summary>
    public delegate void AbilityReadyHandler(int[] abilityType);
    /// <summary>
    /// Raised from EnableAbility(false) when SetProgress has driven the dark bar to zero.
    /// </summary>
    public AbilityReadyHandler OnAbilityReady;
    /// <summary>
    /// Raised from EnableAbility(false) once after GiveMeBombNow has been called.
    /// </summary>
    public AbilityReadyHandler OnAbilityReadyNow;
    /// <summary>
    /// Raised by the ShowInfoButton click, with this frame as sender and EventArgs.Empty.
    /// </summary>
    public EventHandler OnShowInfoClick;
    /// <summary>
    /// Raised by the ShowAbilityBuyButton click, with this frame as sender and EventArgs.Empty.
    /// </summary>
    public EventHandler OnShowAbilityBuyClick;

    Image abilityImage, abilityOverlayImage, abilityHighlightImage, abilityFillerImage,
            abilityFillerDarkImage, abilityDamageImage;
    TextMeshProUGUI petNameText, petLevelText, abilityDamageText, abilityBuyText;
    Button showInfoButton, showAbilityBuyButton;
    GuiControl abilityPanel, abilityInfoPanel;
    Image petLevelImage, abilityBuyImage;
    ScaleControlEffect scaleEffect;
    Dictionary<int, GuiControl> petLevelImageList = new Dictionary<int, GuiControl>();
    Match3Manager match3Manager;

    /// <summary>
    /// Set by SetData. Element 0 picks the level and damage icons, and element 1 is compared with
    /// GemType.Normal to decide whether the overlay shows.
    /// </summary>
    int[] elementType;
    /// <summary>
    /// Both flags are cleared only inside EnableAbility(false), after the matching callback has
    /// been raised.
    /// </summary>
    bool giveMeBomb = false, giveMeBombNow;
    /// <summary>
    /// Fractions from 0 to 1, where 1 is a full bar. The saved values are baselines for the next
    /// counts, and currentProgress is the last value drawn on the dark bar.
    /// </summary>
    float savedProgress = 1.0f, currentProgress = 1.0f, savedDamageProgress = 1.0f, currentDamageProgress = 1.0f;
    /// <summary>
    /// Divisor for both progress methods. With 4 steps, each counted unit removes 0.25 of the bar.
    /// </summary>
    int maxAbilityChargeSteps;
    PetData birdData;
    /// <summary>
    /// The price last computed by ChangeAbilityPrice and shown on abilityBuyText.
    /// </summary>
    int abilityProgress = 0;
    /// <summary>
    /// Price of a full bar. ChangeAbilityPrice scales it by savedProgress, so a full bar costs 20
    /// and a half bar 10.
    /// </summary>
    int abilityBuyProgressOffset = 20;


    public const uint VIOLET_BIRD_BG_COLOR = 0xFFE233A8;// R:226 G:51 B:168
    public const uint YELLOW_BIRD_BG_COLOR = 0xFFB35210;// R:179 G:82 B:16
    public const uint GREEN_BIRD_BG_COLOR = 0xFF158615;// R:21 G:134 B:21
    public const uint RED_BIRD_BG_COLOR = 0xFFDB3A19;// R:219 G:58 B:25
    public const uint BLUE_BIRD_BG_COLOR = 0xFF1D57CC;// R:29 G:87 B:204

    public AbilityFrame(FormManager formManager, Match3Manager match3Manager, LocalizationManager localizationManager) : base(formManager)
    {
        this.match3Manager = match3Manager;
        this.localizationManager = localizationManager;
    }


    /// <summary>
    /// Setting null clears the controls through ResetData, and any other value fills them through
    /// SetData. The value is stored after either call. Calling SetData directly fills the controls
    /// without changing what this getter returns.
    /// </summary>
    public PetData Data
    {
        get
        {
            return birdData;
        }
        set
        {
            if (value == null)
            {
                ResetData();
            }
            else
            {
                SetData(value);
            }
            this.birdData = value;
        }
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
            return "AbilityFrame";
        }
    }

    /// <summary>
    /// Each control is kept only if its name is found, which is why later methods null-check most
    /// of them. The icon and info panels start hidden until EnableAbility or EnableAbilityInfo
    /// shows them.
    /// </summary>
    protected override void InitFormControls()
    {
        GuiControl control = RootControl.Find("ShowInfoButton");

        if (control != null)
        {
            showInfoButton = control.GetComponent<Button>();

            if (showInfoButton != null)
            {
                showInfoButton.onClick.AddListener(onShowInfoClick);
            }
        }

        control = RootControl.Find("ShowAbilityBuyButton");

        if (control != null)
        {
            showAbilityBuyButton = control.GetComponent<Button>();
            // Moves the buy button to z = 1 and keeps its x and y.
            Vector3 pos = showAbilityBuyButton.transform.position;
            showAbilityBuyButton.transform.position = new Vector3(pos.x, pos.y, 1);
            if (showAbilityBuyButton != null)
            {
                showAbilityBuyButton.onClick.AddListener(onShowAbilityBuyClick);
            }
        }


        control = RootControl.Find("abilityImage");

        if (control != null)
        {
            abilityImage = control.GetComponent<Image>();
        }

        control = RootControl.Find("abilityOverlayImage");

        if (control != null)
        {
            abilityOverlayImage = control.GetComponent<Image>();
        }

        control = RootControl.Find("abilityHighlightImage");

        if (control != null)
        {
            abilityHighlightImage = control.GetComponent<Image>();
        }

        control = RootControl.Find("abilityFillerImage");

        if (control != null)
        {
            abilityFillerImage = control.GetComponent<Image>();
        }

        control = RootControl.Find("abilityFillerDarkImage");

        if (control != null)
        {
            abilityFillerDarkImage = control.GetComponent<Image>();
        }

        control = RootControl.Find("abilityDamageImage");

        if (control != null)
        {
            abilityDamageImage = control.GetComponent<Image>();
        }

        control = RootControl.Find("abilityDamageText");

        if (control != null)
        {
            abilityDamageText = control.GetComponent<TextMeshProUGUI>();
        }

        control = RootControl.Find("abilityBuyText");

        if (control != null)
        {
            abilityBuyText = control.GetComponent<TextMeshProUGUI>();
        }

        control = RootControl.Find("petNameText");

        if (control != null)
        {
            petNameText = control.GetComponent<TextMeshProUGUI>();
        }

        control = RootControl.Find("petLevelText");

        if (control != null)
        {
            petLevelText = control.GetComponent<TextMeshProUGUI>();
        }

        abilityPanel = RootControl.Find("IconPanel");

        if (abilityPanel != null)
        {
            // EnableAbility(true) uses this effect to play the scale-in animation.
            scaleEffect = abilityPanel.GetComponent<ScaleControlEffect>();
            abilityPanel.gameObject.SetActive(false);
        }

        abilityInfoPanel = RootControl.Find("InfoPanel");

        if (abilityInfoPanel != null)
        {
            abilityInfoPanel.gameObject.SetActive(false);
        }

        control = RootControl.Find("levelImage");

        if (control != null)
        {
            petLevelImage = control.GetComponent<Image>();
        }

        control = RootControl.Find("abilityBuyImage");

        if (control != null)
        {
            abilityBuyImage = control.GetComponent<Image>();
        }

    }

    /// <summary>
    /// Clears the sprites and texts and hides the info panel. Fill amounts, the level image and the
    /// buy image keep their values.
    /// </summary>
    private void ResetData()
    {
        if (abilityImage != null)
        {
            abilityImage.sprite = null;
        }

        if (abilityOverlayImage != null)
        {
            abilityOverlayImage.sprite = null;
        }

        if (abilityHighlightImage != null)
        {
            abilityHighlightImage.sprite = null;
        }

        if (abilityFillerImage != null)
        {
            abilityFillerImage.sprite = null;
        }

        if (abilityFillerDarkImage != null)
        {
            abilityFillerDarkImage.sprite = null;
        }

        if (abilityDamageImage != null)
        {
            abilityDamageImage.sprite = null;
        }

        if (petNameText != null)
        {
            petNameText.text = string.Empty;
        }

        if (petLevelText != null)
        {
            petLevelText.text = string.Empty;
        }

        if (abilityDamageText != null)
        {
            abilityDamageText.text = string.Empty;
        }

        if (abilityBuyText != null)
        {
            abilityBuyText.text = string.Empty;
        }

        if (abilityInfoPanel != null)
        {
            abilityInfoPanel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Does nothing when formManager is null. The main, filler and dark filler layers all get the
    /// same plain icon, and the highlight layer gets the highlighted variant.
    /// </summary>
    public void SetData(PetData data)
    {
        if (formManager != null)
        {
            // Stored before any icon lookup, because every lookup below and every later ready
            // callback reads it.
            elementType = data.GetGemTypeFromPetAbility();
            maxAbilityChargeSteps = data.GetAbilityChargeSteps();


            if (abilityImage != null)
            {
                abilityImage.sprite = formManager.GetItemIcon(match3Manager.gemData.getItemFullUniq(elementType, false));
            }

            if (abilityFillerImage != null)
            {
                abilityFillerImage.sprite = formManager.GetItemIcon(match3Manager.gemData.getItemFullUniq(elementType, false));
            }

            if (abilityFillerDarkImage != null)
            {
                abilityFillerDarkImage.sprite = formManager.GetItemIcon(match3Manager.gemData.getItemFullUniq(elementType, false));
            }

            if (abilityHighlightImage != null)
            {
                abilityHighlightImage.sprite = formManager.GetItemIcon(match3Manager.gemData.getItemFullUniq(elementType, true));
            }

            if (abilityDamageImage != null)
            {
                // The damage icon keys only on the first element, with the other two fixed at 1
                // and 0.
                abilityDamageImage.sprite = formManager.GetItemIcon(match3Manager.gemData.getItemFullUniq(
                    new[] { elementType[0], 1, 0 }, false));
            }

            if (abilityOverlayImage != null)
            {
                // The overlay is shown only for gem types other than Normal. activeSelf is checked
                // first so SetActive runs only when the state actually changes.
                if (elementType[1] == (int)GemType.Normal)
                {
                    abilityOverlayImage.sprite = null;

                    if (abilityOverlayImage.gameObject.activeSelf)
                    {
                        abilityOverlayImage.gameObject.SetActive(false);
                    }
                }
                else
                {
                    abilityOverlayImage.sprite = formManager.GetItemIcon(match3Manager.gemData.getIconNameByData(elementType));

                    if (!abilityOverlayImage.gameObject.activeSelf)
                    {
                        abilityOverlayImage.gameObject.SetActive(true);
                    }
                }
            }

            petLevelImage.sprite = formManager.GetBigItemIcon("s_b_" + elementType[0]);
            abilityBuyImage.sprite = formManager.GetBigItemIcon("upgrade_up_1");


            if (abilityDamageText != null)
            {
                abilityDamageText.text = data.GetDamage().ToString();
            }

            if (petLevelText != null)
            {
                petLevelText.text = data.PetGrade.ToString();
            }

            if (petNameText != null)
            {
                // The key joins the pet type number and subtype. Type 2 with subtype 1 looks up
                // "bird_2_1".
                petNameText.text = localizationManager.Translate("bird_" + ((int)data.PetType).ToString() + "_" + data.PetSubType);
            }
            // The -1 sentinel draws the dark bar full without touching giveMeBomb.
            SetProgress(-1);
        }
    }

    void onShowInfoClick()
    {
        if (OnShowInfoClick != null)
        {
            OnShowInfoClick(this, EventArgs.Empty);
        }
    }

    public int AbilityProgress
    {
        get
        {
            return abilityProgress;
        }
        set
        {
            abilityProgress = value;
        }
    }

    void onShowAbilityBuyClick()
    {
        if (OnShowAbilityBuyClick != null)
        {
            OnShowAbilityBuyClick(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Only sets a flag. The callback waits for the next EnableAbility(false).
    /// </summary>
    public void GiveMeBombNow()
    {
        giveMeBombNow = true;
    }

    /// <summary>
    /// Counts are measured from savedProgress. With saved 1.0 and 4 steps, a count of 3 gives 0.25,
    /// and a count of 5 gives -0.25, which is clamped to 0 and arms giveMeBomb. currentProgress
    /// changes only when the fill amount changes, and SaveProgress later commits that value.
    /// </summary>
    public void SetProgress(int currentCount)
    {
        float newProgress = 0f;
        if (currentCount == -1)
        {
            newProgress = 1f;
        }
        else
        {
            newProgress = savedProgress - (float)currentCount / (float)maxAbilityChargeSteps;
            if (newProgress < 0f)
            {
                newProgress = 0f;
            }
            // Recomputed on every call other than -1, so a later call with a smaller count disarms
            // it again.
            giveMeBomb = newProgress == 0.0f;
        }
        if (abilityFillerDarkImage.fillAmount != newProgress)
        {
            abilityFillerDarkImage.fillAmount = newProgress;
            currentProgress = newProgress;
        }
    }

    /// <summary>
    /// Makes the last drawn dark-bar value the baseline that later SetProgress counts subtract
    /// from.
    /// </summary>
    public void SaveProgress()
    {
        savedProgress = currentProgress;
    }

    /// <summary>
    /// Applies the same arithmetic to the light filler layer from savedDamageProgress. With saved
    /// 0.5 and 4 steps, a count of 1 gives 0.25. No flags or current fields change.
    /// </summary>
    public void SetDamageProgress(int currentCount)
    {
        float newProgress = savedDamageProgress - (float)currentCount / (float)maxAbilityChargeSteps;
        if (newProgress < 0f)
        {
            newProgress = 0f;
        }
        if (abilityFillerImage.fillAmount != newProgress)
        {
            abilityFillerImage.fillAmount = newProgress;
        }
    }

    /// <summary>
    /// The baseline comes from currentProgress, the dark bar's last drawn value.
    /// </summary>
    public void SaveDamageProgress()
    {
        savedDamageProgress = currentProgress;
    }

    /// <summary>
    /// The cast truncates: a savedProgress of 0.75 gives 15, and 0.33 gives 6 (from 6.6).
    /// </summary>
    public void ChangeAbilityPrice()
    {
        AbilityProgress = (int)(abilityBuyProgressOffset * savedProgress);
        if (abilityBuyText != null)
        {
            abilityBuyText.text = AbilityProgress.ToString();
        }
    }

    /// <summary>
    /// Sets all four fractions and both fill images back to full. The ready flags are left as they
    /// are.
    /// </summary>
    public void ResetProgress()
    {
        currentProgress = 1f;
        currentDamageProgress = 1f;
        savedProgress = 1f;
        savedDamageProgress = 1f;
        abilityFillerImage.fillAmount = currentProgress;
        abilityFillerDarkImage.fillAmount = savedProgress;
    }

    /// <summary>
    /// Shows or hides the info panel and the icon panel together, with no animation and no
    /// callbacks.
    /// </summary>
    public void EnableAbilityInfo(bool enable)
    {
        if (abilityInfoPanel != null)
        {
            if (abilityInfoPanel.gameObject.activeSelf != enable)
            {
                abilityInfoPanel.gameObject.SetActive(enable);
            }
        }

        if (abilityPanel != null)
        {
            if (abilityPanel.gameObject.activeSelf != enable)
            {
                abilityPanel.gameObject.SetActive(enable);
            }
        }
    }

    /// <summary>
    /// Showing zeroes the scale and then starts the default scale animation, so the panel grows in
    /// from nothing. Hiding first raises any pending ready callbacks and then deactivates the
    /// panel.
    /// </summary>
    public void EnableAbility(bool enable)
    {
        if (abilityPanel != null)
        {
            if (enable)
            {
                abilityPanel.transform.localScale = Vector3.zero;
                scaleEffect.DefaultScaleAnim();
            }
            else
            {
                if (giveMeBomb)
                {
                    giveMeBomb = false;
                    if (OnAbilityReady != null)
                    {
                        OnAbilityReady(elementType);
                    }
                    // Refilling the fractions makes later SetProgress counts start from a full
                    // bar. The fill images keep their drawn value until SetProgress or
                    // ResetProgress redraws them.
                    currentProgress = 1.0f;
                    savedProgress = 1.0f;
                }
                if (giveMeBombNow)
                {
                    giveMeBombNow = false;
                    if (OnAbilityReadyNow != null)
                    {
                        OnAbilityReadyNow(elementType);
                    }
                }
            }
            if (abilityPanel.gameObject.activeSelf != enable)
            {
                abilityPanel.gameObject.SetActive(enable);
            }
        }
    }

    /// <summary>
    /// Deactivates and unparents the root, removes the info button's listeners, and drops the
    /// references to controls and managers before the base cleanup.
    /// </summary>
    public override void Dispose()
    {
        if (Root != null)
        {
            Root.SetActive(false);
            Root.transform.SetParent(null);
        }

        if (showInfoButton != null)
        {
            showInfoButton.onClick.RemoveAllListeners();
        }

        abilityImage = null;
        abilityOverlayImage = null;
        abilityHighlightImage = null;
        abilityFillerImage = null;
        abilityDamageImage = null;
        petNameText = null;
        petLevelText = null;
        abilityDamageText = null;
        abilityPanel = null;
        abilityInfoPanel = null;
        showInfoButton = null;

        localizationManager = null;
        match3Manager = null;

        base.Dispose();
    }
}
