/*
 * Boots the game in stages, each started from the completion event of the one before. Start builds
 * the config, logger, resource and localization services and loads the main XML config.
 * OnConfigReady reads that config and starts the local storage read. localStorageReadComplete
 * picks the language, sets up sound, the loading screen and analytics, and can download updated
 * resources. continueAppInit then creates the remaining managers and starts everything in the
 * shared managers list, which the Unity frame, pause, focus and quit callbacks also forward to.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
class StartGameManager : MonoBehaviour
{
	private const int ScreenHdHeight = 1280;
	private const int ScreenHdGuiHeight = 1024;
	
	public StartGameManager()
	{}

	protected virtual void Start()
	{
		Application.targetFrameRate = 30;
		cfg = new AppConfig();
		// A screen taller than 1280 pixels selects HD resources: 1920 gives true, while exactly
		// 1280 gives false.
		hdRes = Screen.height > StartGameManager.ScreenHdHeight;
		hdGui = true;
		pathBuilder = new PathBuilder(hdRes, hdGui, cfg);
		logger = new CommonLogger(cfg, gameObject);
		profiler = new Profiler(logger);
		managers.Add(profiler);
		// Reuses a transport component already on this GameObject and adds one only when none
		// exists.
		transport = gameObject.GetComponent<ClientTransportManager>();
		if(transport == null)
		{
			transport = gameObject.AddComponent<ClientTransportManager>();
		}

		facebook = new FacebookSocialNetwork(cfg, logger);

		LoadingScheduler loadingScheduler = new LoadingScheduler(cfg, logger);
		resourceManager = new ResourceManager(logger, loadingScheduler, cfg, profiler);
		managers.Add(resourceManager);

		localizationManager = new LocalizationManager(logger, pathBuilder, resourceManager, cfg);
		managers.Add(localizationManager);

		var versionReader = new BuildVersionReader(pathBuilder);
		// Runs after pathBuilder is built because the reader gets its location from it.
		cfg.Version = versionReader.Read();

		GameObject fpsTextGO = GameObject.Find("Fps");
		if(fpsTextGO != null)
		{
			fpsText = fpsTextGO.GetComponent<TMPro.TextMeshProUGUI>();
		}

		StartGame(resourceManager, pathBuilder);
	}

	/// <summary>
	/// Called only from continueAppInit, so localStorage, persistentData, soundManager,
	/// loadingScreen, lottoLogic and gameAnalytics are already set by earlier stages.
	/// </summary>
	private void CreateManagers()
	{
		AudioManager am = new AudioManager(logger);
		managers.Add(am);

		EntityManager entityManager = new EntityManager(logger);
		managers.Add(entityManager);

		transport.SetLocalizationManager(localizationManager);

		UserInputManager userInputManager = new UserInputManager(entityManager, logger, cfg, profiler);

		managers.Add(userInputManager);

		PreloadManager preloadManager = new PreloadManager(resourceManager, pathBuilder, logger);
		Match3Manager match3Manager = new Match3Manager(logger, localStorage, persistentData);
		CursorManager cursorManager = null;
		if(cfg.UseKeyboard)
		{
			// On the first run formManager is still null here because it is assigned further down.
			// SetFormManager below supplies it once it exists.
			cursorManager = new CursorManager(logger, formManager, resourceManager, pathBuilder);
			managers.Add(cursorManager);
		}
		LevelManager levelManager = new LevelManager(resourceManager, entityManager, pathBuilder, logger, cfg, cursorManager, profiler, persistentData, localizationManager, preloadManager, soundManager, loadingScreen);

		managers.Add(levelManager);

		InAppPurchaseManager inAppPurchaseManager = null;
		var androidPayWebRequest = gameObject.AddComponent<AndroidPayWebRequest>();
		
		androidPayWebRequest.Init(logger, cfg);
		inAppPurchaseManager = new InAppPurchaseManager(androidPayWebRequest, logger, transport, gameAnalytics);

		var playerPersistentData = localStorage.GetPlayerPersistentData();
		// Purchases reported as succeeded but not yet verified are passed straight to the player's
		// persistent data.
		inAppPurchaseManager.OnPurchaseSucceededUnverifiedExt += playerPersistentData.OnPurchaseSucceededExt;

		rateApp = new AndroidRateAppManager(logger);
		managers.Add(rateApp);

		fyber = new FyberMobileIntegration(logger, persistentData.LocalUID);

		var tutorialManager = new TutorialManager(localStorage.GetTutorialSettings(), persistentData, logger);
		managers.Add(tutorialManager);

		formManager = new FormManager(resourceManager, userInputManager, pathBuilder, logger, cfg, entityManager, localizationManager, profiler, persistentData, preloadManager, match3Manager,
			lottoLogic, localStorage.ExRateInfos, localStorage.DailyBonuses, soundManager, levelManager,
			inAppPurchaseManager, facebook, tutorialManager, loadingScreen, gameAnalytics, transport,
			rateApp, fyber);
		formManager.guiResHD = hdGui;
		if(cursorManager != null)
		{
			cursorManager.SetFormManager(formManager);
		}

		managers.Add(formManager);
	}

	private void InitLocalStorage()
	{
		var systemHelper = new AndroidSystemHelper(logger, localizationManager);
		
		// Registers the helper as ISystemHelper.Instance, which the language fallback and the
		// update manager later read.
		ISystemHelper.Set(systemHelper);

		managers.Add(systemHelper);

		localStorage = new LocalDataStorage(pathBuilder, cfg, resourceManager, logger, gameObject, transport, facebook);
		localStorage.ReadComplete += localStorageReadComplete;
		localStorage.Read();
	}
	
	private void onCompleteLocalization(object sender, EventArgs e)
	{
		initLocalPushNotifications();
	}

	private void initLocalPushNotifications()
	{
		var manager = gameObject.AddComponent<LocalPush.LocalPushManager>();
		var controller = gameObject.AddComponent<LocalPush.LocalPushController>();
		controller.Init(manager, localizationManager, persistentData, gameAnalytics, logger);
	}

	private void localStorageReadComplete(object sender, System.EventArgs e)
	{
		// Unsubscribes first, so a second ReadComplete cannot run this setup again.
		localStorage.ReadComplete -= localStorageReadComplete;

		persistentData = localStorage.GetPlayerPersistentData();

		// Subscribes before ReInit, so completing localization triggers the push notification
		// setup.
		localizationManager.OnComplete += onCompleteLocalization;

		// Chooses the language in up to three steps: the stored code, then the device language,
		// then cfg.DefaultLanguage. For example, a stored code the manager lacks and a device code
		// it lacks both fall through to the default.
		if(!localizationManager.HasCode(persistentData.Language))
		{
			if(ISystemHelper.Instance != null)
			{
				persistentData.Language = ISystemHelper.Instance.GetLanguageCode();
				if(!localizationManager.HasCode(persistentData.Language))
					persistentData.Language = cfg.DefaultLanguage;
			}
			else
			{
				persistentData.Language = cfg.DefaultLanguage;
			}
		}

		localizationManager.ReInit(persistentData.Language);

		lottoLogic = localStorage.GetLottoLogic();

		CreateSoundManagerAndPlay();

		loadingScreen = new LoadingScreen();
		loadingScreen.Init(persistentData, localizationManager, cfg);

		loadingScreen.Show();

		// Must run before the next lines, because it creates the gameAnalytics instance they send
		// events through.
		initAnalytics();

		var initClientData = new InitClientData { LoginNew = persistentData.LoginNew,  Version = cfg.Version };
		gameAnalytics.CustomEventSend(initClientData);
		if(persistentData.LoginNew)
			gameAnalytics.TutorialEventSend(TutorialAnalyticsParams.InitClient);

		// With UpdateRes set, the rest of startup waits for the download's OnReady. Without it,
		// startup continues at once.
		if(cfg.UpdateRes)
		{
			updateManager = new MobileUpdateManager(pathBuilder, ISystemHelper.Instance, loadingScreen, logger);
			
			updateManager.OnReady += OnUpdateReady;
			updateManager.OnError += OnUpdateError;
			
			managers.Add(updateManager);
			updateManager.Download();
		}
		else
		{
			continueAppInit();
		}
	}

	/// <summary>
	/// Builds the list of analytics back ends from the two config flags. If neither flag is set,
	/// GameAnalyticsManager gets an empty list.
	/// </summary>
	private void initAnalytics()
	{
		var analyticsSystems = new List<IAnalyticsSystem>();

		if(cfg.SollerexProxyAnalyticsEnable)
		{
			var sollerexProxyAnalytics = gameObject.AddComponent<SollerexProxyAnalytics>();
			sollerexProxyAnalytics.Init(cfg, logger, persistentData.LocalUID, persistentData.LoginNew);
			analyticsSystems.Add(sollerexProxyAnalytics);
		}

		if(cfg.DevToDevAnalyticsEnable)
		{
			var devToDevAnalytics = new DevToDevAnalytics(persistentData.LocalUID, logger);
			analyticsSystems.Add(devToDevAnalytics);
		}

		gameAnalytics = new GameAnalyticsManager(cfg, analyticsSystems, logger);
	}
	
	private void OnUpdateReady(object sender, System.EventArgs e)
	{
		if(logger != null)
		{
			logger.Send("Game data is updated successfully");
		}

		removeUpdateManager();

		if(persistentData.LoginNew)
			gameAnalytics.TutorialEventSend(TutorialAnalyticsParams.ReourceBundleLoadSuccess);

		// Clears the progress, text and hint that the update left on the loading screen before the
		// next stage reuses it.
		loadingScreen.SetLoadingPercent(0);
		loadingScreen.SetProgressBarText(null);
		loadingScreen.SetLoadingHint(null);

		continueAppInit();
	}

	private void OnUpdateError(object sender, System.EventArgs e)
	{
		removeUpdateManager();
	}

	/// <summary>
	/// Unsubscribes both handlers, takes the update manager out of the managers list so later ticks
	/// skip it, then disposes it and clears the field.
	/// </summary>
	private void removeUpdateManager()
	{
		updateManager.OnReady -= OnUpdateReady;
		updateManager.OnError -= OnUpdateError;

		managers.Remove(updateManager);

		updateManager.Dispose();
		updateManager = null;
	}

	private void continueAppInit()
	{
		localStorage.AttachServer();
		CreateManagers();
		this.OnStart();
	}

	private void CreateSoundManagerAndPlay()
	{
		// Keeps an existing SoundManager and creates one only when none is set.
		if(soundManager == null)
			soundManager = new SoundManager();

		var musicRoot = GameObject.Find("MusicRoot");
		
		// Music setup is skipped when either the MusicRoot object or its controller component is
		// missing. The SoundManager still exists in that case.
		if(musicRoot != null)
		{
			var lobbyMusicSourceController = musicRoot.GetComponent<LobbyMusicSourceController>();
			
			if(lobbyMusicSourceController != null)
			{
				lobbyMusicSourceController.Init(persistentData, true);
			
				soundManager.SetMusicSource(lobbyMusicSourceController);
				lobbyMusicSourceController.PlayMainTheme();
			}
		}
	}

	private void InitTransportManager()
	{
		logger.Send("InitTransportManager. Login uid = " + persistentData.LoginUID);

		transport.StartAuth(logger, cfg, persistentData.LoginUID);
	}

	protected virtual void StartGame(IResourceManager resourceManager, IPathBuilder pathBuilder)
	{
		// The main XML load is the first asynchronous step. Startup continues only from
		// OnConfigReady.
		IResource fileMainXml = resourceManager.GetStreamXml(pathBuilder.GetMainXml(), false);
		fileMainXml.OnReady += OnConfigReady;
		fileMainXml.OnError += OnConfigError;
		fileMainXml.Load();

		// Runs one manual tick right away, so the managers added so far get an Update before the
		// config arrives.
		Update();
	}

	private void OnConfigReady(object sender, System.EventArgs e)
	{
		// Detaches both handlers from the sender, so a later event from the same resource cannot
		// re-enter startup.
		IResource r = sender as IResource;
		if(r != null)
		{
			r.OnReady -= OnConfigReady;
			r.OnError -= OnConfigError;
		}

		if(cfg != null)
		{
			cfg.Read(r);

			if(logger != null)
			{
				logger.Init();
			}

			InitLocalStorage();
		}
	}

	private void OnConfigError(object sender, System.EventArgs e)
	{
		IResource r = sender as IResource;
		if(r != null)
		{
			r.OnReady -= OnConfigReady;
			r.OnError -= OnConfigError;
		}
	}

	/// <summary>
	/// Starts each manager in the order it was added. This includes managers created in Start and
	/// InitLocalStorage, which receive no Start call until this point.
	/// </summary>
	protected void OnStart()
	{
		for(int i = 0; i < managers.Count; ++ i)
		{
			IGameManager m = managers[i];
			if(m != null)
			{
				m.Start();
			}
		}
	}

	/// <summary>
	/// Holds every manager that gets the per-frame, pause, focus and dispose calls below. The order
	/// of addition sets the call order, and null entries are skipped.
	/// </summary>
	protected List<IGameManager> managers = new List<IGameManager>();

	private void Update()
	{
		for(int i = 0; i < managers.Count; ++ i)
		{
			IGameManager m = managers[i];
			if(m != null)
			{
				m.Update();
			}
		}

		frameCount++;
		dt += Time.deltaTime;
		
		// Averages frames over each interval of 1 / updateRate seconds. With updateRate 4, 8
		// frames over 0.26 s give an fps of about 30.8, and dt keeps the extra 0.01 s for the next
		// interval.
		if (dt > 1.0f / updateRate) {
			fps = frameCount / dt ;
			frameCount = 0;
			dt -= 1.0f / updateRate;
		}
		
		// Refreshes the on-screen counter at most about once per second, and only when the Fps
		// object was found and cfg.Fps is set.
		if (Time.time - fpsTime > 1) {
			if(fpsText != null && cfg.Fps)
			{
				fpsText.text = string.Format("fps = {0:0.0}", fps);
			}
			fpsTime = Time.time;
		}
	}

	private void LateUpdate()
	{
		for(int i = 0; i < managers.Count; ++ i)
		{
			IGameManager m = managers[i];
			if(m != null)
			{
				m.LateUpdate();
			}
		}
	}

	/// <summary>
	/// Disposes each manager in turn but leaves the list itself unchanged.
	/// </summary>
	private void UnloadAll()
	{
		for(int i = 0; i < managers.Count; ++ i)
		{
			IGameManager m = managers[i];
			if(m != null)
			{
				m.Dispose();
			}
		}
	}

	void OnApplicationQuit()
	{
		UnloadAll();
	}

	void OnApplicationPause(bool paused)
	{
		for(int i = 0; i < managers.Count; ++ i)
		{
			IGameManager m = managers[i];
			if(m != null)
			{
				// When paused is true, each manager gets OnPause. When it is false, each gets
				// OnResume.
				if(!paused)
				{
					m.OnResume();
				}
				else
				{
					m.OnPause();
				}
			}
		}
	}

	void OnApplicationFocus(bool focusStatus)
	{
		for(int i = 0; i < managers.Count; ++ i)
		{
			IGameManager m = managers[i];
			if(m != null)
			{
				m.OnFocus(focusStatus);
			}
		}
	}
	
	protected ILogger logger;
	protected AppConfig cfg;
	
	protected ResourceManager resourceManager;
	
	protected ClientTransportManager transport;
	
	protected PathBuilder pathBuilder;
	private GameObject versionLoader;
	
	private Profiler profiler;
	
	private FormManager formManager;
	
	private LocalDataStorage localStorage;
	
	private PlayerPersistentData persistentData;
	
	private LottoLogic lottoLogic;
	
	private MobileUpdateManager updateManager;

	private FyberMobileIntegration fyber;

	private TMPro.TextMeshProUGUI fpsText;
	private TMPro.TextMeshProUGUI verText;
	private TMPro.TextMeshProUGUI loginIdText;

	private LoadingScreen loadingScreen;

	private FacebookSocialNetwork facebook;
	private GameAnalyticsManager gameAnalytics;
	private IRateAppManager rateApp;
	private LocalizationManager localizationManager;

	private SoundManager soundManager;

	private bool hdRes;
	private bool hdGui;

	/// <summary>
	/// Sets how many FPS samples are taken per second: a value of 4 gives a 0.25 s averaging
	/// window.
	/// </summary>
	private float updateRate = 4.0f;
	private int frameCount = 0;
	private float dt = 0.0f;
	private float fps = 0.0f;
	private float fpsTime = 0;
}
