/// <summary>
/// Editor notification kinds, numbered from Message at 0 through Error at 3.
/// </summary>
public enum SA_EditorNotificationType {
	Message,
	Achievement,
	Leaderboards,
	Error,
}
