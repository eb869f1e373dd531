/// <summary>
/// Wheel states None 0, Rotate 1 and Wait 2.
/// </summary>
enum WheelState
{
	None,
	Rotate,
	Wait,
}
