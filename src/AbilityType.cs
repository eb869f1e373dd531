/// <summary>
/// A pet's ability, as pets.json gives it by number.
/// </summary>
enum AbilityType
{
	BombHorizontal,
	BombVertical,
	BombRound,
	Selector
}
