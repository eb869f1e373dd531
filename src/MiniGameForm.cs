/*
 * Runs a nine-box lottery minigame screen. InitControls looks up the controls, builds a box frame,
 * a static prize frame and a flying prize frame for each index 0–8, and hooks RootControlOnUpdate
 * so a small state machine runs every frame. Show resets the board and sets State to Show, which
 * slides the decorations and the full box in. FullBoxMoveFinish then starts the box scale waves,
 * and State ends in Play. A click while keys remain asks lottoLogic for an award, shows it in the
 * matching prize frame, fires a pooled firework and fades the box. When the box reports hidden,
 * the prize flies off and OnPrizeFlyFinish may open the pet or jackpot form. Nine plays trigger an
 * automatic board reset about two seconds later.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

internal class MinigameForm : GuiForm
{
    private TextMeshProUGUI diamondCountText;
    private TextMeshProUGUI buyKeyCountText;
    private TextMeshProUGUI currentKeyCountText;
    private Button buyKeyButton;
    private Button backToMapButton;
    /// <summary>
    /// Box frames indexed by box id; the same index selects the prize frame in prizeList and the
    /// award in lottoAwardList.
    /// </summary>
    private readonly List<MiniGameFrame> boxList = new List<MiniGameFrame>();
    private readonly List<MiniGamePrizeFrame> prizeList = new List<MiniGamePrizeFrame>();
    private GuiControl flyingPrizeContainerGui;
    /// <summary>
    /// Pool of nine flying prize frames; GetFlyFrame hands out the first one whose Active is false.
    /// </summary>
    private List<MiniGamePrizeFrame> flyFrameList = new List<MiniGamePrizeFrame>();
    private GuiControl keyCountContainerGui;
    private GuiControl currentKeyCountGui;
    private GuiControl backToMapButtonGui;
    private GuiControl effectContainer;
    private GuiControl leftDecor;
    private GuiControl rightDecor;
    private GuiControl emptyBox;
    private GuiControl fullBox;
    private GameObject fireworkEffect;
    private MoveControlEffect leftDecorMoveEffect;
    private MoveControlEffect rightDecorMoveEffect;
    private MoveControlEffect fullBoxMoveControlEffect;
    private MoveControlEffect emptyBoxMoveControlEffect;
    private MoveControlEffect buyKeyButtonMoveEffect;
    private ScaleControlEffect keyScaleEffect;
    /// <summary>
    /// Idle firework instances waiting to be reused; SetFireworkEffectFromStack pops from here and
    /// HideAllFireworkEffectsToStack pushes used ones back.
    /// </summary>
    private Stack<GameObject> fireworkEffectFrames = new Stack<GameObject>();
    private List<GameObject> usedFireworkEffects = new List<GameObject>();
    /// <summary>
    /// Current step of the state machine that RootControlOnUpdate, the click handlers and the move
    /// callbacks advance.
    /// </summary>
    private MinigameState State;
    private int boxFrameIndex;
    /// <summary>
    /// Counts finished shake moves of the key container; PlayNotEnoughtKeyAnimation moves only
    /// while this is below 2.
    /// </summary>
    private int animCouner;
    /// <summary>
    /// Time.time after which a full board (playCount at 9) is reset; set to two seconds after the
    /// ninth play.
    /// </summary>
    private float reinitTime;
    /// <summary>
    /// Time.time after which WaitBoxScale may start the next scale wave, spacing waves by
    /// BOX_SCALE_ANIMATION_TIME.
    /// </summary>
    private float playScaleAnimation;
    /// <summary>
    /// Successful box openings in the current round, reset to 0 by ResetData.
    /// </summary>
    private int playCount;
    /// <summary>
    /// Keys bought during this visit, sent with pet analytics and cleared when leaving through
    /// OnBackButton.
    /// </summary>
    private int additionalKeysCount;
    /// <summary>
    /// Index of the next wave in boxIndexList to scale in.
    /// </summary>
    private int boxIndex;
    private ILotteryAward[] lottoAwardList = new ILotteryAward[MAX_PRIZE_COUNT];
    /// <summary>
    /// Five waves of box indices for the show animation; each inner list holds the indices whose i
    /// / 3 + i % 3 is equal (0, 1, 2, 3, 4), so boxes sharing that sum scale together.
    /// </summary>
    private List<List<int>> boxIndexList = new List<List<int>>() { new List<int>() { 0 }, new List<int>() { 1, 3 },
            new List<int>() { 2, 4, 6 }, new List<int>() { 5, 7 }, new List<int>() { 8 } };

    private readonly Match3Manager match3Manager;
    private readonly AppConfig config;
    private readonly LottoLogic lottoLogic;
    private readonly ExRateInfos exRateInfo;
    private readonly TutorialManager tutorialManager;
    private readonly ILogger logger;
    private readonly GameAnalyticsManager gameAnalytics;
    private readonly IResourceManager resourceManager;
    private readonly IPathBuilder pathBuilder;
    private bool tutorialActive;
    private const int MAX_PRIZE_COUNT = 9;
    private const int KEYS_BUY_PACK = 3;
    private const int START_FIREWORK_EFFECT_COUNT = 3;
    /// <summary>
    /// Parking position for idle firework instances; they are moved here rather than deactivated.
    /// </summary>
    private readonly Vector3 EFFECT_HIDE_POSITION = new Vector3(3000, 3000, 0);
    private readonly Vector3 LEFT_DECOR_START_POSITION = new Vector3(-600f, 600f, 0);
    private readonly Vector3 LEFT_DECOR_FINISH_POSITION = new Vector3(0f, 0f, 0);
    private readonly Vector3 RIGHT_DECOR_START_POSITION = new Vector3(600f, 600f, 0);
    private readonly Vector3 RIGHT_DECOR_FINISH_POSITION = new Vector3(0f, 0f, 0);
    private readonly Vector3 FULL_BOX_START_POSITION = new Vector3(1400f, 0f, 0);
    private readonly Vector3 FULL_BOX_SHOW_POSITION = Vector3.zero;
    private readonly Vector3 FULL_BOX_HIDE_POSITION = new Vector3(-1400f, 0f, 0);

    /// <summary>
    /// Not readonly because BuyKeyButtonOnMoveFinish flips its sign after each shake step, and the
    /// sign carries over to the next shake.
    /// </summary>
    private Vector3 BUTTON_MOVE = new Vector3(-40, 0f, 0);
    /// <summary>
    /// Resting position of the key container, captured in InitControls and restored before each new
    /// shake.
    /// </summary>
    private Vector3 buyKeyButtonStartPosition;

    /// <summary>
    /// Durations in seconds passed to the move and scale effects and added to Time.time.
    /// </summary>
    private const float MOVE_TIME = 0.6f;
    private const float BOX_MOVE_TIME = 0.4f;
    private const float BOX_SCALE_ANIMATION_TIME = 0.07f;
    private const float BUTTON_MOVE_TIME = 0.08f;

    public MinigameForm(FormManager formManager, Match3Manager match3Manager, AppConfig config, LottoLogic lottoLogic, ExRateInfos exRateInfo
        , PlayerPersistentData player, TutorialManager tutorialManager, IResourceManager resourceManager, IPathBuilder pathBuilder, ILogger logger
        , GameAnalyticsManager gameAnalytics)
        : base(formManager, null, player)
    {
        this.match3Manager = match3Manager;
        this.config = config;
        this.lottoLogic = lottoLogic;
        this.exRateInfo = exRateInfo;
        this.tutorialManager = tutorialManager;
        this.logger = logger;
        this.gameAnalytics = gameAnalytics;
        this.resourceManager = resourceManager;
        this.pathBuilder = pathBuilder;
        ignoreShowSound = true;
    }

    public override GuiSceneType Scene { get { return GuiSceneType.Lobby; } }

    public override FormType Type { get { return FormType.MinigameForm; } }

    public override string PrefabName { get { return "MiniGameForm"; } }

    /// <summary>
    /// Controls are set up only when the base produced both Root and RootControl.
    /// </summary>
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
    /// Optional labels and buttons are looked up behind null checks. The box and prize panels,
    /// decorations and flying container are used without checks. Box and prize holders share the
    /// name "boxHolder_" + i inside different panels, which ties box i to prize i.
    /// </summary>
    public void InitControls()
    {
        GuiControl buyKeyText = RootControl.Find("buyKeyText");

        if (buyKeyText != null)
        {
            buyKeyCountText = buyKeyText.GetComponent<TextMeshProUGUI>();
        }

        GuiControl diamondCount = RootControl.Find("diamondCountText");

        if (diamondCount != null)
        {
            diamondCountText = diamondCount.GetComponent<TextMeshProUGUI>();
        }

        GuiControl currentKeyCount = RootControl.Find("currentKeyCountText");

        if (currentKeyCount != null)
        {
            currentKeyCountText = currentKeyCount.GetComponent<TextMeshProUGUI>();
        }

        GuiControl keyIcon = RootControl.Find("keyIcon");

        if (keyIcon != null)
        {
            keyScaleEffect = keyIcon.GetComponent<ScaleControlEffect>();
        }

        GuiControl buyKeyButtGui = RootControl.Find("BuyKeyButton");

        if (buyKeyButtGui != null)
        {
            buyKeyButton = buyKeyButtGui.GetComponent<Button>();
            buyKeyButton.onClick.AddListener(OnBuyKeyButtonClick);
        }

        backToMapButtonGui = RootControl.Find("BackToMapButton");

        if (backToMapButtonGui != null)
        {
            backToMapButton = backToMapButtonGui.GetComponent<Button>();
            backToMapButton.onClick.AddListener(OnBackButton);
        }

        keyCountContainerGui = RootControl.Find("KeyCountContainer");

        if (keyCountContainerGui != null)
        {
            // Taken before any shake runs, so it is the position a no-keys click snaps back to.
            buyKeyButtonStartPosition = keyCountContainerGui.transform.localPosition;
            buyKeyButtonMoveEffect = keyCountContainerGui.GetComponent<MoveControlEffect>();
            // Each finished shake step triggers the next one through BuyKeyButtonOnMoveFinish.
            buyKeyButtonMoveEffect.OnMoveFinish += BuyKeyButtonOnMoveFinish;
        }

        currentKeyCountGui = RootControl.Find("CurrentKeyCount");
        effectContainer = RootControl.Find("EffectContainer");
        flyingPrizeContainerGui = RootControl.Find("FlyingPrizeContainer");
        GuiControl prizeContainer = RootControl.Find("PrizePanel");
        GuiControl boxContainer = RootControl.Find("BoxPanel");

        for (int i = 0; i < MAX_PRIZE_COUNT; i++)
        {
            MiniGameFrame boxFrame = new MiniGameFrame(formManager);
            GuiControl boxHolder = boxContainer.Find("boxHolder_" + i);
            boxFrame.SetItemFrame(boxHolder.transform);
            boxFrame.SetData(i);
            boxFrame.Enable();
            boxFrame.OnMinigameButtonClick += OnMinigameButtonClick;
            boxFrame.OnMinigameButtonHide += OnMinigameButtonHide;
            boxList.Add(boxFrame);

            GuiControl prizeHolder = prizeContainer.Find("boxHolder_" + i);
            MiniGamePrizeFrame prizeFrame = new MiniGamePrizeFrame(formManager, localizationManager);
            prizeFrame.SetItemFrame(prizeHolder.transform);
            prizeFrame.Enable();
            prizeList.Add(prizeFrame);
        }

        leftDecor = RootControl.Find("LeftDecor");
        leftDecorMoveEffect = leftDecor.GetComponent<MoveControlEffect>();
        rightDecor = RootControl.Find("RightDecor");
        rightDecorMoveEffect = rightDecor.GetComponent<MoveControlEffect>();

        emptyBox = RootControl.Find("EmptyBox");

        if (emptyBox != null)
        {
            emptyBox.gameObject.SetActive(false);
            emptyBoxMoveControlEffect = emptyBox.GetComponent<MoveControlEffect>();
        }

        fullBox = RootControl.Find("FullBox");

        if (fullBox != null)
        {
            // Parks the full box at x = 1400 so the Show state can slide it to zero.
            fullBox.gameObject.transform.localPosition = FULL_BOX_START_POSITION;
            fullBoxMoveControlEffect = fullBox.GetComponent<MoveControlEffect>();
            // The full box reaching its show position starts the box scale waves.
            fullBoxMoveControlEffect.OnMoveFinish += FullBoxMoveFinish;
        }

        if (resourceManager != null)
        {
            // The prefab is loaded only when a resource manager was supplied.
            // OnFireworkEffectReady then pre-fills the pool if loading produced an object.
            fireworkEffect = Resources.Load("fx/fireworks") as GameObject;
            OnFireworkEffectReady(this, EventArgs.Empty);
        }

        for (int i = 0; i < MAX_PRIZE_COUNT; i++)
        {
            MiniGamePrizeFrame flyFrame = new MiniGamePrizeFrame(formManager, localizationManager);
            // All flying frames share one container and start disabled; OnPrizeFlyFinish is told
            // which frame landed.
            flyFrame.SetItemFrame(flyingPrizeContainerGui.transform);
            flyFrame.OnFlyFinish += OnPrizeFlyFinish;
            flyFrame.Disable();
            flyFrameList.Add(flyFrame);
        }

        // Drives the state machine once per frame for the form's lifetime.
        RootControl.OnUpdate += RootControlOnUpdate;
    }

    /// <summary>
    /// Shake trace after a no-keys click: counter 0 moves by −40; the finish sets counter 1 and
    /// flips to +40, moving back to the start. The next finish sets counter 2 and flips to −40, and
    /// then no further move happens. The key icon pulses on each of the three calls.
    /// </summary>
    private void BuyKeyButtonOnMoveFinish(object sender, EventArgs e)
    {
        animCouner++;
        BUTTON_MOVE = BUTTON_MOVE * -1;
        PlayNotEnoughtKeyAnimation();
    }

    /// <summary>
    /// PrizeFly stored the box index in PosId, which selects the award won from that box. The bird
    /// upgrade form opens only if not already open. The tutorial and analytics fire with it.
    /// Jackpot money awards show the jackpot form with this frame's sprite, text and colour.
    /// </summary>
    private void OnPrizeFlyFinish(MiniGamePrizeFrame frame)
    {
        ILotteryAward award = lottoAwardList[frame.PosId];
        if (award is PetAward)
        {
            GuiForm form = formManager.Get(FormType.BirdUpgradeForm);

            if (!form.IsOpen)
            {
                PetAward petAward = award as PetAward;
                formManager.ShowBirdUpgrade(petAward.Prize, true);
                ActivateTutorial(TutorialState.MinigameGetClue);
                GetPetWinData analyticsData = new GetPetWinData()
                {
                    PetType = petAward.Prize.PetType.ToString(),
                    LevelId = playerData.CurrentLevel,
                    AddKeys = additionalKeysCount
                };
                gameAnalytics.CustomEventSend(analyticsData);
            }
        }
        else if (award.Jackpot() && award is MoneyAward)
        {
            if (formManager != null)
            {
                formManager.ShowJackpotForm(frame.PrizeImage.sprite, frame.JackpotText, frame.EffectColor);
            }
        }

        frame.Disable();

        // Returns to Play so further box clicks are accepted, and re-evaluates whether the back
        // button may show.
        State = MinigameState.Play;
        updateReturnButton();
    }

    /// <summary>
    /// Plays wave 0 at once (boxIndex becomes 1); WaitBoxScale continues with the remaining waves.
    /// </summary>
    private void FullBoxMoveFinish(object sender, EventArgs eventArgs)
    {
        PlayBoxShowAnimation();
        State = MinigameState.WaitBoxScale;
    }

    /// <summary>
    /// Fires after a box's fade; the prize lying under the same index then flies off and the box
    /// frame is disabled.
    /// </summary>
    private void OnMinigameButtonHide(MiniGameFrame frame)
    {
        PrizeFly(prizeList[frame.Id], frame.Id);
        frame.Disable();
    }

    /// <summary>
    /// The reset check runs before the switch on every frame. Example: ninth play at Time.time 10.0
    /// sets reinitTime 12.0, and the first frame after 12.0 resets. ResetData zeroes playCount, so
    /// the reset fires once per round.
    /// </summary>
    private void RootControlOnUpdate(object sender, EventArgs e)
    {
        if (reinitTime < Time.time && playCount >= MAX_PRIZE_COUNT)
        {
            ResetData();
            State = MinigameState.Reset;
        }

        switch (State)
        {
            // Issues the three slide-in moves once, then waits in WaitShow, which no case handles;
            // only FullBoxMoveFinish moves State on.
            case MinigameState.Show:
                leftDecorMoveEffect.Move(LEFT_DECOR_FINISH_POSITION, MOVE_TIME);
                rightDecorMoveEffect.Move(RIGHT_DECOR_FINISH_POSITION, MOVE_TIME);
                fullBoxMoveControlEffect.Move(FULL_BOX_SHOW_POSITION, BOX_MOVE_TIME);
                State = MinigameState.WaitShow;
                break;

            // Starts one wave per 0.07 s. Wave 0 comes from FullBoxMoveFinish at t, and waves 1–4
            // come at roughly t+0.07 through t+0.28. When boxIndex reaches 5, State becomes Play
            // and boxIndex rewinds.
            case MinigameState.WaitBoxScale:

                if (boxIndexList.Count > boxIndex)
                {
                    if (playScaleAnimation < Time.time)
                        PlayBoxShowAnimation();
                }
                else
                {
                    State = MinigameState.Play;
                    boxIndex = 0;
                }
                break;

            // Shows the empty box and slides it out to x = −1400 while the full box snaps back to
            // x = 1400, then Show slides the full box in again.
            case MinigameState.Reset:
                emptyBox.gameObject.SetActive(true);
                fullBox.transform.localPosition = FULL_BOX_START_POSITION;
                emptyBoxMoveControlEffect.Move(FULL_BOX_HIDE_POSITION, BOX_MOVE_TIME);
                State = MinigameState.Show;
                break;
        }
    }

    /// <summary>
    /// Needs boxIndex below boxIndexList.Count (5); Show and the WaitBoxScale exit both put it back
    /// to 0.
    /// </summary>
    private void PlayBoxShowAnimation()
    {
        playScaleAnimation = Time.time + BOX_SCALE_ANIMATION_TIME;

        foreach (int i in boxIndexList[boxIndex])
        {
            boxList[i].PlayScaleAnimation();
        }
        boxIndex++;
    }

    /// <summary>
    /// One shake step: the container moves by BUTTON_MOVE over 0.08 s while it is in its first two
    /// steps, and the key icon scales to 1.2 and back, 0.1 s each.
    /// </summary>
    private void PlayNotEnoughtKeyAnimation()
    {
        List<Vector3> scaleList = new List<Vector3>() { new Vector3(1.2f, 1.2f, 0), new Vector3(1f, 1f, 0) };
        List<float> scaleTime = new List<float>() { 0.1f, 0.1f };

        if (animCouner < 2)
        {
            buyKeyButtonMoveEffect.Move(keyCountContainerGui.transform.localPosition + BUTTON_MOVE, BUTTON_MOVE_TIME);
        }

        keyScaleEffect.Scale(scaleList, scaleTime);
    }

    /// <summary>
    /// Clicks count both in Play and in WaitPrizeFly, so a box can be opened while an earlier prize
    /// is still flying; the WaitShow, WaitBoxScale and Reset states ignore clicks.
    /// </summary>
    private void OnMinigameButtonClick(MiniGameFrame frame)
    {
        if (State != MinigameState.Play && State != MinigameState.WaitPrizeFly)
        {
            return;
        }

        if (playerData.KeysCount > 0)
        {
            // The award is stored under the box id before the null check, and OnPrizeFlyFinish
            // later reads it from there.
            ILotteryAward lottoAward = lottoLogic.PlayLotto(frame.Id);
            lottoAwardList[frame.Id] = lottoAward;

            if (lottoAward == null)
            {
                logger.Send("lottoAward == null, something wrong", ErrorLevel.warning);
                return;
            }

            MiniGamePrizeFrame prizeFrame = prizeList[frame.Id];
            prizeFrame.Enable();
            prizeFrame.Reset();
            prizeFrame.SetData(lottoAward);
            updateData();

            // Counted only after a non-null award, so failed draws do not bring the board reset
            // closer.
            playCount++;

            if (playCount >= MAX_PRIZE_COUNT)
            {
                reinitTime = Time.time + 2;
            }

            if (formManager != null)
            {
                formManager.PlaySound("open_box");
            }

            // The firework is placed at the box's screen position before the box starts fading.
            SetFireworkEffectFromStack(frame.GetScreenPosition());
            frame.PlayFadeAnimation();
        }
        else
        {
            // All of the no-keys feedback sits inside this null check. The shake is stopped, the
            // container returns to its resting position and the counter is cleared, so every click
            // restarts a full two-step shake.
            if (formManager != null)
            {
                formManager.PlaySound("no_keys");
                buyKeyButtonMoveEffect.Stop();
                keyCountContainerGui.transform.localPosition = buyKeyButtonStartPosition;
                animCouner = 0;
                PlayNotEnoughtKeyAnimation();
            }
        }
    }

    /// <summary>
    /// Shows the key count while keys remain; otherwise it swaps in the buy panel with the pack
    /// price.
    /// </summary>
    private void updateData()
    {
        if (playerData.KeysCount > 0)
        {
            keyCountContainerGui.gameObject.SetActive(false);
            buyKeyButton.gameObject.SetActive(false);
            currentKeyCountGui.gameObject.SetActive(true);
            currentKeyCountText.text = playerData.KeysCount.ToString();
        }
        else
        {
            buyKeySetUp();
            keyCountContainerGui.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// The back button is visible only with zero keys, and OnBackButton checks the same visibility,
    /// so the form cannot be left while keys remain.
    /// </summary>
    private void updateReturnButton()
    {
        if (playerData.KeysCount > 0)
        {

            backToMapButtonGui.gameObject.SetActive(false);

        }
        else
        {
            backToMapButtonGui.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Price is the emerald-to-key rate times the pack size; with a rate of 5 the label shows "+3"
    /// with the translated key word, and 15 for the price.
    /// </summary>
    private void buyKeySetUp()
    {
        int keysCount = KEYS_BUY_PACK;
        int price = exRateInfo.GetExrate(CurrencyType.EMERALD, CurrencyType.KEY).rate * keysCount;
        currentKeyCountGui.gameObject.SetActive(false);
        buyKeyCountText.text = string.Format("+{0} {1}", keysCount.ToString(), localizationManager.Translate("key"));
        diamondCountText.text = price.ToString();
        buyKeyButton.gameObject.SetActive(true);
    }





    /// <summary>
    /// Blocked while the back button is hidden, which covers both the button and other callers of
    /// this override.
    /// </summary>
    public override void OnBackButton()
    {
        if (!backToMapButtonGui.gameObject.activeSelf)
        {
            return;
        }

        additionalKeysCount = 0;
        formManager.PlaySound("click");
        formManager.HideAllForms();
        formManager.ShowForm(FormType.LobbySelectLevelForm);
        formManager.ShowForm(FormType.LobbyTopForm);
        formManager.ShowRateAppForm();
        // Decorations go back off-screen so the next Show slides them in again.
        rightDecor.transform.localPosition = RIGHT_DECOR_START_POSITION;
        leftDecor.transform.localPosition = LEFT_DECOR_START_POSITION;
    }

    /// <summary>
    /// Hides the static prize and launches a flying copy from its screen position; PosId records
    /// the box index that OnPrizeFlyFinish uses to find the award.
    /// </summary>
    private void PrizeFly(MiniGamePrizeFrame frame, int pos)
    {
        frame.Disable();
        MiniGamePrizeFrame flyFrame = GetFlyFrame();
        flyFrame.Reset();
        flyFrame.SetData(frame.Award);
        flyFrame.Enable();
        flyFrame.SetScreenPosition(frame.GetScreenPosition());
        flyFrame.FlyAndHide();
        flyFrame.PosId = pos;
        State = MinigameState.WaitPrizeFly;
    }

    /// <summary>
    /// Returns null when all nine flying frames are active.
    /// </summary>
    private MiniGamePrizeFrame GetFlyFrame()
    {
        return flyFrameList.Find(x => x.Active == false);
    }

    /// <summary>
    /// Re-enables all nine boxes, hides their prizes and returns the used fireworks to the pool;
    /// lottoAwardList is left as is and overwritten by later clicks.
    /// </summary>
    private void ResetData()
    {
        playCount = 0;

        for (int i = 0; i < MAX_PRIZE_COUNT; i++)
        {
            boxList[i].Enable();
            boxList[i].Reset();
            prizeList[i].Disable();
        }

        HideAllFireworkEffectsToStack();
    }

    /// <summary>
    /// Uses the same price formula as buyKeySetUp. Example with rate 5: price 15. With 12 diamonds
    /// the buy-diamond form opens. With 20 diamonds the player gets 3 keys and keeps 5 diamonds.
    /// </summary>
    private void OnBuyKeyButtonClick()
    {
        formManager.PlaySound("click");

        int keysCountPack = KEYS_BUY_PACK;
        int price = exRateInfo.GetExrate(CurrencyType.EMERALD, CurrencyType.KEY).rate * keysCountPack;

        if (price > playerData.DiamondCount)
        {
            formManager.ShowForm(FormType.BuyDiamondForm);
        }
        else
        {
            additionalKeysCount += keysCountPack;
            playerData.KeysCount += keysCountPack;
            playerData.DiamondCount -= price;

            // Refreshing the back button hides it again now that keys are available.
            updateData();
            updateReturnButton();
        }
    }

    /// <summary>
    /// Sets the flag when the player has no pet data for the Yellow pet at 1. Nothing shown here
    /// clears the flag, so once set it stays set for this form instance.
    /// </summary>
    private void checkTutorialActive()
    {
        PetData birdcluedropPetData = playerData.GetPetData(PetType.Yellow, 1);

        if (birdcluedropPetData == null)
        {
            tutorialActive = true;
        }
    }

    /// <summary>
    /// Acts only when the tutorial flag is set, the current level is 6 and the requested state is
    /// MinigameGetClue.
    /// </summary>
    public override void ActivateTutorial(TutorialState tutorialState)
    {
        if (playerData == null || formManager == null || tutorialManager == null)
        {
            return;
        }

        if (!tutorialActive)
            return;

        if (playerData.CurrentLevel == 6 && tutorialState == TutorialState.MinigameGetClue)
        {
            tutorialManager.SetState(TutorialState.MinigameGetClue);
            formManager.ActivateTutorialOnForm(FormType.TutorialForm);
            gameAnalytics.TutorialEventSend(TutorialAnalyticsParams.GetPetAward);
        }
    }

    private void OnFireworkEffectReady(object sender, EventArgs e)
    {
        if (fireworkEffect != null)
        {
            AddFireworkEffects();
        }
    }

    /// <summary>
    /// Pre-creates START_FIREWORK_EFFECT_COUNT (3) instances when the effect container exists; more
    /// are created on demand.
    /// </summary>
    private void AddFireworkEffects()
    {
        if (effectContainer != null)
        {
            for (int i = 0; i < START_FIREWORK_EFFECT_COUNT; i++)
            {
                AddOneFireworkEffect();
            }
        }
    }

    /// <summary>
    /// Pops an idle effect, places it at the given screen x and y with z = −10, activates it and
    /// restarts every particle system, including ones on inactive children. An empty pool grows by
    /// one and the call retries.
    /// </summary>
    private void SetFireworkEffectFromStack(Vector3 screenPos)
    {
        if (fireworkEffectFrames.Count > 0)
        {
            GameObject effect = fireworkEffectFrames.Pop();
            effect.transform.localPosition = new Vector3(screenPos.x, screenPos.y, -10f);

            if (!effect.gameObject.activeSelf)
            {
                effect.gameObject.SetActive(true);
            }

            ParticleSystem[] emitters = effect.GetComponentsInChildren<ParticleSystem>(true);

            if (emitters != null)
            {
                for (int i = 0; i < emitters.Length; i++)
                {
                    emitters[i].Play();
                }
            }

            usedFireworkEffects.Add(effect);
        }
        else
        {
            AddOneFireworkEffect();
            SetFireworkEffectFromStack(screenPos);
        }
    }

    /// <summary>
    ///Instantiate firework effect and push it to frames stack
    /// </summary>
    public void AddOneFireworkEffect()
    {
        // Each instance is put on the UI layer, parented to the effect container, scaled by 120,
        // deactivated and parked before it enters the pool.
        GameObject effect = UnityEngine.Object.Instantiate(fireworkEffect, Vector3.zero, Quaternion.identity) as GameObject;
        Utils3D.SetLayerRecursively(effect, LayerMask.NameToLayer("UI"));

        if (effect != null)
        {
            effect.gameObject.SetActive(false);
            effect.transform.parent = effectContainer.transform;
            effect.transform.localScale = new Vector3(120f, 120f, 120f);
            effect.transform.localPosition = EFFECT_HIDE_POSITION;
            fireworkEffectFrames.Push(effect);
        }
    }

    /// <summary>
    /// Returns one used effect to the pool by parking it; it stays active.
    /// </summary>
    private void HideFireworkEffectToStack(GameObject effect)
    {
        if (effect != null)
        {
            effect.transform.localPosition = EFFECT_HIDE_POSITION;
            fireworkEffectFrames.Push(effect);
            usedFireworkEffects.Remove(effect);
        }
        else
        {
            Sos.Debug("ERROR Try delete FIREWORK EFFECT, but it's NULL");
        }
    }

    /// <summary>
    /// Parks every used effect and pushes it back onto the pool stack, then empties the used list.
    /// Null entries are logged and dropped.
    /// </summary>
    private void HideAllFireworkEffectsToStack()
    {
        for (int i = 0; i < usedFireworkEffects.Count; i++)
        {
            if (usedFireworkEffects[i] != null)
            {
                usedFireworkEffects[i].transform.localPosition = EFFECT_HIDE_POSITION;
                fireworkEffectFrames.Push(usedFireworkEffects[i]);
            }
            else
            {
                Sos.Debug("ERROR Try delete EXPLODE FRAME, but it's NULL");
            }
        }

        usedFireworkEffects.Clear();
    }

    //--------------------------States------------------------------//

    public override void Show()
    {
        // The order matters: ResetData restores the board before updateData and updateReturnButton
        // read the key count. Setting State to Show makes the next update start the slide-in, and
        // boxIndex 0 makes the waves begin with box 0.
        base.Show();

        ResetData();
        updateData();
        updateReturnButton();
        checkTutorialActive();

        State = MinigameState.Show;
        leftDecor.transform.localPosition = LEFT_DECOR_START_POSITION;
        rightDecor.transform.localPosition = RIGHT_DECOR_START_POSITION;
        boxIndex = 0;

        if (formManager != null)
        {
            formManager.PlaySound("motor_lotto");
        }
    }

    /// <summary>
    /// Parks the fireworks and returns the full box to x = 1400 so the next Show slides it in
    /// again.
    /// </summary>
    public override void Hide()
    {
        HideAllFireworkEffectsToStack();
        fullBox.gameObject.transform.localPosition = FULL_BOX_START_POSITION;
        base.Hide();
    }

    /// <summary>
    /// Detaches the two move-finish handlers, drops control references, disposes every box and
    /// prize frame and empties the wave table.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();

        if (buyKeyButtonMoveEffect != null)
        {
            buyKeyButtonMoveEffect.OnMoveFinish -= BuyKeyButtonOnMoveFinish;
        }

        if (fullBoxMoveControlEffect != null)
        {
            fullBoxMoveControlEffect.OnMoveFinish -= FullBoxMoveFinish;
        }

        diamondCountText = null;
        buyKeyCountText = null;
        currentKeyCountText = null;
        buyKeyButton = null;
        backToMapButton = null;
        flyingPrizeContainerGui = null;
        keyCountContainerGui = null;
        currentKeyCountGui = null;
        backToMapButtonGui = null;
        effectContainer = null;
        leftDecor = null;
        rightDecor = null;
        emptyBox = null;
        fullBox = null;
        fireworkEffect = null;
        flyFrameList = null;
        leftDecorMoveEffect = null;
        rightDecorMoveEffect = null;
        fullBoxMoveControlEffect = null;
        emptyBoxMoveControlEffect = null;

        fireworkEffectFrames = null;
        usedFireworkEffects = null;

        if (boxList != null)
        {
            for (int i = 0; i < boxList.Count; i++)
            {
                boxList[i].Dispose();
            }
            boxList.Clear();
        }

        if (prizeList != null)
        {
            for (int i = 0; i < prizeList.Count; i++)
            {
                prizeList[i].Dispose();
            }

            prizeList.Clear();
        }

        boxIndexList.Clear();
    }
}
