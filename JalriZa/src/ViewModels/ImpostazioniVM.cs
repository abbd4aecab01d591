/*
 * Settings view model holding the notification toggle state, a loading flag, and the client and
 * command used to change notification registration.
 */
using JalriZa.Backend.Notification;
using JalriZa.State;
using JalriZa.ViewModels.Commands;
using System.ComponentModel;

namespace JalriZa.ViewModels
{
    class ImpostazioniVM : INotifyPropertyChanged
    {
        private bool notificationEnabled;
        private bool loading;

        public NotificationRegisterClient NotificationRegisterClient { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool NotificationEnabled
        {
            get
            {
                return notificationEnabled;
            }
            set
            {
                if (notificationEnabled == value)
                    return;

                notificationEnabled = value;
                OnPropertyChanged("NotificationEnabled");
            }
        }

        public bool Loading
        {
            get
            {
                return loading;
            }

            set
            {
                if (loading == value)
                    return;

                loading = value;
                OnPropertyChanged("Loading");
            }
        }

        public NotificationEnableCommand NotificationEnableCommand { get; set; }

        public ImpostazioniVM()
        {
            // The command receives this instance while it is still being constructed, before
            // NotificationEnabled has been read.
            NotificationEnableCommand = new NotificationEnableCommand(this);
            NotificationRegisterClient = new NotificationRegisterClient();
            // Store.Get throws when notification_enable has never been stored for the current CF,
            // so construction fails in that case. Otherwise the stored bool sets the initial state
            // of the toggle.
            NotificationEnabled = Store.Get<bool>("notification_enable", AppState.CurrentCF);
        }

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
