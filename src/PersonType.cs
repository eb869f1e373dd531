/// <summary>
/// Person types with a single member, Any, at value 0.
/// </summary>
internal enum PersonType
{
	Any
}
