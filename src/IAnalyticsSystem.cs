/*
 * Analytics sink contract with one call for each report: tutorial steps, level-ups with named
 * integer values, currency accruals, in-app purchases, real-money payments and custom events.
 */
using System.Collections.Generic;

internal interface IAnalyticsSystem
{
    void TutorialEventSend(TutorialAnalyticsParams tutorialEven);
    void UserLevelUpSend(int level, Dictionary<string, int> values);
    void AccrualResourcesSend(string currencyName, int amount, ResourcesAccuralType accrualType);
    void InAppPurchase(ConsumptionResourcesData data);
    void RealPaymentSend(string paymentId, float inAppPrice, string inAppName, string inAppCurrencyISOCode);
    void CustomEventSend(CustomEventData data);
}
