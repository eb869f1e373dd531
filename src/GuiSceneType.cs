/// <summary>
/// Six GUI scene kinds, numbered from Common at 0 through Tutorial at 5.
/// </summary>
enum GuiSceneType
{
	Common,
	Lobby,
	Location,
	Start,
	Auth,
	Tutorial,
}
