/*
 * Holds a notification flag and a string in static fields with plain getters and setters, starting
 * as false and null; nothing synchronises them, so the last set wins.
 */
namespace JalriZa
{
    /// <summary>
    /// Process-wide values handed between the notification service and the pages.
    /// </summary>
    public static class Singleton
    {
        static bool isFromNotification;
        static string value;

        public static bool GetIsFromNotification()
        {
            return isFromNotification;
        }

        public static void SetIsFromNotification(bool fromNotification)
        {
            isFromNotification = fromNotification;
        }

        public static string GetValue()
        {
            return value;
        }

        public static void SetValue(string newValue)
        {
            value = newValue;
        }
    }
}
