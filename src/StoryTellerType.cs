/// <summary>
/// Story tellers None 0, then Boukan 1, Clue 2 and Boar 3.
/// </summary>
enum StoryTellerType
{
	None = 0,
	Boukan,
	Clue,
	Boar,
}
