/// <summary>
/// Two message kinds, with Reliable fixed at 0 and Unreliable at 1.
/// </summary>
public enum GP_RTM_MessageType
{
	Reliable = 0,
	Unreliable
}
