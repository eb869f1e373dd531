// Stands in for the game's auth and game servers (not the real server): accounts and the auth
// requests of AuthServerConnector (LoginHash, LoginAccount).
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServer
{
	public sealed partial class StandInServer
	{
		/// <summary>One account per login name; the login name is the uid the game server answers with.</summary>
		sealed class Account
		{
			public string Uid;
			public string Id;
			public JsonObject Login;
			public long LastLogin;
			public long CooldownEnd;
			public int[] Rewards;
			public int[] Counts;
		}

		readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
		readonly Dictionary<string, string> actionHashes = new Dictionary<string, string>();
		readonly Dictionary<string, Account> sessions = new Dictionary<string, Account>();
		int nextId = 1;

		/// <summary>Call under lock (sync).</summary>
		Account GetOrCreateAccount(string uid, out bool created)
		{
			Account a;
			created = !accounts.TryGetValue(uid, out a);
			if (created)
			{
				a = new Account { Uid = uid, Id = (nextId++).ToString() };
				accounts[uid] = a;
			}
			return a;
		}

		/// <summary>The Login JSON stored for this uid (as uploaded by syncronize or set by SetStoredLogin), or null.</summary>
		public string GetStoredLogin(string uid)
		{
			lock (sync)
			{
				Account a;
				return accounts.TryGetValue(uid, out a) && a.Login != null ? ToJson(a.Login) : null;
			}
		}

		/// <summary>
		/// Stores a Login JSON for this uid, creating the account when needed (it then signs in with
		/// isnew=false). Empty "uid" and "id" fields are filled with the account's.
		/// </summary>
		public void SetStoredLogin(string uid, string loginJson)
		{
			var login = JsonNode.Parse(loginJson) as JsonObject;
			if (login == null)
				throw new ArgumentException("Login JSON must be an object", "loginJson");
			lock (sync)
			{
				bool created;
				var a = GetOrCreateAccount(uid, out created);
				if (string.IsNullOrEmpty((string)login["uid"]))
					login["uid"] = uid;
				if (string.IsNullOrEmpty((string)login["id"]))
					login["id"] = a.Id;
				a.Login = login;
				a.LastLogin = Now();
			}
		}

		void HandleAuth(HttpListenerContext ctx)
		{
			string sign = ctx.Request.QueryString["sign"];
			string body = ReadBody(ctx.Request);
			JsonObject reply = Auth(sign, body);
			Log("auth -> " + ToJson(reply));
			Reply(ctx, 200, "application/json", ToJson(reply));
		}

		JsonObject Auth(string sign, string body)
		{
			if (string.IsNullOrEmpty(sign))
				return Error("WRONG_SIGN");

			string req;
			try
			{
				req = Codec.Decode(body.Trim(), Codec.AuthApiKey + sign);
			}
			catch (FormatException)
			{
				return Error("WRONG_REQUEST");
			}
			if (Codec.Md5Hex(req + Codec.AuthApiKey) != sign)
			{
				Log("auth: sign does not match the request");
				return Error("WRONG_SIGN");
			}

			Log("auth <- " + req);
			var p = Codec.ParseRequest(req);
			string action, loginName;
			p.TryGetValue("action", out action);
			p.TryGetValue("loginName", out loginName);
			if (string.IsNullOrEmpty(loginName))
				return Error("WRONG_LOGIN");

			lock (sync)
			{
				switch (action)
				{
					case "LoginHash":
					{
						string hash = Guid.NewGuid().ToString("N");
						actionHashes[loginName] = hash;
						return new JsonObject { ["actionHash"] = hash };
					}
					case "LoginAccount":
					{
						string hash, remembered;
						p.TryGetValue("actionHash", out hash);
						if (!actionHashes.TryGetValue(loginName, out remembered) || remembered != hash)
							return Error("WRONG_ACTION_HASH");
						actionHashes.Remove(loginName);

						string version;
						p.TryGetValue("version", out version);
						if (MinVersion != null && CompareVersions(version, MinVersion) < 0)
							return Error("OLD_VERSION");

						bool isNew;
						var account = GetOrCreateAccount(loginName, out isNew);
						account.LastLogin = Now();
						string ticket = Guid.NewGuid().ToString("N");
						sessions[ticket] = account;

						string token = string.Format("ticket={0};serverUrl={1}/game;loginId={2};isnew={3}",
							ticket, BaseUrl, account.Id, isNew ? "true" : "false");
						var reply = new JsonObject { ["gameToken"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(token)) };
						string loginMod;
						if (p.TryGetValue("loginMod", out loginMod) && !string.IsNullOrEmpty(loginMod))
							reply["loginMod"] = loginMod;
						Log("auth: " + loginName + " signed in, " + token);
						return reply;
					}
					default:
						return Error("WRONG_ACTION");
				}
			}
		}

		static JsonObject Error(string word)
		{
			return new JsonObject { ["error"] = word };
		}

		/// <summary>Compares dotted versions part by part, numerically where both parts are numbers.</summary>
		static int CompareVersions(string a, string b)
		{
			string[] pa = (a ?? string.Empty).Trim().Split('.');
			string[] pb = (b ?? string.Empty).Trim().Split('.');
			for (int i = 0; i < Math.Max(pa.Length, pb.Length); i++)
			{
				string x = i < pa.Length ? pa[i] : "0";
				string y = i < pb.Length ? pb[i] : "0";
				long nx, ny;
				int c = long.TryParse(x, out nx) && long.TryParse(y, out ny) ? nx.CompareTo(ny) : string.CompareOrdinal(x, y);
				if (c != 0)
					return c;
			}
			return 0;
		}
	}
}
