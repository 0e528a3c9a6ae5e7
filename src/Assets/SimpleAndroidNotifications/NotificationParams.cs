using System;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
    /// <summary>
    /// You can pass this structure as argument to setup your new notification.
    /// </summary>
    public class NotificationParams
    {
        /// <summary>
        /// Notification identifier. You can use this ID   to cancel your notification if it was not delivered yet.
        /// </summary>
        public int Id;

        /// <summary>
        /// Delay (after this moment the notification will be delivered).
        /// </summary>
        public TimeSpan Delay;

        /// <summary>
        /// Notification title.
        /// </summary>
        public string Title;

        /// <summary>
        /// Notification message.
        /// </summary>
        public string Message;

        /// <summary>
        /// Message that can be shown in the status bar.
        /// </summary>
        public string Ticker;

        /// <summary>
        /// Small Icon name. 
        /// Unity Player searches them in the device\Project\res\drawable-**dpi\
        /// </summary>
        public NotificationIcon SmallIcon;

        /// <summary>
        /// Small Icon color.
        /// </summary>
        public Color SmallIconColor;

        /// <summary>
        /// Large Icon name. 
        /// Unity Player searches them in the device\Project\res\drawable-**dpi\
        /// </summary>
        public string LargeIcon;

        /// <summary>
        /// Is notification can include default sound.
        /// </summary>
        public bool Sound = true;

        /// <summary>
        /// Is notification can vibrate.
        /// </summary>
        public bool Vibrate = true;

        /// <summary>
        /// Is notification can turn on LED on a device.
        /// </summary>
        public bool Light = true;
    }
}
