/// <summary>
/// Six enums with implicit values from zero, except FB_Gender, where Male is one and Female two.
/// </summary>
public enum FB_AppRequestState
{
	Pending,
	Deleted
}

public enum FB_Gender
{
	Male = 1,
	Female
}

public enum FB_HttpMethod
{
	GET,
	POST,
	DELETE,
}

public enum FB_PermissionStatus
{
	Granted,
	Declined
}

public enum FB_ProfileImageSize
{
	large,
	normal,
	small,
	square,
}

public enum FB_RequestActionType
{
	Send,
	AskFor,
	Turn,
	Undefined
}
