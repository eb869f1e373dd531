/*
 * Local push contract: CreateLocalPush returns an int, and notification ids arrive through a
 * callback.
 */
using System;

public interface ILocalPushStrategy
{
	void CancelScheduledTasks ();
	int CreateLocalPush (string alertAction, string alertBody, DateTime fireDate);
	void GetNotificationId (Action<int> callback);
}
