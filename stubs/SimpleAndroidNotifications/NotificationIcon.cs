// Stand-in for the Simple Android Notifications plugin's NotificationIcon, the type of
// NotificationParams.SmallIcon: the plugin's icons are not here, and nothing names one.
namespace Assets.SimpleAndroidNotifications
{
	public enum NotificationIcon
	{
	}
}
