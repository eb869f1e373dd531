/*
 * Builds and runs the lobby GUI. Start creates a table of form constructors keyed by scene type,
 * begins loading the shared sprite and material bundles and six level-background bundles, and
 * requests the "GuiLobby" scene bundle, all under one progress tree. When the scene bundle
 * arrives, OnGuiSceneReady parents its root under the Canvas, resolves sprite references, stores
 * frame templates and builds and pre-initialises each form against its prefab child. Update
 * reports load progress, applies localization and advances the State machine: from Loading to
 * lobby forms, or from WaitLevelManager to location forms once the level manager is done. ShowForm
 * and HideForm keep an ordered stack of open forms that back-button, focus and top-form queries
 * read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

class FormManager : IGameManager
{
	/// <summary>
	/// Compared with &lt;= in ShowRateAppForm, so a RateAppShowCount of 0, 1 or 2 still lets the
	/// prompt through; this class never changes that count.
	/// </summary>
	private const int MAX_SHOW_COUNT = 2;
	/// <summary>
	/// ShowRateAppForm requires playerData.CurrentLevel to be at least this value, so level 10 is
	/// refused and level 11 passes.
	/// </summary>
	private const int START_SHOW_LEVEL = 11;
	/// <summary>
	/// Loading lasts from Start until the lobby scene and lobby items are ready. WaitLevelManager
	/// lasts from LoadLocation until the level manager is ready and the loading screen reports a
	/// click. Ready covers everything else; Update only acts in the first two.
	/// </summary>
	private enum State
	{
		Loading,
		Ready,
		WaitLevelManager,
	}
	
	//####################################################
	private State state;
	
	private IResourceManager resourceManager;
	private IPathBuilder pathBuilder;
	
	private UserInputManager inputManager;
	private AppConfig config;
	private EntityManager entityManager;
	private LocalizationManager localizationManager;
	private PlayerPersistentData playerData;
	private PreloadManager preloadManager;
	private Match3Manager match3Manager;
	private Profiler profiler;
	private LottoLogic lottoLogic;
	private ExRateInfos exRateInfo;
	private DailyBonuses dailyBonuses;
	private LevelManager levelManager;
	private LoadingScreen loadingScreen;
	private InAppPurchaseManager inApp;
	private FacebookSocialNetwork facebook;
	private GameAnalyticsManager gameAnalytics;
	private ClientTransportManager transport;
	private IRateAppManager rateApp;
	private FyberMobileIntegration fyber;
	private SoundManager soundManager;
	private TutorialManager tutorialManager;
	
	/// <summary>
	/// Set by LoadLocation and cleared only when the rate-app form is shown. While it is false,
	/// ShowLobbyForms also offers the discount form; while it is true, the rate prompt may appear.
	/// </summary>
	private bool isPlay;
	/// <summary>
	/// Stays -1 until a caller assigns LevelId.
	/// </summary>
	private int levelId = -1;
	
	public event EventHandler OnReadyLoading;
	public bool guiResHD { get; set; }

	/// <summary>
	/// The setter also forwards the value to the tutorial manager. StartLevel(true) builds the
	/// board for LevelId + 1, so LevelId 4 restarts board level 5.
	/// </summary>
	public int LevelId
	{
		get
		{
			return levelId;
		}
		set
		{
			levelId = value;
			if (tutorialManager != null)
			{
				tutorialManager.SetSelectedLevel(levelId);
			}
		}
	}

	#region Constructor
	
	/// <summary>
	/// Only stores the dependencies; nothing loads until Start is called.
	/// </summary>
	public FormManager(IResourceManager resourceManager, UserInputManager inputManager, IPathBuilder pathBuilder,
        ILogger logger, AppConfig config, EntityManager entityManager, LocalizationManager localizationManager,
        Profiler profiler, PlayerPersistentData playerData, PreloadManager preloadManager, Match3Manager match3Manager,
        LottoLogic lottoLogic, ExRateInfos exRateInfo, DailyBonuses dailyBonuses, SoundManager soundManager, 
		LevelManager levelManager, InAppPurchaseManager inApp, FacebookSocialNetwork facebook, 
		TutorialManager tutorialManager, LoadingScreen loadingScreen, GameAnalyticsManager gameAnalytics,
		ClientTransportManager transport, IRateAppManager rateApp, FyberMobileIntegration fyber)
        : base(logger)
    {
		this.resourceManager = resourceManager;
		this.pathBuilder = pathBuilder;
		
		this.inputManager = inputManager;
		this.config = config;
		this.entityManager = entityManager;
		this.localizationManager = localizationManager;
		this.profiler = profiler;
		this.playerData = playerData;
		this.preloadManager = preloadManager;
		this.match3Manager = match3Manager;
		this.lottoLogic = lottoLogic;
		this.exRateInfo = exRateInfo;
		this.dailyBonuses = dailyBonuses;
		this.levelManager = levelManager;
		this.soundManager = soundManager;
		this.inApp = inApp;
		this.facebook = facebook;
		this.tutorialManager = tutorialManager;
		this.loadingScreen = loadingScreen;
		this.gameAnalytics = gameAnalytics;
		this.transport = transport;
		this.rateApp = rateApp;
		this.fyber = fyber;
    }
	#endregion
	
	#region IGameManager implementation
	
	/// <summary>
	/// Each entry is a lambda, so no form is constructed until OnGuiSceneReady runs the list for
	/// the arriving scene type. Only GuiSceneType.Lobby has handlers here. List order decides which
	/// form is kept if two handlers return the same FormType, because later duplicates are skipped.
	/// LobbySelectLevelForm receives the Backs list instance, which onLevelBackReady keeps filling
	/// as backgrounds arrive.
	/// </summary>
	protected virtual void CreateFactory()
    {
		factory = new Dictionary<GuiSceneType, List<CreateFormHandler>>()
		{
			{ GuiSceneType.Lobby, new List<CreateFormHandler>()
				{
                    () => { return new LocationForm(this, this.entityManager, this.config, this.profiler, playerData, match3Manager, pathBuilder, resourceManager,
						levelManager, tutorialManager, Logger, gameAnalytics, inApp); },
					() => { return new LobbySelectLevelForm(this, this.entityManager, this.config, this.profiler,
                   	                                        playerData, this.match3Manager, this.resourceManager,
						this.pathBuilder, tutorialManager, Backs, inApp, transport, gameAnalytics, Logger); },
                    () => { return new StartLevelForm(this, entityManager, resourceManager, pathBuilder, playerData, match3Manager); },
                    () => { return new MessageBox(this); },
					() => { return new LevelGoalsForm(this, match3Manager); },
					() => { return new LobbyTopForm(this, config, playerData); },
					() => { return new ResultLevelForm(this, entityManager, playerData, tutorialManager, match3Manager, gameAnalytics, resourceManager); },
                    () => { return new EndMoveForm(this, inApp, playerData); },			
					() => { return new BirdUpgradeForm(this, localizationManager, match3Manager, playerData, tutorialManager, resourceManager, Logger, gameAnalytics); },
					() => { return new BirdShopFrom(this, entityManager, playerData, match3Manager, localizationManager, tutorialManager); },
           			() => { return new MinigameForm(this, match3Manager, config, lottoLogic, exRateInfo, playerData, tutorialManager, resourceManager, pathBuilder, Logger, gameAnalytics); },
					() => { return new JackpotForm(this); },
					() => { return new BuyDiamondForm(this, playerData, localizationManager, inApp, gameAnalytics, transport); },
					() => { return new NotEnoughForm(this, playerData, tutorialManager); },
					() => { return new BuyEnergyForm(this, playerData, inApp, exRateInfo); },
					() => { return new SettingsForm(this, localizationManager, playerData, facebook, config); },
					() => { return new FacebookLoginForm(this, facebook); },
					() => { return new BlockLevelForm(this, playerData, localizationManager, exRateInfo, tutorialManager); },
					() => { return new TutorialForm(this, localizationManager, playerData, match3Manager, tutorialManager, config, gameAnalytics); },
					() => { return new FriendInfoForm(this, localizationManager, playerData, config); },
					() => { return new RateAppForm(this, playerData, rateApp, gameAnalytics); },
					() => { return new RouletteForm(this, localizationManager, playerData, transport, fyber, resourceManager, gameAnalytics); },
					() => { return new DiscountForm(this); },
					() => { return new BirdInfoForm(this, entityManager, playerData, localizationManager); },
					() => { return new DailyBonusForm(this, playerData, dailyBonuses, tutorialManager, localizationManager, Logger); },
				}
			}
		};
	}
	
	// Â Initiation
	public override void Start()
	{
		// Update polls this state each frame until both the lobby scene and the lobby items report
		// ready.
		state = State.Loading;

		// Update turns this root's GetProgress() into the loading-screen percentage until the
		// lobby is shown.
		this.TotalLoadProgress = new MultiProgress();
		
		// Two child nodes, constructed with 20 and 80, sit under the root: one for the scene
		// bundle and one for the sprite, material and background bundles.
		MultiProgress lobbySceneProgress = new MultiProgress(20);
		MultiProgress progress2 = new MultiProgress(80);
		
		this.TotalLoadProgress.AddChildProgress(lobbySceneProgress);
		this.TotalLoadProgress.AddChildProgress(progress2);
		
		// The factory must exist before LoadScene, because OnGuiSceneReady reads it as soon as the
		// scene bundle reports ready.
		this.CreateFactory();
		this.LoadPersistentItems(progress2);
		this.LoadScene("GuiLobby", GuiSceneType.Lobby, lobbySceneProgress);
	}
	
	#endregion
	
	/// <summary>
	/// Static cache filled by GetCanvas on first use. Update reads the field directly, so
	/// localization waits until UpdateSceneRoot has looked the Canvas up.
	/// </summary>
	private static GameObject Canvas = null;
	
	/// <summary>
	/// Holds one instance per FormType, filled in OnGuiSceneReady and emptied by Unload and
	/// UnloadAll.
	/// </summary>
	private Dictionary<FormType, GuiForm> forms = new Dictionary<FormType, GuiForm>();
	/// <summary>
	/// Records forms in the order they were opened. ShowForm pushes a type only if it is not
	/// already present.
	/// </summary>
	private FormStack openedForms = new FormStack();


    /// <summary>
    /// Keyed by sprite name from the "sprites" bundle. The first sprite with a name wins; later
    /// ones only log a warning.
    /// </summary>
    private Dictionary<String, Sprite> SpriteItems = new Dictionary<string, Sprite>();
	/// <summary>
	/// Keyed by material name from the "alpha" bundle, with the same first-wins rule as
	/// SpriteItems.
	/// </summary>
	private Dictionary<string, Material> SpriteMaterials = new Dictionary<string, Material>();

	/// <summary>
	/// Level-background bundles, kept sorted by the integer index stored in each one's CustomData
	/// (1 to 6).
	/// </summary>
	private List<AssetBundleResource> Backs = new List<AssetBundleResource>();
	
	private MultiProgress TotalLoadProgress;

	#region Π¤Π°Π±ΡΠΈΠΊΠ° 

	/// <summary>
	/// Returns a new form, or null to skip it; OnGuiSceneReady drops null results.
	/// </summary>
	protected delegate GuiForm CreateFormHandler();
	protected Dictionary<GuiSceneType, List<CreateFormHandler>> factory;
	#endregion
	#region ΠΠ±ΡΠ°Π±ΠΎΡΠΊΠ° Π·Π°Π³ΡΡΠ·ΠΊΠΈ


    #region Asset bundle
	#region ΠΡΡΠ°ΡΠ»Π°

    //#################################################################
	public Sprite GetItemIcon(string itemId)
	{
	// Returns null for an unknown id. Callers such as LinkSprites assign that null directly to the
	// component.
	if (SpriteItems.ContainsKey(itemId))
		{
		return SpriteItems[itemId];
		}
		return null;
    }

	/// <summary>
	/// Large and small icons share one lookup, so both return the same sprite for an id.
	/// </summary>
	public Sprite GetBigItemIcon(string itemId)
	{
		return GetItemIcon(itemId);
    }

	/// <summary>
	/// Builds the lookup key from the three numbers joined by underscores; type 2, subType 1,
	/// upgrade 3 looks up "2_1_3".
	/// </summary>
	public Sprite GetPetUpgradeIcon(int type, int subType, int upgrade)
	{
		string item = type + "_" + subType + "_" + upgrade;
		return this.GetItemIcon(item);
	}
	
	public Sprite GetButtonIcon(string itemId)
	{
	    return GetItemIcon(itemId);
    }

	/// <summary>
	/// Returns null for an unknown name, so LinkSprites leaves the component's existing material in
	/// place.
	/// </summary>
	public Material GetMaterial(string materialName)
	{
		if (SpriteMaterials.ContainsKey(materialName))
		{
			return SpriteMaterials[materialName];
		}
		return null;
	}
	#endregion ΠΡΡΠ°ΡΠ»Π°
	
	/// <summary>
	/// Receives every Texture2D found in the "alpha" bundle; if there are several, the last one
	/// loaded is kept.
	/// </summary>
	private UnityEngine.Texture2D alphaTexture;
	/// <summary>
	/// Takes one of two paths. If no preload manager is present or it is not loading this path, it
	/// requests the bundle, tags it and adds it to progress. If the preload manager owns the path
	/// and it is ready, the bundle is registered at once with no progress entry. If the preload is
	/// still running, only an error is logged and nothing is registered.
	/// </summary>
	private void LoadItems(string name, MultiProgress progress)
	{
		string path = pathBuilder.GetGuiItemsPath(name);
		
		if (preloadManager == null || !preloadManager.IsLoading(path))
		{
			IResource resource = resourceManager.GetAssetBundle(path);
			// Handlers and CustomData are set before Load, so a bundle that finishes at once still
			// reaches InitGuiItem carrying its name.
			resource.OnReady += OnGuiItemsReady;
			resource.OnError += OnGuiItemsError;
			// InitGuiItem reads this name to choose sprite handling ("sprites") or material and
			// texture handling ("alpha").
			resource.CustomData = name;
			resource.Load();
			
			progress.AddChildProgress(resource);
		}
		else
		{
			if (preloadManager.IsReady(path))
			{
			IResource resource = resourceManager.GetAssetBundle(path);
			resource.CustomData = name;
			AssetBundleResource res = resource as AssetBundleResource;
			this.InitGuiItem(res);
            }
			else if (Logger != null)
			{
				Logger.Send("Loading ~ Asset " + path + " must be ready", ErrorLevel.error);
			}
		}
	}


	/// <summary>
	/// Loads every asset in the bundle and sorts them by the bundle's CustomData. "sprites" adds
	/// each Sprite by name. "alpha" adds each Material by name and stores any Texture2D in
	/// alphaTexture. Any other tag, a null bundle or a null asset array registers nothing.
	/// </summary>
	private void InitGuiItem(AssetBundleResource r)
	{
		AssetBundle r_bundle = r.Bundle;
		if (r_bundle == null)
		{
			return;
		}
		UnityEngine.Object[] r_assets = r_bundle.LoadAll();
		if (r_assets == null)
		{
			return;
		}

		for (int i = 0; i < r_assets.Length; i++)
		{
			if (r.CustomData.ToString() == "sprites")
			{
				Sprite sprite = r_assets[i] as Sprite;
				if (sprite == null)
				{
					continue;
				}
				string id = sprite.name;
				if (!SpriteItems.ContainsKey(id))
				{
					SpriteItems.Add(id, sprite);
				}
				else
				{
					Logger.Send("OnGuiItemsReady key already exists", sprite.name, ErrorLevel.warning);
				}
			}
			else if (r.CustomData.ToString() == "alpha")
			{
				Material m = r_assets[i] as Material;
				if (m != null)
				{
					if (!SpriteMaterials.ContainsKey(m.name))
					{
						SpriteMaterials.Add(m.name, m);
					}
					else
					{
						Logger.Send("OnGuiItemsReady key already exists", m.name, ErrorLevel.warning);
					}
				}
				else
				{
					Texture2D tex = r_assets[i] as Texture2D;
					if (tex != null)
					{
					alphaTexture = tex;
					}
				}
			}
		}
	}

	/// <summary>
	/// Both handlers are detached first, so each resource reports to this class only once,
	/// whichever event fires.
	/// </summary>
	private void OnGuiItemsReady(object sender, System.EventArgs e)
	{
		AssetBundleResource r = sender as AssetBundleResource;
		if (r == null)
		{
			return;
		}
		r.OnReady -= OnGuiItemsReady;
		r.OnError -= OnGuiItemsError;
		this.InitGuiItem(r);
	}
	
	/// <summary>
	/// Logs the bundle's tag ("sprites" or "alpha"). The matching cache stays empty, so a later
	/// LoadPersistentItems call requests it again.
	/// </summary>
	private void OnGuiItemsError(object sender, System.EventArgs e)
	{
		AssetBundleResource r = sender as AssetBundleResource;
		if (r == null)
		{
			return;
		}
		r.OnReady -= OnGuiItemsReady;
		r.OnError -= OnGuiItemsError;
		
		if (Logger != null)
		{
			Logger.Send("Can't load " + r.CustomData.ToString());
		}
	}
	
	/// <summary>
	/// Each group is requested only while its cache is empty, so a repeat call after success adds
	/// no work. Backgrounds use indices 1 through 6 (the loop stops before 7), and each index is
	/// stored in CustomData for sorting.
	/// </summary>
	public void LoadPersistentItems(MultiProgress progress)
	{
		if (SpriteItems.Count == 0)
		{
			LoadItems("sprites", progress);
		}
		if (SpriteMaterials.Count == 0)
		{
			LoadItems("alpha", progress);
		}

		if (Backs.Count == 0)
		{
			for (int i = 1; i < 7; i++)
			{
			IResource res = resourceManager.GetAssetBundle(pathBuilder.GetLevelBack(i.ToString()));
			res.CustomData = i;
			res.OnReady += this.onLevelBackReady;
			res.OnError += this.onLevelBackError;
			res.Load();
				
			progress.AddChildProgress(res);
			}
		}
	}

	/// <summary>
	/// A failed background is only logged. Backs stays shorter, and AreLobbyItemsReady still needs
	/// at least four of the six.
	/// </summary>
	private void onLevelBackError(object sender, EventArgs e)
	{
		AssetBundleResource r = sender as AssetBundleResource;
		r.OnReady -= this.onLevelBackReady;
		r.OnError -= this.onLevelBackError;
		
		Logger.Send("Can't load " + r.Url, ErrorLevel.error);
	}

	/// <summary>
	/// Bundles can finish in any order, so the list is re-sorted by index after each append.
	/// Arrivals 3, 1, 2 give 1, 2, 3.
	/// </summary>
	private void onLevelBackReady(object sender, EventArgs e)
	{
		AssetBundleResource r = sender as AssetBundleResource;
		r.OnReady -= this.onLevelBackReady;
		r.OnError -= this.onLevelBackError;

		this.Backs.Add(r);

		this.Backs.Sort((AssetBundleResource r1, AssetBundleResource r2) => 
		{
			var v1 = (int)r1.CustomData;
			var v2 = (int)r2.CustomData;
			if (v1 == v2)
			{
				return 0;
			}
			return (v1 > v2 ? 1 : -1);
		});
	}
	//#################################################################
	public void ClearSprites()
	{

	}

	/// <summary>
	/// Readiness needs at least one sprite and at least four of the six backgrounds. Materials from
	/// the "alpha" bundle are not checked.
	/// </summary>
	public bool AreLobbyItemsReady()
	{
	if (SpriteItems.Count == 0)
	{
	return false;
	}

	if (Backs.Count < 4)
	{
	return false;
	} 
		
	return true;
	}
	#endregion

    
	#region SceneLoading
	
	/// <summary>
	/// A scene in WaitLoading or Failed may be requested again through LoadScene; one in Loading or
	/// Ready may not.
	/// </summary>
	enum SceneState
	{
		WaitLoading,
		Loading,
		Ready,
		Failed
	};
	
	/// <summary>
	/// Root is set when the scene bundle arrives and cleared when the scene is unloaded.
	/// </summary>
	class SceneDesc
	{
		public GuiSceneType Type { get; set; }
		public SceneState State { get; set; }
		public GameObject Root { get; set; }
	};
	
	/// <summary>
	/// The scene name is recorded even when CanLoad refuses the request. The bundle path goes into
	/// resources so UnloadAll can release it, and the SceneDesc is created here with its type
	/// before the request starts.
	/// </summary>
	public void LoadScene(string sceneName, GuiSceneType type, MultiProgress sceneLoadProgress)
	{
		this.currentSceneName = sceneName;
		
		if (CanLoad(sceneName))
        {
			string path = pathBuilder.GetGuiPath(sceneName);
			resources.Add(path);
			
			SetState(sceneName, type, SceneState.Loading);
            // OnGuiSceneReady finds the root by GameObject.Find with the resource's Name, so the
            // scene's top object must carry the scene name.
            IResource prefab = resourceManager.GetSceneAssetBundle(path, sceneName);
			prefab.OnReady += OnGuiSceneReady;
			prefab.OnError += OnGuiSceneError;
            prefab.Load();
			
			sceneLoadProgress.AddChildProgress(prefab);
		}
	}
	
	public bool IsReady(string sceneName)
	{
		SceneDesc sceneDesc = null;
		if (scenes.TryGetValue(sceneName, out sceneDesc) && sceneDesc.State == SceneState.Ready)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// True if any registered scene of that type is Ready, whatever its name.
	/// </summary>
	public bool IsReady(GuiSceneType type)
	{
		foreach (SceneDesc desc in scenes.Values)
		{
			if (desc.Type == type && desc.State == SceneState.Ready)
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// A name never seen before can be loaded.
	/// </summary>
	private bool CanLoad(string sceneName)
	{
		SceneDesc sceneDesc = null;
		if (scenes.TryGetValue(sceneName, out sceneDesc))
		{
			if (sceneDesc.State == SceneState.WaitLoading || sceneDesc.State == SceneState.Failed)
			{
				return true;
			}
			return false;
		}
		return true;
	}
	
	private string currentSceneName = string.Empty;
	
	/// <summary>
	/// Creates the entry with its type on first use. Later calls change only State; the stored type
	/// stays as first given.
	/// </summary>
	private void SetState(string sceneName, GuiSceneType sceneType, SceneState sceneState)
	{
		SceneDesc sceneDesc = null;
		if (!scenes.TryGetValue(sceneName, out sceneDesc))
		{
			scenes.Add(sceneName, new SceneDesc {
				                        State = sceneState,
				                        Type = sceneType
			});
		}
		else
		{
			sceneDesc.State = sceneState;
		}
	}
	
	/// <summary>
	/// Ignores unknown names, so a callback for a scene that was unloaded meanwhile adds no entry.
	/// </summary>
	private void SetState(string sceneName, SceneState sceneState)
	{
		SceneDesc sceneDesc = null;
		if (scenes.TryGetValue(sceneName, out sceneDesc))
		{
			sceneDesc.State = sceneState;
		}
	}
	#endregion
	#region ΠΠ±ΡΠ°Π±ΠΎΡΠΊΠ° Π·Π°Π³ΡΡΠ·ΠΊΠΈ Π½ΡΠΆΠ½ΡΡ ΠΎΠ±ΡΠ΅ΠΊΡΠΎΠ² ΠΈΠ· assetΡ

	/// <summary>
	/// On arrival, in order: parent the root under the Canvas, resolve sprite references, hook up
	/// sound, store frame templates, then build forms. If no object with the scene's name exists,
	/// the method returns before SetState, and the scene stays in Loading.
	/// </summary>
	private void OnGuiSceneReady(object sender, System.EventArgs e)
	{
		SceneAssetBundleResource r = sender as SceneAssetBundleResource;
		if (r != null)
		{
			r.OnReady -= OnGuiSceneReady;
			r.OnError -= OnGuiSceneError;
		}
		SceneDesc sceneDesc = null;
		if (scenes.TryGetValue(r.Name, out sceneDesc))
		{
			GameObject root = GameObject.Find(r.Name);
			if (root == null)
			{
				return;
			}
			if (Logger != null)
			{
				Logger.Send(r.Name + " loaded successfully");
			}
			// Reparenting also calls GetCanvas, which fills the static Canvas that Update needs
			// for localization.
			UpdateSceneRoot(root);
			sceneDesc.Root = root;
			// Names are resolved against SpriteItems and SpriteMaterials as they stand at this
			// moment.
			LinkSprites(root);

			// A SoundRoot child gets a new SoundSourceController, set up with player data and
			// registered with soundManager. The PlaySound and StopSound methods below route
			// through it.
			Transform soundRoot = Utils3D.FindTransformByName(root.transform, "SoundRoot");
			if (soundRoot != null)
			{
				AudioSource audioSource = soundRoot.GetComponent<AudioSource>();
				SoundSourceController controller = soundRoot.gameObject.AddComponent<SoundSourceController>();
				if(controller != null)
				{
					controller.InitConfig(playerData);
				}
				soundManager.SetSoundSource(controller);
			}

			// FrameRoot children are deactivated and kept by name as templates for GetFrame. Child
			// names must be unique, since Dictionary.Add throws on a repeated key.
			Transform frameRootNode = Utils3D.FindTransformByName(root.transform, "FrameRoot");
			if (frameRootNode != null)
			{
				var frameTempList = new Dictionary<string, GameObject>();

				var frameNode = frameRootNode.transform;
				for (int i = 0; i < frameNode.childCount; i++)
				{
					var frameChildTransform = frameNode.GetChild(i);
					if(frameChildTransform != null)
					{
						var frameChildGameObject = frameChildTransform.gameObject;
						if(frameChildGameObject != null)
						{
							frameChildGameObject.SetActive(false);
							frameTempList.Add(frameChildGameObject.name, frameChildGameObject);
						}
					}
				}

				// An empty FrameRoot removes any templates stored earlier for this scene type
				// rather than keeping an empty map.
				if(frameTempList.Count > 0)
				{
					this.frames[sceneDesc.Type] = frameTempList;
				}
				else
				{
					this.frames.Remove(sceneDesc.Type);
				}
			}
			// Forms whose type is already registered are skipped, so a reloaded scene adds no
			// duplicates. A form whose PrefabName has no matching child is still registered but
			// gets no PreInit.
			List<CreateFormHandler> form = null;
			if (factory.TryGetValue(sceneDesc.Type, out form))
			{
				for (int i = 0; i < form.Count; i++)
				{
					CreateFormHandler handler = form[i];
					if (handler == null)
					{
						continue;
					}
					GuiForm f = handler();
					if (f == null)
					{
						continue;
					}
					if (forms.ContainsKey(f.Type))
					{
						continue;
					}
					forms.Add(f.Type, f);
					
					Transform child = Utils3D.FindTransformByName(root.transform, f.PrefabName);
					if (child != null)
					{
						f.PreInit(child.gameObject, localizationManager);
					}
				}
			}
		}
		// Marked Ready only after the forms are built, so Update sees a finished scene. The call
		// does nothing if the entry is gone.
		SetState(r.Name, SceneState.Ready);
	}
	
	private void OnGuiSceneError(object sender, System.EventArgs e)
	{
		SceneAssetBundleResource r = sender as SceneAssetBundleResource;
		if (r == null)
		{
			return;
		}
		r.OnReady -= OnGuiSceneReady;
		r.OnError -= OnGuiSceneError;
		
		if (Logger != null)
		{
			Logger.Send("Failed to load " + r.Name);
		}
		
		// Failed lets a later LoadScene call retry this scene.
		SetState(r.Name, SceneState.Failed);
	}
	
	/// <summary>
	/// Forms of the scene's type are collected first and removed afterwards, because removing from
	/// a Dictionary while enumerating it throws. The bundle path stays in resources, and frame
	/// templates stay in frames.
	/// </summary>
	public void Unload(string sceneName)
	{
		SceneDesc sceneDesc = null;
		if (scenes.TryGetValue(sceneName, out sceneDesc))
		{
			List<FormType> releaseList = new List<FormType>();
			foreach (GuiForm form in forms.Values)
			{
				if (form.Scene != sceneDesc.Type)
				{
					continue;
				}
				form.Dispose();
				releaseList.Add(form.Type);
			}
			for (int i = 0; i < releaseList.Count; i++)
			{
				forms.Remove(releaseList[i]);
			}
			if (sceneDesc.Root != null)
			{
				GameObject.Destroy(sceneDesc.Root);
				sceneDesc.Root = null;
			}
		}
		scenes.Remove(sceneName);
	}
	
	/// <summary>
	/// Disposes every form, destroys every scene root and releases each bundle path recorded by
	/// LoadScene. The sprite, material, background and frame caches are left as they are.
	/// </summary>
	public void UnloadAll()
	{
		foreach (GuiForm form in forms.Values)
		{
			form.Dispose();
		}
		forms.Clear();
		foreach (SceneDesc sceneDesc in scenes.Values)
		{
			if (sceneDesc.Root != null)
			{
				GameObject.Destroy(sceneDesc.Root);
				sceneDesc.Root = null;
			}
		}
		if (resourceManager != null)
		{
			for (int i = 0; i < resources.Count; i++)
			{
				resourceManager.Unload(resources[i]);
			}
		}
		resources.Clear();
		scenes.Clear();
	}
	
	/// <summary>
	/// Returns null when the scene that builds this form type has not arrived or has been unloaded.
	/// </summary>
	public GuiForm Get(FormType type)
	{
		GuiForm guiForm = null;
		if (forms.TryGetValue(type, out guiForm))
		{
			return guiForm;
		}
		return null;
	}
	
	#endregion
	#endregion
	#region Π Π°Π±ΠΎΡΠ° Ρ ΡΠΎΡΠΌΠ°ΠΌΠΈ

	/// <summary>
	/// Returns a new clone at the origin with identity rotation, which the caller owns; the stored
	/// template stays inactive. Returns null for an unknown scene type or name.
	/// </summary>
	public GameObject GetFrame(GuiSceneType type, string name)
	{
		Dictionary<string, GameObject> frameList = null;
		if (frames.TryGetValue(type, out frameList))
		{
			GameObject front = null;
			if (frameList.TryGetValue(name, out front))
			{
				if (front != null)
				{
				GameObject go = GameObject.Instantiate(front, Vector3.zero, Quaternion.identity) as GameObject;
					if(go != null)
					{
					return go;
					}
				}
				else if (Logger != null)
				{
					Logger.Send("FormManager.GetFrame ~ Try to pass null into Instantiate()", ErrorLevel.error);
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Keyed by scene name, not by GuiSceneType.
	/// </summary>
	private Dictionary<string, SceneDesc> scenes = new Dictionary<string, SceneDesc>();
	private Dictionary<GuiSceneType, Dictionary<string, GameObject>> frames = new Dictionary<GuiSceneType, Dictionary<string, GameObject>>();
	/// <summary>
	/// Bundle paths requested by LoadScene, released only by UnloadAll.
	/// </summary>
	private List<string> resources = new List<string>();

	/// <summary>
	/// Walks the root's children, inactive ones included, for four kinds of name-reference
	/// component. Image and SpriteRenderer get a sprite and, if found, a material. A Toggle gets a
	/// new SpriteState with pressed, highlighted and disabled sprites, replacing the whole state. A
	/// SpriteAnimator gets each frame replaced by index, so the reference must hold at least as
	/// many animations and frames as the animator.
	/// </summary>
	private void LinkSprites(GameObject root)
	{
		ImageSpriteWeekReference[] referenceImages = root.GetComponentsInChildren<ImageSpriteWeekReference>(true);
		foreach (var item in referenceImages)
		{
			GameObject go = item.gameObject;
			Image btn = go.GetComponent<Image>();
			btn.sprite = GetButtonIcon(item.Sprite);
			Material material = GetMaterial(item.SpriteSheet);
			if(material != null)
			{
				btn.material = material;
			}
		}

        ToggleSpriteWeekReference[] referenceButtons = root.GetComponentsInChildren<ToggleSpriteWeekReference>(true);
		foreach (var item in referenceButtons)
		{
			GameObject go = item.gameObject;
			Toggle btn = go.GetComponent<Toggle>();
			SpriteState sprites = new SpriteState();
			sprites.pressedSprite = GetButtonIcon(item.pressedSprite);
			sprites.highlightedSprite = GetButtonIcon(item.highlightedSprite);
			sprites.disabledSprite = GetButtonIcon(item.disabledSprite);
			btn.spriteState = sprites;
		}

		SpriteRendererWeekReference[] referenceSprites = root.GetComponentsInChildren<SpriteRendererWeekReference>(true);
		foreach (var item in referenceSprites)
		{
			GameObject go = item.gameObject;
            SpriteRenderer image = go.GetComponent<SpriteRenderer>();
			image.sprite = this.GetItemIcon(item.Sprite);
			Material material = GetMaterial(item.SpriteSheet);
			if(material != null)
			{
				image.material = material;
			}
		}

		SpriteAnimatorWeekReference[] referenceAnimations = root.GetComponentsInChildren<SpriteAnimatorWeekReference>(true);
		foreach (var item in referenceAnimations)
		{
			GameObject go = item.gameObject;
			SpriteAnimator image = go.GetComponent<SpriteAnimator>();
			for (int i = 0; i < image.animations.Length; i++)
			{
				for (int j = 0; j < image.animations[i].frames.Length; j++)
				{
					image.animations[i].frames[j] = GetItemIcon(item.Animations[i].Frames[j]);
				}
			}
		}
	}
	
	/// <summary>
	/// Looked up by the name "Canvas" only while the cache is null, so a failed lookup is retried
	/// on the next call.
	/// </summary>
	private static GameObject GetCanvas()
	{
		if (Canvas == null)
		{
			Canvas = GameObject.Find("Canvas");
		}
		return Canvas;
	}

	/// <summary>
	/// worldPositionStays false keeps the root's local values, which are then reset to unit scale
	/// at the parent's origin. For a RectTransform, zero anchoredPosition and sizeDelta make it
	/// match its anchor rectangle. The method is virtual, so a derived manager can fit roots
	/// differently.
	/// </summary>
	protected virtual void UpdateSceneRoot(GameObject root)
	{
		if (root == null)
		{
			return;
		}

		GameObject canvas = GetCanvas();
		if (canvas != null)
		{
			root.transform.SetParent(canvas.transform, false);
			root.transform.localScale = Vector3.one;
			root.transform.localPosition = Vector3.zero;
			
			//Fitting
			if (root.transform is RectTransform)
			{
				(root.transform as RectTransform).anchoredPosition = Vector2.zero;
				(root.transform as RectTransform).sizeDelta = Vector2.zero;
			}
		}
	}
	
	/// <summary>
	/// Starts true so the first frame with a ready localization manager translates the whole
	/// Canvas.
	/// </summary>
	private bool isLocalizatorReiniting = true;
	
	/// <summary>
	/// The language code is saved to player data even when there is no localization manager to
	/// reinitialise.
	/// </summary>
	public void UpdateLocalization(int code)
    {
        if (localizationManager != null)
		{
		localizationManager.ReInit(code);
		
		isLocalizatorReiniting = true;
		}
		playerData.Language = code;
    }
	
	public override void Update()
	{
		base.Update();
		// A GetProgress() of 0.456 shows as 45, because the cast truncates.
		if (TotalLoadProgress != null)
		{
            loadingScreen.SetLoadingPercent((int)(100.0 * TotalLoadProgress.GetProgress()), true);
		}
		// Localization is applied on the first ready frame and again after each ReInit, walking
		// inactive children too, so hidden forms are translated before they appear; it waits while
		// Canvas is still null.
		if (isLocalizatorReiniting && localizationManager != null && localizationManager.Ready)
		{
			if (Canvas != null)
			{
				TextControl[] forms = Canvas.GetComponentsInChildren<TextControl> (true);
				for (int i = 0; i < forms.Length; i++)
				{
					forms [i].ApplyLocalization (localizationManager);
				}
				TextImageAligner[] aligners = Canvas.GetComponentsInChildren<TextImageAligner> (true);
				for (int i = 0; i < aligners.Length; i++)
				{
					aligners [i].Recalculate ();
				}
				isLocalizatorReiniting = false;
			}
		}
		
		// The Ready state needs no polling, so only the two waiting states have cases.
		switch (state)
		{
			case State.Loading:
			{
				// Progress reporting stops by nulling the root. The state becomes Ready before
				// ShowLobbyForms runs, and listeners on OnReadyLoading are told last, after the
				// lobby is on screen.
				if (IsReady("GuiLobby") && AreLobbyItemsReady())
				{
					TotalLoadProgress = null;
					
					state = State.Ready;
					ShowLobbyForms();

					if(playerData.LoginNew)
					{
						gameAnalytics.TutorialEventSend(TutorialAnalyticsParams.ShowLevelsMap);
					}

					if (OnReadyLoading != null)
					{
						OnReadyLoading(this, EventArgs.Empty);
					}
				}
				break;
			}
			case State.WaitLevelManager:
			{
				// Both the level manager and the loading-screen click are polled each frame. The
				// location forms appear only on the frame both are true.
				if (levelManager.Ready)
				{
                    if(loadingScreen.WaitClick()) {
						state = State.Ready;


						ShowLocationForms(levelManager.GetPets(), levelManager.GetBosses(), levelManager.GetExplosionEffect());
                    }
				}
				break;
			}
		}
		// Escape calls OnBackButton on the form that openedForms.Peek returns when given
		// LobbyTopForm. If Get has no form for that type, nothing happens.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			FormType result = openedForms.Peek(FormType.LobbyTopForm);
            GuiForm guiForm = Get(result);
			if (guiForm != null)
			{
				guiForm.OnBackButton();
			}
		}
	}

	public FormType GetUpperForm(FormType[] ignors)
	{
		return openedForms.Peek(ignors);
	}

	/// <summary>
	/// Returns "DefaultText" when the peeked type has no built form.
	/// </summary>
	public string GetNameUpperForm(params FormType[] ignors)
	{
		string ret = "DefaultText";
		FormType result = openedForms.Peek(ignors);
		GuiForm guiForm = Get(result);
		if (guiForm != null)
		{
			ret = guiForm.PrefabName;
		}

		return ret;
	}
	#endregion


	public LobbyMusicSourceController MusicController {
		get {
			return this.soundManager.MusicSourceController;
		}
	}

	#region SoundCotroller

	/// <summary>
	/// These sound calls do nothing until a scene with a SoundRoot has registered a controller.
	/// </summary>
	public void PlaySound(string name)
	{
		if(this.soundManager.SoundSourceController != null)
		{
			this.soundManager.SoundSourceController.PlaySound(name);
		}
	}
	
	public void PlaySound(AudioSource audioSource, string name)
	{
		if(this.soundManager.SoundSourceController != null)
		{
			this.soundManager.SoundSourceController.PlaySound(audioSource, name);
		}
	}
	
	public void StopSound()
	{
		if(this.soundManager.SoundSourceController != null)
		{
			this.soundManager.SoundSourceController.StopSound();
		}
	}
	
	public void StopSound(AudioSource audioSource)
	{
		if(this.soundManager.SoundSourceController != null)
		{
			this.soundManager.SoundSourceController.StopSound(audioSource);
		}
	}
	#endregion


	#region Π Π°Π±ΠΎΡΠ° ΠΌΠ΅ΠΆΠ΄Ρ ΡΠΎΡΠΌΠ°ΠΌΠΈ (ΠΎΡΠΊΡΡΡΡΠΌΠΈ Π·Π°ΠΊΡΡΡΡΠΌΠΈ)

	/// <summary>
	/// Marks the player as out of a level and shows the level map and top bar, then any starting
	/// tutorial. The discount form is offered only while isPlay is false, so at first launch but
	/// not after a finished level, until the rate form clears the flag.
	/// </summary>
	public void ShowLobbyForms()
	{
		if (playerData != null)
		{
			playerData.InGame = false;
		}
		
		ShowForm(FormType.LobbySelectLevelForm);
		ShowForm(FormType.LobbyTopForm);
		ShowTutorial();

		if(!isPlay)
		{
			ShowDiscountForm();
		}

		loadingScreen.Hide();
		
		if (Logger != null)
		{
			Logger.Send("isLobbyFormShown = true");
		}
	}
	
	/// <summary>
	/// Entity data is handed to LocationForm before it is shown. Level goals appear only when no
	/// tutorial starts on this level, so the tutorial form is not covered.
	/// </summary>
	public void ShowLocationForms(List<Entity> pets, List<Entity> bosses, Entity effect)
	{
		if (playerData != null)
		{
			playerData.InGame = true;
		}
		
		LocationForm form = Get(FormType.Location) as LocationForm;
		if (form != null)
		{
			form.SetEntitiesData(pets, bosses, effect);
		}
		
		ShowForm(FormType.Location);

		if(tutorialManager == null || tutorialManager.GetStartStateByLevel() == TutorialState.None)
		{
			ShowForm(FormType.LevelGoalsForm);
		}

		ShowTutorial();

		loadingScreen.Hide();
	}
	
	/// <summary>
	/// Show and the show animation run on every call, even for a form already open. The stack holds
	/// each type once. An unbuilt type is ignored.
	/// </summary>
	public void ShowForm(FormType formType)
	{
		GuiForm form = Get(formType);
		if (form != null)
		{
			form.Show();
			form.PlayShowAnimation();
			if (!openedForms.Contains(formType))
			{
				openedForms.Push(formType);
			}
		}
	}
	
	public void HideForm(FormType formType)
	{
		GuiForm form = Get(formType);
		if (form != null)
		{
			form.ResetShowAnimation();
			form.Hide();
			openedForms.Remove(formType);
		}
	}
	
	/// <summary>
	/// Pops and hides each open form in reverse opening order. A popped type with no built form is
	/// simply dropped.
	/// </summary>
	public void HideAllForms()
	{
		GuiForm form = null;
		while (openedForms.Count > 0)
		{
			form = Get(openedForms.Pop());
			if (form != null)
			{
				form.ResetShowAnimation();
				form.Hide();
			}
		}
		openedForms.Clear();
	}
	#endregion
	#region ΠΠ΅ΡΠ΅Ρ Π΄Π° Π² Π»ΠΎΠΊΠ°ΠΈΠ·Π°ΡΠΈΡ, Π² Π»ΠΎΠ±Π±ΠΈ, ΠΌΠ΅ΠΆΠ΄Ρ ΡΡΠΎΠ²Π½ΡΠΌΠΈ

	/// <summary>
	/// The loading screen shown here is hidden again by ShowLobbyForms once the lobby forms are up.
	/// </summary>
	public void LoadLobby()
	{
		levelManager.FreeAllEntities();
		loadingScreen.Show();
		
		HideAllForms();
		
		ShowLobbyForms();
	}
	
	/// <summary>
	/// ShowMiniGame hides the lobby forms that LoadLobby has just opened, leaving only the minigame
	/// and the top bar.
	/// </summary>
	public void LoadLobbyMimiGame()
	{
		LoadLobby();
		ShowMiniGame();
	}

	public void ShowMiniGame()
	{
		HideAllForms();
		ShowForm(FormType.MinigameForm);
		ShowForm(FormType.LobbyTopForm);
	}
		
	/// <summary>
	/// Only starts the level load. Update finishes the change once the level manager is ready and
	/// the loading screen reports a click.
	/// </summary>
	public void LoadLocation(string levelName)
	{
		loadingScreen.Show();
		HideAllForms();
		
		this.levelManager.Load(levelName, this.match3Manager.boardData.Bosses, this.playerData.GetActivePets());
		
		state = State.WaitLevelManager;
		isPlay = true;
	}
	
	/// <summary>
	/// Only the most recently opened form is told about focus changes.
	/// </summary>
	public override void OnFocus(bool focus)
	{
		if (openedForms.Count == 0)
		{
			return;
		}
		FormType form = openedForms.Peek();
		GuiForm guiForm = Get(form);
		if (guiForm != null)
		{
			guiForm.OnFocus(focus);
		}
	}

	#endregion 
	
	#region Π Π°Π±ΠΎΡΠ° Ρ ΡΡΠΎΠ²Π½ΡΠΌΠΈ


	/// <summary>
	/// A restart frees entities and rebuilds the board for LevelId + 1 before loading. Otherwise
	/// the current board is used. Either way the location name is "match3background_" followed by
	/// the board's Setting, so a Setting of 3 loads "match3background_3".
	/// </summary>
	public void StartLevel(bool restart)
	{
		MusicController.StopAll();

		if (restart)
		{
			levelManager.FreeAllEntities();
			HideAllForms();
			
			this.match3Manager.boardData.SetBoardData(LevelId + 1, this.playerData);
			
			LoadLocation("match3background_" + this.match3Manager.boardData.Setting);
		}
		else if (match3Manager != null && match3Manager.boardData != null)
		{
			LoadLocation("match3background_" + this.match3Manager.boardData.Setting);

			if (match3Manager.boardData.Level == 1)
			{
				gameAnalytics.TutorialEventSend(TutorialAnalyticsParams.TryStartLevel_1);
			}
		}
	}
	
	/// <summary>
	/// The data is set before the form is shown; if the form has not been built, neither happens.
	/// The Show methods below follow the same pattern.
	/// </summary>
	public void ShowBirdUpgrade(PetData data, bool asNew)
	{
		BirdUpgradeForm form = Get(FormType.BirdUpgradeForm) as BirdUpgradeForm;
		if (form != null)
		{
			form.SetData(data, asNew);
			ShowForm(FormType.BirdUpgradeForm);
		}
	}

	public void ShowBirdInfo(PetData data)
	{
		BirdInfoForm form = Get(FormType.BirdInfoForm) as BirdInfoForm;
		if(form != null)
		{
			form.SetData(data);
			ShowForm(FormType.BirdInfoForm);
		}
	}

	public void ShowJackpotForm(Sprite sprite, string text, Color effectColor)
	{
		JackpotForm form = Get(FormType.JackpotForm) as JackpotForm;
		if (form != null)
		{
			form.SetData(sprite, text, effectColor);
			ShowForm(FormType.JackpotForm);
		}
	}
	
	public void ShowEndMoveForm()
	{
		this.ShowForm(FormType.EndMoveForm);
	}

	/// <summary>
	/// Difficulty moves one step toward the result and stays within 0 to 10: a win at 10 stays 10,
	/// a loss at 0 stays 0. For levels 1 to 5 the tutorial event is EndLevel1 plus the offset, so
	/// level 3 sends EndLevel1 + 2. Levels 6 and 7 have their own events, and other levels send
	/// none.
	/// </summary>
	public void FinishLevel(bool isWin, int levelId, int fallenMoves, int holdenMoves, int additionalMoves, DateTime startLevelTime)
	{
		this.levelManager.ShowMap();
		
		HideAllForms();
		
		ShowForm(FormType.ResultLevelForm);
		ShowForm(FormType.LobbyTopForm);
		
		ResultLevelForm form = Get(FormType.ResultLevelForm) as ResultLevelForm;
		if (form != null)
		{
			form.ShowResultLevel(isWin, this.levelManager.GetPets(), levelId, fallenMoves, holdenMoves, additionalMoves, startLevelTime);
		}

		if(isWin)
        {
            if(this.playerData.GameDifficult < 10)
            {
                this.playerData.GameDifficult++;
            }
        }
        else
        {
            if(this.playerData.GameDifficult > 0)
			{
				this.playerData.GameDifficult--;
			}
		}

		if(levelId >= 1 && levelId < 6)
		{
			gameAnalytics.TutorialEventSend(TutorialAnalyticsParams.EndLevel1 + (levelId - 1));
		}
		else if(levelId == 6)
		{
			gameAnalytics.TutorialEventSend(TutorialAnalyticsParams.EndLevel6);
		}
		else if(levelId == 7)
		{
			gameAnalytics.TutorialEventSend(TutorialAnalyticsParams.EndLevel7);
		}
	}

	public void ShowFriendInfoForm(FriendData data, Vector3 pos)
	{
		FriendInfoForm form = Get(FormType.FriendFormInfo) as FriendInfoForm;
		if(form != null)
		{
			form.SetData(data, pos);
			ShowForm(FormType.FriendFormInfo);
		}
	}
	
	/// <summary>
	/// The count goes to LocationForm with true as its second argument; nothing happens if that
	/// form is not built.
	/// </summary>
	public void SetMove(int moveCount)
	{
		LocationForm form = Get(FormType.Location) as LocationForm;
		if (form != null)
		{
			form.SetMovesCount(moveCount, true);
		}
	}

	/// <summary>
	/// Leaving the level is handed to LocationForm.GoToLobby.
	/// </summary>
	public void NoAdditionalMoves()
	{
		LocationForm form = Get(FormType.Location) as LocationForm;
		if (form != null)
		{
			form.GoToLobby();
		}
	}

	public void ShowNotEnoughForm(PetData data)
	{
		NotEnoughForm form = Get(FormType.NotEnoughForm) as NotEnoughForm;
		if (form != null)
		{
			form.SetData(data);
			ShowForm(FormType.NotEnoughForm);
		}
	}

	/// <summary>
	/// Unlike the other Show helpers, the form is shown first and its data set afterwards.
	/// </summary>
	public void ShowAbilityBuyForm()
	{
		this.ShowForm(FormType.BuyDiamondForm);

		BuyDiamondForm form = Get(FormType.BuyDiamondForm) as BuyDiamondForm;
		if(form != null)
		{
			form.SetData();
		}
	}

	public void UpPetLevel()
	{
		BirdUpgradeForm form = Get(FormType.BirdUpgradeForm) as BirdUpgradeForm;
		if(form != null)
		{
			form.UpgradePet();
		}
	}

	/// <summary>
	/// Compares with the plain top of the stack, with no type skipped.
	/// </summary>
	public bool IsFormOnTop(FormType formType)
	{
		FormType form = openedForms.Peek();
		return form == formType;
	}

	#endregion

	#region Π ΠΎΠ»ΠΈΠΊ Ρ ΡΡΠΎΠ²Π½ΡΠΌΠΈ

	/// <summary>
	/// Nothing is shown when the tutorial manager is absent or reports TutorialState.None for the
	/// level.
	/// </summary>
	private void ShowTutorial()
	{
		if(this.tutorialManager == null)
		{
			return;
		}

		TutorialState state = tutorialManager.GetStartStateByLevel();
		if(state == TutorialState.None)
		{
			return;
		}
		this.ShowForm(FormType.TutorialForm);
		
		TutorialForm form = Get(FormType.TutorialForm) as TutorialForm;
		if( form != null)
		{
			form.SetState(state);
		}
	}

	/// <summary>
	/// Hands the tutorial manager's current state to the given form; an unbuilt form is skipped.
	/// </summary>
	public void ActivateTutorialOnForm(FormType formType)
	{
		GuiForm form = Get(formType);
		if(form != null)
		{
			form.ActivateTutorial(tutorialManager.GetCurrentState());
		}
	}

	/// <summary>
	/// Passes the board data to the block-level form before showing it.
	/// </summary>
	public void ShowBlockLevelForm(BoardData boardData)
	{
		var unlockLevelForm = Get(FormType.BlockLevelForm) as BlockLevelForm;
		unlockLevelForm.SetData(boardData);
		this.ShowForm(FormType.BlockLevelForm);
	}
	#endregion

	#region Π§Π΅ΡΠ°

	/// <summary>
	/// Runs only while the Facebook SDK reports a login. Text and image come from message template
	/// 1. The JSON string is built only to be parsed back by ParseInvite, so only its inviteText
	/// value reaches FB.AppRequest, with a list holding "app_non_users".
	/// </summary>
	public void SendAllFriendsInvite()
	{
		if (FB.IsLoggedIn)
		{
			int eventId = 1;


			string eventText = string.Empty;
			string eventImage = string.Empty;
			if(this.localizationManager != null)
			{
				eventText = this.localizationManager.MessageTemplatesStorage.getEventText((uint)eventId);
				eventImage = this.localizationManager.MessageTemplatesStorage.getEventImage((uint)eventId);
			}

			string newParams = string.Format("\"inviteId\":\"{0}\",\"inviteText\":\"{1}\",{2}\"inviteImage\":\"{3}\"", "all", eventText, "\"inviteParams\":\"{0}\"," ,eventImage);

			string newTo = ParseInvite("{" + newParams + "}");

			List<object>friends = new List<object>() { "app_non_users" };
			FB.AppRequest(newTo, null, null, friends, null, null, "", "", null);
		}
		else
		{
			Logger.Send("You're logged out");
		}
	}
	/// <summary>
	/// Returns the inviteText value as a string, or an empty string if the key is missing.
	/// </summary>
	protected string ParseInvite(string json)
	{
		object res = JSON.JsonDecode(json);
		Hashtable data = res as Hashtable;
		if (data.ContainsKey("inviteText"))
		{
			object getNewTitle = data ["inviteText"];
			return getNewTitle.ToString();
		}
		return string.Empty;
	}

	#endregion

	#region Π Π°Π±ΠΎΡΠ° Ρ ΠΎΡΠ΅Π½ΠΊΠΎΠΉ
	
	/// <summary>
	/// RateAppShowTime is set to today first, and the daily flag resets once today reaches
	/// RateAppNextDay. If the form is shown on day D, the next day is set to D+1, so a second call
	/// on D fails that check and a call on D+1 passes. Showing also clears isPlay, so one more
	/// level must start before the next prompt.
	/// </summary>
	public void ShowRateAppForm()
	{
		playerData.RateAppShowTime = DateTime.Today;
		if (playerData.RateAppShowTime >= playerData.RateAppNextDay)
		{
			playerData.IsShowToday = false;
		}

		if (playerData.RateAppShowCount <= MAX_SHOW_COUNT && 
            !playerData.IsShowToday && 
            playerData.RateAppShowTime >= playerData.RateAppNextDay && 
			playerData.CurrentLevel >= START_SHOW_LEVEL &&
		    isPlay)
		{
			this.ShowForm(FormType.RateAppForm);
			playerData.IsShowToday = true;
			playerData.RateAppShowTime = DateTime.Today;
			playerData.RateAppNextDay = playerData.RateAppShowTime.AddDays(1);
			isPlay = false;
		}
		else
		{
			Logger.Send("Don't show rate app form");
		}
	}
	#endregion

	#region Roulette

	/// <summary>
	/// Returns the timeout it was given, after passing it to LobbySelectLevelForm when that form
	/// exists.
	/// </summary>
	public int GetRouletteTimeout(int timeout)
	{
        var form = this.Get(FormType.LobbySelectLevelForm) as LobbySelectLevelForm;
        if(form != null)
        {
			form.GetRouletteTimeout(timeout);
        }
        return timeout;
	}

	#endregion Roulette

	/// <summary>
	/// Shown only when the discount image URL and title are not both empty and no tutorial step is
	/// active.
	/// </summary>
	private void ShowDiscountForm()
	{
		var discountForm = Get(FormType.DiscountForm) as DiscountForm;
		if(discountForm != null && !String.IsNullOrEmpty(this.inApp.DiscountUrlImage + this.inApp.DiscountTitleTetxt) && this.tutorialManager.GetCurrentState() == TutorialState.None)
		{
			discountForm.SetData(this.inApp.DiscountUrlImage, this.inApp.DiscountTitleTetxt);
			this.ShowForm(discountForm.Type);
		}
	}

	/// <summary>
	/// Shown only when DailyBonusForm.HasBonus agrees for the given fromTutorial flag.
	/// </summary>
	public void ShowDailyBonusForm(Boolean fromTutorial = false)
    {
        var bonusForm = this.Get(FormType.DailyBonusForm) as DailyBonusForm;
        if (bonusForm != null && bonusForm.HasBonus(fromTutorial))
        {
			this.ShowForm(bonusForm.Type);
        }

    }

	#region MessageBox

	public delegate void MessageBoxAcceptHandler();
	public delegate void MessageBoxCancelHandler();
	/// <summary>
	/// Stores the handlers for this box, replacing any pair still pending from an earlier box.
	/// </summary>
	public void ShowMessageBox(MessageBoxType type, string text, string buttonOkText, string buttonCancelText, MessageBoxAcceptHandler accept, MessageBoxCancelHandler cancel)
	{
        MessageBox messageBox = Get(FormType.MessageBox) as MessageBox;
		if (messageBox != null)
		{
			OnAccept = accept;
			OnCancel = cancel;
			messageBox.SetData(type, text, buttonOkText, buttonCancelText);
			ShowForm(FormType.MessageBox);
		}
	}

	private MessageBoxAcceptHandler OnAccept;
	private MessageBoxCancelHandler OnCancel;
	/// <summary>
	/// Only the accept handler runs; the stored cancel handler is dropped without being called.
	/// </summary>
	public void MessageBoxAccept()
	{
		MessageBoxAcceptHandler accept = OnAccept;
		// The box hides and the handlers are cleared before the handler runs, so a handler that
		// opens a new message box keeps its callbacks.
		HideForm(FormType.MessageBox);
		OnAccept = null;
		OnCancel = null;
		if (accept != null)
		{
			accept();
		}
	}
	
	/// <summary>
	/// Mirrors MessageBoxAccept: the cancel handler runs after the box is hidden and both stored
	/// handlers are cleared.
	/// </summary>
	public void MessageBoxCancel()
	{
		MessageBoxCancelHandler cancel = OnCancel;
		HideForm(FormType.MessageBox);
		OnAccept = null;
		OnCancel = null;
		if (cancel != null)
		{
			cancel();
		}
	}
	#endregion
}
