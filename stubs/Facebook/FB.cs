// Stands in for the Facebook SDK (not the real SDK; no network): the FB calls the game makes. The
// sign-in always succeeds as the user of facebook_user.json, which this stand-in ships (embedded in
// the game assembly), and the Graph API answers "me" and "me/friends" from the same file. The ids
// there are uids the stand-in game server knows once those players have synchronized under them.
// AppRequest only writes the invite to the log.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>The answer of an FB call: the raw JSON, or an error.</summary>
class FBResult
{
	public string RawResult;
	public string Error;
	public bool Cancelled;
}

static class FB
{
	private const string DataResource = "Facebook.facebook_user.json";
	private static JObject data;

	public static bool IsInitialized { get; private set; }

	public static bool IsLoggedIn { get; private set; }

	/// <summary>The signed-in user's id (the SDK's AccessToken.CurrentAccessToken.UserId).</summary>
	public static string UserId { get; private set; }

	public static void Init(Action onInitComplete)
	{
		IsInitialized = true;
		if (onInitComplete != null)
			onInitComplete();
	}

	public static void LogInWithReadPermissions(IEnumerable<string> permissions, Action<FBResult> callback)
	{
		var result = new FBResult();
		if (!IsInitialized)
		{
			result.Error = "FB.Init has not been called";
		}
		else
		{
			var me = (JObject)Data()["me"];
			IsLoggedIn = true;
			UserId = (string)me["id"];
			result.RawResult = new JObject { ["user_id"] = UserId, ["granted_permission"] = new JArray(permissions ?? new string[0]) }.ToString();
			Debug.Log("FB: logged in as " + UserId);
		}
		if (callback != null)
			callback(result);
	}

	public static void LogOut()
	{
		IsLoggedIn = false;
		UserId = null;
	}

	/// <summary>
	/// Graph API GET: "me" (or the user's id) answers the user, "me/friends" {"data": [friends]};
	/// the query string (fields, paging) is not looked at.
	/// </summary>
	public static void API(string query, Action<FBResult> callback)
	{
		var result = new FBResult();
		string path = (query ?? string.Empty).Split('?')[0].Trim('/');
		string[] parts = path.Split('/');
		if (!IsLoggedIn)
			result.Error = "not logged in";
		else if (parts[0] != "me" && parts[0] != UserId)
			result.Error = "unknown node " + parts[0];
		else if (parts.Length == 1)
			result.RawResult = Data()["me"].ToString();
		else if (parts.Length == 2 && parts[1] == "friends")
			result.RawResult = new JObject { ["data"] = Data()["friends"].DeepClone() }.ToString();
		else
			result.Error = "unknown edge " + path;

		if (callback != null)
			callback(result);
	}

	/// <summary>
	/// The game request dialog; here the invite is written to the log and answered sent.
	/// </summary>
	public static void AppRequest(string message, object actionType, object objectId, IEnumerable<object> filters,
		IEnumerable<string> excludeIds, int? maxRecipients, string data, string title, Action<FBResult> callback)
	{
		var result = new FBResult();
		if (!IsLoggedIn)
		{
			result.Error = "not logged in";
		}
		else
		{
			string to = filters != null ? string.Join(",", filters) : string.Empty;
			Debug.Log("FB: app request from " + UserId + " to [" + to + "]: " + message);
			result.RawResult = new JObject { ["request"] = "standin-request", ["to"] = to }.ToString();
		}
		if (callback != null)
			callback(result);
	}

	private static JObject Data()
	{
		if (data == null)
		{
			using (Stream s = typeof(FB).Assembly.GetManifestResourceStream(DataResource))
			using (var reader = new StreamReader(s))
				data = JObject.Parse(reader.ReadToEnd());
		}
		return data;
	}
}
