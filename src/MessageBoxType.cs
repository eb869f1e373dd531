/// <summary>
/// Message box kinds Empty 0, TwoButtonsMessage 1 and OneButtonMessage 2.
/// </summary>
enum MessageBoxType
{
	Empty,
	TwoButtonsMessage,
	OneButtonMessage,
}
