/*
 * Runs the lobby's level-selection screen: one page of up to twenty level frames over a swappable
 * background, plus roulette, minigame, pet nest, discount and friends controls. Init finds
 * controls by name, wires their buttons and subscribes to playerData events and the root's
 * per-frame update. Show picks the page holding the player's current level, rebuilds its frames
 * through showPage, fills the friends strip, then sets the discount, roulette and tutorial state.
 * OnUpdate drives the roulette wheel's alternating spin and pause and re-checks the roulette
 * cooldown each frame. Friends grouped by level in updateFb are reapplied to the frames whenever a
 * page is rebuilt, and Dispose removes the playerData and update subscriptions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

class LobbySelectLevelForm : GuiForm
{
    #region Fields
    /// <summary>
    /// Number of friend frames created on the first updateFb call; they are created with null data
    /// before any friend is assigned to them.
    /// </summary>
    private const int MIN_FRINDS_FRAMES = 9;
    /// <summary>
    /// Level frames per page, so a zero-based level id maps to page id / 20 and slot id % 20; for
    /// example level id 45 is slot 5 on page 2.
    /// </summary>
    private const int LEVELS_ON_PAGE = 20;
    /// <summary>
    /// Passed with the forward axis to RotateControlEffect.Rotate each time a spin starts.
    /// </summary>
    private const float WHEEL_ROTATE_SPEED = 360.0f;
    /// <summary>
    /// Seconds each wheel spin and each pause lasts, measured against Time.time in OnUpdate.
    /// </summary>
    private const float WHEEL_WAIT_TIME = 2.0f;
    
    private Button rouletteButton = null;
    private GuiControl rouletteGuiCtrl = null;
    private Button minigameButton = null;
    private Button petNestButton = null;
    private Button discountButton = null;
    
    private GuiControl backHolderGui = null;
    private Button leftBtn = null;
    private Button rightBtn = null;
    private Button fbButton = null;
    private Image rouletteActiveImage = null;
    private ScaleControlEffect rouletteScaleEffect = null;
    /// <summary>
    /// Frames of the page now shown; playerData_OnChange and SetFriendsOnLevel treat index i as
    /// level id i + 20 * pageIdx.
    /// </summary>
    private List<SelectLevelFrame> frames = new List<SelectLevelFrame>();
    private List<GuiControl> frameHolders = new List<GuiControl>();
    private FadeSpriteEffect petNestButtonGlow = null;
    /// <summary>
    /// Maps a zero-based level id to the friends currently on that level; rebuilt by updateFb and
    /// reapplied after every page change.
    /// </summary>
    private Dictionary<int, List<FriendData>> friendOnLevelDictionary = new Dictionary<int, List<FriendData>>();
    private TextMeshProUGUI discountTimerText = null;
    private TimerController discountTimerController;

    private GuiControl friendsControl;
    private ScrollRect friendsScrollView;
    private GuiControl friendsPanel;
    private GridLayoutGroup friendsGridContainer;
    private RotateControlEffect rouletteRotate = null;
    private GameObject currentBack = null;
    private AppConfig config;
    private Match3Manager match3Manager;
    private IResourceManager resourceManager;
    private IPathBuilder pathBuilder;
    private TutorialManager tutorialManager;
    private List<AssetBundleResource> backs;
    private ClientTransportManager transport;
    private InAppPurchaseManager inApp;
    private GameAnalyticsManager gameAnalytics;
    /// <summary>
    /// Wall-clock end of the roulette cooldown; starting at MinValue means the first update already
    /// finds it passed.
    /// </summary>
    private DateTime rouletteTimeOutEnd = DateTime.MinValue;
    private ILogger logger;
    /// <summary>
    /// Wheel phase read by OnUpdate: Rotate and Wait swap every WHEEL_WAIT_TIME seconds, and None
    /// holds the wheel still.
    /// </summary>
    private WheelState wheelState = WheelState.None;
    /// <summary>
    /// Set while the roulette is available and cycling; while true, OnUpdate skips its cooldown
    /// re-check so RouletteButtonSettings is not rerun each frame.
    /// </summary>
    private bool isRotate;
    private bool rouletteIsActive = false;
    /// <summary>
    /// Time.time at which the current wheel phase ends.
    /// </summary>
    private float time = 0.0f;
    private int pageIdx = 0;
    /// <summary>
    /// Last cooldown in seconds; above zero the active image is hidden and the wheel halted.
    /// </summary>
    private int rouletteTimeOut = 0;
    /// <summary>
    /// Lets Show skip starting the main theme on the very first show only.
    /// </summary>
    private bool firstShow = true;
    private List<FriendFrame> friendFrames = new List<FriendFrame>();
    #endregion

    public LobbySelectLevelForm(FormManager formManager, EntityManager entityManager, AppConfig config, Profiler profiler, PlayerPersistentData playerData, 
                                Match3Manager match3Manager, IResourceManager resourceManager, IPathBuilder pathBuilder, TutorialManager tutorialManager, List<AssetBundleResource> backs, InAppPurchaseManager inApp, ClientTransportManager transport, GameAnalyticsManager gameAnalytics, ILogger logger) : base(formManager, entityManager, playerData)
    {
        // Only stores dependencies; controls are looked up later in Init once base.Init has run.
        this.config = config;
        this.match3Manager = match3Manager;
        this.resourceManager = resourceManager;
        this.pathBuilder = pathBuilder;
        this.tutorialManager = tutorialManager;      
        this.backs = backs;
        this.transport = transport;
        this.inApp = inApp;
        this.gameAnalytics = gameAnalytics;
        this.logger = logger;
    }

    #region Properties
    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

    public override FormType Type
    {
        get { return FormType.LobbySelectLevelForm; }
    }

    public override string PrefabName
    {
        get { return "LobbySelectLevelForm"; }
    }
   
    #endregion

    #region Methods
    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);

        // Without a root there is nothing to search, so no controls are found and no events are
        // subscribed.
        if (Root == null || RootControl == null)
        {
            return;
        }       

        InitControls();
    }

    /// <summary>
    /// Each named child is looked up and wired only if found, leaving its field null otherwise; the
    /// playerData and OnUpdate subscriptions at the end are the ones Dispose removes.
    /// </summary>
    public void InitControls()
    {
        //discount
        GuiControl discountCtrl = RootControl.Find("DiscountButton");
        if (discountCtrl != null)
        {
            discountButton = discountCtrl.GetComponent<Button>();
            discountButton.onClick.AddListener(DiscountButtonClick);
        }

        //roulette
        rouletteGuiCtrl = RootControl.Find("RltBtnPanel");
        if (rouletteGuiCtrl != null)
        {
            rouletteScaleEffect = rouletteGuiCtrl.GetComponent<ScaleControlEffect>();            
            // Visible only while the transport reports online; RouletteButtonSettings narrows this
            // further on each Show.
            rouletteGuiCtrl.gameObject.SetActive(transport.isOnline);
        }

        GuiControl rouletteActiveImageCtrl = RootControl.Find("RouletteActiveImage");
        if (rouletteActiveImageCtrl != null)
        {
            rouletteActiveImage = rouletteActiveImageCtrl.GetComponent<Image>();
        }

        GuiControl rouletteRotateCtrl = RootControl.Find("Wheel");
        
        if (rouletteRotateCtrl != null)
        {
            rouletteRotate = rouletteRotateCtrl.GetComponent<RotateControlEffect>();
        }
       
        GuiControl rouletteBtnCtrl = RootControl.Find("RouletteBtn");
        if (rouletteBtnCtrl != null)
        {
            rouletteButton = rouletteBtnCtrl.GetComponent<Button>();
            rouletteButton.onClick.AddListener(OnRouletteButtonClick);                      
        }

        //minigame
        GuiControl miniGameBtnCtrl = RootControl.Find("MinigameButton");
        if (miniGameBtnCtrl != null)
        {
            minigameButton = miniGameBtnCtrl.GetComponent<Button>();
            minigameButton.onClick.AddListener(OnMinigameButtonClick);
        }
        GuiControl petNestBtnCtrl = RootControl.Find("NestButton");
        if (petNestBtnCtrl != null)
        {
            petNestButton = petNestBtnCtrl.GetComponent<Button>();
            petNestButton.onClick.AddListener(OnPetNestButtonClick);
            
            GuiControl petNestButtonGlowCtrl = petNestBtnCtrl.Find("highlightImage");
            if (petNestButtonGlowCtrl != null)
            {
                petNestButtonGlow = petNestButtonGlowCtrl.GetComponent<FadeSpriteEffect>();
                // The glow starts hidden; EnablePetNestButtonGlow turns it on for the bird shop
                // tutorial step.
                petNestButtonGlow.gameObject.SetActive(false);
            }
        }

        //backs
        backHolderGui = RootControl.Find("BackHolder");
        GuiControl leftButtonCtrl = RootControl.Find("LeftButton");
        if (leftButtonCtrl != null)
        {
            leftBtn = leftButtonCtrl.GetComponent<Button>();
            leftBtn.onClick.AddListener(onLeftBtnClick);
        }

        GuiControl rightButtonCtrl = RootControl.Find("RightButton");
        if (rightButtonCtrl != null)
        {
            rightBtn = rightButtonCtrl.GetComponent<Button>();
            rightBtn.onClick.AddListener(onRightBtnClick);
        }

        GuiControl timerTextCtrl = RootControl.Find("timerText");
        if (timerTextCtrl != null)
        {
            discountTimerText = timerTextCtrl.GetComponent<TextMeshProUGUI>();
            discountTimerController = timerTextCtrl.GetComponent<TimerController>();
            // Lets OnTimerEnd hide the discount button when the countdown started in
            // ActivateDiscountButton runs out.
            discountTimerController.OnTimerEnd += OnTimerEnd;
        }

        //friends
        friendsControl = RootControl.Find("FriendsPanel");            
        if (friendsControl != null)
        {                
            friendsScrollView = friendsControl.Find("ScrollView").GetComponent<ScrollRect>();
            friendsPanel = friendsControl.Find("Panel");
            friendsGridContainer = friendsPanel.GetComponent<GridLayoutGroup>();
            // The friends strip shows only after Facebook authorisation and the login button only
            // before it; playerData_OnFacebookAuth flips both.
            friendsControl.gameObject.SetActive(playerData.HasFbAuth);
        }

        GuiControl fbButtonCtrl = RootControl.Find("FbButton");
        if (fbButtonCtrl != null)
        {
            fbButton = fbButtonCtrl.GetComponent<Button>();
            fbButton.onClick.AddListener(onFbButtonClick);
            fbButton.gameObject.SetActive(!playerData.HasFbAuth);
        }

        playerData.OnFriendsReceived += playerData_OnFriendsReceived;
        playerData.OnFacebookAuth += playerData_OnFacebookAuth;
        playerData.OnRemapLogin += playerData_OnRemapLogin;
        playerData.OnChange += playerData_OnChange;
        RootControl.OnUpdate += OnUpdate;
    }

    /// <summary>
    /// Each frame, once the current phase time has passed, Rotate stops the wheel and switches to
    /// Wait, and Wait restarts it and spins again; for example a spin scheduled to end at 12 stops
    /// there, restarts at 14 and stops again at 16.
    /// </summary>
    private void OnUpdate(System.Object sender, EventArgs e)
    {
        if (time < Time.time)
        {
            switch (wheelState)
            {
                case WheelState.Rotate:
                    {
                        time = Time.time + WHEEL_WAIT_TIME;
                        wheelState = WheelState.Wait;
                        rouletteRotate.Stop();
                        break;
                    }    
                case WheelState.Wait:
                    {
                        time = Time.time + WHEEL_WAIT_TIME;
                        wheelState = WheelState.Rotate;
                        rouletteRotate.Start();
                        RotateRouletteWheelButton();
                        break;
                    }
                case WheelState.None:
                    break;
            }
        }

        // When the cooldown has ended, the wheel is not already cycling and the client is online,
        // the cooldown is cleared and the roulette re-evaluated; if that leaves the roulette
        // hidden, isRotate stays false and this check repeats on later frames.
        if (DateTime.Now >= rouletteTimeOutEnd && isRotate == false 
            && transport.isOnline)
        {
            rouletteTimeOut = 0;
            RouletteButtonSettings();
        }
    }

    private void OnTimerEnd()
    {
        discountButton.gameObject.SetActive(false);
        // Removing itself means the handler runs once for each subscription made in InitControls.
        discountTimerController.OnTimerEnd -= OnTimerEnd;
    }

    private void playerData_OnRemapLogin(object sender, EventArgs e)
    {

        // Rebuilds the current page's background and frames from the present playerData.
        showPage(pageIdx);
    }

    private void playerData_OnFacebookAuth(object sender, EventArgs e)
    {
        friendsControl.gameObject.SetActive(true);
        fbButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Recomputes each frame's state in place without rebuilding the page; frame 3 on page 1, for
    /// example, is level id 23.
    /// </summary>
    private void playerData_OnChange(object sender, EventArgs e)
    {
        for (int i = 0; i < frames.Count; ++i)
        {
            int levelId = i + LEVELS_ON_PAGE * pageIdx;
            setFrameData(frames[i], levelId);
        }
    }

    private void playerData_OnFriendsReceived(object sender, EventArgs e)
    {
        updateFb();
    }

    private void onLeftBtnClick()
    {
        if(formManager != null)
        {
            formManager.PlaySound("click");
        }
        // Page 0 is the first page, so there is nothing below it.
        if (pageIdx > 0)
        {
            pageIdx--;
            showPage(pageIdx);
            // New frames start without friend markers, so the cached friends-by-level map is
            // applied to them again.
            SetFriendsOnLevel(friendOnLevelDictionary);
        }
    }

    private void onRightBtnClick()
    {
        if (formManager != null)
        {
            formManager.PlaySound("click");
        }
        // Pages go up to index 5, and only past levels the player has reached: leaving page 0
        // needs CurrentLevel above 20, which puts level id 20, the first on page 1, within reach;
        // showPage indexes backs with this page number.
        if (pageIdx < 5 && playerData.CurrentLevel > (pageIdx + 1) * LEVELS_ON_PAGE)
        {
            pageIdx++;
            showPage(pageIdx);
            SetFriendsOnLevel(friendOnLevelDictionary);
        }
    }

    /// <summary>
    /// Disposes every frame of the page before emptying the list; the holders they sit in belong to
    /// the background.
    /// </summary>
    private void clearFrames()
    {
        if (frames != null)
        {
            for (int i = 0; i < frames.Count; ++i)
            {
                frames[i].Dispose();
            }
            frames.Clear();
        }
    }

    /// <summary>
    /// levelId is zero-based, so board data is loaded for levelId + 1 while formManager keeps the
    /// zero-based id.
    /// </summary>
    private void OnLevelClick(int levelId, LevelFrameState state)
    {
        formManager.PlaySound("click");
        match3Manager.boardData.SetBoardData(levelId + 1, playerData);
        formManager.LevelId = levelId;

        TutorialState tutorialStartState = TutorialState.None;
        if (tutorialManager != null)
        {
            tutorialStartState = tutorialManager.GetStartStateByLevel();
        }
        
        // The usual path runs when no tutorial start state applies, the frame is friend locked or
        // CurrentLevel is above 3: locked frames open the block-level form and the rest open the
        // start form. Otherwise the energy price is charged and the level starts at once.
        if (tutorialStartState == TutorialState.None || state == LevelFrameState.FriendLockLevel || playerData.CurrentLevel > 3)
        {
            if (formManager != null)
            {
                if (state == LevelFrameState.LockedLevel || state == LevelFrameState.FriendLockLevel)
                {
                    formManager.ShowBlockLevelForm(match3Manager.boardData);
                }
                else
                {
                    formManager.ShowForm(FormType.StartLevelForm);
                }
            }
        }
        else
        {
            playerData.RemoveEnergy(match3Manager.boardData.EnergyPrice);
            formManager.HideAllForms();
            formManager.StartLevel(false);          
        }
    }

    private void OnRouletteButtonClick()
    {
        // Clicks are ignored while offline.
        if (transport.isOnline)
        {
            if (rouletteScaleEffect != null)
            {
                rouletteScaleEffect.DefaultScaleAnim();
            }
            formManager.PlaySound("click");
            formManager.ShowForm(FormType.RouletteForm);
        }
    }

    private void OnMinigameButtonClick()
    {
        formManager.PlaySound("click");
        formManager.ShowMiniGame();
    }

    private void OnPetNestButtonClick()
    {
        formManager.PlaySound("click");
        formManager.HideAllForms();
        formManager.ShowForm(FormType.BirdShopForm);
        formManager.ShowForm(FormType.LobbyTopForm);
        UpdateTutorialState();
    }

    private void DiscountButtonClick()
    {
        formManager.PlaySound("click");
        formManager.ShowForm(FormType.BuyDiamondForm);
    }

    private void onFbButtonClick()
    {
        formManager.PlaySound("click");
        formManager.ShowForm(FormType.FacebookLoginForm);
    }

    /// <summary>
    /// mark records the last step reached, so a caught exception's log shows where it stopped;
    /// exceptions are logged and not rethrown. Friends reuse existing frames by index and extra
    /// friends get new frames, while frames past the friend count keep what they held.
    /// </summary>
    private void updateFb()
    {
        int mark = 1;
        try
        {
            if (playerData == null)
            {
                logger.Send("updateFb() playerData==null", ErrorLevel.error);
            }

            if (friendFrames.Count == 0)//first run
            {
                mark = 2;
                for (int i = 0; i < MIN_FRINDS_FRAMES; i++)
                {
                    friendFrames.Add(createFriendFrame(null));
                }
            }
            mark = 3;
            List<FriendData> friends = playerData.GetFriends();
            mark = 4;
            if (friends != null)
            {
                mark = 5;
                // Cleared first so a friend who moved on is not left listed under an old level.
                friendOnLevelDictionary.Clear();
                int index = 0;
                foreach (var item in friends)
                {
                    FriendFrame ff = null;
                    if (friendFrames.Count > index)
                    {
                        ff = friendFrames[index++];//если не создаём, то переходим на следующий индекс
                    }
                    else
                    {
                        ff = createFriendFrame(item);
                        friendFrames.Add(ff);
                        index++;
                    }
                    ff.SetData(item);

                    // levelCurrent is one-based and is stored zero-based to match frame level ids.
                    int levelId = item.user.levelCurrent - 1;
                    if (friendOnLevelDictionary.ContainsKey(levelId))
                    {
                        friendOnLevelDictionary[levelId].Add(item);

                    }
                    else
                    {
                        List<FriendData> newList = new List<FriendData>() { item };
                        friendOnLevelDictionary.Add(levelId, newList);
                    }
                }
                mark = 6;
            }
            // Runs even when the friend list is null, applying whatever the map already holds.
            SetFriendsOnLevel(friendOnLevelDictionary);
            mark = 7;
            // The strip is sized to its active children only: with padding 10 and 10, cell width
            // 100, spacing 5 and nine active frames the width is 20 + 900 + 40 = 960.
            int panelChildCount = friendsPanel.Transform.childCount;
            mark = 8;
            int notActiveFriendsFrames = 0;
            for (int i = 0; i < panelChildCount; i++)
            {
                GameObject go = friendsPanel.Transform.GetChild(i).gameObject;
                if (!go.activeSelf)
                {
                    notActiveFriendsFrames++;
                }
            }
            panelChildCount -= notActiveFriendsFrames;
            mark = 9;
            float panelWidth = friendsGridContainer.padding.left + friendsGridContainer.padding.right;
            mark = 10;
            panelWidth += friendsGridContainer.cellSize.x * panelChildCount 
                          + friendsGridContainer.spacing.x * (panelChildCount - 1);
            mark = 11;
            friendsPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(panelWidth, friendsPanel.GetComponent<RectTransform>().sizeDelta.y);
        }
        catch (Exception ex)
        {
            logger.Send("updateFb() mark=" + mark + "   " + ex.ToString(), ErrorLevel.error);
        }
    }

    /// <summary>
    /// Each level id maps to slot id % 20 and is applied only when that slot shows that exact
    /// level, so friends on other pages are skipped; id 45 goes to slot 5 only on page 2. A friend
    /// with levelCurrent 0 gives id -1, whose remainder is -1, so it is skipped.
    /// </summary>
    private void SetFriendsOnLevel(Dictionary<int, List<FriendData>> friendsDictionary)
    {
        foreach (int levelId in friendsDictionary.Keys)
        {
            int frameId = levelId % LEVELS_ON_PAGE;
            if (frameId < 0 || frameId >= frames.Count)
            {
                continue;
            }
            if(levelId == frames[frameId].LevelId)
            {
                frames[frameId].SetFriendData(friendsDictionary[levelId]);
            }
        }
    }

    private FriendFrame createFriendFrame(FriendData data)
    {
        FriendFrame ff = new FriendFrame(formManager);
        // Parented under the grid container so the layout group places it and the width
        // calculation in updateFb counts it.
        ff.SetItemFrame(friendsGridContainer.transform);
        ff.SetData(data);
        ff.Enable();
        return ff;
    }

    /// <summary>
    /// A positive DiscountTimer shows the button and starts its countdown from that value; zero or
    /// less hides it and blanks the timer text.
    /// </summary>
    private void ActivateDiscountButton()
    {
        if (inApp.DiscountTimer > 0)
        {
            discountButton.gameObject.SetActive(true);
            discountTimerController.StartTimer(inApp.DiscountTimer, null);
        }
        else
        {
            discountButton.gameObject.SetActive(false);
            discountTimerText.text = string.Empty;
        }
    }

    /// <summary>
    /// Starts a spin and schedules the switch to Wait WHEEL_WAIT_TIME seconds later.
    /// </summary>
    private void RotateRouletteWheelButton()
    {
        rouletteRotate.Rotate(Vector3.forward, WHEEL_ROTATE_SPEED);
        wheelState = WheelState.Rotate;
        time = Time.time + WHEEL_WAIT_TIME;
    }

    /// <summary>
    /// The roulette shows only when online, no tutorial step is running and CurrentLevel is above
    /// 6, so level 7 online with no tutorial shows it. When shown, a positive cooldown hides the
    /// active image and halts the wheel, while no cooldown lights the image and hands the wheel to
    /// OnUpdate in the Rotate phase.
    /// </summary>
    private void RouletteButtonSettings()
    {
        rouletteIsActive = transport.isOnline;
        rouletteIsActive = rouletteIsActive && tutorialManager.GetCurrentState() == TutorialState.None;
        rouletteIsActive = rouletteIsActive && (playerData.CurrentLevel > 6);
        rouletteGuiCtrl.gameObject.SetActive(rouletteIsActive);

        if (!rouletteIsActive)
        {
            return;
        }

        if (rouletteTimeOut > 0)
        {
            rouletteActiveImage.gameObject.SetActive(false);
            rouletteRotate.Stop();
            isRotate = false;
            wheelState = WheelState.None;
        }
        else
        {
            rouletteActiveImage.gameObject.SetActive(true);
            isRotate = true;
            wheelState = WheelState.Rotate;
        }
    }

    /// <summary>
    /// Takes the cooldown in seconds from now: 300 moves the end five minutes ahead and halts the
    /// wheel until OnUpdate sees that time pass, while 0 or less makes the roulette active at once.
    /// </summary>
    public void GetRouletteTimeout(int timeout)
    {
        rouletteTimeOutEnd = DateTime.Now.AddSeconds(timeout);
		rouletteTimeOut = timeout;
        RouletteButtonSettings();
    }

    private void EnablePetNestButtonGlow(bool enable)
    {
        // Does nothing unless the glow, the button and formManager are all present.
        if (petNestButtonGlow == null || petNestButton == null || formManager == null)
        {
            return;
        }

        if (enable)
        {
            if (!petNestButtonGlow.gameObject.activeSelf)
            {
                petNestButtonGlow.gameObject.SetActive(true);
            }
            petNestButtonGlow.AlphaShow(true, 0.7f, -1);

            // The first time, a Canvas with override sorting and order 20 is added so the button
            // draws above canvases with a lower order, along with a GraphicRaycaster so the button
            // on its own canvas still receives clicks; both components are then kept.
            Canvas petNestCanvas = petNestButton.GetComponent<Canvas>();
            if (petNestCanvas == null)
            {
                petNestCanvas = petNestButton.gameObject.AddComponent<Canvas>();
                petNestCanvas.overrideSorting = true;
                petNestCanvas.sortingOrder = 20;

                petNestButton.gameObject.AddComponent<GraphicRaycaster>();
            }
        }        
        else
        {
            // Turning off drops the sorting override back to order 0 and hides the glow; the added
            // Canvas stays on the button.
            Canvas petNestCanvas = petNestButton.GetComponent<Canvas>();
            if (petNestCanvas != null)
            {
                petNestCanvas.overrideSorting = false;
                petNestCanvas.sortingOrder = 0;
            }

            if (petNestButtonGlow.gameObject.activeSelf)
            {
                petNestButtonGlow.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Highlights a level frame for the two tutorial steps that name one, lights the pet nest glow
    /// for the bird shop step, places quest images on fixed frames by level range, and shows the
    /// minigame, Facebook, discount and pet nest buttons only above level 6.
    /// </summary>
    public override void ActivateTutorial(TutorialState tutorialState)
    {
        if (playerData == null || tutorialManager == null)
        {
            return;
        }

        // -1 means no frame is highlighted for this step.
        int frameIndex = -1;
        switch (tutorialState)
        {
            case TutorialState.ClickOnFirstLevel:
                frameIndex = 0;
                break;
            case TutorialState.ClearWay:
                frameIndex = 1;
                break;
        }

        bool petNestButtonGlowState = false;
        PetData petData = playerData.GetPetData(PetType.Yellow, 1);
        if (petData != null)
        {
            // The glow needs all three at once: a grade 1 yellow pet, the GoToBirdShop step and
            // CurrentLevel exactly 7.
            petNestButtonGlowState = (petData.PetGrade == 1 && tutorialState == TutorialState.GoToBirdShop && playerData.CurrentLevel == 7);
        }
        EnablePetNestButtonGlow(petNestButtonGlowState);

        // Frame 2 gets the boss quest image while CurrentLevel is 2 or 3.
        if (frames.Count > 2 && playerData.CurrentLevel > 1 && playerData.CurrentLevel < 4)
        {
            frames[2].SetQuestImage("boss_map_ns");
        }

        if (frames.Count > 3 && playerData.CurrentLevel > 1 && playerData.CurrentLevel < 6)
        {
            frames[4].SetQuestImage("cage_ns");
        }

        if (frames.Count > 8 && playerData.CurrentLevel > 6 && playerData.CurrentLevel < 11)
        {
            frames[9].SetQuestImage("cage_2_ns");
        }

        if (frames != null && frameIndex >= 0 && frameIndex < frames.Count)
        {
            // Brought above its siblings before highlighting so the highlight is not covered.
            frames[frameIndex].MoveOnTop();
            frames[frameIndex].EnableHighlight(true);
        }

        if (rouletteGuiCtrl != null)
        {
            // Reuses the value RouletteButtonSettings last computed instead of checking again.
            rouletteGuiCtrl.gameObject.SetActive(rouletteIsActive);
        }

        if (minigameButton != null)
        {
            minigameButton.gameObject.SetActive(playerData.CurrentLevel > 6);
        }

        if (fbButton != null)
        {
            fbButton.gameObject.SetActive(playerData.CurrentLevel > 6 && !playerData.HasFbAuth);
        }

        if (discountButton != null)
        {
            discountButton.gameObject.SetActive(playerData.CurrentLevel > 6 && inApp.DiscountTimer > 0);
        }

        if (petNestButton != null)
        {
            petNestButton.gameObject.SetActive(playerData.CurrentLevel > 6);
        }

        if (tutorialState == TutorialState.DailyGiftInfo)
        {
            formManager.ShowDailyBonusForm(true);
        }
    }

    /// <summary>
    /// After the bird shop opens, advances the tutorial from GoToBirdShop to ShopFindClue under the
    /// same conditions that light the glow, then runs it on the tutorial form.
    /// </summary>
    private void UpdateTutorialState()
    {
        if (playerData == null || tutorialManager == null || formManager == null)
        {
            return;
        }

        bool petNestButtonGlowState = false;
        PetData petData = playerData.GetPetData(PetType.Yellow, 1);
        if (petData != null)
        {
            petNestButtonGlowState = (petData.PetGrade == 1 
                                      && tutorialManager.GetCurrentState() == TutorialState.GoToBirdShop 
                                      && playerData.CurrentLevel == 7);
        }
        if (petNestButtonGlowState)
        {
            tutorialManager.SetState(TutorialState.ShopFindClue);
            formManager.ActivateTutorialOnForm(FormType.TutorialForm);
        }
    }

    public override void Show()
    {
        base.Show();
        // The first show does not start the main theme; every later show does.
        if (firstShow == true)
        {
            firstShow = false;
        }
        else
        {
            formManager.MusicController.PlayMainTheme();
        }
        
        // Shows the page holding the current level: CurrentLevel 1 to 20 gives page 0 and 21 gives
        // page 1.
        pageIdx = (playerData.CurrentLevel - 1) / LEVELS_ON_PAGE;
        showPage(pageIdx);
        // Runs after showPage so friend markers land on the freshly built frames.
        updateFb();
        ActivateDiscountButton();
        // Must precede ActivateTutorial, which reuses the rouletteIsActive this computes.
        RouletteButtonSettings();
        if (tutorialManager != null)
        {
            ActivateTutorial(tutorialManager.GetCurrentState());
        }
        formManager.ShowDailyBonusForm(false);
    }

    /// <summary>
    /// Swaps the background for a fresh instance of backs[idx], then builds one frame for each
    /// LevelHolder found under the holder.
    /// </summary>
    private void showPage(int idx)
    {
        AssetBundleResource ar = backs[idx];
        if (currentBack != null)
        {
            // Moved out of the holder before Destroy because Unity destroys at frame end, so the
            // Find calls below do not reach the old copy's LevelHolder children.
            currentBack.transform.parent = RootControl.transform;
            GameObject.Destroy(currentBack);
        }

        currentBack = GameObject.Instantiate(ar.Data as UnityEngine.Object, Vector3.zero, Quaternion.identity) as GameObject;
        currentBack.transform.parent = backHolderGui.transform;
        currentBack.transform.localScale = new Vector3(1f, 1f, 1f);
        currentBack.transform.localPosition = new Vector3(0f, 0f, 0f);

        RectTransform rt = currentBack.GetComponent<RectTransform>();
        rt.anchoredPosition = Vector2.zero;
        // Zero offset and zero sizeDelta make the rect exactly its anchor area, so a
        // stretch-anchored background fills the holder.
        rt.sizeDelta = Vector2.zero;

        AttachToTree(currentBack);
        clearFrames();
        frameHolders.Clear();

        for (int i = 0; i < LEVELS_ON_PAGE; i++)
        {
            GuiControl frHolder = backHolderGui.Find("LevelHolder" + i);
            // A background with fewer holders yields fewer frames for its page.
            if (frHolder != null)
            {
                frameHolders.Add(frHolder);
                
                SelectLevelFrame sl = new SelectLevelFrame(formManager, localizationManager, config);
                sl.SetItemFrame(frHolder.Transform);
                sl.Enable();
                int levelId = i + LEVELS_ON_PAGE * idx;
                setFrameData(sl, levelId);
                sl.OnLevelButtonClick += OnLevelClick;
                frames.Add(sl);
            }
        }
    }

    /// <summary>
    /// Compares the zero-based level id with CurrentLevel - 1: lower ids are complete, the equal id
    /// is new or friend locked when CurrentLevel equals MinLevel, and higher ids stay locked. With
    /// CurrentLevel 5, ids 0 to 3 are complete, id 4 is current and 5 upward are locked.
    /// </summary>
    private void setFrameData(SelectLevelFrame fr, int levelId)
    {
        LevelFrameState state = LevelFrameState.LockedLevel;
        int currentLevelId = playerData.CurrentLevel - 1;

        if (levelId < currentLevelId)
            state = LevelFrameState.CompleteLevel;
        else if (levelId == currentLevelId)
        {
            if (playerData.CurrentLevel == playerData.MinLevel)
            {
                state = LevelFrameState.FriendLockLevel;
            }
            else
            {
                state = LevelFrameState.NewLevel;
            }
        }
        fr.SetData(levelId, state);
    }

    public override void Hide()
    {
        base.Hide();
    }

    /// <summary>
    /// Frees the page's frames and removes the subscriptions made in InitControls before
    /// base.Dispose runs.
    /// </summary>
    public override void Dispose()
    {
        clearFrames();
        if (frameHolders != null)
        {
            frameHolders.Clear();
        }

        if (minigameButton != null)
        {
            minigameButton.onClick.RemoveAllListeners();
        }

        if (rouletteButton != null)
        {
            rouletteButton.onClick.RemoveAllListeners();
        }

        if (petNestButton != null)
        {
            petNestButton.onClick.RemoveAllListeners();
        }

        if (discountTimerController != null)
        {
            discountTimerController.OnTimerEnd -= OnTimerEnd;
            discountTimerController = null;
        }

        if (playerData != null)
        {
            playerData.OnFriendsReceived -= playerData_OnFriendsReceived;
            playerData.OnFacebookAuth -= playerData_OnFacebookAuth;
            playerData.OnRemapLogin -= playerData_OnRemapLogin;
            playerData.OnChange -= playerData_OnChange;
        }

        if (RootControl != null)
        {
            RootControl.OnUpdate -= OnUpdate;
        }

        minigameButton = null;
        petNestButton = null;
        config = null;
        rouletteScaleEffect = null;
        base.Dispose();
    }

    public override void OnBackButton()
    {
        // Back asks for confirmation; the yes callback quits the application and no has a null
        // callback.
        formManager.ShowMessageBox(MessageBoxType.TwoButtonsMessage, "lobby_exit_game", "yes_text", "no_text", delegate { Application.Quit(); return; }, null);
        
    }
    #endregion
}
