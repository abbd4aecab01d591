/*
 * Exception that UpdateRegisterDeviceAsync throws for every failure in its update request,
 * replacing the original error.
 */
using System;

namespace JalriZa.Backend.Notification.NotificationException
{
    class UpdateNotificationException : Exception
    {
        public UpdateNotificationException()
        {

        }

        public UpdateNotificationException(string message) : base(message)
        {

        }
    }
}
