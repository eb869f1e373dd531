/*
 * Decodes a Base64 game token into key=value pairs separated by ';' and copies the recognised keys
 * into public fields. The constructor throws FormatException when no non-empty serverUrl is
 * present, which the connector catches in setupToken.
 */
using System;
using System.Collections.Generic;
using System.Net;

class PlayerLoginData
{
	public PlayerLoginData(string gameToken, string loginMod)
	{
		OrigGameToken = gameToken;
		LoginMod = loginMod;

		Token = Base64.decode(gameToken);

		// Parse token

		string[] listValues = Token.Split(';');

		for(int i = 0; i < listValues.Length; i++)
		{
			string value = listValues[i];
			string[] attribute = value.Split(new char[] { '=' }, 2);

			if(attribute.Length < 2)
			{
				continue;
			}

			string attrV = attribute[1].Trim();

			switch(attribute[0].Trim())
			{
			case "ticket":
				{
					LobbyTicket = attrV;
				}
				break;
            case "serverUrl":
                {
                    ServerUrl = attrV;
                    break;
				}
			case "loginId":
				{
					LoginId = attrV;
					break;
				}
			case "isnew":
				{
					// Convert.ToBoolean accepts only "true" or "false" in any case; a value such
					// as "1" throws FormatException and fails the whole token.
					NewLogin = Convert.ToBoolean(attrV);
				}
				break;
			default:
				{
					break;
				}
			}
		}

		if(string.IsNullOrEmpty(ServerUrl))
		{
			throw new FormatException("No ServerUrl found in gameToken");
		}
	}

	public System.Net.IPEndPoint[] IpPointsLobby;
	public System.Net.IPEndPoint IpPointInstance;
	
	public string Lng = "ru";
	public string LobbyTicket;
	public string InstanceTicket = string.Empty;
	public string LoginId;
	public bool NewLogin;
	public string Token;
    public string LoginMod;

	static Dictionary<string, int> acp;
	
	/// <summary>
	/// True only when both the instance endpoint and the ticket are set; ClearInstanceData resets
	/// both, so it returns false afterwards.
	/// </summary>
	public bool HasInstanceData()
	{
		return IpPointInstance != null && !string.IsNullOrEmpty(InstanceTicket);
	}

	public void ClearInstanceData()
	{
		InstanceTicket = string.Empty;
		IpPointInstance = null;
	}
	public string ServerUrl;
	public string OrigGameToken;
}
