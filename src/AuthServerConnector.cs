/*
 * Runs a two-step login against an HTTP auth service as a chain of Unity coroutines and reports
 * the result through two events. Connect stores the parameters and starts GetHashWWW. GetHashWWW
 * posts a signed LoginHash request and, once it parses an "actionHash", starts AuthorizeWWW.
 * AuthorizeWWW posts a LoginAccount request carrying that hash and passes the reply text to
 * OnConnectedToAuthServer, which turns a "gameToken" into a PlayerLoginData through setupToken.
 * Each path ends by raising OnAuthRequesSuccess or OnAuthRequestFailed for any subscribers, and
 * Dispose halts the chain by stopping its coroutines.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;

class AuthServerConnector : MonoBehaviour
{
    public delegate void AuthRequesSuccessHandler(AuthServerConnector sender, PlayerLoginData playerLoginData);
    public delegate void AuthRequestFailedHandler(AuthServerConnector sender, Errors authError);

    /// <summary>
    /// ServiceNotAvailable covers transport errors and timeouts. BadRersponce covers replies that
    /// cannot be parsed. The last three values map error strings from the auth reply in
    /// OnConnectedToAuthServer.
    /// </summary>
    public enum Errors
    {
        Ok = 0,
        ServiceNotAvailable = 1,
        BadRersponce = 2,
        OldVersion = 3,
        MaxLobbyOnline = 4,
        NoGameServersAvailable = 5
    }


    public event AuthRequesSuccessHandler OnAuthRequesSuccess;
    public event AuthRequestFailedHandler OnAuthRequestFailed;

    private ILogger _logger;
    // параметры для получения хеша авторизации

    private string _url;
    /// <summary>
    /// Set by GetHash from the first reply and read by MakeAuthRequest, so AuthorizeWWW only runs
    /// once GetHash has succeeded.
    /// </summary>
    private string _innerHash = string.Empty;
    private string _loginId = string.Empty;
    private string _version = string.Empty;
    private string _externId = string.Empty;
    private int _affiliateId = 1000;

    /// <summary>
    /// Appended to every request string before MD5 signing, and combined with the signature to key
    /// the body encoding, so the server must hold the same key to verify and read requests.
    /// </summary>
    private const string ExternalApiKey = @"<EXTERNAL_API_KEY>";

    /// <summary>
    /// Seconds of Time.time that each request may wait before it is reported as
    /// ServiceNotAvailable; Time.time follows Time.timeScale, so the wait stretches when game time
    /// is slowed.
    /// </summary>
    private const float _REQUEST_TIMEOUT = 7f;

    /// <summary>
    /// All values are stored in fields before the coroutine starts, because both request coroutines
    /// read them from there; a second call while a chain is running starts another chain that
    /// shares the same fields.
    /// </summary>
    public void Connect(ILogger logger, string loginId, string url, string version, string externId, int affiliateId)
    {
        _logger = logger;
        _loginId = loginId;
        _url = url;
        _version = version;
        _externId = externId;
        _affiliateId = affiliateId;

        StartCoroutine(GetHashWWW());
    }

    /// <summary>
    /// Values are inserted as-is, without URL encoding, so an '&amp;' or '=' inside loginId or
    /// externId would change how the fields split.
    /// </summary>
    private string MakeHashRequest()
    {
        string result = string.Format(@"action=LoginHash&loginName={0}&actionName=LoginAccount&externMod=googleplay&externId={1}", _loginId, _externId);
        return result;
    }

    // Hash function.
    // PHP - md5($s).
    static string Md5(string s)
    {
        StringBuilder sb = null;

        try
        {
            // The pooled builder is handed back in the finally block, so it returns to the pool
            // even when hashing throws.
            sb = ObjectPoolSB.GetObject();

            MD5 md5 = new MD5CryptoServiceProvider();
            // Encoding.ASCII turns non-ASCII characters into '?' before hashing, so both sides
            // must hash the same ASCII form to get matching signatures.
            byte[] x = md5.ComputeHash(System.Text.Encoding.ASCII.GetBytes(s));
            for (int i = 0; i < 16; ++i)
            {
                // Each of the 16 digest bytes becomes two lowercase hex digits, giving a
                // 32-character string; for example, byte 10 becomes "0a" and byte 255 becomes
                // "ff".
                sb.Append(string.Format("{0:x02}", x[i]));
            }
            return sb.ToString();
        }
        finally
        {
            ObjectPoolSB.Back(sb);
        }
    }

    /// <summary>
    /// Returns false when the reply does not decode to a Hashtable or has no "actionHash" key; on
    /// true, _innerHash holds the value as text for the next request.
    /// </summary>
    private bool GetHash(string json)
    {
        var responce = JSON.JsonDecode(json) as Hashtable;
        if(responce == null)
        {
            return false;
        }
        if(!responce.ContainsKey("actionHash"))
        {
            return false;
        }
        _innerHash = responce["actionHash"].ToString();
        return true;
    }

    IEnumerator GetHashWWW()
    {
        if (_logger != null)
        {
            _logger.Send("Transport ~ Get hash from "+_url, logPriority: ErrorLevel.debug);
        }

        string req = MakeHashRequest();
        // The signature covers the plain request plus the key, and the same value goes both into
        // the URL and into the body-encoding key, so the server can check both.
        string sign = Md5(req + ExternalApiKey);

        string url = string.Format("{0}/api/bow/auth?sign={1}&s=1", _url, sign);
        // Passing a body makes WWW send a POST; the body is the request after
        // ZipUtils.GetSecureString has transformed it, not the plain query text.
        WWW hashWWW = new WWW(url, Encoding.UTF8.GetBytes(ZipUtils.GetSecureString(req, ExternalApiKey + sign)));

        bool timeOut = false;
        var requestStartTime = Time.time;

        // Polls once per frame; for example, a request started at Time.time 3.0 is flagged on the
        // first frame past 10.0, and the loop exits after that frame's yield.
        while (!hashWWW.isDone && !timeOut)
        {
            timeOut = Time.time - requestStartTime > _REQUEST_TIMEOUT;
            yield return null;
        }

        if (timeOut || !string.IsNullOrEmpty(hashWWW.error))
        {
            if (_logger != null)
            {
                _logger.Send("Transport ~ hash error = " + (timeOut ? "request timeout" : hashWWW.error), logPriority: ErrorLevel.error);
            }

            if(!timeOut)
                hashWWW.Dispose();

            if (OnAuthRequestFailed != null)
            {
                OnAuthRequestFailed(this, Errors.ServiceNotAvailable);
            }
        }
        else
        {
            if (_logger != null)
            {
                _logger.Send("Transport ~ hash success", logPriority: ErrorLevel.debug);
            }
            // The chain continues only when a hash was parsed; the first request is disposed
            // before the second one starts.
            if(GetHash(hashWWW.text))
            {
                hashWWW.Dispose();
                StartCoroutine(AuthorizeWWW());
            }
            else
            {
                if (_logger != null)
                {
                    _logger.Send("Transport ~ hash is wrong", logPriority: ErrorLevel.error);
                }
                hashWWW.Dispose();
                if (OnAuthRequestFailed != null)
				{
					OnAuthRequestFailed(this, AuthServerConnector.Errors.BadRersponce);
                }
            }
        }
    }

    private string MakeAuthRequest()
    {
        // Carries the _innerHash from the first reply and the loginMod from Utils.GetGameMod(), in
        // the same unescaped form as the hash request.
        string result = string.Format(@"action=LoginAccount&loginName={0}&actionHash={1}&version={2}&loginMod={3}&affiliateId={4}&externMod=googleplay&externId={5}",
                                      _loginId, _innerHash, _version, Utils.GetGameMod(), _affiliateId, _externId);
        return result;
    }

    /// <summary>
    /// Uses the same signing, POST body and timeout polling as GetHashWWW; any reply without a
    /// transport error goes to OnConnectedToAuthServer, which decides whether it counts as success.
    /// </summary>
    IEnumerator AuthorizeWWW()
    {
        string req = MakeAuthRequest();
        if (_logger != null)
        {
            _logger.Send("Transport ~ Authorize, MakeAuthRequest", logPriority: ErrorLevel.debug);
        }
        string sign = Md5(req + ExternalApiKey);

        string url = string.Format("{0}/api/bow/auth?sign={1}&s=1", _url, sign);
        WWW wwwAuth = new WWW(url, Encoding.UTF8.GetBytes(ZipUtils.GetSecureString(req, ExternalApiKey + sign)));

        bool timeOut = false;
        var requestStartTime = Time.time;

        while (!wwwAuth.isDone && !timeOut)
        {
            timeOut = Time.time - requestStartTime > _REQUEST_TIMEOUT;
            yield return null;
        }

        if (timeOut || !string.IsNullOrEmpty(wwwAuth.error))
        {
            if (_logger != null)
            {
                _logger.Send("Transport ~ auth error = " + (timeOut ? "request timeout" : wwwAuth.error), logPriority: ErrorLevel.error);
            }

            if(!timeOut)
                wwwAuth.Dispose();

            if (OnAuthRequestFailed != null)
            {
                OnAuthRequestFailed(this, Errors.ServiceNotAvailable);
            }
        }
        else
        {
            if (_logger != null)
            {
                _logger.Send("Transport ~ auth success", logPriority: ErrorLevel.debug);
            }
            // The text is copied out before Dispose releases the request.
            string jsonRes = wwwAuth.text;
            wwwAuth.Dispose();

            OnConnectedToAuthServer(jsonRes);
        }
    }

    private void OnConnectedToAuthServer(string json)
    {
        if (_logger != null)
        {
            _logger.Send("Transport ~ OnConnectedToAuthServer", logPriority: ErrorLevel.debug);
        }

        var responce = JSON.JsonDecode(json) as Hashtable;
        // A reply without "gameToken" counts as a failure even when it decodes as valid JSON.
        if (responce == null || !responce.ContainsKey("gameToken"))
        {
            if (_logger != null)
            {
                _logger.Send("Transport ~ token wasn't received", logPriority: ErrorLevel.error);
            }

            var authError = Errors.BadRersponce;

            // Hashtable returns null for a missing key, so a reply with no "error" keeps
            // BadRersponce; for example, {"error":"MAX_LOBBY_ONLINE"} yields MaxLobbyOnline, and
            // an unrecognised error string also stays BadRersponce.
            if (responce != null && responce["error"] != null)
            {
                if (responce["error"].ToString() == "OLD_VERSION")
                    authError = Errors.OldVersion;
                else if (responce["error"].ToString() == "MAX_LOBBY_ONLINE")
                    authError = Errors.MaxLobbyOnline;
                else if (responce["error"].ToString() == "ERROR_SERVERS")
                    authError = Errors.NoGameServersAvailable;
            }

            if (OnAuthRequestFailed != null)
            {
                OnAuthRequestFailed(this, authError);
            }
            return;
        }

        // loginMod is optional in the reply and is passed on as null when absent.
        var loginMod = responce.ContainsKey("loginMod") ? responce["loginMod"].ToString() : null;

        setupToken(responce["gameToken"].ToString(), loginMod);
    }

    private void setupToken(string gameToken, string loginMod)
    {
        PlayerLoginData playerLoginData = null;

        // Only FormatException is caught, which covers a token without serverUrl or a bad "isnew"
        // value; any other exception escapes the coroutine and no event is raised.
        try
        {
            playerLoginData = new PlayerLoginData(gameToken, loginMod);
        }
        catch (FormatException e)
        {
            if (_logger != null)
            {
                _logger.Send("Transport ~ exception in parsing token " + e, logPriority: ErrorLevel.error);
            }
        }

        if (playerLoginData != null)
        {
            if (OnAuthRequesSuccess != null)
            {
                OnAuthRequesSuccess(this, playerLoginData);
            }
        }
        else
        {
            if (_logger != null)
            {
                _logger.Send("Transport ~ token is wrong", logPriority: ErrorLevel.error);
            }
            if (OnAuthRequestFailed != null)
            {
                OnAuthRequestFailed(this, Errors.BadRersponce);
            }
        }
    }

    /// <summary>
    /// Stopping all coroutines ends whichever request is pending, so neither event fires afterwards
    /// for that Connect.
    /// </summary>
    public void Dispose()
    {
        StopAllCoroutines();
    }
}
