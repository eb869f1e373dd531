/// <summary>
/// Gender values Unknown 0, Male 1 and Female 2, so Unknown is the default.
/// </summary>
public enum GoogleGender
{
	Unknown,
	Male,
	Female
}
