/*
 * Wraps Unity's Android notification API to schedule, cancel and clear local notifications and to
 * set the app badge count, all on one channel id. A static in-memory dictionary maps the caller's
 * string id to the integer id Android returns, which lets RemoveNotification cancel one specific
 * notification later. Entries exist only for notifications sent while the process runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Notifications.Android;
using UnityEngine;

namespace IxbeLor.Managers {
    public static class NotificationManager {
        private static string _androidChannelId = "plt_pns_channel_id";

        /// <summary>
        /// Sending twice with the same caller id overwrites the stored integer, so only the latest
        /// of those notifications can still be cancelled through this map.
        /// </summary>
        private static Dictionary<string, int> _androidNotificationIds = new Dictionary<string, int>();

        /// <summary>
        /// Registers the channel and sends an immediate notification carrying the badge number,
        /// with a count of 0 passed as -1. It then cancels every displayed notification, including
        /// that one and any others on screen.
        /// </summary>
        public static void SetApplicationBadgesCount(int badgesCount) {
            var channelId = _androidChannelId;

            AndroidNotificationCenter.RegisterNotificationChannel(new AndroidNotificationChannel(
                channelId,
                "Default Channel",
                "Generic Notifications",
                Importance.Default));

            AndroidNotificationCenter.SendNotification(
                new AndroidNotification(null, null, DateTime.Now) { Number = badgesCount == 0 ? -1 : badgesCount },
                channelId);

            AndroidNotificationCenter.CancelAllDisplayedNotifications();
        }

        public static void SendNotification(NotificationData notificationData) {
            SendAndroidSendNotification(notificationData);
        }

        public static void RemoveNotification(string notificationId) {
            RemoveAndroidNotification(notificationId);
        }

        /// <summary>
        /// Unknown ids are ignored, so a second call for the same id does nothing.
        /// </summary>
        public static void RemoveAndroidNotification(string notificationId) {
            if (_androidNotificationIds.ContainsKey(notificationId)) {
                //Remove notification from panel.
                AndroidNotificationCenter.CancelNotification(_androidNotificationIds[notificationId]);
                //Remove notification id from stored local dictionary..
                _androidNotificationIds.Remove(notificationId);
            }
        }

        private static void SendAndroidSendNotification(NotificationData notificationData) {
            string androidNotificationChannelId = _androidChannelId;

            // Counts channels whose Id matches. The High-importance channel is registered here
            // only when none exists, so a channel already created by SetApplicationBadgesCount
            // with Default importance is left as it is.
            if (AndroidNotificationCenter
                    .GetNotificationChannels().ToArray()
                    .Select(channel => channel.Id == androidNotificationChannelId)
                    .ToArray()
                    .Count(isIdSame => isIdSame) ==
                0) {
                AndroidNotificationCenter.RegisterNotificationChannel(new AndroidNotificationChannel {
                    Id = androidNotificationChannelId,
                    Name = "Default Channel",
                    Importance = Importance.High,
                    Description = "Generic notifications"
                });
            }

            // FireTime is local now plus the ScheduleTime offset; for example, an offset of two
            // hours schedules the notification two hours after this call.
            var currentNotification = new AndroidNotification {
                Title = notificationData.Title,
                Text = notificationData.Text,
                FireTime = DateTime.Now.Add(notificationData.ScheduleTime),
            };

            //Save notification id to local dictionary, so we can remove those notification in the future.
            _androidNotificationIds[notificationData.Id] =
                AndroidNotificationCenter.SendNotification(currentNotification, androidNotificationChannelId);
        }

        public static void RemoveAllDeliveredNotifications() {
            AndroidNotificationCenter.CancelAllDisplayedNotifications();
        }
    }
}
