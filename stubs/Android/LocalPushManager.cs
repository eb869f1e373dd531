// Stands in for the Android local-notification plugin (not the OS notification service): the
// scheduled pushes are kept in memory and written to the log; nothing is ever shown.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LocalPush
{
	public class LocalPushManager : MonoBehaviour, ILocalPushStrategy
	{
		/// <summary>A push waiting for its time.</summary>
		public class ScheduledPush
		{
			public int Id;
			public string AlertAction;
			public string AlertBody;
			public DateTime FireDate;
		}

		// The device keeps one list of the app's notifications, whichever plugin object asks.
		private static readonly List<ScheduledPush> scheduled = new List<ScheduledPush>();
		private static int lastId;

		/// <summary>The pushes scheduled and not cancelled, in the order they were created.</summary>
		public IList<ScheduledPush> Scheduled
		{
			get { return scheduled.AsReadOnly(); }
		}

		public void CancelScheduledTasks()
		{
			Debug.Log("LocalPush: cancelled " + scheduled.Count + " scheduled push(es)");
			scheduled.Clear();
		}

		public int CreateLocalPush(string alertAction, string alertBody, DateTime fireDate)
		{
			var push = new ScheduledPush { Id = ++lastId, AlertAction = alertAction, AlertBody = alertBody, FireDate = fireDate };
			scheduled.Add(push);
			Debug.Log("LocalPush: #" + push.Id + " at " + fireDate.ToString("yyyy-MM-dd HH:mm:ss") + " \"" + alertAction + "\": " + alertBody);
			return push.Id;
		}

		/// <summary>
		/// Answers the id of the push the app was opened from; here it never is, so -1.
		/// </summary>
		public void GetNotificationId(Action<int> callback)
		{
			if (callback != null)
				callback(-1);
		}
	}
}
