/// <summary>
/// Purchase states PURCHASED 0, CANCELED 1 and REFUNDED 2, so PURCHASED is the zero default.
/// </summary>
public enum GooglePurchaseState
{
	PURCHASED,
	CANCELED,
	REFUNDED
}
