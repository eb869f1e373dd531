// Stands in for the DevToDev analytics SDK (not the real SDK; nothing is sent anywhere): every
// event is written to the game's log.
using System.Collections.Generic;
using Newtonsoft.Json;

class DevToDevAnalytics : IAnalyticsSystem
{
	private readonly string uid;
	private readonly ILogger logger;

	public DevToDevAnalytics(string uid, ILogger logger)
	{
		this.uid = uid;
		this.logger = logger;
		write("initialized for user " + uid);
	}

	public void TutorialEventSend(TutorialAnalyticsParams tutorialEven)
	{
		write("tutorial " + tutorialEven + " (" + (int)tutorialEven + ")");
	}

	public void UserLevelUpSend(int level, Dictionary<string, int> values)
	{
		write("level up " + level + " " + JsonConvert.SerializeObject(values));
	}

	public void AccrualResourcesSend(string currencyName, int amount, ResourcesAccuralType accrualType)
	{
		write("accrual " + amount + " " + currencyName + " " + accrualType);
	}

	public void InAppPurchase(ConsumptionResourcesData data)
	{
		write("in-app purchase " + JsonConvert.SerializeObject(data));
	}

	public void RealPaymentSend(string paymentId, float inAppPrice, string inAppName, string inAppCurrencyISOCode)
	{
		write("real payment " + paymentId + ": " + inAppName + " for " + inAppPrice + " " + inAppCurrencyISOCode);
	}

	public void CustomEventSend(CustomEventData data)
	{
		write("custom event " + data.GetType().Name + " " + JsonConvert.SerializeObject(data));
	}

	private void write(string message)
	{
		if (logger != null)
			logger.Send("DevToDev [" + uid + "]: " + message);
	}
}
