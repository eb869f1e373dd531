/*
 * Shows the end-of-level result screen: ShowResultLevel applies win or lose styling, takes a
 * snapshot of the player's collected gold, platina, diamonds and keys into prizeCounts, fills one
 * prize frame per count, attaches the pets to podium halos and reports analytics. After a win,
 * OnUpdate runs every frame and drives a small state machine that rolls each prize counter in turn
 * and flies that prize's icon, with pooled firework effects. Show and Reset add and remove the
 * update and move-finish handlers, and Hide returns effects to the pool and disposes the frames.
 * The buttons replay the level by spending energy, or go back to the lobby or the mini game.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

class ResultLevelForm : GuiForm
{
	/// <summary>
	/// Packed 32-bit colour values; each is converted with Utils.HexToColor in SetWinParams or
	/// SetLoseParams.
	/// </summary>
	private const uint COLOR_LOSE_STATE		= 0xff830707;
	private const uint COLOR_WIN_STATE		= 0xff26bc0a;
	private const uint COLOR_WIN_LINE		= 0xfffffdc1;
	private const uint COLOR_LOSE_LINE		= 0xc8200000;
	private const uint COLOR_BACKLIGHT_WIN	= 0xc8fcff13;
	private const uint COLOR_BACKLIGHT_LOSE	= 0xc8d40000;

	private bool				isWin;
	/// <summary>
	/// Snapshot taken in ShowResultLevel in the order gold, platina, diamonds, keys. Its indexes
	/// line up with prizeUniq, resultLevelFramesList and the prizeIndex values set in
	/// SetFlyingState.
	/// </summary>
	private int[]				prizeCounts;

	private Image				treesBackgroundImage;
	private Image				backgroundImage;
	private Image				backlightGradientPanel;
	private Image				podiumLeftImage;
	private Image				podiumRightImage;
	private Image				prizeCollectLeftImage;
	private Image				prizeCollectRightImage;

	private TextMeshProUGUI		titleText;
	private TextMeshProUGUI		reasonText;
	private Button				shareButton;
	private Button				backToMapButton;
	private TextMeshProUGUI		energyCountText;
	private Button				replayButton;
	private GameObject			fireworkEffect;

	private FadeSpriteEffect	backTopMapButtonGlow;
	/// <summary>
	/// Starts at 1 and flips sign on every fade finish, so the glow alternates between hiding and
	/// showing.
	/// </summary>
	private int					backButtonGlowState = 1;

	private GuiControl			effectContainer;
	/// <summary>
	/// Parking spot in local space for pooled firework effects that are not playing.
	/// </summary>
	private Vector3				EFFECT_HIDE_POSITION = new Vector3(3000f, 3000f, 0);

	private GuiControl			prizeFramesPanel;
	private List<ResultLevelFrame> resultLevelFramesList = new List<ResultLevelFrame>();
	private Dictionary<PetType, Image> haloImages = new Dictionary<PetType, Image>();
	/// <summary>
	/// Pool of idle firework instances. Instances that are playing move to usedFireworkEffects and
	/// return here on Reset.
	/// </summary>
	private Stack<GameObject> fireworkEffectFrames = new Stack<GameObject>();
	private List<GameObject> usedFireworkEffects = new List<GameObject>();

	private readonly TutorialManager		tutorialManager;
	private readonly Match3Manager			match3Manager;
	private readonly IResourceManager		resourceManager;
	private readonly GameAnalyticsManager	gameAnalytics;


	private GuiControl						keyStartPosition;
	private GuiControl						diamondFinishPosition;
	private GuiControl						goldFinishPosition;
	private GuiControl						platinaFinishPosition;
	private GuiControl						flyinPrizeContainer;
	private BoardElementFrame				flyingFrame;

	/// <summary>
	/// Target of the current flight. In the Key state it is overwritten with the key frame's icon
	/// position, where the firework then bursts.
	/// </summary>
	private Vector3							flyingFrameFinishPosition = new Vector3();

	/// <summary>
	/// Icon identifiers indexed like prizeCounts: 0 is gold, 1 platina, 2 diamonds, 3 keys.
	/// </summary>
	private readonly string[] prizeUniq = {"money_1", 
	                                       "money_2", 
	                                       "diamond_up", 
	                                       "key_up"};

	private List<Entity> pets;
	private FlyingFrameState state = FlyingFrameState.None;

	private int prizeIndex;
	private const int START_FIREWORK_EFFECT_COUNT = 4;
	private const float TIME_TO_WAIT = 0.5f;
	private const float KEY_MOVE_TIME = 0.3f;
	/// <summary>
	/// Time.time threshold: the flying sequence advances only after this moment has passed.
	/// </summary>
	private float waitTime;

	/// <summary>
	/// Only stores the dependencies; controls are looked up later, when Init runs with the scene
	/// root.
	/// </summary>
	public ResultLevelForm(FormManager formManager, EntityManager entityManager, PlayerPersistentData pData, TutorialManager tutorialManager, Match3Manager match3Manager, GameAnalyticsManager gameAnalytics, IResourceManager resourceManager)
		: base(formManager, entityManager, pData)
	{
		this.tutorialManager = tutorialManager;
		this.gameAnalytics = gameAnalytics;
		this.match3Manager = match3Manager;
		this.resourceManager = resourceManager;
	}

	public override	GuiSceneType	Scene
	{
		get { return GuiSceneType.Lobby; }
	}

	public override	FormType		Type
	{
		get { return FormType.ResultLevelForm; }
	}

	public override String			PrefabName
	{
		get { return "ResultLevelForm"; }
	}

	public override void			Init(GameObject sceneRoot)
	{
		// Leaves the form without any control wiring when the prefab root failed to load, so
		// InitControls never runs against a null RootControl.
		base.Init(sceneRoot);

		if (Root == null || RootControl == null)
			return;

		InitControls();
	}

	public void InitControls()
	{
		// Every control is looked up by child name; a missing child leaves its field null.
		GuiControl titleTextControl = RootControl.Find("TitleText");
		if (titleTextControl != null)
			titleText = titleTextControl.GetComponent<TextMeshProUGUI>();

		GuiControl reasonTextControl = RootControl.Find("reasonText");
		if (reasonTextControl != null)
			reasonText = reasonTextControl.GetComponent<TextMeshProUGUI>();

		GuiControl shareButtonControl = RootControl.Find("ShareButton");
		if (shareButtonControl != null) {
			shareButton = shareButtonControl.GetComponent<Button>();
			shareButton.onClick.AddListener(ShareButtonClick);
		}

		GuiControl replayButtonControl = RootControl.Find("ReplayButton");
		if (replayButtonControl != null)
		{
			replayButton = replayButtonControl.GetComponent<Button>();
			replayButton.onClick.AddListener(ReplayButtonClick);

			// The energy price label is a child of the replay button, not of the root.
			GuiControl countEnergyControl	= replayButtonControl.Find("energyCountText");

			if (countEnergyControl != null) {
				energyCountText = countEnergyControl.GetComponent<TextMeshProUGUI>();
			}
		}

		GuiControl backToMapButtonControl = RootControl.Find("BackToMapButton");
		if (backToMapButtonControl != null) {
			backToMapButton = backToMapButtonControl.GetComponent<Button>();
			backToMapButton.onClick.AddListener(OnBackButton);
		}

		// Lookup runs on the back button's control, so the glow image must be its child.
		GuiControl backTopMapButtonGlowControl = backToMapButtonControl.Find("highlightImage");
		if (backTopMapButtonGlowControl != null) {
			backTopMapButtonGlow = backTopMapButtonGlowControl.GetComponent<FadeSpriteEffect>();
			backTopMapButtonGlow.OnFadeFinish += OnBackButtonFadeFinish;
			// Starts hidden; EnableBackButtonHighlight turns it on and starts the fade loop.
			backTopMapButtonGlow.gameObject.SetActive(false);
		}
			
		GuiControl backgroundImageControl = RootControl.Find("Background");
		if (backgroundImageControl != null)
			backgroundImage = backgroundImageControl.GetComponent<Image>();

		GuiControl backlightGradientPanelControl = RootControl.Find("BacklightGradientPanel");
		if (backlightGradientPanelControl != null)
			backlightGradientPanel = backlightGradientPanelControl.GetComponent<Image>();

		GuiControl podiumLeftImageControl = RootControl.Find("podiumLeftImage");
		if (podiumLeftImageControl != null)
			podiumLeftImage = podiumLeftImageControl.GetComponent<Image>();

		GuiControl podiumRightImageControl = RootControl.Find("podiumRightImage");
		if (podiumRightImageControl != null)
			podiumRightImage = podiumRightImageControl.GetComponent<Image>();

		GuiControl prizeCollectLeftImageControl = RootControl.Find("prizeCollectLeftImage");
		if (prizeCollectLeftImageControl != null)
			prizeCollectLeftImage = prizeCollectLeftImageControl.GetComponent<Image>();

		GuiControl prizeCollectRightImageControl = RootControl.Find("prizeCollectRightImage");
		if (prizeCollectRightImageControl != null)
			prizeCollectRightImage = prizeCollectRightImageControl.GetComponent<Image>();

		GuiControl podium = RootControl.Find("Podium");
		if (podium != null) {
			// Maps children halo0..halo4 to PetType values 1..5; for example halo2 becomes the
			// halo for (PetType)3. ShowResultLevel later looks pets up by this key.
			for (int i = 0; i < 5; i++) {
				GuiControl haloGui = podium.Find("halo"+i);
				if (haloGui != null) {
					Image haloImage = haloGui.GetComponent<Image>();
					haloImages.Add((PetType)(i+1), haloImage);
				}
			}
		}

		GuiControl treesBackgroundControl = RootControl.Find("TreesBackground");
		if (treesBackgroundControl != null && formManager != null) {
			treesBackgroundImage = treesBackgroundControl.GetComponent<Image>();
			treesBackgroundImage.sprite = formManager.GetBigItemIcon("petsgarden_back");
		}

		if (resourceManager != null) {
			// Pre-warms the firework pool with START_FIREWORK_EFFECT_COUNT instances once the
			// prefab is loaded.
			fireworkEffect = Resources.Load("fx/fireworks") as GameObject;
			OnFireworkEffectReady(this, EventArgs.Empty);
		}

		prizeFramesPanel = RootControl.Find("PrizePanel");

		effectContainer = RootControl.Find("EffectContainer");
		keyStartPosition = RootControl.Find("KeyStartPosition");
		diamondFinishPosition = RootControl.Find("diamond");
		goldFinishPosition = RootControl.Find("gold");
		platinaFinishPosition = RootControl.Find("platina");
		flyinPrizeContainer = RootControl.Find("FlyingPrizeContainer");

		// One shared frame is reused for every prize flight; it is enabled per flight and disabled
		// in FlyingFrameMoveFinish.
		flyingFrame = new BoardElementFrame(formManager, match3Manager, null);
		flyingFrame.SetItemFrame(flyinPrizeContainer.transform);
		if (flyingFrame != null) {
			flyingFrame.OnFrameMoveFinish += FlyingFrameMoveFinish;
		}

		// Init adds the first subscription; Show removes it and adds it again, so only one stays
		// active.
		RootControl.OnUpdate +=	new EventHandler(OnUpdate);
	}

	private void OnUpdate(object sender, EventArgs e) {
		// Runs every frame, but it only advances once the wait has passed, and only after a win.
		if (waitTime < Time.time && isWin)
			SetFlyingState();
	}

	private void FlyingFrameMoveFinish(object sender, EventArgs e)
	{
		// Called when a flight ends: it clears and hides the shared frame. Only the key flight
		// bursts a firework at its end; the other prizes burst at their start.
		flyingFrame.Data = null;
		flyingFrame.Disable();

		if ( state == FlyingFrameState.Key) {
			SetFireworkEffectFromStack(flyingFrameFinishPosition);
		}

	}

	private void SetFlyingState()
	{
		// Advances one prize per call: None→Gold(0)→Platina(1)→Diamond(2)→Key(3)→Stop(-1). Stop
		// has no case, so once it is reached each later call leaves prizeIndex at -1 and
		// PlayFlyFrameAnimation does nothing.
		switch (state)
		{
		case FlyingFrameState.None:
			state = FlyingFrameState.Gold;
			flyingFrameFinishPosition = goldFinishPosition.transform.localPosition;
			prizeIndex = 0;
			break;

		case FlyingFrameState.Gold:
			state = FlyingFrameState.Platina;
			prizeIndex = 1;
			flyingFrameFinishPosition = platinaFinishPosition.transform.localPosition;
			break;

		case FlyingFrameState.Platina:
			state = FlyingFrameState.Diamond;
			prizeIndex = 2;
			flyingFrameFinishPosition = diamondFinishPosition.transform.localPosition;
			break;

		case FlyingFrameState.Diamond:
			state = FlyingFrameState.Key;
			prizeIndex = 3;
			flyingFrameFinishPosition = keyStartPosition.transform.localPosition;
			break;

		case FlyingFrameState.Key:
			state = FlyingFrameState.Stop;
			prizeIndex = -1;
			break;
		}

		PlayFlyFrameAnimation();
	}

	private void PlayFlyFrameAnimation() {
		// A zero count skips the animation without pushing waitTime forward. OnUpdate then moves
		// on to the next prize on the very next frame, so empty prizes cost no delay.
		if ( prizeIndex != -1 && prizeCounts[prizeIndex] != 0 && state != FlyingFrameState.None)
		{
			// Passes 1 when exactly one item was collected and 0 otherwise; for example, a count
			// of 1 gives 1 and a count of 7 gives 0.
			int isOne = prizeCounts[prizeIndex] == 1 ? 1 : 0;

			resultLevelFramesList[prizeIndex].RollTheText(isOne, prizeCounts[prizeIndex]);

			// Schedules the next prize TIME_TO_WAIT seconds after this one starts.
			waitTime = Time.time + TIME_TO_WAIT;

			flyingFrame.Enable();

			Vector3 stPos = resultLevelFramesList[prizeIndex].GetIconScreenPosition();

			flyingFrame.SetAnyIcon(prizeUniq[prizeIndex]);
			flyingFrame.SetScreenPosition(stPos);

			// Gold, platina and diamonds burst a firework at their frame and fly up to their
			// finish position. The key runs the other way: it moves from keyStartPosition into its
			// own frame over KEY_MOVE_TIME, and the burst follows in FlyingFrameMoveFinish.
			if ( state != FlyingFrameState.Key) {
				SetFireworkEffectFromStack(stPos);
				flyingFrame.FlyUpAward(flyingFrameFinishPosition);
			} else {
				flyingFrameFinishPosition = stPos;
				flyingFrame.SetScreenPosition(keyStartPosition.transform.localPosition);
				flyingFrame.MoveToPostion(stPos, KEY_MOVE_TIME);
			}
		}
	}

	private void ShareButtonClick() {
		if (formManager == null)
			return;

		formManager.PlaySound("click");
	}

	private void ReplayButtonClick() {
		if (playerData != null && match3Manager != null) {
			// Spends energy only when there is enough. For example, with Energy 5 and a price of
			// 3, 3 is removed and the level restarts; with Energy 2 the buy-energy form opens
			// instead.
			if (playerData.Energy >= match3Manager.boardData.EnergyPrice) {
				playerData.RemoveEnergy(match3Manager.boardData.EnergyPrice);
				formManager.StartLevel(true);
			} else {
				formManager.ShowForm(FormType.BuyEnergyForm);
			}
		}
	}

	public override void OnBackButton() {
		formManager.PlaySound("click");
		pets = null;

		// A win with any collected keys goes to the mini game. ShowResultLevel may already have
		// added bonus keys, which can make this branch true.
		if (isWin && playerData.GameResultData.collectedKeys > 0) {
			formManager.LoadLobbyMimiGame();
		} else {
			formManager.LoadLobby();
		}
	}

	/// <summary>
	/// Reuses existing frames by index and creates new ones only when the list is shorter than the
	/// prize count array. On a win each frame starts at 0, and the real count arrives later through
	/// RollTheText; on a loss the count is shown at once.
	/// </summary>
	private void AddPrizeFrames(bool isWin, int[] prizeCount) {
		if (prizeFramesPanel != null && formManager != null) {
			for (int i= 0; i < prizeCount.Length; i++) {
				int prizeCountLocal = isWin ? 0 : prizeCounts[i];

				if (i < resultLevelFramesList.Count) {
					resultLevelFramesList[i].SetData(prizeUniq[i], prizeCountLocal, isWin);
					resultLevelFramesList[i].Enable();
				}
				else {
					ResultLevelFrame resultFrame = new ResultLevelFrame(formManager);
					resultFrame.SetItemFrame(prizeFramesPanel.Transform);
					resultFrame.SetData(prizeUniq[i], prizeCountLocal, isWin);
					resultFrame.Enable();
					resultLevelFramesList.Add(resultFrame);
				}
			}
		}
	}

	public void ShowResultLevel(bool isWin, List<Entity> pets, int levelId, int fallenMoves, int holdenMoves, int additionalMoves, DateTime startLevelTime) {
		this.isWin = isWin;
		if (isWin)
			SetWinParams();
		else SetLoseParams();

		// Bonus keys apply only when the won level is the current one. Level 5 adds 1, levels 7
		// and above add 3, and every other level adds nothing. They are added before the snapshot
		// below, so the key frame includes them.
		if ( isWin && levelId == playerData.CurrentLevel)
		{
			if (levelId == 5) {
				playerData.GameResultData.collectedKeys++; // сразу ключик добавляем
			} else if ( levelId > 6) {
				playerData.GameResultData.collectedKeys += 3; // кристалики с уровней.
			}
		}

		prizeCounts = new int[]{playerData.GameResultData.collectedGold,
			playerData.GameResultData.collectedPlatina,
			playerData.GameResultData.collectedDiamonds,
			playerData.GameResultData.collectedKeys};

		AddPrizeFrames(isWin, prizeCounts);

		this.pets = pets;

		for ( int i = 0; i < pets.Count; i++) {
			// The pets' current behaviour is cast to PetBehaviour, and its PetType must match a
			// halo built in InitControls. The dictionary indexer throws KeyNotFoundException for a
			// type with no halo.
			PetBehaviour behaviour = pets[i].CurrentBehaviour() as PetBehaviour;

			if (isWin)
				behaviour.Win();
			else behaviour.Show();

			GameObject haloObject = haloImages[behaviour.PetData.PetType].gameObject;
			GuiControl haloGui = haloObject.GetComponent<GuiControl>();
			GuiControl petControl = haloGui.Find("petHolder");
			// Moves the pet under its halo's petHolder child so it sits on the podium.
			pets[i].AttachToTransform(petControl.transform);
		}

		if (isWin) {
			bool incrementLevel = (levelId == playerData.CurrentLevel);
			// Runs after prizeCounts was captured, so the prize frames show the counts from before
			// this call.
			playerData.ReciveGameResult(incrementLevel);

			if (incrementLevel) {
				Dictionary<string, int> userParams = new Dictionary<string, int>()
				{
					{"diamonds", playerData.GameResultData.collectedDiamonds},
					{"gold", playerData.GameResultData.collectedGold},
					{"platina", playerData.GameResultData.collectedPlatina},
					{"keys", playerData.GameResultData.collectedKeys},
					{"energy", playerData.Energy}
				};

				gameAnalytics.UserLevelUpSend(levelId, userParams);
			}
		}

		DateTime endLevelTime = DateTime.Now;
		TimeSpan timeSpan = endLevelTime - startLevelTime;
		// Truncated toward zero; for example, a level that lasted 93.8 seconds reports 93.
		int seconds = (int)timeSpan.TotalSeconds;


		LevelCompleteData	data = new LevelCompleteData()
		{
			LevelId = levelId,
			Success = isWin,
			Time = seconds,
			RemainingMoves = holdenMoves,
			AddMoves = additionalMoves
		};
		gameAnalytics.CustomEventSend(data);

		if (tutorialManager != null)
			ActivateTutorial(tutorialManager.GetCurrentState());
	}

	private void	SetWinParams()
	{
		titleText.text = localizationManager.Translate("win_round");
		backgroundImage.color = Utils.HexToColor(COLOR_WIN_STATE);
		backlightGradientPanel.color = Utils.HexToColor(COLOR_BACKLIGHT_WIN);
		podiumLeftImage.color = Utils.HexToColor(COLOR_WIN_LINE);
		podiumRightImage.color = Utils.HexToColor(COLOR_WIN_LINE);
		prizeCollectLeftImage.color = Utils.HexToColor(COLOR_WIN_LINE);
		prizeCollectRightImage.color = Utils.HexToColor(COLOR_WIN_LINE);
		replayButton.gameObject.SetActive(false);
		reasonText.text = string.Empty;

		foreach (KeyValuePair<PetType, Image> pair in haloImages)
		{
			pair.Value.color = Utils.HexToColor(COLOR_WIN_LINE);
		}
	}

	private void	SetLoseParams()
	{
		titleText.text = localizationManager.Translate("lose_round");
		backgroundImage.color = Utils.HexToColor(COLOR_LOSE_STATE);
		backlightGradientPanel.color =Utils.HexToColor(COLOR_BACKLIGHT_LOSE);
		podiumLeftImage.color = Utils.HexToColor(COLOR_LOSE_LINE);
		podiumRightImage.color = Utils.HexToColor(COLOR_LOSE_LINE);
		prizeCollectLeftImage.color = Utils.HexToColor(COLOR_LOSE_LINE);
		prizeCollectRightImage.color = Utils.HexToColor(COLOR_LOSE_LINE);
		replayButton.gameObject.SetActive(true);
		reasonText.text = localizationManager.Translate("reason_end_move");
 		formManager.MusicController.PlayLooseTheme();
		if (match3Manager != null)
			energyCountText.text = match3Manager.boardData.EnergyPrice.ToString();

		foreach (KeyValuePair<PetType, Image> pair in haloImages)
		{
			pair.Value.color = Utils.HexToColor(COLOR_LOSE_LINE);
		}
	}

	/// <summary>
	/// Opens the tutorial form only on level 2 in the GoToMap state. The back button glow is on
	/// while CurrentLevel is below 4; for example, it is on at 3 and off at 4.
	/// </summary>
	public override void ActivateTutorial(TutorialState tutorialState) {
		if (playerData == null || formManager == null)
			return;

		if (playerData.CurrentLevel == 2 && tutorialState == TutorialState.GoToMap) {
			formManager.ActivateTutorialOnForm(FormType.TutorialForm);
		}

		EnableBackButtonHighlight(playerData.CurrentLevel < 4);
	}

	private void EnableBackButtonHighlight(bool enable) {
		if (backTopMapButtonGlow == null || backToMapButton == null)
			return;

		if (enable) {
			if (!backTopMapButtonGlow.gameObject.activeSelf) {
				backTopMapButtonGlow.gameObject.SetActive(true);
			}
			// Calls the fade handler directly to start the loop. Each later fade finish calls it
			// again through OnFadeFinish.
			OnBackButtonFadeFinish(this, EventArgs.Empty);
			Canvas canvas = backToMapButton.GetComponent<Canvas>();
			if (canvas == null) {
				// Added once, guarded by the GetComponent check. The override canvas draws the
				// button at sorting order 20 above lower-ordered canvases, and its own
				// GraphicRaycaster keeps the button clickable.
				Canvas backButtonCanvas = backToMapButton.gameObject.AddComponent<Canvas>();
				backButtonCanvas.overrideSorting = true;
				backButtonCanvas.sortingOrder = 20;
				backToMapButton.gameObject.AddComponent<GraphicRaycaster>();
			}
		} else {
			if (backTopMapButtonGlow.gameObject.activeSelf) {
				backTopMapButtonGlow.gameObject.SetActive(false);
			}
		}
	}

	private void OnBackButtonFadeFinish(object sedner, EventArgs e) {
		// With the starting value 1, the first call hides (isShow false) and sets the state to -1,
		// the next call shows, and so on. Each fade takes 0.7 seconds.
		bool isShow = backButtonGlowState < 0;
		backTopMapButtonGlow.AlphaShow(isShow, 0.7f);
		backButtonGlowState *= -1;
	}

	private void Reset() {
		// Returns the flying sequence to its start so that the next Show replays it from gold.
		state = FlyingFrameState.None;
		HideAllFireworkEffectsToStack();
		flyingFrame.OnFrameMoveFinish -= FlyingFrameMoveFinish;
		// Removing a new delegate works because delegates compare equal when target and method
		// match.
		RootControl.OnUpdate -= new EventHandler(OnUpdate);
		prizeIndex = -1;
		flyingFrameFinishPosition = Vector3.zero;
		flyingFrame.Disable();
		waitTime = 0;
	}

	public override void Show()
	{
		// Removing before adding keeps exactly one subscription of each handler, however many
		// times Show runs.
		flyingFrame.OnFrameMoveFinish -= FlyingFrameMoveFinish;
		flyingFrame.OnFrameMoveFinish += FlyingFrameMoveFinish;
		RootControl.OnUpdate -= new EventHandler(OnUpdate);
		RootControl.OnUpdate +=	new EventHandler(OnUpdate);
		// Delays the first prize flight by TIME_TO_WAIT after the form appears.
		waitTime = Time.time + TIME_TO_WAIT;
		base.Show();
	}

	public override void Hide()
	{
		// Reset comes first, which stops the update loop and returns the effects before the frames
		// are disposed.
		Reset();
		clearPrizes();
		base.Hide();
	}

	private void clearPrizes() {
		if (resultLevelFramesList != null) {
			for (int i = 0; i < resultLevelFramesList.Count; i++) {
				// Disposes every frame and then empties the list, so AddPrizeFrames builds fresh
				// frames on the next show.
				resultLevelFramesList[i].Dispose();
			}
			resultLevelFramesList.Clear();
		}
	}

	private void OnFireworkEffectReady(object sender, EventArgs e) {
		if (fireworkEffect != null) {
			AddFireworkEffects();
		}
	}

	private void AddFireworkEffects() {
		if (effectContainer != null) {
			for (int i = 0; i < START_FIREWORK_EFFECT_COUNT; i++) {
				AddOneFireworkEffect();
			}
		}
	}

	/// <summary>
	/// Takes an idle effect from the pool, places it at the given position with z set to -10,
	/// activates it and plays every particle system, inactive children included. When the pool is
	/// empty, it adds one instance and retries.
	/// </summary>
	private void SetFireworkEffectFromStack(Vector3 screenPos) {
		if (fireworkEffectFrames.Count > 0) {
			GameObject fireWork = fireworkEffectFrames.Pop();
			fireWork.transform.localPosition = new Vector3(screenPos.x, screenPos.y, -10);

			if (!fireWork.gameObject.activeSelf)
				fireWork.gameObject.SetActive(true);
			
			ParticleSystem[] particleSystems = fireWork.GetComponentsInChildren<ParticleSystem>(true);
			if (particleSystems != null) {
				for (int i = 0; i < particleSystems.Length; i++) {
					particleSystems[i].Play();
				}
			}
			usedFireworkEffects.Add(fireWork);
			formManager.PlaySound("open_box");
		} else {
			AddOneFireworkEffect();
			SetFireworkEffectFromStack(screenPos);
		}
	}

	public void AddOneFireworkEffect() {
		// The new instance is set to the UI layer, deactivated, parented under effectContainer,
		// scaled by 120 on each axis and parked at EFFECT_HIDE_POSITION before it joins the pool.
		GameObject fireWork = UnityEngine.Object.Instantiate(fireworkEffect, Vector3.zero, Quaternion.identity) as GameObject;
		Utils3D.SetLayerRecursively(fireWork, LayerMask.NameToLayer("UI"));

		if (fireWork != null) {
			fireWork.gameObject.SetActive(false);
			fireWork.transform.parent = effectContainer.transform;
			fireWork.transform.localScale = new Vector3(120,120,120);
			fireWork.transform.localPosition = EFFECT_HIDE_POSITION;
			fireworkEffectFrames.Push(fireWork);
		}
	}

	private void HideFireworkEffectToStack(GameObject effect) {
		if (effect != null) {
			// Returns a single effect by moving it to the parking spot; it stays active.
			effect.transform.localPosition = EFFECT_HIDE_POSITION;
			fireworkEffectFrames.Push(effect);
			usedFireworkEffects.Remove(effect);
		} else {
			Sos.Debug("ERROR Try delete FIREWORK EFFECT, but it's NULL");
		}
	}

	private void HideAllFireworkEffectsToStack() {
		// Returns every playing effect to the pool, then empties the used list so that no effect
		// is recorded as both idle and used.
		for (int i = 0; i < usedFireworkEffects.Count; i++) {
			if (usedFireworkEffects[i] != null) {
				usedFireworkEffects[i].transform.localPosition = EFFECT_HIDE_POSITION;
				fireworkEffectFrames.Push(usedFireworkEffects[i]);
			} else {
				Sos.Debug("ERROR Try delete EXPLODE FRAME, but it's NULL");
			}
		}
		usedFireworkEffects.Clear();
	}

	public override void	Dispose()
	{

		// Disposes the frames, detaches the listeners and releases every control reference before
		// the base dispose.
		clearPrizes();

		if (shareButton != null) {
			shareButton.onClick.RemoveAllListeners();
		}

		if (backToMapButton != null) {
			backToMapButton.onClick.RemoveAllListeners();
		}

		if (backTopMapButtonGlow != null) {
			backTopMapButtonGlow.OnFadeFinish -= OnBackButtonFadeFinish;
		}

		if (resultLevelFramesList != null) {
			for (int i = 0; i < resultLevelFramesList.Count; i++) {
				resultLevelFramesList[i] = null;
			}
			resultLevelFramesList.Clear();
		}


		prizeCounts = null;
		shareButton = null;
		backToMapButton = null;
		prizeFramesPanel = null;
		backTopMapButtonGlow = null;
		treesBackgroundImage = null;
		backgroundImage = null;
		backlightGradientPanel= null;
		podiumLeftImage= null;
		podiumRightImage= null;
		prizeCollectLeftImage = null;
		prizeCollectRightImage= null;
		titleText= null;
		reasonText= null;
		energyCountText = null;
		replayButton = null;
		fireworkEffect= null;
		backTopMapButtonGlow= null;
		effectContainer = null;
		prizeFramesPanel = null;
		keyStartPosition = null;
		diamondFinishPosition = null;
		goldFinishPosition = null;
		platinaFinishPosition = null;
		flyinPrizeContainer = null;

		base.Dispose();
	}
}
