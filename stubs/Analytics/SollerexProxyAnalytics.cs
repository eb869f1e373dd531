// Stands in for the Sollerex proxy analytics SDK (not the real SDK; nothing is sent anywhere):
// every event is written to the game's log.
using System.Collections.Generic;
using UnityEngine;

class SollerexProxyAnalytics : MonoBehaviour, IAnalyticsSystem
{
	private AnalyticsLog log;

	public void Init(AppConfig cfg, ILogger logger, string uid, bool loginNew)
	{
		log = new AnalyticsLog("SollerexProxy", uid, logger);
		log.Write("initialized for user " + uid + (loginNew ? " (new)" : string.Empty));
	}

	public void TutorialEventSend(TutorialAnalyticsParams tutorialEven) { log.TutorialEventSend(tutorialEven); }

	public void UserLevelUpSend(int level, Dictionary<string, int> values) { log.UserLevelUpSend(level, values); }

	public void AccrualResourcesSend(string currencyName, int amount, ResourcesAccuralType accrualType) { log.AccrualResourcesSend(currencyName, amount, accrualType); }

	public void InAppPurchase(ConsumptionResourcesData data) { log.InAppPurchase(data); }

	public void RealPaymentSend(string paymentId, float inAppPrice, string inAppName, string inAppCurrencyISOCode) { log.RealPaymentSend(paymentId, inAppPrice, inAppName, inAppCurrencyISOCode); }

	public void CustomEventSend(CustomEventData data) { log.CustomEventSend(data); }
}
