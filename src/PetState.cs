/// <summary>
/// Pet states with explicit values Inactive 0 and Active 1.
/// </summary>
enum PetState
{
	Inactive = 0,
	Active = 1
}
