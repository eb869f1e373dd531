using System;
using System.Linq;
using LocalPush;
using UnityEngine;
using Xunit;

// Local pushes in the booted game (TestGame), against the stand-in game server.
[Collection("Engine")]
public class ServicesTests
{
	[Fact]
	public void PushController_SchedulesEnergyBonusAndReturnPushes_AndNothingWhileNotificationsAreOff()
	{
		long refill = CommonConvertUtils.GetEpochTimeSec() + 120;
		using (var game = TestGame.AtLevel(11, energy: 97, more: p => { p.notification = true; p.user.energyMax = 100; p.user.energyTime = refill; }))
		{
			var loc = (LocalizationManager)TestGame.Field(game.Start, "localizationManager");
			var manager = game.Start.GetComponent<LocalPushManager>();

			Assert.Equal(new[] { "notify_energy", "notify_daily_reward", "notify_retention" }.Select(loc.Translate), manager.Scheduled.Select(p => p.AlertBody));
			Assert.All(manager.Scheduled, p => Assert.Equal(loc.Translate("push_title"), p.AlertAction));
			DateTime full = DateTimeOffset.FromUnixTimeSeconds(refill + 2 * 600).LocalDateTime;
			Assert.InRange((manager.Scheduled[0].FireDate - full).TotalSeconds, -2, 2);
			Assert.Equal(DateTime.Today.AddDays(1), manager.Scheduled[1].FireDate);

			// The next language load sets up the pushes again (StartGameManager): with notifications off
			// the earlier ones are cancelled and none is scheduled.
			game.Player.NotificationEnable = false;
			loc.ReInit(1049);
			Assert.True(Host.Run(0, 10, () => loc.Ready));
			Assert.Empty(manager.Scheduled);
		}
	}
}
