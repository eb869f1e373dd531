/// <summary>
/// Kinds of entity that the EntityManager keeps.
/// </summary>
enum EntityType
{
	Boss,
	Pet,
	Effect
}
