/// <summary>
/// Loading targets Lobby at 0 and Location at 1.
/// </summary>
enum LoadingType
{
	Lobby,
	Location,
}
