using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>
/// The Facebook sign-in and friend list. Login always ends, when it succeeds, in OnLogin with the
/// Facebook user id (the external uid) and the user's own entry; GetFriends ends in OnFriendsRecive.
/// Failures are only logged.
/// </summary>
class FacebookSocialNetwork
{
	private const string DEFAULT_FIELDS = "id,name,picture";
	private static readonly string[] READ_PERMISSIONS = { "public_profile", "user_friends" };

	public event Action<string, FriendData> OnLogin;
	public event Action<List<FriendData>> OnFriendsRecive;

	private readonly ILogger logger;

	public FacebookSocialNetwork(AppConfig cfg, ILogger logger)
	{
		this.logger = logger;
	}

	public void Login()
	{
		if (FB.IsInitialized)
			logIn();
		else
			FB.Init(logIn);
	}

	private void logIn()
	{
		FB.LogInWithReadPermissions(READ_PERMISSIONS, onLogInResult);
	}

	private void onLogInResult(FBResult result)
	{
		if (!succeeded("login", result))
			return;

		FB.API("me?fields=" + DEFAULT_FIELDS, onMe);
	}

	private void onMe(FBResult result)
	{
		if (!succeeded("me", result))
			return;

		FriendData self = readFriend(JObject.Parse(result.RawResult));
		logger.Send("Facebook login, extUid - " + self.uid);

		if (OnLogin != null)
			OnLogin(self.uid, self);
	}

	/// <summary>
	/// Friends of userId (the signed-in user when empty) with the given Graph fields (id, name and
	/// picture when empty), from the paging cursor after (the first page when empty).
	/// </summary>
	public void GetFriends(string userId, string fields, string after)
	{
		string query = (string.IsNullOrEmpty(userId) ? "me" : userId) + "/friends?fields="
			+ (string.IsNullOrEmpty(fields) ? DEFAULT_FIELDS : fields);
		if (!string.IsNullOrEmpty(after))
			query += "&after=" + after;

		FB.API(query, onFriends);
	}

	private void onFriends(FBResult result)
	{
		if (!succeeded("friends", result))
			return;

		var friends = new List<FriendData>();
		var data = JObject.Parse(result.RawResult)["data"] as JArray;
		if (data != null)
		{
			foreach (JToken item in data)
				friends.Add(readFriend((JObject)item));
		}
		logger.Send("Facebook friends received, count - " + friends.Count);

		if (OnFriendsRecive != null)
			OnFriendsRecive(friends);
	}

	private static FriendData readFriend(JObject user)
	{
		return new FriendData
		{
			uid = (string)user["id"],
			Name = (string)user["name"],
			AvatarUrl = (string)user.SelectToken("picture.data.url")
		};
	}

	private bool succeeded(string step, FBResult result)
	{
		if (result == null || result.Cancelled || !string.IsNullOrEmpty(result.Error) || string.IsNullOrEmpty(result.RawResult))
		{
			logger.Send("Facebook " + step + " failed: " + (result == null ? "no result" : result.Cancelled ? "cancelled" : result.Error), ErrorLevel.warning);
			return false;
		}
		return true;
	}
}
