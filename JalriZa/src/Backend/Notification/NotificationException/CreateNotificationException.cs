/*
 * Exception that RegisterDeviceAsync throws in place of any failure while registering this device.
 */
using System;

namespace JalriZa.Backend.Notification.NotificationException
{
    public class CreateNotificationException : Exception
    {
        public CreateNotificationException()
        {

        }

        public CreateNotificationException(string message) : base(message)
        {

        }
    }
}
