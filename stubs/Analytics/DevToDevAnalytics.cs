// Stands in for the DevToDev analytics SDK (not the real SDK; nothing is sent anywhere): every
// event is written to the game's log.
class DevToDevAnalytics : AnalyticsLog
{
	public DevToDevAnalytics(string uid, ILogger logger) : base("DevToDev", uid, logger)
	{
		Write("initialized for user " + uid);
	}
}
