/// <summary>
/// An in-game purchase paid with game currency (IAnalyticsSystem.InAppPurchase). No caller fills
/// one yet, so it carries no parameters.
/// </summary>
class ConsumptionResourcesData
{
}
