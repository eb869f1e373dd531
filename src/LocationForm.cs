/*
 * Runs one match-three level screen. It lays out a grid of BoardElementFrame views from
 * match3Manager.boardData, turns left-button drags into chains of same-colour gems, and advances a
 * state machine on every RootControl update through explosions, boss damage, prize flights,
 * refilling, pet abilities, the boss, jumping, infection and cannon turns, and reshuffles. Show
 * builds the board and the pools, and a follow-up update adds walls and backs and sets
 * IsBoardInited, which gates all board updates. Flying frames come from stacks and sit in used
 * lists until all of them report ElementMoveState.Finish; then the phase returns them and moves
 * on.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// State lives in fields shared by all methods. Board views are frames, wallFrames and backFrames.
/// Per-move lists are cleared in STATE_CHECK_TURN. Pools keep animation frames between moves. Most
/// methods read and write these fields directly rather than passing values, so the order of calls
/// within a state matters.
/// </summary>
internal class LocationForm : GuiForm
{
    /// <summary>
    /// Number of ability slots that AddAbilityFrames walks. GetPetTypeByIndex maps slot indices 0
    /// to 4 to the five pet types, so this count must match that switch.
    /// </summary>
    private const int ABILITY_SLOTS_COUNT = 5;
    /// <summary>
    /// Used in Show to stretch the podium image height. When formManager.guiResHD is true the
    /// native height is multiplied by 1.5, otherwise by 3.
    /// </summary>
    private const float PODIUM_SIZE_MULTIPLIER = 1.5f;
    /// <summary>
    /// Chain length from which selectBlazeElementsBySelection starts highlighting collidable
    /// neighbours of chain members. OnGemMouseUp separately uses the literal 3 to decide whether a
    /// chain explodes.
    /// </summary>
    private const int MIN_LINE_COUNT = 3;
    /// <summary>
    /// Minimum gap between two fly frames launched by OnStartExplosions. At most one frame is
    /// launched per update, so ten destroyed gems take at least about 0.9 s to all leave the board.
    /// </summary>
    private const float WAIT_NEXT_EXPLODE_TIME = 0.09f;
    /// <summary>
    /// Alpha that EnableMatch3Blocker writes into the blocker image on every call, whether it shows
    /// or hides it. OnWaitEndExplosions drops it to 0 once a move's flights are done.
    /// </summary>
    private const float MATCH_3_BLOCKER_ALPHA = 0.37f;
    /// <summary>
    /// Size of one board cell in GUI units. moveGemDown starts spawned gems one cell above the top
    /// line, and ShowTutorialSelection offsets the hand by half a cell (76, -76).
    /// </summary>
    private const float CELL_SIZE = 152f;
    /// <summary>
    /// Seconds that STATE_END_GAME waits after the victory message appears before hiding it and
    /// calling FinishLevel with a win.
    /// </summary>
    private const float LEVEL_EXIT_TIME = 5f;
    /// <summary>
    /// Delay between automatic tutorial selections. ActivateTutorial also uses it as the wait
    /// before the first cell is picked.
    /// </summary>
    private const float WAIT_TUTORIAL_SELECTION_TIME = 0.3f;

    #region ========== UI Constants ==========
    /// <summary>
    /// Compliment index shown after a successful shuffle. showСomplimentMessage turns it into the
    /// key "compliment_4". Chain compliments only reach index 3, so this one stays separate.
    /// </summary>
    private const int SHUFFLE_MESSAGE_ID = 4; //Последнее сообщение перед обнулением всех цветов
    /// <summary>
    /// Distance in GUI units below which a sampled pointer position counts as over a gem's screen
    /// centre. It is used both on press and while dragging.
    /// </summary>
    private const Int32 GEM_SELECTION_RADIUS = 66; // радиус при котором камень будет выделен
    /// <summary>
    /// Step length for sampling the drag path. A 35-unit pointer move is checked at three points,
    /// 10, 20 and 30 units along. Moves shorter than 10 units are not sampled and keep
    /// accumulating.
    /// </summary>
    private const float MIN_DISTANCE = 10f; // мин дистанция до курсора с которой камни будут выделяться

    /// <summary>
    /// Initial pool sizes. Each pool grows one frame at a time when it runs empty, so these values
    /// only set how many frames are built up front.
    /// </summary>
    private const int START_LINK_EFFECT_COUNT = 30;
    private const int START_FLY_FRAMES_COUNT = 30;
    private const int START_SELECTION_FRAMES_COUNT = 49;
    private const int START_HIT_EFFECT_COUNT = 49;
    #endregion

    #region ========== UI Controls ==========
    private Button BackToMapButton = null;
    private Image match3CheckersBgImage = null;
    private Image match3PanelBlocker = null;
    private Image petPodium = null;
    private ScaleControlEffect shieldEffect = null;
    private TextMeshProUGUI movesCountText = null;
    private TextMeshProUGUI levelTitleText = null;
    private TextMeshProUGUI leftPanelDiamonCountText = null;
    private Toggle musicToggle;
    private Toggle soundFxToggle;
    /// <summary>
    /// Parent of all board gem frames. AddFrames refuses to build the grid when it is missing.
    /// </summary>
    private GuiControl framesPanel = null;
    private GridLayoutGroup framesPanelGrid = null;
    private GuiControl linkEffectContainer = null;
    private GuiControl selectionEffectContainer = null;
    private GuiControl hitEffectContainer = null;
    private GuiControl explodeElementsContainer = null;
    private GuiControl wallsContainer = null;
    private GuiControl backsContainer = null;
    private GuiControl violetPetHolder = null;
    private GuiControl redPetHolder = null;
    private GuiControl greenPetHolder = null;
    private GuiControl bluePetHolder = null;
    private GuiControl yellowPetHolder = null;
    private GuiControl bossHolder = null;
    private GuiControl violetAbilityHolder = null;
    private GuiControl redAbilityHolder = null;
    private GuiControl greenAbilityHolder = null;
    private GuiControl yellowAbilityHolder = null;
    private GuiControl blueAbilityHolder = null;

    /// <summary>
    /// Иконки яйца ходов
    /// </summary>
    private GuiControl movesGreenEggImage = null;
    /// <summary>
    /// The three egg images form a traffic light that SetMovesCount switches by remaining moves.
    /// Exactly one of them is active after each call.
    /// </summary>
    private GuiControl movesOrangeEggImage = null;
    private GuiControl movesRedEggImage = null;
    private GuiControl goalFramesPanel = null;
    private GridLayoutGroup goalFramesPanelGrid = null;
    private BossHealthBarFrame bossHealthBar = null;
    private GuiControl msgCompleteHolder = null;
    private GuiControl msgComplimentHolder = null;
    private GuiControl msgComboHolder = null;
    private GuiControl topPanel = null;
    private GuiControl abilityPanel = null;
    /// <summary>
    /// Looked up in InitControls; no other shown code reads it.
    /// </summary>
    private GuiControl match3Board;
    /// <summary>
    /// Full-screen input blocker. It is shown only during the automatic tutorial selection, and
    /// UpdateTutorialState hides it again.
    /// </summary>
    private GuiControl formBlocker;
    #endregion

    #region ========== UI Variables ==========
    /// <summary>
    /// Running total of the move values passed to SetMovesCount with additionalMoves set. It is
    /// reported to FinishLevel on a win or on leaving.
    /// </summary>
    private int additionalMoves = 0;
    /// <summary>
    /// Remaining moves; -1 until Show copies boardData.MaxMoves. TryExplodeLine decrements it, and
    /// OnWaitFallAbilities ends the level when it reaches 0 with goals still open.
    /// </summary>
    private int Moves = -1;
    /// <summary>
    /// Number of moves the player has made since Show. It is incremented by TryExplodeLine and
    /// reported to FinishLevel.
    /// </summary>
    private int FallenMoves = 0;
    /// <summary>
    /// The message frames are created lazily on first use, nulled in Dispose, and only disabled by
    /// Match3BoardReset.
    /// </summary>
    private MessageFrame victoryMessage;
    private MessageFrame complimentMessage;
    private MessageFrame currentComboMessage;
    /// <summary>
    /// Frame drawn over the boss health bar to show the boss's shield colour. showBoss gives it
    /// data {shieldColor, 1, 0}, and it is cleared and disabled when no boss is left.
    /// </summary>
    private BoardElementFrame bossShield;
    /// <summary>
    /// Hand icon that walks over the scripted tutorial cells. It is parented to the selection
    /// effect container.
    /// </summary>
    private BoardElementFrame tutorialHand;

    /// <summary>
    /// Tutorial glows over the top panel's left and right sides. They are toggled by the Highlight
    /// tutorial states.
    /// </summary>
    private FadeSpriteEffect leftPanelGlow;
    private FadeSpriteEffect rightPanelGlow;

    /// <summary>
    /// Set by Show and consumed once by OnShowWallsUpdate on the next root update. That handler
    /// then unsubscribes itself.
    /// </summary>
    private bool showWalls = false;
    /// <summary>
    /// Master gate for OnMatch3BoardUpdate. It is set only when OnShowWallsUpdate has added walls
    /// and backs, and cleared by reset and Hide.
    /// </summary>
    private bool IsBoardInited = false;
    /// <summary>
    /// Set from outside while the goals form is open. OnMatch3BoardUpdate does nothing while it is
    /// true, which pauses all board phases and input.
    /// </summary>
    public bool IsGoalsFormOpen = false;
    /// <summary>
    /// Set together with IsBoardInited and read through FirstMove, so the boss skips thinking on
    /// the first turn after the board appears.
    /// </summary>
    private bool startGameMoveFlag = false;

    private DateTime startLevelTime;

    /// <summary>
    /// Read-once flag. It returns true the first time it is read after startGameMoveFlag is set,
    /// then clears the flag, so every later read returns false. Reading it is therefore not
    /// side-effect free.
    /// </summary>
    protected bool FirstMove
    {
        get
        {
            bool result = false;

            if(startGameMoveFlag)
            {
               result = startGameMoveFlag;
               startGameMoveFlag = false;
            }

            return result;
        }
    }

    /// <summary>
    /// Per level number, how many times Show has opened that level during this form's lifetime.
    /// sumCountEntrees counts all openings together.
    /// </summary>
    private Dictionary<int, int> countEntrees = new Dictionary<int, int>();
    private int sumCountEntrees = 0;
    #endregion

    #region ========== Game Components ==========
    private ILogger logger;
    private AppConfig config;
    private Match3Manager match3Manager;
    private IPathBuilder pathBuilder;
    private IResourceManager resourceManager;
    private LevelManager levelManager;
    private TutorialManager tutorialManager;
    private GameAnalyticsManager gameAnalytics;
    private InAppPurchaseManager inApp;
    #endregion

    #region ========== Entities ==========
    /// <summary>
    /// Selector rings in the order yellow, red, violet, blue, green. setSelectedPet indexes this
    /// array with (int)petType - 1, so the order must follow PetType numbering.
    /// </summary>
    private GuiControl[] selectors;
    /// <summary>
    /// Index 0 is the current boss. applyDamage removes dead bosses from the front, so the next one
    /// becomes current.
    /// </summary>
    private List<Entity> bosses;
    private List<Entity> pets;
    private Entity effect;
    #endregion

    #region ========== Damages ==========
    /// <summary>
    /// Fallback damage per gem colour when no pet of that colour is active. The index is colour -
    /// 1, so colours 1 to 5 map to entries 0 to 4.
    /// </summary>
    private List<int> defaultDamages = new List<int>() { 55, 55, 55, 55, 55 };
    /// <summary>
    /// Текущие анимации для урона
    /// </summary>
    private List<int> currentDamages = new List<int>();
    /// <summary>
    /// Призы за босса
    /// </summary>
    private readonly int[] bossPrizes = new int[12];
    /// <summary>
    /// Текущий урон
    /// </summary>
    private int currentDamage = 0;
    /// <summary>
    /// Предыдущий урон
    /// </summary>
    private int prevDamage = 0;
    /// <summary>
    /// Здоровье босса
    /// </summary>
    private int tmpAnimBossHealth = 0;
    /// <summary>
    /// множитель урона комбо
    /// </summary>
    private float comboMultiplier = 1f;
    /// <summary>
    /// Индекс вывода комплимента
    /// </summary>
    private Int32 complimentMsgIdx = 0;
    /// <summary>
    /// Позиция босса
    /// </summary>
    private Vector3 bossPosition = Vector3.zero;

    /// <summary>
    /// Содержит максимальное количество выборов в текущей сессии
    /// </summary>
    private int MaxDamagesCount = 0;
    /// <summary>
    /// Был ли убит босс на текущем ходу
    /// </summary>
    private bool bossWasRemoved = false;
    /// <summary>
    /// Флаг разрешиния приза за босса
    /// </summary>
    private bool bossPrizeActive = false;
    #endregion

    #region ========== Board Management ==========
    /// <summary>
    /// Current phase of the board state machine. NONE means idle and waiting for the player;
    /// OnMatch3BoardUpdate dispatches on it every update.
    /// </summary>
    private Match3State State = Match3State.NONE;

    /// <summary>
    /// Idle seconds before a hint is shown, and the pause between hint cycles. While a hint plays,
    /// gems blink one at a time every POSSIBLE_MOVE_BLINK_TIME.
    /// </summary>
    private const float SHOW_POSSIBLE_MOVE_TIME = 3f;
    private const float POSSIBLE_MOVE_BLINK_TIME = 0.3f;
    #endregion

    #region ========== Level Animation ==========
    /// <summary>
    /// Index of the next fly frame OnStartExplosions will launch. When it reaches
    /// usedFlyElementsFrames.Count, the explosions phase is over.
    /// </summary>
    private int explodeElementCounter = 0;
    /// <summary>
    /// Time before which OnStartExplosions launches nothing. The tutorial auto-select state reuses
    /// it as its own timer.
    /// </summary>
    private float nextExplodeTime = 0f;
    /// <summary>
    /// Gem colour (1 to 5) to the screen position of the matching pet's holder. Colours without a
    /// pet have no entry, so OnStartExplosions sends those gems to the boss.
    /// </summary>
    private Dictionary<int, Vector3> elementFlyTargetPos = new Dictionary<int, Vector3>();
    /// <summary>
    /// Colour of the chain being built, or -1 when none. It also chooses which pet and ability
    /// frame react, and is reset after the move's abilities resolve.
    /// </summary>
    private Int32 SelectedElementType = -1;

    /// <summary>
    /// Time the victory state began. STATE_END_GAME compares it with LEVEL_EXIT_TIME.
    /// </summary>
    private float levelExitWaitStartTime;
    #endregion

    #region ========== Selection ==========
    /// <summary>
    /// Двумерный массив игрового поля , содержит кадры игровых элементов
    /// </summary>
    private List<List<BoardElementFrame>> frames = new List<List<BoardElementFrame>>();
    /// <summary>
    /// Wall and back overlay frames keyed [col][row] by the cell's data coordinates. Inner
    /// dictionaries are created for every column seen, even when no board frame exists at that
    /// cell.
    /// </summary>
    private Dictionary<int, Dictionary<int, BoardElementFrame>> wallFrames = new Dictionary<int, Dictionary<int, BoardElementFrame>>();
    private Dictionary<int, Dictionary<int, BoardElementFrame>> backFrames = new Dictionary<int, Dictionary<int, BoardElementFrame>>();
    /// <summary>
    /// Выбранные игровые элементы, которые были выбраны пользователем
    /// </summary>
    private List<BoardElementFrame> selectedFrames = new List<BoardElementFrame>();
    /// <summary>
    /// Frames currently highlighted as colliding neighbours of the chain. CheckNeighboursCollide
    /// replaces this list with each call.
    /// </summary>
    private List<BoardElementFrame> collidedFrames = new List<BoardElementFrame>();
    /// <summary>
    /// Frames caught in bomb areas of the current chain but not in the chain itself. They add
    /// damage and fly away with the chain.
    /// </summary>
    private List<BoardElementFrame> blazedFrames = new List<BoardElementFrame>();
    /// <summary>
    /// При создании бомбы, те элементы которые не учавствовали в выделении,
    /// но выделились по полю игры, как элементы которые будут исчезать
    /// </summary>
    private List<BoardElementFrame> removedFrames = new List<BoardElementFrame>();

    /// <summary>
    /// Элементы пушек
    /// </summary>
    private List<BoardElementData> cannons = new List<BoardElementData>();
    /// <summary>
    /// Элементы ключей
    /// </summary>
    private List<BoardElementData> keys = new List<BoardElementData>();
    /// <summary>
    /// Элементы алмазов
    /// </summary>
    private List<BoardElementData> diamonds = new List<BoardElementData>();
    /// <summary>
    /// Элементы X бомб
    /// </summary>
    private List<BoardElementData> xBombs = new List<BoardElementData>();
    /// <summary>
    /// Элементы бомбы замороженой
    /// </summary>
    private List<BoardElementData> lockTimerBombs = new List<BoardElementData>();
    /// <summary>
    /// Элементы, которые уже задействованы на текущем ходу
    /// </summary>
    private List<BoardElementData> untouchableGems = new List<BoardElementData>();
    /// <summary>
    /// Элементы боссов которые не прходили ход из-за прошлой атаки,
    /// пример невозможность атаки сразу после брони
    /// </summary>
    private List<BoardElementFrame> notJumpedBoss = new List<BoardElementFrame>();
    /// <summary>
    /// динамиты красные
    /// </summary>
    private List<BoardElementFrame> redDynamitesGems = new List<BoardElementFrame>();
    /// <summary>
    /// динамиты голубые
    /// </summary>
    private List<BoardElementFrame> blueDynamitesGems = new List<BoardElementFrame>();

    /// <summary>
    /// Значение щита босса
    /// </summary>
    private int shieldColor = -1;

    /// <summary>
    /// Set by blowUp when a type 14 element is destroyed this move. getInfectionThinking then skips
    /// spreading type 14 for the turn.
    /// </summary>
    private bool killInfectionOnPreviosMove = false;

    /// <summary>
    /// False until the first board update after Show. That update forces STATE_FALLING so the
    /// initial board settles before play.
    /// </summary>
    private bool firstFalling = false;

    /// <summary>
    /// Pointer state in GUI coordinates. mousePos is the latest sample and prevMousePos the last
    /// point the path sampling reached.
    /// </summary>
    private Vector3 mousePos;
    private Vector3 prevMousePos;
    private Vector3 direction;
    private Vector3 currentPos;
    private Vector3 shift;
    private Vector3 framePos;
    private float distanceFromPrevPos;
    /// <summary>
    /// Frame most recently entered during a drag. OnEnterSelectFrames skips it, so a slow drag over
    /// one gem fires OnGemMouseEnter once, not on every sample.
    /// </summary>
    private BoardElementFrame lastMouseEnteredFrame = null;
    #endregion

    #region ========== Tutorial ==========
    /// <summary>
    /// Cells the tutorial allows or auto-selects. Each LogicPoint is passed to GetFrameByIndex(x,
    /// y), so x is the row argument and y the column.
    /// </summary>
    private List<LogicPoint> tutorialSelectList = new List<LogicPoint>();
    private bool tutorialActive = false;
    #endregion

    #region ========== Animations ==========
    /// <summary>
    /// Off-screen parking position for hit effects and the shield effect while they are not shown.
    /// </summary>
    private Vector3 HIDE_POSITION = new Vector3(3000, 3000, 0);

    /// <summary>
    /// Each pool is a stack of idle frames plus a used list. Frames are popped and enabled into the
    /// used list, then disabled and pushed back when the phase finishes.
    /// </summary>
    private Stack<BoardElementFrame> flyElementsFrames = new Stack<BoardElementFrame>();
    private List<BoardElementFrame> usedFlyElementsFrames = new List<BoardElementFrame>();
    /// <summary>
    /// Fly frames that have already applied their damage step. This stops CheckFlyToPetReady, which
    /// polls every update, from hitting the boss twice for one gem; it is cleared along with the
    /// used fly frames.
    /// </summary>
    private List<BoardElementFrame> finishedElementsFrames = new List<BoardElementFrame>();

    private Stack<BoardSelectionFrame> selectionEffectFrames = new Stack<BoardSelectionFrame>();
    private List<BoardSelectionFrame> usedSelectionFrames = new List<BoardSelectionFrame>();

    private Stack<LinkElementFrame> linkEffectFrames = new Stack<LinkElementFrame>();
    private List<LinkElementFrame> usedLinkEffects = new List<LinkElementFrame>();

    private Stack<SpriteAnimator> hitEffectFrames = new Stack<SpriteAnimator>();
    private List<SpriteAnimator> usedHitEffects = new List<SpriteAnimator>();
    private AssetBundleResource hitEffect = null;

    /// <summary>
    /// Ability types reported ready by AbilityFrame events, appended by onAbilityReady.
    /// </summary>
    private List<int[]> activatedAbilities = new List<int[]>();
    #endregion

    #region ========== Player ==========
    /// <summary>
    /// Despite the name, this holds the next time the hint logic acts. It is set to now plus 3 s
    /// after a move, or to now plus 0.3 s between blinks.
    /// </summary>
    private float lastPlayerMoveTime = 0;
    private bool showPossibleMoveActive = false;
    /// <summary>
    /// Index of the next gem of possibleMove to blink.
    /// </summary>
    private int showPossibleMoveCounter = 0;
    /// <summary>
    /// One possible player move chosen by getSearch, or null when none is known. Match3BoardReset
    /// and OnWaitFallAbilities null it so it is searched again on the new board.
    /// </summary>
    private List<BoardElementFrame> possibleMove;
    #endregion

    #region ========== Abilities ==========
    /// <summary>
    /// While true, OnGemMouseDown ignores presses. It is set while the ability info panel or the
    /// diamond purchase flow is open.
    /// </summary>
    private bool isLockBoardPanel = false;
    /// <summary>
    /// While true, ability info clicks are ignored. It is set during explosions and released when
    /// the following fall ends.
    /// </summary>
    private bool isLockAbilityPanel = false;
    #endregion

    #region ========== Goals ==========
    /// <summary>
    /// Goal frames and remaining counts keyed by goal index, the position in boardData.Goals.
    /// OnStartExplosions uses a flying element's type as the key, applyDamage uses 0 for a boss
    /// kill, and blowUp uses 10 for a removed back.
    /// </summary>
    private Dictionary<int, LevelGoalFrame> goalFrames = new Dictionary<int, LevelGoalFrame>();
    private Dictionary<int, int> goalList = new Dictionary<int, int>();
    #endregion

    /// <summary>
    /// Ability frames keyed by (int)PetType. The Set/Save ability helpers look them up by gem
    /// colour, so both numberings must agree.
    /// </summary>
    private Dictionary<int, AbilityFrame> abilityFrames = new Dictionary<int, AbilityFrame>();

    /// <summary>
    /// Only stores the services. Controls are found later in InitControls, and the board is built
    /// in Show.
    /// </summary>
    public LocationForm(
            FormManager formManager, 
            EntityManager entityManager, 
            AppConfig config,                                
            Profiler profiler, 
            PlayerPersistentData playerData, 
            Match3Manager match3Manager, 
            IPathBuilder pathBuilder, 
            IResourceManager resourceManager,
            LevelManager levelManager,
            TutorialManager tutorialManager,
            ILogger logger,
            GameAnalyticsManager gameAnalytics,
            InAppPurchaseManager inApp
        ) 
        : base(formManager, entityManager, playerData)
    {
        this.config = config;
        this.match3Manager = match3Manager;
        this.pathBuilder = pathBuilder;
        this.resourceManager = resourceManager;
        this.levelManager = levelManager;
        this.tutorialManager = tutorialManager;
        this.logger = logger;
        this.gameAnalytics = gameAnalytics;
        this.inApp = inApp;

        // Suppresses the base form's show sound; Show starts the game theme instead.
        ignoreShowSound = true;
    }

    public override GuiSceneType Scene
    {
        get { return GuiSceneType.Lobby; }
    }

	public override FormType Type
	{
        get { return FormType.Location; }
	}

    public override string PrefabName
    {
        get { return "LocationForm"; }
    }

    /// <summary>
    /// Controls are wired only when the prefab root and its control wrapper exist; otherwise the
    /// form stays unwired.
    /// </summary>
    public override void Init(GameObject sceneRoot)
    {
        base.Init(sceneRoot);

        if ((Root == null) || (RootControl == null))
        {
            return;
        }

        InitControls();
    }

    /// <summary>
    /// Finds named children of the prefab and wires events. Most lookups are null-checked, but
    /// FormBlocker, SelectionEffectContainer and the five selector objects are used directly, so
    /// the prefab must contain them. Every event subscribed here is paired with an unsubscribe in
    /// Dispose, except the toggle and button listeners, which live on the prefab's own components.
    /// </summary>
    public void InitControls()
    {
        // match 3 checkers
        GuiControl match3CheckersBg = RootControl.Find("CheckersBg");

        if (match3CheckersBg != null)
        {
            match3CheckersBgImage = match3CheckersBg.GetComponent<Image>();
        }

        // match 3 podium
        GuiControl podiumBg = RootControl.Find("PodiumBg");

        if (podiumBg != null)
        {
            petPodium = podiumBg.GetComponent<Image>();
        }

        // shield scale effect
        GuiControl shieldImage = RootControl.Find("ShieldImage");

        if (shieldImage != null)
        {
            shieldEffect = shieldImage.GetComponent<ScaleControlEffect>();
            // The shield effect starts parked off-screen. It only follows the pointer while a
            // chain of the shield's colour is dragged.
            shieldEffect.transform.localPosition = HIDE_POSITION;

            // Each time the shield scale sequence finishes it restarts, giving a continuous pulse.
            shieldEffect.OnScaleFinish += onShieldEffectScaleFinish;
        }

        // match 3 panel
        framesPanel = RootControl.Find("Panel");

        if (framesPanel != null)
        {
            framesPanelGrid = framesPanel.GetComponent<GridLayoutGroup>();
        }

        // button controls
        GuiControl BackToMapButtonControl = RootControl.Find("BackToMapButton");

        if (BackToMapButtonControl != null)
        {
            BackToMapButton = BackToMapButtonControl.GetComponent<Button>();
            BackToMapButton.onClick.AddListener(OnBackButton);
        }

        // action cached messages
        GuiControl movesCountTextObj = RootControl.Find("movesCountText");

        if (movesCountTextObj != null)
        {
            movesCountText = movesCountTextObj.GetComponent<TextMeshProUGUI>();
        }

        GuiControl levelTitleTextObj = RootControl.Find("levelTitleText");

        if (levelTitleTextObj != null)
        {
            levelTitleText = levelTitleTextObj.GetComponent<TextMeshProUGUI>();
        }

        movesGreenEggImage  = RootControl.Find("MovesGreenEggImage");
        movesOrangeEggImage = RootControl.Find("MovesOrangeEggImage");
        movesRedEggImage = RootControl.Find("MovesRedEggImage");

        linkEffectContainer = RootControl.Find("LinkEffectContainer");

        selectionEffectContainer = RootControl.Find("SelectionEffectContainer");

        hitEffectContainer = RootControl.Find("HitEffectContainer");

        explodeElementsContainer = RootControl.Find("ExplodeElementsContainer");

        wallsContainer = RootControl.Find("WallsContainer");

        backsContainer = RootControl.Find("BacksContainer");
            
        GuiControl match3PanelBlockerControl = RootControl.Find("Match3PanelBlocker");

        if (match3PanelBlockerControl != null)
        {
            match3PanelBlocker = match3PanelBlockerControl.GetComponent<Image>();
            // Hidden at start. The alpha is still reset to MATCH_3_BLOCKER_ALPHA by the call.
            EnableMatch3Blocker(false);
        }

        //pets holders
        violetPetHolder  = RootControl.Find("violetPetHolder");
        redPetHolder     = RootControl.Find("redPetHolder");
        greenPetHolder   = RootControl.Find("greenPetHolder");
        bluePetHolder    = RootControl.Find("bluePetHolder");
        yellowPetHolder  = RootControl.Find("yellowPetHolder");
        bossHolder       = RootControl.Find("bossHolder");

        goalFramesPanel = RootControl.Find("goalContainer");
        
        if (goalFramesPanel != null)
        {
            goalFramesPanelGrid = framesPanel.GetComponent<GridLayoutGroup>();
        }

        GuiControl bossHealthBarFrameControl = RootControl.Find("BossHealthBarHolder");
        if (bossHealthBarFrameControl != null)
        {
            // The health bar and the shield frame share one holder. The shield starts with no data
            // and disabled until showBoss assigns the boss's shield colour.
            bossHealthBar = new BossHealthBarFrame(formManager);
            bossHealthBar.SetItemFrame(bossHealthBarFrameControl.transform);

            bossShield = new BoardElementFrame(formManager, match3Manager, config);
            bossShield.SetItemFrame(bossHealthBarFrameControl.transform);
            bossShield.IsShield = true;
            bossShield.Data = null;
            bossShield.Disable();
        }

        abilityPanel = RootControl.Find("abilityShadowPanel");
        if (abilityPanel != null)
        {
            abilityPanel.gameObject.SetActive(false);
        }

        violetAbilityHolder = RootControl.Find("violetAbilityHolder");
        redAbilityHolder    = RootControl.Find("redAbilityHolder");
        greenAbilityHolder  = RootControl.Find("greenAbilityHolder");
        blueAbilityHolder   = RootControl.Find("blueAbilityHolder");
        yellowAbilityHolder = RootControl.Find("yellowAbilityHolder");

        msgCompleteHolder  = RootControl.Find("MsgCompleteHolder");
        msgComplimentHolder = RootControl.Find("MsgComplementHolder");
        msgComboHolder = RootControl.Find("MsgComboHolder");
        formBlocker = RootControl.Find("FormBlocker");
        // Hidden until a ClueAutoAttack tutorial blocks input during automatic selection.
        formBlocker.gameObject.SetActive(false);

        // The hand is created once per InitControls and reused across tutorial steps; Dispose
        // releases it.
        tutorialHand = new BoardElementFrame(formManager, match3Manager, config);
        tutorialHand.SetItemFrame(selectionEffectContainer.Transform);
        tutorialHand.SetAnyIcon("hand");

        GuiControl musicToggleControl = RootControl.Find("musicToggle");

        if (musicToggleControl != null)
        {
            this.musicToggle = musicToggleControl.GetComponent<Toggle>();

            if (this.musicToggle != null)
            {
                this.musicToggle.onValueChanged.AddListener((bool flag) => { OnMusicToggleClick(flag); });
            }
        }

        GuiControl soundFxToggleControl = RootControl.Find("soundFxToggle");

        if (soundFxToggleControl != null)
        {
            this.soundFxToggle = soundFxToggleControl.GetComponent<Toggle>();

            if (this.soundFxToggle != null)
            {
                this.soundFxToggle.onValueChanged.AddListener((bool flag) => { OnSoundFxToggleClick(flag); });
            }
        }

        topPanel = RootControl.Find("TopPanel");
        if (topPanel != null)
        {
            GuiControl leftPanelGlowControl = topPanel.Find("leftHighlight");
            if (leftPanelGlowControl != null)
            {
                leftPanelGlow = leftPanelGlowControl.GetComponent<FadeSpriteEffect>();
                // Glows are configured to fade in and then hidden, so enabling them later in
                // ActivateTutorial starts the fade.
                leftPanelGlow.AlphaShow(true, 0.7f, -1);
                leftPanelGlow.gameObject.SetActive(false);
            }

            GuiControl rightPanelGlowControl = topPanel.Find("rightHighlight");
            if (rightPanelGlowControl != null)
            {
                rightPanelGlow = rightPanelGlowControl.GetComponent<FadeSpriteEffect>();
                rightPanelGlow.AlphaShow(true, 0.7f, -1);
                rightPanelGlow.gameObject.SetActive(false);
            }

            GuiControl leftPanelDiamonCount = topPanel.Find("leftPanelDiamonCountText");
            if (leftPanelDiamonCount != null)
            {
                leftPanelDiamonCountText = leftPanelDiamonCount.GetComponent<TextMeshProUGUI>();
                // The diamond counter is filled once here and then kept current by
                // PlayerData_OnDiamondsChange.
                leftPanelDiamonCountText.text = playerData.DiamondCount.ToString();
                playerData.OnDiamondsChange += new EventHandler(PlayerData_OnDiamondsChange);
            }
        }

        match3Board = RootControl.Find("Match3Board");

        // pets selectors
        selectors = new GuiControl[]
        {
            RootControl.Find("yellowSelected"),   
            RootControl.Find("redSelected"),   
            RootControl.Find("violetSelected"),  
            RootControl.Find("blueSelected"),
            RootControl.Find("greenSelected"),
        };

        // Each selector's scale finish re-applies the scale sequence, so a visible selector pulses
        // without end; all start hidden.
        foreach (GuiControl selector in selectors)
        {
            ScaleControlEffect scaleControlEffect = selector.GetComponent<ScaleControlEffect>();
            scaleControlEffect.OnScaleFinish += petSelectorScaleEffectFinish;
            selector.gameObject.SetActive(false);
        }

        if (resourceManager != null)
        {
            // The hit effect asset bundle loads asynchronously. Its pool of 49 instances is only
            // built in OnHitEffectReady, and until then SetHitEffectFromStack would instantiate
            // from an unready bundle.
            hitEffect = resourceManager.GetAssetBundle(pathBuilder.GetBossHitEffect()) as AssetBundleResource;
            hitEffect.Load();
            hitEffect.OnReady += new EventHandler(OnHitEffectReady);
        }

        if (levelManager != null)
        {
            // When the level's move animation ends, the boss health bar and shield are positioned
            // and shown.
            levelManager.OnLevelAnimFinish += new EventHandler(OnLevelAnimFinish);
        }

        // Drives the whole board; it runs on every root update until Dispose unsubscribes it.
        RootControl.OnUpdate += OnMatch3BoardUpdate;
    }

    /// <summary>
    /// Builds HEIGHT lists of WIDTH empty frames under the panel, so frames[outer][inner] is later
    /// addressed as GetFrameByIndex(row, col) == frames[col][row]. It appends to frames, which is
    /// why Hide and Dispose must clear the grid before the next Show.
    /// </summary>
    private void AddFrames()
    {
        if ((framesPanel != null) && (formManager != null) && (match3Manager != null) && (match3Manager.boardData != null))
        {
            for (int col = 0; col < match3Manager.boardData.HEIGHT; col++)
            {
                List<BoardElementFrame> row = new List<BoardElementFrame>();                

                for (int i = 0; i < match3Manager.boardData.WIDTH; i++)
                {
                    BoardElementFrame frame = new BoardElementFrame(formManager, match3Manager, config);
                    frame.SetItemFrame(framesPanel.Transform);
                    frame.Data = null;
                    frame.Enable();

                    row.Add(frame);
                }

                frames.Add(row);
            }
        }
    }

    /// <summary>
    /// Writes each gem into frames[Col][Row], then rebuilds the special-element lists and hands the
    /// grid to selectLogic. It does nothing while the form is not open. Gems with a negative row or
    /// a row equal to WIDTH are skipped.
    /// </summary>
    private void SetFramesData(List<BoardElementData> gems)
    {
        if (!IsOpen)
        {
            return;
        }

        if ((frames != null) && (formManager != null))
        {
            //show gems
            for (int i = 0; i < gems.Count; ++i)
            {
                int row = gems[i].Row;
                int col = gems[i].Col;

                if ((row < 0) || (row == match3Manager.boardData.WIDTH))
                {
                    continue;
                }

                frames[col][row].Data = gems[i];
            }
        }

        // Tracking lists are rebuilt from the grid just filled, so keys, diamonds, bombs and
        // cannons reflect the level's starting layout.
        SetUnplayableGems();

        // selectLogic keeps its own reference to the grid and the active pets for chain, bomb and
        // neighbour rules, so this must run after the data is placed.
        match3Manager.selectLogic.SetBoardData(frames, match3Manager.boardData.WIDTH, match3Manager.boardData.HEIGHT);
        match3Manager.selectLogic.SetPetData(playerData.GetActivePets());
    }

    /// <summary>
    /// Creates one overlay frame per wall entry at the screen position of the board frame in the
    /// same cell. Entries whose cell has no board frame are skipped, but their column dictionary is
    /// still created.
    /// </summary>
    private void AddWallFrames(List<BoardElementData> wallData)
    {
        if ((wallsContainer != null) && (formManager != null) && (match3Manager != null) && (match3Manager.boardData != null))
        {
            for (int i = 0; i < wallData.Count; ++i)
            {
                int row = wallData[i].Row;
                int col = wallData[i].Col;

                if (!wallFrames.ContainsKey(col))
                {
                    wallFrames[col] = new Dictionary<int, BoardElementFrame>();
                }

                BoardElementFrame gravityFrame = GetFrameByIndex(row, col);
                if (gravityFrame != null)
                {
                    BoardElementFrame wallFrame = new BoardElementFrame(formManager, match3Manager, config);
                    wallFrame.SetItemFrame(wallsContainer.Transform);
                    wallFrame.Data = wallData[i];
                    wallFrame.Enable();
                    wallFrame.SetScreenPosition(gravityFrame.GetScreenPosition());
                    wallFrames[col][row] = wallFrame;
                }
            }
        }
    }

    /// <summary>
    /// Same placement as walls, but parented to the backs container and stored in backFrames.
    /// blowUp wears backs down and removeBack clears them.
    /// </summary>
    private void AddBackFrames(List<BoardElementData> backData)
    {
        if ((wallsContainer != null) && (formManager != null) && (match3Manager != null) && (match3Manager.boardData != null))
        {
            for (int i = 0; i < backData.Count; ++i)
            {
                int row = backData[i].Row;
                int col = backData[i].Col;

                if (!backFrames.ContainsKey(col))
                {
                    backFrames[col] = new Dictionary<int, BoardElementFrame>();
                }

                BoardElementFrame gravityFrame = GetFrameByIndex(row, col);
                if (gravityFrame != null)
                {
                    BoardElementFrame backFrame = new BoardElementFrame(formManager, match3Manager, config);
                    backFrame.SetItemFrame(backsContainer.Transform);
                    backFrame.Data = backData[i];
                    backFrame.Enable();
                    backFrame.SetScreenPosition(gravityFrame.GetScreenPosition());
                    backFrames[col][row] = backFrame;
                }
            }
        }
    }

    /// <summary>
    /// Ignored once the level is won, so the victory blocker cannot be lifted by later calls. Every
    /// accepted call also resets the alpha to MATCH_3_BLOCKER_ALPHA.
    /// </summary>
    private void EnableMatch3Blocker(bool enable)
    {
        if(State == Match3State.STATE_END_GAME)
        {
            return;
        }

        if (match3PanelBlocker != null)
        {
            SetAlphaMatch3Blocker(MATCH_3_BLOCKER_ALPHA);

            match3PanelBlocker.gameObject.SetActive(enable);
        }
    }

    /// <summary>
    /// Replaces only the alpha and keeps the image's RGB.
    /// </summary>
    private void SetAlphaMatch3Blocker(float alpha)
    {
        if (match3PanelBlocker != null)
        {
            Color frameColor = match3PanelBlocker.color;

            match3PanelBlocker.color = new Color(frameColor.r, frameColor.g, frameColor.b, alpha);
        }
    }

    /// <summary>
    /// Builds a fresh map from gem colour to the screen position of the pet holder for colours 1 to
    /// 5. It must run after showEntities has attached the pets, because the position comes from
    /// each pet's parent transform.
    /// </summary>
    private void InitPetPositionForGems()
    {
        elementFlyTargetPos = new Dictionary<int, Vector3>();

        for (int i = 1; i < 6; i++)
        {
            Entity pet = getPetByGemColor(i);
            if (pet != null)
            {
                elementFlyTargetPos[i] = Utils.GetScreenPosition(pet.gameObject.transform.parent, Utils3D.FindUiCamera().transform);
            }
        }
    }

    /// <summary>
    /// Returns the board to an empty state without destroying the grid frames. Animation pools,
    /// walls, backs and goals are disposed rather than pooled, which is why Show rebuilds the pools
    /// each time. The pets and bosses lists are the caller's own instances and are cleared in
    /// place.
    /// </summary>
    private void Match3BoardReset()
    {
        State = Match3State.NONE;

        IsBoardInited = false;

        // выключить блокировку 
        EnableMatch3Blocker(false);

        tutorialActive = false;

        if (victoryMessage != null)
        {
            victoryMessage.Disable();
        }

        if (complimentMessage != null)
        {
            complimentMessage.Disable();
        }

        if (currentComboMessage != null)
        {
            currentComboMessage.Disable();
        }

        SelectedElementType = -1;
        shieldColor = -1;
        // Cancelling first moves used selection frames back to their stack, so the dispose loop
        // below also reaches them.
        CancelSelection(false);
        explodeElementCounter = 0;
        nextExplodeTime = 0f;
        lastPlayerMoveTime = 0f;
        possibleMove = null;

        if(wallFrames != null)
        {
            foreach(int xIndex in wallFrames.Keys)
            {
                if(wallFrames[xIndex] != null)
                {
                    foreach(int yIndex in wallFrames[xIndex].Keys)
                    {
                        if(wallFrames[xIndex][yIndex] != null)
                        {
                            wallFrames[xIndex][yIndex].Dispose();
                        }
                    }

                    wallFrames[xIndex].Clear();
                }
            }

            wallFrames.Clear();
        }
        
        if (backFrames != null)
        {
            foreach (int xIndex in backFrames.Keys)
            {
                if (backFrames[xIndex] != null)
                {
                    foreach (int yIndex in backFrames[xIndex].Keys)
                    {
                        if (backFrames[xIndex][yIndex] != null)
                        {
                            backFrames[xIndex][yIndex].Dispose();
                        }
                    }

                    backFrames[xIndex].Clear();
                }
            }

            backFrames.Clear();
        }

        if(elementFlyTargetPos != null)
        {
            elementFlyTargetPos.Clear();
        }

        if(selectedFrames != null)
        {
            selectedFrames.Clear();
        }

        if(elementFlyTargetPos != null)
        {
            elementFlyTargetPos.Clear();
        }

        // Fly frames are unsubscribed before disposal because AddOneFlyFrame subscribed them to
        // this form's handlers.
        if(flyElementsFrames != null)
        {
            for(int i = flyElementsFrames.Count - 1; i >= 0; i--)
            {
                BoardElementFrame flyFrame = flyElementsFrames.Pop();
                flyFrame.OnFallDownFinish -= onFallDownFinish;
                flyFrame.OnFlyAwayFromShield -= onFlyAwayFromShield;
                flyFrame.Dispose();
            }

            flyElementsFrames.Clear();
        }

        if(usedFlyElementsFrames != null)
        {
            for(int i = 0; i < usedFlyElementsFrames.Count; i++)
            {
                usedFlyElementsFrames[i].OnFallDownFinish -= onFallDownFinish;
                usedFlyElementsFrames[i].OnFlyAwayFromShield -= onFlyAwayFromShield;
                usedFlyElementsFrames[i].Dispose();
            }

            usedFlyElementsFrames.Clear();
        }

        if(finishedElementsFrames != null)
        {
            finishedElementsFrames.Clear();
        }

        if(selectionEffectFrames != null)
        {
            for (int i = selectionEffectFrames.Count - 1; i >= 0; i--)
            {
                BoardSelectionFrame selectionEffectFrame = selectionEffectFrames.Pop();
                selectionEffectFrame.Dispose();
            }

            selectionEffectFrames.Clear();
        }

        if(linkEffectFrames != null)
        {
            for(int i = linkEffectFrames.Count - 1; i >= 0; i--)
            {
                LinkElementFrame linkEffectFrame = linkEffectFrames.Pop();
                linkEffectFrame.Dispose();
            }

            linkEffectFrames.Clear();
        }

        if(usedLinkEffects != null)
        {
            for(int i = 0; i < usedLinkEffects.Count; i++)
            {
                usedLinkEffects[i].Dispose();
            }

            usedLinkEffects.Clear();
        }

        if(goalFrames != null)
        {
            foreach(int goalType in goalFrames.Keys)
            {
                goalFrames[goalType].Dispose();
            }

            goalFrames.Clear();
        }

        if(goalList != null)
        {
            goalList.Clear();
        }

        if(keys != null)
        {
            keys.Clear();
        }

        if(diamonds != null)
        {
            diamonds.Clear();
        }

        if(xBombs != null)
        {
            xBombs.Clear();
        }

        if(lockTimerBombs != null)
        {
            lockTimerBombs.Clear();
        }

        if(untouchableGems != null)
        {
            untouchableGems.Clear();
        }

        if(redDynamitesGems != null)
        {
            redDynamitesGems.Clear();
        }

        if(blueDynamitesGems != null)
        {
            blueDynamitesGems.Clear();
        }
        
        if(bossShield != null)
        {
            bossShield.Disable();
        }

        // Clearing these lists also empties the lists passed to SetEntitiesData, since only
        // references were stored.
        if(entityManager != null)
        {
            if(pets != null)
            {
                pets.Clear();
            }

            if(bosses != null)
            {
                bosses.Clear();
            }
        }
    }

    private void PlayerData_OnDiamondsChange(object sender, EventArgs e)
    {
        // Handler for playerData.OnDiamondsChange. It mirrors the diamond count into the top panel
        // text.
        leftPanelDiamonCountText.text = playerData.DiamondCount.ToString();
    }

    /// <summary>
    /// During a tutorial the back button does nothing. Otherwise it asks for confirmation, and only
    /// a yes reaches GoToLobby.
    /// </summary>
    public override void OnBackButton()
    {
        if(tutorialActive)
        {
            return;
        }

        formManager.PlaySound("click");

        formManager.ShowMessageBox
        (
            MessageBoxType.TwoButtonsMessage, "exit_confirm", "yes_text", "no_text",
            new FormManager.MessageBoxAcceptHandler(GoToLobby), null
        );
    }

    public void GoToLobby()
    {
        // Reports the level as not won, with moves used, moves left, bought moves and start time.
        formManager.FinishLevel(false, match3Manager.boardData.Level, FallenMoves, Moves, additionalMoves, startLevelTime);
    }

    /// <summary>
    /// One-shot handler added by Show. On its first run it adds walls and backs at the now-existing
    /// board frame positions, passes them to selectLogic, unsubscribes itself, and opens the board
    /// by setting IsBoardInited and the first-move flag.
    /// </summary>
    private void OnShowWallsUpdate(object sender, EventArgs e)
    {
        if(showWalls)
        {
            // отобразить стены
            if ((formManager != null) && (match3Manager != null))
            {
                AddWallFrames(match3Manager.boardData.Walls);
                match3Manager.selectLogic.SetWallsData(wallFrames);

                AddBackFrames(match3Manager.boardData.Backs);
                match3Manager.selectLogic.SetBacksData(backFrames);
            }

            showWalls = false;
            RootControl.OnUpdate -= OnShowWallsUpdate;

            startGameMoveFlag = true;
            IsBoardInited = true;
        }
    }

    /// <summary>
    /// Builds the board for the current boardData. Pools and frames are created before gem data is
    /// placed, goals and abilities follow, and walls are deferred to OnShowWallsUpdate.
    /// showEntities runs outside the data guard, so SetEntitiesData must have been called first.
    /// </summary>
    public override void Show()
    {
        base.Show();

        if ((formManager != null) && (match3Manager != null) && (match3Manager.boardData != null))
        {
            // Clearing this makes the first board update force a full fall before the player can
            // act.
            firstFalling = false;
            AddFrames();
            AddLinkEffectFrames();
            AddFlyFrames();
            AddSelectionFrames();            
            SetFramesData(match3Manager.boardData.Gems);
            
            petPodium.sprite = formManager.GetItemIcon("podium_0" + playerData.Setting + "_x2");
            petPodium.SetNativeSize();

            // Example: on a non-HD GUI a podium with native height 40 becomes 120 tall, and its
            // width is set to the screen width divided by ScreenCoef.
            float size = formManager.guiResHD ? PODIUM_SIZE_MULTIPLIER : 3;
            petPodium.rectTransform.sizeDelta = new Vector2(Screen.width / config.ScreenCoef, petPodium.rectTransform.rect.height * size);
            Moves = match3Manager.boardData.MaxMoves;

            // Also sets the egg colour for the starting move count, for example green for 20
            // moves.
            SetMovesCount(Moves);

            FallenMoves = 0;

            if (levelTitleText != null)
            {
                levelTitleText.text = localizationManager.Translate("location_level") + " " + match3Manager.boardData.Level;
            }

            // The back button is hidden when a level is won, so it is shown again for each new
            // level.
            if((BackToMapButton != null) && (! BackToMapButton.gameObject.activeSelf))
            {
                BackToMapButton.gameObject.SetActive(true);
            }

            EnableAbilityInfo(false);
            AddGoalFrames();
            AddAbilityFrames();
            match3CheckersBgImage.sprite = formManager.GetBigItemIcon(playerData.Setting.ToString());

            // The first hint may appear 3 s after the board opens.
            lastPlayerMoveTime = Time.time + SHOW_POSSIBLE_MOVE_TIME;
            showWalls = true;
            RootControl.OnUpdate += OnShowWallsUpdate;

            // Example: the second opening of level 5 leaves countEntrees[5] == 2 and adds one to
            // the overall total.
            sumCountEntrees++;
            int level = match3Manager.boardData.Level;
            int count = 0;
            if (!countEntrees.TryGetValue(level, out count))
            {
                countEntrees.Add(level, count);
            }
            count += 1;
            countEntrees[level] = count;
        }

        showEntities();

        // A fresh result object, so the diamonds, keys, gold and platina counted by CollectPrizes
        // start at zero for this level.
        playerData.GameResultData = new PlayerPersistentData.GameResult();

        InitPetPositionForGems();

        formManager.MusicController.PlayGameTheme();

        if (topPanel != null)
        {
            topPanel.gameObject.SetActive(true);
        }

        if (levelManager != null)
        {
            levelManager.ShowLevelBackground();

            levelManager.PlayLevelAnim();
            // The first board update overrides this with STATE_FALLING through the firstFalling
            // check once the board is initialised.
            State = Match3State.STATE_LEVEL_MOVING;
        }

        startLevelTime = DateTime.Now;
    }

	/// <summary>
	/// Resets state, then disposes every grid frame and ability frame so the next Show can rebuild
	/// them from empty collections.
	/// </summary>
	public override void Hide()
	{
        IsBoardInited = false;

        levelManager.HideLevelBackground();

        Match3BoardReset();

        // delete old frames
        if (frames != null)
        {
            for (int row = 0; row < frames.Count; row++)
            {
                for (int col = 0; col < frames[row].Count; col++)
                {
                    frames[row][col].Dispose();
                }

                frames[row].Clear();
            }

            frames.Clear();
        }

        // delete old abilities
        if (frames != null)
        {
            foreach (int key in abilityFrames.Keys)
            {
                abilityFrames[key].OnShowInfoClick -= onShowAbilityInfoClick;
                abilityFrames[key].OnShowAbilityBuyClick -= onShowAbilityBuyClick;
                abilityFrames[key].Dispose();
            }
            
            abilityFrames.Clear();
        }

		base.Hide();
	}

    /// <summary>
    /// Unsubscribes external events, then disposes the grid, ability frames, messages, shield and
    /// hand. Match3BoardReset runs after those are nulled; its null checks skip them. The method
    /// finishes by dropping control references.
    /// </summary>
    public override void Dispose()
	{
        if(levelManager != null)
        {
            // Removing a freshly built EventHandler works because delegates compare equal when
            // their target and method match.
            levelManager.OnLevelAnimFinish -= new EventHandler(OnLevelAnimFinish);
        }

        if(RootControl != null)
        {
            RootControl.OnUpdate -= OnMatch3BoardUpdate;
        }

        // delete old frames
        if(frames != null)
        {
            for(int row = 0; row < frames.Count; row++)
            {
                for(int col = 0; col < frames[row].Count; col++)
                {
                    frames[row][col].Dispose();
                }

                frames[row].Clear();
            }

            frames.Clear();
        }

        // delete old abilities
        if(frames != null)
        {
            foreach(int key in abilityFrames.Keys)
            {
                abilityFrames[key].OnShowInfoClick -= onShowAbilityInfoClick;
                abilityFrames[key].OnShowAbilityBuyClick -= onShowAbilityBuyClick;
                abilityFrames[key].Dispose();
            }

            abilityFrames.Clear();
        }

        if(victoryMessage != null)
        {
           victoryMessage.Dispose();
           victoryMessage = null;
        }

        if(complimentMessage != null)
        {
            complimentMessage.Dispose();
            complimentMessage = null;
        }

        if(currentComboMessage != null)
        {
            currentComboMessage.Dispose();
            currentComboMessage = null;
        }

        if(bossShield != null)
        {
            bossShield.Dispose();
            bossShield = null;
        }

        if(tutorialHand != null)
        {
            tutorialHand.Dispose();
            tutorialHand = null;
        }

        if (msgComboHolder != null)
        {
            msgComboHolder = null;
        }

        Match3BoardReset();

        framesPanel = null;
        framesPanelGrid = null;

        BackToMapButton = null;
        match3CheckersBgImage = null;
        violetPetHolder = null;
        redPetHolder = null;
        greenPetHolder = null;
        bluePetHolder = null;
        yellowPetHolder = null;

        movesCountText = null;
        levelTitleText = null;
        movesGreenEggImage = null;
        movesOrangeEggImage = null;
        movesRedEggImage = null;

        musicToggle = null;
        soundFxToggle = null;

        msgCompleteHolder = null;
        msgComplimentHolder = null;
        msgComboHolder = null;
        topPanel = null;

        petPodium = null;

        abilityPanel = null;
        violetAbilityHolder = null;
        redAbilityHolder = null;
        greenAbilityHolder = null;
        yellowAbilityHolder = null;
        blueAbilityHolder = null;

        linkEffectContainer = null;
        selectionEffectContainer = null;
        hitEffectContainer = null;
        explodeElementsContainer = null;

        wallsContainer = null;
        backsContainer = null;

        formBlocker = null;

        leftPanelGlow = null;
        rightPanelGlow = null;

        config = null;

        playerData.OnDiamondsChange -= PlayerData_OnDiamondsChange;

        base.Dispose();
    }

	/// <summary>
	/// Stores references only. Match3BoardReset later clears these same list instances in place.
	/// </summary>
	public void SetEntitiesData(List<Entity> pets, List<Entity> bosses, Entity effect)
	{
		this.pets = pets;
		this.bosses = bosses;
		this.effect = effect;
	}

	private Entity getCurrentBoss()
	{
		if((bosses != null) && (bosses.Count > 0))
		{
			return bosses[0];
		}

		return null;
	}

	/// <summary>
	/// Maps a gem colour to the first active pet of the matching type: 1 yellow, 2 red, 3 purple, 4
	/// blue, 5 green. Any other value, or a missing pet, returns null.
	/// </summary>
	private Entity getPetByGemColor(int type)
	{
		if(pets != null)
		{
			foreach(Entity pet in pets)
			{
				PetBehaviour petBehaviour = pet.CurrentBehaviour() as PetBehaviour;

				if(petBehaviour == null) continue;

			    if(type == 1 && petBehaviour.PetData.PetType == PetType.Yellow)
			    {
				    return pet;
			    }
			    else if(type == 2 && petBehaviour.PetData.PetType == PetType.Red)
			    {
				    return pet;
			    }
			    else if(type == 3 && petBehaviour.PetData.PetType == PetType.Purple)
			    {
				    return pet;
			    }
			    else if(type == 4 && petBehaviour.PetData.PetType == PetType.Blue)
			    {
				    return pet;
			    }
			    else if(type == 5 && petBehaviour.PetData.PetType == PetType.Green)
			    {
				    return pet;
			    }
				
			}
		}

		return null;
	}

	/// <summary>
	/// Recomputes the damage the current chain and its blazed frames would deal, stored per gem in
	/// currentDamages and summed in currentDamage. Example: 7 red gems whose pet deals 40 give a
	/// multiplier of 1.2, so seven entries of 48 and a total of 336.
	/// </summary>
	private void calcDamage()
	{
		currentDamages.Clear();

        // The animated health restarts from the boss's real health each time, so repeated previews
        // while dragging do not stack.
        if(bosses.Count > 0)
        {
            Entity bossEntity = bosses[0];
            BossData bossData = (bossEntity.CurrentBehaviour() as BossBehaviour).BossData;
            tmpAnimBossHealth = bossData.Health;
        }
        
		foreach(BoardElementFrame frame in selectedFrames)
        {
            int damage = calcDamageForFrame(frame);

			if(damage > 0 )
			{
				currentDamages.Add(damage);
			}
        }

        // Blazed frames already in the chain are skipped so a gem is never counted twice.
        foreach(BoardElementFrame frame in blazedFrames)
        {
            if(selectedFrames.Contains(frame))
            {
                continue;
            }

            int damage = calcDamageForFrame(frame);

            if(damage > 0)
            {
                currentDamages.Add(damage);
            }
        }

        // Only frames with positive damage are counted, so shielded, frozen, locked or
        // non-playable frames do not advance the ability damage progress.
        MaxDamagesCount = currentDamages.Count;
		currentDamage = 0;

		for (int i = 0; i < currentDamages.Count; i++)
		{
			// Math.Round rounds halves to even: 55 at a 1.5 combo is 82.5, which becomes 82.
			currentDamages[i] = (int)Math.Round(currentDamages[i] * comboMultiplier);
			currentDamage += currentDamages[i];
		}
	}

    private int calcDamageForFrame(BoardElementFrame frame)
    {
        int damage = 0;

        // Zero damage unless the element is playable, unfrozen, unlocked and not of the boss's
        // shield colour.
        if(frame.Data.Playable && !frame.Data.IsFreezed && !frame.Data.Locked && shieldColor != frame.Data.ElementType[0])
        {
            int type = frame.Data.ElementType[0];
            Entity pet = getPetByGemColor(type);

            // в матче элемент относится к деф элементам а питомца с таким типом нет, тогда урон будет из штатного
            if(pet == null)
            {
                // The fallback applies only for colours 1 to 5; types whose index lies past the
                // five defaults deal 0.
                damage = (defaultDamages.Count > type - 1) ? defaultDamages[type - 1] : 0;
            }
            else
            {
                damage = (pet.CurrentBehaviour() as PetBehaviour).PetData.GetDamage();
            }
        }

        return damage;
    }

	private void showDamage()
	{
		bossHealthBar.ShowDamage(currentDamage);
    }

    /// <summary>
    /// Updates the health bar preview. The damage particle plays only when the preview grew since
    /// the last call, for example from 110 to 165 but not from 165 to 110.
    /// </summary>
    private void showAvailableDamage()
    {
        int currentAvailableDamage = currentDamage;
        bool showDamageParticle = false;

        // определяем базовый урон за счет которго нужно будет делать взрывы
        if(prevDamage < currentAvailableDamage)
        {
            showDamageParticle = true;
        }

        prevDamage = currentAvailableDamage;

        bossHealthBar.ShowAvailableDamage(currentAvailableDamage, showDamageParticle);
    }

	/// <summary>
	/// Called once per gem that reaches the boss. It takes the first pending damage, lowers the
	/// animated health, and reports progress as damages applied so far, for example 1 of 5 after
	/// the first hit.
	/// </summary>
	private void startApplyDamage()
	{
		if(currentDamages.Count > 0)
		{
			tmpAnimBossHealth -= currentDamages[0];
			currentDamages.RemoveAt(0);

            SetAblilityDamageProgress(SelectedElementType, MaxDamagesCount - currentDamages.Count);

            bossHealthBar.SetNewHealth(tmpAnimBossHealth);

			Entity boss = getCurrentBoss();

			if(boss != null)
			{
				(boss.CurrentBehaviour() as BossBehaviour).ShowHitEffect();
			}
		}
	}

	/// <summary>
	/// Applies the move's total damage to the real boss data, carrying leftovers to the next boss.
	/// Example: bosses with 100 and 80 health hit for 150: the first dies (100 &lt;= 150) leaving
	/// 50, and the second drops to 30.
	/// </summary>
	private void applyDamage()
	{
		bossWasRemoved = false;

		while((currentDamage > 0) && (bosses.Count > 0))
		{
			Entity boss = bosses[0];
		    BossBehaviour bossBehaviour = (boss.CurrentBehaviour() as BossBehaviour);
            BossData bossData = bossBehaviour.BossData;

			// A strict comparison, so damage equal to the remaining health kills the boss.
			if(bossData.Health > currentDamage)
			{
				bossData.Health -= currentDamage;
				currentDamage = 0;
                // Range(0, 100) yields 0 to 99, so "spit_boss" is picked for 49 of the 100 values.
                string audioClipName = (UnityEngine.Random.Range(0, 100) > 50) ? "spit_boss" : "spit_boss_2";
                formManager.PlaySound(boss.GetAudioSource(), audioClipName);
            }
			else
			{
                // The snout position is captured before the boss is disposed, because
                // StartBossPrizeFly launches the prizes from there later.
                bossPosition = Camera.main.WorldToScreenPoint((bosses[0].CurrentBehaviour() as BossBehaviour).SnoutPosition.position);
                // Prizes are copied into a fixed 12-slot array whose index becomes the prize's
                // element type, so a boss's Prizes must not be longer than 12.
                bossData.Prizes.CopyTo(bossPrizes);

				currentDamage -= bossData.Health;
				bosses.Remove(boss);

                bossBehaviour.Dispose();

                //Убит босс уменьшаем счетчик для задания
                int goalCount = GetGoalCount(0);
                // Goal index 0 counts boss kills; it is only lowered while still positive.
                if (goalCount > 0)
                {
                    SetGoalCount(0, goalCount - 1);
                }

                bossWasRemoved = true;
                bossPrizeActive = true;

                effect.AttachToTransform(bossHolder.transform);
                (effect.CurrentBehaviour() as ExplosionEffectBehaviour).Show();
			}
		}

		// After a kill the next boss is shown and previewed, but its bar and shield stay hidden
		// until the next level animation finishes.
		if(bossWasRemoved)
		{
			showBoss();
            showAvailableDamage();
            bossHealthBar.Disable();
            bossShield.Disable();
        }

        if(bosses.Count == 0)
        {
            bossWasRemoved = false;
            bossHealthBar.Disable();

            shieldColor = -1;
            bossShield.Data = null;
            bossShield.Disable();
        } 
	}

    /// <summary>
    /// Определим какой комплимент и множитель покажем после сбора определенного 
    /// количества игровых элементов
    /// </summary>
    /// <param name="selecteElements">Выбранные элементы</param>
    private void setComboMultiplier(Int32 selecteElements)
	{
		// Thresholds are strict: 6 to 10 gems give 1.2 and compliment 1, 11 to 15 give 1.5 and
		// compliment 2, 16 or more give 2.0 and compliment 3; 5 or fewer reset to 1.0 and 0.
		float tmpComboMultiplier = 1f;
        complimentMsgIdx = 0;
        
        // Установить комбо и комплимент
		if(selecteElements > 5)
		{
			tmpComboMultiplier = 1.2f;
            complimentMsgIdx = 1;
        }
	
		if(selecteElements > 10)
		{
			tmpComboMultiplier = 1.5f;
            complimentMsgIdx = 2;
        }
	
		if(selecteElements > 15)
		{
			tmpComboMultiplier = 2.0f;
            complimentMsgIdx = 3;
		}

	    // The combo message appears only when the multiplier changes. Dropping back to 1.0, as
	    // CancelSelection does, shows "COMBO X1.0".
	    if(comboMultiplier != tmpComboMultiplier)
		{
			comboMultiplier = tmpComboMultiplier;
			showComboMessage(comboMultiplier, complimentMsgIdx);
		}

	    if(selecteElements > 0)
		{
            Int32 sound = selecteElements;

            // звуки только до 20
            if (sound > 20)
            {
                sound = selecteElements - 20;
            }
			// The sound name is the chain length padded to two digits, so 7 plays "select_07" and
			// 12 plays "select_12".
			formManager.PlaySound("select_" + (selecteElements > 9 ? selecteElements.ToString() : "0" + selecteElements.ToString()));
		}
	}

	/// <summary>
	/// Attaches each pet to the holder of its colour and shows it, then shows the first boss. Every
	/// pet must be one of the five colour types, since any other leaves the holder null.
	/// </summary>
	private void showEntities()
	{
		foreach(Entity pet in pets)
		{
			PetBehaviour petBehaviour = pet.CurrentBehaviour() as PetBehaviour;

            PetType petType = petBehaviour.PetData.PetType;
            GuiControl petHolder = null;
			switch(petType)
            {
			    case PetType.Blue:
                    petHolder = bluePetHolder;
				break;
			    case PetType.Green:
                    petHolder = greenPetHolder;
                break;
			    case PetType.Purple:
                    petHolder = violetPetHolder;
				break;
			    case PetType.Red:
                    petHolder = redPetHolder;
				break;
			    case PetType.Yellow:
                    petHolder = yellowPetHolder;
				break;
            }

			pet.AttachToTransform(petHolder.transform);
            petBehaviour.Show();
        }

        // With no boss, the level animation starts at once and the bar and shield stay hidden.
        showBoss();

        // для вариантов boss_pet
        if (bosses.Count == 0)
        {
            levelManager.PlayLevelAnim();
            bossHealthBar.Disable();

            shieldColor = -1;
            bossShield.Disable();
        }
    }

	/// <summary>
	/// Brings the front boss on stage, loads its health into the bar, and copies its shield colour
	/// into shieldColor and the shield frame data.
	/// </summary>
	private void showBoss()
	{
		if(bosses.Count > 0)
		{
			Entity boss = bosses[0];
			BossBehaviour bossBehaviour = boss.CurrentBehaviour() as BossBehaviour;

            bossBehaviour.Appear();
            boss.AttachToTransform(levelManager.GetBossHolder());

            bossHealthBar.SetInitalHealthData(bossBehaviour.BossData.StartHealth, bossBehaviour.BossData.Health, bossBehaviour.BossData.GetHealthBarShiftY());

            shieldColor = bossBehaviour.BossData.ShieldColor;
            bossShield.Data = new BoardElementData(new int[] { shieldColor, 1, 0 }, -1, -1, 0, false);
        }
    }

    private void PlayLevelAnim()
    {
        if (levelManager != null)
        {
            	levelManager.PlayLevelAnim();
        }

        if(formManager != null)
        {
            formManager.PlaySound("move_level");
        }
    }

	/// <summary>
	/// Hides every selector and restores its scale, then shows and animates the one for the given
	/// colour if that pet is active. The colour is cast straight to PetType for the lookup, and the
	/// selector index is (int)petType - 1, so both rely on PetType numbering matching colours 1 to
	/// 5.
	/// </summary>
	private void setSelectedPet(int elementType)
	{
		PetType petType = PetType.None;

		switch(elementType)
		{
		    case 1:
			    petType = PetType.Yellow;
			break;
		    case 2:
			    petType = PetType.Red;
			break;
		    case 3:
			    petType = PetType.Purple;
			break;
		    case 4:
			    petType = PetType.Blue;
			break;
		    case 5:
			    petType = PetType.Green;
			break;
		}

		for (int i = 0; i < selectors.Length; i++)
		{
			if (selectors[i].gameObject.activeSelf)
			{
				selectors[i].gameObject.SetActive(false);
                selectors[i].gameObject.transform.localScale = new Vector3(2f, 2f, 2f);
            }
		}

        // корректируем цвета только при старте когда выбираем гемы
        Dictionary<PetType, PetData> dictionary = playerData.GetActivePets();
        // For -1 or an inactive colour the method stops here, leaving all selectors hidden.
        if (!dictionary.ContainsKey((PetType)elementType))
        {
            return;
        }

        if(petType != PetType.None)
		{
			GuiControl selector = selectors[(int)petType - 1];
			selector.gameObject.SetActive(true);

			RotateControlEffect selectorEffect = selector.GetComponent<RotateControlEffect>();
            selectorEffect.Stop();
			selectorEffect.Rotate(new Vector3(0, 0, 1), 180f);

            ScaleControlEffect selectorEffect2 = selector.GetComponent<ScaleControlEffect>();
			selectorEffect2.Reset();
			setPetSelectorScaleParams(selectorEffect2);
        }
	}

    private void setPetSelectorScaleParams(ScaleControlEffect scaleEffect)
    {
        ScaleControlEffect scaleControlEffect = scaleEffect;
        // Scales from 3 back to 2 over two 0.5 s steps; petSelectorScaleEffectFinish restarts it,
        // so the ring keeps pulsing.
        List<Vector3> scales = new List<Vector3>() { new Vector3(3f, 3f, 3f), new Vector3(2f, 2f, 2f) };
        scaleControlEffect.Scale(scales, new List<float>() { 0.5f, 0.5f });
    }

    private void petSelectorScaleEffectFinish(object sender, EventArgs e)
	{
        ScaleControlEffect scaleControlEffect = sender as ScaleControlEffect;
        setPetSelectorScaleParams(scaleControlEffect);
    }

    /// <summary>
    /// Shows the bar once the level has moved. A positive shieldColor also shows the shield just
    /// below the centre and lifts the bar by 50 units to make room.
    /// </summary>
    private void OnLevelAnimFinish(object sender, EventArgs e)
    {
        if ((bosses.Count > 0))
        {
            bossHealthBar.Enable();

            if (shieldColor > 0)
            {
                bossShield.Enable();
                bossShield.SetScreenPosition(new Vector3(0, -10, 0));
                bossHealthBar.SetScreenPosition(new Vector3(0, 50f, 0));
            }
            else
            {
                bossHealthBar.SetScreenPosition(Vector3.zero);
            }
        }
    }

    /// <summary>
    /// Idle and Win both call Show, so only Attack differs. A colour of -1 or a missing pet does
    /// nothing.
    /// </summary>
    private void PlayPetAnimation(int elementType, PetAnimation anim)
    {
        if (elementType == -1)
        {
            return;
        }

		Entity pet = getPetByGemColor(elementType);

        if ((pet != null) && (pet.CurrentBehaviour() is PetBehaviour))
		{
            PetBehaviour petBehaviour = pet.CurrentBehaviour() as PetBehaviour;

            if (petBehaviour != null)
            {
                switch (anim)
                {
                    case PetAnimation.Idle:
                    case PetAnimation.Win:
                        petBehaviour.Show();
                        break;

                    case PetAnimation.Attack:
                        petBehaviour.Attack();
                        break;
                }
            }
		}
    }

    /// <summary>
    /// The grid is stored as frames[col][row]; out-of-range indices return null instead of
    /// throwing, which lets callers probe neighbours freely.
    /// </summary>
    private BoardElementFrame GetFrameByIndex(int row, int col)
    {
        if ((col >= 0) && (col < frames.Count) && (row >= 0) && (row < frames[col].Count))
        {
            return frames[col][row];
        }

        return null;
    }

    private BoardElementFrame GetWallByIndex(int row, int col)
    {
        if (wallFrames.ContainsKey(col) && wallFrames[col].ContainsKey(row))
        {
            return wallFrames[col][row];
        }

        return null;
    }

    private BoardElementFrame GetBackByIndex(int row, int col)
    {
        if (backFrames.ContainsKey(col) && backFrames[col].ContainsKey(row))
        {
            return backFrames[col][row];
        }

        return null;
    }

    /// <summary>
    /// While a chain is active, interactable frames of other colours that cannot collide are dimmed
    /// to alpha 0.5; on cancel every interactable frame returns to 1.
    /// </summary>
    private void SelectFrameByType(bool isSelected, int elementType)
    {
        // обновим прозрачность фреймов, с которым можно создавать линии
        // те выбранные гемы, и те которые можно будет выбрать дальше, все остальные
        // будут с половинной прозрачностью
        for (int i = 0; i < frames.Count; i++)
        {
            for (int j = 0; j < frames[i].Count; j++)
            {
                if ((frames[i][j].Data != null) && (frames[i][j].Data.Interactable))
                {
                    float alpha = 1f;

                    if (
                        (frames[i][j].Data.ElementType[0] != elementType) && 
                        (!frames[i][j].Data.CanCollide) && isSelected)
                    {
                        alpha = 0.5f;
                    }

                    frames[i][j].SetAlpha(alpha);
                }
            }
        }

        setSelectedPet(elementType);
    }

    /// <summary>
    /// устанавливает возможность для касания всех игровыых элементов
    /// </summary>
    /// <param name="enable">Если true - можно, если false - нет</param>
    private void EnbaleAllInteractableFrames(bool enable)
    {
        // Runs after each phase's flights end. It shows every interactable gem again, clears
        // IsFalling, and plays the landing animation once for frames moveGemDown flagged with
        // NeedFallAnim.
        for (int i = 0; i < frames.Count; i++)
        {
            for (int j = 0; j < frames[i].Count; j++)
            {
                if ((frames[i][j].Data != null) && (frames[i][j].Data.Interactable))
                {
                    frames[i][j].EnableGem(enable);
                    frames[i][j].IsFalling = false;

                    if (frames[i][j].Data.NeedFallAnim)
                    {
                        frames[i][j].PlayAnimation();
                        frames[i][j].Data.NeedFallAnim = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Bounds-checked like GetFrameByIndex, so off-grid coordinates are ignored.
    /// </summary>
    private void EnableFrameHighlight(int row, int col, bool enable)
    {
        if ((col >= 0) && (col < frames.Count) && (row >= 0) && (row < frames[col].Count))
        {
            frames[col][row].EnableHightlight(enable);
        }
    }

    private void PlayFrameAnimation(int row, int col)
    {
        if ((col >= 0) && (col < frames.Count) && (row >= 0) && (row < frames[col].Count))
        {
            frames[col][row].PlayAnimation();
        }
    }

    /// <summary>
    /// Добавим фрейм для выделенной позиции в коллекцию выделенных
    /// </summary>
    /// <param name="row">Строка</param>
    /// <param name="col">Колонка</param>
    private void AddSelectedFrameToList(int row, int col)
    {
        // получим фрейм для позиции
        BoardElementFrame frame = GetFrameByIndex(row, col);

        // и добавим его для списка выделенных
        if ((frame != null) && (!selectedFrames.Contains(frame)))
        {
            // Each addition refreshes neighbour highlights and the combo multiplier. A frame
            // already in the chain is not added twice, which is what lets backtracking work.
            selectedFrames.Add(frame);
            CheckNeighboursCollide(selectedFrames);
            setComboMultiplier(selectedFrames.Count);

            // The "three_gem" cue plays only at the moment the chain reaches exactly three.
            if (selectedFrames.Count == 3)
            {
                formManager.PlaySound("three_gem");
            }
        }
    }

    /// <summary>
    /// Backtracking. When the pointer re-enters the second-to-last chain frame, the last one is
    /// dropped. Example: chain A, B, C and pointer back on B leaves A, B, unhighlights C, and
    /// returns B's link effect to the pool.
    /// </summary>
    private void RemovePrevSelectedFrame(int row, int col)
    {
        if (selectedFrames.Count < 2)
        {
            return;
        }

        BoardElementFrame frame = GetFrameByIndex(row, col);
        BoardElementFrame prevFrame = selectedFrames[selectedFrames.Count - 2];

        if (frame == prevFrame)
        {
            BoardElementFrame lastFrame = selectedFrames[selectedFrames.Count - 1];
            if (lastFrame.Data != null)
            {
                lastFrame.Data.IsSelected = false;
                EnableFrameHighlight(lastFrame.Data.Row, lastFrame.Data.Col, lastFrame.Data.IsSelected);
                PlayFrameAnimation(lastFrame.Data.Row, lastFrame.Data.Col);

                HideLinkEffectStack(prevFrame.LinkEffect);
                PlayLinkEffectsAnimation();

                prevFrame.LinkEffect = null;
            }

            selectedFrames.RemoveAt(selectedFrames.Count - 1);

            Sos.Debug("REMOVE New element in List " + row + ", " + col + "  COUNT == " + selectedFrames.Count);
            CheckNeighboursCollide(selectedFrames);
            setComboMultiplier(selectedFrames.Count);
        }
    }

    /// <summary>
    /// Clears the chain and every preview. With explosionActive, called right after blowUp, it also
    /// strips Data from frames being destroyed so later phases see empty cells.
    /// </summary>
    private void CancelSelection(bool explosionActive)
    {
        SelectFrameByType(false, -1);
        // This must run before the loops below. Without an explosion it restores the original
        // icons and empties blazedFrames; with one it makes the changed icons permanent and keeps
        // blazedFrames for the clean-up further down.
        resetAllBlazedGems(explosionActive);

        Sos.Debug("Cancel Selection: selected count == " + selectedFrames.Count);

        // убираем индикацию в том числе
        // а так же ссылку на игровые элементы после взрывов
        // это делается для того чтобы те взаимодействия над фреймами уже
        // завершились и не было нули при необходимости обращения к данным
        for (int i = 0; i < selectedFrames.Count; i++)
        {
            if (selectedFrames[i].Data != null)
            {
                selectedFrames[i].Data.IsSelected = false;
                selectedFrames[i].Data.IsHovered  = false;
                selectedFrames[i].Data.IsPreview  = false;

                EnableFrameHighlight(selectedFrames[i].Data.Row, selectedFrames[i].Data.Col, false);

                // при сбросе, убираем, так как это эффекты для выделения
                if (selectedFrames[i].LinkEffect != null)
                {
                    HideLinkEffectStack(selectedFrames[i].LinkEffect);
                    selectedFrames[i].LinkEffect = null;
                }

                // теперь если нужно удалить фрейм и был выбран удалим
                if (explosionActive && removedFrames.Contains(selectedFrames[i]))
                {
                    selectedFrames[i].Data = null;
                }
            }
        }

        selectedFrames.Clear();

        // очищаем удаляемые фреймы
        for (int i = 0; i < removedFrames.Count; i++)
        {
            if (removedFrames[i].Data != null)
            {
                removedFrames[i].Data.IsSelected = false;
                removedFrames[i].Data.IsPreview = false;

                EnableFrameHighlight(removedFrames[i].Data.Row, removedFrames[i].Data.Col, removedFrames[i].Data.IsSelected);

                if (explosionActive)
                {
                    // Types 9 and 17 keep their data, because blowUp changed them in place instead
                    // of destroying them.
                    bool keepFrame = removedFrames[i].Data.ElementType[0] == 9;
                    keepFrame      = keepFrame || (removedFrames[i].Data.ElementType[0] == 17);

                    if(!keepFrame)
                    {
                        removedFrames[i].Data = null;
                    }
                }
            }
        }

        collidedFrames.Clear();

        for (int i = 0; i < blazedFrames.Count; i++)
        {
            if (blazedFrames[i].Data != null)
            {
                blazedFrames[i].Data.IsSelected = false;
                blazedFrames[i].Data.IsPreview = false;
                EnableFrameHighlight(blazedFrames[i].Data.Row, blazedFrames[i].Data.Col, blazedFrames[i].Data.IsSelected);
                if (explosionActive)
                {
                    bool keepFrame = blazedFrames[i].Data.ElementType[0] == 9;
                    keepFrame = keepFrame || (blazedFrames[i].Data.ElementType[0] == 17);

                    if (!keepFrame)
                    {
                        blazedFrames[i].Data = null;
                    }
                }
            }
        }

        blazedFrames.Clear();

        // если был создан взрыв, все фреймы селект уходят в стек
        HideAllSelectionFramesToStack();
        setSelectedPet(-1);

        if (explosionActive)
        {
            CancelTutorialSelection();
        }

        Sos.Debug("CancelSelection COUNT == " + selectedFrames.Count);
        // Called with 0, this resets the combo multiplier and the compliment index to their base
        // values.
        setComboMultiplier(selectedFrames.Count);
    }

    /// <summary>
    /// Получим отдельный фрейм селекта по индексу
    /// </summary>
    /// <param name="index">Индекс</param>
    /// <returns>Фрейм</returns>
    private BoardElementFrame GetSelectedFrameByIndex(int index)
    {
        // Bounds-checked access into the chain; an index outside the chain returns null.
        if ((index >= 0) && (index < GetSelectedFrameCount()))
        {
            return selectedFrames[index];
        }

        return null;
    }

    /// <summary>
    /// Получит количество выбранных элементов
    /// </summary>
    /// <returns>Колиество выбранных элементов</returns>
    private int GetSelectedFrameCount()
    {
        // Treats a null list as an empty chain.
        return (selectedFrames == null) ? 0 : selectedFrames.Count;
    }

    /// <summary>
    /// Unhighlights the previous collision set, asks selectLogic for the frames the new chain would
    /// collide with, and highlights those.
    /// </summary>
    private void CheckNeighboursCollide(List<BoardElementFrame> selectedList)
    {
        for (int i = 0; i < collidedFrames.Count; i++)
        {
            if(collidedFrames[i] != null)
            {
                collidedFrames[i].EnableHightlight(false);
            }
        }

        collidedFrames.Clear();
        collidedFrames = match3Manager.selectLogic.GetCollidedNeighbours(selectedList);

        for(int i = 0; i < collidedFrames.Count; i++)
        {
            if(collidedFrames[i] != null)
            {
                collidedFrames[i].EnableHightlight(true);
            }
        }
    }

    /// <summary>
    /// Adds each prize's Count to the level result by element type: 6 to diamonds, 7 to keys, 10 to
    /// gold, 11 to platina. Other types are ignored.
    /// </summary>
    private void CollectPrizes(List<BoardElementFrame> prizeList)
    {
        for (int i = 0; i < prizeList.Count; i++)
        {
            switch (prizeList[i].Data.ElementType[0])
            {
                case 6:
                    playerData.GameResultData.collectedDiamonds += prizeList[i].Data.Count;
                    break;
                case 7:
                    playerData.GameResultData.collectedKeys += prizeList[i].Data.Count;
                    break;
                case 10:
                    playerData.GameResultData.collectedGold += prizeList[i].Data.Count;
                    break;
                case 11:
                    playerData.GameResultData.collectedPlatina += prizeList[i].Data.Count;
                    break;
            }
        }
    }

    /// <summary>
    /// Commits the chain as a move. The compliment is shown before CancelSelection because that
    /// call resets complimentMsgIdx to 0. blowUp must run before it too, since blowUp reads the
    /// IsSelected and Blazed flags that CancelSelection clears.
    /// </summary>
    private void TryExplodeLine()
    {
        EnableMatch3Blocker(true);

        // ставим анимацию для комплимента
        showСomplimentMessage(complimentMsgIdx);

        blowUp(selectedFrames);
        CancelSelection(true);

        Moves--;
        SetMovesCount(Moves);
        FallenMoves++;
    }

    /// <summary>
    /// Turns each destroyed or blazed frame into a fly frame copy at its position and hides the
    /// board gem. It then computes damage while selectedFrames still holds the chain, because
    /// blowUp calls this before CancelSelection runs.
    /// </summary>
    private void AddExplodeFrames()
    {
        if ((shieldColor == SelectedElementType) && (shieldColor != -1))
        {
            formManager.PlaySound("block_boss");
        }

        BoardElementFrame frame = null;

        for(int i = 0; i < removedFrames.Count; i++)
		{
			frame = removedFrames[i];
			BoardElementData data = frame.Data;
			if(data == null)
            {
				continue;
			} 

			// The copy is non-interactable, so input and falling ignore it. Highlight is on so the
			// flying gem looks selected.
			BoardElementData data2 = new BoardElementData(data.ElementType, data.Col, data.Row, -1, false);
			data2.Interactable = false;
			SetFlyFrameFromStack(data2, frame.GetScreenPosition(), true);

            // данные с фрейма чистим только для тех гемов по которым не идет анимация
            if (data.ElementType[0] != 9)
            {
                // Type 9 frames stay visible, since blowUp may keep them on the board with a
                // changed icon.
                frame.EnableGem(false);
            }
        }

		for(int i = 0; i < blazedFrames.Count; i++)
        {
			frame = blazedFrames[i];
			BoardElementData data = frame.Data;

			if(data == null)
            {
				continue;
			}

			if (removedFrames.Contains(frame))
            {
				continue;
			}

            // Type 17 frames caught by a bomb stay on the board (blowUp only resets them), so no
            // fly copy is made.
            if(data.ElementType[0] == 17)
            {
                continue;
            }

            BoardElementData data2 = new BoardElementData(data.ElementType, data.Col, data.Row, -1, false);
			data2.Interactable = false;
			SetFlyFrameFromStack(data2, frame.GetScreenPosition(), true);

            // данные с фрейма чистим только для тех гемов по которым не идет анимация
            if (data.ElementType[0] != 9)
            {
                frame.EnableGem(false);
            }
        }

		SortFlyElementsFrames();

		// рассчитаем урон
		calcDamage();
		showDamage();

		explodeElementCounter = 0;
		nextExplodeTime = 0;
	}

	/// <summary>
	/// Moves every type 9 fly frame to the front so those launch first. Removing at i and inserting
	/// at 0 shifts the earlier items right by one, so the loop continues with the next unchecked
	/// item. Example: [a, b, c] with b of type 9 becomes [b, a, c], and i moves on to c.
	/// </summary>
	private void SortFlyElementsFrames()
	{
		for(int i = 1; i < usedFlyElementsFrames.Count; i++)
		{
			BoardElementFrame frame = usedFlyElementsFrames[i];

			if(frame.Data.ElementType[0] == 9)
			{
				usedFlyElementsFrames.Remove(frame);
                usedFlyElementsFrames.Insert(0, frame);
			}
		}
	}

	/// <summary>
	/// Called every update in STATE_START_EXPLOSIONS. Each call launches at most one fly frame and
	/// then waits WAIT_NEXT_EXPLODE_TIME. When all have launched, the state moves on to waiting for
	/// them to land.
	/// </summary>
	private void OnStartExplosions()
	{
		if (explodeElementCounter >= usedFlyElementsFrames.Count)
		{
			State = Match3State.STATE_EXPLOSIONS;
			return;
		}

		if (Time.time > nextExplodeTime)
		{
			// летим гемом
			BoardElementFrame currentFrame = usedFlyElementsFrames[explodeElementCounter];
			
			int elementType = currentFrame.Data.ElementType[0];

            // The element type doubles as the goal key. A goal at 3 drops to 2; no goal yields -1
            // - 1 = -2 and nothing changes, and a completed goal stays at 0.
            int goalCount = GetGoalCount(elementType) - 1;
            if (goalCount >= 0)
            {
                SetGoalCount(elementType, goalCount);
            }
            
            nextExplodeTime = Time.time + WAIT_NEXT_EXPLODE_TIME;

			//для некоторых свойств
			if(!currentFrame.Data.Playable)
			{
                // These non-playable types burst in place with a hit effect instead of flying.
                if((elementType == 15) || (elementType == 13))
                {
                    SetHitEffectFromStack(currentFrame.GetScreenPosition());
                    currentFrame.Explode();
                }
                else if ((elementType == 12) || (elementType == 9) || (elementType == 14))
                {
                    // These are replaced by a type 10 reward whose Count comes from GetMoney, then
                    // flown off and counted as gold.
                    int[] dataType = new int[] { 10, 0, 1 };
                    // после взрыва можно дать монету за вскрытие
                    BoardElementData data = new BoardElementData(dataType, currentFrame.Data.Col, currentFrame.Data.Row, currentFrame.Data.Freezed, currentFrame.Data.Locked);
                    data.Count = GetMoney(elementType);
                    currentFrame.Data = data;
                    SetHitEffectFromStack(currentFrame.GetScreenPosition());
                    currentFrame.FlyAndHide();
                    CollectPrizes(new List<BoardElementFrame>() { currentFrame });
                }
                else
                {
                    // алмаз всегда будем по 1 шт давать
                    if (elementType == 6)
                    {
                        // A diamond always counts as 1, whatever Count it held on the board.
                        currentFrame.Data.Count = 1;
                        CollectPrizes(new List<BoardElementFrame>() { currentFrame });
                    }

                    currentFrame.FlyAndHide();
				}
			}
			else
            {
				// если элемент блокирован, не летит никуда, взрывается на месте
				if(currentFrame.Data.Locked)
				{
					// A locked gem does not fly; it bursts in place, and calcDamageForFrame gave
					// it no damage.
					currentFrame.Explode();
				}
				else
				{
                    // A gem flies to its pet first; CheckFlyToPetReady later forwards it to the
                    // boss. Without a pet of that colour it goes straight to the boss's snout, or
                    // the shield when shielded.
                    Vector3 toPos;
                    if (elementFlyTargetPos.TryGetValue(elementType, out toPos))
                    {
                        currentFrame.FlyToPet(new List<Vector3>() { toPos });
                        CheckFlyToPetReady();
                    }
                    else
                    {
                        // если нужного питомца нет на поле боя, летим в босса
                        Entity boss = getCurrentBoss();
                        List<Vector3> targetPos = new List<Vector3>();

                        if(boss != null)
                        {
                            targetPos.Add(GetBossSnoutPos(boss));

                            currentFrame.FlyToBoss(targetPos, false, (shieldColor == currentFrame.Data.ElementType[0]));

                            CheckFlyToPetReady();
                        }
                        else
                        {
                            // With neither pet nor boss, an empty path is passed, so the frame
                            // finishes without a target.
                            currentFrame.FlyToPet(new List<Vector3>());
                        }
                    }
				}
			}
			
            currentFrame.PlayFlySound(currentFrame.Data.ElementType);
            explodeElementCounter++;
		}
	}

    /// <summary>
    /// Reward size for a revealed element: 5 for type 9, 2 for types 12 and 14.
    /// </summary>
    private int GetMoney(int type)
    {
        return (type == 9) ? 5 : 2;
    }

    /// <summary>
    /// Gems of the shield colour fly at the shield frame; others go to the boss's snout projected
    /// into GUI coordinates.
    /// </summary>
    private Vector3 GetBossSnoutPos(Entity boss)
    {
        Vector3 snoutPos = Vector3.zero;

        // определим куда пролетит камень у босса или щит
        if(shieldColor == SelectedElementType)
        {
            snoutPos = bossShield.GetScreenPosition();
        }
        else
        {
            snoutPos = Camera.main.WorldToScreenPoint((boss.CurrentBehaviour() as BossBehaviour).SnoutPosition.position);
            snoutPos = Utils.GetGuiScreenPosition(snoutPos, config.ScreenCoef);
        }

        return snoutPos;
    }

	/// <summary>
	/// Polled while explosions run. Frames that reached their pet are sent on to the boss, or
	/// hidden when no boss is left. Each playable, unlocked frame that reaches the boss applies one
	/// damage step, once only thanks to finishedElementsFrames.
	/// </summary>
	private void CheckFlyToPetReady()
	{
		int petAnimCounter = 0;
		Entity boss = getCurrentBoss();

		List<Vector3> targetPos = new List<Vector3>();
		
        if(boss != null)
        {
		    targetPos.Add(GetBossSnoutPos(boss));
        }

		for(int i = 0; i < usedFlyElementsFrames.Count; i++)
		{
			BoardElementFrame currentFrame = usedFlyElementsFrames[i];
			if(currentFrame.MoveState == ElementMoveState.FlyToPetReady)
			{
				if(boss == null)
				{
					petAnimCounter = -1;
					currentFrame.Hide();
				}
				else
				{
					petAnimCounter++;
					currentFrame.FlyToBoss(targetPos, true, (shieldColor == currentFrame.Data.ElementType[0]));
				}
			}

			// BossWaitHit counts as arrived, so damage and the boss hit show when the gem touches
			// the boss and not only at the very end of its animation.
			if((currentFrame.MoveState == ElementMoveState.Finish) || (currentFrame.MoveState == ElementMoveState.BossWaitHit))
			{
				if((currentFrame.Data.Playable) && (!currentFrame.Data.Locked) && (!finishedElementsFrames.Contains(currentFrame)))
				{
					boss = getCurrentBoss();
					// Shield-coloured gems still consume a damage step but do not trigger the
					// boss's hit reaction.
					if((boss != null) && (boss.CurrentBehaviour() is BossBehaviour) && (shieldColor != currentFrame.Data.ElementType[0]))
					{
						BossBehaviour bossBehaviour = boss.CurrentBehaviour() as BossBehaviour;
						bossBehaviour.Hit();
					}

					startApplyDamage();
					finishedElementsFrames.Add(currentFrame);
				}
			}
		}

		// The attacking pet animates only when exactly one frame was forwarded on this call; with
		// no boss it returns to idle.
		if(petAnimCounter == 1)
		{
			PlayPetAnimation(SelectedElementType, PetAnimation.Attack);
		}
		else if(petAnimCounter == -1)
		{
			PlayPetAnimation(SelectedElementType, PetAnimation.Idle);
		}
	}

	/// <summary>
	/// Keeps routing pet arrivals to the boss each update. Once every fly frame is finished it
	/// applies the real damage, returns the frames to the pool, and moves to boss prizes.
	/// </summary>
	private void OnWaitEndExplosions()
	{
		bool isReady = true;

        bool hide = false;

        CheckFlyToPetReady();

        for (int i = 0; i < usedFlyElementsFrames.Count; i++)
        {
            if (usedFlyElementsFrames[i].MoveState != ElementMoveState.Finish)
            {
                isReady = false;
            }
            else
            {
                hide = true;
            }
        }

        // несколько гемов могут попасть в финиш по состоянию 
        // вдруг когда идет взаимодействие гемов , где вторая и последующие волны
        if (hide)
        {
            // The blocker is dropped as soon as any frame has finished. Later waves can still be
            // flying at that point.
            EnableMatch3Blocker(false);
        }

        if (! isReady)
		{
			return;
		}

		applyDamage();
		HideAllFlyFramesToStack();

        SetAlphaMatch3Blocker(0f);

        State = Match3State.STATE_BOSS_PRIZE;
	}

	/// <summary>
	/// Launches one fly frame per non-zero prize slot from where the killed boss stood, counting
	/// each prize at launch. Without a kill it skips straight to falling.
	/// </summary>
	private void StartBossPrizeFly()
	{
		if(bossPrizeActive)
        {
			// пуск призов за босса
			for(int i = 0; i < bossPrizes.Length; i++)
			{
				if(bossPrizes[i] > 0)
                {
					// The slot index is used as the element type, so prize slot 6 produces a
					// diamond counted by CollectPrizes.
					int[] dataType = {i, 1, 0};
					BoardElementData data = new BoardElementData(dataType, -1, -1);
					data.Count = bossPrizes[i];

                    Vector3 bossPos = Utils.GetGuiScreenPosition(bossPosition, config.ScreenCoef);
                    SetFlyFrameFromStack(data, bossPos, false);
                    usedFlyElementsFrames[usedFlyElementsFrames.Count - 1].FlyAndHide();

                    // помечаем, что камень был собран
                    BoardElementFrame frame = usedFlyElementsFrames[usedFlyElementsFrames.Count - 1];
                    CollectPrizes(new List<BoardElementFrame>() { frame });
                }
            }

			bossPrizeActive = false;
			State = Match3State.STATE_BOSS_PRIZE_WAIT;
		}
		else
        {
			State = Match3State.STATE_FALLING;
		}
	}

	/// <summary>
	/// Waits until every prize frame is finished, then pools them and lets the board refill.
	/// </summary>
	private void OnWaitBossPrizeReady()
	{
		bool isReady = true;

		for(int i = 0; i < usedFlyElementsFrames.Count; i++)
		{
			if(usedFlyElementsFrames[i].MoveState != ElementMoveState.Finish)
            {
				isReady = false;
			}
		}

		if(! isReady)
		{
			return;
		}

		HideAllFlyFramesToStack();
		State = Match3State.STATE_FALLING;
	}

	/// <summary>
	/// Shared by the two fall waits. After the post-move fall the pets act next; after the final
	/// fall of the turn the board searches for a player move. Either way the ability panel is
	/// unlocked and the selected colour's ability display is hidden.
	/// </summary>
	private void OnWaitFallGems()
	{
		bool isFallDownFinish = true;

		for(int i = 0; i < usedFlyElementsFrames.Count; i++)
		{
			if(usedFlyElementsFrames[i].MoveState != ElementMoveState.Finish)
			{
				isFallDownFinish = false;
				break;
			}
		}

		if(! isFallDownFinish)
		{
			return;
		}

		HideAllFlyFramesToStack();
		EnbaleAllInteractableFrames(true);

		if (State == Match3State.STATE_WAIT_FALLING)
		{
			State = Match3State.STATE_PETS_THINKING;
		}
		else if (State == Match3State.STATE_WAIT_FINAL_FALLING)
		{
			State = Match3State.STATE_SEARCH_TURN;
		}

        LockAbilityPanel(false);
        ShowAblility(SelectedElementType, false);
    }

    /// <summary>
    /// One gravity step, run every update in the falling states until it returns false. It first
    /// spawns new gems into empty top cells, then moves existing gems from the bottom line upward,
    /// so lower gems clear space before the ones above them move.
    /// </summary>
    private bool Falling()
    {
        BoardElementFrame frame;

        bool atLeastOneMoveWasMade = false;
        bool firstAnim = true;

        // список для фильтра на уже тех элементов которые могут двигаться
        List<int> ignoredTypes = new List<int>();
        // игнорим всегда при падении ключи и алмазы, если бомб нет
        if ((keys != null) && (keys.Count > 0))
            ignoredTypes.Add(7);

        // Keys, diamonds and cross bombs are not spawned while one of that kind is already on the
        // board.
        if ((diamonds != null) && (diamonds.Count > 0))
            ignoredTypes.Add(6);

        // Type 24 is blocked once the board holds as many as boardData.lockTimerBombParameters[1];
        // with a limit of 2 and two present, no more appear.
        if ((xBombs != null) && (xBombs.Count > 0))
            ignoredTypes.Add(8);

        // если бомб счетчик достиг лимита, игнорим
        if ((lockTimerBombs != null) && (lockTimerBombs.Count >= match3Manager.boardData.lockTimerBombParameters[1]))
            ignoredTypes.Add(24);

        //по горизонтали новые гемы сверху
        for (int row = match3Manager.boardData.WIDTH - 1; row >= 0; row--)
        {
            // Column index 0 is the top line, so this checks the cell each new gem would enter.
            frame = GetFrameByIndex(row, 0);

            if((frame != null) && (frame.Data != null))
            {
                continue;
            }

           BoardElementData data = match3Manager.boardData.GetRandomGem(ignoredTypes.ToArray());

            // сначала нужно инициализировать
            // координаты гема и его столбец назначения
            data.Row = row;
            // Col -1 marks a gem that starts above the board. moveGemDown treats it as entering
            // cell (row, 0).
            data.Col = -1;

            LogicPoint bottomPlace = match3Manager.selectLogic.getBottomPlace(data);

            // A gem is spawned only if selectLogic finds somewhere for it to land.
            if (bottomPlace != null)
            {
                BoardElementFrame createdFrame = CreateGem(data, row, 0);

                if (moveGemDown(createdFrame, firstAnim))
                {
                    firstAnim = false;
                    atLeastOneMoveWasMade = true;
                }
            }
        }

        //по горизонтали ниже столба + сверху вниз
        for (int col = match3Manager.boardData.HEIGHT - 1; col >= 0; col--)
        {
            for (int row = match3Manager.boardData.WIDTH - 1; row >= 0; row--)
            {
                frame = GetFrameByIndex(row, col);

                if((frame == null) || (frame.Data == null))
                {
                    continue;
                }

                // невзрываемый элемент
                if (!frame.Data.Interactable) continue;

                // для уже опускающего камня сообщим что фаза падения все еще идет
                if (frame.IsFalling)
                {
                    // A gem still mid-fall keeps the phase running even if nothing new moved on
                    // this pass.
                    atLeastOneMoveWasMade = true;
                }
                // если можно опускать, опускаем ставим стату что уже невозможно
                // создавать взрывы
                else if (moveGemDown(frame, firstAnim))
                {
                    // Only the first gem that moves on a pass may play the fall sound.
                    firstAnim = false;
                    atLeastOneMoveWasMade = true;
                }
            }
        }

        return atLeastOneMoveWasMade;
    }

    /// <summary>
    /// Moves one gem a single step toward its landing place. Locked, frozen and non-falling gems
    /// stay put. Returns true when a target exists, so Falling knows the phase is still active.
    /// </summary>
    private bool moveGemDown(BoardElementFrame frame, bool playSound)
    {
        int toCol = 0;
        int toRow = 0;

        if (frame == null)
		{
            return false;
        }
        else if(frame.IsFalling)
        {
            return false;
        }
		else if (frame.Data == null)
        {
            return false;
        }

        BoardElementData data = frame.Data;

		if (data.CanFall && (!data.Locked) && (data.Freezed == 0))
		{
            LogicPoint logicPoint;

            // специальный фрейм для запуска новых гемов
            if (data.Col == -1)
            {
                // A spawned gem's first step is always into the top cell of its line.
                logicPoint = new LogicPoint(data.Row, data.Col + 1);
            }
            else
            {
                logicPoint = match3Manager.selectLogic.getBottomPlace(data);
            }

            if (logicPoint != null)
			{
                toCol = logicPoint.x;
				toRow = logicPoint.y;

				// The target cell gets a fresh copy of the data flagged NeedFallAnim and stays
				// hidden while a non-interactable fly frame animates the move.
				if (data.Interactable)
				{
					// If a fly frame already animates this gem from an earlier step, it is reused,
					// so a gem falling several cells keeps one sprite.
					int findIndex = -1;

					for (int i = 0; i < usedFlyElementsFrames.Count; i++)
					{
						if((usedFlyElementsFrames[i].Data != null) && (usedFlyElementsFrames[i].Data.Col == data.Col) && (usedFlyElementsFrames[i].Data.Row == data.Row))
						{
							findIndex = i;
							break;
						}
					}

					List<Vector3> pointsList = new List<Vector3>();
					Vector3 currentPos = frames[toRow][toCol].GetScreenPosition();

					pointsList.Add(currentPos);

					BoardElementData newData = new BoardElementData(data.ElementType, toRow, toCol, -1, false);
					newData.Interactable = false;

					if(findIndex == -1)
                    {
                        // A new fly frame starts at the source cell; for spawned gems that is one
                        // CELL_SIZE above, so they drop into view.
                        Vector3 gravityFramePos = frame.GetScreenPosition();

                        // для гемов созданных вверху, координаты фрейма нужно перенести чуток выше 
                        // , чтобы создалась красивая анимация падения
                        if (data.Col == -1)
                        {
                            gravityFramePos += new Vector3(0f, CELL_SIZE, 0f);
                        }

                        SetFlyFrameFromStack(newData, gravityFramePos, false);
					}
					else
					{
						// Clearing before the reassignment gives the reused fly frame a data
						// change even when the new data resembles the old.
						usedFlyElementsFrames[findIndex].Data = null;
						usedFlyElementsFrames[findIndex].Data = newData;
					}

					// Frozen and locked state travel with the gem into the target cell.
					frames[toRow][toCol].Data = new BoardElementData(data.ElementType, toRow, toCol, data.Freezed, data.Locked);
                    frames[toRow][toCol].Data.NeedFallAnim = true;
                    frames[toRow][toCol].EnableGem(false);
					frames[toRow][toCol].IsFalling = true;

                    // если не создан, обнулаем данные о геме в фрейме
                    if (data.Col != -1)
                    {
                        // The source cell is emptied, except for spawned gems, whose source is the
                        // target cell itself.
                        frame.Data = null;
                    }

					if(findIndex == -1)
                    {
						usedFlyElementsFrames[usedFlyElementsFrames.Count - 1].FallDown(pointsList);
						usedFlyElementsFrames[usedFlyElementsFrames.Count - 1].IsFalling = true;
					}
					else
					{
						usedFlyElementsFrames[findIndex].FallDown(pointsList);
						usedFlyElementsFrames[findIndex].IsFalling = true;
					}

					frame.EnableGem(false);

                    // звук на падение пока что только для одного элемента
                    if (playSound && (frames[toRow][toCol].Data != null))
                    {
                        // The sound plays only when the gem has no further place below, i.e. it
                        // has landed.
                        LogicPoint posUnderTargetFrame = match3Manager.selectLogic.getBottomPlace(frames[toRow][toCol].Data);

                        if((formManager != null) && (posUnderTargetFrame == null))
                        {
                            formManager.PlaySound("gem_fall");
                        }
                    }
				}

                //Если нашли низ возвращаем тру
                return true;
			}
		}

        return false;
	}

	/// <summary>
	/// Registers special types in their tracking lists and places the data in the target frame,
	/// hidden until the fall ends. Type 24 is also added to untouchableGems so other turn phases
	/// leave it alone this turn.
	/// </summary>
	private BoardElementFrame CreateGem(BoardElementData gemData, int targetRow, int targetCol)
	{
        if (gemData.ElementType[0] == 17)
        {
			cannons.Add(gemData);
		}

        if (gemData.ElementType[0] == 7)
        {
			keys.Add(gemData);
		}

        if (gemData.ElementType[0] == 6)
        {
			diamonds.Add(gemData);
		}

        if (gemData.ElementType[0] == 8)
        {
			xBombs.Add(gemData);
		}

        if (gemData.ElementType[0] == 24)
        {
            untouchableGems.Add(gemData);
			lockTimerBombs.Add(gemData);
		}

		BoardElementFrame createdFrame = GetFrameByIndex(targetRow, targetCol);
		createdFrame.Data = gemData;
		createdFrame.EnableGem(false);

        return createdFrame;
	}

	/// <summary>
	/// Rebuilds the tracking lists from scratch by scanning the whole grid, so they match the board
	/// after SetFramesData or at the end of a turn.
	/// </summary>
	private void SetUnplayableGems()
	{
        if (cannons != null)
        {
            cannons.Clear();
        }

        if (keys != null)
        {
			keys.Clear();
		}

        if (diamonds != null)
        {
			diamonds.Clear();
		}

        if (xBombs != null)
        {
			xBombs.Clear();
		}

        if (untouchableGems != null)
        {
			untouchableGems.Clear();
		}

        if (lockTimerBombs != null)
        {
			lockTimerBombs.Clear();
		}

		BoardElementFrame frame = null;

		for (int col = 0; col < match3Manager.boardData.HEIGHT; col++)
		{
			for (int row = 0; row < match3Manager.boardData.WIDTH; row++)
			{
				frame = GetFrameByIndex(row, col);

				if((frame != null) && (frame.Data != null))
				{
					if(frame.Data.ElementType[0] == 17)
					{
						cannons.Add(frame.Data);
					}

					if(frame.Data.ElementType[0] == 7)
					{
						keys.Add(frame.Data);
					}

					if(frame.Data.ElementType[0] == 6)
					{
						diamonds.Add(frame.Data);
					}

					if(frame.Data.ElementType[0] == 8)
                    {
						xBombs.Add(frame.Data);
					}

					if (frame.Data.ElementType[0] == 24)
                    {
						untouchableGems.Add(frame.Data);
						lockTimerBombs.Add(frame.Data);
					}
				}
			}
		}
	}

	/// <summary>
	/// Drops a destroyed frame's data from whichever tracking list holds it. Type 25 is removed
	/// from the red or blue list by its second type value (1 red, 2 blue). The frame's Data must
	/// not be null.
	/// </summary>
	private BoardElementFrame RemoveGem(BoardElementFrame frame)
	{
		if(frame != null)
        {
			if ((frame.Data.ElementType[0] == 17) && cannons.Contains(frame.Data))
            {
				cannons.Remove(frame.Data);
			}

			if ((frame.Data.ElementType[0] == 7) && keys.Contains(frame.Data))
            {
				keys.Remove(frame.Data);
			}

            if ((frame.Data.ElementType[0] == 6) && diamonds.Contains(frame.Data))
            {
				diamonds.Remove(frame.Data);
			}

			if ((frame.Data.ElementType[0] == 8) && xBombs.Contains(frame.Data))
            {
				xBombs.Remove(frame.Data);
			}

            if ((frame.Data.ElementType[0] == 24) && lockTimerBombs.Contains(frame.Data))
            {
				lockTimerBombs.Remove(frame.Data);
			}

            if(frame.Data.ElementType[0] == 25)
            {
                switch(frame.Data.ElementType[1])
                {
                    case 1:
                        if(redDynamitesGems.Contains(frame))
                        {
                            redDynamitesGems.Remove(frame);
                        }
                        break;

                    case 2:
                        if(blueDynamitesGems.Contains(frame))
                        {
                            blueDynamitesGems.Remove(frame);
                        }
                        break;
                }
            }
		}

		return frame;
	}

	private void onFallDownFinish(int row, int col)
	{
		// Sent by a fly frame when its fall animation ends. Clearing IsFalling on the board frame
		// lets Falling move that gem again.
		BoardElementFrame frame = GetFrameByIndex(row, col);
		if(frame != null)
        {
			frame.IsFalling = false;
		}
	}

    //начинает мигать щит
    private void onFlyAwayFromShield(object sender, EventArgs e)
    {
        // Raised by a fly frame as it leaves the shield; the shield flashes only while the chain
        // colour matches it.
        if((shieldColor == SelectedElementType) && (bossShield != null))
        {
            bossShield.PlayShieldAnimation(1.4f);
        }
    }

    /// <summary>
    /// Places each charged pet ability on the board. The gem already in the cell is copied to a fly
    /// frame marked finished, the cell receives the ability data and is marked untouchable, and a
    /// second frame flies from the pet's ability holder into the cell. Ability types must be pet
    /// types, since their first value selects the holder.
    /// </summary>
    private void getPetsThinking()
    {
        BoardElementFrame source = null;

        BoardElementData abilityData = null;
        BoardElementData sourceData = null;

        List<BoardElementData> petAbilitiesData = getPetsAbilities();

        for (int i = 0; i < petAbilitiesData.Count; i++)
        {
            abilityData = petAbilitiesData[i];

            source = GetFrameByIndex(abilityData.Row, abilityData.Col);

            if (source != null)
            {
                sourceData = new BoardElementData(source.Data.ElementType, source.Data.Col, source.Data.Row, 0, false);
                sourceData.Interactable = false;
                SetFlyFrameFromStack(sourceData, source.GetScreenPosition(), false);
                usedFlyElementsFrames[usedFlyElementsFrames.Count - 1].MoveState = ElementMoveState.Finish;

                source.Data = abilityData;
                untouchableGems.Add(source.Data);
                source.EnableGem(false);

                GuiControl abilityHolder = GetAbilityHolder((PetType)abilityData.ElementType[0]);
                Vector3 fromPos = Utils.GetScreenPosition(abilityHolder.transform, Utils3D.FindUiCamera().transform);

                BoardElementData data = new BoardElementData(abilityData.ElementType, -1, -1, 0, false);
                sourceData.Interactable = false;
                SetFlyFrameFromStack(data, fromPos, false);
                usedFlyElementsFrames[usedFlyElementsFrames.Count - 1].FlyToBoard(new List<Vector3>() { source.GetScreenPosition() });

                PlayPetAnimation(abilityData.ElementType[0], PetAnimation.Attack);
            }
        }
    }

    /// <summary>
    /// After every ability flight has landed, shows hit effects and stores the damage progress,
    /// then hands the turn to the boss. The fly frames stay in the used list; OnWaitBossThinking
    /// waits on them too and pools them all.
    /// </summary>
    private void OnWaitFallAbilities()
    {
        bool isReady = true;
        for (int i = 0; i < usedFlyElementsFrames.Count; i++)
        {
            if (usedFlyElementsFrames[i].MoveState != ElementMoveState.Finish)
            {
                isReady = false;
            }
        }

        if (!isReady)
        {
            return;
        }

        for (int i = 0; i < usedFlyElementsFrames.Count; i++)
        {
            SetHitEffectFromStack(usedFlyElementsFrames[i].GetScreenPosition());
        }

        if (usedFlyElementsFrames.Count > 0)
        {
            formManager.PlaySound("mine");
        }

        // Progress is saved for the colour of the move just played, so the ability meter keeps its
        // gain.
        SaveDamageAblilityProgress(SelectedElementType);

        HideAllHitEffectsToStack();
        EnbaleAllInteractableFrames(true);

        State = Match3State.STATE_BOSS_THINKING;

        // Restarting the hint timer here means no hint appears while the boss and other turn
        // phases run.
        lastPlayerMoveTime = Time.time + SHOW_POSSIBLE_MOVE_TIME;
        possibleMove = null;

        SelectedElementType = -1;

        //Если ходов не осталось, а задания не выполнены, делаем проверку 
        //с переходом на следующий экран 
        if ((Moves <= 0) && (!allGoalsComplete()))
        {
            // получим данные о покупках
            if (inApp.InitData)
            {
                formManager.ShowEndMoveForm();
            }

            else
            {
                GoToLobby();
            }
        }
    }

    /// <summary>
    /// Undoes or commits the bomb preview on every board frame. With an explosion the changed icons
    /// are saved; otherwise the original icons return and blazedFrames is emptied. Blazed and
    /// HasShield are cleared on all frames, and highlightable non-playable frames are deselected
    /// except type 19.
    /// </summary>
    private void resetAllBlazedGems(bool explosionActive)
    {
        HideAllSelectionFramesToStack();

        if (! explosionActive)
        {
            if (blazedFrames != null)
            {
                blazedFrames.Clear();
            }
        }

        BoardElementFrame frame;
        for (int col = 0; col < frames.Count; col++)
        {
            for (int row = 0; row < frames[col].Count; row++)
            {
                frame = frames[col][row];

                if((frame == null) || (frame.Data == null))
                {
                    continue;
                }

                if(explosionActive)
                {
                    frame.SaveChangedIcon();
                }
                else
                {
                    frame.RestoreIcon();
                }

                frame.Data.HasShield = false;

                if (frame.Data != null)
                {
                    frame.Data.Blazed = 0;
                }

                if(frame.Data.ElementType[0] == 19)
                {
                    continue;
                }

                if (!frame.Data.Playable  && frame.Data.CanHighlight)
                {
                    frame.Data.IsSelected = false;
                }
            }
        }
    }

    /// <summary>
    /// Previews what the chain will do. Neighbour gems take the chain's colour, a bomb appears
    /// moved to the chain's end, highlightable obstacles light up, bomb areas are marked Blazed
    /// with selection markers, and chained bombs recurse. firstRun is true only for the player's
    /// chain; recursive calls pass a single blazed frame.
    /// </summary>
    private void selectBlazeElementsBySelection(List<BoardElementFrame> selectedList, bool firstRun)
    {
        if((selectedList == null) || (selectedList.Count == 0))
        {
            return;
        }

        int i = 0;
        int j = 0;
        BoardElementFrame sourceFrame = null;

        int col = 0;
        int row = 0;
        BoardElementFrame tempFrame = null;
        LogicPoint to;

        int[] dataType = new int[3];
        bool redWillReady = false;
        bool blueWillReady = false;

        for (i = 0; i < selectedList.Count; i++)
        {
            sourceFrame = selectedList[i];

            if ((sourceFrame == null) || (sourceFrame.Data == null))
            {
                continue;
            }

            // Cells that getSelectorSelection reports around a chain member preview the chain's
            // colour when they hold a plain, unlocked, unfrozen gem of another colour.
            if (firstRun && selectedList.Count > 1)
            {
                BoardElementFrame tmpFrame;
                List<LogicPoint> points = match3Manager.selectLogic.getSelectorSelection(sourceFrame.Data);
                if (points != null)
                {
                    for (j = 0; j < points.Count; j++)
                    {
                        to = points[j];
                        tmpFrame = GetFrameByIndex(sourceFrame.Data.Row + to.x, sourceFrame.Data.Col + to.y);

                        if ((tmpFrame != null) && (tmpFrame.Data != null) && (tmpFrame.Data.IsDefault) && (!tmpFrame.Data.Locked) && (tmpFrame.Data.Freezed == 0) && (tmpFrame.Data.ElementType[0] != sourceFrame.Data.ElementType[0]))
                        {
                            tmpFrame.Data.ElementType.CopyTo(dataType, 0);
                            dataType[0] = sourceFrame.Data.ElementType[0];
                            tmpFrame.ChangeIcon(dataType);
                            tmpFrame.SetAlpha(1);

                            if (tmpFrame.Data.IsSelected)
                            {
                                tmpFrame.EnableHightlight(true);
                            }
                        }
                    }
                }
            }
        }

        // Looks for the last bomb in the chain that is not the chain's final element; bombIndex is
        // the position just after it.
        BoardElementFrame bombFrame = null;
        int bombIndex = -1;
        if (firstRun && selectedList.Count > 1)
        {
            for (i = selectedList.Count - 1; i >= 0; i--)
            {
                sourceFrame = selectedList[i];

                if ((sourceFrame != null) && (sourceFrame.Data != null) && (!sourceFrame.Data.Locked) && sourceFrame.Data.IsBomb)
                {
                    if (i != selectedList.Count - 1)
                    {
                        bombFrame = sourceFrame;
                        bombIndex = i + 1;
                        break;
                    }
                }
            }

            // The last plain unlocked gem in the unbroken run after that bomb swaps icons with it.
            // Example: chain [g1, bomb, g2, g3] shows the bomb's icon at g3 and g3's icon where
            // the bomb was.
            BoardElementFrame cursedFrame = null;

            if (bombFrame != null)
            {
                for (i = bombIndex; i < selectedList.Count; i++)
                {
                    sourceFrame = selectedList[i];

                    if ((sourceFrame != null) && (sourceFrame.Data != null))
                    {
                        if (sourceFrame.Data.IsDefault && (!sourceFrame.Data.Locked))
                        {
                            cursedFrame = sourceFrame;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }

            if (cursedFrame != null)
            {
                bombFrame.Data.ElementType.CopyTo(dataType, 0);
                bombFrame.ChangeIcon(cursedFrame.Data.ElementType);
                cursedFrame.ChangeIcon(dataType);                
            }
        }

        for (i = 0; i < selectedList.Count; i++)
        {
            sourceFrame = selectedList[i];

            if (sourceFrame.Data.IsSelected)
            {
                sourceFrame.EnableHightlight(true);
            }

            if ((sourceFrame == null) || (sourceFrame.Data == null))
            {
                continue;
            }

            // HasShield marks frames of the shield colour so their display can reflect that they
            // will not hurt the boss.
            sourceFrame.Data.HasShield = (sourceFrame.Data.ElementType[0] == shieldColor);

            // проверка зон согласно условиям
            if ((selectedList.Count >= MIN_LINE_COUNT) && (!sourceFrame.Data.Locked))
            {
                // For each member of a chain of three or more, every non-playable collidable
                // neighbour with no wall in between is highlighted if it can be.
                for (int k = 0; k < match3Manager.selectLogic.COLLISION_SEARCH_INDEXES.Count; k++)
                {
                    col = sourceFrame.Data.Col + match3Manager.selectLogic.COLLISION_SEARCH_INDEXES[k].y;
                    row = sourceFrame.Data.Row + match3Manager.selectLogic.COLLISION_SEARCH_INDEXES[k].x;

                    BoardElementFrame tmpFrame = GetFrameByIndex(row, col);

                    // несоответствия для обработки
                    // - не подсвеченных элементов
                    // - элементов, по которым нельзя кликнуть
                    // - элементов , что не отгорожены стеной от выбранного максимально близкого
                    if ((tmpFrame != null) && (tmpFrame.Data != null) && 
                        (! tmpFrame.Data.Playable) && (tmpFrame.Data.CanCollide) && 
                        (! match3Manager.selectLogic.hasWallBetweenElements(sourceFrame.Data, tmpFrame.Data)))
                    {
                        if (tmpFrame.Data.CanHighlight)
                        {
                            tmpFrame.Data.IsSelected = true;
                            tmpFrame.EnableHightlight(true);
                        }

                        // начисляем штрафные очки попутного броска снаряда
                        if (tmpFrame.Data.ElementType[0] == 26 && tmpFrame.Data.Freezed == 0 && (!tmpFrame.Data.IsPreview))
                        {
                            // Previews one more charge on a type 26 neighbour, capped at 3. A
                            // neighbour not frozen or previewed at 1 shows as 2.
                            tmpFrame.Data.ElementType.CopyTo(dataType, 0);
                            dataType[2] = Math.Min(dataType[2] + 1, 3);
                            tmpFrame.ChangeIcon(dataType);

                            if (dataType[2] >= 3)
                            {
                                // определим на какой динамит посмотреть, по нему и условие, что бы свой не расчитывать
                                if (dataType[1] == 1)
                                {
                                    redWillReady = true;
                                }

                                if (dataType[1] == 2)
                                {
                                    blueWillReady = true;
                                }
                            }
                        }
                    }
                }
            }
            
            // проверка взрывов согласно условий
            if(sourceFrame.Data.ElementType[0] == 8 && sourceFrame.Data.Freezed == 0)
            {
                // A type 8 member blazes every blazeable cell on the board and marks each new one
                // with a selection frame.
                for(row = match3Manager.boardData.HEIGHT - 1; row >= 0; row--)
                {
                    for(col = match3Manager.boardData.WIDTH - 1; col >= 0; col--)
                    {
                        tempFrame = GetFrameByIndex(col, row);

                        if (tempFrame != null)
                        {
                            if ((tempFrame.Data != null))
                            {
                                if (tempFrame.Data.CanBlaze)
                                {
                                    tempFrame.Data.SetBlazeByGem(sourceFrame.Data);
                                    tempFrame.Data.HasShield = (tempFrame.Data.ElementType[0] == shieldColor);

                                    if (!blazedFrames.Contains(tempFrame) && (!selectedList.Contains(tempFrame)))
                                    {
                                        SetSelectionFrameFromStack(tempFrame.GetScreenPosition());
                                        blazedFrames.Add(tempFrame);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Other members ask selectLogic for their bomb area; null means the element has
                // none. The member itself gets a marker first.
                List<LogicPoint> points = match3Manager.selectLogic.getBombSelection(sourceFrame.Data);

                if(points != null)
                {
                    SetSelectionFrameFromStack(sourceFrame.GetScreenPosition());

                    for(j = 0; j < points.Count; j++)
                    {
                        to = points[j];
                        tempFrame = GetFrameByIndex(sourceFrame.Data.Row + to.x, sourceFrame.Data.Col + to.y);

                        if (tempFrame != null)
                        {
                            if (tempFrame.Data != null)
                            {
                                // Only cells not yet blazed are processed. That stops the
                                // recursion below from revisiting a cell, so a chain of bombs
                                // ends.
                                if ((tempFrame.Data.ElementType[0] != 19) && tempFrame.Data.CanBlaze && (tempFrame.Data.Blazed == 0))
                                {
                                    tempFrame.Data.SetBlazeByGem(sourceFrame.Data);

                                    if (!blazedFrames.Contains(tempFrame) && (!selectedList.Contains(tempFrame)))
                                    {
                                        SetSelectionFrameFromStack(tempFrame.GetScreenPosition());
                                        blazedFrames.Add(tempFrame);
                                    }

                                    // нужно проверить урон котульки только, если он был выбран
                                    // или будет взорван от прямого попадания
                                    // в прилегающем окружении урон не засчитываем
                                    if((tempFrame != sourceFrame) && (tempFrame.Data.IsBomb) && (tempFrame.Data.Freezed == 0))
                                    {
                                        // если источник бомбы котябара типа let it burn или хаотик то бомбы соседние все
                                        // так же будут превращены в котябары
                                        if ((sourceFrame.Data.ElementType[2] == 3) || (sourceFrame.Data.ElementType[2] == tempFrame.Data.ElementType[2]))
                                        {
                                            // A neighbouring bomb whose subtype matches the
                                            // source, or any bomb hit by a subtype 3 source,
                                            // previews its subtype flipped between 1 and 2.
                                            if ((tempFrame.Data.ElementType[2] == 1) || (tempFrame.Data.ElementType[2] == 2))
                                            {
                                                tempFrame.Data.ElementType.CopyTo(dataType, 0);
                                                dataType[2] = (tempFrame.Data.ElementType[2] == 1) ? 2 : 1;
                                                tempFrame.ChangeIcon(dataType);
                                            }
                                        }
                                    }

                                    // A type 26 element inside a bomb area previews as fully
                                    // charged (3).
                                    if (tempFrame.Data.ElementType[0] == 26 && tempFrame.Data.Freezed == 0)
                                    {
                                        tempFrame.Data.ElementType.CopyTo(dataType, 0);
                                        dataType[2] = 3;
                                        tempFrame.ChangeIcon(dataType);

                                        if (dataType[2] >= 3)
                                        {
                                            // определим на какой динамит посмотреть, по нему и условие, что бы свой не расчитывать
                                            if (dataType[1] == 1)
                                            {
                                                redWillReady = true;
                                            }

                                            if (dataType[1] == 2)
                                            {
                                                blueWillReady = true;
                                            }
                                        }
                                    }

                                    // непосредственно тут идет проверка заполнения котябар в дочернем элементе
                                    selectBlazeElementsBySelection(new List<BoardElementFrame>() { tempFrame }, false);
                                }
                            }
                            else
                            {
                                // Empty cells inside a bomb area still get a marker, so the whole
                                // area shows.
                                SetSelectionFrameFromStack(tempFrame.GetScreenPosition());
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the red dynamite list maintained by getCannonThinking and RemoveGem.
    /// </summary>
    private List<BoardElementFrame> getRedDynamites()
    {
        for(int i = redDynamitesGems.Count - 1; i <= 0; i--)
        {
            redDynamitesGems.RemoveAt(i);
        }

        return redDynamitesGems;
    }

    /// <summary>
    /// Returns the blue dynamite list maintained by getCannonThinking and RemoveGem.
    /// </summary>
    private List<BoardElementFrame> getBlueDynamites()
    {
        for (int i = blueDynamitesGems.Count - 1; i <= 0; i--)
        {
            blueDynamitesGems.RemoveAt(i);
        }

        return blueDynamitesGems;
    }

    /// <summary>
    /// Resolves a committed chain against the board. It first decides, per selected or blazed
    /// frame, whether it is destroyed, thawed, unlocked or changed and what its neighbours suffer;
    /// then it wears down walls, then backs under destroyed elements. It ends by storing the
    /// destroyed set as removedFrames and building the fly animation through AddExplodeFrames.
    /// </summary>
    private void blowUp(List<BoardElementFrame> selection)
	{
		BoardElementFrame frame = null;

		int[] dataType = {0, 0, 0};

		BoardElementFrame tempFrame = null;
		bool wallsMobed = false;
		bool barrierDestroyed = false;
		int row = 0;
		int col = 0;
		List<BoardElementFrame> flyToBoardList = new List<BoardElementFrame>();
		List<BoardElementFrame> unlockedFrames = new List<BoardElementFrame>();
        List<BoardElementFrame> flyToPetList = new List<BoardElementFrame>();

		List<BoardElementFrame> blazedWalls = new List<BoardElementFrame>();
		List<BoardElementFrame> blazedFreezedGems = new List<BoardElementFrame>();
        List<BoardElementFrame> hitFrames = new List<BoardElementFrame>();
        List<BoardElementFrame> halfcrackedGems = new List<BoardElementFrame>();

        // Reset per move; set again below whenever a type 14 element is destroyed.
        killInfectionOnPreviosMove = false;
		for(int i = 0; i < frames.Count; i++)
		{
			for(int j = 0; j < frames[i].Count; j++)
			{
				frame = frames[i][j];

				if((frame == null) || (frame.Data == null) || (! frame.Data.Interactable))
				{
					continue;
				}

				if(! (frame.Data.IsSelected || (frame.Data.Blazed != 0)))
				{
					continue;
				}

				// Type 19 elements are destroyed outright and also damage the walls around their
				// cell.
				if(frame.Data.ElementType[0] == 19)
				{
                    blazedWalls.Add(frame);
					flyToBoardList.Add(frame);
					continue;
				}

				// Any blazed frame damages the walls around its cell in the wall pass below.
				if(frame.Data.Blazed != 0)
				{
					blazedWalls.Add(frame);
				}

				switch(frame.Data.ElementType[0])
				{
				    case 1:
				    case 2:
				    case 3:
				    case 4:
				    case 5:
                    case 23:

                                // Only selected, unlocked gems hit their neighbours; a locked
                                // chain gem is just unlocked.
                                if (frame.Data.IsSelected && (!frame.Data.Locked))
                                {
                                    // These gems also wear down the walls around their cell in the
                                    // wall pass.
                                    flyToPetList.Add(frame);

                                    //если сам камень не заблокирован учитываем его соседей
                                    for (int k = 0; k < match3Manager.selectLogic.COLLISION_SEARCH_INDEXES.Count; k++)
                                    {
                                        col = frame.Data.Col + match3Manager.selectLogic.COLLISION_SEARCH_INDEXES[k].y;
                                        row = frame.Data.Row + match3Manager.selectLogic.COLLISION_SEARCH_INDEXES[k].x;

                                        tempFrame = GetFrameByIndex(row, col);

                                        // избавимся от проверки неиспользуемых блоков и зон с запретами на проверку
                                        if (tempFrame != null)
                                        {
                                            // A neighbour is hit only if it is collidable, not
                                            // already blazed, and not behind a wall.
                                            if ((tempFrame.Data != null) && (tempFrame.Data.Blazed == 0) && (tempFrame.Data.CanCollide) &&
                                                (!match3Manager.selectLogic.hasWallBetweenElements(frame.Data, tempFrame.Data)))
                                            {
                                                // A frozen neighbour loses one freeze level and
                                                // nothing else, once per move thanks to
                                                // blazedFreezedGems. Example: Freezed 2 becomes 1.
                                                if (tempFrame.Data.CanFreeze && (tempFrame.Data.Freezed != 0))
                                                {
                                                    if (!blazedFreezedGems.Contains(tempFrame))
                                                    {
                                                        blazedFreezedGems.Add(tempFrame);
                                                        tempFrame.Data.Freezed--;

                                                        // если статус перестал быть ледяным, то удалим соответ. иконку
                                                        tempFrame.SetFreezeIcon();
                                                        SetHitEffectFromStack(tempFrame.GetScreenPosition());
                                                    }

                                                    continue;
                                                }
                                                else
                                                {
                                                    switch (tempFrame.Data.ElementType[0])
                                                    {
                                                        case 25:
                                                            break;

                                                        // ключи и алмазы надо так же уничтожать
                                                        case 6:
                                                        // Keys and diamonds next to the chain are destroyed.
                                                        case 7:
                                                            if ((! blazedFreezedGems.Contains(tempFrame)) && (! flyToBoardList.Contains(tempFrame)))
                                                            {
                                                                flyToBoardList.Add(tempFrame);
                                                            }
                                                            break;

                                                        case 9:
                                                            // A type 9 neighbour with a non-zero second value
                                                            // loses one point per move, and is destroyed when it
                                                            // reaches 0. Example: 2 becomes 1 this move and 0 on
                                                            // a later one.
                                                            if (tempFrame.Data.ElementType[1] != 0)
                                                            {
                                                                if(halfcrackedGems.Contains(tempFrame) || hitFrames.Contains(tempFrame))
                                                                {
                                                                    break;
                                                                }

                                                                tempFrame.Data.ElementType.CopyTo(dataType, 0);
                                                                dataType[1] = dataType[1] - 1;

                                                                dataType.CopyTo(tempFrame.Data.ElementType, 0);
                                                                hitFrames.Add(tempFrame);

                                                                tempFrame.ChangeIcon(dataType);
                                                                tempFrame.SaveChangedIcon();

                                                                if (dataType[1] == 0)
                                                                {
                                                                    halfcrackedGems.Add(tempFrame);

                                                                    if (!flyToBoardList.Contains(tempFrame))
                                                                    {
                                                                        flyToBoardList.Add(tempFrame);
                                                                    }
                                                                }
                                                            }
                                                            break;

                                                        case 15:
                                                        case 24:
                                                            if (!blazedFreezedGems.Contains(tempFrame) && !hitFrames.Contains(tempFrame))
                                                            {
                                                                // Types 15 and 24 lose one point per move while
                                                                // above 1; at 1 they are destroyed and the barrier
                                                                // sound is armed.
                                                                if (tempFrame.Data.ElementType[1] > 1)
                                                                {
                                                                    tempFrame.Data.ElementType.CopyTo(dataType, 0);
                                                                    dataType[1] = dataType[1] - 1;
                                                                    dataType.CopyTo(tempFrame.Data.ElementType, 0);
                                                                    hitFrames.Add(tempFrame);
                                                                    tempFrame.ChangeIcon(dataType);
                                                                    tempFrame.SaveChangedIcon();
                                                                    SetHitEffectFromStack(tempFrame.GetScreenPosition());
                                                                }
                                                                else
                                                                {
                                                                    barrierDestroyed = true;

                                                                    if (!flyToBoardList.Contains(tempFrame))
                                                                    {
                                                                        flyToBoardList.Add(tempFrame);
                                                                    }
                                                                }
                                                            }
                                                            break;

                                                        //только взравается
                                                        case 12:
                                                        // These types are destroyed by any adjacent chain
                                                        // gem; destroying type 14 suppresses infection this
                                                        // turn.
                                                        case 13:
                                                        case 14:
                                                            if (!flyToBoardList.Contains(tempFrame))
                                                            {
                                                                flyToBoardList.Add(tempFrame);

                                                                if (tempFrame.Data.ElementType[0] == 14)
                                                                {
                                                                    killInfectionOnPreviosMove = true;
                                                                }
                                                            }
                                                            break;

                                                        // A charged type 17 hit by the chain is discharged
                                                        // to third value 0 with Counter 1, so
                                                        // getCannonsInfections recharges it after one more
                                                        // turn.
                                                        case 17:
                                                            if ((tempFrame.Data.ElementType[2] != 0) && (tempFrame.Data.Freezed == 0))
                                                            {
                                                                tempFrame.Data.Counter = 1;
                                                                tempFrame.Data.ElementType.CopyTo(dataType, 0);
                                                                dataType[2] = 0;
                                                                dataType.CopyTo(tempFrame.Data.ElementType, 0);
                                                                tempFrame.ChangeIcon(dataType);
                                                                tempFrame.SaveChangedIcon();
                                                            }
                                                            break;

                                                        // A type 26 neighbour gains one charge, capped at 3,
                                                        // once per move.
                                                        case 26:
                                                            if (!blazedFreezedGems.Contains(tempFrame) && !hitFrames.Contains(tempFrame))
                                                            {
                                                                tempFrame.Data.ElementType.CopyTo(dataType, 0);
                                                                dataType[2] = Math.Min(3, dataType[2] + 1);
                                                                dataType.CopyTo(tempFrame.Data.ElementType, 0);
                                                                hitFrames.Add(tempFrame);
                                                            }
                                                            break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                // A blazed chain gem is unlocked if locked, thawed if frozen, and
                                // destroyed otherwise.
                                if(frame.Data.Blazed != 0)
                                {
                                    if (frame.Data.Locked)
                                    {
                                        if (!unlockedFrames.Contains(frame))
                                        {
                                            unlockedFrames.Add(frame);
                                        }

                                        frame.Data.Locked = false;
                                    }
                                    else if(frame.Data.Freezed != 0)
                                    {
                                        frame.Data.Freezed = 0;
                                        blazedFrames.Remove(frame);
                                        flyToBoardList.Remove(frame);

                                        // если статус перестал быть ледяным, то удалим соответ. иконку
                                        frame.SetFreezeIcon();
                                    }
                                    else if(!flyToBoardList.Contains(frame))
                                    {
                                        flyToBoardList.Add(frame);
                                    }
                                }
                                else if(frame.Data.IsSelected)
                                {
                                    // A selected locked gem is unlocked instead of destroyed;
                                    // unlockedFrames later plays its unlock animation.
                                    if (frame.Data.Locked)
                                    {
                                        if(! unlockedFrames.Contains(frame))
                                        {
                                            unlockedFrames.Add(frame);
                                        }

                                        frame.Data.Locked = false;
                                    }
                                    else if(!flyToBoardList.Contains(frame))
                                    {
                                        flyToBoardList.Add(frame);
                                    }
                                }                    
				    break;

				    case 9:
					    // A blazed type 9 with a non-zero second value is thawed if frozen;
					    // otherwise its value is set to 0 and its blaze cleared, so it stays on
					    // the board this move.
					    if((frame.Data.Blazed != 0) && (frame.Data.ElementType[1] != 0))
                        {
                            if (frame.Data.CanFreeze && (frame.Data.Freezed != 0))
                            {
                                frame.Data.Freezed = 0;
                                frame.SetFreezeIcon();
                                blazedFrames.Remove(frame);
                                removedFrames.Remove(frame);

                                if(! blazedFreezedGems.Contains(frame))
                                {
                                    blazedFreezedGems.Add(frame);
                                }
                            }
                            else
                            {
                                frame.Data.ElementType.CopyTo(dataType, 0);

                                dataType[1] = 0;

                                dataType.CopyTo(frame.Data.ElementType, 0);

                                if (!halfcrackedGems.Contains(frame))
                                {
                                    frame.Data.Blazed = 0;
                                    halfcrackedGems.Add(frame);
                                }
                            }

                        }
				    break;

                    case 17:
                        // перезаряжаем котятку
                        frame.Data.Counter = 1;

                        // Charge is reset on every selected or blazed type 17; a blazed one is
                        // thawed, or discharged when charged.
                        if (frame.Data.Blazed != 0)
                        {
                            if (frame.Data.CanFreeze && (frame.Data.Freezed != 0))
                            {
                                frame.Data.Freezed = 0;

                                // Было снято само состояние
                                if (!blazedFreezedGems.Contains(frame))
                                {
                                    blazedFreezedGems.Add(frame);
                                }
                            }
                            else if (frame.Data.ElementType[2] != 0)
                            {
                                frame.Data.ElementType.CopyTo(dataType, 0);
                                dataType[2] = 0;
                                dataType.CopyTo(frame.Data.ElementType, 0);

                                frame.ChangeIcon(frame.Data.ElementType);
                                frame.SaveChangedIcon();
                            }
                        }
                        break;

                    case 26:
                    {
                        // A blazed type 26 is thawed if frozen, otherwise set fully charged.
                        if (frame.Data.Blazed != 0)
                        {
                            if (frame.Data.CanFreeze && (frame.Data.Freezed != 0))
                            {
                                frame.Data.Freezed = 0;

                                if (!blazedFreezedGems.Contains(frame))
                                {
                                    blazedFreezedGems.Add(frame);
                                }
                            }
                            else
                            {
                                frame.Data.ElementType.CopyTo(dataType, 0);
                                dataType[2] = 3;
                                dataType.CopyTo(frame.Data.ElementType, 0);
                            }
                        }
                        break;
                    }

                    default:
						// Any other blazed type is thawed if frozen, otherwise destroyed.
						if(frame.Data.Blazed != 0)
						{
							if(frame.Data.CanFreeze && (frame.Data.Freezed != 0))
							{
								frame.Data.Freezed = 0;
								frame.SetFreezeIcon();
								blazedFrames.Remove(frame);
								flyToBoardList.Remove(frame);

								if(! blazedFreezedGems.Contains(frame))
                                {
									blazedFreezedGems.Add(frame);
								}
							}
                            else if (!flyToBoardList.Contains(frame))
                            {
                                if (frame.Data.ElementType[0] == 14)
                                {
                                    killInfectionOnPreviosMove = true;
                                }

                                flyToBoardList.Add(frame);
                            }
						}
                        break;				
				}	
			}
		}

		// обработка стен согласно правил
		BoardElementFrame sourceFrame;
		// Blazed holds direction bits. Bit 1 clears the left wall of the frame's cell and of the
		// cell at Row + 1; bit 2 clears the top wall of the cell and of the cell at Col + 1. Walls
		// valued 255 are never touched.
		BoardElementData longtermData;

        for(int i = 0; i < blazedWalls.Count; i++)
        {
			longtermData = blazedWalls[i].Data;
			sourceFrame = match3Manager.selectLogic.getWall(longtermData.Row, longtermData.Col);
			
			if(sourceFrame != null && sourceFrame.Data != null)
			{
				if(((longtermData.Blazed & 1) != 0) && (sourceFrame.Data.LeftWall != 255))
				{
					sourceFrame.Data.LeftWall = 0;
				}

				if(((longtermData.Blazed & 2) != 0) && (sourceFrame.Data.TopWall != 255))
				{
					sourceFrame.Data.TopWall = 0;
				}

				// Example: Blazed 3 clears both sides of the cell's own wall, so both are 0 and it
				// is removed; a wall with one side left only gets its icon refreshed.
				wallsMobed = ((sourceFrame.Data.LeftWall == 0) && (sourceFrame.Data.TopWall == 0));

				if(! wallsMobed)
				{
					sourceFrame.ChangeIcon(sourceFrame.Data.ElementType);
					sourceFrame.SaveChangedIcon();
				}
				else
				{
					removeWall(sourceFrame);
				}
			}

			sourceFrame = match3Manager.selectLogic.getWall(longtermData.Row + 1, longtermData.Col);
			
			if(sourceFrame != null && sourceFrame.Data != null)
			{
				if(((longtermData.Blazed & 1) != 0) && (sourceFrame.Data.LeftWall != 255))
				{
					sourceFrame.Data.LeftWall = 0;
				}

				wallsMobed = ((sourceFrame.Data.LeftWall == 0) && (sourceFrame.Data.TopWall == 0));

				if(! wallsMobed)
				{
					sourceFrame.ChangeIcon(sourceFrame.Data.ElementType);
					sourceFrame.SaveChangedIcon();
				}
				else
				{
					removeWall(sourceFrame);
				}
			}

			sourceFrame = match3Manager.selectLogic.getWall(longtermData.Row, longtermData.Col + 1);
			
			if(sourceFrame != null && sourceFrame.Data != null)
			{
				if(((longtermData.Blazed & 2) != 0) && (sourceFrame.Data.TopWall != 255))
				{
					sourceFrame.Data.TopWall = 0;
				}

				wallsMobed = ((sourceFrame.Data.LeftWall == 0) && (sourceFrame.Data.TopWall == 0));

				if(! wallsMobed)
				{
					sourceFrame.ChangeIcon(sourceFrame.Data.ElementType);
					sourceFrame.SaveChangedIcon();
				}
				else
				{
					removeWall(sourceFrame);
				}
			}
		}

		// Each chain gem takes one point off non-zero, non-255 wall sides at the same three
		// positions. Example: LeftWall 2 becomes 1, which keeps the wall with a new icon.
		for(int i = 0; i < flyToPetList.Count; i++)
		{
			longtermData = flyToPetList[i].Data;
			sourceFrame = match3Manager.selectLogic.getWall(longtermData.Row, longtermData.Col);
			
			if(sourceFrame != null && sourceFrame.Data != null)
			{
				if(sourceFrame.Data.LeftWall != 0 && sourceFrame.Data.LeftWall != 255)
				{
					sourceFrame.Data.LeftWall -= 1;
				}

				if(sourceFrame.Data.TopWall != 0 && sourceFrame.Data.TopWall != 255)
				{
					sourceFrame.Data.TopWall -= 1;
				}

                wallsMobed = ((sourceFrame.Data.LeftWall == 0) && (sourceFrame.Data.TopWall == 0));

				if(! wallsMobed)
				{
					sourceFrame.ChangeIcon(sourceFrame.Data.ElementType);
					sourceFrame.SaveChangedIcon();
				}
				else
				{
					removeWall(sourceFrame);
				}
			}

			sourceFrame = match3Manager.selectLogic.getWall(longtermData.Row + 1, longtermData.Col);
			
			if(sourceFrame != null && sourceFrame.Data != null)
			{
				if(sourceFrame.Data.LeftWall != 0 && sourceFrame.Data.LeftWall != 255)
				{
					sourceFrame.Data.LeftWall -= 1;
				}

                wallsMobed = ((sourceFrame.Data.LeftWall == 0) && (sourceFrame.Data.TopWall == 0));

				if(! wallsMobed)
				{
					sourceFrame.ChangeIcon(sourceFrame.Data.ElementType);
					sourceFrame.SaveChangedIcon();
				}
				else
				{
					removeWall(sourceFrame);
				}
			}

			sourceFrame = match3Manager.selectLogic.getWall(longtermData.Row, longtermData.Col + 1);
			
			if(sourceFrame != null && sourceFrame.Data != null)
			{
				if(sourceFrame.Data.TopWall != 0 && sourceFrame.Data.TopWall != 255)
				{
					sourceFrame.Data.TopWall -= 1;
				}

                wallsMobed = ((sourceFrame.Data.LeftWall == 0) && (sourceFrame.Data.TopWall == 0));

				if(! wallsMobed)
				{
					sourceFrame.ChangeIcon(sourceFrame.Data.ElementType);
					sourceFrame.SaveChangedIcon();
				}
				else
				{
					removeWall(sourceFrame);
				}
			}
        }

        // The barrier sound plays when the last wall examined ended fully cleared or any barrier
        // type was destroyed.
        if((wallsMobed) || (barrierDestroyed))
        {
            formManager.PlaySound("destroy_barriers");
        }

        BoardElementFrame tmpFrame = null;
		for(int i = 0; i < flyToBoardList.Count; i++)
		{
            //удаляем ключи , алмаз, котябару, бомбы если мы по ним выстреливаем
			sourceFrame = flyToBoardList[i];

            if(sourceFrame != null)
            {
                tmpFrame = null;
                // Backs are hit only under destroyed playable gems, type 8, type 19 and type 25;
                // other destroyed types leave the back as it is.
                if ((sourceFrame.Data.ElementType[0] != 0) && ((sourceFrame.Data.Playable) || (sourceFrame.Data.ElementType[0] == 8)))
                {
                    tmpFrame = match3Manager.selectLogic.getBack(sourceFrame.Data.Row, sourceFrame.Data.Col);
                }
                else if (sourceFrame.Data.ElementType[0] == 19)
                {
                    tmpFrame = match3Manager.selectLogic.getBack(sourceFrame.Data.Row, sourceFrame.Data.Col);
                }
                else if (sourceFrame.Data.ElementType[0] == 25)
                {
                    tmpFrame = match3Manager.selectLogic.getBack(sourceFrame.Data.Row, sourceFrame.Data.Col);
                }

                // The tracking lists are updated for every destroyed element, whether or not it
                // had a back.
                RemoveGem(sourceFrame);

                if ((tmpFrame != null) && (tmpFrame.Data != null))
                {
                    // Each hit takes one point off the back's second value. At 0 the back counts
                    // toward goal 10 and is removed. Example: 2 becomes 1 on this move and 0 on a
                    // later one.
                    if (tmpFrame.Data.ElementType[1] != 0)
                    {
                        int[] backDataType = new int[3];
                        tmpFrame.Data.ElementType.CopyTo(backDataType, 0);
                        backDataType[1]--;

                        backDataType.CopyTo(tmpFrame.Data.ElementType, 0);
                        tmpFrame.ChangeIcon(backDataType);
                        tmpFrame.SaveChangedIcon();
                    }

                    if (tmpFrame.Data.ElementType[1] == 0)
                    {
                        // фон должен исчезнуть при ударе о нее - уменьшим таргет
                        int goalCount = GetGoalCount(10) - 1;
                        if (goalCount >= 0)
                        {
                            SetGoalCount(10, goalCount);
                        }

                        removeBack(tmpFrame);
                    }
                }
            }
		}

		// Unlocked gems get a highlighted fly frame at their cell carrying locked data, which
		// plays the lock-break animation.
		for(int i = 0; i < unlockedFrames.Count; i++)
		{
            unlockedFrames[i].SetFreezeIcon();
			BoardElementData handleData = new BoardElementData(unlockedFrames[i].Data.ElementType, unlockedFrames[i].Data.Col, unlockedFrames[i].Data.Row, 0, true);
			SetFlyFrameFromStack(handleData, unlockedFrames[i].GetScreenPosition(), true);
		}

        // перезалили массив , чтобы можно было отличить взрыв только от создания взрыва
        removedFrames = flyToBoardList;

		// This also computes the damage preview while the chain is still in selectedFrames.
		AddExplodeFrames();
	}

    /// <summary>
    /// Hides a wall overlay only once both sides are 0. The frame stays in wallFrames, disabled,
    /// until Match3BoardReset disposes it.
    /// </summary>
    private void removeWall(BoardElementFrame wallFrame)
    {
        if (wallFrame == null || wallFrame.Data == null || wallFrame.Data.TopWall != 0 || wallFrame.Data.LeftWall != 0)
        {
            return;
        }
        
        int sourceCol = wallFrame.Data.Col;
        int sourceRow = wallFrame.Data.Row;
        if(wallFrames.ContainsKey(sourceCol) && wallFrames[sourceCol].ContainsKey(sourceRow))
        {
            wallFrames[sourceCol][sourceRow].Disable();
        }
    }

    /// <summary>
    /// Removes a back only once its value is 0. Data is cleared so later blowUp calls find nothing
    /// to damage there.
    /// </summary>
    private void removeBack(BoardElementFrame backFrame)
    {
        if (backFrame == null || backFrame.Data == null || backFrame.Data.ElementType[1] != 0)
        {
            return;
        }

        int sourceCol = backFrame.Data.Col;
        int sourceRow = backFrame.Data.Row;

        if (backFrames.ContainsKey(sourceCol) && backFrames[sourceCol].ContainsKey(sourceRow))
        {
            backFrames[sourceCol][sourceRow].Data = null;
            backFrames[sourceCol][sourceRow].Disable();
        }
    }

    /// <summary>
    /// Takes frames from selectLogic in pairs and swaps their element icons and Locked flags, with
    /// two fly frames crossing over to animate the swap. The list is consumed two at a time, so it
    /// must have even length. Returns whether a player move exists afterwards.
    /// </summary>
    private bool shuffle()
    {
        List<BoardElementFrame> shuffleFrames = match3Manager.selectLogic.getShuffles();
        if (shuffleFrames == null)
        {
            return false;
        }

        BoardElementFrame frame;
        int[] dataType = {0, 0, 0};
        Vector3 pos;

        BoardElementFrame frame2 = null;
        int[] dataType2 = {0, 0, 0};
        Vector3 pos2;

        bool locked = false;
        
        while (shuffleFrames.Count > 0)
        {
            frame2 = shuffleFrames[0];
            shuffleFrames.RemoveAt(0);

            // копируем фрейм и его позицию
            frame2.Data.ElementType.CopyTo(dataType2, 0);
            pos2 = frame2.GetScreenPosition();

            // запоминаем блокировку для обмена
            locked = frame2.Data.Locked;

            frame = shuffleFrames[0];
            shuffleFrames.RemoveAt(0);

            // копируем фрейм и его позицию
            frame.Data.ElementType.CopyTo(dataType, 0);
            pos = frame.GetScreenPosition();
            frame2.Data.Locked = frame.Data.Locked;
            frame.Data.Locked = locked;

            BoardElementData data = new BoardElementData(frame2.Data.ElementType, frame2.Data.Col, frame2.Data.Row, 0, false);
            data.Interactable = false;
            SetFlyFrameFromStack(data, pos2, false);
            usedFlyElementsFrames[usedFlyElementsFrames.Count - 1].JumpTo(pos);

            BoardElementData data2 = new BoardElementData(frame.Data.ElementType, frame.Data.Col, frame.Data.Row, 0, false);
            data2.Interactable = false;
            SetFlyFrameFromStack(data2, pos, false);
            usedFlyElementsFrames[usedFlyElementsFrames.Count - 1].JumpTo(pos2);

            // заменяем местами умолчательные эл-ты 
            frame2.ChangeIcon(dataType);
            frame2.SaveChangedIcon();

            frame.ChangeIcon(dataType2);
            frame.SaveChangedIcon();

            // Board gems stay hidden until OnWaitShuffleReady re-enables them after the jump
            // animations.
            frame.EnableGem(false);
            frame2.EnableGem(false);
        }

        return getSearch();
    }

    /// <summary>
    /// Once the shuffle jumps land, the board gems are shown again and CHECK_TURN re-evaluates the
    /// move that shuffle's getSearch found.
    /// </summary>
    private void OnWaitShuffleReady()
	{
		bool isReady = true;

		for(int i = 0; i < usedFlyElementsFrames.Count; i++)
		{
			if(usedFlyElementsFrames[i].MoveState != ElementMoveState.Finish)
			{
				isReady = false;
				break;
			}
		}

		if(! isReady)
		{
			return;
		}

		HideAllFlyFramesToStack();
		EnbaleAllInteractableFrames(true);
		State = Match3State.STATE_CHECK_TURN;
	}

    /// <summary>
    /// Always advances to the cannon phase. If a boss died this move, the new boss is told to skip
    /// one thinking step, so it does not act on the turn it appears.
    /// </summary>
    private void getBossCreationThinking()
    {
        State = Match3State.STATE_CANNON_THINKING;

        Entity boss = getCurrentBoss();
        if (boss == null)
        {
            return;
        }

        // пропуск хода, только при необходимости 
        BossData bossData = (boss.CurrentBehaviour() as BossBehaviour).BossData;
        if ((bossData != null) && (bossWasRemoved))
        {
            bossData.SkipThinkingStepsCounter = 1;
        }
    }

    /// <summary>
    /// Lets the current boss place its abilities on the board. Because of short-circuit evaluation,
    /// FirstMove is consumed only on a turn with a living boss that was not just killed. A positive
    /// skip counter uses up this turn.
    /// </summary>
    private void getBossThinking()
    {
        Entity boss = getCurrentBoss();
        if ((boss == null) || bossWasRemoved || FirstMove)
        {
            return;
        }

        BossData bossData = (boss.CurrentBehaviour() as BossBehaviour).BossData;
        if (bossData.SkipThinkingStepsCounter > 0)
        {
            bossData.SkipThinkingStepsCounter--;
            return;
        }

        int[] dataType = new int[3];

        BoardElementFrame frame = null;
        BoardElementData newData = null;
        BoardElementData newData2 = null;

        //удаляем элемент с поля
        List<BoardElementData> bossAbilities = getBossAbilities(bossData, untouchableGems);

        BoardElementData ability = null;
        bool bossAbilityAnimStarted = false;

        for (int i = 0; i < bossAbilities.Count; i++)
        {
            ability = bossAbilities[i];
            frame = GetFrameByIndex(ability.Row, ability.Col);

            if (frame != null)
            {
                frame.Data.ElementType.CopyTo(dataType, 0);
                newData = new BoardElementData(dataType, frame.Data.Col, frame.Data.Row, 0, false);
                newData.Interactable = false;
                SetFlyFrameFromStack(newData, frame.GetScreenPosition(), false);
                usedFlyElementsFrames[usedFlyElementsFrames.Count - 1].MoveState = ElementMoveState.Finish;

                // A freeze ability only freezes the existing gem; other abilities replace the
                // cell's data.
                if (ability.Freezed != 0)
                {
                    frame.Data.Freezed = ability.Freezed;
                    frame.SetFreezeIcon();
                }
                else
                {
                    frame.Data = ability;
                }

                // A type 13 placed now is recorded so the jump phase does not move it on the same
                // turn.
                if (frame.Data.ElementType[0] == 13)
                {
                    notJumpedBoss.Add(frame);
                }
                
                frame.EnableGem(false);
                Vector3 pos = Camera.main.WorldToScreenPoint((boss.CurrentBehaviour() as BossBehaviour).SnoutPosition.position);
                Vector3 snoutPos = Utils.GetGuiScreenPosition(pos, config.ScreenCoef);

                // The visible effect is a frame flying from the boss's snout to the cell. A
                // freezing one is shown static with the freeze icon.
                newData2 = new BoardElementData(ability.ElementType, ability.Col, ability.Row, ability.Freezed, false);
                newData2.Interactable = false;
                SetFlyFrameFromStack(newData2, snoutPos, false);
                usedFlyElementsFrames[usedFlyElementsFrames.Count - 1].FlyToBoard(new List<Vector3>() { frame.GetScreenPosition() });

                // если замораживается, выключим анимацию
                if (newData2.Freezed > 0)
                {
                    usedFlyElementsFrames[usedFlyElementsFrames.Count - 1].EnableGem(false);
                    usedFlyElementsFrames[usedFlyElementsFrames.Count - 1].SetFreezeIcon();
                }

                bossAbilityAnimStarted = true;
            }
        }

        if (bossAbilityAnimStarted)
        {
            formManager.PlaySound(boss.GetAudioSource(), "block_boss");
        }
    }

    private void addBossAbilityJumpAnimation(BoardElementFrame boss, BoardElementFrame removedGem, Vector3 targetPos)
    {
    }

    /// <summary>
    /// Once every boss ability frame is finished, plays hit effects at each, pools the frames,
    /// shows the board again, and moves to the jump phase.
    /// </summary>
    private void OnWaitBossThinking()
	{
		bool isReady = true;

		for(int i = 0; i < usedFlyElementsFrames.Count; i++)
		{
			if(usedFlyElementsFrames[i].MoveState != ElementMoveState.Finish)
			{
				isReady = false;
				break;
			}
		}

        if (! isReady)
		{
			return;
		}

		// hit effect
		for(int i = 0; i < usedFlyElementsFrames.Count; i++)
		{
			SetHitEffectFromStack(usedFlyElementsFrames[i].GetScreenPosition());
		}

		HideAllFlyFramesToStack();
		EnbaleAllInteractableFrames(true);
		State = Match3State.STATE_JUMP_GEMS_THINKING;
	}

    /// <summary>
    /// Moves each type 13 element given a target by getBossesWithJumpPoints. The target cell takes
    /// its data, including freeze and lock, the displaced gem is copied to a finished fly frame, a
    /// fly frame jumps across, and the source cell is emptied.
    /// </summary>
    private void getJumpGemsThinking()
    {
        BoardElementFrame frame = null;

        List<BoardElementFrame> notJumped = getBossesWithJumpPoints(untouchableGems, notJumpedBoss);

        BoardElementFrame boss = null;

        bool hitBackSound = false;

        BoardElementData newData = null;
        BoardElementData newData2 = null;
        BoardElementData newData3 = null;

        for (int i = 0; i < notJumped.Count; i++)
        {
            boss = notJumped[i];

            // Elements without an assigned target keep NextRow/NextCol negative and stay where
            // they are.
            if ((boss.Data != null) && (boss.Data.NextRow >= 0) && (boss.Data.NextCol >= 0))
            {
                frame = GetFrameByIndex(boss.Data.NextRow, boss.Data.NextCol);
                int[] dataType = new int[3];
                frame.Data.ElementType.CopyTo(dataType, 0);

                int[] snakeDataType = new int[3];
                boss.Data.ElementType.CopyTo(snakeDataType, 0);

                newData = new BoardElementData(snakeDataType, frame.Data.Col, frame.Data.Row, boss.Data.Freezed, boss.Data.Locked);
                frame.Data = newData;
                frame.EnableGem(false);

                newData2 = new BoardElementData(dataType, frame.Data.Col, frame.Data.Row, 0, false);
                newData2.Interactable = false;
                SetFlyFrameFromStack(newData2, frame.GetScreenPosition(), false);
                usedFlyElementsFrames[usedFlyElementsFrames.Count - 1].MoveState = ElementMoveState.Finish;

                newData3 = new BoardElementData(boss.Data.ElementType, boss.Data.Col, boss.Data.Row, boss.Data.Freezed, false);
                newData3.Interactable = false;                
                SetFlyFrameFromStack(newData3, boss.GetScreenPosition(), false);
                
                usedFlyElementsFrames[usedFlyElementsFrames.Count - 1].JumpTo(frame.GetScreenPosition());

                boss.Data = null;     

                hitBackSound = true;
            }
        }

        if (hitBackSound)
        {
            formManager.PlaySound("spit_boss");
        }
    }

    /// <summary>
    /// After the jumps land, plays hit effects, pools the frames, and moves to infection.
    /// </summary>
    private void OnWaitJumpGemsThinking()
    {
        bool isReady = true;

        for (int i = 0; i < usedFlyElementsFrames.Count; i++)
        {
            if (usedFlyElementsFrames[i].MoveState != ElementMoveState.Finish)
            {
                isReady = false;
                break;
            }
        }

        if (!isReady)
        {
            return;
        }

        // hit effect
        for (int i = 0; i < usedFlyElementsFrames.Count; i++)
        {
            SetHitEffectFromStack(usedFlyElementsFrames[i].GetScreenPosition());
        }

        HideAllFlyFramesToStack();
        EnbaleAllInteractableFrames(true);
        State = Match3State.STATE_INFECTION_THINKING;
    }

    /// <summary>
    /// Unless a type 14 element was destroyed this move, turns one random neighbour of any type 14
    /// element into type 14 ({14, 1, 0}). Then it hands over to the next boss step. It needs no
    /// wait state because no fly frames are used.
    /// </summary>
    private void getInfectionThinking()
    {
        if (!killInfectionOnPreviosMove)
        {
            BoardElementFrame infectionFrame = getNextInfectionGem();

            if (infectionFrame != null)
            {
                int[] dataType = {14, 1, 0};

                infectionFrame.Data.ElementType = dataType;
                BoardElementData data = new BoardElementData(dataType, infectionFrame.Data.Col, infectionFrame.Data.Row, 0, false);

                // тут ставим анимацию заразы
                infectionFrame.Data = data;                    
                infectionFrame.PlayAnimation();

                formManager.PlaySound("oil");
            }
        }

        State = Match3State.STATE_BOSS_CREATION_THINKING;
    }

    /// <summary>
    /// Applies the cannons' output for this turn. Each new element starts small at its cannon
    /// (NextRow/NextCol hold the cannon's cell) and jumps into the target cell, which then takes
    /// the new data. The cell's previous content is copied to a finished fly frame.
    /// </summary>
    private void getCannonThinking()
    {
        List<BoardElementData> newElements = getCannonsInfections(untouchableGems);
        
        for (int i = 0; i < newElements.Count; i++)
        {
            BoardElementData data = newElements[i];
            BoardElementFrame currentFrame = GetFrameByIndex(data.Row, data.Col);

            // The content being replaced is checked first; type 25 there is tracked by colour and
            // marked untouchable for the rest of the turn.
            if ((currentFrame.Data != null) && (currentFrame.Data.ElementType[0] == 25))
            {
                untouchableGems.Add(currentFrame.Data);

                switch (currentFrame.Data.ElementType[1])
                {
                    case 1:
                        if (!redDynamitesGems.Contains(currentFrame))
                        {
                            redDynamitesGems.Add(currentFrame);
                        }
                        break;

                    case 2:
                        if (!blueDynamitesGems.Contains(currentFrame))
                        {
                            blueDynamitesGems.Add(currentFrame);
                        }
                        break;
                }
            }
            
            if((currentFrame.Data != null) && (currentFrame.Data.Playable || (currentFrame.Data.ElementType[0] == 8)))
            {
                untouchableGems.Add(currentFrame.Data);
            }
            
            BoardElementFrame targetFrame = GetFrameByIndex(data.NextRow, data.NextCol);

            data.Interactable = false;

            SetFlyFrameFromStack(data, targetFrame.GetScreenPosition(), false);
            usedFlyElementsFrames[usedFlyElementsFrames.Count - 1].SetScale(new Vector3(0.1f, 0.1f, 0.1f));
            usedFlyElementsFrames[usedFlyElementsFrames.Count - 1].JumpTo(currentFrame.GetScreenPosition());

            if (currentFrame.Data != null)
            {
                int[] dataType = new int[3];
                currentFrame.Data.ElementType.CopyTo(dataType, 0);

                BoardElementData handleData = new BoardElementData(dataType, currentFrame.Data.Col, currentFrame.Data.Row, 0, false);
                handleData.Interactable = false;

                SetFlyFrameFromStack(handleData, currentFrame.GetScreenPosition(), false);
                usedFlyElementsFrames[usedFlyElementsFrames.Count - 1].MoveState = ElementMoveState.Finish;
            }

            currentFrame.Data = data;
            currentFrame.EnableGem(false);
        }

        State = Match3State.STATE_CANNON_WAIT_THINKING;
    }

    /// <summary>
    /// After the cannon jumps land, pools the frames, shows the board, and starts the last fall of
    /// the turn.
    /// </summary>
    private void OnWaitCannonThinking()
	{
		bool isReady = true;

		for(int i = 0; i < usedFlyElementsFrames.Count; i++)
		{
			if(usedFlyElementsFrames[i].MoveState != ElementMoveState.Finish)
			{
				isReady = false;
				break;
			}
		}

		if(! isReady)
		{
			return;
		}

		HideAllFlyFramesToStack();
		EnbaleAllInteractableFrames(true);
		State = Match3State.STATE_FINAL_FALLING;
	}

	/// <summary>
	/// One board tick. A move flows NONE to SELECTION to START_EXPLOSIONS, EXPLOSIONS, BOSS_PRIZE,
	/// FALLING, WAIT_FALLING, PETS_THINKING, BOSS_THINKING, JUMP_GEMS, INFECTION, BOSS_CREATION,
	/// CANNON, FINAL_FALLING, SEARCH_TURN, CHECK_TURN, and back via LEVEL_MOVING or SHUFLE to NONE.
	/// Each wait state only advances once its fly frames are finished.
	/// </summary>
	private void OnMatch3BoardUpdate(object sender, EventArgs e)
	{
		if((! IsBoardInited) || (IsGoalsFormOpen))
        {
			return;
        }

        // The first tick after Show runs a full turn from FALLING so the starting board settles.
        // The boss's skip counter is raised so it does not act on that opening turn.
        if(! firstFalling)
        {
            Entity boss = getCurrentBoss();
            if(boss != null)
            {
                BossData bossData = (boss.CurrentBehaviour() as BossBehaviour).BossData;
                bossData.SkipThinkingStepsCounter++;
            }
            
            State = Match3State.STATE_FALLING;
            firstFalling = true;
        }

        // Input is read before the state switch, so a press can move NONE to SELECTION on the same
        // tick.
        CheckMouseMoving();

		switch(State)
		{
			case Match3State.NONE:

                // The win check runs while idle. It does not leave the case early, so the hint
                // logic below still runs on the winning tick.
                if (allGoalsComplete())
                {
                    showVictoryMessage(true);
                    levelManager.PlayLoopLevelAnim();
                    formManager.MusicController.PlayWinTheme();
                    pets.ForEach(x => (x.CurrentBehaviour() as PetBehaviour).Win());
                    EnableMatch3Blocker(true);
                    State = Match3State.STATE_END_GAME;
				    levelExitWaitStartTime = Time.time;

                    if (BackToMapButton != null)
                    {
                        BackToMapButton.gameObject.SetActive(false);
                    }
                }

                // Hint cycle: after 3 idle seconds a move is searched, with no move forcing a
                // reshuffle check; its gems then blink one every 0.3 s, and ShowPossibleMove
                // restarts the 3 s wait after the last one.
                if (! tutorialActive)
                {
                    if (!showPossibleMoveActive)
                    {
                        if (Time.time > lastPlayerMoveTime)
                        {
                            if (possibleMove == null)
                            {
                                getSearch();
                            }

                            if (possibleMove == null)
                            {
                                State = Match3State.STATE_SEARCH_TURN;
                            }

                            showPossibleMoveActive = true;
                            showPossibleMoveCounter = 0;
                            lastPlayerMoveTime = Time.time + POSSIBLE_MOVE_BLINK_TIME;
                        }
                    }
                    else if (Time.time > lastPlayerMoveTime)
                    {
                        ShowPossibleMove();
                        lastPlayerMoveTime = Time.time + POSSIBLE_MOVE_BLINK_TIME;
                    }
                }
                break;
			    
			case Match3State.STATE_START_EXPLOSIONS:
                    // The ability panel is locked until the following fall finishes.
                    LockAbilityPanel(true);
                    OnStartExplosions();
			break;
				
			case Match3State.STATE_EXPLOSIONS:
				OnWaitEndExplosions();
			break;
				
			case Match3State.STATE_BOSS_PRIZE:
				StartBossPrizeFly();
			break;

			case Match3State.STATE_BOSS_PRIZE_WAIT:
				OnWaitBossPrizeReady();
			break;

			case Match3State.STATE_FALLING:
				// Falling runs again on each tick until no gem moves, then the wait state lets the
				// animations finish.
				if(! Falling())
				{
					State = Match3State.STATE_WAIT_FALLING;
				}
			break;

			case Match3State.STATE_WAIT_FALLING:
				OnWaitFallGems();
			break;

			case Match3State.STATE_FINAL_FALLING:
				if(! Falling())
                {
					State = Match3State.STATE_WAIT_FINAL_FALLING;
				}
			break;

			case Match3State.STATE_WAIT_FINAL_FALLING:
				OnWaitFallGems();
			break;

            case Match3State.STATE_PETS_THINKING:
                    getPetsThinking();
                    State = Match3State.STATE_PETS_WAIT_THINKING;
                break;

            case Match3State.STATE_PETS_WAIT_THINKING:
                        OnWaitFallAbilities();
                break;

            case Match3State.STATE_BOSS_CREATION_THINKING:
                        getBossCreationThinking();
                    break;

            case Match3State.STATE_BOSS_THINKING:
 			            getBossThinking();
                        State = Match3State.STATE_BOSS_WAIT_THINKING;
                    break;
                
            case Match3State.STATE_BOSS_WAIT_THINKING:
                        OnWaitBossThinking();
                break;

            case Match3State.STATE_LOCK_TIMER_BOMBS:
                    break;

            case Match3State.STATE_JUMP_GEMS_THINKING:
                        getJumpGemsThinking();
                        State = Match3State.STATE_JUMP_GEMS_WAIT_THINKING;
                    break;

            case Match3State.STATE_JUMP_GEMS_WAIT_THINKING:
                        OnWaitJumpGemsThinking();
                break;

            case Match3State.STATE_INFECTION_THINKING:
                        getInfectionThinking();
                    break;

            case Match3State.STATE_CANNON_THINKING:
                        getCannonThinking();
                    break;

            case Match3State.STATE_CANNON_WAIT_THINKING:
                        OnWaitCannonThinking();
                break;

            case Match3State.STATE_SEARCH_TURN:
			    getSearch();
                State = Match3State.STATE_CHECK_TURN;
			break;

			// With no possible move the board reshuffles. Otherwise the turn ends: per-turn
			// exclusion lists are cleared, tracking lists rebuilt, and the level animation plays
			// if a boss died.
			case Match3State.STATE_CHECK_TURN:
                if (possibleMove == null)
                {
                    State = Match3State.STATE_SHUFLE;
                }
                else
                {
                    if (tutorialActive)
                    {
                        UpdateTutorialState();
                    }
                    else
                    {
                        State = Match3State.STATE_LEVEL_MOVING;

                        if (bossWasRemoved)
                        {
                            levelManager.ShowMap();
                            PlayLevelAnim();
                            bossWasRemoved = false;
                        }
                    }

                    if(untouchableGems != null)
                    {
                        untouchableGems.Clear();
                    }

                    if(notJumpedBoss != null)
                    {
                        notJumpedBoss.Clear();
                    }

                    SetUnplayableGems();
                }
			break;

			case Match3State.STATE_SHUFLE:
				// A shuffle that still leaves no move ends the level through STATE_NO_MATCHES.
				if(shuffle())
                {
					complimentMsgIdx = SHUFFLE_MESSAGE_ID;
					showСomplimentMessage(complimentMsgIdx);
					State = Match3State.STATE_SHUFLE_WAIT;
				}
				else
                {
					State = Match3State.STATE_NO_MATCHES;
				}
			break;

			case Match3State.STATE_SHUFLE_WAIT:
				OnWaitShuffleReady();
			break;

			case Match3State.STATE_CHECK_MOVES:
				break;
				
			case Match3State.STATE_WIN:
			break;

			case Match3State.STATE_NO_MATCHES:
				GoToLobby();
				Sos.Debug("END GAME, NOT MACHES");
			break;
			
			case Match3State.STATE_NO_MOVES:
				GoToLobby();
				Sos.Debug("END GAME, NOT MOVES");
			break;

			case Match3State.STATE_END_GAME:
				// The victory screen stays up for LEVEL_EXIT_TIME seconds before the level is
				// reported as won.
				if (Time.time - levelExitWaitStartTime > LEVEL_EXIT_TIME)
				{
					showVictoryMessage(false);

					if (topPanel != null)
				    {
						topPanel.gameObject.SetActive(false);
					}

					State = Match3State.STATE_FINISH_GAME;
                    formManager.FinishLevel(true, match3Manager.boardData.Level, FallenMoves, Moves, additionalMoves, startLevelTime);
				}
			break;

			case Match3State.STATE_LEVEL_MOVING:
				// When the level has finished moving the board goes idle, and the level manager
				// frames the current boss or shows the map.
				if (!levelManager.IsLevelMoving())
				{
                    State = Match3State.NONE;

                    if (getCurrentBoss() != null)
					{
						levelManager.MakeFrame(getCurrentBoss());
					}
					else
                    {
						levelManager.ShowMap();
					}
				}
			break;

			case Match3State.STATE_TUTORIAL_START_AUTO_SELECT:
				// Selects one scripted cell every 0.3 s exactly as a drag would, then explodes the
				// chain once the list is empty.
				if(tutorialSelectList.Count > 0)
				{
					if(Time.time > nextExplodeTime)
					{
						nextExplodeTime = Time.time + WAIT_TUTORIAL_SELECTION_TIME;

						LogicPoint tutorialPoint = tutorialSelectList[0];
						tutorialSelectList.RemoveAt(0);

						BoardElementFrame frame = GetFrameByIndex(tutorialPoint.x, tutorialPoint.y);

						if(frame != null)
						{
							BoardElementData data = frame.Data;

							data.IsSelected = true;
							EnableFrameHighlight(data.Row, data.Col, data.IsSelected);
							PlayFrameAnimation(data.Row, data.Col);
							AddSelectedFrameToList(data.Row, data.Col);
							CreateLinkEffect(data.Row, data.Col);

							calcDamage();
						    showAvailableDamage();
                        }
                    }
				}
                else
                {
                    TryExplodeLine();
                    State = Match3State.STATE_START_EXPLOSIONS;
                }
            break;
		}
	}

    /// <summary>
    /// Starts a chain on the pressed gem. It is ignored outside NONE/SELECTION, while the board is
    /// locked, or on cells the tutorial does not allow. Selector, non-playable and frozen gems
    /// return early, without entering STATE_SELECTION.
    /// </summary>
    private void OnGemMouseDown(BoardElementData data)
    {
        if ((State != Match3State.NONE) && (State != Match3State.STATE_SELECTION))
        {
            return;
        }

        if (data == null)
        {
            return;
        }

        if (isLockBoardPanel)
        {
            return;
        }

        if (!CheckTutorialSelection(data))
        {
            return;
        }

        // скрытие подсветки , когда выделили правильный гем во время обучения
        ShowTutorialSelection(null);

        if (data.IsSelector || !data.Playable || data.Freezed > 0)
        {
            return;
        }
        else
        {
            if (data.Interactable)
            {
                // отображается подсветка цвета
                if (! data.IsSelected)
                {
                    // For a new selection the dimming is reset first; the second call below then
                    // dims the other colours.
                    SelectFrameByType(data.IsSelected, data.ElementType[0]);
                }

                data.IsSelected = !data.IsSelected;
                EnableFrameHighlight(data.Row, data.Col, data.IsSelected);

                SelectFrameByType(data.IsSelected, data.ElementType[0]);
                SelectedElementType = data.ElementType[0];

                AddSelectedFrameToList(data.Row, data.Col);
                PlayFrameAnimation(data.Row, data.Col);

                PlayPetAnimation(SelectedElementType, PetAnimation.Win);

                ShowAblility(SelectedElementType, true);
                SetAblilityProgress(SelectedElementType, GetSelectedFrameCount());

                resetAllBlazedGems(false);
                // After each change the bomb preview is rebuilt from scratch: reset, re-preview,
                // then recompute the damage shown on the health bar.
                selectBlazeElementsBySelection(selectedFrames, true);
                calcDamage();
                showAvailableDamage();
            }
        }

        State = Match3State.STATE_SELECTION;
    }

    /// <summary>
    /// Releases the chain. Three or more gems commit it as a move; fewer cancel it and return every
    /// preview, pet pose and ability display to idle.
    /// </summary>
    private void OnGemMouseUp()
    {
        if ((State != Match3State.NONE) && (State != Match3State.STATE_SELECTION))
        {
            return;
        }

        // Releasing brings the tutorial hand back in case the player lifted the button on a wrong
        // cell.
        ShowTutorialSelection(tutorialSelectList);

        switch (State)
        {
            case Match3State.NONE:
                break;

            case Match3State.STATE_SELECTION:
                {
                    if (GetSelectedFrameCount() >= 3) //достаточно трех
                    {
                        SaveAblilityProgress(SelectedElementType);
                        TryExplodeLine();
                        State = Match3State.STATE_START_EXPLOSIONS;
                    }
                    else
                    {
                        SetAblilityProgress(SelectedElementType, -1);
                        ShowAblility(SelectedElementType, false);
                        PlayPetAnimation(SelectedElementType, PetAnimation.Idle);
                        CancelSelection(false);
                        State = Match3State.NONE;
                        SelectedElementType = -1;
                        calcDamage();
                        showAvailableDamage();
                    }

                    break;
                }
        }
    }

    /// <summary>
    /// Called for each gem the drag path passes over. Entering with the button held and no chain
    /// starts one. Otherwise a gem is added only if selectLogic allows the step from the last gem,
    /// it is not frozen, and it matches the chain colour or is a colour link.
    /// </summary>
    private void OnGemMouseEnter(BoardElementData data)
    {
        if ((State != Match3State.NONE) && (State != Match3State.STATE_SELECTION))
        {
            return;
        }

        if (data == null)
        {
            return;
        }

        if (!CheckTutorialSelection(data))
        {
            return;
        }

        Sos.Debug("OnGemMouseEnter  " + data.Row + ", " + data.Col + " canColide = " + data.CanCollide);

        if (Input.GetMouseButton(0) && (selectedFrames.Count == 0))
        {
            OnGemMouseDown(data);
        }


        if (State == Match3State.STATE_SELECTION)
        {
            if (selectedFrames.Count > 0)
            {
                if (! match3Manager.selectLogic.canSelect(selectedFrames[selectedFrames.Count - 1].Data, data, true))
                {
                    return;
                }

                // замороженный элемент выбрать нельзя
                if (data.Freezed > 0)
                {
                    return;
                }
            }

            // An already selected gem is a backtrack: RemovePrevSelectedFrame drops the last gem
            // when this is the one before it, and AddSelectedFrameToList then ignores the
            // duplicate.
            if (SelectedElementType == data.ElementType[0] || data.ElementType[0] == GemTypes.COLOR_LINK)
            {
                if (!data.IsSelected)
                {
                    data.IsSelected = true;
                    EnableFrameHighlight(data.Row, data.Col, data.IsSelected);
                    PlayFrameAnimation(data.Row, data.Col);
                }
                else
                {
                    RemovePrevSelectedFrame(data.Row, data.Col);
                }

                AddSelectedFrameToList(data.Row, data.Col);
                CreateLinkEffect(data.Row, data.Col);
                SetAblilityProgress(SelectedElementType, GetSelectedFrameCount());

                resetAllBlazedGems(false);
                selectBlazeElementsBySelection(selectedFrames, true);
                calcDamage();
                showAvailableDamage();

                //анимация щита, если выделяем по нему, движемся
                if (shieldColor == SelectedElementType)
                {
                    bossShield.PlayShieldAnimation(1.1f);
                }
            }
        }
    }

	/// <summary>
	/// Polls the mouse in GUI coordinates. The press selects under the pointer and enters SELECTION
	/// even off a gem; the held state samples the drag path; the release samples once more and then
	/// decides the chain. On a press tick both the down and held branches run.
	/// </summary>
	private void CheckMouseMoving()
    {
        if ((State != Match3State.NONE) && (State != Match3State.STATE_SELECTION))
        {
            return;
        }

        if (Input.GetMouseButtonDown(1))
        {
            mousePos = Utils.GetGuiScreenPosition(Input.mousePosition, config.ScreenCoef);
            prevMousePos = mousePos;
            OnRightMouseDownSelectFrame();
        }

        if (Input.GetMouseButtonDown(0))
		{
            mousePos = Utils.GetGuiScreenPosition(Input.mousePosition, config.ScreenCoef);
            prevMousePos = mousePos;
            OnMouseDownSelectFrame();
			
			State = Match3State.STATE_SELECTION;
		}	

		// A release while idle reaches OnGemMouseUp in STATE_SELECTION with an empty chain, which
		// takes the cancel path.
		if (Input.GetMouseButtonUp(0))
        {
            mousePos = Utils.GetGuiScreenPosition(Input.mousePosition, config.ScreenCoef);
			shieldEffect.transform.localPosition = HIDE_POSITION;
            OnEnterSelectFrames();
            OnGemMouseUp();
        }
		if (Input.GetMouseButton(0))
        {
            mousePos = Utils.GetGuiScreenPosition(Input.mousePosition, config.ScreenCoef);
            OnEnterSelectFrames();
        }
	}

    /// <summary>
    /// Walks from the last sampled point toward the pointer in 10-unit steps and enters any
    /// interactable gem within 66 units of a step. Only when at least one step is taken does
    /// prevMousePos jump to the pointer, so tiny moves add up until they reach 10 units.
    /// </summary>
    private void OnEnterSelectFrames()
    {
        if(! formManager.IsFormOnTop(FormType.Location))
        {
            return;
        }

        direction = mousePos - prevMousePos;

        distanceFromPrevPos = direction.magnitude;

        currentPos = prevMousePos;

        if (distanceFromPrevPos >= MIN_DISTANCE)
        {
            // Example: a 35-unit move gives 3 steps at 10, 20 and 30 units; the last 5 units are
            // not sampled, but the next call starts from the pointer.
            int iterations = (int)(distanceFromPrevPos / MIN_DISTANCE);

            for (int i = 0; i < iterations; i++)
            {

                direction.Normalize();

                shift = direction * MIN_DISTANCE;
                currentPos += shift;

                for (int x = 0; x < frames.Count; x++)
                {
                    for (int y = 0; y < frames[x].Count; y++)
                    {
                        if ((frames[x][y].Data != null) &&
                            frames[x][y].Data.Interactable)
                        {
                            framePos = frames[x][y].GetScreenPosition();
                            framePos.z = 0;

                            float dist = (framePos - currentPos).magnitude;

                            // The last entered frame is skipped so a gem is not re-entered on each
                            // step while the pointer stays over it.
                            if (dist < GEM_SELECTION_RADIUS && frames[x][y] != lastMouseEnteredFrame)
                            {
                                lastMouseEnteredFrame = frames[x][y];
                                OnGemMouseEnter(frames[x][y].Data);
                            }
                        }
                    }
                }
            }

            if ((State == Match3State.NONE) || (State == Match3State.STATE_SELECTION))
            {
                // While a chain of the shield colour is dragged, the shield effect follows the
                // pointer.
                if ((shieldColor == SelectedElementType) && (shieldColor != -1) && (Input.GetMouseButton(0)))
                {
                    shieldEffect.transform.localPosition = mousePos;
                }
            }

            prevMousePos = mousePos;
        }
    }

    /// <summary>
    /// Finds a gem within 66 units of the press point and starts a chain on it. The break only
    /// leaves the inner loop.
    /// </summary>
    private void OnMouseDownSelectFrame()
    {
        if (!formManager.IsFormOnTop(FormType.Location))
        {
            return;
        }
        
        for (int x = 0; x < frames.Count; x++)
        {
            for (int y = 0; y < frames[x].Count; y++)
            {
                if ((frames[x][y].Data != null) &&
                    frames[x][y].Data.Interactable)
                {
                    framePos = frames[x][y].GetScreenPosition();
                    framePos.z = 0;

                    float dist = (framePos - mousePos).magnitude;

                    if (dist < GEM_SELECTION_RADIUS)
                    {
                        lastMouseEnteredFrame = frames[x][y];
                        OnGemMouseDown(frames[x][y].Data);

                        break;
                    }
                }
            }
        }

        if ((State == Match3State.NONE) || (State == Match3State.STATE_SELECTION))
        {
            // Pressing a shield-coloured gem shows the shield effect at the pointer and starts its
            // pulse.
            if ((shieldColor == SelectedElementType) && (shieldColor != -1))
            {
                shieldEffect.transform.localPosition = mousePos;
                StartShieldAnimation();
            }
        }
    }

    /// <summary>
    /// Places a coloured point marker at a GUI position under the form root.
    /// </summary>
    private void CreateDebugPointFrame(Vector3 pos, Color color)
    {
        PointFrame point = new PointFrame(formManager);
        point.SetItemFrame(RootControl.transform);
        point.Enable();
        point.SetPosition(pos);
        point.SetColor(color);
    }


    private void OnRightMouseDownSelectFrame()
    {
    }

    /// <summary>
    /// Sets up a tutorial step. Selection steps load the allowed cells, show the hand over them and
    /// enter STATE_SELECTION. ClueAutoAttack selects its cells automatically behind the form
    /// blocker. Highlight steps only toggle the panel glows.
    /// </summary>
    public override void ActivateTutorial(TutorialState tutorialState)
    {
        if(tutorialManager == null)
        {
            return;
        }

        tutorialActive = true;
        switch (tutorialState)
        {
            case TutorialState.ClueAutoAttack:
                tutorialSelectList = new List<LogicPoint>() { new LogicPoint(3, 1), new LogicPoint(4, 0), new LogicPoint(5, 0), new LogicPoint(6, 0), new LogicPoint(6, 1), new LogicPoint(7, 1), new LogicPoint(7, 2) };
                State = Match3State.STATE_TUTORIAL_START_AUTO_SELECT;

                // таймер задержки, для того чтобы менялись гемы еще до начала выделения
                nextExplodeTime = Time.time + WAIT_TUTORIAL_SELECTION_TIME;
                // The full-screen blocker stops player input while the scripted chain is built
                // automatically.
                formBlocker.gameObject.SetActive(true);
                break;

            case TutorialState.SelectFirstGreenLine:
                tutorialSelectList = new List<LogicPoint>() { new LogicPoint(4, 2), new LogicPoint(5, 2), new LogicPoint(6, 2) };
                ShowTutorialSelection(tutorialSelectList);
                State = Match3State.STATE_SELECTION;
                break;

            case TutorialState.SelectFirstRedLine:
                tutorialManager.SetState(TutorialState.SelectFirstRedLine);
                tutorialSelectList = new List<LogicPoint>() { 
                    new LogicPoint(3, 2), new LogicPoint(4, 2), new LogicPoint(5, 2) , 
                    new LogicPoint(6, 3), new LogicPoint(7, 3)};
                ShowTutorialSelection(tutorialSelectList);
                State = Match3State.STATE_SELECTION;
                break;

            case TutorialState.HighlightGoals:
                if(leftPanelGlow != null)
                {
                    leftPanelGlow.gameObject.SetActive(true);
                }
                break;

            case TutorialState.HighlightMoves:
                if (leftPanelGlow != null)
                {
                    leftPanelGlow.gameObject.SetActive(false);
                }
                if (rightPanelGlow != null)
                {
                    rightPanelGlow.gameObject.SetActive(true);
                }
                break;

            case TutorialState.HighlightReady:
                if (leftPanelGlow != null)
                {
                    leftPanelGlow.gameObject.SetActive(false);
                }
                if (rightPanelGlow != null)
                {
                    rightPanelGlow.gameObject.SetActive(false);
                }
                break;

            case TutorialState.SelectRedAttack:
                tutorialSelectList = new List<LogicPoint>() 
                {   new LogicPoint(4, 2),
                    new LogicPoint(3, 3), new LogicPoint(4, 4),
                    new LogicPoint(5, 5), new LogicPoint(5, 6)  };
                ShowTutorialSelection(tutorialSelectList);
                State = Match3State.STATE_SELECTION;
                break;

            case TutorialState.SelectGreenBomb:
                tutorialSelectList = new List<LogicPoint>() { new LogicPoint(5, 0), new LogicPoint(5, 1), new LogicPoint(5, 2) };
                ShowTutorialSelection(tutorialSelectList);
                State = Match3State.STATE_SELECTION;
                break;

            case TutorialState.SelectYellowSelector:
                tutorialSelectList = new List<LogicPoint>() { new LogicPoint(5, 4), new LogicPoint(5, 3), new LogicPoint(4, 3) };
                ShowTutorialSelection(tutorialSelectList);
                State = Match3State.STATE_SELECTION;
                break;
        }
    }

    /// <summary>
    /// An empty or null list hides the hand; otherwise the hand loops through the allowed cells,
    /// offset by half a cell toward the lower right of each gem's centre. Only acts while a
    /// tutorial is active.
    /// </summary>
    private void ShowTutorialSelection(List<LogicPoint> pointList)
    {
        if(! tutorialActive)
        {
            return;
        }

        if((pointList == null) || (pointList.Count == 0))
        {
            if (tutorialHand != null)
            {
                tutorialHand.StopMovePoints();
                tutorialHand.Disable();
            }
        }
        else
        {
            BoardElementFrame frame = null;
            List<Vector3> screenPoints = new List<Vector3>();

            Vector3 handOffset = new Vector3(CELL_SIZE / 2, -CELL_SIZE / 2, 0);

            for (int i = 0; i < pointList.Count; i++)
            {
                frame = GetFrameByIndex(pointList[i].x, pointList[i].y);
                if (frame != null)
                {
                    Vector3 framePos = frame.GetScreenPosition() + handOffset;
                    screenPoints.Add(framePos);
                }
            }

            if (screenPoints.Count > 0)
            {
                tutorialHand.MoveToPoitns(screenPoints, -1);
                tutorialHand.EnableObject();
                tutorialHand.MoveOnTop();
            }
        }
    }

    /// <summary>
    /// During a tutorial with an allowed list, only listed cells or gems flagged IsPreview are
    /// accepted; otherwise every gem is.
    /// </summary>
    private bool CheckTutorialSelection(BoardElementData data)
    {
        if(! tutorialActive)
        {
            return true;
        }

        if((tutorialSelectList == null) || (tutorialSelectList.Count == 0))
        {
            return true;
        }

        bool isSelected = false;

        for(int i = 0; i < tutorialSelectList.Count; i++)
        {
            if((data.Row == tutorialSelectList[i].x) && (data.Col == tutorialSelectList[i].y))
            {
                isSelected = true;
            }
        }

        // проверяем, если активирован гем в качестве подсказки, то тоже нормально
        if(data.IsPreview)
        {
            isSelected = true;
        }

        return isSelected;
    }

    private void CancelTutorialSelection()
    {
        if(tutorialSelectList != null)
        {
            tutorialSelectList.Clear();
        }

        if (tutorialHand != null)
        {
            tutorialHand.StopMovePoints();
            tutorialHand.Disable();
        }
    }

    /// <summary>
    /// Called from CHECK_TURN after a tutorial move resolves, and advances according to the
    /// tutorial manager's state. States with no case leave tutorialActive set and State at
    /// CHECK_TURN, so this is called again on the next tick.
    /// </summary>
    private void UpdateTutorialState()
    {
        if(tutorialManager != null)
        {
            TutorialState state = tutorialManager.GetCurrentState();

            switch (state)
            {
                case TutorialState.ClueAutoAttack:
                    if((formBlocker != null) && (formBlocker.gameObject.activeSelf))
                    {
                        formBlocker.gameObject.SetActive(false);
                    }

                    tutorialActive = false;
                    // No case in OnMatch3BoardUpdate handles this state, so the board stays idle
                    // until the tutorial form sets another state.
                    State = Match3State.STATE_TUTORIAL_AUTO_SELECT_READY;
                    formManager.ActivateTutorialOnForm(FormType.TutorialForm);
                    break;

                case TutorialState.SelectFirstGreenLine:
                    if((formBlocker != null) && (formBlocker.gameObject.activeSelf))
                    {
                        formBlocker.gameObject.SetActive(false);
                    }

                    tutorialActive = false;
                    tutorialManager.SetState(TutorialState.SelectFirstRedLine);
                    // The green-line step chains directly into the red-line step without leaving
                    // the board.
                    ActivateTutorial(TutorialState.SelectFirstRedLine);
                    break;

                case TutorialState.SelectFirstRedLine:
                    if ((formBlocker != null) && (formBlocker.gameObject.activeSelf))
                    {
                        formBlocker.gameObject.SetActive(false);
                    }

                    tutorialActive = false;
                    tutorialManager.SetState(TutorialState.GoToMap);
                    break;

                case TutorialState.HighlightReady:
                    if ((formBlocker != null) && (formBlocker.gameObject.activeSelf))
                    {
                        formBlocker.gameObject.SetActive(false);
                    }

                    tutorialActive = false;
                    break;

                case TutorialState.SelectRedAttack:
                    if ((formBlocker != null) && (formBlocker.gameObject.activeSelf))
                    {
                        formBlocker.gameObject.SetActive(false);
                    }

                    tutorialActive = false;
                    tutorialManager.SetState(TutorialState.GreenAttackMessage);
                    formManager.ActivateTutorialOnForm(FormType.TutorialForm);
                    break;

                case TutorialState.SelectGreenBomb:
                    if ((formBlocker != null) && (formBlocker.gameObject.activeSelf))
                    {
                        formBlocker.gameObject.SetActive(false);
                    }

                    tutorialActive = false;
                    tutorialManager.SetState(TutorialState.HowToMakeBomb);
                    formManager.ActivateTutorialOnForm(FormType.TutorialForm);
                    break;

                case TutorialState.SelectYellowSelector:
                    if ((formBlocker != null) && (formBlocker.gameObject.activeSelf))
                    {
                        formBlocker.gameObject.SetActive(false);
                    }

                    tutorialActive = false;
                    tutorialManager.SetState(TutorialState.SelectorUpgradeMessage);
                    formManager.ActivateTutorialOnForm(FormType.TutorialForm);
                    break;
            }
        }
    }

    #region ========== Animation Methods ==========

    #region ========== Link Effect Animation Methods ==========
    /// <summary>
    /// Draws a link from the previous chain gem toward the newly added one. It is skipped when that
    /// gem already owns a link, which keeps backtracking and re-entry from stacking effects.
    /// </summary>
    private void CreateLinkEffect(int row, int col)
    {
        BoardElementFrame frame = GetFrameByIndex(row, col);
        if(frame != null)
        {
            int selectedCount = GetSelectedFrameCount();

            if(selectedCount > 1)
            {
                BoardElementFrame prevSelectedFrame = GetSelectedFrameByIndex(selectedCount - 2);

                if((prevSelectedFrame != null) && (prevSelectedFrame.LinkEffect == null) && (frame.Data != null) && (prevSelectedFrame.Data != null))
                {
                    LinkElementType type = GetLinkElementType(frame.Data, prevSelectedFrame.Data);
                    SetLinkEffectFromStack(type, prevSelectedFrame);
                }
            }
        }
    }

    /// <summary>
    /// The offset of 76 is half of CELL_SIZE, so the link sits midway between the two gems;
    /// diagonals move 76 on both axes. An empty pool grows by one frame and the call retries.
    /// </summary>
    private void SetLinkEffectFromStack(LinkElementType type, BoardElementFrame owner)
    {
        if(linkEffectFrames.Count > 0)
        {
            Vector3 linkPos = Vector3.zero;
            float step = 76f;

            switch(type)
            {
                case LinkElementType.VerticalUp:
                    linkPos = new Vector3(0f, -step, 0f);
                    break;
                case LinkElementType.VerticalDown:
                    linkPos = new Vector3(0f, step, 0f);
                    break;
                case LinkElementType.HorizontalLeft:
                    linkPos = new Vector3(-step, 0f, 0f);
                    break;
                case LinkElementType.HorizontalRight:
                    linkPos = new Vector3(step, 0f, 0f);
                    break;
                case LinkElementType.DiagonalUpRight:
                    linkPos = new Vector3(step, step, 0f);
                    break;
                case LinkElementType.DiagonalUpLeft:
                    linkPos = new Vector3(-step, step, 0f);
                    break;
                case LinkElementType.DiagonalDownRight:
                    linkPos = new Vector3(step, -step, 0f);
                    break;
                case LinkElementType.DiagonalDownLeft:
                    linkPos = new Vector3(-step, -step, 0f);
                    break;
            }

            Vector3 pos = owner.GetScreenPosition() + linkPos;

            LinkElementFrame frame = linkEffectFrames.Pop();
            frame.Enable();
            frame.SetData(type, pos);
            owner.LinkEffect = frame;
            usedLinkEffects.Add(frame);

            // Adding a link can change the lightning tier, so every active link replays its
            // animation.
            PlayLinkEffectsAnimation();
        }
        else
        {
            AddOneLinkEfectFrame();
            SetLinkEffectFromStack(type, owner);
        }
    }

    private void AddLinkEffectFrames()
    {
        if (linkEffectContainer != null)
        {
            for (int i = 0; i < START_LINK_EFFECT_COUNT; i++)
            {
                AddOneLinkEfectFrame();
            }
        }
    }

    private void AddOneLinkEfectFrame()
    {
        LinkElementFrame linkEffectFrame = new LinkElementFrame(formManager, config);
        linkEffectFrame.SetItemFrame(linkEffectContainer.Transform);
        linkEffectFrame.Disable();
        linkEffectFrames.Push(linkEffectFrame);
    }

    private void HideLinkEffectStack(LinkElementFrame frame)
    {
        if (frame != null)
        {
            frame.Disable();
            linkEffectFrames.Push(frame);
            usedLinkEffects.Remove(frame);
        }
        else
        {
            Sos.Debug("ERROR Try delete LINK EFFECT, but it's NULL");
        }
    }

    /// <summary>
    /// Derives the link direction from data coordinates. Same Col with larger Row gives
    /// HorizontalRight; larger Col with equal Row gives VerticalUp, whose offset is (0, -76).
    /// Example: prev (row 2, col 3), cur (row 2, col 4) gives VerticalUp.
    /// </summary>
    private LinkElementType GetLinkElementType(BoardElementData curData, BoardElementData prevData)
    {
        LinkElementType resultType = LinkElementType.None;

        if (curData.Col == prevData.Col)
        {
            if (curData.Row > prevData.Row)
            {
                resultType = LinkElementType.HorizontalRight;
            }
            else
            {
                resultType = LinkElementType.HorizontalLeft;
            }
        }
        else
        {
            if (curData.Col > prevData.Col)
            {
                if (curData.Row == prevData.Row)
                {
                    resultType = LinkElementType.VerticalUp;
                }
                else
                {
                    if (curData.Row > prevData.Row)
                    {
                        resultType = LinkElementType.DiagonalDownRight;
                    }
                    else
                    {
                        resultType = LinkElementType.DiagonalDownLeft;
                    }
                }
            }
            else
            {
                if (curData.Row == prevData.Row)
                {
                    resultType = LinkElementType.VerticalDown;
                }
                else
                {
                    if (curData.Row > prevData.Row)
                    {
                        resultType = LinkElementType.DiagonalUpRight;
                    }
                    else
                    {
                        resultType = LinkElementType.DiagonalUpLeft;
                    }
                }
            }
        }

        return resultType;
    }

    private void PlayLinkEffectsAnimation()
    {
        // Tier grows every five links, capped at 3: 0 to 4 links play "lighting1", 5 to 9
        // "lighting2", 10 or more "lighting3".
        int lineCount = usedLinkEffects.Count / 5 + 1;
        if(lineCount > 3)
        {
            lineCount = 3;
        }

        string lineName = "lighting" + lineCount;
        for(int i = 0; i < usedLinkEffects.Count; i++)
        {
            usedLinkEffects[i].PlayAnimation(lineName);
        }
    }
    #endregion

    #region ========== Fly Frames Animation Methods ==========
    private void AddFlyFrames()
    {
        if (explodeElementsContainer != null)
        {
            for (int i = 0; i < START_FLY_FRAMES_COUNT; i++)
            {
                AddOneFlyFrame();
            }
        }
    }

    /// <summary>
    /// Takes a fly frame from the pool, positions it, and appends it to usedFlyElementsFrames.
    /// Callers then address the newest frame as the list's last element. An empty pool grows by one
    /// frame and the call retries.
    /// </summary>
    private void SetFlyFrameFromStack(BoardElementData data, Vector3 screenPos, bool highlightEnable)
    {
        if (flyElementsFrames.Count > 0)
        {
            BoardElementFrame flyFrame = flyElementsFrames.Pop();
            flyFrame.SetScreenPosition(screenPos);
            flyFrame.Data = data;
            flyFrame.EnableHightlight(highlightEnable);
            flyFrame.Enable();
            usedFlyElementsFrames.Add(flyFrame);
        }
        else
        {
            AddOneFlyFrame();
            SetFlyFrameFromStack(data, screenPos, highlightEnable);
        }
    }

    /// <summary>
    /// Each fly frame is subscribed once at creation; Match3BoardReset unsubscribes it before
    /// disposal.
    /// </summary>
    private void AddOneFlyFrame()
    {
        BoardElementFrame flyFrame = new BoardElementFrame(formManager, match3Manager, config);
        flyFrame.SetItemFrame(explodeElementsContainer.Transform);
        flyFrame.Disable();

        flyFrame.OnFallDownFinish += onFallDownFinish;
        flyFrame.OnFlyAwayFromShield += onFlyAwayFromShield;

        flyElementsFrames.Push(flyFrame);
    }

    private void HideFlyFrameToStack(BoardElementFrame frame)
    {
        if (frame != null)
        {
            frame.Data = null;
            frame.Disable();
            flyElementsFrames.Push(frame);
            usedFlyElementsFrames.Remove(frame);
        }
        else
        {
            Sos.Debug("ERROR Try delete EXPLODE FRAME, but it's NULL");
        }
    }

    /// <summary>
    /// Returns every used fly frame to the pool with its data cleared. finishedElementsFrames is
    /// also emptied, which restarts per-phase damage tracking.
    /// </summary>
    private void HideAllFlyFramesToStack()
    {
        for (int i = usedFlyElementsFrames.Count - 1; i >= 0; i--)
        {
            if (usedFlyElementsFrames[i] != null)
            {
                usedFlyElementsFrames[i].Data = null;
                usedFlyElementsFrames[i].Disable();
                flyElementsFrames.Push(usedFlyElementsFrames[i]);
            }
            else
            {
                Sos.Debug("ERROR Try delete EXPLODE FRAME, but it's NULL");
            }
        }

        usedFlyElementsFrames.Clear();
        finishedElementsFrames.Clear();	
    }
    #endregion

    #region ========== Selection Animation Methods ==========
    private void AddSelectionFrames()
    {
        if (linkEffectContainer != null)
        {
            for (int i = 0; i < START_SELECTION_FRAMES_COUNT; i++)
            {
                AddOneSelectionFrame();
            }
        }
    }

    /// <summary>
    /// Takes a selection marker from the pool and shows it at the given position, growing the pool
    /// by one when empty.
    /// </summary>
    private void SetSelectionFrameFromStack(Vector3 screenPos)
    {
        if (selectionEffectFrames.Count > 0)
        {
            BoardSelectionFrame frame = selectionEffectFrames.Pop();
            frame.SetScreenPosition(screenPos);
            frame.Enable();
            usedSelectionFrames.Add(frame);
        }
        else
        {
            AddOneSelectionFrame();
            SetSelectionFrameFromStack(screenPos);
        }
    }

    private void AddOneSelectionFrame()
    {
        BoardSelectionFrame frame = new BoardSelectionFrame(formManager);
        frame.SetItemFrame(selectionEffectContainer.Transform);
        frame.Disable();
        selectionEffectFrames.Push(frame);
    }

    private void HideSelectionFrameToStack(BoardSelectionFrame frame)
    {
        if (frame != null)
        {
            frame.Disable();
            selectionEffectFrames.Push(frame);
            usedSelectionFrames.Remove(frame);
        }
        else
        {
            Sos.Debug("ERROR Try delete SELECTION FRAME, but it's NULL");
        }
    }

    /// <summary>
    /// Returns all active selection markers to the pool. Called when a preview is rebuilt or
    /// cancelled.
    /// </summary>
    private void HideAllSelectionFramesToStack()
    {
        for (int i = 0; i < usedSelectionFrames.Count; i++)
        {
            if (usedSelectionFrames[i] != null)
            {
                usedSelectionFrames[i].Disable();
                selectionEffectFrames.Push(usedSelectionFrames[i]);
            }
            else
            {
                Sos.Debug("ERROR Try delete EXPLODE FRAME, but it's NULL");
            }
        }

        usedSelectionFrames.Clear();
    }
    #endregion

    #region ========== Ability Methods ==========
    /// <summary>
    /// Создаем гриды из умений питомца, пока что всегда 5 питомцев так что и граней всего 5
    /// </summary>
    private void AddAbilityFrames()
    {
        // Creates an ability frame for each of the five slots in the order purple, red, green,
        // yellow, blue, under that colour's holder, with the active pet's data or null for an
        // unowned pet. Since Hide empties abilityFrames, each Show takes the creation branch for
        // all five slots.
        if((formManager != null) && (playerData != null))
        {
            int index = 0;
            
            for (int type = 0; type < ABILITY_SLOTS_COUNT; type++)
            {
                PetType petType = GetPetTypeByIndex(type);
                PetData data = null;
                Dictionary<PetType, PetData> allActivePets = playerData.GetActivePets();
                if (allActivePets.ContainsKey(petType))
                {
                    data = allActivePets[petType];
                }

                if (index < abilityFrames.Count)
                {
                    abilityFrames[index].Data = data;
                    abilityFrames[index].Enable();
                }
                else
                {
                    AbilityFrame abilityFrame = new AbilityFrame(formManager, match3Manager, localizationManager);
                    abilityFrame.SetItemFrame(GetAbilityHolder(petType).transform);
                    abilityFrame.Data = data;
                    abilityFrame.OnShowInfoClick += onShowAbilityInfoClick;
                    abilityFrame.OnAbilityReady += onAbilityReady;
                    abilityFrame.OnAbilityReadyNow += onAbilityReadyNow;
                    abilityFrame.OnShowAbilityBuyClick += onShowAbilityBuyClick;
                    abilityFrame.Enable();
                    abilityFrames.Add((int)petType, abilityFrame);
                }

                index++;
            }

            for (int i = index; i < abilityFrames.Count; i++)
            {
                abilityFrames[i].Disable();
            }
        }
    }

    /// <summary>
    /// Maps a pet type to its ability holder; types outside the five colours return null.
    /// </summary>
    private GuiControl GetAbilityHolder(PetType petType)
    {
        switch (petType)
        {
            case PetType.Purple:
                return violetAbilityHolder;

            case PetType.Red:
                return redAbilityHolder;

            case PetType.Green:
                return greenAbilityHolder;

            case PetType.Blue:
                return blueAbilityHolder;

            case PetType.Yellow:
                return yellowAbilityHolder;

            default:
                return null;
        }
    }

    private PetType GetPetTypeByIndex(int index)
    {
        PetType type = PetType.None;

        switch (index)
        {
            case 0:
                type = PetType.Purple;
                break;
            case 1:
                type = PetType.Red;
                break;
            case 2:
                type = PetType.Green;
                break;
            case 3:
                type = PetType.Yellow;
                break;
            case 4:
                type = PetType.Blue;
                break;
        }

        return type;
    }

    private void LockBoard(bool isLock)
    {
        // While locked, board presses are ignored.
        isLockBoardPanel = isLock;
    }

    private void LockAbilityPanel(bool isLock)
    {
        isLockAbilityPanel = isLock;
    }

    /// <summary>
    /// Ability info works only past level 10, when the panel is not locked and the clicked frame
    /// has a pet. It refreshes prices for every available pet's frame, then toggles the panel and
    /// locks the board while it is open.
    /// </summary>
    private void onShowAbilityInfoClick(object sender, EventArgs e)
    {
        if ((playerData == null) || (playerData.CurrentLevel <= 10) || isLockAbilityPanel)
        {
            return;
        }

        AbilityFrame frame = sender as AbilityFrame;
        if (frame == null)
        {
            return;
        }

        if(frame.Data == null)
        {
            return;
        }

        // бежим по всем имеющимся питомцам и обновляем цену способности
        foreach(int petType in abilityFrames.Keys)
        {
            foreach(PetData pet in playerData.GetAllAvailablePets())
            {
                if(Convert.ToInt32(pet.PetType) == petType)
                {
                    abilityFrames[petType].ChangeAbilityPrice();
                }
            }
        }

        bool abilityState = !abilityPanel.gameObject.activeSelf;
        LockBoard(abilityState);
        EnableAbilityInfo(abilityState);
    }

    /// <summary>
    /// Buying is allowed only past level 10 and for a slot with a pet.
    /// </summary>
    private void onShowAbilityBuyClick(object sender, EventArgs eventArgs)
    {
        if (playerData.CurrentLevel <= 10)
        {
            return;
        }

        AbilityFrame frame = sender as AbilityFrame;
        if (frame == null)
        {
            return;
        }

        if (frame.Data == null)
        {
            return;
        }

        abilityBuy(frame);
    }

    /// <summary>
    /// The price in diamonds is the frame's AbilityProgress. With 30 diamonds and a price of 25, 5
    /// are left and the ability is granted now. Without enough diamonds the purchase form opens,
    /// and its back event restores the board and pets.
    /// </summary>
    private void abilityBuy(AbilityFrame frame)
    {
        if (playerData.DiamondCount < frame.AbilityProgress)
        {
            
            formManager.ShowAbilityBuyForm();

            GuiForm diamontForm = formManager.Get(FormType.BuyDiamondForm);

            EnableAbilityInfo(false);
            TempMovePets(2f);
            LockAbilityPanel(true);

            diamontForm.CustomEvent += new EventHandler((o, args) =>
            {
                if (o is BuyDiamondForm)
                {
                    switch (((BuyDiamondForm.BuyDiamondEventArgs)args).State)
                    {
                        case BuyDiamondForm.BuyDiamondEventArgs.FormState.PurchaseSucceeded:
                            diamontForm.OnBackButton();
                            break;

                        case BuyDiamondForm.BuyDiamondEventArgs.FormState.OnBackButton:
                            EnableAbilityInfo(false);
                            TempMovePets(-1f);
                            LockAbilityPanel(false);
                            LockBoard(false);
                            break;
                    }
                }
            });
        }
        else
        {
            playerData.DiamondCount -= frame.AbilityProgress;

            frame.GiveMeBombNow();
            frame.ResetProgress();

            EnableAbilityInfo(false);            
            TempMovePets(-1f);
            LockAbilityPanel(false);
            LockBoard(false);
        }
    }

    /// <summary>
    /// Sets every pet view's local z while keeping x and y. The purchase flow uses 2 while its form
    /// is open and -1 to restore.
    /// </summary>
    private void TempMovePets(float z)
    {
        pets.ForEach(entity =>
        {
            Vector3 vec = entity.View.transform.localPosition;
            entity.View.transform.localPosition = new Vector3(vec.x, vec.y, z);
        });
    }

    /// <summary>
    /// Records the ready ability and marks the pet charged. getPetsAbilities clears that charge
    /// when it places the ability.
    /// </summary>
    private void onAbilityReady(int[] abilityType)
    {
        if (abilityType == null)
        {
            return;
        }

        activatedAbilities.Add(abilityType);

        Dictionary<PetType, PetData> currentPets = playerData.GetActivePets();
        PetType petType = (PetType)abilityType[0];

        if (currentPets.ContainsKey(petType))
        {
            currentPets[petType].AbilityCharged = true;
        }
    }

    /// <summary>
    /// Jumps the state machine to the pets' turn and ticks it once at once, so the ability is
    /// placed without waiting for the next update.
    /// </summary>
    private void onAbilityReadyNow(int[] abilityType)
    {
        onAbilityReady(abilityType);

        State = Match3State.STATE_PETS_THINKING;
        OnMatch3BoardUpdate(null, null);

        EnableAbilityInfo(false);
    }

    /// <summary>
    /// Включить панель с данными о питомцами и их способностями
    /// </summary>
    /// <param name="enable"></param>
    private void EnableAbilityInfo(bool enable)
    {
        // Shows or hides the info panel and the ability displays of every frame whose pet is
        // available.
        if (abilityPanel != null)
        {
            abilityPanel.gameObject.SetActive(enable);
            foreach (int petType in abilityFrames.Keys)
            {
                foreach(PetData pet in playerData.GetAllAvailablePets())
                {
                    if(Convert.ToInt32(pet.PetType) == petType)
                    {
                        abilityFrames[petType].EnableAbility(enable);
                        abilityFrames[petType].EnableAbilityInfo(enable);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Enabling an ability display first closes the info panel. Colours without an active pet are
    /// ignored.
    /// </summary>
    private void ShowAblility(int elementType, bool enable)
    {
        if(enable)
        {
            EnableAbilityInfo(false);
        }

        if (!playerData.GetActivePets().ContainsKey((PetType)elementType))
        {
            return;
        }

        if (abilityFrames.ContainsKey(elementType))
        {
            abilityFrames[elementType].EnableAbility(enable);
        }
    }

    /// <summary>
    /// The colour key selects the ability frame; a colour with no frame does nothing.
    /// </summary>
    private void SetAblilityProgress(int elementType, int currentProgress)
    {
        if (abilityFrames.ContainsKey(elementType))
        {
            abilityFrames[elementType].SetProgress(currentProgress);
        }
    }

    private void SaveAblilityProgress(int elementType)
    {
        if (abilityFrames.ContainsKey(elementType))
        {
            abilityFrames[elementType].SaveProgress();
        }
    }

    private void SetAblilityDamageProgress(int elementType, int currentProgress)
    {
        if (abilityFrames.ContainsKey(elementType))
        {
            abilityFrames[elementType].SetDamageProgress(currentProgress);
        }
    }

    private void SaveDamageAblilityProgress(int elementType)
    {
        if (abilityFrames.ContainsKey(elementType))
        {
            abilityFrames[elementType].SaveDamageProgress();
        }
    }
    #endregion

    #region ========== Player Helpers ==========
    private bool getSearch()
    {
        // Picks one of selectLogic's possible moves at random and stores it for hints and the turn
        // check. Returns whether one exists.
        List<List<BoardElementFrame>> posiblePlayerMoves =  match3Manager.selectLogic.getPossibleMoves();

        if(posiblePlayerMoves.Count > 0)
        {
            possibleMove = posiblePlayerMoves[UnityEngine.Random.Range(0, posiblePlayerMoves.Count)];
        }
        else
        {
            possibleMove = null;
        }

        return (possibleMove != null);
    }

    /// <summary>
    /// Blinks one gem of the hint per call; after the last one the hint rests for 3 s. Example: a
    /// four-gem hint blinks over four calls 0.3 s apart.
    /// </summary>
    private void ShowPossibleMove()
    {
        if(possibleMove != null)
        {
            if(showPossibleMoveCounter < possibleMove.Count)
            {
                possibleMove[showPossibleMoveCounter].PlayAnimation();
                showPossibleMoveCounter++;
            }
            else
            {
                showPossibleMoveActive = false;
                lastPlayerMoveTime = Time.time + SHOW_POSSIBLE_MOVE_TIME;
            }
        }
        else
        {
            showPossibleMoveActive = false;
        }
    }
    #endregion

    #region ========== Hit Effect Methods ==========
    /// <summary>
    /// Fires once when the hit effect bundle has loaded; the handler unsubscribes itself before
    /// filling the pool.
    /// </summary>
    private void OnHitEffectReady(object sender, EventArgs e)
    {
        if (hitEffect != null)
        {
            hitEffect.OnReady -= OnHitEffectReady;
            AddHitEffects();
        }
    }

    private void AddHitEffects()
    {
        if (linkEffectContainer != null)
        {
            for (int i = 0; i < START_HIT_EFFECT_COUNT; i++)
            {
                AddOneHitEffect();
            }
        }
    }

    /// <summary>
    /// Places a pooled hit effect through its parent transform, shows it and plays "explosion_1".
    /// An empty pool grows by one and the call retries.
    /// </summary>
    private void SetHitEffectFromStack(Vector3 screenPos)
    {
        if (hitEffectFrames.Count > 0)
        {
            SpriteAnimator effectAnimator = hitEffectFrames.Pop();

            effectAnimator.transform.parent.localPosition = screenPos;

            if (!effectAnimator.gameObject.activeSelf)
            {
                effectAnimator.gameObject.SetActive(true);
            }

            effectAnimator.Play("explosion_1");
            usedHitEffects.Add(effectAnimator);
        }
        else
        {
            AddOneHitEffect();
            SetHitEffectFromStack(screenPos);
        }
    }

    /// <summary>
    /// Instantiates the bundle's prefab on the UI layer with sorting order 11, scale 120, parked
    /// off-screen. Only the first SpriteAnimator in its hierarchy is pooled; an instance without
    /// one is parked but never reused.
    /// </summary>
    public void AddOneHitEffect()
    {
        GameObject effectAnimatorObj = UnityEngine.Object.Instantiate(hitEffect.Data as UnityEngine.Object, Vector3.zero, Quaternion.identity) as GameObject;

        Utils3D.SetLayerRecursively(effectAnimatorObj, LayerMask.NameToLayer("UI"));

        SpriteRenderer tmpSpriteRenderer = effectAnimatorObj.GetComponentInChildren<SpriteRenderer>();

        if (tmpSpriteRenderer != null)
        {
            tmpSpriteRenderer.sortingOrder = 11;
        }

        if (!effectAnimatorObj.gameObject.activeSelf)
        {
            effectAnimatorObj.gameObject.SetActive(true);
        }

        effectAnimatorObj.transform.parent = hitEffectContainer.transform;
        effectAnimatorObj.transform.localScale = new Vector3(120f, 120f, 120f);
        effectAnimatorObj.transform.localPosition = HIDE_POSITION;

        SpriteAnimator[] effectAnimators = effectAnimatorObj.GetComponentsInChildren<SpriteAnimator>(true);

        if (effectAnimators != null && effectAnimators.Length > 0)
        {
            hitEffectFrames.Push(effectAnimators[0]);
        }
    }

    private void HideHitEffectToStack(SpriteAnimator effectAnimator)
    {
        if (effectAnimator != null)
        {
            effectAnimator.transform.parent.localPosition = HIDE_POSITION;
            hitEffectFrames.Push(effectAnimator);
            usedHitEffects.Remove(effectAnimator);
        }
        else
        {
            Sos.Debug("ERROR Try delete HIT EFFECT, but it's NULL");
        }
    }

    /// <summary>
    /// Parks every active hit effect off-screen and returns it to the pool.
    /// </summary>
    private void HideAllHitEffectsToStack()
    {
        for (int i = 0; i < usedHitEffects.Count; i++)
        {
            if (usedHitEffects[i] != null)
            {
                usedHitEffects[i].transform.parent.localPosition = HIDE_POSITION;
                hitEffectFrames.Push(usedHitEffects[i]);
            }
            else
            {
                Sos.Debug("ERROR Try delete EXPLODE FRAME, but it's NULL");
            }
        }

        usedHitEffects.Clear();
    }
    #endregion

    #region ========== Sheild Animation Methods ==========
    private void onShieldEffectScaleFinish(object sender, EventArgs e)
    {
        StartShieldAnimation();
    }

    /// <summary>
    /// Scales the shield effect between 1.2 and 1 twice over 2.4 s; onShieldEffectScaleFinish
    /// restarts it.
    /// </summary>
    private void StartShieldAnimation()
    {
        List<Vector3> startScale = new List<Vector3>() { new Vector3(1.2f, 1.2f, 1f), Vector3.one, new Vector3(1.2f, 1.2f, 1f), Vector3.one };
        List<float> animTimes = new List<float>() { 0.6f, 0.6f, 0.6f, 0.6f };
        shieldEffect.Scale(startScale, animTimes);
    }
    #endregion

    #region ========== Thinking Process Methods ==========
    /// <summary>
    /// For each charged active pet, clears its charge and picks a board cell for its ability gem.
    /// Candidates come from the first non-empty outer list of getPointsToJumpAbilities, and cells
    /// already holding the ability's colour are preferred. Picked cells are removed from that list,
    /// so two pets never share one cell.
    /// </summary>
    public List<BoardElementData> getPetsAbilities()
    {
        List<BoardElementData> elementsDataList = new List<BoardElementData>();

        PetData petData = null;
        int[] infectionDataType;
        BoardElementData abilityData = null;

        Dictionary<PetType, PetData> activePets = playerData.GetActivePets();

        // прогнать и найти заранее данные о свободных местах
        List<List<BoardElementFrame>> posiblePlayerMoves = getPointsToJumpAbilities();
        int size = 0;
        BoardElementFrame frame = null;
        foreach (KeyValuePair<PetType, PetData> abilitiy in activePets)
        {
            infectionDataType = new int[3];
            petData = abilitiy.Value;
            bool isCharged = false;
            
            if((petData != null) && (petData.AbilityCharged))
            {
                petData.AbilityCharge = 0;
                petData.AbilityCharged = false;
                infectionDataType = petData.GetGemTypeFromPetAbility();

                isCharged = true;
            }

            if (isCharged)
            {
                abilityData = new BoardElementData(infectionDataType, -1, -1, 0, false);

                List<BoardElementFrame> miniGameList = null;
                for(int i = 0; i < posiblePlayerMoves.Count; i++)
                {
                    if((posiblePlayerMoves[i] != null) && (posiblePlayerMoves[i].Count > 0))
                    {
                        miniGameList = posiblePlayerMoves[i];
                        break;
                    }
                }

                if (miniGameList == null)
                {
                    Sos.Debug("Warning, no place to add pet Ability");
                }

                List<BoardElementFrame> sameTypeFrames = new List<BoardElementFrame>();
                List<BoardElementFrame> newTypeFrames = new List<BoardElementFrame>();

                if((miniGameList != null) && (miniGameList.Count > 0))
                {
                    for(int i = 0; i < miniGameList.Count; i++)
                    {
                        frame = miniGameList[i];
                        if(frame != null)
                        {
                            if(frame.Data.ElementType[0] == infectionDataType[0])
                            {
                                sameTypeFrames.Add(frame);
                            }
                            else
                            {
                                newTypeFrames.Add(frame);
                            }
                        }
                    }

                    if(sameTypeFrames.Count > 0)
                    {
                        size = UnityEngine.Random.Range(0, sameTypeFrames.Count);
                        frame = sameTypeFrames[size];
                    }
                    else
                    {
                        size = UnityEngine.Random.Range(0, newTypeFrames.Count);
                        frame = newTypeFrames[size];
                    }

                    // удаляем найденные вариации
                    size = miniGameList.IndexOf(frame);
                    if(size != -1)
                    {
                        miniGameList.RemoveAt(size);
                    }

                    abilityData.Col = frame.Data.Col;
                    abilityData.Row = frame.Data.Row;

                    elementsDataList.Add(abilityData);
                }
            }
        }

        return elementsDataList;
    }

    // ищет на доске места, куда можно поставить способность питомца
    private List<List<BoardElementFrame>> getPointsToJumpAbilities()
    {
        // Groups placement candidates by outer grid index. Only plain, unlocked, unfrozen gems
        // qualify, and empty groups stay in the result.
        List<List<BoardElementFrame>> frames = new List<List<BoardElementFrame>>();

        BoardElementFrame frame = null;

        for (int col = 0; col < match3Manager.boardData.HEIGHT; col++)
        {
            frames.Add(new List<BoardElementFrame>());

            for (int row = 0; row < match3Manager.boardData.WIDTH; row++)
            {
                frame = GetFrameByIndex(row, col);

                if((frame != null) && (frame.Data != null))
                {
                    // берем только обычные, не заблокированные и не замороженные гемы
                    if(frame.Data.IsDefault && (! frame.Data.Locked) && (frame.Data.Freezed == 0))
                    {
                        frames[col].Add(frame);
                    }
                }
            }
        }

        return frames;
    }

    /// <summary>
    /// Сделать список для босса
    /// </summary>
    /// <param name="bossData">Данные босса</param>
    /// <param name="excludedGems">Список игнора, элементы, которые уже задействованы на текущем ходу</param>
    /// <returns></returns>
    public List<BoardElementData> getBossAbilities(BossData bossData, List<BoardElementData> excludedGems)
    {
        // Rolls for one boss ability per turn on plain, unlocked, unfrozen colour gems not already
        // used this turn. Three independent rolls are checked in order: type 13 spawns, then type
        // 20 freezes, then type 12 elements. Example: chances {50, 30, 20} give 20% spawn, 24%
        // freeze, 28% type 12 and 28% nothing.
        List<BoardElementData> abilitiesList = new List<BoardElementData>();
        if(excludedGems == null)
        {
            excludedGems = new List<BoardElementData>();
        }

        if(bossData == null)
        {
            return abilitiesList;
        }

        BoardElementFrame frame = null;

        List<BoardElementFrame> defaultFrames = new List<BoardElementFrame>();
        List<BoardElementFrame> newCreatedFrames = new List<BoardElementFrame>();

        List<BoardElementFrame> diamonds = new List<BoardElementFrame>();
        List<BoardElementFrame> keys = new List<BoardElementFrame>();
        List<BoardElementFrame> infections = new List<BoardElementFrame>();

        for (int row = 0; row < match3Manager.boardData.HEIGHT; row++)
        {
            for (int col = 0; col < match3Manager.boardData.WIDTH; col++)
            {
                frame = GetFrameByIndex(col, row);

                if ((frame == null) || (frame.Data == null))
                {
                    continue;
                }

                switch (frame.Data.ElementType[0])
                {
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                        if (frame.Data.IsDefault && (!frame.Data.Locked) && (frame.Data.Freezed == 0) && (! excludedGems.Contains(frame.Data)))
                        {
                            if (frame.Data.IsDefault)
                            {
                                defaultFrames.Add(frame);
                            }
                            else
                            {
                                newCreatedFrames.Add(frame);
                            }
                        }
                        break;

                    case 6:
                        diamonds.Add(frame);
                        break;

                    case 7:
                        keys.Add(frame);
                        break;

                    case 13:
                        infections.Add(frame);
                        break;
                }
            }
        }

        int[] dataType = new int[3];
        BoardElementData newData;
        // Each pick removes its cell from framesList, so no cell receives two abilities in one
        // turn.
        List<BoardElementFrame> framesList = newCreatedFrames.Count > 0 ? newCreatedFrames : defaultFrames;
        
        int abilityChanceFirst = UnityEngine.Random.Range(0, 100);
        int abilityChanceSecond = UnityEngine.Random.Range(0, 100);
        int abilityChanceThird = UnityEngine.Random.Range(0, 100);

        if (abilityChanceFirst < bossData.Abilities.AbilityChances[2])
        {
            // Spawns are capped by the number of type 13 already present and by the per-turn
            // limit. Example: parameter 4, one present, limit 2 gives min(3, 2) = 2.
            int ability = Math.Max(0, bossData.Abilities.AbilityParameters[2] - infections.Count);

            if (ability > 0)
            {
                ability = Math.Min(ability, bossData.Abilities.AbilityPerOnecess[2]);
            }

            for (int i = 0; i < ability; i++)
            {
                if (framesList.Count > 0)
                {
                    int index = UnityEngine.Random.Range(0, framesList.Count);
                    frame = framesList[index];
                    framesList.RemoveAt(index);

                    if (frame != null)
                    {
                        dataType = new int[3];
                        dataType[0] = 13;

                        newData = new BoardElementData(dataType, frame.Data.Col, frame.Data.Row, 0, false);
                        abilitiesList.Add(newData);
                    }
                }
            }
        }
        else if (abilityChanceSecond < bossData.Abilities.AbilityChances[1])
        {
            for (int i = 0; i < bossData.Abilities.AbilityPerOnecess[1]; i++)
            {
                if (framesList.Count > 0)
                {
                    int index = UnityEngine.Random.Range(0, framesList.Count);
                    frame = framesList[index];
                    framesList.RemoveAt(index);

                    if (frame != null)
                    {
                        dataType = new int[3];
                        dataType[0] = 20;

                        // Freeze strength comes from AbilityParameters[1]; getBossThinking applies
                        // it to the existing gem instead of replacing it.
                        int freeze = bossData.Abilities.AbilityParameters[1];
                        newData = new BoardElementData(dataType, frame.Data.Col, frame.Data.Row, freeze, false);
                        abilitiesList.Add(newData);
                    }
                }
            }
        }
        else if (abilityChanceThird < bossData.Abilities.AbilityChances[0])
        {
            for (int i = 0; i < bossData.Abilities.AbilityPerOnecess[0]; i++)
            {
                if (framesList.Count > 0)
                {
                    int index = UnityEngine.Random.Range(0, framesList.Count);
                    frame = framesList[index];
                    framesList.RemoveAt(index);

                    if (frame != null)
                    {
                        dataType = new int[3];
                        dataType[0] = 12;
                        // Range(0, 100) > 50 picks second value 1 for 49 of 100 outcomes,
                        // otherwise 2.
                        dataType[1] = (UnityEngine.Random.Range(0, 100) > 50) ? 1 : 2;

                        newData = new BoardElementData(dataType, frame.Data.Col, frame.Data.Row, 0, false);
                        abilitiesList.Add(newData);
                    }
                }
            }
        }

        return abilitiesList;
    }

    /// <summary>
    /// Находит прыгающие элементы и назначает каждому клетку, куда он перепрыгнет
    /// </summary>
    /// <param name="excludedGems"></param>
    /// <param name="excludedBoss"></param>
    /// <returns></returns>
    public List<BoardElementFrame> getBossesWithJumpPoints(List<BoardElementData> excludedGems, List<BoardElementFrame> excludedBoss)
    {
        // Assigns each unfrozen type 13 element not placed this turn a random infectable target
        // cell. Non-default candidates are preferred when there are any, and each target is
        // removed so two elements do not jump to the same cell.
        if (excludedGems == null)
        {
            excludedGems = new List<BoardElementData>();
        }

        if (excludedBoss == null)
        {
            excludedBoss = new List<BoardElementFrame>();
        }

        List<BoardElementFrame> miniGameList = new List<BoardElementFrame>();
        BoardElementFrame currFrame = null;

        List<BoardElementFrame> defaultFrames = new List<BoardElementFrame>();
        List<BoardElementFrame> newCreatedFrames = new List<BoardElementFrame>();

        List<BoardElementFrame> snakeFrames = new List<BoardElementFrame>();

        for (int row = 0; row < match3Manager.boardData.HEIGHT; row++)
        {
            for (int col = 0; col < match3Manager.boardData.WIDTH; col++)
            {
                currFrame = GetFrameByIndex(col, row);

                if ((currFrame != null) && (currFrame.Data != null))
                {
                    if ((currFrame.Data.CanInfect) && (!excludedGems.Contains(currFrame.Data)))
                    {
                        if (currFrame.Data.IsDefault)
                        {
                            defaultFrames.Add(currFrame);
                        }
                        else
                        {
                            newCreatedFrames.Add(currFrame);
                        }
                    }
                    else if ((currFrame.Data.ElementType[0] == 13) && (currFrame.Data.Freezed == 0))
                    {
                        snakeFrames.Add(currFrame);
                    }
                }
            }
        }

        int size = 0;
        BoardElementFrame snakeFrame = null;
        for (int i = 0; i < snakeFrames.Count; i++)
        {
            snakeFrame = snakeFrames[i];

            if (excludedBoss.Contains(snakeFrame))
            {
                continue;
            }

            List<BoardElementFrame> framesList = newCreatedFrames.Count > 0 ? newCreatedFrames : defaultFrames;

            if (framesList.Count > 0)
            {
                size = UnityEngine.Random.Range(0, framesList.Count);
                currFrame = framesList[size];

                // удаляем найденные вариации
                framesList.RemoveAt(size);

                //это просто в саму змейку пишим данные, куда мы будем перепрыгивать
                snakeFrame.Data.NextCol = currFrame.Data.Col;
                snakeFrame.Data.NextRow = currFrame.Data.Row;

                miniGameList.Add(snakeFrame);
            }
        }

        return miniGameList;
    }

    /// <summary>
    /// Выбирает случайный соседний элемент, который будет заражен
    /// </summary>
    /// <returns></returns>
    public BoardElementFrame getNextInfectionGem()
    {
        // Collects infectable neighbours of every type 14 element and picks one at random, or null
        // when none. Duplicates are kept, so a cell next to two sources is twice as likely to be
        // chosen.
        List<BoardElementFrame> infections = new List<BoardElementFrame>();

        List<BoardElementFrame> sources;

        for (int row = 0; row < match3Manager.boardData.HEIGHT; row++)
        {
            for (int col = 0; col < match3Manager.boardData.WIDTH; col++)
            {
                BoardElementFrame frame = GetFrameByIndex(col, row);

                if ((frame != null) && (frame.Data != null))
                {
                    if (frame.Data.ElementType[0] == 14)
                    {
                        sources = getInfectionGems(frame);
                        infections.AddRange(sources);
                    }
                }
            }
        }
        return (infections.Count == 0 ? null : infections[UnityEngine.Random.Range(0, infections.Count)]);
    }

    private List<BoardElementFrame> getInfectionGems(BoardElementFrame source)
    {
        // A neighbour qualifies if it can be infected or is type 8, and no wall separates it from
        // the source.
        List<BoardElementFrame> infectionGems = new List<BoardElementFrame>();

        for (int i = 0; i < match3Manager.selectLogic.COLLISION_SEARCH_INDEXES.Count; i++)
        {
            int col = source.Data.Col + match3Manager.selectLogic.COLLISION_SEARCH_INDEXES[i].y;
            int row = source.Data.Row + match3Manager.selectLogic.COLLISION_SEARCH_INDEXES[i].x;

            BoardElementFrame frame = GetFrameByIndex(row, col);

            if ((frame != null) && (frame.Data != null))
            {
                if (frame.Data.CanInfect || (frame.Data.ElementType[0] == 8))
                {
                    if (! match3Manager.selectLogic.hasWallBetweenElements(source.Data, frame.Data))
                    {
                        infectionGems.Add(frame);
                    }
                }
            }
        }

        return infectionGems;
    }

    /// <summary>
    /// Пушки выпускают новые элементы в соседние клетки либо перезаряжаются
    /// </summary>
    /// <param name="excludedGems">эксклюднутые - это типа игнор листа, так как уже 
    /// найдены места на доске, куда параллельно собираемся что-то делать</param>
    /// <returns>Возвращает список новых элементов от пушек</returns>
    public List<BoardElementData> getCannonsInfections(List<BoardElementData> excludedGems)
    {
        // Produces at most one new element per charged, unfrozen cannon (type 17 with third value
        // 1). Candidates are the neighbours allowed by its subtype (second value), and a random
        // one is kept. An uncharged cannon counts Counter down and recharges when it reaches 0.
        List<BoardElementData> newElementses = new List<BoardElementData>();

        List<BoardElementData> cannonInfections = new List<BoardElementData>();

        List<int> usedPositions = new List<int>();
        int rand = 0;
        
        for (int i = 0; i < cannons.Count; i++)
        {
            BoardElementData cannon = cannons[i];
            cannonInfections.Clear();

            if (cannon != null)
            {
                if (cannon.Freezed != 0)
                {
                    continue;
                }

                if (cannon.ElementType[0] == 17)
                {
                    if (cannon.ElementType[2] == 1)
                    {
                        List<LogicPoint> neighbours = null;

                        // Subtypes 2, 5, 6 and 7 fire only into the cell below; 1, 3 and 4 use the
                        // full neighbourhood. Subtype 4 rolls its output (0 to 2) once per cannon
                        // before the loop.
                        switch (cannon.ElementType[1])
                        {
                            case 2:
                                neighbours = new List<LogicPoint>() { new LogicPoint(1, 0) };//down
                                break;
                            case 3:
                                neighbours = match3Manager.selectLogic.NEIGHBOURHOOD_INDEXES;
                                break;
                            case 4:
                                rand = UnityEngine.Random.Range(0, 3);
                                neighbours = match3Manager.selectLogic.NEIGHBOURHOOD_INDEXES;
                                break;
                            case 5:
                            case 6:
                            case 7:
                                neighbours = new List<LogicPoint>() { new LogicPoint(1, 0) };//down
                                break;
                            case 1:
                            default:
                                neighbours = match3Manager.selectLogic.NEIGHBOURHOOD_INDEXES;
                                break;
                        }

                        for (int j = 0; j < neighbours.Count; j++)
                        {
                            LogicPoint point = neighbours[j];

                            int col = cannon.Col + point.x;
                            int row = cannon.Row + point.y;

                            if (GetFrameByIndex(row, col) == null)
                            {
                                continue;
                            }

                            int index = match3Manager.boardData.GetPosIndex(col, row);

                            // Positions are reserved as soon as they become candidates, even if
                            // not chosen, so a later cannon cannot target them this turn.
                            if (usedPositions.Contains(index))
                            {
                                continue;
                            }

                            BoardElementFrame frame = GetFrameByIndex(row, col);

                            // для некоторых типов пушек стрелять можно только в обычные гемы
                            if((cannon.ElementType[1] == 2 || cannon.ElementType[1] == 3 || 
                                cannon.ElementType[1] == 5 || cannon.ElementType[1] == 6 || cannon.ElementType[1] == 7) && 
                               ((frame.Data != null) && (! frame.Data.IsDefault)))
                            {
                                continue;
                            }

                            // Targets must be empty or infectable; subtypes 2, 3, 5, 6 and 7
                            // additionally skip any non-plain gem.
                            if ((frame.Data == null) || (frame.Data.CanInfect))
                            {
                                int[] dataType = new int[3];
                                dataType[1] = 1;

                                switch(cannon.ElementType[1])
                                {
                                    case 2:
                                        dataType[0] = 8;
                                        dataType[1] = 2;
                                        dataType[2] = 4;
                                        break;

                                    case 3:
                                        // Subtype 3 emits a random gem type excluding 7, 6, 8 and
                                        // 9 (0 becomes 1). Its third value is 3 with about
                                        // one-third chance, otherwise 1 or 2 evenly.
                                        BoardElementData randData = match3Manager.boardData.GetRandomGem(new int[] { 7, 6, 8, 9 });
                                        dataType[0] = (randData.ElementType[0] == 0) ? 1 : randData.ElementType[0];
                                        dataType[1] = 2;

                                        dataType[2] = (UnityEngine.Random.Range(0.0f, 1.0f) > 0.33) ? ((UnityEngine.Random.Range(0.0f, 1.0f) > 0.5) ? 2 : 1) : 3;
                                        break;

                                    case 4:
                                        switch(rand)
                                        {
                                            case 0:
                                                dataType[0] = 14;
                                                break;

                                            case 1:
                                                dataType[0] = 12;
                                                dataType[1] = (UnityEngine.Random.Range(0.0f, 1.0f) > 0.5) ? 1 : 2;
                                                break;

                                            case 2:
                                                dataType[0] = 13;
                                                break;
                                        }
                                        break;

                                    case 1:
                                        dataType[0] = 14;
                                        break;

                                    case 5:
                                        dataType[0] = 23;
                                        break;

                                    case 6:
                                        dataType[0] = 25;
                                        dataType[1] = 1;
                                        break;

                                    case 7:
                                        dataType[0] = 25;
                                        dataType[1] = 2;
                                        break;
                                }

                                BoardElementData data = new BoardElementData(dataType, col, row, 0, false);
                                usedPositions.Add(index);

                                // The new element remembers its cannon's cell, which
                                // getCannonThinking uses as the fly start.
                                data.NextCol = cannon.Col;
                                data.NextRow = cannon.Row;
                                cannonInfections.Add(data);
                            }
                        }

                        if (cannonInfections.Count > 0)
                        {
                            newElementses.Add(cannonInfections[UnityEngine.Random.Range(0, cannonInfections.Count)]);
                        }
                    }
                    else if (cannon.ElementType[2] == 0)
                    {
                        // Example: Counter 2 drops to 1, then 0, and on the third turn the cannon
                        // recharges and shows its charged icon; blowUp sets Counter 1 when it
                        // discharges one.
                        if (cannon.Counter != 0)
                        {
                            cannon.Counter--;
                        }
                        else
                        {
                            cannon.ElementType = new int[] { 17, cannon.ElementType[1], 1 };
                            BoardElementFrame cannonFrame = GetFrameByIndex(cannon.Row, cannon.Col);
                            cannonFrame.ChangeIcon(cannon.ElementType);
                            cannonFrame.SaveChangedIcon();
                        }
                    }
                }
            }
        }

        return newElementses;
    }
    #endregion

    #region ==========  Goals Methods ==========
    private void AddGoalFrames()
    {
        // Adds a goal frame for each positive entry of boardData.Goals, keyed by its index, with a
        // matching remaining count in goalList.
        if ((goalFramesPanel != null) && (formManager != null) && (match3Manager != null) && (match3Manager.boardData != null))
        {
            List<int> goals = match3Manager.boardData.Goals;

            for (int i = 0; i < goals.Count; i++)
            {
                if (goals[i] > 0)
                {
                    LevelGoalFrame goalFrame = new LevelGoalFrame(formManager, match3Manager, config);
                    goalFrame.SetItemFrame(goalFramesPanel.Transform);
                    goalFrame.SetData(i, goals[i]);
                    goalFrame.Enable();
                    goalFrames.Add(i, goalFrame);
                    goalList.Add(i, goals[i]);
                }
            }
        }
    }

    private int GetGoalCount(int goalType)
    {
        if (goalList.ContainsKey(goalType))
        {
            return goalList[goalType];
        }

        // Returns -1 when the level has no such goal, which callers treat as nothing to count.
        return -1;
    }

    private void SetGoalCount(int goalType, int count)
    {
        if (goalFrames.ContainsKey(goalType))
        {
            goalFrames[goalType].SetCount(count);
        }

        if(goalList.ContainsKey(goalType))
        {
            goalList[goalType] = count;
        }
    }

    /// <summary>
    /// True when no goal has a positive count left, which includes a level with no goals at all.
    /// </summary>
    private bool allGoalsComplete()
    {
        foreach(KeyValuePair<int, int> pair in goalList)
        {
            if(pair.Value > 0)
            {
                return false;
            }
        }

        return true;
    }
    #endregion

    /// <summary>
    /// Установить доступные ходы
    /// добавление доп ходов
    /// </summary>
    /// <param name="moves"></param>
    /// <param name="additionalMoves"></param>
    public void SetMovesCount(int moves, bool additionalMoves = false)
    {

        // Example: 3 moves shows the red egg with a squash animation, 4 to 6 the orange egg, 7 or
        // more the green one. With additionalMoves set, the whole value passed in is added to the
        // bought-moves total, not the difference.
        if (moves < 4)
        {
            movesGreenEggImage.gameObject.SetActive(false);
            movesOrangeEggImage.gameObject.SetActive(false);
            movesRedEggImage.gameObject.SetActive(true);

            ScaleControlEffect scaleEffect = movesRedEggImage.GetComponent<ScaleControlEffect>();

            if (scaleEffect != null)
            {
                List<Vector3> scales = new List<Vector3>() { new Vector3(1.2f, 1f, 1f), new Vector3(1f, 1.2f, 1f), new Vector3(1f, 1f, 1f) };
                List<float> animTimes = new List<float>() { 0.1f, 0.1f, 0.1f };
                scaleEffect.Scale(scales, animTimes);
            }
        }
        else if(moves < 7)
        {
            movesGreenEggImage.gameObject.SetActive(false);
            movesOrangeEggImage.gameObject.SetActive(true);
            movesRedEggImage.gameObject.SetActive(false);
        }
        else
        {
            movesGreenEggImage.gameObject.SetActive(true);
            movesOrangeEggImage.gameObject.SetActive(false);
            movesRedEggImage.gameObject.SetActive(false);
        }

        if (movesCountText != null)
        {
            movesCountText.text = moves.ToString();
        }

        Moves = moves;
        
        if(additionalMoves)
        {
            this.additionalMoves += moves;
        }
    }

    #region ========== Messages Methods ==========
    private void showVictoryMessage(bool isShow)
    {
        if (victoryMessage == null)
        {
            victoryMessage = new MessageFrame(formManager, logger);
            victoryMessage.SetItemFrame(msgCompleteHolder.transform);
        }

        if (isShow)
        {
            victoryMessage.Enable();
            victoryMessage.SetMessage(localizationManager.Translate("level_complete"), MessageFrame.MessageFrameType.Win, -1);
        }
        else
        {
            victoryMessage.Disable();
        }
    }

    private void showСomplimentMessage(int complimentIdx)
    {
        // Chains of five or fewer leave complimentMsgIdx at 0, so no compliment shows; the frame
        // is created on first use.
        if (complimentMsgIdx > 0)
        {
            if (complimentMessage == null)
            {
                complimentMessage = new MessageFrame(formManager, logger, 1f);
                complimentMessage.SetItemFrame(msgComplimentHolder.transform);
            }

            complimentMessage.Enable();
            complimentMessage.SetMessage(localizationManager.Translate("compliment_" + complimentIdx), MessageFrame.MessageFrameType.Compliment, complimentIdx);
        }
    }

    private void showComboMessage(float comboMultiplier, int comboIdx)
    {
        if (currentComboMessage == null)
        {
            currentComboMessage = new MessageFrame(formManager, logger);
            currentComboMessage.SetItemFrame(msgComboHolder.transform);
        }

        currentComboMessage.Enable();
        // The text shows the multiplier with one decimal, for example "COMBO\nX1.5".
        currentComboMessage.SetMessage("COMBO\nX" + comboMultiplier.ToString("0.0"), MessageFrame.MessageFrameType.Combo, comboIdx);
    }
    #endregion

    #region ========== Event Fields Subscribing ==========
    private void OnMusicToggleClick(bool enableMusic)
    {
        // Toggle changes go straight to player data; playback is left to whatever reads those
        // settings.
        playerData.MusicEnable = enableMusic;
    }

    private void OnSoundFxToggleClick(bool enableSoundFx)
    {
        playerData.SoundEnable = enableSoundFx;
    }
    #endregion
    #endregion
}
