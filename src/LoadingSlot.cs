/// <summary>
/// Pairs an integer slot id with a url string.
/// </summary>
struct LoadingSlot
{
	public int slotId;
	public string url;
}
