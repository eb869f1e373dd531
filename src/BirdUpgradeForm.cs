/*
 * Shows one pet's name, attack, ability icons, grade, progress bar and next upgrade price, lets
 * the player pay to raise the grade by one, and then plays a short sequence of fireworks and
 * floating messages. Init binds the controls by name and hooks the buttons and the root's
 * per-frame update, so SetData can only run after it. UpgradeButtonClick checks the grade cap and
 * the player's money, takes the price and calls UpgradePet, which stores the new grade, reloads
 * the pet and arms animationState. OnUpdate then advances that state one step each
 * FIREWORK_WAIT_ANIMATION seconds, taking firework instances from a pooled stack that Hide and
 * Dispose refill. A tutorial branch makes the upgrade button glow while one specific tutorial
 * condition holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

//
// Форма улучшения питомца
//
class BirdUpgradeForm : GuiForm
{
	#region Константы
	/// <summary>
	/// Prefix joined with the numeric pet type in SetData to name the title background sprite; a
	/// type value of 2, for example, gives "s_b_2".
	/// </summary>
	private const string    FRUIT_BUTTON                    = "s_b_";           // Имя спрайта значка фрукта
	/// <summary>
	/// Number of level frames AddBirdLevelFrame keeps in birdLevelPanel; they are created once and
	/// then reused by index.
	/// </summary>
	private const System.Int32  BIRD_UPGRADE_MAX_COUNT      = 5;                // Количество сбросов при максимальном уровне
	/// <summary>
	/// Scale applied to the bird image's native size in CreateBird; it is doubled to 3 when
	/// formManager.guiResHD is false.
	/// </summary>
	private const float		BIRD_SIZE_MULTIPLIER	    	= 1.5f;            	// Размер сброда, если смотреть его из под камеры
	/// <summary>
	/// Grades per bird image and per ability milestone: GetBirdImageByLevel divides the grade by
	/// it, and PlayUpgradeAnimation plays the ability step only when the grade is a multiple of it,
	/// as at grade 10 but not grade 12.
	/// </summary>
	private const System.Int32 	BIRD_UPGRADE_STEP      		= 5;                // Динамическое улучшение cлотов для сброса
	/// <summary>
	/// Bar width that is shared out over all grades; SetData scales it by PetGrade / MaxPetLevel.
	/// </summary>
	private const float         PROGRESS_BAR_MAX_WIDTH 		= 810;             	// Длина шкалы прогресса улучшений
	/// <summary>
	/// Fixed base that SetData adds to the scaled width for every grade other than 1.
	/// </summary>
	private const float         START_WIDTH            		= 170;             	// Длина шкалы прогресса улучшений
	/// <summary>
	/// Number of firework instances created into the pool up front; SetFireworkEffectFromStack
	/// creates more when the pool runs dry.
	/// </summary>
	private const System.Int32  START_FIREWORK_EFFECT_COUNT = 3;                	// Количество фейерверков
	/// <summary>
	/// Delay before the first animation step and between later steps; UpgradePet and
	/// PlayUpgradeAnimation both push waitTime this far ahead.
	/// </summary>
	private const float         FIREWORK_WAIT_ANIMATION     = 0.5f;             	// Время ожидание между фейерверками
	private const string        NEW_LEVEL 					= "new_level";     		// Аттрибут анимации фейерверка - новый уровень
	/// <summary>
	/// Translated and then passed to string.Format with damageDifference, so its translation
	/// carries the placeholder for the damage gain.
	/// </summary>
	private const string        ATTACK_INCREASE 			= "attack_increase";	// Аттрибут анимации фейерверка - увеличение урона
	private const string        ABILITY_LEVEL_UP 			= "ability_up";    		// Аттрибут анимации фейерверка - улучшение умения


	/// <summary>
	/// Tint values passed through Utils.HexToColor to the progress bar in GetGemColor, one for each
	/// pet type.
	/// </summary>
	private const UInt32        GREEN_STATE_COLOR 			= 0xFF00A309;           // Зеленый цвет
	private const UInt32        YELLOW_STATE_COLOR 			= 0xFFFF9900;          	// Желтый цвет
	private const UInt32        RED_STATE_COLOR 			= 0xFFFF8E00;           // Красный цвет
	private const UInt32        PURPLE_STATE_COLOR 			= 0xFFFF00F8;           // Фиолетовый цвет
	private const UInt32        BLUE_STATE_COLOR            = 0xFF00CAFF;          	// Голубой цвет
	#endregion

    //
    // Используемые контролы
    #region формы
    //
    private TextMeshProUGUI 		birdNameText;
	private TextMeshProUGUI         birdLevelText;
	private TextMeshProUGUI      	birdAttackPowerText;
	private TextMeshProUGUI         abilityName;
	private TextMeshProUGUI         upgradeButtonText;
	/// <summary>
	/// Text inside the BirdNew panel, filled with a congratulation line on every SetData.
	/// </summary>
	private TextMeshProUGUI         birdNewText;

	private Image           		birdImage;
	private Image           		abilityImage;
	private Image           		abilityOverlayImage;
	private Image           		fruiImage;
	private Image           		titleLevelBackground;
    private Image                   birdLevelProgressBar;

	private GridLayoutGroup 		costPanel;
	private GridLayoutGroup 		birdLevelPanel;

    /// <summary>
    /// Panel shown in place of the upgrade and cost panels when the form presents a newly received
    /// pet.
    /// </summary>
    private GuiControl birdNewGui;
	private GuiControl costPanelGui;
	private GuiControl birdUpgradePanelGui;
	/// <summary>
	/// Parent of every pooled firework instance; AddFireworkEffects creates nothing while it is
	/// missing.
	/// </summary>
	private GuiControl effectContainer;
	/// <summary>
	/// These three holders only supply the local position where each animation step's firework
	/// appears.
	/// </summary>
	private GuiControl levelFireworkHolder;
	private GuiControl attackFireworkHolder;
	private GuiControl abilityFireworkHolder;
	/// <summary>
	/// Parent and position for the floating MessageFrame of each animation step.
	/// </summary>
	private GuiControl flyinPrizeContainer;

    /// <summary>
    /// Both are optional; PlayShowAnimation and ResetShowAnimation skip whichever one the prefab
    /// does not provide.
    /// </summary>
    private FadeSpriteEffect        rootFadeEffect;
    private MoveControlEffect       contentMoveEffect;
    private GuiControl              ContentPanel;
	#endregion

	/// <summary>
	/// Off-screen local position for idle fireworks; returned instances are moved here rather than
	/// deactivated.
	/// </summary>
	private readonly Vector3 EFFECT_HIDE_POSITION   			= new Vector3(3000, 3000, 0);
	/// <summary>
	/// Level frames outlive SetData calls; entry i always shows slot i.
	/// </summary>
	private readonly List<BirdLevelUpgradeFrame> birdLevelFrameList = new List<BirdLevelUpgradeFrame>();
	/// <summary>
	/// Once created, this holds two frames: index 0 shows gold and index 1 shows platina.
	/// </summary>
	private readonly List<ResultLevelFrame>      priceFrameList     = new List<ResultLevelFrame>();
    /// <summary>
    /// Idle firework instances; popping one for play moves it into usedFireworkEffects until
    /// HideAllFireworkEffectsToStack pushes it back.
    /// </summary>
    private readonly Stack<GameObject>           fireworkEffectFrames = new Stack<GameObject>();
    private readonly List<GameObject>            usedFireworkEffects = new List<GameObject>();
    /// <summary>
    /// Captured from the prefab in InitControls so that SetData can keep the bar height and restore
    /// the grade-1 width.
    /// </summary>
    private float                   progressBarHeight;
    private float                   progressBarStartWidth;

    /// <summary>
    /// Pet currently shown; UpgradePet replaces it with a fresh copy read from playerData after
    /// each upgrade.
    /// </summary>
    private PetData                 petData;

    private Button                  upgradeButton;
    private Button                  cancelButton;

    /// <summary>
    /// Glow child of the upgrade button, hidden at init and shown only by the tutorial branch.
    /// </summary>
    private FadeSpriteEffect        upgradeButtonGlow;
    /// <summary>
    /// Counts the attack text up from 0 to the pet's damage each time SetData runs.
    /// </summary>
    private RollTextEffect          attackRollEffect;

    /// <summary>
    /// True when the form presents a newly obtained pet; the upgrade button then only closes the
    /// form.
    /// </summary>
    private bool asNew = false;

    /// <summary>
    /// Current step of the upgrade animation; while it is None, OnUpdate does nothing.
    /// </summary>
    private AnimationState animationState = AnimationState.None;

    /// <summary>
    /// Time.time after which the next animation step may play.
    /// </summary>
    private float waitTime = 0;
    /// <summary>
    /// Damage recorded by the last SetData. UpgradePet reads it before SetData overwrites it, so a
    /// rise from 40 to 46 leaves damageDifference at 6.
    /// </summary>
    private int perviousBirdDamage = 0;
    private int damageDifference = 0;

    private readonly Match3Manager match3Manager;
	private readonly TutorialManager tutorialManager;
    private readonly IResourceManager resourceManager;

    /// <summary>
    /// Prefab loaded from Resources in InitControls and used as the template for every pooled
    /// firework.
    /// </summary>
    private GameObject fireworkEffect;

    /// <summary>
    /// Latest MessageFrame made by PlayUpgradeAnimation; ShowUpgradeText positions and shows it.
    /// </summary>
    private MessageFrame message;

    private readonly ILogger logger;


    private readonly GameAnalyticsManager gameAnalytics;

    /// <summary>
    /// Only stores the services and passes null as the base's second argument; controls are bound
    /// later in Init, and SetData cannot be used before that.
    /// </summary>
    public BirdUpgradeForm(
        FormManager formManager,
        LocalizationManager localizationManager,
        Match3Manager match3Manager,
        PlayerPersistentData playerData,
        TutorialManager tutorialManager,
        IResourceManager resourceManager,
        ILogger logger,
        GameAnalyticsManager gameAnalytics) :
        base(formManager, null, playerData)
    {
        this.localizationManager = localizationManager;
        this.match3Manager = match3Manager;
        this.tutorialManager = tutorialManager;
        this.resourceManager = resourceManager;
        this.logger = logger;
        this.gameAnalytics = gameAnalytics;
    }
	//
	// Сцена, на которой работает форма
	//
	public override GuiSceneType Scene { get { return GuiSceneType.Lobby; } }
	//
	// Тип формы
	//
	public override FormType Type { get { return FormType.BirdUpgradeForm; } }
	//
	// Имя префаба для разметки формы
	//
	public override string PrefabName { get { return "BirdUpgradeForm"; } }
	//
	// Интиализация формы
	//
	public override void Init(GameObject sceneRoot)
	{
		// Вызов метода базового класса
		base.Init(sceneRoot);
		// Проверим
		if (Root == null || RootControl == null)
			return;
		// Инициализация контролов
		InitControls();
    }
	//
	// Привязка контролов к форме
	//
	public void InitControls()
	{
		// Each control is looked up by name under RootControl and stays null when absent; SetData
		// uses most of them without checks, so it needs the prefab to contain those names.
		GuiControl birdNameTextGui = RootControl.Find("birdNameText");
		if (birdNameTextGui != null)
			birdNameText = birdNameTextGui.GetComponent<TextMeshProUGUI>();

		GuiControl birdLevelTextGui = RootControl.Find("titileLevelText");
		if (birdLevelTextGui != null)
			birdLevelText = birdLevelTextGui.GetComponent<TextMeshProUGUI>();

        GuiControl birdAttackPowerTextGui = RootControl.Find("attackPowerText");
		if (birdAttackPowerTextGui != null)
		{
			birdAttackPowerText = birdAttackPowerTextGui.GetComponent<TextMeshProUGUI>();
            // The roll effect sits on the same object as the attack text and is initialised with
            // that text component.
            attackRollEffect = birdAttackPowerTextGui.GetComponent<RollTextEffect>();

            if(attackRollEffect != null)
            {
                attackRollEffect.Init(RootControl, birdAttackPowerText);
            }
        }
        GuiControl abilityNameGui = RootControl.Find("abilityName");
		if (abilityNameGui != null)
			abilityName = abilityNameGui.GetComponent<TextMeshProUGUI>();

		GuiControl abilityImageGui = RootControl.Find("iconImage");
		if (abilityImageGui != null)
			abilityImage = abilityImageGui.GetComponent<Image>();

		GuiControl abilityOverlayImageGui = RootControl.Find("overlayIconImage");
		if (abilityOverlayImageGui != null)
			abilityOverlayImage = abilityOverlayImageGui.GetComponent<Image>();

		GuiControl birdImageGui = RootControl.Find("birdImage");
		if (birdImageGui != null)
			birdImage = birdImageGui.GetComponent<Image>();

		GuiControl fruitImageGui = RootControl.Find("fruitImage");
		if (fruitImageGui != null)
			fruiImage = fruitImageGui.GetComponent<Image>();

		GuiControl titleLevelBackgroundGui = RootControl.Find("titleLevelBackground");
		if (titleLevelBackgroundGui != null)
			titleLevelBackground = titleLevelBackgroundGui.GetComponent<Image>();

		GuiControl birdLevelProgressBarGui = RootControl.Find("LevelProgressBar");
		if (birdLevelProgressBarGui != null)
		{
			birdLevelProgressBar = birdLevelProgressBarGui.GetComponent<Image>();
			// Read before any SetData resizes the bar, so these hold the prefab's own size.
			progressBarHeight = birdLevelProgressBar.rectTransform.sizeDelta.y;
			progressBarStartWidth = birdLevelProgressBar.rectTransform.sizeDelta.x;
		}
		
		costPanelGui = RootControl.Find("CostPanel");
		if(costPanelGui != null)
			costPanel = costPanelGui.GetComponent<GridLayoutGroup>();
		
		birdUpgradePanelGui = RootControl.Find("BirdUpgradePanel");
		GuiControl birdLevelPanelGui = RootControl.Find("BirdLevelPanel");
		if (birdLevelPanelGui != null)
			birdLevelPanel = birdLevelPanelGui.GetComponent<GridLayoutGroup>();

		GuiControl upgradeButtonGuiText = RootControl.Find("UpgradeButton");
		if (upgradeButtonGuiText != null)
		{
			upgradeButton = upgradeButtonGuiText.GetComponent<Button>();
			// Clicks go to UpgradeButtonClick; Dispose removes this listener again.
			upgradeButton.onClick.AddListener(this.UpgradeButtonClick);

			GuiControl upgradeButtonTextGui = upgradeButtonGuiText.Find("upgradeButtonText");
			if(upgradeButtonTextGui != null)
				upgradeButtonText = upgradeButtonTextGui.GetComponent<TextMeshProUGUI>();

            GuiControl upgradeGlowButtonGui = upgradeButtonGuiText.Find("highlightImage");
            if(upgradeGlowButtonGui != null)
            {
                upgradeButtonGlow = upgradeGlowButtonGui.GetComponent<FadeSpriteEffect>();
                // The glow stays hidden until the tutorial asks for it.
                upgradeButtonGlow.gameObject.SetActive(false);
            }
        }

		birdNewGui = RootControl.Find("BirdNew");
		if(birdNewGui != null)
			birdNewText = birdNewGui.GetComponentsInChildren<TextMeshProUGUI>(true)[0];
		
		GuiControl cancelButtonGui = RootControl.Find("CancelButton");
		if (cancelButtonGui != null)
		{
			cancelButton = cancelButtonGui.GetComponent<Button>();
			cancelButton.onClick.AddListener(this.OnBackButton);
		}

        // Found before the firework pool is filled, because AddFireworkEffects parents each
        // instance to it.
        effectContainer = RootControl.Find("EffectContainer");
        if(resourceManager != null)
        {
            // Loading is gated on resourceManager being supplied, and the pool is filled at once
            // by calling OnFireworkEffectReady directly.
            fireworkEffect = Resources.Load("fx/fireworks") as GameObject;
            OnFireworkEffectReady(this, EventArgs.Empty);
        }

        levelFireworkHolder     = RootControl.Find("levelFireworkHolder");
        attackFireworkHolder    = RootControl.Find("attackFireworkHolder");
        abilityFireworkHolder   = RootControl.Find("abilityFireworkHolder");

        flyinPrizeContainer = RootControl.Find("FlyingPrizeContainer");

        rootFadeEffect      = RootControl.GetComponent<FadeSpriteEffect>();
        ContentPanel        = RootControl.Find("Content");

        if(ContentPanel != null)
        {
            contentMoveEffect = ContentPanel.GetComponent<MoveControlEffect>();
        }

        // The per-frame hook that drives the upgrade animation steps.
        RootControl.OnUpdate += OnUpdate;
    }

    /// <summary>
    /// Runs every frame; once waitTime has passed and a step is pending, it plays one step, which
    /// sets the next waitTime, so steps come FIREWORK_WAIT_ANIMATION seconds apart.
    /// </summary>
    private void OnUpdate(object sender, EventArgs e)
    {
        if (waitTime < Time.time)
        {
            if(animationState != AnimationState.None)
            {
                PlayUpgradeAnimation();
            }
        }
    }
	//
	// Заполнить данными форму
	//
	public void SetData(PetData data, bool asNew)
	{
        // Called when the form opens and again from UpgradePet with the refreshed pet, so every
        // control is rewritten each time.
        this.asNew = asNew;
		petData = data;
		birdNameText.text = localizationManager.PetNickname((int)data.PetType, data.PetSubType);
        // The text starts at "0" and the roll effect counts it up to the current damage.
        birdAttackPowerText.text = "0";
        attackRollEffect.SetupTransition(0, petData.GetDamage());
        // Kept so that the next UpgradePet can work out the damage gain.
        perviousBirdDamage = data.GetDamage();
		abilityName.text = localizationManager.Translate(PetAbility(data.PetAbility));
        birdLevelText.text = data.PetGrade.ToString();

		// Фрукт
		fruiImage.sprite = formManager.GetItemIcon(match3Manager.gemData.getItemFullUniq(new int[] { (int)data.PetType, 1, 0 }, false));

		int abilityGemType, abilityGemSubType;
		// GetGemColor also tints the progress bar, so this call recolours it; for an unmatched pet
		// type it returns -1 and leaves the tint unchanged.
		int abilityGemcolor = GetGemColor(data.PetType);
		SetAbilityTypeAndSubType(data.PetAbility, out abilityGemType, out abilityGemSubType);
		// BombVertical, for example, gives {color, 2, 2}, while Selector gives {color, 3, -1},
		// whose -1 subtype hides the overlay below.
		int[] uniqueGemId = new[] { abilityGemcolor, abilityGemType, abilityGemSubType };

		// Иконки умений
		if (abilityImage != null)
			abilityImage.sprite = formManager.GetItemIcon(match3Manager.gemData.getItemFullUniq(uniqueGemId, false));

		if (abilityOverlayImage != null)
		{
			// A subtype of -1 means the ability has no overlay icon, for example Selector or an
			// unknown ability. Otherwise the overlay is enabled and its sprite is set.
			if (abilityGemSubType == -1)
				abilityOverlayImage.enabled = false;
			else
			{
				abilityOverlayImage.enabled = true;
				// The overlay resolves its sprite through getIconNameByData, while the base icon
				// uses getItemFullUniq for the same id.
				abilityOverlayImage.sprite = formManager.GetItemIcon(match3Manager.gemData.getIconNameByData(uniqueGemId));
			}
		}

		// Подложка для заголовка фрукта
		string levelBackgroundSpriteName = FRUIT_BUTTON + (int)data.PetType;
		// The background comes from the big icon set and is named after the pet type.
		titleLevelBackground.sprite = formManager.GetBigItemIcon(levelBackgroundSpriteName);

		// Шкалы апгрейда
		AddBirdLevelFrame(data);

		// Цена
		AddPriceFrame(data.GetNextUpgradePrice());

		// Птица
		CreateBird(data);

        if (petData.PetGrade != 1)
        {
            // Bar width grows linearly with grade on top of a fixed START_WIDTH base. For example,
            // with MaxPetLevel 30 and grade 10, the width is 810 / 30 * 10 = 270, so sizeDelta.x
            // becomes 440. At grade 1 the bar returns to its original width. MaxPetLevel of
            // zero would divide by zero and give an infinite width.
            float width = PROGRESS_BAR_MAX_WIDTH / petData.MaxPetLevel * petData.PetGrade;
            birdLevelProgressBar.rectTransform.sizeDelta = new Vector2(width + START_WIDTH, progressBarHeight);
        }
        else
        {
            birdLevelProgressBar.rectTransform.sizeDelta = new Vector2(progressBarStartWidth, progressBarHeight);
        }

		// Both view states are set on every call, so a reused form switches correctly between the
		// new-pet view and the upgrade view.
		birdNewGui.gameObject.SetActive(asNew);
		birdUpgradePanelGui.gameObject.SetActive(!asNew);
		costPanelGui.gameObject.SetActive(!asNew);
		
		birdNewText.text 		= localizationManager.Translate("new_pet_congratulations");
		// The same button serves as the "yes" confirmation for a new pet; UpgradeButtonClick
		// checks asNew before anything else.
		upgradeButtonText.text 	= asNew ? localizationManager.Translate("yes_text") : localizationManager.Translate("upgrade");
    }

	//
	// Добавление новой фрейма с позиции для вывода
	//
	private void AddBirdLevelFrame(PetData data)
	{
		// The first call creates BIRD_UPGRADE_MAX_COUNT frames under birdLevelPanel; later calls
		// only refresh them, passing each frame its slot index and the pet.
		for (int i = 0; i < BIRD_UPGRADE_MAX_COUNT; i++)
		{
			if (i < birdLevelFrameList.Count)
			{
				birdLevelFrameList[i].SetData(i, data);
			}
			else
			{
				BirdLevelUpgradeFrame frame = new BirdLevelUpgradeFrame(formManager);
				frame.SetItemFrame(birdLevelPanel.transform);
				frame.SetData(i, data);
				birdLevelFrameList.Add(frame);
				// Only newly created frames are enabled here; reused frames keep whatever state
				// they already have.
				frame.Enable();
			}
		}
	}


	//
	// Добавление цен на улучшение
	//
	private void AddPriceFrame(Money money)
	{
		// A null price means there is no next upgrade, so both price frames are disabled and the
		// upgrade button is hidden.
		if (money == null)
		{
			foreach (ResultLevelFrame price in priceFrameList)
				price.Disable();

			upgradeButton.gameObject.SetActive(false);
		}
		else
		{
			upgradeButton.gameObject.SetActive(true);
			ResultLevelFrame goldMoney = null;
			ResultLevelFrame plainMoney = null;

			// The two frames are created on the first call that has a price and are reused
			// afterwards.
			if (priceFrameList.Count == 0)
			{
				// Создаем фрейм для вывода цены

				goldMoney = new ResultLevelFrame(formManager);
				goldMoney.SetItemFrame(costPanel.transform);
				priceFrameList.Add(goldMoney);
				goldMoney.Enable();

				plainMoney = new ResultLevelFrame(formManager);
				plainMoney.SetItemFrame(costPanel.transform);
				priceFrameList.Add(plainMoney);
				plainMoney.Enable();
			}
			else
			{
				goldMoney = priceFrameList[0];
				plainMoney = priceFrameList[1];
			}
			
			// Both currencies are always written, gold to the first frame and platina to the
			// second, with amounts from Money.GetMoneyData.
			goldMoney	.SetData("money_1", money.GetMoneyData(CurrencyType.GOLD), false);
			plainMoney	.SetData("money_2", money.GetMoneyData(CurrencyType.PLATINA), false);
		}
	}
	//
	// Нажатие на кнопку "Назад"
	//
	public override void OnBackButton()
	{
		// Запуск песни
		if (formManager != null)
		{
			// Plays the click sound and hides the form; nothing happens when formManager is null.
			formManager.PlaySound("click");
			// Скрытие формы
			formManager.HideForm(Type);
		}
	}

	//
	// Действие на кнопку Upgrade
	//
	private void UpgradeButtonClick()
    {
        if(formManager != null)
        {
            formManager.PlaySound("click");
        }

        // For a new pet the button just closes the form through Hide, which also stops any
        // animation, and spends nothing.
        if (asNew)
        {
            Hide();
            return;
        }

        // At the grade cap the click does nothing and no money is taken.
        if (petData.PetGrade >= petData.MaxPetLevel)
        {
            return;
        }

        Money money = petData.GetNextUpgradePrice();
        // With too little money, the not-enough form opens for this pet and the method stops
        // before anything is spent.
        if (playerData.HasMoney(money) == false)
        {
            formManager.ShowNotEnoughForm(petData);
            return;
        }

        // The tutorial check runs before the money is removed, and the money is removed before the
        // pet is upgraded.
        UpdateTutorialState();
        playerData.RemoveMoney(money);

        UpgradePet();
    }

    /// <summary>
    /// Public entry that upgrades without charging; it repeats the grade cap check so a direct call
    /// cannot pass MaxPetLevel.
    /// </summary>
    public void UpgradePet()
    {
        if (petData.PetGrade >= petData.MaxPetLevel)
        {
            return;
        }

        // The first animation step waits FIREWORK_WAIT_ANIMATION seconds and then shows the
        // new-level firework.
        waitTime = Time.time + FIREWORK_WAIT_ANIMATION;
        //
        // Анимация увеличения уровня
        //
        animationState = AnimationState.OnLevelPlay;

        // Stores the grade one higher in player data, then reads the pet back so every value shown
        // comes from the stored record.
        playerData.AddPet(
               petData.PetType,
               petData.PetSubType,
               petData.PetGrade + 1);

        petData = playerData.GetPetData(
            petData.PetType,
            petData.PetSubType);

        // perviousBirdDamage still holds the damage from before the upgrade here, because SetData
        // below has not yet overwritten it.
        damageDifference = petData.GetDamage() - perviousBirdDamage;

        // Redraws the form for the new grade and resets perviousBirdDamage to the new damage.
        SetData(petData, asNew);

        // The tutorial analytics event is sent only while playerData.LoginNew is set.
        if ( playerData.LoginNew )
        {
			gameAnalytics.TutorialEventSend (TutorialAnalyticsParams.UpgradePet);
        }
    }

    private int GetBirdImageByLevel(int level)
	{
		// Integer division gives grades 0–4 image 1, grades 5–9 image 2, and grade 12 image 3.
		int BirdIndex = (level / BIRD_UPGRADE_STEP)+1;
		return BirdIndex;
	}

	private void CreateBird(PetData data)
    {
        int index = GetBirdImageByLevel(data.PetGrade);

        // The sprite is chosen by type, subtype and image index, and its material is looked up by
        // the sprite texture's name.
        birdImage.sprite = formManager.GetPetUpgradeIcon(Convert.ToInt32(data.PetType), data.PetSubType, index);
        birdImage.material = formManager.GetMaterial(birdImage.sprite.texture.name);
        // SetNativeSize runs first so the rect holds the native size; for example, 200×160 then
        // becomes 300×240 on HD and 600×480 otherwise.
        birdImage.SetNativeSize();

        
			RectTransform rectimage = birdImage.rectTransform;

			float width = rectimage.rect.width;
			float height = rectimage.rect.height;

			float BIRD_MULIPLIER = formManager.guiResHD
            ? BIRD_SIZE_MULTIPLIER
            : BIRD_SIZE_MULTIPLIER * 2;

			birdImage.rectTransform.sizeDelta = new Vector2(width*BIRD_MULIPLIER, height*BIRD_MULIPLIER);
        
    }
	//
	// Определить тип и подтип у талантов
	//
	private void SetAbilityTypeAndSubType(AbilityType abilityType, out int type, out int subType)
	{
		// Abilities without a case keep -1 for both values; Selector sets only the type, so its
		// subtype stays -1 and hides the overlay icon.
		type = -1; // Значение по умолчанию в случае отсутствия типа
		subType = -1;

		switch (abilityType)
		{
			case AbilityType.BombHorizontal:
				type = 2; subType = 1;
				break;

			case AbilityType.BombVertical:
				type = 2; subType = 2;
				break;

			case AbilityType.BombRound:
				type = 2; subType = 3;
				break;

			case AbilityType.Selector:
				type = 3;
				break;
		}
	}
	//
	// Определяем по фрукту индекс цвета
	//
	private int GetGemColor(PetType petType)
	{
        // Returns the colour index for the ability icon id and tints the progress bar as a side
        // effect; unmatched types return -1 with no tint change.
        int color = -1;
        switch (petType)
        {
            case PetType.Purple:
                color = 3;
                birdLevelProgressBar.color = Utils.HexToColor(PURPLE_STATE_COLOR);
                break;

            case PetType.Yellow:
                color = 1;
                birdLevelProgressBar.color = Utils.HexToColor(YELLOW_STATE_COLOR);
                break;

            case PetType.Green:
                color = 5;
                birdLevelProgressBar.color = Utils.HexToColor(GREEN_STATE_COLOR);
                break;

            case PetType.Red:
                color = 2;
                birdLevelProgressBar.color = Utils.HexToColor(RED_STATE_COLOR);
                break;
                
            case PetType.Blue:
                color = 4;
                birdLevelProgressBar.color = Utils.HexToColor(BLUE_STATE_COLOR);
                break;
        }
        return color;
    }
	//
	// Действие таланта в зависимости от типа
	//
	private string PetAbility(AbilityType abilityType)
    {
        // The returned key is passed to Translate for the ability name; unmatched abilities
        // produce the key "-1".
        switch (abilityType)
        {
            case AbilityType.BombRound:
            case AbilityType.BombHorizontal:
            case AbilityType.BombVertical:
                return "bomb";
            case AbilityType.Selector:
                return "selector";
            default:
                return "-1";
        }
    }
	//
	// Вывод сообщения на форму
	//
	private void ShowUpgradeText(string text)
	{
        // Null or blank text shows nothing; otherwise the message is placed at
        // flyinPrizeContainer's local position and shown as a compliment.
        if (!string.IsNullOrWhiteSpace(text))
        {
            message.SetScreenPosition(flyinPrizeContainer.transform.localPosition);
            message.Enable();

            message.SetMessage(text, MessageFrame.MessageFrameType.Compliment, 4);
        }
    }

    private void PlayUpgradeAnimation()
    {
        // A new MessageFrame is created on every step and parented to flyinPrizeContainer,
        // replacing the reference kept in message.
        message = new MessageFrame(formManager, logger, 1f);
        message.SetItemFrame(flyinPrizeContainer.transform);

        // Steps run OnLevelPlay, then OnAbilityDamagePlay, then OnSkillIconPlay only when the
        // grade is a multiple of BIRD_UPGRADE_STEP, then None; grade 10 gets three steps and grade
        // 7 gets two.
        switch (animationState)
        {
            case AnimationState.OnLevelPlay:
                SetFireworkEffectFromStack(levelFireworkHolder.transform.localPosition);
                //
                // Показываем сообщение
                //
                ShowUpgradeText(
                    localizationManager.Translate(NEW_LEVEL));

                animationState = AnimationState.OnAbilityDamagePlay;
                break;

            case AnimationState.OnAbilityDamagePlay:
                SetFireworkEffectFromStack(attackFireworkHolder.transform.localPosition);

                string text = localizationManager.Translate(ATTACK_INCREASE);
                // The translated text is formatted with the damage gain worked out in UpgradePet.
                string upgradeMessage = string.Format(text, damageDifference);

                ShowUpgradeText(upgradeMessage);
                animationState =
                    ((petData.PetGrade % BIRD_UPGRADE_STEP) == 0)
                        ? AnimationState.OnSkillIconPlay
                        : AnimationState.None;
                break;

            case AnimationState.OnSkillIconPlay:
                
                if((petData.PetGrade % BIRD_UPGRADE_STEP) == 0)
                {
                    SetFireworkEffectFromStack(abilityFireworkHolder.transform.localPosition);

                    ShowUpgradeText(
                        localizationManager.Translate(ABILITY_LEVEL_UP));
                    animationState = AnimationState.None;
                }
                break;
        }

        // The next step is scheduled whichever branch ran.
        waitTime = Time.time + FIREWORK_WAIT_ANIMATION;
    }

    /// <summary>
    /// Stops any pending animation step and returns every played firework to the pool; Hide calls
    /// it.
    /// </summary>
    private void Reset()
    {
        animationState = AnimationState.None;
        HideAllFireworkEffectsToStack();
    }

    /// <summary>
    /// Fades the root in and slides the content from y 500 to the origin, both over 0.3 seconds.
    /// </summary>
    public override void PlayShowAnimation()
    {
        if (rootFadeEffect != null)
            rootFadeEffect.AlphaShow(true, 0.3f);

        if(contentMoveEffect != null)
        {
            ContentPanel.transform.localPosition = new Vector3(0, 500, 0);
            contentMoveEffect.Move(Vector3.zero, 0.3f);
        }
    }

    /// <summary>
    /// Jumps straight to the end state of the show animation: full alpha and content at the origin.
    /// </summary>
    public override void ResetShowAnimation()
    {
        if (rootFadeEffect != null)
        {
            rootFadeEffect.SetAlpha(1);
        }

        if(contentMoveEffect != null)
        {
            contentMoveEffect.Stop();
            ContentPanel.transform.localPosition = Vector3.zero;
        }
    }
    //
    // Показать форму
    //
    public override void Show()
	{
        base.Show();
	}
	//
	// Скрыть форму
	//
	public override void Hide()
    {
        // Reset runs before base.Hide so no animation step plays after the form hides.
        Reset();

        base.Hide();
	}

    /// <summary>
    /// Enabling shows a repeating glow and gives the button its own Canvas with overrideSorting and
    /// order 20 so it draws above lower-ordered UI, plus a GraphicRaycaster so that nested canvas
    /// still receives clicks. Disabling resets the sorting and hides the glow but keeps both
    /// components.
    /// </summary>
    private void EnableUpgradeButtonGlow(bool enable)
    {
        if (upgradeButtonGlow == null || upgradeButton == null)
            return;

        if(enable)
        {
            if(!upgradeButtonGlow.gameObject.activeSelf)
            {
                upgradeButtonGlow.gameObject.SetActive(true);
            }

            upgradeButtonGlow.AlphaShow(true, 0.7f, -1);

            Canvas canvas = upgradeButton.GetComponent<Canvas>();
            if(canvas == null)
            {
                canvas = upgradeButton.gameObject.AddComponent<Canvas>();
                canvas.overrideSorting = true;
                canvas.sortingOrder = 20;
            }

            GraphicRaycaster raycaster = upgradeButton.gameObject.GetComponent<GraphicRaycaster>();
            if(raycaster == null)
            {
                upgradeButton.gameObject.AddComponent<GraphicRaycaster>();
            }
        }
        else
        {
            Canvas canvas = upgradeButton.GetComponent<Canvas>();
            if(canvas != null)
            {
                canvas.overrideSorting = false;
                canvas.sortingOrder = 0;
            }

            if (upgradeButtonGlow.gameObject.activeSelf)
            {
                upgradeButtonGlow.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// The glow turns on only when the subtype 1 yellow pet is at grade 1, the given state is
    /// ShopUpgradeClue and the current level is 7; in every other case it is switched off. The
    /// local petData hides the field.
    /// </summary>
    public override void ActivateTutorial(TutorialState tutorialState)
    {
        if (playerData == null || tutorialManager == null || formManager == null)
            return;

        bool enableTutorial = false;

        PetData petData = playerData.GetPetData(PetType.Yellow, 1);
        if(petData != null)
        {
            enableTutorial = petData.PetGrade == 1 && tutorialState == TutorialState.ShopUpgradeClue &&
               playerData.CurrentLevel == 7;
        }

        EnableUpgradeButtonGlow(enableTutorial);
    }

    //
    // Обновление подсказок
    //
    private void UpdateTutorialState()
    {
        // Uses the same condition as ActivateTutorial but reads the state from tutorialManager;
        // when it holds, the glow goes off, the state advances to ShopUpgradeClueReady and the
        // tutorial form is activated.
        bool isShown = false;

        if (playerData == null || tutorialManager == null || formManager == null)
            return;

        PetData petData = playerData.GetPetData(PetType.Yellow, 1);
        if(petData != null)
        {
            isShown = petData.PetGrade == 1 && tutorialManager.GetCurrentState() == TutorialState.ShopUpgradeClue &&
                      playerData.CurrentLevel == 7;
        }

        if (isShown)
        {
            EnableUpgradeButtonGlow(false);
            tutorialManager.SetState(TutorialState.ShopUpgradeClueReady);
            formManager.ActivateTutorialOnForm(FormType.TutorialForm);
        }
    }

    /// <summary>
    /// Fills the pool only when the firework prefab has loaded.
    /// </summary>
    private void OnFireworkEffectReady(object sender, EventArgs e)
    {
        if(fireworkEffect != null)
        {
            AddFireworkEffects();
        }
    }
    //
    // Создаем на сцене эффекты фейерверков
    //
    private void AddFireworkEffects()
    {
        // Creates START_FIREWORK_EFFECT_COUNT idle instances up front.
        if(effectContainer != null)
        {
            for(int i = 0; i < START_FIREWORK_EFFECT_COUNT; i++)
            {
                AddOneFireworkEffect();
            }
        }
    }
    //
    // Забрать из стека эффект фейерверка
    //
    private void SetFireworkEffectFromStack(Vector3 screenPos)
    {
        if (fireworkEffectFrames.Count > 0)
        {
            // Only x and y come from the holder; z is set to -10.
            GameObject fireworkEffectFrame = fireworkEffectFrames.Pop();
            fireworkEffectFrame.transform.localPosition = new Vector3(screenPos.x, screenPos.y, -10);

            if (!fireworkEffectFrame.gameObject.activeSelf)
            {
                fireworkEffectFrame.gameObject.SetActive(true);
            }

            // Restarts every particle system in the instance, including those in inactive
            // children.
            ParticleSystem[] particles  = fireworkEffectFrame.GetComponentsInChildren<ParticleSystem>(true);
            if (particles != null)
            {
                for (int i = 0; i < particles.Length; i++)
                {
                    particles[i].Play();
                }
            }

            // Recorded as used so that Reset or Dispose can return it to the pool.
            usedFireworkEffects.Add(fireworkEffectFrame);
            formManager.PlaySound("open_box");
        }
        else
        {
            // An empty pool grows by one instance and the call retries, which then takes the new
            // instance.
            AddOneFireworkEffect();
            SetFireworkEffectFromStack(screenPos);
        }
    }
    //
    // Добавить фреймму взрыва
    //
    public void AddOneFireworkEffect()
    {
        // Instantiated at the origin, and its layer is set recursively to UI.
        GameObject tmpFrame = MonoBehaviour.Instantiate(fireworkEffect, Vector3.zero, Quaternion.identity) as GameObject;
        Utils3D.SetLayerRecursively(tmpFrame, LayerMask.NameToLayer("UI"));

        if (tmpFrame != null)
        {
            // New instances start inactive, scaled by 120 and parked off-screen under
            // effectContainer before joining the pool.
            tmpFrame.gameObject.SetActive(false);
            tmpFrame.transform.parent = effectContainer.transform;
            tmpFrame.transform.localScale = new Vector3(120, 120, 120);
            tmpFrame.transform.localPosition = EFFECT_HIDE_POSITION;

            fireworkEffectFrames.Push(tmpFrame);
        }
    }
    //
    // Вернуть взрыв в стек
    //
    private void HideFireworkEffectToStack(GameObject effect)
    {
        // Parks one effect off-screen and moves it from the used list back to the pool; a null
        // effect is only logged.
        if (effect != null)
        {
            effect.transform.localPosition = EFFECT_HIDE_POSITION;
            // Перемещаем в стек
            fireworkEffectFrames.Push(effect);
            usedFireworkEffects.Remove(effect);
        }
        else
        {
            Sos.Debug("ERROR Try delete FIREWORK EFFECT, but it's NULL");
        }
    }
    //
    // Скрываем из сцены все взрывы, находящиеся в списке используемых
    //
    private void HideAllFireworkEffectsToStack()
    {
        // Each used effect is moved off-screen and pushed back but stays active; null entries are
        // logged and then dropped by the Clear below.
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
        // Очищаем список используемых взрывов
        usedFireworkEffects.Clear();
    }
    //
    // Выгрузка
    //
    public override void Dispose()
	{
        // Removes both button listeners, disposes and clears the frame lists, returns the
        // fireworks to the pool and drops control references before base.Dispose.
        if(cancelButton != null)
            cancelButton.onClick.RemoveAllListeners();
		cancelButton = null;

        if(upgradeButton != null)
            upgradeButton.onClick.RemoveAllListeners();
		upgradeButton = null;

		if (birdLevelFrameList != null)
		{
			for (int i = 0; i<birdLevelFrameList.Count; i++)
			    birdLevelFrameList[i].Dispose();
            birdLevelFrameList.Clear();
        }
		
		if (priceFrameList != null)
		{
			for (int i = 0; i < priceFrameList.Count; i++)
                priceFrameList[i].Dispose();
            priceFrameList.Clear();
		}

        HideAllFireworkEffectsToStack();

        fireworkEffect = null;

        birdNameText 		    = null;
		birdLevelText           = null;
		birdAttackPowerText 	= null;
		abilityName		 		= null;
		birdImage		 		= null;
		abilityImage			= null;
		abilityOverlayImage 	= null;
		fruiImage            	= null;
		titleLevelBackground 	= null;
		costPanel			 	= null;
		birdLevelPanel       	= null;
		petData              	= null;
		upgradeButton        	= null;
		cancelButton		 	= null;

		base.Dispose();
	}
}
