/// <summary>
/// Pet types None at 0, five colors at 1 to 5, and a last member at 6.
/// </summary>
enum PetType
{
	None,
	Yellow,
	Red,
	Purple,
	Blue,
	Green,
	Сount
}
