// Part of the analytics SDK stand-ins (not a real SDK; nothing is sent anywhere): writes every
// event to the game's log under the SDK's name. DevToDevAnalytics is one; SollerexProxyAnalytics
// hands on to one.
using System.Collections.Generic;
using Newtonsoft.Json;

class AnalyticsLog : IAnalyticsSystem
{
	private readonly string sdk;
	private readonly string uid;
	private readonly ILogger logger;

	public AnalyticsLog(string sdk, string uid, ILogger logger)
	{
		this.sdk = sdk;
		this.uid = uid;
		this.logger = logger;
	}

	public void TutorialEventSend(TutorialAnalyticsParams tutorialEven)
	{
		Write("tutorial " + tutorialEven + " (" + (int)tutorialEven + ")");
	}

	public void UserLevelUpSend(int level, Dictionary<string, int> values)
	{
		Write("level up " + level + " " + JsonConvert.SerializeObject(values));
	}

	public void AccrualResourcesSend(string currencyName, int amount, ResourcesAccuralType accrualType)
	{
		Write("accrual " + amount + " " + currencyName + " " + accrualType);
	}

	public void InAppPurchase(ConsumptionResourcesData data)
	{
		Write("in-app purchase " + JsonConvert.SerializeObject(data));
	}

	public void RealPaymentSend(string paymentId, float inAppPrice, string inAppName, string inAppCurrencyISOCode)
	{
		Write("real payment " + paymentId + ": " + inAppName + " for " + inAppPrice + " " + inAppCurrencyISOCode);
	}

	public void CustomEventSend(CustomEventData data)
	{
		Write("custom event " + data.GetType().Name + " " + JsonConvert.SerializeObject(data));
	}

	public void Write(string message)
	{
		if (logger != null)
			logger.Send(sdk + " [" + uid + "]: " + message);
	}
}
