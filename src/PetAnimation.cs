/// <summary>
/// Pet animations with explicit values Idle 0, Attack 1 and Win 2.
/// </summary>
enum PetAnimation
{
	Idle = 0,
	Attack = 1,
	Win = 2,
}
