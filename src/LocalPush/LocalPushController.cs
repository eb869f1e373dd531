using System;
using UnityEngine;

namespace LocalPush
{
	/// <summary>
	/// Schedules the local pushes for when the player is away: energy full again, the next daily
	/// bonus due, and a return reminder. Init cancels the earlier pushes first, and schedules
	/// nothing while notifications are switched off.
	/// </summary>
	class LocalPushController : MonoBehaviour
	{
		private const int RETENTION_DAYS = 3;

		private ILocalPushStrategy strategy;
		private LocalizationManager loc;
		private PlayerPersistentData playerData;
		private ILogger logger;

		public void Init(ILocalPushStrategy manager, LocalizationManager loc, PlayerPersistentData playerData, GameAnalyticsManager analytics, ILogger logger)
		{
			this.strategy = manager;
			this.loc = loc;
			this.playerData = playerData;
			this.logger = logger;

			schedule();
		}

		private void schedule()
		{
			strategy.CancelScheduledTasks();

			if (!playerData.NotificationEnable)
			{
				logger.Send("LocalPush: notifications are off, nothing scheduled");
				return;
			}

			string title = loc.Translate("push_title");
			DateTime now = DateTime.Now;

			// Energy: when every missing unit has been restored.
			playerData.syncEnergy();
			long energySeconds = playerData.GetTotalEnergyTime();
			if (energySeconds > 0)
				strategy.CreateLocalPush(title, loc.Translate("notify_energy"), now.AddSeconds(energySeconds));

			// Daily bonus: due on the calendar day after the last one was taken (DailyBonusForm.HasBonus).
			// The first bonus comes after the tutorial, not at a time.
			if (!playerData.NeverGetBonus)
			{
				DateTime nextBonus = playerData.LastBonusTime.Date.AddDays(1);
				if (nextBonus > now)
					strategy.CreateLocalPush(title, loc.Translate("notify_daily_reward"), nextBonus);
			}

			strategy.CreateLocalPush(title, loc.Translate("notify_retention"), now.AddDays(RETENTION_DAYS));
		}
	}
}
