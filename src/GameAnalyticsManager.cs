using System;
using System.Collections.Generic;

/// <summary>
/// Hands every analytics event on to each analytics system the start-up enabled, in the order they
/// were given. A system that throws is logged and skipped, so the others still get the event.
/// </summary>
class GameAnalyticsManager
{
	private readonly List<IAnalyticsSystem> systems;
	private readonly ILogger logger;

	public GameAnalyticsManager(AppConfig cfg, List<IAnalyticsSystem> systems, ILogger logger)
	{
		this.systems = systems;
		this.logger = logger;
	}

	public void TutorialEventSend(TutorialAnalyticsParams tutorialEvent)
	{
		send("TutorialEventSend", s => s.TutorialEventSend(tutorialEvent));
	}

	public void UserLevelUpSend(int level, Dictionary<string, int> values)
	{
		send("UserLevelUpSend", s => s.UserLevelUpSend(level, values));
	}

	public void CustomEventSend(CustomEventData data)
	{
		send("CustomEventSend", s => s.CustomEventSend(data));
	}

	/// <summary>
	/// A purchase paid with real money in the store.
	/// </summary>
	public void RealPaymentSend(string paymentId, float inAppPrice, string inAppName, string inAppCurrencyISOCode)
	{
		send("RealPaymentSend", s => s.RealPaymentSend(paymentId, inAppPrice, inAppName, inAppCurrencyISOCode));
	}

	private void send(string eventName, Action<IAnalyticsSystem> action)
	{
		for (int i = 0; i < systems.Count; i++)
		{
			try
			{
				action(systems[i]);
			}
			catch (Exception ex)
			{
				if (logger != null)
					logger.Send("Analytics " + eventName + " failed in " + systems[i].GetType().Name, ex.ToString(), ErrorLevel.error);
			}
		}
	}
}
