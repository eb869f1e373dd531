/*
 * Loads a level and its creatures, then runs the loading sequence frame by frame. Load either
 * starts the scene bundle load or reuses the loaded level. It attaches boss, pet and explosion
 * behaviours to reused or new entities and switches the state machine to StartLoading. Update then
 * frees memory and waits until every behaviour is ready and the map's LevelAnimManager exists. It
 * frees memory again and reaches Playing, which Ready reports. Once the map exists, this class
 * also forwards background animation calls to LevelAnimManager and hides or shows the map around
 * photo frames.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

class LevelManager : IGameManager {

  protected IResourceManager resourceManager;
  protected EntityManager entityManager;
  protected IPathBuilder pathBuilder;
  protected AppConfig config;
  private CursorManager cursorManager;
  private PlayerPersistentData playerData;
  private LocalizationManager localizationManager;
  private PreloadManager preloadManager;
  private LevelAnimManager levelAnimManager;
  private SoundManager soundManager;

  private List<IBehaviour> levelEntitiesBehaviours;

  /// <summary>
  /// Name of the loaded level. Load compares against it to skip reloading, and it is cleared on a
  /// map error or Dispose to force a full load.
  /// </summary>
  protected string levelName = string.Empty;

  private GameObject map;

  /// <summary>
  /// unloadUnusedAssets asks freeMemory to start a new asset unload. gcCollected becomes true once
  /// that unload and the garbage collection after it have finished.
  /// </summary>
  private bool unloadUnusedAssets;
  private AsyncOperation unloadOp;
  private bool gcCollected;

  private Profiler profiler;

  private PhotoMaster photoMaster;

  private LoadingScreen loadingScreen;

  private MultiProgress TotalProgress;

  protected enum State {
    Idle,
    StartLoading,
    Loading,
    Instantiate,
    Connect,
    Playing
  }

  protected State state;

  public LevelManager(IResourceManager resourceManager, 
    EntityManager entityManager,
    IPathBuilder pathBuilder, 
    ILogger logger,
    AppConfig config,
    CursorManager cursorManager,
    Profiler profiler,
    PlayerPersistentData playerData,
    LocalizationManager localizationManager,
    PreloadManager preloadManager,
    SoundManager soundManager,
    LoadingScreen loadingScreen)
    : base(logger) {

    this.resourceManager = resourceManager;
    this.pathBuilder = pathBuilder;
    this.entityManager = entityManager;
    this.soundManager = soundManager;
    this.config = config;
    this.cursorManager = cursorManager;
    this.profiler = profiler;
    this.playerData = playerData;
    this.localizationManager = localizationManager;
    this.preloadManager = preloadManager;
    this.loadingScreen = loadingScreen;
    levelEntitiesBehaviours = new List<IBehaviour>();

    photoMaster = new PhotoMaster();
  }

  public event EventHandler OnLevelAnimFinish;

  public override void Start() {
    state = State.Idle;

    photoMaster.OnFrameReady += new EventHandler(OnMakeFrame);
  }

  public void Load(string levelName, List<BossData> bosses, Dictionary<PetType, PetData> pets) {
    TotalProgress = new MultiProgress();
    // Same level: the scene is kept and its background restarted, so only the creatures are loaded
    // again.
    if (this.levelName == levelName) {
      ShowLevelBackground();
    } else {
      MultiProgress levelProgress = new MultiProgress(10);
      TotalProgress.AddChildProgress(levelProgress);

      // Must run before levelName changes, because disposeAnimLevel unloads the bundle by the path
      // of the current name.
      disposeAnimLevel();
      this.levelName = levelName;

      string url = pathBuilder.GetScenePath(levelName);

      IResource scene = resourceManager.GetSceneAssetBundle(url, levelName);
      scene.OnReady += new EventHandler(OnMapReady);
      scene.OnError += new EventHandler(OnMapError);

      scene.Load();
      levelProgress.AddChildProgress(scene);
    }

    MultiProgress bossProgress = new MultiProgress(10);
    TotalProgress.AddChildProgress(bossProgress);

    // An idle boss entity with the same unique id is reused; otherwise a new one is created.
    foreach (BossData bossData in bosses) {
      List<Entity> unusedBosses = entityManager.GetEntities(EntityType.Boss);
      Entity unusedSameBoss = unusedBosses.Find( 
        (Entity e) => { return (e.CurrentBehaviour() == null && e.Uniq == bossData.GetUniqId()); }
      );
      if (unusedSameBoss == null) {
        unusedSameBoss = entityManager.CreateEntity(EntityType.Boss, bossData.GetUniqId());
      }
      BossBehaviour bossBehaviour = new BossBehaviour(Logger, resourceManager, pathBuilder, bossData, soundManager);
      unusedSameBoss.PushBehaviour(bossBehaviour, bossProgress);
      levelEntitiesBehaviours.Add(bossBehaviour);
    }

    MultiProgress petProgress = new MultiProgress(20);
    TotalProgress.AddChildProgress(petProgress);

    foreach (PetData petData in pets.Values) {
      List<Entity> unusedPets = entityManager.GetEntities(EntityType.Pet);
      Entity unusedSamePet = unusedPets.Find(
        (Entity e) => { return (e.CurrentBehaviour() == null && e.Uniq == petData.GetUniqId()); }
      );
      if (unusedSamePet == null) {
        unusedSamePet = entityManager.CreateEntity(EntityType.Pet, petData.GetUniqId());
      }
      PetBehaviour petBehaviour = new PetBehaviour(resourceManager, pathBuilder, petData, Logger);
      unusedSamePet.PushBehaviour(petBehaviour, petProgress);
      levelEntitiesBehaviours.Add(petBehaviour);
    }

    // The explosion reuses any idle effect entity, whatever its unique id.
    List<Entity> unusedEffects = entityManager.GetEntities(EntityType.Effect);
    Entity unusedSameEffect = unusedEffects.Find(
        (Entity e) => { return (e.CurrentBehaviour() == null); }
      );

    ExplosionEffectBehaviour explosionBehaviour = new ExplosionEffectBehaviour(resourceManager, pathBuilder, soundManager);
    if (unusedSameEffect == null) {
      unusedSameEffect = entityManager.CreateEntity(EntityType.Effect, explosionBehaviour.GetUniqId());
    }

    MultiProgress explosionProgress = new MultiProgress(10);
    TotalProgress.AddChildProgress(explosionProgress);

    unusedSameEffect.PushBehaviour(explosionBehaviour, explosionProgress);
    levelEntitiesBehaviours.Add(explosionBehaviour);

    // Called only after every needed entity has been given its behaviour.
    entityManager.RemoveAllUnused();

    // These flags make Update begin the first freeMemory pass.
    unloadUnusedAssets = true;
    gcCollected = false;
    state = State.StartLoading;
  }

  public void FreeAllEntities() {
    levelEntitiesBehaviours.ForEach(delegate(IBehaviour b) { b.Dispose(); });
    levelEntitiesBehaviours.Clear();
  }

  private void OnMapReady(object sender, EventArgs e)
  {
    IResource scene = sender as IResource;
    // The handlers are removed with new delegates. C# compares delegates by target and method, so
    // this detaches the ones added in Load.
    scene.OnReady -= new EventHandler(OnMapReady);
    scene.OnError -= new EventHandler(OnMapError);
    // The map is the scene object named after the level. If it is missing, levelAnimManager stays
    // null and OnLoading keeps returning false.
    map = GameObject.Find(levelName);
    if (map == null)
    {
      Logger.Send("Could not find level name in scene hierachy !", "levelName - " + levelName, ErrorLevel.error);
      return;
    }
    levelAnimManager = new LevelAnimManager(Logger);
    levelAnimManager.OnLevelAnimFinish += levelAnimManagerOnLevelAnimFinish;
    levelAnimManager.ReadObjects(map);
  }

  private void OnMapError(object sender, EventArgs e) {
    IResource scene = sender as IResource;
    scene.OnReady -= new EventHandler(OnMapReady);
    scene.OnError -= new EventHandler(OnMapError);
    Logger.Send("Could not load level scene !", "levelName - " + levelName, ErrorLevel.error);
    // Clearing the name makes the next Load of this level fetch it again instead of reusing it,
    // and Idle halts the loading steps.
    levelName = string.Empty;
    state = State.Idle;
  }

  public List<Entity> GetBosses() {
    List<Entity> bosses = new List<Entity>();
    foreach (IBehaviour behaviour in levelEntitiesBehaviours) {
      if (behaviour is BossBehaviour) {
        bosses.Add(behaviour.GetOwner());
      }
    }
    return bosses;
  }

  public List<Entity> GetPets() {
    List<Entity> pets = new List<Entity>();
    foreach (IBehaviour behaviour in levelEntitiesBehaviours) {
      if (behaviour is PetBehaviour) {
        pets.Add(behaviour.GetOwner());
      }
    }
    return pets;
  }

  public Entity GetExplosionEffect() {
    foreach (IBehaviour behaviour in levelEntitiesBehaviours) {
      if (behaviour is ExplosionEffectBehaviour) {
        return behaviour.GetOwner();
      }
    }
    return null;
  }

  public override void Update() {

    if (TotalProgress != null) {
      // Progress is shown as a whole percent: for example 0.456 is sent as 45. This continues
      // until loading finishes and TotalProgress is dropped.
      loadingScreen.SetLoadingPercent((int)(TotalProgress.GetProgress() * 100), true);
    }

    switch (state) {

      case State.Idle:
        break;

      case State.StartLoading:
        freeMemory();
        // Waits for the first unload and collection, then rearms the flags so that Loading runs a
        // second pass.
        if (gcCollected) {
          gcCollected = false;
          unloadUnusedAssets = true;
          state = State.Loading;
        } 
        break;

      case State.Loading:
        // Once everything is ready, a second freeMemory pass runs over the following frames.
        // Playing is set only when that pass has finished, so OnLoading must stay true meanwhile.
        if (OnLoading()) {
          TotalProgress = null;
          loadingScreen.SetLoadingPercent(100,true);
          if (gcCollected) {
            state = State.Playing;
          } else {
            freeMemory();
          }
        }
        break;

      case State.Playing:
        break;

    }

    photoMaster.Update();
  }

  /// <summary>
  /// The first call starts Resources.UnloadUnusedAssets once, and later calls poll it. When the
  /// unload is done, a full garbage collection runs; the second GC.Collect reclaims objects whose
  /// finalizers ran during WaitForPendingFinalizers.
  /// </summary>
  private void freeMemory() {
    if (unloadUnusedAssets) {
      unloadOp = Resources.UnloadUnusedAssets();
      unloadUnusedAssets = false;
    }
    if (unloadOp != null && unloadOp.isDone) {
      if (Logger != null) {
        Logger.Send("GC.Collect()");
      }
      GC.Collect();
      GC.WaitForPendingFinalizers();
      GC.Collect();
      gcCollected = true;
    }
  }

  public bool Ready {
    get {
      return state == State.Playing;
    }
  }

  private void disposeAnimLevel() {
    if (levelAnimManager != null) {
      levelAnimManager.Dispose();
      levelAnimManager.OnLevelAnimFinish -= levelAnimManagerOnLevelAnimFinish;
      levelAnimManager = null;
    }

    if (map != null) {
      UnityEngine.Object.Destroy(map);
      map = null;
    }

    string url = pathBuilder.GetScenePath(levelName);
    resourceManager.Unload(url);
  }

  /// <summary>
  /// Clearing levelName makes the next Load take the full load path.
  /// </summary>
  public override void Dispose() {
    disposeAnimLevel();
    levelName = string.Empty;
    state = State.Idle;
  }

  private void levelAnimManagerOnLevelAnimFinish(object sender, EventArgs e) {
    if (this.OnLevelAnimFinish != null) {
      this.OnLevelAnimFinish(this, EventArgs.Empty);
    }
  }

  public void HideLevelBackground() {
    if (levelAnimManager != null) {
      levelAnimManager.Disable();
    }
  }

  public void ShowLevelBackground() {
    if (levelAnimManager != null) {
      levelAnimManager.Enable();
    }
  }

  public void PlayLevelAnim() {
    if (levelAnimManager != null) {
      levelAnimManager.Play();
    }
  }

  public void PlayLoopLevelAnim() {
    if (levelAnimManager != null) {
      levelAnimManager.PlayLoop();
    }
  }

  public bool IsLevelMoving() {
    if (levelAnimManager != null) {
      return levelAnimManager.IsPlaying();
    }
    return false;
  }

  public Transform GetBossHolder() {
    if (levelAnimManager != null) {
      return levelAnimManager.GetBossHolder();
    }
    return null;
  }

  /// <summary>
  /// Skipped while a frame is already in progress. The photo holder is placed at the boss's world
  /// position and the boss is attached to it. The map is then shown before the frame is requested.
  /// </summary>
  public void MakeFrame(Entity boss) {
    if (photoMaster.inPhoto) {
      return;
    }
    photoMaster.UpdateHolderPosition(boss.gameObject.transform.position);
    boss.AttachToTransform(photoMaster.getHolder());
    ShowMap();
    photoMaster.MakeFrame();
  }

  /// <summary>
  /// Acts only while a frame is in progress: it resets the photo setup and brings the map back.
  /// </summary>
  public void ShowMap() {
    if (photoMaster.inPhoto) {
      photoMaster.SetDefaults();
      map.SetActive(true);
    }
  }

  /// <summary>
  /// Runs when photoMaster reports a finished frame; the map stays hidden until ShowMap.
  /// </summary>
  private void OnMakeFrame(object sender, EventArgs e) {
    map.SetActive(false);
  }

  /// <summary>
  /// Stops at the first behaviour that is not ready. With no behaviours, only the map's animation
  /// manager decides the result.
  /// </summary>
  protected bool OnLoading() {
    bool ready = true;
    foreach (IBehaviour behaviour in levelEntitiesBehaviours) {
      ready = behaviour.Ready;
      if (ready == false) {
        break;
      }
    }
    return ready && (levelAnimManager != null);
  }
}
