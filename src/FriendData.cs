/// <summary>
/// Mutable record of one friend entry, filled entirely through public property setters.
/// </summary>
class FriendData {
	public FriendData() {
		
	}
	
	public UserData user { get; set; }
	public string uid { get; set; }
	public long lastLogin { get; set; }
	public int Rating { get; set; }
	public string AvatarUrl { get; set; }
	public string Name { get; set; }
}
