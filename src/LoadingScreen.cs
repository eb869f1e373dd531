/*
 * Drives a loading screen found in the scene by name: a looping animation of six layers, a
 * progress slider, a hint line and a pulsing click prompt. Init binds to the scene object, hooks
 * the root's update event and waits for localization; when localization completes, the slider and
 * hint panel are shown and their texts are filled from stored keys. On each update it checks the
 * per-layer moving flags, which StartMove sets and the layers' finish events clear; once none is
 * moving, it flips the direction and starts them all again. Callers use Show, SetLoadingPercent,
 * the text setters, WaitClick each frame until it returns true, and Hide.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = System.Random;

/*
 * Зацикленная сцена LoadingScreen, создаваемая сразу после загрузки игры,
 * до загрузки локализации и конфига. На этом этапе предоставляется только
 * возможность увидеть крутящуюся декорацию и полоску загрузки.
 * После прогрузки локализации и конфига становится доступным текст загрузки и
 * подсказки для игрока.
 */
internal class LoadingScreen
{
    // Количество слоев анимации декорации
    private const int LAYERS_COUNT = 6;

    // Время движения одного слоя
    private const float MOVE_TIME = 1.5f;

    // Количество подсказок
    private const int HINTS_COUNT = 10;

    /// <summary>
    /// Amount added on each SetLoadingPercent call with addFake, so the bar keeps creeping forward
    /// between real updates; the creep stops before 99.
    /// </summary>
    private const float FAKE_STEP_PERCENT = 0.5f;

    // Смещения слоев
    private Vector3 birdShift = new Vector3(23, 0, 0);
    private Vector3 boarShift = new Vector3(-41, 0, 0);
    private Vector3 frontTreesShift = new Vector3(-50, 0, 0);
    private Vector3 bushShift = new Vector3(-80, 0, 0);
    private Vector3 backTreesShift = new Vector3(-150, 0, 0);
    private Vector3 backgroundShift = new Vector3(-220, 0, 0);
    
    /// <summary>
    /// Sign multiplier for all layer shifts, starting at 1 and flipped by Update before each new
    /// cycle, so the bird moves by (23,0,0) on one cycle and by (-23,0,0) on the next.
    /// </summary>
    private int transitionState = 1;
    // Состояния движения всех слоев
    private List<bool> moveActiveList = new List<bool>
    {
        false, false, false, false, false, false,
    };

    /// <summary>
    /// Current scale of the click prompt; kept in a field together with growthInCyclicScaling so
    /// the pulse continues across successive WaitClick calls.
    /// </summary>
    private float defaultScale = 1.0f;
    private bool growthInCyclicScaling = true;
    private float minimumScale = 1.0f;
    private float maximumScale = 1.5f;
    private float scaleSpeed = 0.5f;

    /// <summary>
    /// Localization keys stored so updateFormTexts can apply them later, once translations exist;
    /// null or empty selects the default texts.
    /// </summary>
    private string progressBarTextKey;
    private string hintTextKey;

    // Корневой виджет
    private GuiControl RootControl;

    // Эффекты движения слоев
    private MoveControlEffect birdMoveEffect;
    private MoveControlEffect boarMoveEffect;
    private MoveControlEffect frontTreesMoveEffect;
    private MoveControlEffect bushMoveEffect;
    private MoveControlEffect backTreesMoveEffect;
    private MoveControlEffect backgroundMoveEffect;

    // Элементы полоски загрузки и подсказки
    private GuiControl percentSliderGui;
    private GuiControl hintPanelGui;
    private Slider percentSlider;
    private TextMeshProUGUI progressLoadingText;
    private TextMeshProUGUI hintText;
    private TextMeshProUGUI clickToContinueText;

    // Внешние зависимости
    private PlayerPersistentData playerData;
    private LocalizationManager localizationManager;
    private AppConfig appConfig;

    // Процент загрузки
    private static float percent;

    // Слои анимации
    internal enum LoadingScreenLayers
    {
        /// <summary>
        /// Enum values index moveActiveList, so their order and count must match the six flags and
        /// LAYERS_COUNT.
        /// </summary>
        Bird,
        Boar,
        FrontTrees,
        Bush,
        BackTrees,
        Background,
    }

    /// <summary>
    /// Static, so one generator serves every instance for hint selection.
    /// </summary>
    private static Random random = new Random();

    /*
     * Инициализация контроллера загрузочного экрана
     */
    public void Init(PlayerPersistentData playerData, LocalizationManager localizationManager,
        AppConfig appConfig)
    {
        // Without a UI camera or the prefab object, RootControl and all widgets stay null. Show
        // and Hide then do nothing, and the localization handler skips the widgets, but WaitClick
        // would dereference null widgets.
        if (Utils3D.FindUiCamera() != null)
        {
            // GameObject.Find matches only active objects, so the screen object must be active in
            // the scene when Init runs.
            GameObject loadingScreenObject = GameObject.Find(PrefabName);
            if (loadingScreenObject != null)
            {
                RootControl = loadingScreenObject.GetComponent<GuiControl>();
                // The class is not a MonoBehaviour, so the animation runs from the root control's
                // update event.
                RootControl.OnUpdate += Update;

                InitControls();
            }
        }

        this.playerData = playerData;
        this.appConfig = appConfig;

        this.localizationManager = localizationManager;

        // Subscribed even when no widgets were found; localizationReady returns early in that
        // case.
        localizationManager.OnComplete += localizationReady;
    }

    private void localizationReady(object sender, EventArgs e)
    {
        if (RootControl == null)
        {
            return;
        }

        // Besides Show, this is the only place the slider and hint panel are switched on, and only
        // after localization has completed.
        percentSliderGui.gameObject.SetActive(true);
        hintPanelGui.gameObject.SetActive(true);

        clickToContinueText.text = localizationManager.Translate("click_to_continue");
        updateFormTexts();
    }

    private void updateFormTexts()
    {
        // Without translations nothing is written; the stored keys stay and are applied when
        // localizationReady calls this method again.
        if (localizationManager.Ready != true)
        {
            return;
        }

        // если не задано, выводим случайную подсказку
        hintText.text = string.IsNullOrEmpty(hintTextKey) ?
            getRandomHint() :
            localizationManager.Translate(hintTextKey);

        // если не задано, выводим загрузка уровня (текст скорее всего не появится никогда, полоска загрузится моментально)
        progressLoadingText.text = string.IsNullOrEmpty(progressBarTextKey) ?
            localizationManager.Translate("environment_loading") :
            localizationManager.Translate(progressBarTextKey);
    }

    /*
     * Имя префаба
     */
    public string PrefabName
    {
        get
        {
            return "LoadingScreen";
        }
    }

    private string getRandomHint()
    {
        // Levels above 5 get one of ten general hints, chosen by Next(1, 11), which returns 1 to
        // 10 inclusive; level 3 gets the key "tutor_hint_3".
        if (playerData.CurrentLevel > 5)
        {
            int hintKeyNum = random.Next(1, HINTS_COUNT + 1);   // 1 - 10
            string getHint = localizationManager.Translate("load_hint_" + hintKeyNum);

            return getHint;
        }
        else
        {
            string getHint = localizationManager.Translate("tutor_hint_" + playerData.CurrentLevel);
            return getHint;
        }
    }

    /*
     * Инициализация переменных для элементов
     */
    public void InitControls()
    {
        // Each layer is optional: a missing panel leaves its effect null, so StartMove skips it,
        // its flag never turns true and it never holds up the cycle.
        GuiControl birdGui = RootControl.Find("birdPanel");
        if (birdGui != null)
        {
            birdMoveEffect = birdGui.GetComponent<MoveControlEffect>();
            birdMoveEffect.OnMoveFinish += OnBirdMoveFinish;
        }

        GuiControl boarGui = RootControl.Find("boarPanel");
        if (boarGui != null)
        {
            boarMoveEffect = boarGui.GetComponent<MoveControlEffect>();
            boarMoveEffect.OnMoveFinish += OnBoarMoveFinish;
        }
        
        GuiControl frontTreesGui = RootControl.Find("treesFrontPanel");
        if (frontTreesGui != null)
        {
            frontTreesMoveEffect = frontTreesGui.GetComponent<MoveControlEffect>();
            frontTreesMoveEffect.OnMoveFinish += OnFrontTreesMoveFinish;
        }
        
        GuiControl bushGui = RootControl.Find("bushPanel");
        if (bushGui != null)
        {
            bushMoveEffect = bushGui.GetComponent<MoveControlEffect>();
            bushMoveEffect.OnMoveFinish += OnBushMoveFinish;
        }
        
        GuiControl backTreesGui = RootControl.Find("treesBackPanel");
        if (backTreesGui != null)
        {
            backTreesMoveEffect = backTreesGui.GetComponent<MoveControlEffect>();
            backTreesMoveEffect.OnMoveFinish += OnBackTreesMoveFinish;
        }
        
        GuiControl backgroundGui = RootControl.Find("backgroundPanel");
        if (backgroundGui != null)
        {
            backgroundMoveEffect = backgroundGui.GetComponent<MoveControlEffect>();
            backgroundMoveEffect.OnMoveFinish += OnBackgroundMoveFinish;
        }

        // Unlike the layers, the slider, the hint panel and the text widgets are used without null
        // checks, so the prefab must contain all of them.
        percentSliderGui = RootControl.Find("PercentSlider");
        percentSlider = percentSliderGui.GetComponent<Slider>();

        hintPanelGui = RootControl.Find("HintPanel");

        hintText = RootControl.Find("HintText").GetComponent<TextMeshProUGUI>();
        progressLoadingText = RootControl.Find("EnvironmentLoadingText").GetComponent<TextMeshProUGUI>();
        clickToContinueText = RootControl.Find("ClickToContinueText").GetComponent<TextMeshProUGUI>();

        // The prompt stays hidden until WaitClick first runs.
        clickToContinueText.gameObject.SetActive(false);
    }
    
    /// <summary>
    /// Moves defaultScale toward one bound by scaleSpeed per second and flips direction on the
    /// frame after the bound is passed, so it can overshoot by one frame's step. With 1.0 to 1.5 at
    /// 0.5 per second, one grow-and-shrink cycle takes about two seconds. The x and y axes follow
    /// the scale, and z is kept.
    /// </summary>
    private void DoCyclicScaling(GameObject gameObject, float minimumScale, float maximumScale, float scaleSpeed) 
    {
        if (growthInCyclicScaling)
        {
            if (defaultScale < maximumScale)
            {
                defaultScale += scaleSpeed * Time.deltaTime;
                gameObject.transform.localScale = new Vector3(defaultScale, defaultScale, gameObject.transform.localScale.z);
            }
            else
            {
                growthInCyclicScaling = false;
            }
        }
        else
        {
            if (defaultScale > minimumScale)
            {
                defaultScale -= scaleSpeed * Time.deltaTime;
                gameObject.transform.localScale = new Vector3(defaultScale, defaultScale, gameObject.transform.localScale.z);
            }
            else
            {
                growthInCyclicScaling = true;
            }
        }
    }

    /*
     * Ожидание клика по кнопке для продолжения
     */
    public bool WaitClick()
    {
        // Polled once per frame: each call advances the pulse by one frame and returns true only
        // on the frame the left mouse button goes down.
        if (!clickToContinueText.gameObject.activeSelf)
        {
            clickToContinueText.gameObject.SetActive(true);
        }

        DoCyclicScaling(clickToContinueText.gameObject, minimumScale, maximumScale, scaleSpeed);
        return Input.GetMouseButtonDown(0);
    }

    public void SetLoadingPercent(int value)
    {
        SetLoadingPercent(value, false);
    }

    /*
     * Установка процента загрузки. Применяется маска до 100%
     * чтоб не было подвисания. 99% - не доходит
     */
    public void SetLoadingPercent(int value, bool addFake)
    {
        // With addFake, a lower value never moves the bar back: if percent is 40 and value is 30,
        // percent stays 40, then the step makes it 40.5. Without addFake, the value is taken as
        // is, even when it is lower.
        if (addFake)
        {
            if (value > percent)
            {
                percent = value;
            }
        }
        else
        {
            percent = value;
        }

        // Repeated fake calls climb by 0.5 until percent reaches 98.5, where 98.5 + 0.5 is no
        // longer below 99.
        if (addFake && percent + FAKE_STEP_PERCENT < 99)
        {
            percent += FAKE_STEP_PERCENT;
        }

        if (percentSlider != null)
        {
            // The cast truncates, so a percent of 98.5 shows as 98.
            percentSlider.value = (int)percent;
        }
    }

    /*
     * Установка текста под полоской загрузки:
     * "Загрузка окружения"/«Обновление игры»
     */
    public void SetProgressBarText(string localizationStrKey)
    {
        progressBarTextKey = localizationStrKey;
        updateFormTexts();
    }

    /*
     * Установка кода локализации текста ошибки
     */
    public void SetErrorText(string localizationStrKey)
    {
        hintTextKey = localizationStrKey;

        // Nothing in this class resets the font size to another value, so later hints keep the
        // size 50 text.
        hintText.fontSize = 50;
        updateFormTexts();
    }

    /*
     * Установка кода локализации текста подсказки
     */
    public void SetLoadingHint(string localizationStrKey)
    {
        hintTextKey = localizationStrKey;
        updateFormTexts();
    }

    /*
     * Апдейт вызывает движение всех слоев
     */
    private void Update(object sender, EventArgs e)
    {
        // While the root is hidden the cycle pauses, and the flags keep their values until it is
        // shown again.
        if (RootControl == null || !RootControl.gameObject.activeSelf)
        {
            return;
        }

        // Stays true only if no layer is still moving; layers that were never started keep their
        // flag false and do not block.
        bool finishMove = true;
        // Проверка состояния всех слоев на движение
        for (int i = 0; i < LAYERS_COUNT; i++)
        {
            if (moveActiveList[i])
            {
                finishMove = false;
            }
        }

        if (finishMove)
        {
            // Reversing before StartMove makes each cycle move the layers back along the path of
            // the previous one.
            transitionState *= -1;
            StartMove();
        }
    }

    /*
     * Обработчики событий завершения движения слоев
     */
    void OnBirdMoveFinish(object sender, EventArgs e)
    {
        // Each finish handler clears only its own layer's flag; Update restarts the cycle once all
        // of them are clear.
        moveActiveList[(int)LoadingScreenLayers.Bird] = false;
    }

    void OnBoarMoveFinish(object sender, EventArgs e)
    {
        moveActiveList[(int)LoadingScreenLayers.Boar] = false;
    }

    void OnFrontTreesMoveFinish(object sender, EventArgs e)
    {
        moveActiveList[(int)LoadingScreenLayers.FrontTrees] = false;
    }

    void OnBushMoveFinish(object sender, EventArgs e)
    {
        moveActiveList[(int)LoadingScreenLayers.Bush] = false;
    }

    void OnBackTreesMoveFinish(object sender, EventArgs e)
    {
        moveActiveList[(int)LoadingScreenLayers.BackTrees] = false;
    }

    void OnBackgroundMoveFinish(object sender, EventArgs e)
    {
        moveActiveList[(int)LoadingScreenLayers.Background] = false;
    }

    /*
     * Пуск движения слоев анимации
     */
    void StartMove()
    {
        // Each present layer gets its shift multiplied by the current sign, uses the same
        // duration, and is marked as moving. The flag is set after Move, so a finish event raised
        // during the Move call itself would be overwritten.
        if (birdMoveEffect != null)
        {
            birdMoveEffect.Move(birdShift * transitionState, MOVE_TIME);
            moveActiveList[(int)LoadingScreenLayers.Bird] = true;
        }
        if (boarMoveEffect != null)
        {
            boarMoveEffect.Move(boarShift * transitionState, MOVE_TIME);
            moveActiveList[(int)LoadingScreenLayers.Boar] = true;
        }
        if (frontTreesMoveEffect != null)
        {
            frontTreesMoveEffect.Move(frontTreesShift * transitionState, MOVE_TIME);
            moveActiveList[(int)LoadingScreenLayers.FrontTrees] = true;
        }
        if (bushMoveEffect != null)
        {
            bushMoveEffect.Move(bushShift * transitionState, MOVE_TIME);
            moveActiveList[(int)LoadingScreenLayers.Bush] = true;
        }
        if (backTreesMoveEffect != null)
        {
            backTreesMoveEffect.Move(backTreesShift * transitionState, MOVE_TIME);
            moveActiveList[(int)LoadingScreenLayers.BackTrees] = true;
        }
        if (backgroundMoveEffect != null)
        {
            backgroundMoveEffect.Move(backgroundShift * transitionState, MOVE_TIME);
            moveActiveList[(int)LoadingScreenLayers.Background] = true;
        }
    }

    /*
     * Отображение загрузочного экрана
     */
    public void Show()
    {
        if (RootControl != null)
        {
            RootControl.gameObject.SetActive(true);
            // StartMove marks the layers as moving, so Update waits for this first cycle to finish
            // before reversing.
            StartMove();

            percent = 0;
            SetLoadingPercent(0);

            // Here the hint is picked at random, ignoring any stored hintTextKey. If localization
            // is not ready yet, the panels stay hidden until localizationReady shows them.
            if (localizationManager != null && localizationManager.Ready)
            {
                percentSliderGui.gameObject.SetActive(true);
                hintPanelGui.gameObject.SetActive(true);

                hintText.text = getRandomHint();
            }
        }
    }

    /*
    *Скрытие загрузочного экрана
    */
    public void Hide()
    {
        if (RootControl != null)
        {
            RootControl.gameObject.SetActive(false);
        }
        
        if (clickToContinueText != null)
        {
            clickToContinueText.gameObject.SetActive(false);
            // Applies defaultScale, which is the pulse's current value, to all three axes; the
            // pulse resumes from that value the next time WaitClick runs.
            clickToContinueText.transform.localScale = new Vector3(defaultScale, defaultScale, defaultScale);
        }
    }

    public void Dispose()
    {

    }   
}
