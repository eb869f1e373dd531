/*
 * Runs the lobby roulette mini-game: it fills the wheel sectors from a server reward list, asks
 * the server for a spin result, animates the wheel onto that sector, then flies the prize, plays
 * pooled firework effects and credits the player. Control runs from StartButtonClick through an
 * optional video offer to StartPlay, which sends "rotate"; OnRotate passes the result to
 * PlaySector, and the per-frame updateFnct drives the accelerate, steady and slow-down phases
 * until SlowDownUpdate reaches the target and calls PrizeFly. The prize frame's fly-finish
 * callback and, for the jackpot sector 0, a two-second timer in updateFnct then release the
 * effects and call UpdateCurrency. A server cooldown, kept as a static deadline, locks the wheel
 * behind an overlay with a countdown until it expires. Init builds the controls and effect pools
 * and registers the transport listeners, and Dispose removes them.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// Holds all wheel, effect and cooldown state for one form instance. Only timeoutRlt is static and
/// so shared between instances.
/// </summary>
internal class RouletteForm : GuiForm
{
    // Константы и переменные относящиеся к FX

    private const float FX_CX_NRM_X = 300.0f,   // Конечные координаты эффектов при обычном вознаграждении
                        FX_CX_NRM_Y = 250.0f,   // ======================================================
                        FX_DX_NRM_Y = 100.0f,   // Конечные координаты эффектов при суперпризах
                        FX_DX_POS_Y = 800.0f;   // ======================================================

    /// <summary>
    /// Seconds, counted in Time.fixedTime, from the start of the jackpot effects to
    /// OnSuperEffectEnd. It is also the fade-out time of the wind effect when the stop phase
    /// begins.
    /// </summary>
    private const float TIME_FX_SUPER = 2.0f;      // Таймаут работы epicFX на суперпризах

    /// <summary>
    /// Matches the two bursts each prize requests, so in normal use the firework pool doesn't need
    /// to grow.
    /// </summary>
    private const int START_FIREWORK_EFFECT_COUNT = 2;
    /// <summary>
    /// Instances made per jackpot reward type. A jackpot requests 1 + _COUNT_SPINS = 10 bursts, so
    /// one jackpot empties its pool exactly.
    /// </summary>
    private const int COUNT_FX_DX = 10;     // Количество итераций генерации эффекта

    private const float FX_DX_Z_POS = -400.0f;  // Z - эффектов для суперпризов

    /// <summary>
    /// Keys read from the server's Hashtable replies. Counts and rewards arrive as strings that are
    /// converted to int arrays.
    /// </summary>
    private const string PARAM_TIMEOUT = "timesec";
    private const int SEC_IN_MIN = 60;
    private const string PARAM_COUNTS = "count";
    private const string PARAM_REWARDS = "rewards";

    /// <summary>
    /// Passed to Utils.HexToColor to tint the start and close buttons. Only the image colour
    /// changes; the buttons stay clickable, and repeated starts are blocked by the inited flag
    /// instead.
    /// </summary>
    private const uint ALPHA_DISABLED_COLOR = 0xaaffffff;
    private const uint ALPHA_ENABLED_COLOR = 0xffffffff;

    private const string SEC_NAME = "sec_";

    private const float MAX_ANG = 360;
    /// <summary>
    /// Used as the loop bound for sec_1..sec_8 in GenerateSectors and as the number of extra
    /// jackpot bursts. SUP_SECTOR_ANG / 2 is integer division, so the jackpot window around angle 0
    /// is ±11 degrees.
    /// </summary>
    private const int _COUNT_SPINS = 9;
    private const int SUP_SECTOR_ANG = 22;

    private const string SND_UNIQ_STP = "roulette_single_step";    // Уникальные звуковые эффекты рулетки
    private const string SND_UNIQ_SPIN = "roulette_spin";
    private const int SPEED_NRM = 5;
    /// <summary>
    /// Tolerance in degrees: the slow-down phase stops once the wheel is within 5 degrees of
    /// stopAngle.
    /// </summary>
    private const int ANGLE_NRM = 5;
    private ClientTransportManager transport;       // Для передачи комманд
    private FyberMobileIntegration fyber;           // Для запуска рекламы
    private IResourceManager resourceManager;       // For load/unload additional(heavy) resources
    private GameAnalyticsManager gameAnalytics;

    // EFFECT
    private readonly Vector3 EFFECT_HIDE_POSITION = new Vector3(3000.0f, 3000.0f, 0.0f);
    /// <summary>
    /// Indexed by (int)RouletteReward in SetReward and PrizeFly, so the enum's numeric order must
    /// match this list's order. The entries are icon and reward keys passed to
    /// formManager.GetItemIcon.
    /// </summary>
    private List<string> uniqList = new List<string>()    // Уникальные награды для рулетки. Их параметры зашиты
        {"star", "money_1", "money_2", "diamond_up_02", "key_up", "energy"};        // Порядок в соответствии с номерами групп на UI

    // **************
    private GuiControl roulette;        // сама рулетка
    private Button startBtn;            // Кнопка Старт
    private Image startImage;
    private ScaleControlEffect startEffect;
    private Button cancelButton;        // Кнопка закрыть
    private Image cancelImage;
    private ScaleControlEffect cancelEffect;

    private GuiControl blockCtrl;        // Изображения для блокировки рулетки по таймауту
    private GuiControl questionsCtrl;

    private TextMeshProUGUI timerCtrl;   // Таймаут крутилки

    private FadeSpriteEffect rootFadeEffect;

    private MoveControlEffect contentMoveEffect;

    private GuiControl ContentPanel;        // Панелька для освоения эффектов

    private GuiControl flyingPrizeContainerGui;     // Контейнер для летающих объектов
    private GuiControl effectContainer;         // Эффекты - Эпик фейрверк

    private MiniGamePrizeFrame flyFrame;      // Летающий приз

    /// <summary>
    /// Position i holds the i-th sec_ object found. Reward list entry i fills sectors[i], and wheel
    /// sector k (1..8) is sectors[k - 1]; if a sec_ object is missing, every later position shifts
    /// down by one.
    /// </summary>
    private List<RouletteSectorFrame> sectors = new List<RouletteSectorFrame>();     // Сегменты рулетки

    private RouletteEventData rouletteEventData;

    ///// EPIC FIREWORK EFFECT ///////////////////////////////////////////
    private GameObject fireworkEffect = null;                                   // Эффект загружается в динамике
    /// <summary>
    /// Pool of idle firework instances. An idle instance is parked at EFFECT_HIDE_POSITION rather
    /// than destroyed.
    /// </summary>
    private Stack<GameObject> fireworkEffectFrames = new Stack<GameObject>();   // В отличие от окон, строится динамически
    /// <summary>
    /// Instances currently shown. HideAllFireworkEffectsToStack moves them back to the pool.
    /// </summary>
    private List<GameObject> usedFireworkEffects = new List<GameObject>();      // Дабы не корежить макет

    /////// EPIC SUPER FX
    private GameObject superFireworkEffectEmerald = null;
    private GameObject superFireworkEffectGold = null;              // Все три варианта эффекта загружаются из ресурсов
    private GameObject superFireworkEffectPlatina = null;
    /// <summary>
    /// Per-reward pools, filled only for emerald, gold and platina by GenerateSuperEffects. Any
    /// other reward type has no entry, so jackpot bursts for it do nothing.
    /// </summary>
    private Dictionary<RouletteReward, Stack<GameObject>> superFxDict       // Стек всех эффектов (распределенных по награде)
        = new Dictionary<RouletteReward, Stack<GameObject>>();
    private Dictionary<RouletteReward, List<GameObject>> usedSuperFxDict   // Использованные, распределенные по награде
        = new Dictionary<RouletteReward, List<GameObject>>();

    //////Wind effect
    private RotateControlEffect windRotateEffect;
    private FadeSpriteEffect windFadeEffect;
    private GuiControl windEffectPanel;                             // Эффект ветра 

    /// <summary>
    /// countReward and rewardType come from the server via PlaySector and are read later by
    /// PrizeFly and UpdateCurrency.
    /// </summary>
    int countReward = 0;
    RouletteReward rewardType = RouletteReward.emerald;     // Тип выигрыша

    /// <summary>
    /// counterTime marks when jackpot effects started. superFxOn makes updateFnct end them after
    /// TIME_FX_SUPER seconds.
    /// </summary>
    private float counterTime = 0.0f;
    private bool superFxOn = false;         // включен
    /// <summary>
    /// Set from the cooldown reply and cleared by updateFnct when the countdown reaches zero.
    /// Before any reply arrives it is false.
    /// </summary>
    private bool inWaitTimeout = false;     // рулетка запрещена

    /// <summary>
    /// The base receives null for localization, and the localization manager is assigned to the
    /// inherited field afterwards.
    /// </summary>
    public RouletteForm(FormManager formManager, LocalizationManager localizationManager, PlayerPersistentData playerData,
                        ClientTransportManager transport, FyberMobileIntegration fyber, IResourceManager resourceManager,
                        GameAnalyticsManager gameAnalytics)
        : base(formManager, null, playerData)
    {
        this.transport = transport;
        this.localizationManager = localizationManager;
        this.fyber = fyber;
        this.resourceManager = resourceManager;
        this.gameAnalytics = gameAnalytics;
    }

    public override GuiSceneType Scene { get { return GuiSceneType.Lobby; } }

    public override FormType Type
    {
        get { return FormType.RouletteForm; }
    }

    public override string PrefabName
    {
        get { return "RouletteForm"; }
    }

    //UI elements
    private float startSpinTime;
    /// <summary>
    /// stopAngle is the target angle for the slow-down phase, from GetAngleBySector.
    /// </summary>
    private float stopAngle;

    /// <summary>
    /// Phase durations in seconds: acceleration lasts spinTime, the constant-speed phase ends at
    /// spinTime + stableTime after start, and slow-down is timed against stopTime. ResetState sets
    /// stableTime to 3, so every spin after the first stays longer at full speed than the initial 2
    /// seconds.
    /// </summary>
    private float
            spinTime = 1f,
            stableTime = 2f,
            stopTime = 4f;
    /// <summary>
    /// angle is the wheel rotation in degrees around z, and spinSpeed is degrees added per update.
    /// started, stable and stopPhase select the phase in updateFnct, and inited blocks the start
    /// and close buttons while a spin request is in flight.
    /// </summary>
    private float angle;
    private float spinSpeed;
    bool started;
    bool inited;
    bool stable;
    bool stopPhase;
    /// <summary>
    /// Last sector reported by GetSectorByAngle; a change triggers the tick sound.
    /// </summary>
    int lastSector = 0;

    /// <summary>
    /// Target sector from the server: 0 is the jackpot and 1..8 are normal sectors. It stays -1
    /// until the first result and is not reset afterwards.
    /// </summary>
    int sector = -1;

    /// <summary>
    /// Cooldown deadline in epoch seconds, set by OnRotateTimeout and compared with the current
    /// time in RouletteTimeout.
    /// </summary>
    private static long timeoutRlt = 0;

    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);
        // Without a root prefab nothing is built or registered.
        if (Root == null || RootControl == null)
        {
            return;
        }

        InitControls();

        // Replies to "rotate", "rewardlist" and "roulletecooldown" arrive through these handlers;
        // Dispose removes the same three.
        transport.AddCommandListener("rotate", OnRotate);
        transport.AddCommandListener("rewardlist", OnRewardList);
        transport.AddCommandListener("roulletecooldown", OnRotateTimeout);
        if(fyber != null)
            fyber.OnFyberCallback += onFiberComplete;

        // Asks for the cooldown once per Init. The reply sets inWaitTimeout and the static
        // deadline.
        transport.SendCommand("roulletecooldown");
    }

    /// <summary>
    /// Either locks the wheel behind the countdown overlay or starts the start-button pulse loop.
    /// </summary>
    private void CheckShowTimeoutRect()
    {
        if (inWaitTimeout)
            ShowTimeoutRect();
        else
            PlayScaleWaiting();
    }

    void RequestRewardList()
    {
        // Energy as a 0–100 value, for example Energy 30 of EnergyMax 120 gives 100 / 120 * 30 =
        // 25. The int cast truncates, so 33.3 becomes 33.
        var percents = (float) (FX_DX_NRM_Y / (float) playerData.EnergyMax *
                                       (float) playerData.Energy);

        transport.SendCommand("rewardlist", (int)percents); 
    }

    public override void Show()
    {
        // A fresh analytics record per opening, filled by the spin, advert and reward handlers and
        // sent in Hide.
        rouletteEventData = new RouletteEventData();

        RequestRewardList();
        CheckShowTimeoutRect();

        // Hidden here and made active again by PlayWindFadeEffect once a spin reaches full speed.
        if (windEffectPanel != null)
            windEffectPanel.gameObject.SetActive(false);

        formManager.PlaySound("roulette_show");
        base.Show();
    }

    public override void Hide()
    {
        gameAnalytics.CustomEventSend(rouletteEventData);
        StopScaleWaiting();
        base.Hide();
    }

    void GenerateSectors()
    {
        // 8 sectors total
        for (int i = 1; i < _COUNT_SPINS; i++)
        {
            // Missing sec_ objects are skipped, so the list can hold fewer than eight frames.
            GuiControl sector = RootControl.Find(SEC_NAME + i);
            if (sector != null)
            {
                var item = new RouletteSectorFrame(formManager);
                item.SetItemFrame(sector.transform);
                item.Enable();
                item.PreparePosition();
                sectors.Add(item);
            }
        }
    }

    public void InitControls()
    {
        GenerateSectors();
        
        roulette = RootControl.Find("Roulette");
        // updateFnct drives the countdown, jackpot timer, spin physics and tick sounds; it is
        // subscribed only when the wheel object exists.
        if (roulette != null) RootControl.OnUpdate += updateFnct;   // подписка на апдейт
                                                                    // Контейнеры для проигрывания FX
        effectContainer = RootControl.Find("EffectContainer");
        flyingPrizeContainerGui = RootControl.Find("FlyingPrizeContainer");

        var btnStart = RootControl.Find("BtnStart");
        if (btnStart != null)
        {
            startBtn = btnStart.GetComponent<Button>();
            startBtn.onClick.AddListener(StartButtonClick);
            startImage = btnStart.GetComponent<Image>();
            startEffect = btnStart.GetComponent<ScaleControlEffect>();
        }

        var btnClose = RootControl.Find("CancelButton");
        if (btnClose != null)
        {
            cancelButton = btnClose.GetComponent<Button>();
            cancelButton.onClick.AddListener(СancelButtonClick);
            cancelImage = btnClose.GetComponent<Image>();
            cancelEffect = btnClose.GetComponent<ScaleControlEffect>();
        }

        rootFadeEffect = RootControl.GetComponent<FadeSpriteEffect>();

        ContentPanel = RootControl.Find("Content");
        if (ContentPanel != null) contentMoveEffect = ContentPanel.GetComponent<MoveControlEffect>();

        // The pools are filled only when a resource manager was supplied, although the prefabs
        // themselves come from Resources.Load.
        if (resourceManager != null)
        {
            fireworkEffect = Resources.Load("fx/fireworks") as GameObject;  // FX по загрузке ресурсов
            // Called directly to prefill the plain firework pool with START_FIREWORK_EFFECT_COUNT
            // instances.
            OnFireworkEffectReady(this, EventArgs.Empty);
            // SUPER FireworkS effect's
            superFireworkEffectEmerald = Resources.Load("fx/jackpot01") as GameObject;
            superFireworkEffectGold = Resources.Load("fx/jackpot02") as GameObject;
            superFireworkEffectPlatina = Resources.Load("fx/jackpot03") as GameObject;
            // Needs effectContainer and the three jackpot prefabs already set, since CreateEffect
            // parents and instantiates from them.
            GenerateSuperEffects();
        }

        flyFrame = new MiniGamePrizeFrame(formManager, localizationManager);
        flyFrame.SetItemFrame(flyingPrizeContainerGui.transform);
        // The fly-finish callback continues the prize sequence in OnPrizeFlyFinish.
        flyFrame.OnFlyFinish += OnPrizeFlyFinish;
        flyFrame.Disable();

        blockCtrl = RootControl.Find("Blockrect");
        questionsCtrl = RootControl.Find("SectorsQ");

        var time = RootControl.Find("TimeText");
        if (time != null)
        {
            timerCtrl = time.GetComponent<TextMeshProUGUI>();
            timerCtrl.alignment = TextAlignmentOptions.BaselineLeft;
        }
        // Эффект вращательного ветра
        windEffectPanel = RootControl.Find("wind");

        if (windEffectPanel != null)
        {
            windFadeEffect = windEffectPanel.GetComponent<FadeSpriteEffect>();
            windRotateEffect = windEffectPanel.GetComponent<RotateControlEffect>();
            // The wind keeps rotating from Init onward; whether it is seen depends only on its
            // fade and active state.
            windRotateEffect.Rotate(Vector3.forward, 1500.0f);
        }
    }

    /// <summary>
    /// Restarts the pulse each time one finishes, making a loop for as long as PlayScaleWaiting's
    /// subscription lasts.
    /// </summary>
    private void onScaleFinish(object sender, EventArgs e)
    {
        SlowScaleAnim();
    }

    /// <summary>
    /// One pulse: the start button grows to 1.12 over 1.2 s and returns to 1 over another 1.2 s,
    /// starting from scale 1.
    /// </summary>
    public void SlowScaleAnim()
    {
        if (startEffect != null)
        {
            startEffect.transform.localScale = Vector3.one;
            List<Vector3> targs = new List<Vector3>() { new Vector3(1.12f, 1.12f, 1), Vector3.one };
            List<float> times = new List<float>() {1.2f, 1.2f};
            startEffect.Scale(targs, times);
        }
    }

    // Летающий объект
    private void PrizeFly()
    {
        // A server slot above 0 is a normal sector; 0 is the jackpot. OnPrizeFlyFinish makes the
        // same split.
        if (sector > 0) // Обычный выигрыш
        {
            if (sectors != null && flyFrame != null)
            {
                // Sector k maps to list position k - 1, so slot 1 is sectors[0].
                RouletteSectorFrame item = sectors[sector - 1];
                if (item != null)
                {
                    flyFrame.Reset();
                    flyFrame.SetData(formManager.GetItemIcon(item.GetRewardUniq()), item.GetRewardTxt(), -1);
                    flyFrame.Enable();
                    // The frame starts 100 units above centre and flies away; OnPrizeFlyFinish
                    // runs when the flight ends.
                    flyFrame.SetScreenPosition(new Vector3(0, FX_DX_NRM_Y, 0));
                    flyFrame.FlyAndHideSlow();

                    // Two bursts, at x = -300 and x = 300, both at y = 200.
                    SetFireworkEffectFromStack(new Vector3(-300, 200, 0));
                    SetFireworkEffectFromStack(new Vector3(FX_CX_NRM_X, 200, 0));
                }
            }
            formManager.PlaySound("roulette_win_game");
        }
        else // Суперприз (Джекпот)
        {
            if (flyFrame != null)
            {
                flyFrame.Reset();
                // The jackpot icon comes from uniqList via the reward type, and the count from the
                // server, shown at 0.4 scale.
                flyFrame.SetData(formManager.GetItemIcon(uniqList[(int)rewardType]),
                                                    countReward.ToString(), -1);
                flyFrame.SetScale(new Vector3(0.4f, 0.4f, 1));
                flyFrame.Enable();
                flyFrame.SetScreenPosition(new Vector3(0, FX_DX_NRM_Y, 0));
                flyFrame.FlyAndHideSlowPulse();

                SetFireworkEffectFromStack(new Vector3(-300, 200, 0));
                SetFireworkEffectFromStack(new Vector3(FX_CX_NRM_X, 200, 0));

            }
            formManager.PlaySound("roulette_win_jackpot");
        }
    }

    /// <summary>
    /// For a normal prize this finishes the round at once. For the jackpot it only starts the big
    /// effects; OnSuperEffectEnd, reached from updateFnct after TIME_FX_SUPER seconds, finishes it.
    /// </summary>
    private void OnPrizeFlyFinish(MiniGamePrizeFrame frame)
    {
        if (sector > 0) // Обычный выигрыш
        {
            flyFrame.Disable();
            EnableCloseBtn();
            CheckShowTimeoutRect();
            HideAllFireworkEffectsToStack();
            UpdateCurrency();
        }
        else
        {
            // Starts the jackpot timer checked in updateFnct.
            counterTime = Time.fixedTime;
            superFxOn = true;
            SetSuperFireworkEffectFromStack(new Vector3(0, FX_DX_POS_Y, 0), rewardType);

            // One centred burst plus nine jittered ones by ±100 around (0, 800) — ten in all,
            // which empties the ten-instance pool for that reward.
            for (int i = 0; i < _COUNT_SPINS; i++)
            {
                SetSuperFireworkEffectFromStack(new Vector3(0, FX_DX_POS_Y, 0) +
                                    GenerateVector(FX_DX_NRM_Y, FX_DX_NRM_Y), rewardType);
            }
        }
    }

    /// <summary>
    /// Uniform random offset in [-fx, fx] × [-fy, fy] with z = 0.
    /// </summary>
    private Vector3 GenerateVector(float fx, float fy)
    {
        return new Vector3(UnityEngine.Random.Range(-fx, fx),
                        UnityEngine.Random.Range(-fy, fy), 0);
    }

    /// <summary>
    /// Returns the jackpot bursts, then the plain fireworks, to their pools, re-enables close,
    /// re-checks the cooldown and credits the reward, mirroring the normal branch of
    /// OnPrizeFlyFinish.
    /// </summary>
    private void OnSuperEffectEnd()
    {
        superFxOn = false;
        flyFrame.Disable();
        HideAllFireworkEffectsToStackByReward(rewardType);
        EnableCloseBtn();
        CheckShowTimeoutRect();
        HideAllFireworkEffectsToStack();
        UpdateCurrency();
    }

    /// <summary>
    /// Credits countReward by rewardType; for example gold with count 50 adds a Money of GOLD 50.
    /// Energy is added straight to the player's energy, and the Money object is passed to AddMoney
    /// in every case.
    /// </summary>
    private void UpdateCurrency()
    {
        if (playerData != null)
        {
            Money money = new Money();

            switch (rewardType)
            {
                case RouletteReward.emerald:
                    money.SetMoneyData(CurrencyType.EMERALD, countReward);
                    break;
                case RouletteReward.energy:
                    playerData.SetEnergy(playerData.Energy + countReward);
                    break;
                case RouletteReward.gold:
                    money.SetMoneyData(CurrencyType.GOLD, countReward);
                    break;
                case RouletteReward.platina:
                    money.SetMoneyData(CurrencyType.PLATINA, countReward);
                    break;
                case RouletteReward.key:
                    money.SetMoneyData(CurrencyType.KEY, countReward);
                    break;
            }
            playerData.AddMoney(money);
        }
        // Marks the reward as received in the analytics record sent on Hide.
        rouletteEventData.GetRouletteReward = true;
    }

    // Epic FireWork EFFECT ////////////////////////////////////////////
    private void OnFireworkEffectReady(object sender, EventArgs e)
    {
        if (fireworkEffect != null)
        {
            AddFireworkEffects();
        }
    }

    private void AddFireworkEffects()
    {
        if (effectContainer != null)
        {
            for (int i = 0; i < START_FIREWORK_EFFECT_COUNT; i++)
                AddOneFireworkEffect();
        }
    }

    /// <summary>
    /// Takes an idle burst, places it at z = -10, activates it, and plays every particle system,
    /// including ones on inactive children, because of the true argument. When the pool is empty,
    /// one instance is created and the call retries.
    /// </summary>
    private void SetFireworkEffectFromStack(Vector3 screenPos)
    {
        if (fireworkEffectFrames.Count > 0)
        {
            GameObject explodeFrame = fireworkEffectFrames.Pop();
            explodeFrame.transform.localPosition = new Vector3(screenPos.x, screenPos.y, -10);
            if (!explodeFrame.gameObject.activeSelf)
            {
                explodeFrame.gameObject.SetActive(true);
            }
            var particles = explodeFrame.GetComponentsInChildren<ParticleSystem>(true);
            if (particles !=null)
            {
                for (int i = 0; i < particles.Length; i++)
                {
                    particles[i].Play();
                }
            }
            usedFireworkEffects.Add(explodeFrame);
        }
        else
        {
            AddOneFireworkEffect();
            SetFireworkEffectFromStack(screenPos);
        }
    }

    /// <summary>
    /// Creates a burst on the UI layer, inactive, under effectContainer at scale 120 and parked
    /// off-screen, then pools it. It depends on fireworkEffect and effectContainer being set.
    /// </summary>
    public void AddOneFireworkEffect()
    {
        GameObject explodeFrame = UnityEngine.Object.Instantiate(fireworkEffect, Vector3.zero, Quaternion.identity) as GameObject;
        Utils3D.SetLayerRecursively(explodeFrame, LayerMask.NameToLayer("UI"));
        if (explodeFrame != null)
        {
            explodeFrame.gameObject.SetActive(false);
            explodeFrame.transform.parent = effectContainer.transform;
            explodeFrame.transform.localScale = new Vector3(120, 120, 120);
            explodeFrame.transform.localPosition = EFFECT_HIDE_POSITION;// Перемещаем далеко за экран

            fireworkEffectFrames.Push(explodeFrame);
        }
    }

    private void HideFireworkEffectToStack(GameObject effect)
    {
        if (effect != null)
        {
            effect.transform.localPosition = EFFECT_HIDE_POSITION;// Перемещаем далеко за экран
            fireworkEffectFrames.Push(effect);
            usedFireworkEffects.Remove(effect);
        }
        else
        {
            Sos.Debug("ERROR Try delete FIREWORK EFFECT, but it's NULL");
        }
    }

    /// <summary>
    /// Instances stay active and are hidden only by moving them to (3000, 3000). The list is
    /// cleared after the loop so indices don't shift during iteration.
    /// </summary>
    private void HideAllFireworkEffectsToStack()
    {
        for (int i = 0; i < usedFireworkEffects.Count; i++)
        {
            if (usedFireworkEffects[i] != null)
            {
                usedFireworkEffects[i].transform.localPosition = EFFECT_HIDE_POSITION;// Перемещаем далеко за экран
                fireworkEffectFrames.Push(usedFireworkEffects[i]);
            }
            else
            {
                Sos.Debug("ERROR Try delete EXPLODE FRAME, but it's NULL");
            }
        }
        usedFireworkEffects.Clear();
    }
    // END

    // SUPER Effect's / FireWork
    private void SetSuperFireworkEffectFromStack(Vector3 screenPos, RouletteReward rwType)
    {
        Stack<GameObject> gmStack = null;
        List<GameObject> used = null;

        if (superFxDict.TryGetValue(rwType, out gmStack) && usedSuperFxDict.TryGetValue(rwType, out used))
        {
            if (gmStack.Count > 0)
            {
                GameObject explodeFrame = gmStack.Pop();
                explodeFrame.transform.localPosition = new Vector3(screenPos.x, screenPos.y, -10);
                if (!explodeFrame.gameObject.activeSelf)
                {
                    explodeFrame.gameObject.SetActive(true);
                }
                var particles = explodeFrame.GetComponentsInChildren<ParticleSystem>(true);
                if (particles !=null)
                {
                    for (int i = 0; i < particles.Length; i++)
                    {
                        particles[i].Play();
                    }
                }
                used.Add(explodeFrame);
            }
        }
    }

    /// <summary>
    /// Returns every shown burst of that reward type to its pool, parking each off-screen.
    /// </summary>
    private void HideAllFireworkEffectsToStackByReward(RouletteReward rwType)
    {
        Stack<GameObject> gmStack = null;
        List<GameObject> used = null;

        if (superFxDict.TryGetValue(rwType, out gmStack) && usedSuperFxDict.TryGetValue(rwType, out used))
        {
            for (int i = 0; i < used.Count; i++)
            {
                if (used[i] != null)
                {
                    used[i].transform.localPosition = EFFECT_HIDE_POSITION;// Move far from screen
                    gmStack.Push(used[i]);
                }
                else
                {
                    Sos.Debug("ERROR Try delete EXPLODE FRAME, but it's NULL");
                }
            }
            used.Clear();
        }
    }

    /// <summary>
    /// Builds three pools of COUNT_FX_DX inactive instances for emerald, gold and platina, each
    /// with an empty used list. Dictionary.Add throws on an existing key, so this can run only once
    /// per form instance.
    /// </summary>
    private void GenerateSuperEffects()
    {
        for (int i; ;)
        {
            RouletteReward reward = RouletteReward.emerald;
            Stack<GameObject> stack = new Stack<GameObject>();
            List<GameObject> list = new List<GameObject>();
            for (i = 0; i < COUNT_FX_DX; i++)
            {
                GameObject gm = CreateEffect(reward);
                stack.Push(gm);
            }
            superFxDict.Add(reward, stack);
            usedSuperFxDict.Add(reward, list);

            // ------------------------------------------------------------------
            reward = RouletteReward.gold;
            stack = new Stack<GameObject>();
            list = new List<GameObject>();
            for (i = 0; i < COUNT_FX_DX; i++)
            {
                GameObject gm = CreateEffect(reward);
                stack.Push(gm);
            }
            superFxDict.Add(reward, stack);
            usedSuperFxDict.Add(reward, list);

            // ------------------------------------------------------------------
            reward = RouletteReward.platina;
            stack = new Stack<GameObject>();
            list = new List<GameObject>();
            for (i = 0; i < COUNT_FX_DX; i++)
            {
                GameObject gm = CreateEffect(reward);
                stack.Push(gm);
            }
            superFxDict.Add(reward, stack);
            usedSuperFxDict.Add(reward, list);
            // ------------------------------------------------------------------
            break;
        }
    }

    /// <summary>
    /// Picks the prefab by reward: gold and platina have their own, and every other type falls back
    /// to emerald. The instance is made inactive on the UI layer under effectContainer, parked
    /// off-screen.
    /// </summary>
    private GameObject CreateEffect(RouletteReward rwType)
    {
        GameObject prefabRef = superFireworkEffectEmerald;

        switch (rwType)
        {
            case RouletteReward.gold:
                prefabRef = superFireworkEffectGold;
                break;
            case RouletteReward.platina:
                prefabRef = superFireworkEffectPlatina;
                break;
        }

        GameObject explodeFrame = UnityEngine.Object.Instantiate(prefabRef, Vector3.zero, Quaternion.identity) as GameObject;
        Utils3D.SetLayerRecursively(explodeFrame, LayerMask.NameToLayer("UI"));
        if (explodeFrame != null)
        {
            explodeFrame.gameObject.SetActive(false);
            explodeFrame.transform.parent = effectContainer.transform;
            explodeFrame.transform.localScale = new Vector3(1, 1, 1);
            explodeFrame.transform.localPosition = EFFECT_HIDE_POSITION;
        }
        return explodeFrame;
    }

    private void ShowSuperEffects(Vector3 screenPos, GameObject effect)
    {
        var particles = effect.GetComponentsInChildren<ParticleSystem>(true);
        if (particles != null)
        {
            for (int i = 0; i < particles.Length; i++)
            {
                particles[i].Play();
            }
        }
        effect.transform.localPosition = new Vector3(screenPos.x, screenPos.y, FX_DX_Z_POS);
        if (!effect.gameObject.activeSelf)
        {
            effect.gameObject.SetActive(true);
        }
    }

    public void AddOneSuperFireworkEffectEmerald(Vector3 screenPos)
    {
        GameObject explodeFrame = UnityEngine.Object.Instantiate(superFireworkEffectEmerald, Vector3.zero, Quaternion.identity) as GameObject;
        Utils3D.SetLayerRecursively(explodeFrame, LayerMask.NameToLayer("UI"));
        if (explodeFrame != null)
        {
            explodeFrame.gameObject.SetActive(false);
            explodeFrame.transform.parent = effectContainer.transform;
            explodeFrame.transform.localScale = new Vector3(1, 1, 1);
            explodeFrame.transform.localPosition = EFFECT_HIDE_POSITION;
            var particles = explodeFrame.GetComponentsInChildren<ParticleSystem>(true);
            if (particles !=null)
            {
                for (int i = 0; i < particles.Length; i++)
                {
                    particles[i].Play();
                }
            }
            explodeFrame.transform.localPosition = new Vector3(screenPos.x, screenPos.y, FX_DX_Z_POS);
        }
    }
    // END

    // To Anim
    public override void PlayShowAnimation()
    {
        // The form fades in over 0.3 s while the content slides from x = -1000 to 0 over 0.25 s.
        if (rootFadeEffect != null) rootFadeEffect.AlphaShow(true, 0.3f);
        if (contentMoveEffect != null)
        {
            ContentPanel.transform.localPosition = new Vector3(-1000, 0, 0);
            contentMoveEffect.Move(Vector3.zero, 0.25f);
        }
    }

    /// <summary>
    /// Snaps to the end state of PlayShowAnimation, stopping any running slide.
    /// </summary>
    public override void ResetShowAnimation()
    {
        if (rootFadeEffect != null) rootFadeEffect.SetAlpha(1f);
        if (contentMoveEffect != null)
        {
            contentMoveEffect.Stop();
            ContentPanel.transform.localPosition = Vector3.zero;
        }
    }

    // Button's Handler
    private void СancelButtonClick()
    {
        // Closing is ignored while a spin request or spin is in progress.
        if (inited)
            return;
        if (cancelEffect != null)
            cancelEffect.DefaultScaleAnim();
        if (formManager != null)
        {
            formManager.PlaySound("click");
            formManager.HideForm(FormType.RouletteForm);
        }
    }

    /// <summary>
    /// For example timesec 90 sets the deadline to now + 90 and locks the wheel, while 0 or a
    /// missing key leaves it unlocked. The raw seconds are also passed to formManager.
    /// </summary>
    private void OnRotateTimeout(Command cmd)
    {
        if (cmd != null && !string.IsNullOrEmpty(cmd.Json))
        {
            var data = cmd.Body as Hashtable;

            if (data != null)
            {
                var timeout = data.TryGet(PARAM_TIMEOUT, 0);

                timeoutRlt = CommonConvertUtils.GetEpochTimeSec() + timeout;

                inWaitTimeout = timeout > 0;

                formManager.GetRouletteTimeout(timeout);
            }
        }
    }

    /// <summary>
    /// Returns seconds left until the cooldown deadline, negative once it has passed. The DateTime
    /// step adds and subtracts the same offset, so a deadline 90 s ahead gives 90 after rounding.
    /// </summary>
    public int RouletteTimeout()
    {
        long utcCurrentTime = CommonConvertUtils.GetEpochTimeSec();
        long UserTimeStamp = timeoutRlt - utcCurrentTime;

        DateTime UserDateTime = DateTime.Now.AddSeconds(UserTimeStamp);
        TimeSpan span = UserDateTime - DateTime.Now;
        int seconds = (int)Mathf.Round((float)span.TotalSeconds);

        return seconds;
    }

    private void ShowTimeoutRect()
    {
        blockCtrl.gameObject.SetActive(true);
        // Copies the wheel's current rotation onto questionsCtrl so the overlay lines up with the
        // stopped sectors.
        questionsCtrl.gameObject.transform.rotation = roulette.gameObject.transform.rotation;

        var time = RouletteTimeout();
        UpdateTimeoutText(time);

        for(int i=0;i<sectors.Count;i++)
            sectors[i].Active(false);

        DisableRouletteBtn();

        // Ends the pulse loop while the wheel is locked.
        StopScaleWaiting();
    }

    private void UpdateTimeoutText(int timeToShow)
    {
        timerCtrl.text = "  " + Utils.getDateTime(timeToShow, false, false, true, true, true, false); 
    }

    private void HideTimeoutRect()
    {
        // Refreshes the sector rewards before the wheel is usable again.
        RequestRewardList();

        blockCtrl.gameObject.SetActive(false);
        for (int i = 0; i < sectors.Count; i++)
            sectors[i].Active(true);

        EnableRouletteBtn();

        PlayScaleWaiting();
    }

    /// <summary>
    /// Each call adds one handler to OnScaleFinish, and StopScaleWaiting removes one.
    /// </summary>
    private void PlayScaleWaiting()
    {
        if (startEffect != null)
        {
            startEffect.OnScaleFinish += onScaleFinish;
        }
        SlowScaleAnim();
    }

    private void StopScaleWaiting()
    {
        if (startEffect != null)
        {
            startEffect.OnScaleFinish -= onScaleFinish;
        }
    }


    /// <summary>
    /// Entry i of the rewards and counts arrays fills sectors[i]. The loop length comes from the
    /// counts array, so the rewards array and the sectors list need at least as many entries.
    /// </summary>
    private void OnRewardList(Command cmd)
    {
        if (cmd != null && !string.IsNullOrEmpty(cmd.Json))
        {
            var data = cmd.Body as Hashtable;

            if (data != null)
            {
                string rews = string.Empty;
                rews = data.TryGet(PARAM_REWARDS, rews);

                int[] rewardList = CommonConvertUtils.ConvertToArray(rews);

                string cnts = string.Empty;
                cnts = data.TryGet(PARAM_COUNTS, cnts);

                int[] countList = CommonConvertUtils.ConvertToArray(cnts);

                for (var i = 0; i < countList.Length; i++)
                {
                    SetReward(i, (RouletteReward)rewardList[i], countList[i]);
                }
            }
        }
    }

    // Получение результата от сервера
    private void OnRotate(Command cmd)
    {
        if (cmd != null && !string.IsNullOrEmpty(cmd.Json))
        {
            var data = cmd.Body as Hashtable;

            // Success is detected by comparing the lower-cased "error" field with the exact string
            // in this line.
            if ((data["error"] as string).ToLower() == "sucess")
            {
                // Missing keys default to 0, so a reply without slotid selects the jackpot sector.
                int slotId = data.TryGet("slotid", 0);
                int count = data.TryGet(PARAM_COUNTS, 0);
                int type = data.TryGet("rewardtype",0);

                PlaySector(slotId,count,(RouletteReward)type);
            }
            else
            {
                // On failure the spin state is cleared and both buttons are shown enabled again,
                // so the player can retry.
                ResetState();
                EnableCloseBtn();
                EnableRouletteBtn();
            }
        }
    }

    /// <summary>
    /// Ignored while a spin is already requested. It records the attempt, stops the pulse loop and
    /// moves on to the advert or the spin.
    /// </summary>
    private void StartButtonClick()
    {
        if (inited)
            return;

        rouletteEventData.SpinRoulette = true;
        formManager.PlaySound("click");
        if (startEffect != null)
        {
            StopScaleWaiting();
            startEffect.DefaultScaleAnim();
        }
        virtualClickStart();
    }

    /// <summary>
    /// With the advert integration present, the spin starts only when its callback reaches
    /// onFiberComplete; otherwise it starts at once.
    /// </summary>
    private void virtualClickStart()
    {
        if (fyber != null)
        {
            //Ставим рекламу
            fyber.DisplayVideoOffer();
        }
        else
        {
            StartPlay();
        }
    }

    /// <summary>
    /// inited now blocks both buttons until ResetState. Only the request is sent here; the wheel
    /// moves once OnRotate calls PlaySector.
    /// </summary>
    private void StartPlay()
    {
        transport.SendCommand("rotate");       // Запрашиваем результат

        inited = true;

        DisableRouletteBtn();
        DisableCloseBtn();
    }

    private void DisableRouletteBtn()
    {
        if (startImage != null)
        {
            startImage.color = Utils.HexToColor(ALPHA_DISABLED_COLOR);
        }
    }

    private void DisableCloseBtn()
    {
        if (cancelImage != null)
        {
            cancelImage.color = Utils.HexToColor(ALPHA_DISABLED_COLOR);
        }
    }

    private void EnableRouletteBtn()
    {
        if (startImage != null)
        {
            startImage.color = Utils.HexToColor(ALPHA_ENABLED_COLOR);
        }
    }

    private void EnableCloseBtn()
    {
        if (cancelImage != null)
        {
            cancelImage.color = Utils.HexToColor(ALPHA_ENABLED_COLOR);
        }
    }

    /// <summary>
    /// Records the watched advert and starts the spin request.
    /// </summary>
    private void onFiberComplete(object sender, EventArgs e)
    {
        rouletteEventData.AdvertSuccess = true;
        StartPlay();
    }

    // Сеттинг наград
    private void SetReward(int sec, RouletteReward reward, int count)
    {
        RouletteSectorFrame item = sectors[sec];
        if (item != null)
        {
            var key = uniqList[(int)reward];

            item.SetReward(key,formManager.GetItemIcon(key), 
                                count.ToString(),GetColorByReward(reward));
        }
    }

    /// <summary>
    /// Any reward type not listed keeps the initial colour.
    /// </summary>
    private Color GetColorByReward(RouletteReward rwd)
    {
        uint col = 0xffffca34;

        switch (rwd)
        {
            case RouletteReward.gold: col = 0xffff8e18;
                break;
            case RouletteReward.energy: col = 0xff78e10b;
                break;
            case RouletteReward.key: col = 0xff79c0fe;
                break;
            case RouletteReward.emerald: col = 0xff02ffac;
                break;
            case RouletteReward.platina: col = 0xffe684ff;
                break;
        }

        return Utils.HexToColor(col);
    }

    /// <summary>
    /// Removes every listener added in Init and InitControls so the transport, advert callback and
    /// root update no longer reach this form, then drops the plain firework references.
    /// </summary>
    public override void Dispose()
    {
        if (startBtn != null)
        {
            startBtn.onClick.RemoveAllListeners();
        }
        if (roulette != null)
        {
            RootControl.OnUpdate -= updateFnct;
        }
        if (cancelButton != null)
        {
            cancelButton.onClick.RemoveAllListeners();
        }

        transport.RemoveCommandListener("rotate", OnRotate);
        transport.RemoveCommandListener("rewardlist", OnRewardList);
        transport.RemoveCommandListener("roulletecooldown", OnRotateTimeout);
        if (fyber != null)
            fyber.OnFyberCallback -= onFiberComplete;

        fireworkEffect = null;
        flyFrame = null;
        fireworkEffectFrames = null;
        usedFireworkEffects = null;
        base.Dispose();
    }

    /// <summary>
    /// Runs each frame in this order: cooldown countdown, jackpot effect timer, spin physics, wheel
    /// transform, then the tick sound.
    /// </summary>
    private void updateFnct(object sender, EventArgs e)
    {
        if (inWaitTimeout)
        {
            var time = RouletteTimeout();
            if (time > 0)
            {
                UpdateTimeoutText(time);
            }
            else
            {
                // Unlocking happens here, when the countdown reaches zero, and the flag is cleared
                // so it runs once.
                HideTimeoutRect();
                inWaitTimeout = false;
            }
        }

        if (superFxOn && Time.fixedTime - counterTime > TIME_FX_SUPER)
        {
            OnSuperEffectEnd();
        }

        if (started)
        {
            if (stopPhase)
            {
                SlowDownUpdate();
            }
            else
            {
                AccelUpdate();
            }
        }
        DrawTransform();
        // A change of detected sector plays that sector's own step sound for 1..8, or the generic
        // step sound for the jackpot sector 0.
        int curSector = GetSectorByAngle(GetAngle(angle));
        if (curSector != lastSector)
        {
            if(curSector > 0)
            {
                int ind = curSector - 1;
                RouletteSectorFrame item = sectors[ind];
                item.PlayStep();
            }
            else
            {
                formManager.PlaySound(SND_UNIQ_STP);
            }

            lastSector = curSector;
        }
    }

    private void DrawTransform()
    {
        roulette.transform.rotation = Quaternion.Euler(0f, 0f, angle);
    }

    /// <summary>
    /// Acceleration: for spinTime seconds the speed is elapsed time × 15, so halfway through it
    /// adds 7.5 degrees per update. Then the wheel turns at constant speed until spinTime +
    /// stableTime, decays, and enters the stop phase once a target sector is known.
    /// </summary>
    private void AccelUpdate()
    {
        if (stable)
        {
            if (Time.time - startSpinTime <= spinTime + stableTime)
            {
                angle += spinSpeed;
            }
            else
            {
                // Decays 10 % per update; from 15 it goes 13.5, 12.15, 10.94, 9.84, so four
                // updates bring it under 10.
                spinSpeed *= 0.9f;
                if (spinSpeed < 10f)
                {
                    if (sector > -1)
                    {
                        // The stop phase restarts its clock here, and the angle is reduced to at
                        // most 360 so it can be compared with stopAngle.
                        stopAngle = GetAngleBySector(sector);
                        startSpinTime = Time.time;
                        angle = GetAngle(angle);
                        stopPhase = true;
                        PlayWindFadeEffect(false, TIME_FX_SUPER);
                    }
                }
                else
                {
                    angle += spinSpeed;
                }
            }
        }
        else
        {
            if (Time.time - startSpinTime <= spinTime)
            {
                spinSpeed = (Time.time - startSpinTime) * 15f;
                angle += spinSpeed;
            }
            else
            {
                stable = true;
                PlayWindFadeEffect(true, 0.3f);
                formManager.PlaySound(SND_UNIQ_SPIN);
            }
        }
    }

    /// <summary>
    /// The speed follows the remaining stop time through GetSpinSpeed; for example 3.5 s left gives
    /// 12 degrees per update. Once 2 s or less remain the step is at most 4, less than the
    /// 10-degree window of ±ANGLE_NRM, so the wheel can't pass over the target.
    /// </summary>
    private void SlowDownUpdate()
    {
        spinSpeed = GetSpinSpeed(stopTime + startSpinTime - Time.time);
        angle += spinSpeed;
        angle = GetAngle(angle);
        if (Math.Abs(angle - stopAngle) < ANGLE_NRM && spinSpeed < 5f)
        {
            // Claims the reward from the server, then starts the prize flight. ResetState comes
            // last and keeps sector and rewardType, which PrizeFly and OnPrizeFlyFinish read.
            transport.SendCommand("getroulettereward");
            PrizeFly();
            ResetState();
        }
    }

    /// <summary>
    /// Clears the phase flags and timers. angle, sector and the reward fields are left as they are,
    /// so the wheel stays where it stopped.
    /// </summary>
    private void ResetState()
    {
        started = false;
        inited = false;
        stable = false;
        stopPhase = false;
        startSpinTime = 0;
        spinTime = 1;
        stableTime = 3;
        stopTime = 4;
        spinSpeed = 0;
    }

    /// <summary>
    /// Stores the server result; the spin begins on the next update, since started is now true.
    /// </summary>
    public void PlaySector(int sectorIndex, int cntReward, RouletteReward rewType)
    {
        startSpinTime = Time.time;
        sector = sectorIndex;
        rewardType = rewType;
        countReward = cntReward;
        started = true;
    }

    /// <summary>
    /// Sector 0 maps to 0 degrees. Sector k maps to 11 + 42.25k - 21.125, so sector 1 is 32.125 and
    /// sector 8 is 327.875.
    /// </summary>
    private float GetAngleBySector(int sectorIndex)
    {
        float ang = 0;
        if (sectorIndex != 0)
        {
            float ONE_SECTOR = 42.25f;
            ang = 11 + (ONE_SECTOR * sectorIndex - ONE_SECTOR / 2);
        }

        ang = ang >= MAX_ANG ? ang - MAX_ANG : ang;

        return ang;
    }

    /// <summary>
    /// Angles within ±11 degrees of 0 give 0. Otherwise the result is (angle - 11 + 21.125) /
    /// 42.25, truncated: 32.125 gives exactly 1, 327.875 gives 8, and 355 gives 8.64, so 8.
    /// </summary>
    private int GetSectorByAngle(float angle)
    {
        var curAngle = angle;
        if (Math.Abs(curAngle) < SUP_SECTOR_ANG / 2)
        {
            return 0;
        }

        float ONE_SECTOR = 42.25f;
        var curSector = (((float)curAngle) - SUP_SECTOR_ANG / 2 + ONE_SECTOR / 2) / ONE_SECTOR;

        return (int)curSector;
    }

    /// <summary>
    /// Subtracts 360 until the value is at most 360, so 725 becomes 5. Negative inputs come back
    /// unchanged.
    /// </summary>
    private float GetAngle(float input)
    {
        var to360 = input;
        while (to360 > MAX_ANG)
        {
            to360 -= MAX_ANG;
        }
        return to360;
    }

    /// <summary>
    /// A step table of speed by remaining seconds: above 3 s it is 12 degrees per update, falling
    /// to 1.7 once 0.5 s or less remain, including after the stop time has passed.
    /// </summary>
    private float GetSpinSpeed(float time)
    {
        if (time > 3) return 12f;
        if (time > 2.5) return 9f;
        if (time > 2) return 6f; 
        if (time > 1.5) return 4f;
        if (time > 1) return 3.1f;
        if (time > 0.5) return 2.5f;
        return 1.7f;
    }

    /// <summary>
    /// Activates the wind panel on first use, then fades it in or out over the given time. Nothing
    /// happens when the panel has no fade component.
    /// </summary>
    private void PlayWindFadeEffect(bool show, float time)
    {
        if (windFadeEffect != null)
        {
            if (!windEffectPanel.gameObject.activeSelf)
            {
                windEffectPanel.gameObject.SetActive(true);
            }

            windFadeEffect.AlphaShow(show, time);
        }
    }
}
