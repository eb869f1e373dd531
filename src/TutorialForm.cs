/*
 * Drives a step-by-step tutorial overlay. Each step is a TutorialState held by the tutorial
 * manager. The form renders a step by fetching that step's layout record from the manager, then
 * filling localized, color-tagged text, a story-teller sprite and an optional row of board-element
 * frames. Control arrives two ways: other forms call ActivateTutorial to open the overlay at a
 * given step, and the next button runs OnNextButtonClick, which advances the manager through
 * GoToNextState, renders the new state with SetState, then hides the overlay or hands the tutorial
 * to another form. Which step follows which depends on the player's current level and whether they
 * are in a match. Init must run first, since it binds the child controls and builds the reused
 * pool of six frames.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The base receives the form manager and player data. This class overrides scene, form type,
/// prefab name, tutorial activation and disposal, and adds its own step rendering.
/// </summary>
internal class TutorialForm : GuiForm
{
    /// <summary>
    /// Each value is written as &lt;color=VALUE&gt;…&lt;/color&gt; around a translated word in
    /// SetState, before that word is formatted into a message, so TextMeshPro renders the word in
    /// that color.
    /// </summary>
    string GREEN_COLOR_STR = "#017701ff";
    string RED_COLOR_STR = "#ff1101ff";
    string YELLOW_COLOR_STR = "#ff9f01ff";

    /// <summary>
    /// Bound by name in InitControls. A field stays null when its child is missing, and most uses
    /// check for null before touching it.
    /// </summary>
    private Button nextButton;
    private TextMeshProUGUI topText;
    private TextMeshProUGUI bottomText;
    private Image storyTellerImage;
    private GuiControl imageContainer;
    private GuiControl topBigImage;
    private GuiControl checkersBgImage;
    private GuiControl handImage;
    private GuiControl elementsPanel;
    private FadeSpriteEffect nextButtonGlow;
    private ScaleControlEffect contentScaleEffect;
    private RectTransform contentContainerRect;

    private TutorialManager tutorialManager;
    private Match3Manager match3Manager;
    private AppConfig config;
    private GameAnalyticsManager gameAnalytics;

    /// <summary>
    /// Size of the frame pool. AddFrames creates this many frames once, and any list passed to
    /// SetFramesData must hold at most this many entries, because it indexes the pool directly.
    /// </summary>
    private int MAX_FRAMES_COUNT = 6;
    /// <summary>
    /// Reusable frames under the elements panel. SetFramesData fills the first entries and disables
    /// the rest instead of creating objects for each step.
    /// </summary>
    private List<BoardElementFrame> frames = new List<BoardElementFrame>();


    /// <summary>
    /// The base receives null as its second argument. The localization manager is stored in the
    /// inherited field here, so SetState can translate its keys.
    /// </summary>
    public TutorialForm(FormManager formManager, LocalizationManager localizationManager, PlayerPersistentData playerData,
        Match3Manager match3Manager, TutorialManager tutorialManager, AppConfig config, GameAnalyticsManager gameAnalytics)
        : base(formManager, null, playerData)
    {
        this.localizationManager = localizationManager;
        this.tutorialManager = tutorialManager;
        this.match3Manager = match3Manager;
        this.config = config;
        this.gameAnalytics = gameAnalytics;
        this.ignoreShowSound = true;
    }

    public override GuiSceneType Scene
    {
        get
        {
            return GuiSceneType.Lobby;
        }
    }

    public override FormType Type
    {
        get
        {
            return FormType.TutorialForm;
        }
    }

    public override string PrefabName
    {
        get
        {
            return "TutorialForm";
        }
    }

    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);

        // If base.Init leaves Root or RootControl null, InitControls is skipped: every control
        // field stays null and no frames are created.
        if (this.Root == null || this.RootControl == null) return;

        InitControls();
    }

    /// <summary>
    /// Binds named children of the form to fields. A missing child leaves its field null rather
    /// than failing, except the child named Panel, whose Transform the frame pool needs.
    /// </summary>
    public void InitControls()
    {
        GuiControl btn = this.RootControl.Find("nextButton");
        if (btn != null)
        {
            this.nextButton = btn.GetComponent<Button>();
            // A click runs OnNextButtonClick, which advances and re-renders the tutorial. Dispose
            // removes this listener again.
            this.nextButton.onClick.AddListener(OnNextButtonClick);

            GuiControl glowObj = btn.Find("glowImage");
            if (glowObj != null)
            {
                this.nextButtonGlow = glowObj.GetComponent<FadeSpriteEffect>();
                // The glow is started once here, when the button is bound, not on each step.
                EnableNextButtonGlow();
            }
        }

        GuiControl tt = this.RootControl.Find("topText");
        if (tt != null)
            this.topText = tt.GetComponent<TextMeshProUGUI>();

        GuiControl bt = this.RootControl.Find("bottomText");
        if (bt != null)
            this.bottomText = bt.GetComponent<TextMeshProUGUI>();

        GuiControl tb = this.RootControl.Find("storyTellerImage");
        if (tb != null)
            this.storyTellerImage = tb.GetComponent<Image>();

        // Kept as GuiControl so SetData and SetCenterImage can toggle their GameObjects.
        // imageContainer's RectTransform is fetched each time it is positioned.
        this.imageContainer = this.RootControl.Find("imageContainer");
        this.topBigImage = this.RootControl.Find("topImage");
        this.checkersBgImage = this.RootControl.Find("checkersBg");
        this.handImage = this.RootControl.Find("handImage");
        this.elementsPanel = this.RootControl.Find("Panel");

        // SetData moves, resizes and re-anchors this RectTransform to place the content for each
        // step.
        GuiControl cont = this.RootControl.Find("content");
        if (cont != null)
        {
            this.contentContainerRect = cont.GetComponent<RectTransform>();
            this.contentScaleEffect = cont.GetComponent<ScaleControlEffect>();
        }

        // Frames are created last because AddFrames parents them under elementsPanel, which must
        // already be looked up.
        AddFrames();
    }

    /// <summary>
    /// Creates the whole pool up front. SetItemFrame parents each frame under the elements panel,
    /// and SetFramesData later enables or disables it per step.
    /// </summary>
    private void AddFrames()
    {
        for (int i = 0; i < MAX_FRAMES_COUNT; i++)
        {
            BoardElementFrame f = new BoardElementFrame(formManager, match3Manager, config);
            f.SetItemFrame(elementsPanel.Transform);
            frames.Add(f);
        }
    }

    /// <summary>
    /// Shows board-element data in the first gems.Count frames and disables the rest. For one
    /// element, frame 0 gets the data, is enabled and receives TutorialHack, while frames 1 to 5
    /// are disabled. A list longer than MAX_FRAMES_COUNT would index past the pool.
    /// </summary>
    private void SetFramesData(List<BoardElementData> gems)
    {
        int count = 0;
        // When formManager is null nothing is filled, so count stays 0 and the loop below disables
        // every frame.
        if (this.frames != null && this.formManager != null)
        {
            for (int i = 0; i < gems.Count; i++)
            {
                frames[i].Data = gems[i];
                frames[i].EnableObject();
                frames[i].TutorialHack();
                count++;
            }
        }

        // Disables every frame after the last filled one, so items left from an earlier step with
        // more entries do not stay visible.
        for (int i = count; i < MAX_FRAMES_COUNT; i++)
        {
            frames[i].DisableObject();
        }
    }

    /// <summary>
    /// Same fill-then-disable scheme as the overload above, except each frame shows an icon chosen
    /// by name through SetAnyIcon and TutorialHack is not called. For example, the three names for
    /// HowToSelect fill frames 0 to 2, and frames 3 to 5 are disabled.
    /// </summary>
    private void SetFramesData(List<string> gems)
    {
        int count = 0;
        if (this.frames != null && this.formManager != null)
        {
            for (int i = 0; i < gems.Count; i++)
            {
                frames[i].SetAnyIcon(gems[i]);
                frames[i].EnableObject();
                count++;
            }
        }

        for (int i = count; i < MAX_FRAMES_COUNT; i++)
        {
            frames[i].DisableObject();
        }
    }

    private void OnNextButtonClick()
    {
        formManager.PlaySound("click");

        // Must run before the state is read back, because it writes the successor state into the
        // tutorial manager. When no transition matches, the same state is read back and simply
        // redrawn.
        GoToNextState();

        TutorialState currState = tutorialManager.GetCurrentState();
        // None ends the tutorial here, for example when GoToNextState found no player data.
        if (currState == TutorialState.None)
        {
            if (formManager != null)
                formManager.HideForm(FormType.TutorialForm);
        }
        else
        {
            // The new step is rendered first, then the switch decides what follows: cases with
            // only a break keep the overlay open, and the others hand the tutorial to another
            // form, close this one, or both.
            SetState(currState);

            switch(currState)
            {
                // Steps such as DailyGiftInfo2 stay on this overlay with their new content,
                // waiting for the next press.
                case TutorialState.DailyGiftInfo2:
                    break;
                case TutorialState.ClickOnFirstLevel:
                    formManager.ActivateTutorialOnForm(FormType.LobbySelectLevelForm);
                    break;
                case TutorialState.ClueFight:
                    break;
                // This step continues on the Location form: its tutorial mode is switched on and
                // this overlay is closed.
                case TutorialState.ClueAutoAttack:
                    formManager.ActivateTutorialOnForm(FormType.Location);
                    formManager.HideForm(FormType.TutorialForm);
                    break;
                case TutorialState.ClueInCage:
                    break;
                case TutorialState.WantsToHelp:
                    break;
                case TutorialState.HowToSelect:
                    break;
                case TutorialState.SelectFirstGreenLine:
                    formManager.ActivateTutorialOnForm(FormType.Location);
                    formManager.HideForm(FormType.TutorialForm);
                    break;
                case TutorialState.ClearWay:
                    // ClearWay and HighlightMoves switch on another form's tutorial but leave this
                    // overlay open, so both are active together.
                    formManager.ActivateTutorialOnForm(FormType.LobbySelectLevelForm);
                    break;
                case TutorialState.HighlightMoves:
                    formManager.ActivateTutorialOnForm(FormType.Location);
                    break;
                case TutorialState.HighlightReady:
                    formManager.ActivateTutorialOnForm(FormType.Location);
                    formManager.HideForm(FormType.TutorialForm);
                    break;
                case TutorialState.SelectRedAttack:
                    formManager.ActivateTutorialOnForm(FormType.Location);
                    formManager.HideForm(FormType.TutorialForm);
                    break;
                case TutorialState.GreenAttackMessage:
                    // Message-only steps close the overlay without activating any other form.
                    formManager.HideForm(FormType.TutorialForm);
                    break;
                case TutorialState.SelectGreenBomb:
                    formManager.ActivateTutorialOnForm(FormType.Location);
                    formManager.HideForm(FormType.TutorialForm);
                    break;
                case TutorialState.HowToMakeBomb:
                    formManager.HideForm(FormType.TutorialForm);
                    break;
                case TutorialState.MinigameGetClue:
                    formManager.HideForm(FormType.TutorialForm);
                    break;
                case TutorialState.SelectYellowSelector:
                    formManager.ActivateTutorialOnForm(FormType.Location);
                    formManager.HideForm(FormType.TutorialForm);
                    break;
                case TutorialState.SelectorUpgradeMessage:
                    formManager.HideForm(FormType.TutorialForm);
                    break;
                case TutorialState.BlockedWayMessage:
                    formManager.HideForm(FormType.TutorialForm);
                    break;
                case TutorialState.DailyGiftTomorrowClose:
                    // At this step the daily bonus form takes over the tutorial.
                    formManager.ActivateTutorialOnForm(FormType.DailyBonusForm);
                    formManager.HideForm(FormType.TutorialForm);
                    break;
                case TutorialState.DailyGiftTomorrowClose2:
                    formManager.HideForm(FormType.TutorialForm);
                    break;
                default: break;
            }
        }
    }

    /// <summary>
    /// Called only from InitControls, and only after the glow component has been found.
    /// </summary>
    private void EnableNextButtonGlow()
    {
        this.nextButtonGlow.AlphaShow(true, 0.7f);
    }

    /// <summary>
    /// Computes the successor of the manager's current state and writes it back to the manager. The
    /// lookup goes first by the player's current level, then by InGame, then by the current state.
    /// Any combination not listed leaves the state unchanged, so a press just redraws the same
    /// step.
    /// </summary>
    public void GoToNextState()
    {
        // Without player data the level cannot be read, so the tutorial is ended outright.
        if (this.playerData == null)
        {
            tutorialManager.SetState(TutorialState.None);
            return;
        }

        // Read once. Every switch below compares against this value, even after the manager has
        // been updated.
        TutorialState ts = tutorialManager.GetCurrentState();

        switch (playerData.CurrentLevel)
        {
            case 1:
                {
                    // In a match on level 1 this walks the clue introduction, e.g. ClueHello →
                    // ClueFight → ClueAutoAttack. ClueAutoAttack has no entry here;
                    // ActivateTutorial moves it on to ClueWin.
                    if (playerData.InGame)
                    {
                        switch (ts)
                        {
                            case TutorialState.ClickOnFirstLevel:
                                tutorialManager.SetState(TutorialState.ClueHello);
                                break;
                            case TutorialState.ClueHello:
                                tutorialManager.SetState(TutorialState.ClueFight);
                                break;
                            case TutorialState.ClueFight:
                                tutorialManager.SetState(TutorialState.ClueAutoAttack);
                                break;
                            case TutorialState.ClueWin:
                                tutorialManager.SetState(TutorialState.ClueInCage);
                                break;
                            case TutorialState.ClueInCage:
                                tutorialManager.SetState(TutorialState.WantsToHelp);
                                break;
                            case TutorialState.WantsToHelp:
                                tutorialManager.SetState(TutorialState.HowToSelect);
                                break;
                            case TutorialState.HowToSelect:
                                tutorialManager.SetState(TutorialState.SelectFirstGreenLine);
                                break;
                            default: break;
                        }

                        // Returning here has the same effect as breaking, since nothing runs after
                        // the outer switch.
                        return;
                    }
                    else
                    {
                        // Outside a match on level 1, the only transition leads from BoukanHello
                        // to ClickOnFirstLevel.
                        switch (ts)
                        {
                            case TutorialState.BoukanHello:
                                tutorialManager.SetState(TutorialState.ClickOnFirstLevel);
                                break;
                            default: break;
                        }
                    }
                    break;
                }
            case 2:
                {
                    if (playerData.InGame)
                    {
                        switch (ts)
                        {
                            case TutorialState.HighlightGoals:
                                tutorialManager.SetState(TutorialState.HighlightMoves);
                                break;
                            case TutorialState.HighlightMoves:
                                tutorialManager.SetState(TutorialState.HighlightReady);
                                break;
                            default: break;
                        }
                        return;
                    }
                    else
                    {
                        switch (ts)
                        {
                            case TutorialState.SeeClue:
                                tutorialManager.SetState(TutorialState.ClearWay);
                                break;
                            default: break;
                        }
                    }
                    break;
                }
            // Level 3 makes the same transition whether or not the player is in a match.
            case 3:
                {
                    if (playerData.InGame)
                    {
                        switch (ts)
                        {
                            case TutorialState.RedAttackMessage:
                                tutorialManager.SetState(TutorialState.SelectRedAttack);
                                break;
                            default: break;
                        }
                        return;
                    }
                    else
                    {
                        switch (ts)
                        {
                            case TutorialState.RedAttackMessage:
                                tutorialManager.SetState(TutorialState.SelectRedAttack);
                                break;
                            default: break;
                        }
                    }
                    break;
                }
            case 4:
                {
                    // Levels 4 and 6 advance only inside a match; in the lobby the break leaves
                    // the state as it was.
                    if (playerData.InGame)
                    {
                        switch (ts)
                        {
                            case TutorialState.ShowGreenBomb:
                                tutorialManager.SetState(TutorialState.SelectGreenBomb);
                                break;
                            default: break;
                        }
                        return;
                    }
                    break;
                }
            case 5:
                {
                    // Levels 5 and 7 advance only outside a match, the reverse of levels 4 and 6.
                    if (!playerData.InGame)
                    {
                        switch (ts)
                        {
                            case TutorialState.DailyGiftInfo:
                                tutorialManager.SetState(TutorialState.DailyGiftTomorrow);
                                break;
                            case TutorialState.DailyGiftTomorrow:
                                tutorialManager.SetState(TutorialState.DailyGiftTomorrowClose);
                                break;
                            default: break;
                        }
                        return;
                    }
                    break;
                }
            case 6:
                {
                    if (playerData.InGame)
                    {
                        switch (ts)
                        {
                            case TutorialState.SelectorMessage:
                                tutorialManager.SetState(TutorialState.SelectYellowSelector);
                                break;
                            default: break;
                        }
                        return;
                    }
                    break;
                }
            case 7:
                {
                    if (!playerData.InGame)
                    {
                        switch (ts)
                        {
                            case TutorialState.ShopUpgradeClueReady:
                                tutorialManager.SetState(TutorialState.BoukanGoAhead);
                                break;
                            case TutorialState.BoukanGoAhead:
                                tutorialManager.SetState(TutorialState.BlockedWayMessage);
                                break;
                            default: break;
                        }
                        return;
                    }
                    break;
                }
            // Level 10 runs two switches on the same snapshot ts, so one press moves at most one
            // step. From BlockedWayMessage, the first switch sets UnlockWayWithFriends and the
            // second still sees BlockedWayMessage and does nothing. Only a later press moves on to
            // UnlockWayWithDiamonds.
            case 10:
                {
                    if (!playerData.InGame)
                    {
                        switch (ts)
                        {
                            case TutorialState.BlockedWayMessage:
                                tutorialManager.SetState(TutorialState.UnlockWayWithFriends);
                                break;
                            default: break;
                        }
                        switch (ts)
                        {
                            case TutorialState.UnlockWayWithFriends:
                                tutorialManager.SetState(TutorialState.UnlockWayWithDiamonds);
                                break;
                            default: break;
                        }
                        return;
                    }
                    break;
                }
            // Every level without its own case, such as 8, 9 or 11, shares this single rule
            // regardless of InGame.
            default:
                {
                    switch (ts)
                    {
                        case TutorialState.DailyGiftInfo2:
                            tutorialManager.SetState(TutorialState.DailyGiftTomorrowClose2);
                            break;
                        default: break;
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// Opens the overlay at a given step from outside. Each listed state shows the form and renders
    /// that state, None hides the form, and any other state is ignored. Unlike OnNextButtonClick,
    /// it does not advance the manager, except for ClueAutoAttack.
    /// </summary>
    public override void ActivateTutorial(TutorialState tutorialState)
    {
        switch (tutorialState)
        {
            // Arriving with ClueAutoAttack advances the manager to ClueWin and renders ClueWin,
            // since SetState has no case for ClueAutoAttack itself.
            case TutorialState.ClueAutoAttack:
                this.formManager.ShowForm(FormType.TutorialForm);
                tutorialManager.SetState(TutorialState.ClueWin);
                SetState(TutorialState.ClueWin);
                break;
            case TutorialState.GoToMap:
                this.formManager.ShowForm(FormType.TutorialForm);
                SetState(TutorialState.GoToMap);
                break;
            case TutorialState.GreenAttackMessage:
                this.formManager.ShowForm(FormType.TutorialForm);
                SetState(TutorialState.GreenAttackMessage);
                break;
            case TutorialState.HowToMakeBomb:
                this.formManager.ShowForm(FormType.TutorialForm);
                SetState(TutorialState.HowToMakeBomb);
                break;
            case TutorialState.MinigameGetClue:
                this.formManager.ShowForm(FormType.TutorialForm);
                SetState(TutorialState.MinigameGetClue);
                break;
            case TutorialState.SelectorUpgradeMessage:
                this.formManager.ShowForm(FormType.TutorialForm);
                SetState(TutorialState.SelectorUpgradeMessage);
                break;
            case TutorialState.ShopFindClue:
                this.formManager.ShowForm(FormType.TutorialForm);
                SetState(TutorialState.ShopFindClue);
                break;
            case TutorialState.ShopClickOnClue:
                this.formManager.ShowForm(FormType.TutorialForm);
                SetState(TutorialState.ShopClickOnClue);
                break;
            case TutorialState.ShopUpgradeClue:
                this.formManager.ShowForm(FormType.TutorialForm);
                SetState(TutorialState.ShopUpgradeClue);
                break;
            case TutorialState.ShopUpgradeClueReady:
                this.formManager.ShowForm(FormType.TutorialForm);
                SetState(TutorialState.ShopUpgradeClueReady);
                break;
            case TutorialState.BlockedWayMessage:
                this.formManager.ShowForm(FormType.TutorialForm);
                SetState(TutorialState.BlockedWayMessage);
                break;
            case TutorialState.DailyGiftInfo2:
                this.formManager.ShowForm(FormType.TutorialForm);
                SetState(TutorialState.DailyGiftInfo2);
                break;
            // None only closes the overlay; the manager's state is left as it is.
            case TutorialState.None:
                formManager.HideForm(FormType.TutorialForm);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Applies one step's layout record: the two texts and their positions, the top image, the
    /// content rect, the next button, then the story-teller sprite and the center image. A null
    /// record leaves everything exactly as the previous step left it, texts included.
    /// </summary>
    private void SetData(string topMessage, string bottomMessage, TutorialStateInfo stateInfo)
    {
        if (stateInfo == null) return;

        if (this.topText != null)
        {
            this.topText.text = topMessage;
            this.topText.rectTransform.anchoredPosition = stateInfo.TopTextPos;
        }

        // Single-message steps pass null as bottomMessage.
        if (this.bottomText != null)
        {
            this.bottomText.text = bottomMessage;
            this.bottomText.rectTransform.anchoredPosition = stateInfo.BottomTextPos;
        }

        if (this.topBigImage != null)
            this.topBigImage.gameObject.SetActive(stateInfo.TopImageActive);

        if (this.contentContainerRect != null)
        {
            this.contentContainerRect.anchoredPosition = stateInfo.Position;
            this.contentContainerRect.sizeDelta = stateInfo.Size;
            // Min and max anchors are set to the same point, so sizeDelta above is the container's
            // actual size and anchoredPosition is an offset from that point.
            this.contentContainerRect.anchorMin = stateInfo.Anchor;
            this.contentContainerRect.anchorMax = stateInfo.Anchor;
        }

        // Visibility comes from the record, so a step can be shown with no button to advance it by
        // clicking.
        if (this.nextButton != null)
            this.nextButton.gameObject.SetActive(stateInfo.NextButtonActive);

        // Both helpers read the same record. SetCenterImage may also refill the frame pool.
        SetStoryTellerImage(stateInfo);
        SetCenterImage(stateInfo);

    }

    /// <summary>
    /// Picks the sprite by the record's StoryTellerUniq and the material matching the sprite's
    /// texture name, then sizes the image as its native size times a scale.
    /// </summary>
    private void SetStoryTellerImage(TutorialStateInfo stateInfo)
    {
        if (this.storyTellerImage != null)
        {
            this.storyTellerImage.sprite = this.formManager.GetItemIcon(stateInfo.StoryTellerUniq);
            this.storyTellerImage.material = this.formManager.GetMaterial(this.storyTellerImage.sprite.texture.name);
            // Resetting to native size first keeps the scale from compounding when the image is
            // resized again on a later step.
            this.storyTellerImage.SetNativeSize();

            // A non-HD GUI doubles the record's scale. For example, with a 200×300 native sprite
            // and StoryTellerScale 0.5, HD gives 100×150 and non-HD gives 200×300.
            float newScale = (formManager.guiResHD) ? stateInfo.StoryTellerScale : (stateInfo.StoryTellerScale * 2.0f);

            float wdth = this.storyTellerImage.rectTransform.rect.width * newScale;
            float hgth = this.storyTellerImage.rectTransform.rect.height * newScale;
            this.storyTellerImage.rectTransform.sizeDelta = new Vector2(wdth, hgth);
        }
    }

    /// <summary>
    /// Toggles and places the center image container. Only when it is active does it go on to
    /// choose the helper images and fill the frame pool for the states that show items.
    /// </summary>
    private void SetCenterImage(TutorialStateInfo stateInfo)
    {
        if (this.imageContainer != null)
        {
            this.imageContainer.gameObject.SetActive(stateInfo.CenterImageActive);
            if (stateInfo.CenterImageActive)
            {
                RectTransform rt = this.imageContainer.GetComponent<RectTransform>();
                rt.anchoredPosition = stateInfo.CenterImagePos;
            }
        }

        // When the center image is inactive, the checkers, hand and frames keep whatever state the
        // last active step gave them.
        if (!stateInfo.CenterImageActive) return;

        if (this.checkersBgImage != null)
            this.checkersBgImage.gameObject.SetActive(stateInfo.State == TutorialState.UnlockWayWithDiamonds);

        if (this.handImage != null)
            this.handImage.gameObject.SetActive(stateInfo.State == TutorialState.HowToSelect);

        // States without a case here leave the frame pool as an earlier step filled it.
        switch (stateInfo.State)
        {
            case TutorialState.ClueInCage:
                List<string> lst = new List<string>
                {
                    "cage_ns"
                };
                SetFramesData(lst);
                break;
            case TutorialState.HowToSelect:
                List<string> items = new List<string>
                {
                    "e_base_over",
                    "e_base_up",
                    "e_base_up"
                };
                SetFramesData(items);
                break;
            case TutorialState.ShowGreenBomb:
                List<BoardElementData> gem = new List<BoardElementData>();
                // The constructor arguments are passed as they stand. SetFramesData then shows
                // this single element in frame 0 and disables frames 1 to 5.
                BoardElementData el = new BoardElementData(new int[] { 5, 2, 1 }, -1, -1, 0, false);
                gem.Add(el);
                SetFramesData(gem);
                break;
            case TutorialState.SelectorMessage:
            case TutorialState.SelectorUpgradeMessage:
                List<BoardElementData> gem2 = new List<BoardElementData>();
                BoardElementData el2 = new BoardElementData(new int[] { 1, 3, 0 }, -1, -1, 0, false);
                gem2.Add(el2);
                SetFramesData(gem2);
                break;
            // Six names fill the whole pool of MAX_FRAMES_COUNT frames, so none is disabled; a
            // seventh would index past the pool.
            case TutorialState.UnlockWayWithDiamonds:
                List<string> items2 = new List<string>
                {
                    "d_base_up",
                    "diamond_up",
                    "c_base_up",
                    "lvl_1_b_3",
                    "d_base_up",
                    "lvl_1_b_3"
                };

                SetFramesData(items2);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Renders a state without changing the manager. It fetches the state's layout record, builds
    /// messages from localization keys and passes them to SetData. Some states also switch on
    /// another form's tutorial, and some only hide this form. States with no case render nothing
    /// and leave the previous content.
    /// </summary>
    public void SetState(TutorialState state)
    {
        // si is null when the manager has no record for the state. SetData then changes nothing,
        // but the other calls in the cases below still run.
        TutorialStateInfo si = tutorialManager.GetStateInfo(state);

        switch (state)
        {
            case TutorialState.BoukanHello:
                string message1 = localizationManager.Translate("tutorial_01");
                // Translated words are wrapped in color tags, then inserted with String.Format, so
                // the translated message must carry placeholders {0} and {1} for the two colored
                // words.
                string name1 = "<color=" + GREEN_COLOR_STR + ">" + localizationManager.Translate("bird_5_1") + "</color>";
                string boar1 = "<color=" + RED_COLOR_STR + ">" + localizationManager.Translate("tutorial_boars") + "</color>";
                string s1 = String.Format(message1, name1, boar1);
                SetData(s1, null, si);
                break;
            case TutorialState.ClickOnFirstLevel:
                string title2 = localizationManager.Translate("tutorial_02_1");
                string msg2 = localizationManager.Translate("tutorial_02_2");
                SetData(title2, msg2, si);
                break;
            case TutorialState.ClueHello:
                string message3 = localizationManager.Translate("tutorial_03");
                string clueName3 = "<color=" + YELLOW_COLOR_STR + ">" + localizationManager.Translate("bird_1_1") + "</color>";
                string s3 = String.Format(message3, clueName3);
                SetData(s3, null, si);
                break;
            case TutorialState.ClueFight:
                string message4 = localizationManager.Translate("tutorial_04");
                SetData(message4, null, si);
                break;
            case TutorialState.ClueWin:
                string message5 = localizationManager.Translate("tutorial_05");
                SetData(message5, null, si);
                break;
            case TutorialState.ClueInCage:
                string title6 = localizationManager.Translate("tutorial_06_1");
                string text6 = localizationManager.Translate("tutorial_06_2");
                SetData(title6, text6, si);
                break;
            case TutorialState.WantsToHelp:
                string message7 = localizationManager.Translate("tutorial_07");
                SetData(message7, null, si);
                break;
            case TutorialState.HowToSelect:
                string message8 = localizationManager.Translate("tutorial_08");
                SetData(message8, null, si);
                break;
            case TutorialState.GoToMap:
                string message11 = localizationManager.Translate("tutorial_11");
                SetData(message11, null, si);
                break;
            case TutorialState.SeeClue:
                string message12 = localizationManager.Translate("tutorial_12");
                SetData(message12, null, si);
                formManager.ActivateTutorialOnForm(FormType.LobbySelectLevelForm);
                break;
            case TutorialState.ClearWay:
                string title13 = localizationManager.Translate("tutorial_13_1");
                string text13 = localizationManager.Translate("tutorial_13_2");
                SetData(title13, text13, si);
                break;
            case TutorialState.HighlightGoals:
                string message14 = localizationManager.Translate("tutorial_14");
                SetData(message14, null, si);
                formManager.ActivateTutorialOnForm(FormType.Location);
                break;
            case TutorialState.HighlightMoves:
                string message15 = localizationManager.Translate("tutorial_15");
                SetData(message15, null, si);
                break;
            case TutorialState.ShowMap:
                // ShowMap and BlockedWayWaitClick set no text: they close the overlay and switch
                // on the level-selection form's tutorial.
                formManager.HideForm(FormType.TutorialForm);
                formManager.ActivateTutorialOnForm(FormType.LobbySelectLevelForm);
                break;
            case TutorialState.RedAttackMessage:
                string message16 = localizationManager.Translate("tutorial_16");
                string redColorText = "<color=" + RED_COLOR_STR + ">" + localizationManager.Translate("tutorial_color_red") + "</color>";
                string s16 = String.Format(message16, redColorText);
                SetData(s16, null, si);
                break;
            case TutorialState.GreenAttackMessage:
                string message17 = localizationManager.Translate("tutorial_17");
                string greenColorText = "<color=" + GREEN_COLOR_STR + ">" + localizationManager.Translate("tutorial_color_green") + "</color>";
                string s17 = String.Format(message17, greenColorText);
                SetData(s17, null, si);
                break;
            case TutorialState.ShowGreenBomb:
                string title20 = localizationManager.Translate("tutorial_20_1");
                string text20 = localizationManager.Translate("tutorial_20_2");
                // The literal 5 fills placeholder {0} of the translated body text.
                string t20 = String.Format(text20, 5);
                SetData(title20, t20, si);
                break;
            case TutorialState.HowToMakeBomb:
                string title21 = localizationManager.Translate("tutorial_21_1");
                string greenColorText21 = "<color=" + GREEN_COLOR_STR + ">" + localizationManager.Translate("tutorial_color_green_fruit") + "</color>";
                string t21 = String.Format(title21, greenColorText21);
                string text21 = localizationManager.Translate("tutorial_21_2");
                SetData(t21, text21, si);
                break;
            case TutorialState.MinigameGetClue:
                string message23 = localizationManager.Translate("tutorial_23");
                SetData(message23, null, si);
                break;
            case TutorialState.SelectorMessage:
                string title24 = localizationManager.Translate("tutorial_24_1");
                string text24 = localizationManager.Translate("tutorial_24_2");
                SetData(title24, text24, si);
                break;
            case TutorialState.SelectorUpgradeMessage:
                string title26 = localizationManager.Translate("tutorial_26_1");
                string textColored26 = localizationManager.Translate("tutorial_26_2");
                SetData(title26, textColored26, si);
                break;
            case TutorialState.GoToBirdShop:
                string message27 = localizationManager.Translate("tutorial_27");
                SetData(message27, null, si);
                formManager.ActivateTutorialOnForm(FormType.LobbySelectLevelForm);
                break;
            case TutorialState.ShopFindClue:
                string message28 = localizationManager.Translate("tutorial_28");
                SetData(message28, null, si);
                formManager.ActivateTutorialOnForm(FormType.BirdShopForm);
                break;
            case TutorialState.ShopClickOnClue:
                string message29 = localizationManager.Translate("tutorial_29");
                SetData(message29, null, si);
                break;
            case TutorialState.ShopUpgradeClue:
                string message30 = localizationManager.Translate("tutorial_30");
                SetData(message30, null, si);
                formManager.ActivateTutorialOnForm(FormType.BirdUpgradeForm);
                break;
            case TutorialState.ShopUpgradeClueReady:
                string message32 = localizationManager.Translate("tutorial_32");
                SetData(message32, null, si);
                break;
            case TutorialState.BoukanGoAhead:
                string message34 = localizationManager.Translate("tutorial_34");
                SetData(message34, null, si);
                break;
            case TutorialState.BlockedWayWaitClick:
                formManager.HideForm(FormType.TutorialForm);
                formManager.ActivateTutorialOnForm(FormType.LobbySelectLevelForm);
                break;
            case TutorialState.BlockedWayMessage:
                string message35 = localizationManager.Translate("tutorial_35_1");
                string message35colored = localizationManager.Translate("tutorial_35_2");
                SetData(message35, message35colored, si);
                break;
            case TutorialState.UnlockWayWithFriends:
                string message36 = localizationManager.Translate("tutorial_36");
                SetData(message36, null, si);
                formManager.ActivateTutorialOnForm(FormType.BlockLevelForm);
                break;
            case TutorialState.UnlockWayWithDiamonds:
                string title37 = localizationManager.Translate("tutorial_37_1");
                string text37 = localizationManager.Translate("tutorial_37_2");
                SetData(title37, text37, si);
                formManager.ActivateTutorialOnForm(FormType.BlockLevelForm);
                break;
            case TutorialState.DailyGiftInfo:
                // DailyGiftInfo is shown on this overlay while the level-selection form's tutorial
                // is also switched on.
                formManager.ActivateTutorialOnForm(FormType.LobbySelectLevelForm);
                string title40 = localizationManager.Translate("tutorial_40");
                SetData(title40, null, si);
                break;
            case TutorialState.DailyGiftTomorrow:
                string message41 = localizationManager.Translate("tutorial_41");
                SetData(message41, null, si);
                break;
            case TutorialState.DailyGiftInfo2:
                string message43 = localizationManager.Translate("tutorial_43");
                SetData(message43, null, si);
                break;
            default: break;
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
        // The listeners are removed before the references are dropped, so the button no longer
        // calls back into this form. The base disposal runs last.
        if (this.nextButton != null)
            this.nextButton.onClick.RemoveAllListeners();

        nextButton = null;
        topText = null;
        bottomText = null;
        storyTellerImage = null;
        imageContainer = null;
        topBigImage = null;
        checkersBgImage = null;
        elementsPanel = null;
        nextButtonGlow = null;
        contentContainerRect = null;

        base.Dispose();
    }
}
