// Stand-in for BoneLib.Notifications: a popup is printed as "[popup] TITLE: MESSAGE".
using System;

namespace BoneLib.Notifications
{
    public partial class Notification
    {
        public NotificationText Message { get; set; }
        public float PopupLength { get; set; }
        public bool ShowTitleOnPopup { get; set; }
        public NotificationText Title { get; set; }
        public NotificationType Type { get; set; }
    }
    public partial class NotificationText
    {
        public string Text;
        public static implicit operator NotificationText(string text) => new NotificationText { Text = text };
        public override string ToString() => Text;
    }
    public enum NotificationType
    {
        Information = 0,
    }
    public partial class Notifier
    {
        /// <summary>
        /// Prints the title even with ShowTitleOnPopup false and ignores PopupLength and Type,
        /// which BoneLib's in-game popup uses.
        /// </summary>
        public static void Send(Notification notification) =>
            Console.WriteLine("[popup] " + notification.Title + ": " + notification.Message);
    }
}
