/*
 * Logs the client in and then routes server commands to listeners. StartAuth stores the config and
 * enters Auth, and the next Update adds an AuthServerConnector component and calls Connect. On
 * success a Transport component is reused or added, subscribed to and initialised, and then
 * OnAuthReady is raised. On failure the error becomes a message key, the state becomes Offline or
 * OldVersion, and OnConnectionError is raised. Each incoming command goes to every listener
 * registered for its name, and the error texts are translated once a localization manager is
 * ready.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using UnityEngine;

class ClientTransportManager:MonoBehaviour
{ 
    public enum State
    {
        Idle,
        LogicError,
        Auth,
        Lobby,
        AuthSuccess,
        OldVersion,
        Offline
    }

    AppConfig _cfg;
    Transport transport;
    
	string _uid = string.Empty;
    ILogger _logger;

    PlayerLoginData _playerLoginData;

    State _state;
    public State CurrentState { get { return _state; } }
    public delegate void ConnectionErrorHandler(string message);
    public event ConnectionErrorHandler OnConnectionError;
    public event ExternalInterfaceHandler OnExternalInterface;
    public delegate void ExternalInterfaceHandler(string functionName, params object[] args);

    public event EventHandler OnNetworkProblems;

    public event EventHandler OnAuthReady;

    #region Localization

    LocalizationManager _localizationManager = null;

    public void SetLocalizationManager(LocalizationManager lManager)
    {
        _localizationManager = lManager;
    }

    string _lastMessageKey = string.Empty;
    bool _localizationWasInited = false;

    /// <summary>
    /// Default English texts keyed by message key. connectionError and Update look a key up with
    /// the indexer, so a key missing here would throw KeyNotFoundException; every key chosen in
    /// connectorOnAuthRequestFailed is present.
    /// </summary>
    Dictionary<string, string> _errorMessages = new Dictionary<string, string>
	{
        { "max_lobby_online", "The server is overloaded, come back later" },
        { "old_version", "Please update your client, you have old version" },
        { "auth_server_logic_error", "Auth server logic error, please contact support" },
        { "error_servers", "No game servers available, please come back later" },
        { "lobby_enter_error", "Lobby enter error, please contact support" },
        { "instance_enter_error", "Instance enter error, please contact support" },
        { "no_connection", "No connection to the server, please check your network" },
    };

    void Update()
    {
        if (_localizationManager != null)
        {
            // Translation happens once, on the first frame the manager reports Ready. The keys are
            // copied first because assigning through the indexer while enumerating Keys can
            // invalidate the enumerator.
            if (_localizationManager.Ready &&!_localizationWasInited)
            {
                _localizationWasInited = true;
                var keys = new List<string>(_errorMessages.Keys);
                foreach(var id in keys)
                {
                    _errorMessages[id] = _localizationManager.Translate(id);
                }
            }
            
            // While the state stays LogicError the current message is raised again every frame,
            // but only when a localization manager has been set.
            if(_state == State.LogicError)
            {
                if (OnConnectionError != null)
                {
                    OnConnectionError(_errorMessages[_lastMessageKey]);
                }
            }
        }

        switch (_state)
        {
            case State.Auth:
                {
                    // A connector is created only when no login data exists and none is already
                    // attached. Later frames in Auth therefore find the pending connector and do
                    // not call Connect again, so each auth attempt connects once.
                    if(_playerLoginData == null)
                    {
                        var authService = gameObject.GetComponent<AuthServerConnector>();
                        if (authService == null)
                        {
                            authService = gameObject.AddComponent<AuthServerConnector>();
                            authService.OnAuthRequesSuccess += connectorOnAuthRequesSuccess;
                            authService.OnAuthRequestFailed += connectorOnAuthRequestFailed;
                            authService.Connect(_logger, _uid, _cfg.AuthServerUrl, _cfg.Version, _cfg.LoginExternId, _cfg.AffiliateId);
                        }
                    }
                    
                    break;
                }
            case State.Idle:
                break;
            case State.LogicError:
                break;
            case State.Lobby:
                break;
            case State.AuthSuccess:
                break;
            case State.OldVersion:
                break;
        }
    }

    /// <summary>
    /// Raises OnNetworkProblems before mapping the error. For example, ServiceNotAvailable gives
    /// "no_connection" and state Offline, OldVersion gives "old_version" and state OldVersion, and
    /// any unlisted error gives "auth_server_logic_error". Offline is not Auth, so no retry starts
    /// until restartAuth runs.
    /// </summary>
    void connectorOnAuthRequestFailed(AuthServerConnector sender, AuthServerConnector.Errors authError)
    {
        if (OnNetworkProblems != null)
        {
            OnNetworkProblems(this, EventArgs.Empty);
        }
        disposeAuthServiceConnector(sender);
        string messageKey = string.Empty;
        var nextState = State.Offline;
        switch (authError)
        {
            case AuthServerConnector.Errors.MaxLobbyOnline:
                messageKey = "max_lobby_online";
                break;
            case AuthServerConnector.Errors.NoGameServersAvailable:
                messageKey = "error_servers";
                break;
            case AuthServerConnector.Errors.OldVersion:
                messageKey = "old_version";
                nextState = State.OldVersion;
                if (ISystemHelper.Instance != null && _localizationManager != null)
                {
                    // The update dialog is shown only when a localization manager is set,
                    // because its texts are translated by it.
                    ISystemHelper.Instance.ShowUpdateMessageBox(_localizationManager.Translate("google_play_update_title"), _localizationManager.Translate("google_play_update_text"), _localizationManager.Translate("lobby_yes"), _localizationManager.Translate("lobby_no"));
                }
                break;
            case AuthServerConnector.Errors.ServiceNotAvailable:
                messageKey = "no_connection";
                break;
            default:
                messageKey = "auth_server_logic_error";
                break;
        }

        connectionError(messageKey, nextState);
    }

    /// <summary>
    /// The login data is stored before the transport is initialised because Transport reads
    /// LobbyTicket and ServerUrl from it when sending. An already attached Transport is reused
    /// rather than duplicated.
    /// </summary>
    void connectorOnAuthRequesSuccess(AuthServerConnector sender, PlayerLoginData playerLoginData)
    {
        _state = State.AuthSuccess;
        _playerLoginData = playerLoginData;

        disposeAuthServiceConnector(sender);

        transport = gameObject.GetComponent<Transport>();
        if(transport == null) transport = gameObject.AddComponent<Transport>();
        transport.OnNewCommand += transportOnNewCommand;
        transport.Init(_logger, _playerLoginData);

        if (OnAuthReady != null)
            OnAuthReady(this, EventArgs.Empty);
    }

    /// <summary>
    /// Unsubscribing before Destroy stops the removed connector's events from reaching this
    /// manager. Unity destroys the component at the end of the current frame.
    /// </summary>
    void disposeAuthServiceConnector(AuthServerConnector authConnector)
    {
        authConnector.OnAuthRequesSuccess -= connectorOnAuthRequesSuccess;
        authConnector.OnAuthRequestFailed -= connectorOnAuthRequestFailed;
        Destroy(authConnector);
    }
    #endregion

    #region Command listeners

    /// <summary>
    /// Maps a command name to its handlers, in registration order.
    /// </summary>
    Dictionary<string, List<CommandHandler>> commandListeners = new Dictionary<string, List<CommandHandler>>();
    
    void transportOnNewCommand(Command cmd)
    {
        if (commandListeners.ContainsKey(cmd.Name))
        {
            var handlers = commandListeners[cmd.Name];
            // Iterates over a snapshot, so a handler may add or remove listeners during dispatch.
            // Each handler's exception is logged separately, so one failure does not stop the
            // remaining handlers.
            foreach(CommandHandler h in handlers.ToList())
            {
                try
                {
                    h(cmd);
                }
                catch(Exception ex)
                {
                    _logger.Send("Error in cmd handler, cmd.name - " + cmd.Name + ", ex - " + ex.ToString(),ErrorLevel.error);
                }
            }
        }  
    }

    /// <summary>
    /// Adding the same delegate twice for a name is ignored, so it runs once per command.
    /// </summary>
    public void AddCommandListener(string cmdName, CommandHandler handler)
    {
        if (!commandListeners.ContainsKey(cmdName))
        {
            commandListeners[cmdName] = new List<CommandHandler>();
        }

        var handlers = commandListeners[cmdName];

        if(!handlers.Contains(handler))
        {
            handlers.Add(handler);
        }
    }

    /// <summary>
    /// An unknown name or an unregistered handler leaves the listeners unchanged.
    /// </summary>
    public void RemoveCommandListener(string cmdName, CommandHandler handler)
    {
        if (commandListeners.ContainsKey(cmdName))
        {
            commandListeners[cmdName].Remove(handler);
        }
    }    
   
    #endregion

    #region Client actions
    
    /// <summary>
    /// Must precede any auth, because the Auth branch of Update reads _cfg and _logger. Calling
    /// ReInit first would fail on the null _logger.
    /// </summary>
    public void StartAuth(ILogger logger, AppConfig cfg, string uid)
    {
        _uid = uid;
        _cfg = cfg;
        _logger = logger;

        restartAuth();
    }

    public void ReInit(string uid)
    {
        _uid = uid;

        _logger.Send("ReInit transport with uid - " + uid);

        // The old transport is unsubscribed and destroyed, so commands sent before the new login
        // succeeds are dropped by SendCommand.
        if (transport != null)
        {
            transport.OnNewCommand -= transportOnNewCommand;
            Destroy(transport);
            transport = null;
            
            
        }
        restartAuth();
    }

    /// <summary>
    /// Clearing the login data and entering Auth makes the next Update build a new connector. Any
    /// existing connector is removed first, so the Update guard does not mistake it for a pending
    /// request.
    /// </summary>
    void restartAuth()
    {

        var authService = gameObject.GetComponent<AuthServerConnector>();
        if (authService != null)
        {
            disposeAuthServiceConnector(authService);
        }

        
        _playerLoginData = null;
        _state = State.Auth;
    }

	#endregion

    #region communication api
    

    /// <summary>
    /// True only after a successful login. Offline and OldVersion both count as not online.
    /// </summary>
    public bool isOnline
    {
        get
        { 
            return _state == State.AuthSuccess;
        }
    }

    /// <summary>
    /// Commands are dropped silently until a transport exists, which is after auth success.
    /// </summary>
    public void SendCommand(string command, params object[] param)
    {
        if (transport != null)
        {
            transport.SendCommand(command, param);
        }
    }

    /// <summary>
    /// Stores the key so Update can re-raise the translated text while the state is LogicError.
    /// </summary>
    void connectionError(string messageKey, State nextState)
    {
        _lastMessageKey = messageKey;
        _state = nextState;

        if (OnConnectionError != null)
        {
            OnConnectionError(_errorMessages[messageKey]);
        }
    }

    #endregion
    /// <summary>
    /// Signals that the auth attempt has finished, either logged in or Offline. OldVersion is not
    /// included.
    /// </summary>
    internal bool AuthReady() { return _state == State.AuthSuccess || _state == State.Offline; }
}
