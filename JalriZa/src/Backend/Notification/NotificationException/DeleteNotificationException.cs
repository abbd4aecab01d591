/*
 * Exception that UnregisterDeviceAsync throws for any failure in removing the registration,
 * whatever the cause.
 */
using System;

namespace JalriZa.Backend.Notification.NotificationException
{
    public class DeleteNotificationException : Exception
    {
        public DeleteNotificationException()
        {

        }

        public DeleteNotificationException(string message) : base(message)
        {

        }
    }
}
