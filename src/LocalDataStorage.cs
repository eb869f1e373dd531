/*
 * Loads, keeps and saves the player's Login record and the game's static data, then keeps that
 * Login in step with the server and Facebook. Read takes the Login from PlayerPrefs, from a user
 * data file that it moves into PlayerPrefs, or from a bundled new-user file. It then loads pet
 * prototypes, level lines, lotto rewards, common game data and tutorial settings one after
 * another, each step started only by the previous one's success, and raises ReadComplete at the
 * end. GetPlayerPersistentData needs that chain finished, and AttachServer, the Facebook handlers
 * and the command handlers need the PlayerPersistentData it creates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

internal class LocalDataStorage {
    /// <summary>
    /// PlayerPrefs key under which the serialized Login is kept; its presence makes Read skip the
    /// user data file.
    /// </summary>
    private const string _PLAYER_PREFS_SECTION = "player_prefs_sec";
    /// <summary>
    /// Raw text of each level keyed by level id, one line of the levels data per entry, filled by
    /// onLevelsDataReady.
    /// </summary>
    private Dictionary<int, string> levelData = new Dictionary<int, string>();

    /// <summary>
    /// Типы алгоритмов работы с синхронизацией транспорта.
    /// </summary>
    private enum TransportWorkMode {
        /// <summary>
        /// Неопределенный тип алгоритма.
        /// </summary>
        None,

        /// <summary>
        /// Синхронизация данных.
        /// </summary>
        Synchronization,

        /// <summary>
        /// Ребайндинг транспорта при логине.
        /// </summary>
        RemapLogin,

        /// <summary>
        /// Аналогично Synchronization, но после следует RemapLogin.
        /// </summary>
        SynchronizationThenRemap
    }
    
    public event EventHandler ReadComplete;
    public event EventHandler WriteComplete;
    /// <summary>
    /// Chosen by getTransportModeAndUID and switched to RemapLogin by onSyncronize;
    /// transportOnAuthReady reads it to decide which commands to send.
    /// </summary>
    private TransportWorkMode transportWorkMode;
    
    private IPathBuilder pathBuilder;
    private IResourceManager resourceManager;
    private ILogger logger;
    private GameObject root;
    private ClientTransportManager transport;
    private AppConfig cfg;
    private FacebookSocialNetwork facebook;
    private XmlNodeCollection lottoRewardData;    
    private XmlNodeCollection tutorialSettingsData;
    private FriendData selfFriendData;
    private PetPrototypesServerCollection petPrototypesData {get;set;}

    public Login Login {get;private set;}
    public ExRateInfos ExRateInfos {get;private set;}
    public DailyBonuses DailyBonuses {get;private set;}

    

    private bool loginNew;
    private PlayerPersistentData playerInstance;
    private LottoLogic lottoLogicInstance;

    public LocalDataStorage(IPathBuilder pathBuilder, AppConfig cfg, IResourceManager resourceManager,ILogger logger, GameObject root, ClientTransportManager transport, FacebookSocialNetwork facebook) {
        this.pathBuilder = pathBuilder;
        this.resourceManager = resourceManager;
        this.logger = logger;
        this.root = root;
        this.cfg = cfg;
        this.transport = transport;
        this.facebook = facebook;

        facebook.OnLogin += facebook_OnLogin;
        facebook.OnFriendsRecive += facebook_OnFriendsRecive;

        Login = null;
    }
    
    /// <summary>
    /// Returns the whole raw line stored for the level; an id that no line carried throws
    /// KeyNotFoundException.
    /// </summary>
    public string GetLevelDataById(int levelId) {
        return levelData[levelId];
    }
    
    /// <summary>
    /// Creates the PlayerPersistentData component on root once and returns that same instance
    /// afterwards. Login must be loaded, and petPrototypesData is dereferenced here, so this
    /// belongs after ReadComplete.
    /// </summary>
    public PlayerPersistentData GetPlayerPersistentData() {
        if (Login == null) {
            throw new Exception("No login data !!!");
        }
        
        if (playerInstance == null) {
            playerInstance = root.AddComponent<PlayerPersistentData>();
            playerInstance.Init(Login, this, petPrototypesData.defaultDamages, petPrototypesData, transport, loginNew);
        }
        
        return playerInstance;
    }

    /// <summary>
    /// GetPlayerPersistentData must have run first; the LottoLogic is built once from the player,
    /// the pet prototypes and the lotto reward XML.
    /// </summary>
    public LottoLogic GetLottoLogic() {
        if (playerInstance == null) {
            throw new Exception("No PlayerPersistentData !!!");
        }

        if (lottoLogicInstance == null) {
            lottoLogicInstance = new LottoLogic(playerInstance, petPrototypesData, this, lottoRewardData);
        }

        return lottoLogicInstance;
    }

    /// <summary>
    /// Filled only once the tutorial settings step of Read succeeded; before that this throws.
    /// </summary>
    public XmlNodeCollection GetTutorialSettings() {
        if (tutorialSettingsData == null) {
            throw new System.Exception("No Tutorial Settings !!!");
        }

        return tutorialSettingsData;
    }

    /// <summary>
    /// PlayerPrefs wins over the file, and once the file has been copied the key exists, so later
    /// runs no longer read the file. Errors are logged here, not thrown.
    /// </summary>
    public void Read() {
        byte[] data = null;

        try {
            if (havePlayerPrefsData()) {
                data = loadPlayerPrefs();
                logger.Send("Read user info from PlayerPrefs");
            }
            else if (File.Exists(pathBuilder.GetUserData())) {
                data = File.ReadAllBytes(pathBuilder.GetUserData());
                // The file bytes pass through Utils.Encrypt before they are treated as UTF-8 JSON
                // and stored like data coming from PlayerPrefs.
                data = Utils.Encrypt(data);
                logger.Send("Read user info from - " + pathBuilder.GetUserData() + " prepare to reSave to PlayerPrefs");                
                savePlayerPrefs(data);
                logger.Send("Replaced data to PlayerPrefs");
            }

            if (data != null) {
                deserializeLogin(data);
                // Starts the chain of static data loads; it runs here only when a stored Login was
                // found, otherwise newUserDataOnReady starts it.
                readPetPrototypes();
            }
        }
        catch (System.Exception ex) {
            logger.Send("Error reading userData", ex.ToString(), ErrorLevel.error);
        }

        // если данных нет то читаем с папки инсталяции
        if (Login == null) {
            // Also reached after a caught parse error, since Login is assigned only when the JSON
            // parse returns; an exception raised after that, such as in readPetPrototypes, leaves
            // Login set and skips this fallback.
            bool needCache = true;
            IResource res = resourceManager.GetRawResource(pathBuilder.GetNewUserData(), needCache);
            res.OnReady += newUserDataOnReady;
            res.OnError += newUserDataOnError;
            res.Load();
        }
    }

    private bool havePlayerPrefsData() {
        return PlayerPrefs.HasKey(_PLAYER_PREFS_SECTION);
    }

    /// <summary>
    /// Stores the data as a string through Utils.DecryptBase64; loadPlayerPrefs must turn that
    /// string back into the same bytes with Utils.EncryptBase64, because Read and Write rely on
    /// this round trip to get the UTF-8 JSON again.
    /// </summary>
    private void savePlayerPrefs(byte[] data) {
        string rawData = Utils.DecryptBase64(data);
        PlayerPrefs.SetString(_PLAYER_PREFS_SECTION, rawData);
        PlayerPrefs.Save();
        logger.Send("Saved data to PlayerPrefs");
    }

    private byte[] loadPlayerPrefs() {
        string rawData = PlayerPrefs.GetString(_PLAYER_PREFS_SECTION);
        byte[] data = Utils.EncryptBase64(rawData);
        logger.Send("Loaded data from PlayerPrefs");
        return data;
    }

    /// <summary>
    /// Both handlers are removed on either outcome, so each resource reports to this storage once;
    /// after this error Login stays null and no further loads start.
    /// </summary>
    private void newUserDataOnError(object sender, EventArgs e) {
        RawDataResource resource = sender as RawDataResource;

        resource.OnReady -= newUserDataOnReady;
        resource.OnError -= newUserDataOnError;

        logger.Send("Error downloading locla info", "file url - " + resource.Url, ErrorLevel.error);
    }

    /// <summary>
    /// The raw bytes are saved before localuid and language are set, so the stored copy only gains
    /// them when Write next runs.
    /// </summary>
    private void newUserDataOnReady(object sender, EventArgs e) {
        RawDataResource resource = sender as RawDataResource;

        resource.OnReady -= newUserDataOnReady;
        resource.OnError -= newUserDataOnError;

        try {
            savePlayerPrefs(resource.Bytes);
            deserializeLogin(resource.Bytes);
            if (ISystemHelper.Instance != null) {
                Login.language = ISystemHelper.Instance.GetLanguageCode();
            } else
                Login.language = cfg.DefaultLanguage;

            readPetPrototypes();
        }
        catch (System.Exception ex) {
            logger.Send("Error serelizeLogin, ex - ", ex.ToString(), ErrorLevel.error);
        }
    }

    /// <summary>
    /// A Login without localuid counts as a new user: it gets the device's unique identifier and
    /// loginNew becomes true, which GetPlayerPersistentData passes to the player. JSON that parses
    /// to null makes the localuid check throw, which the callers catch and log.
    /// </summary>
    private void deserializeLogin(byte[] data) {
        string rawData = Encoding.UTF8.GetString(data);
        Login = JsonConvert.DeserializeObject<Login>(rawData);

        if (string.IsNullOrEmpty(Login.localuid)) {
            Login.localuid = SystemInfo.deviceUniqueIdentifier;
            loginNew = true;            
            logger.Send("New user Login.localuid - " + Login.localuid);
        }else
            loginNew = false;

        logger.Send("deserializeLogin - " + rawData);
    }

    /// <summary>
    /// Serializes the whole Login as UTF-8 JSON into PlayerPrefs; exceptions thrown by
    /// WriteComplete handlers are logged and swallowed, while a failure in savePlayerPrefs reaches
    /// the caller.
    /// </summary>
    public void Write() {
        string rawData = JsonConvert.SerializeObject(Login);
        byte[] data = System.Text.Encoding.UTF8.GetBytes(rawData);

        savePlayerPrefs(data);

        try {
            if (WriteComplete != null)
                WriteComplete(this, EventArgs.Empty);
        }
        catch (Exception e) {
            logger.Send("LocalStorage Exception in WriteCompleteHandler", e.ToString(), ErrorLevel.exception);
        }
    }

    /// <summary>
    /// Every load step below follows one pattern: request a cached resource, and on success parse
    /// it and start the next step; a failure only logs and ends the chain, so ReadComplete is then
    /// not raised.
    /// </summary>
    private void readPetPrototypes() {
        bool needCache = true;
        IResource res = resourceManager.GetRawResource(pathBuilder.GetPetPrototypes(), needCache);
        res.OnReady += onPetPrototypesReady;
        res.OnError += onPetPrototypesError;
        res.Load();
    }

    private void onPetPrototypesReady(object sender, EventArgs e) {
        RawDataResource res = sender as RawDataResource;
        res.OnReady -= onPetPrototypesReady;
        res.OnError -= onPetPrototypesError;

        try {
            string rawData = Encoding.UTF8.GetString(res.Bytes);
            petPrototypesData = JsonConvert.DeserializeObject<PetPrototypesServerCollection>(rawData);
            readLevelsData();
        }
        catch (Exception ex) {
            logger.Send("Error parsing pets.json", ex.ToString(), ErrorLevel.error);
        }
    }

    private void onPetPrototypesError(object sender, EventArgs e) {
        logger.Send("Error downloading pet prototypes", ErrorLevel.error);

        RawDataResource res = sender as RawDataResource;
        res.OnReady -= onPetPrototypesReady;
        res.OnError -= onPetPrototypesError;
    }

    private void readLevelsData() {
        bool needCache = true;
        IResource res = resourceManager.GetRawResource(pathBuilder.GetLevelsData(), needCache);
        res.OnReady += onLevelsDataReady;
        res.OnError += onLevelsDataError;
        res.Load();
    }

    private void onLevelsDataReady(object sender, EventArgs e) {
        RawDataResource res = sender as RawDataResource;
        res.OnReady -= onLevelsDataReady;
        res.OnError -= onLevelsDataError;

        try {
            string rawData = Encoding.UTF8.GetString(res.Bytes);
            
            using (StringReader reader = new StringReader(rawData)) {
                string line;
                while ((line = reader.ReadLine()) != null) {
                    // Each line is one level record and its id is the text between "level": and
                    // the next comma: in {"level":12,...} the key starts at index 1, start is 9
                    // and the substring is 12. A later line with the same id replaces an earlier
                    // one.
                    int levelStart = line.IndexOf("\"level\":");
                    int levelEnd = line.IndexOf(",", levelStart);
                    int start = levelStart + 8;
                    string resultStr = line.Substring(start, levelEnd - start);
                    // int.Parse accepts surrounding spaces, so "level": 12 also works; a line
                    // without the key, such as an empty line, makes IndexOf throw because
                    // levelStart is -1, and the step is logged as a parse error with no further
                    // loads.
                    int resultId = int.Parse(resultStr);
                    levelData[resultId] = line;
                }
            }
            readLottoRewards();
        }
        catch (Exception ex) {
            logger.Send("Error parsing levelData", ex.ToString(), ErrorLevel.error);
        }
    }

    private void onLevelsDataError(object sender, EventArgs e) {
        logger.Send("Error downloading level info", ErrorLevel.error);

        RawDataResource res = sender as RawDataResource;
        res.OnReady -= onLevelsDataReady;
        res.OnError -= onLevelsDataError;
    }

    private void readLottoRewards() {
        bool needCache = true;
        IResource res = resourceManager.GetStreamXml(pathBuilder.GetLottoRewards(), needCache);
        res.OnReady += onLottoRewardsReady;
        res.OnError += onLottoRewardError;
        res.Load();
    }

    private void onLottoRewardsReady(object sender, EventArgs e) {
        IResource res = sender as IResource;
        res.OnReady -= onLottoRewardsReady;
        res.OnError -= onLottoRewardError;

        try {
            var xml = res.Xml;
            lottoRewardData = new XmlNodeCollection(xml["LottoRewards"]);
            readGameCommonData();
        }
        catch (Exception ex) {
            logger.Send("Error parsing lotto.xml", ex.ToString(), ErrorLevel.error);
        }
    }

    private void onLottoRewardError(object sender, EventArgs e) {
        logger.Send("Error downloading lotto rewards", ErrorLevel.error);

        IResource res = sender as IResource;
        res.OnReady -= onLottoRewardsReady;
        res.OnError -= onLottoRewardError;
    }

    private void readGameCommonData() {
        bool needCache = true;
        IResource res = resourceManager.GetStreamXml(pathBuilder.GetGameCommonData(), needCache);
        res.OnReady += onGameCommonDataReady;
        res.OnError += onGameCommonDataError;
        res.Load();
    }

    /// <summary>
    /// Parsing here runs outside any try, so an exception from the XML reaches whoever raised
    /// OnReady and the chain stops before tutorial settings.
    /// </summary>
    private void onGameCommonDataReady(object sender, EventArgs e) {
        IResource res = sender as IResource;
        res.OnReady -= onGameCommonDataReady;
        res.OnError -= onGameCommonDataError;

        var xml = res.Xml;
        var gameInfoData = new XmlNodeCollection(xml["BowGameInfo"]);

        // Only DailyBonuses and ExRates are kept; StartBonus and unknown children are skipped, and
        // a missing child leaves its property null.
        foreach (INameValueCollection value in gameInfoData.GetChilds()) {
            switch (value.Name) {
                case "StartBonus": {
                    break;
                }
                case "DailyBonuses": {
                    DailyBonuses = new DailyBonuses(value);
                    break;
                }
                case "ExRates": {
                    ExRateInfos = new ExRateInfos(value);
                    break;
                }
            }
        }

        readTutorialSettings();
    }

    private void onGameCommonDataError(object sender, EventArgs e) {
        logger.Send("Error downloading GameCommonData", ErrorLevel.error);

        IResource res = sender as IResource;
        res.OnReady -= onGameCommonDataReady;
        res.OnError -= onGameCommonDataError;
    }

    private void readTutorialSettings() {
        bool needCache = true;
        IResource res = resourceManager.GetStreamXml(pathBuilder.GetTutorialSettings(), needCache);
        res.OnReady += onTutorialSettingsReady;
        res.OnError += onTutorialSettingsError;
        res.Load();
    }

    private void onTutorialSettingsReady(object sender, EventArgs e) {
        IResource res = sender as IResource;
        res.OnReady -= onTutorialSettingsReady;
        res.OnError -= onTutorialSettingsError;

        try {
            var xml = res.Xml;
            // ReadComplete is raised inside this try, so an exception from any of its handlers is
            // logged as a tutorial parse error.
            tutorialSettingsData = new XmlNodeCollection(xml["TutorialSettings"]);
            if (ReadComplete != null)
                ReadComplete(this, EventArgs.Empty);
        }
        catch (Exception ex) {
            logger.Send("Error parsing tutorial.xml", ex.ToString(), ErrorLevel.error);
        }
    }


    private void onTutorialSettingsError(object sender, EventArgs e) {
        logger.Send("Error downloading Tutorial Settings", ErrorLevel.error);

        IResource res = sender as IResource;
        res.OnReady -= onTutorialSettingsReady;
        res.OnError -= onTutorialSettingsError;
    }


    /// <summary>
    /// Needs GetPlayerPersistentData to have run, since the mode choice reads the player's ids.
    /// Handlers are attached before StartAuth so the auth-ready event and command replies find
    /// them.
    /// </summary>
    public void AttachServer() {
        transport.OnAuthReady += transportOnAuthReady;

        transport.AddCommandListener("syncronize", onSyncronize);
        transport.AddCommandListener("login", onLogin);

        startAuth();
    }

    private void startAuth() {
        string uid;
        transportWorkMode = getTransportModeAndUID(out uid);
        transport.StartAuth(logger, cfg, uid);
    }

    /// <summary>
    /// Picks the uid to authenticate with and whether a remap must follow. No ExtUID:
    /// Synchronization with LoginUID, or LocalUID when LoginUID is empty. ExtUID but no LoginUID:
    /// SynchronizationThenRemap with LocalUID. ExtUID differing from LoginUID:
    /// SynchronizationThenRemap with LoginUID. Equal ids: Synchronization with LoginUID. None and
    /// RemapLogin are never returned here.
    /// </summary>
    private TransportWorkMode getTransportModeAndUID(out string uid) {
        TransportWorkMode result = TransportWorkMode.None;
        uid = string.Empty;

        if (string.IsNullOrEmpty(playerInstance.ExtUID)) {
            result = TransportWorkMode.Synchronization;

            if (string.IsNullOrEmpty(playerInstance.LoginUID)) {
                uid = playerInstance.LocalUID;
            } else {
                uid = playerInstance.LoginUID;
            }
        } else if (string.IsNullOrEmpty(playerInstance.LoginUID)) {
            result = TransportWorkMode.SynchronizationThenRemap;
            uid = playerInstance.LocalUID;
        } else if (playerInstance.LoginUID != playerInstance.ExtUID) {
            result = TransportWorkMode.SynchronizationThenRemap;
            uid = playerInstance.LoginUID;
        } else {
            result = TransportWorkMode.Synchronization;
            uid = playerInstance.LoginUID;
        }
        return result;
    }

    /// <summary>
    /// Both branches leave the player's own entry at index 0; before any Facebook login has
    /// supplied it, the list is passed on unchanged.
    /// </summary>
    private void facebook_OnFriendsRecive(List<FriendData> friends) {
        if (selfFriendData != null) {
            if (friends.Count > 0)
                friends.Insert(0, selfFriendData);
            else
                friends.Add(selfFriendData);
        }

        playerInstance.SetFriends(friends);
    }

    /// <summary>
    /// A new external id is saved, the mode and uid are recomputed and the transport
    /// re-authenticates; an unchanged id just requests the friend list, which arrives through
    /// facebook_OnFriendsRecive.
    /// </summary>
    private void facebook_OnLogin(string extUid, FriendData self) {
        selfFriendData = self;

        if (Login.extUid != extUid) {
            Login.extUid = extUid;
            this.Write();
            string uid;
            transportWorkMode = getTransportModeAndUID(out uid);

            transport.ReInit(uid);
            playerInstance.OnFacebookLogin();
        } else {
            facebook.GetFriends(string.Empty, string.Empty, string.Empty);
        }
    }

    /// <summary>
    /// RemapLogin sends only the login command with the uid stored by synchronization; every other
    /// mode sends the Login as Base64 of its UTF-8 JSON, followed by the payment points and
    /// cooldown requests.
    /// </summary>
    private void transportOnAuthReady(object sender, EventArgs e) {

        if (transportWorkMode == TransportWorkMode.RemapLogin) {
            transport.SendCommand("login", Login.uid);            
        } else {
            string rawData = JsonConvert.SerializeObject(Login);
            string encodedData = Convert.ToBase64String(Encoding.UTF8.GetBytes(rawData));
            transport.SendCommand("syncronize", encodedData);
            transport.SendCommand("ppoints", cfg.PaymentName, cfg.Currency);
            transport.SendCommand("roulletecooldown");
        }
    }

    /// <summary>
    /// On success the server uid and id are saved. SynchronizationThenRemap turns into RemapLogin
    /// and re-authenticates with the external id, so the next auth-ready sends the login command;
    /// otherwise facebook.Login is called when extUid already equals the server uid.
    /// </summary>
    private void onSyncronize(Command cmd) {
        SynchronizeResult result = cmd.ReadObject<SynchronizeResult>();
        if (result.result) {
            Login.uid = result.uid;
            Login.id = result.id;
            Write();

            if (transportWorkMode == TransportWorkMode.SynchronizationThenRemap) {
                transportWorkMode = TransportWorkMode.RemapLogin;
                transport.ReInit(playerInstance.ExtUID);
            } else if (Login.extUid == Login.uid) {
                facebook.Login();
            }            
        } else {
            logger.Send("Syncronize error", ErrorLevel.error);
        }
    }

    /// <summary>
    /// A server Login with no pets is rejected and the current one kept. Otherwise music, sound,
    /// localuid and extUid are carried over from the current Login, prototypes are dropped, and the
    /// result replaces Login, reaches the player, is saved, and friends are requested.
    /// </summary>
    private void onLogin(Command cmd) {
        var loginResult = cmd.ReadObject<Login>();
        if (loginResult.user.pets.Count > 0) {
            loginResult.music = Login.music;
            loginResult.sound = Login.sound;
            loginResult.prototypes = null;
            loginResult.localuid = Login.localuid;
            loginResult.extUid = Login.extUid;
            
            Login = loginResult;
            playerInstance.RemapLogin(Login);
            Write();
            facebook.GetFriends(string.Empty, string.Empty, string.Empty);
            logger.Send("Complete remap for Login.uid - " + Login.uid + "; Login.id - " + Login.id);
        } else {
            logger.Send("Invalid login object after remap", ErrorLevel.error);
        }
    }
}
