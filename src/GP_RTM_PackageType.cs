/// <summary>
/// Package kinds RELIABLE and UNRELIABLE, implicitly numbered 0 and 1.
/// </summary>
public enum GP_RTM_PackageType
{
	RELIABLE,
	UNRELIABLE
}
