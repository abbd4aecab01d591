/*
 * View model for the notifications screen: it exposes toggle, loading and content-visibility
 * state, plus a proceed command that receives this instance.
 */
using JalriZa.ViewModels.Commands;
using System.ComponentModel;

namespace JalriZa.ViewModels
{
    public class NotificheVM : INotifyPropertyChanged
    {
        private bool toggled;
        private bool loading;
        private bool showContent;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool Toggled
        {
            get
            {
                return toggled;
            }
            set
            {
                // Toggled raises no PropertyChanged, unlike Loading and ShowContent, so the view
                // is not told when it changes.
                toggled = value;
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

        public bool ShowContent
        {
            get
            {
                return showContent;
            }
            set
            {
                if (showContent == value)
                    return;

                showContent = value;
                OnPropertyChanged("ShowContent");
            }
        }

        public NotificheProcediCommand NotificheProcediCommand { get; private set; }

        public NotificheVM()
        {
            // Content starts visible and not loading. These setters notify only on an actual
            // change, and no handler can be attached yet during construction.
            ShowContent = true;
            Loading = false;
            NotificheProcediCommand = new NotificheProcediCommand(this);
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
