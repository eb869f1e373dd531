/*
 * Posts commands to the game server and queues the commands it returns. SendCommand builds a
 * header from LobbyTicket and the command name, writes the parameters as a bracketed list, encodes
 * it with ZipUtils keyed by ExternalApiKey plus LobbyTicket, and posts it through the SendWWW
 * coroutine. The reply is decoded with the same key and split into Command objects queued by
 * AddToQueue. Update drains that queue on the main thread through OnNewCommand and sends "ping"
 * when no request has started for PING_TIME seconds. Init must run before SendCommand, which reads
 * _login.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;

using UnityEngine;

public delegate void CommandHandler(Command cmd);

class Transport : MonoBehaviour 
{
    
    #region Authentication setup

    const string ExternalApiKey = "YOUR_EXTERNAL_API_KEY";

    #endregion

    ILogger _logger;
    PlayerLoginData _login;

	Queue<Command> commandQueue = new Queue<Command>();

    public event CommandHandler OnNewCommand;

	// Use this for initialization
    public void Init(ILogger logger, PlayerLoginData login)
    {
        _logger = logger;
        _login = login;
    }

	void CommandHandlerUpdate()
	{
		while(commandQueue.Count > 0)
		{
			Command cmd = commandQueue.Dequeue();
			
			if (OnNewCommand != null)
			{
			    try
			    {
			        OnNewCommand(cmd);
			    }
			    catch (Exception ex)
			    {
			        _logger.Send("Error in cmd handler, cmd.name - " + cmd.Name + ", ex - " + ex.ToString(), ErrorLevel.error);
			    }
			}
		}
	}

#region client api
	const float PING_TIME = 5f;
	/// <summary>
	/// -1 marks that nothing has been sent yet, so pinging starts only after the first request.
	/// </summary>
	float last_command = -1f;
	void Update()
	{
		CommandHandlerUpdate();

		if (last_command == -1f) {
			return;
		}
		// For example, with the last request started at t=10, a ping goes out on the first frame
		// after t=15. The ping resets the timer both here and in SendWWW.
		if (UnityEngine.Time.time - last_command> PING_TIME) {
			last_command = UnityEngine.Time.time;
			SendCommand("ping");
		}
	}
	
    public void SendCommand(string command, params object[] param)
    {
        Dictionary<string, string> header = new Dictionary<string, string>();
        header["ticket"] = _login.LobbyTicket;

        header["command"] =command;

        var jsonParams = new StringBuilder();     
        jsonParams.Append("[");
        // Each parameter is written with ToString rather than JSON encoding. For example, (1, 2)
        // gives "[1,2]", and no parameters give "[]".
        for (int i = 0; i < param.Length; ++i)
        {
            if (i < param.Length - 1)
            {
                jsonParams.AppendFormat("{0},", param[i].ToString());
            }
            else
            {
                jsonParams.Append(param[i].ToString());
            }
        }
        jsonParams.Append("]");

        string cmd = jsonParams.ToString();

        if (_logger != null)
        {
            _logger.Send("[<-] " + header["command"].ToString(), cmd);
        }

        byte[] post = Encoding.UTF8.GetBytes(ZipUtils.GetSecureString(cmd, ExternalApiKey + _login.LobbyTicket));
        StartCoroutine(SendWWW(post, header));
    }

    /// <summary>
    /// Polls once per frame until the request completes. A failed request is only logged, so
    /// nothing is queued for it.
    /// </summary>
    IEnumerator SendWWW(byte[] post, Dictionary<string,string> header)
    {
        WWW www = new WWW(_login.ServerUrl, post, header);
        last_command = UnityEngine.Time.time;
        var requestStartTime = Time.time;
        while (!www.isDone)
        {
            yield return null;
        }
		if (!string.IsNullOrEmpty(www.error))
		{
            if (_logger != null)
            {
                _logger.Send("!!! " + www.error);
            } 
        }
		else
		{

			var md5 = ZipUtils.GetSequrityDataFromServer(www.text, ExternalApiKey + _login.LobbyTicket);

			AddToQueue(md5);
		}

		www.Dispose();
    }
#endregion

    /// <summary>
    /// Expects a JSON array of objects. Each key of each object becomes a command whose body is the
    /// re-encoded value: [{"a":1,"b":[2]}] yields a with "1" and b with "[2]". A non-array reply,
    /// an empty array and non-object elements are skipped. Within one object, command order follows
    /// Hashtable enumeration.
    /// </summary>
    private void AddToQueue(string json)
    {
        var data = MiniJSON.JSON.JsonDecode(json);
        var cmdList = data as System.Collections.ArrayList;

        if (cmdList == null)
        {
            return;
        }
        if (cmdList.Count  == 0)
        {
            return;
        }

        foreach (var cmdRaw in cmdList)
        {
            var cmdHash = cmdRaw as System.Collections.Hashtable;

            if (cmdHash == null)
	            continue;

            foreach (System.Collections.DictionaryEntry de in cmdHash)
            {
                var cmd = de.Key.ToString();
				var param = MiniJSON.JSON.JsonEncode(de.Value);

				if (_logger != null) _logger.Send("[->] " + cmd, param);

                var msg = new Command(cmd, param);
                if (commandQueue != null)
                    commandQueue.Enqueue(msg);

            }
        }        
    }
}
