/// <summary>
/// Platforms iOS 0, Android 1, Web 2, Standalone 3 and Editor 4.
/// </summary>
enum TargetPlatform
{
	iOS,
	Android,
	Web,
	Standalone,
	Editor
}
