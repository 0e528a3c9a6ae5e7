// Stand-in for Stan's Assets' Android local notifications: a device that shows none. Scheduling
// and cancelling print what was asked.
using UnityEngine;

public class AndroidNotificationManager : SA_Singleton<AndroidNotificationManager>
{
	public void ScheduleLocalNotification(string title, string message, int time)
	{
		Debug.Log("Notification scheduled in " + time + " s: " + title + ": " + message);
	}

	public void CancelAllLocalNotifications()
	{
		Debug.Log("Notifications: all cancelled");
	}
}
