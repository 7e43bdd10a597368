/*
 * Plain value struct for a notification; an unset ScheduleTime is TimeSpan.Zero.
 */
using System;

namespace IxbeLor.Managers
{
    public struct NotificationData
    {
        public string Id;
        public string Title;
        public string Text;
        public TimeSpan ScheduleTime;
    }
}
