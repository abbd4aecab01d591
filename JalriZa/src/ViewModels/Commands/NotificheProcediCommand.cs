/*
 * Leaves the notification onboarding step: it flags NotificheVM as loading, hides its content,
 * then switches the main page to a Loading page built from the NotificheVM's Toggled value.
 */
using System;
using System.Windows.Input;
using JalriZa.AllView.Onboarding;

namespace JalriZa.ViewModels.Commands
{
    public class NotificheProcediCommand : ICommand
    {
        public NotificheVM NotificheVM { get; private set; }
        public event EventHandler CanExecuteChanged;

        public NotificheProcediCommand(NotificheVM notificheVM)
        {
            NotificheVM = notificheVM;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public async void Execute(object parameter)
        {
            NotificheVM.Loading = true;
            NotificheVM.ShowContent = false;
            await SwitchMainPage.Switch(new Loading(NotificheVM.Toggled));
        }
    }
}
