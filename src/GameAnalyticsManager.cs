using System;
using System.Collections.Generic;

/// <summary>
/// Hands every analytics event on to each analytics system the start-up enabled, in the order they
/// were given.
/// </summary>
class GameAnalyticsManager
{
	private readonly List<IAnalyticsSystem> systems;

	public GameAnalyticsManager(AppConfig cfg, List<IAnalyticsSystem> systems, ILogger logger)
	{
		this.systems = systems;
	}

	public void TutorialEventSend(TutorialAnalyticsParams tutorialEvent)
	{
		send(s => s.TutorialEventSend(tutorialEvent));
	}

	public void UserLevelUpSend(int level, Dictionary<string, int> values)
	{
		send(s => s.UserLevelUpSend(level, values));
	}

	public void CustomEventSend(CustomEventData data)
	{
		send(s => s.CustomEventSend(data));
	}

	/// <summary>
	/// A purchase paid with real money in the store.
	/// </summary>
	public void RealPaymentSend(string paymentId, float inAppPrice, string inAppName, string inAppCurrencyISOCode)
	{
		send(s => s.RealPaymentSend(paymentId, inAppPrice, inAppName, inAppCurrencyISOCode));
	}

	private void send(Action<IAnalyticsSystem> action)
	{
		for (int i = 0; i < systems.Count; i++)
			action(systems[i]);
	}
}
