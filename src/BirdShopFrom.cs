/*
 * Lobby shop that lays the five pet colours side by side in a horizontal scroll view, one page per
 * colour. Show builds one switch button and one nest grid per colour, then fills three nest frames
 * per colour from player data, resets the view to the green page and subscribes to player-data
 * changes so those frames refresh. After a drag ends, each frame's update snaps the view to the
 * next page in the drag direction and tints the gradients to that colour. Switch-button and
 * upgrade clicks also drive a tutorial around the first yellow pet.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.UI;
using TMPro;

internal class BirdShopFrom : GuiForm
{
	/// <summary>
	/// Each frame moves by (target − start) × 3 × deltaTime, with start fixed for the whole move,
	/// so any snap is linear and takes about 1/3 s. From 0 to 0.5 at deltaTime 0.02, each step is
	/// 0.03, so it takes about 17 frames.
	/// </summary>
	private const float SCROLL_MOVING_SPEED = 3.0f;
	/// <summary>
	/// Normalized scroll positions of the five pages, 0.25 apart; GetPositionByPetType × 0.25
	/// yields the same values.
	/// </summary>
	private const float GREEN_SCROLL_POSITION = 0.0f;
	private const float YELLOW_SCROLL_POSITION = 0.25f;
	private const float RED_SCROLL_POSITION = 0.5f;
	private const float PURPLE_SCROLL_POSITION = 0.75f;
	private const float BLUE_SCROLL_POSITION = 1.0f;
	/// <summary>
	/// Minimum drag away from the last snapped page before a snap is triggered; smaller drags leave
	/// the view where it is.
	/// </summary>
	private const float VALUE_FOR_SHIFT = 0.05f;
	/// <summary>
	/// State and backlight colour pairs per pet colour, all passed through Utils.HexToColor.
	/// </summary>
	private const uint GREEN_STATE_COLOR = 0xff00a309;
	private const uint GREEN_BACKLIGHT_COLOR = 0xff2aff00;
	private const uint YELLOW_STATE_COLOR = 0xffff9900;
	private const uint YELLOW_BACKLIGHT_COLOR = 0xfffdff00;
	private const uint RED_STATE_COLOR = 0xffff8e00;
	private const uint RED_BACKLIGHT_COLOR = 0xffff3a00;
	private const uint PURPLE_STATE_COLOR = 0xffff00f8;
	private const uint PURPLE_BACKLIGHT_COLOR = 0xffff00d8;
	private const uint BLUE_STATE_COLOR = 0xff00caff;
	private const uint BLUE_BACKLIGHT_COLOR = 0xff0037ff;
	private const int DISPLAY_HEIGHT_DEFAULT = 2048;
	private const int HEIGHT_FRAME_IPAD = 1520;
	private const int WIDTH_FRAME_IPAD = 1530;
	private const int WIDTH_DEFAULT_DELTA = 500;
	private const int WIDTH_DEFAULT_SPACE = 260;
	private const float ASPECT_IDEAL = 0.75f; //iPad4 as sample of aspect

	private Image stateGradient;
	private Image backlightGradientTop;
	private Image backlightGradientBottom;
	private ScrollRect scrollView;
	private Button backToMapButton;
	private GuiControl nestGridContainer;
	private GridLayoutGroup fruitButtonPanel;

	private readonly Match3Manager match3Manager;
	private readonly TutorialManager tutorialManager;
	/// <summary>
	/// Keyed by pet colour; a key being present is what stops AddFruitButtonFrame from building
	/// that colour again on a later Show.
	/// </summary>
	private readonly Dictionary<PetType, NestGridFrame> nestGridFrameList = new Dictionary<PetType, NestGridFrame>();
	/// <summary>
	/// Filled in page order 0–4, so EnableBirdSwitchhighlight can index it by page position.
	/// </summary>
	private readonly List<SwitchBirdFrame> switchBirdFrameList = new List<SwitchBirdFrame>();
	/// <summary>
	/// Holds 15 frames in colour-major order (colour 0..4, then subtype 1..3), and AddNestFrames
	/// reuses them by that same order.
	/// </summary>
	private readonly List<NestFrame> nestFrameList = new List<NestFrame>();
	/// <summary>
	/// Start of the current snap; it stays fixed during the move and sets the constant step size.
	/// </summary>
	private float currentScrollPosition;
	/// <summary>
	/// Target page of the current snap.
	/// </summary>
	private float nextScrollPosition;
	private float shiftScroll;
	/// <summary>
	/// True while a snap is easing; drag detection is off for that time.
	/// </summary>
	private bool moveScroll;
	/// <summary>
	/// Last page snapped to, used as the reference point for measuring a drag.
	/// </summary>
	private float prevPosition;



	public BirdShopFrom(FormManager formManager, EntityManager entityManager, PlayerPersistentData playerData, Match3Manager match3Manager, LocalizationManager localizationManager, TutorialManager tutorialManager) :
		base(formManager, entityManager, playerData)
	{
		this.match3Manager = match3Manager;
		this.localizationManager = localizationManager;
		this.tutorialManager = tutorialManager;
	}

	/// <summary>
	/// Raised while the form is shown; because the frames already exist, this only refreshes their
	/// data.
	/// </summary>
	private void playerData_OnChange(object sender, System.EventArgs e)

	{
		AddNestFrames();
	}

	public override GuiSceneType Scene
	{
		get { return GuiSceneType.Lobby; }
	}

	public override FormType Type
	{
		get { return FormType.BirdShopForm; }
	}
	

	public override string PrefabName
	{
		get { return "BirdShopForm"; }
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

	public void InitControls()
	{
		GuiControl stateGradientControl = RootControl.Find("StateGradient");
		if (stateGradientControl != null)
		{
			stateGradient = stateGradientControl.GetComponent<Image>();
		}

		GuiControl backlightGradientTopControl = RootControl.Find("BacklightGradientTop");
		if (backlightGradientTopControl != null)
		{
			backlightGradientTop = backlightGradientTopControl.GetComponent<Image>();
		}

		GuiControl backlightGradientBottomControl = RootControl.Find("BacklightGradientBottom");
		if (backlightGradientBottomControl != null)
		{
			backlightGradientBottom = backlightGradientBottomControl.GetComponent<Image>();
		}

		GuiControl backToMapButtonControl = RootControl.Find("BackToMapButton");
		if (backToMapButtonControl != null)
		{
			backToMapButton = backToMapButtonControl.GetComponent<Button>();
			backToMapButton.onClick.AddListener(OnBackButton);
		}

		GuiControl buttonPanelControl = RootControl.Find("ButtonPanel");
		if (buttonPanelControl != null)
		{
			fruitButtonPanel = buttonPanelControl.GetComponent<GridLayoutGroup>();
		}

		GuiControl scrollViewControl = RootControl.Find("ScrollView");
		if (scrollViewControl != null)
		{
			scrollView = scrollViewControl.GetComponent<ScrollRect>();
		}

		nestGridContainer = RootControl.Find("Panel");

		// For 1920×1080: 1530 / 0.75 × 1.778 ≈ 3626 per page; the container is made five pages
		// wide.
		int cell_width = getSideWidth(WIDTH_FRAME_IPAD);
		RectTransform rt = nestGridContainer.transform as RectTransform;
		if (rt != null)
		{
			rt.sizeDelta = new Vector2(cell_width * 5, HEIGHT_FRAME_IPAD); // width of 5 panels
		}

		GridLayoutGroup grid = nestGridContainer.GetComponent<GridLayoutGroup>();
		if (grid != null)
		{
			grid.cellSize = new Vector2(cell_width, HEIGHT_FRAME_IPAD);
		}

		// Hooks the per-frame snapping and easing logic in RootControlUpdate.
		RootControl.OnUpdate += RootControlUpdate;
	}

	/// <summary>
	/// Scales a reference width by the screen aspect ratio over 0.75 and truncates; on a 4:3 screen
	/// the input comes back unchanged.
	/// </summary>
	private int getSideWidth(int widthSize)
	{
		float prop = (float)Screen.width / (float)Screen.height;
		float width = widthSize / ASPECT_IDEAL * prop;

		return (int)width;
	}

	private float getScaleNest()
	{
		// The same aspect-ratio factor as getSideWidth, without the reference width; it is 1.0 on
		// a 4:3 screen.
		return (float)Screen.width / (float)Screen.height / ASPECT_IDEAL;
	}

	private void AddNestFrames()
	{
		List<PetData> pets = playerData.GetAllAvailablePets();
		// Frames are created only while the list is empty; later calls walk the same loops, so idx
		// lines up with the creation order.
		bool firstTime = (nestFrameList.Count == 0);
		int idx = 0;
		float scale = getScaleNest();

		for (int i = 0; i < 5; i++)
		{
			PetType color = GetPetTypeByPosition(i);

			for (int count = 0; count < 3; count++)
			{
				NestFrame nestFrame = null;

				if (firstTime)
				{
					nestFrame = new NestFrame(formManager, match3Manager, localizationManager);
					// Each frame is parented under its colour's grid, so AddFruitButtonFrame must
					// have run first, as it does in Show.
					nestFrame.SetItemFrame(nestGridFrameList[color].GetRootControl().transform);
					nestFrameList.Add(nestFrame);
					nestFrame.OnPetUpgradeClick += OnPetUpgradeClick;
					nestFrame.OnPetInfoClick += OnPetInfoClick;
					nestFrame.setScale(scale);
					nestFrame.Enable();
				}
				else
				{
					nestFrame = nestFrameList[idx++];
				}

				// Subtypes are 1..3; a pet the player lacks gets a placeholder with grade 1 that
				// is not active.
				PetData petData = pets.Find(p => { return (p.PetType == color && p.PetSubType == (count + 1)); });

				if (petData == null)
				{
					nestFrame.SetData(null, color, count + 1, 1, false, string.Empty);
				}
				else
				{
					// Active means this PetData appears among the values of the active-pets
					// dictionary, using that dictionary's value equality.
					bool isActive = playerData.GetActivePets().ContainsValue(petData);
					nestFrame.SetData(petData, petData.PetType, petData.PetSubType, petData.PetGrade, isActive, string.Empty);
				}
			}
		}
	}

	private void AddFruitButtonFrame()
	{
		if (formManager != null)
		{
			for (int i = 0; i < 5; i++)
			{
				PetType petType = GetPetTypeByPosition(i);

				// Colours built on an earlier Show are skipped, so repeated Show calls add no
				// duplicate buttons or grids.
				if (nestGridFrameList.ContainsKey(petType))
				{
					continue;
				}

				SwitchBirdFrame frame = new SwitchBirdFrame(formManager, match3Manager);
				frame.SetItemFrame(fruitButtonPanel.transform);
				frame.SetData(petType);
				frame.OnFruitButtonClick += OnFruitButtonClick;
				switchBirdFrameList.Add(frame);

				NestGridFrame girdFrame = new NestGridFrame(formManager);
				girdFrame.SetItemFrame(nestGridContainer.transform);
				// Cell width and spacing come from reference values 500 and 260, scaled by the
				// screen aspect ratio.
				girdFrame.SetWidthCellAndSpacing(getSideWidth(WIDTH_DEFAULT_DELTA), getSideWidth(WIDTH_DEFAULT_SPACE));
				girdFrame.Enable();

				nestGridFrameList.Add(petType, girdFrame);
			}

			// Enables every switch button on each call, including ones built on earlier Show
			// calls.
			for (int i = 0; i < switchBirdFrameList.Count; i++)
			{
				switchBirdFrameList[i].Enable();
			}
		}
	}

	private void OnFruitButtonClick(PetType petType)
	{
		moveScroll = true;
		currentScrollPosition = scrollView.horizontalNormalizedPosition;
		// The target is the page index × 0.25; for example, Red → 2 × 0.25 = 0.5. prevPosition
		// moves too, so drag detection measures from the new page.
		nextScrollPosition = YELLOW_SCROLL_POSITION * GetPositionByPetType(petType);
		prevPosition = nextScrollPosition;
		SetColorByPetType(petType);
		// The tutorial advances whatever colour was clicked.
		UpdateTutorialState();
	}

	private void SetScreenPositionByTouch(float shiftValue)
	{
		// Used by swipe snapping; it records the page as the new drag reference and starts the
		// easing.
		nextScrollPosition = prevPosition = shiftValue;
		currentScrollPosition = scrollView.horizontalNormalizedPosition;
		moveScroll = true;
	}

	private void SetColorByPetType(PetType petType)
	{
		switch (petType)
		{
			case PetType.Green:
				stateGradient.color = Utils.HexToColor(GREEN_STATE_COLOR);
				backlightGradientTop.color = Utils.HexToColor(GREEN_BACKLIGHT_COLOR);
				backlightGradientBottom.color = Utils.HexToColor(GREEN_BACKLIGHT_COLOR);
				break;
			case PetType.Yellow:
				stateGradient.color = Utils.HexToColor(YELLOW_STATE_COLOR);
				backlightGradientTop.color = Utils.HexToColor(YELLOW_BACKLIGHT_COLOR);
				backlightGradientBottom.color = Utils.HexToColor(YELLOW_BACKLIGHT_COLOR);
				break;
			case PetType.Red:
				stateGradient.color = Utils.HexToColor(RED_STATE_COLOR);
				backlightGradientTop.color = Utils.HexToColor(RED_BACKLIGHT_COLOR);
				backlightGradientBottom.color = Utils.HexToColor(RED_BACKLIGHT_COLOR);
				break;
			case PetType.Purple:
				stateGradient.color = Utils.HexToColor(PURPLE_STATE_COLOR);
				backlightGradientTop.color = Utils.HexToColor(PURPLE_BACKLIGHT_COLOR);
				backlightGradientBottom.color = Utils.HexToColor(PURPLE_BACKLIGHT_COLOR);
				break;
			case PetType.Blue:
				stateGradient.color = Utils.HexToColor(BLUE_STATE_COLOR);
				backlightGradientTop.color = Utils.HexToColor(BLUE_BACKLIGHT_COLOR);
				backlightGradientBottom.color = Utils.HexToColor(BLUE_BACKLIGHT_COLOR);
				break;
		}
	}

	private void RootControlUpdate(object sender, System.EventArgs e)
	{
		// While Fire1 (mouse or touch) is held, the ScrollRect follows the drag on its own;
		// snapping starts only after release.
		if (Input.GetButton("Fire1"))
		{
			return;
		}

		if (!moveScroll)
		{
			// A forward drag snaps to the first page at or past the current position. From prev
			// 0.25 at 0.32: 0.07 > 0.05 and 0.32 ≤ 0.5, so the view goes to Red. Green is never
			// chosen in this branch.
			float valueForShift = scrollView.horizontalNormalizedPosition - prevPosition;
			if (valueForShift > VALUE_FOR_SHIFT)
			{
				if (scrollView.horizontalNormalizedPosition <= YELLOW_SCROLL_POSITION)
				{
					SetScreenPositionByTouch(YELLOW_SCROLL_POSITION);
					SetColorByPetType(PetType.Yellow);
				}
				else if (scrollView.horizontalNormalizedPosition <= RED_SCROLL_POSITION)
				{
					SetScreenPositionByTouch(RED_SCROLL_POSITION);
					SetColorByPetType(PetType.Red);
				}
				else if (scrollView.horizontalNormalizedPosition <= PURPLE_SCROLL_POSITION)
				{
					SetScreenPositionByTouch(PURPLE_SCROLL_POSITION);
					SetColorByPetType(PetType.Purple);
				}
				else if (scrollView.horizontalNormalizedPosition <= BLUE_SCROLL_POSITION)
				{
					SetScreenPositionByTouch(BLUE_SCROLL_POSITION);
					SetColorByPetType(PetType.Blue);
				}
			}
			else if (valueForShift < -VALUE_FOR_SHIFT)
			{
				// A backward drag snaps to the first page at or before the current position. From
				// prev 0.5 at 0.41: −0.09, and 0.41 ≥ 0.25, so the view goes to Yellow. Blue is
				// never chosen here.
				if (scrollView.horizontalNormalizedPosition >= PURPLE_SCROLL_POSITION)
				{
					SetScreenPositionByTouch(PURPLE_SCROLL_POSITION);
					SetColorByPetType(PetType.Purple);
				}
				else if (scrollView.horizontalNormalizedPosition >= RED_SCROLL_POSITION)
				{
					SetScreenPositionByTouch(RED_SCROLL_POSITION);
					SetColorByPetType(PetType.Red);
				}
				else if (scrollView.horizontalNormalizedPosition >= YELLOW_SCROLL_POSITION)
				{
					SetScreenPositionByTouch(YELLOW_SCROLL_POSITION);
					SetColorByPetType(PetType.Yellow);
				}
				else if (scrollView.horizontalNormalizedPosition >= GREEN_SCROLL_POSITION)
				{
					SetScreenPositionByTouch(GREEN_SCROLL_POSITION);
					SetColorByPetType(PetType.Green);
				}
			}
		}
		else
		{
			shiftScroll = (nextScrollPosition - currentScrollPosition) * SCROLL_MOVING_SPEED * Time.deltaTime;
			scrollView.horizontalNormalizedPosition += shiftScroll;

			// Overshoot is clamped to the target, which also ends the move. If start equals
			// target, the move ends at once.
			if (currentScrollPosition > nextScrollPosition)
			{
				if (scrollView.horizontalNormalizedPosition <= nextScrollPosition)
				{
					scrollView.horizontalNormalizedPosition = nextScrollPosition;
					moveScroll = false;
				}
			}
			else if (currentScrollPosition < nextScrollPosition)
			{
				if (scrollView.horizontalNormalizedPosition >= nextScrollPosition)
				{
					scrollView.horizontalNormalizedPosition = nextScrollPosition;
					moveScroll = false;
				}
			}
			else
			{
				moveScroll = false;
			}
		}
	}

	/// <summary>
	/// Inverse of GetPetTypeByPosition; unknown types map to page 0.
	/// </summary>
	private int GetPositionByPetType(PetType petType)
	{
		switch (petType)
		{
			case PetType.Green:
				return 0;
			case PetType.Yellow:
				return 1;
			case PetType.Red:
				return 2;
			case PetType.Purple:
				return 3;
			case PetType.Blue:
				return 4;
			default:
				return 0;
		}
	}

	private PetType GetPetTypeByPosition(int position)
	{
		switch (position)
		{
			case 0:
				return PetType.Green;
			case 1:
				return PetType.Yellow;
			case 2:
				return PetType.Red;
			case 3:
				return PetType.Purple;
			case 4:
				return PetType.Blue;
			default:
				// Positions outside 0–4 give PetType.None.
				return PetType.None;
		}
	}

	public override void OnBackButton()
	{
		if (formManager != null)
		{
			formManager.PlaySound("click");
			// Closes every form and goes back to the level-select and top bar forms.
			formManager.HideAllForms();
			formManager.ShowForm(FormType.LobbySelectLevelForm);
			formManager.ShowForm(FormType.LobbyTopForm);
		}
	}

	private void OnPetInfoClick(PetData data)
	{
		if (formManager != null)
		{
			formManager.ShowBirdInfo(data);
		}
	}
	
	private void OnPetUpgradeClick(PetData data)
	{
		if (formManager != null)
		{
			formManager.ShowBirdUpgrade(data, false);
		}

		// After the upgrade form opens, the tutorial may move from ShopClickOnClue to
		// ShopUpgradeClue.
		UpdateTutorialState();
	}

	/// <summary>
	/// The yellow switch button is highlighted only in state ShopFindClue, with yellow subtype 1
	/// owned at grade 1 and current level 7; otherwise its highlight is cleared. It needs the
	/// switch buttons from Show to exist.
	/// </summary>
	public override void ActivateTutorial(TutorialState tutorialState)
	{
		if (playerData == null || tutorialManager == null || formManager == null)
		{
			return;
		}

		bool upgradeClueVisible = false;
		PetData petPotential = playerData.GetPetData(PetType.Yellow, 1);
		if (petPotential != null)
		{
			upgradeClueVisible = (petPotential.PetGrade == 1 && tutorialState == TutorialState.ShopFindClue && playerData.CurrentLevel == 7);
		}

		int posIndex = GetPositionByPetType(PetType.Yellow);
		EnableBirdSwitchhighlight(posIndex, upgradeClueVisible);
	}

	/// <summary>
	/// Two steps: in ShopFindClue, the switch highlight moves to the yellow subtype-1 upgrade
	/// button and the state becomes ShopClickOnClue. On the next qualifying call, that highlight is
	/// cleared and the state becomes ShopUpgradeClue. Both steps require yellow subtype 1 at grade
	/// 1 on level 7.
	/// </summary>
	private void UpdateTutorialState()
	{
		if (playerData == null || tutorialManager == null || formManager == null)
		{
			return;
		}

		bool upgradeClueVisible = false;
		PetData petPoten = playerData.GetPetData(PetType.Yellow, 1);
		if (petPoten == null)
			return;

		upgradeClueVisible = (petPoten.PetGrade == 1 && playerData.CurrentLevel == 7);
		if (tutorialManager.GetCurrentState() == TutorialState.ShopFindClue)
		{
			if (upgradeClueVisible)
			{
				int posIndex = GetPositionByPetType(PetType.Yellow);
				EnableBirdSwitchhighlight(posIndex, false);

				EnableUpgradeButtonHighlight(PetType.Yellow, 1, true);
				tutorialManager.SetState(TutorialState.ShopClickOnClue);
				formManager.ActivateTutorialOnForm(FormType.TutorialForm);
			}
		}
		else if (tutorialManager.GetCurrentState() == TutorialState.ShopClickOnClue)
		{
			if (upgradeClueVisible)
			{
				EnableUpgradeButtonHighlight(PetType.Yellow, 1, false);
				tutorialManager.SetState(TutorialState.ShopUpgradeClue);
				formManager.ActivateTutorialOnForm(FormType.TutorialForm);
			}
		}
	}

	/// <summary>
	/// posIndex is a page position, which matches the list index because buttons are added in page
	/// order.
	/// </summary>
	private void EnableBirdSwitchhighlight(int posIndex, bool enable)
	{
		if (switchBirdFrameList[posIndex] != null)
		{
			if (enable == true)
			{
				switchBirdFrameList[posIndex].MoveOnTop();
				switchBirdFrameList[posIndex].EnableHighlight(true);
			}
			else
			{
				switchBirdFrameList[posIndex].EnableHighlight(false);
				switchBirdFrameList[posIndex].RestoreSortingOrder();
			}
		}
	}

	private void EnableUpgradeButtonHighlight(PetType petType, int petSubType, bool enable)
	{
		if (nestFrameList != null)
		{
			NestFrame nestFrame = null;

			for (int i = 0; i < nestFrameList.Count; i++)
			{
				nestFrame = nestFrameList[i];
				if (nestFrame != null && nestFrame.Data != null && nestFrame.Data.PetType == petType && nestFrame.Data.PetSubType == petSubType)
				{
					// MoveOnTop runs in both cases; when disabling, RestoreSortingOrder then puts
					// the frame back.
					nestFrame.MoveOnTop();
					nestFrame.EnableUpgradeHighlight(enable);

					if (!enable)
					{
						nestFrame.RestoreSortingOrder();
					}
				}
			}
		}
	}

	public override void Show()
	{
		// Grids must exist before nest frames, because AddNestFrames parents the frames under
		// them.
		AddFruitButtonFrame();
		AddNestFrames();
		base.Show();

		if (scrollView != null)
		{
			scrollView.horizontalNormalizedPosition = GREEN_SCROLL_POSITION;
		}
		
		SetColorByPetType(PetType.Green);
		// Starts drag detection from the green page, matching the scroll reset above.
		prevPosition = GREEN_SCROLL_POSITION;
		// Subscribed on each Show and removed in Hide, so each visible period holds one
		// subscription.
		playerData.OnChange += playerData_OnChange;
	}

	public override void Hide()
	{
		playerData.OnChange -= playerData_OnChange;

		base.Hide();
	}

	/// <summary>
	/// Sub-frames are disposed and their lists cleared before the controls are released.
	/// </summary>
	public override void Dispose()
	{
		if(switchBirdFrameList!=null)
		{
			for(int i=0;i<switchBirdFrameList.Count;i++)
			{
				switchBirdFrameList[i].Dispose();
			}
			switchBirdFrameList.Clear();
		}

		if(nestFrameList!=null)
		{
			for(int i=0;i<nestFrameList.Count;i++)
			{
				nestFrameList[i].Dispose();
			}
			nestFrameList.Clear();
		}


		stateGradient = null;
		backlightGradientTop = null;
		backlightGradientBottom = null;

		if (backToMapButton != null)
		{
			backToMapButton.onClick.RemoveAllListeners();
		}
		backToMapButton = null;

		nestGridContainer = null;
		fruitButtonPanel = null;

		base.Dispose();
	}
}
