/// <summary>
/// The game's currencies; game.xml, the server and the saved profile use the same numbers.
/// </summary>
enum CurrencyType
{
	GOLD = 1,
	PLATINA = 2,
	EMERALD = 3,
	KEY = 4,
	ENERGY_EXTENSION = 5
}
