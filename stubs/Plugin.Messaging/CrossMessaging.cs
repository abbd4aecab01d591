// Stand-in for Plugin.Messaging (not served here): the dialer, SMS and e-mail tasks hand the
// request to the device, which here means printing what would be sent.
using System;

namespace Plugin.Messaging
{
    public interface IPhoneCallTask
    {
        bool CanMakePhoneCall { get; }
        void MakePhoneCall(string number, string name = null);
    }

    public interface ISmsTask
    {
        bool CanSendSms { get; }
        void SendSms(string recipient, string message);
    }

    public interface IEmailTask
    {
        bool CanSendEmail { get; }
        void SendEmail(string to, string subject, string message);
    }

    public class EmailSettings
    {
        public bool UseStrictMode { get; set; }
    }

    public class MessagingSettings
    {
        public EmailSettings Email { get; } = new EmailSettings();
    }

    public interface IMessaging
    {
        IPhoneCallTask PhoneDialer { get; }
        ISmsTask SmsMessenger { get; }
        IEmailTask EmailMessenger { get; }
        MessagingSettings Settings();
    }

    public static class CrossMessaging
    {
        public static IMessaging Current { get; set; } = new DeviceMessaging();
    }

    class DeviceMessaging : IMessaging, IPhoneCallTask, ISmsTask, IEmailTask
    {
        readonly MessagingSettings settings = new MessagingSettings();

        public IPhoneCallTask PhoneDialer => this;
        public ISmsTask SmsMessenger => this;
        public IEmailTask EmailMessenger => this;
        public MessagingSettings Settings() => settings;

        /// <summary>
        /// Always true in this stub, which then just prints each request; the plugin asks the
        /// device whether it can dial, text or mail.
        /// </summary>
        public bool CanMakePhoneCall => true;
        public bool CanSendSms => true;
        public bool CanSendEmail => true;

        public void MakePhoneCall(string number, string name = null)
        {
            if (string.IsNullOrWhiteSpace(number)) throw new ArgumentNullException(nameof(number));
            Console.WriteLine("[dialer] call " + number + (name != null ? " (" + name + ")" : ""));
        }

        public void SendSms(string recipient, string message)
        {
            Console.WriteLine("[sms] to " + recipient + ": " + message);
        }

        public void SendEmail(string to, string subject, string message)
        {
            if (settings.Email.UseStrictMode && (string.IsNullOrWhiteSpace(to) || !to.Contains("@")))
                throw new ArgumentException("Invalid e-mail address", nameof(to));
            Console.WriteLine("[email] to " + to + " subject " + subject + ": " + message);
        }
    }
}
