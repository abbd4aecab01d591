/*
 * Handles a switch's Toggled event by registering or unregistering the device through the
 * ImpostazioniVM's NotificationRegisterClient, with the app menu's loading overlay shown during
 * the call. If the call fails with the matching NotificationException, the user gets an alert and
 * ImpostazioniVM.NotificationEnabled is set back to its previous value. UpdateFromCode is raised
 * just before that reset, so the next Execute call only clears the flag instead of calling the
 * client again for the reverted value.
 */
using System;
using System.Windows.Input;
using JalriZa.AllView.Onboarding;
using JalriZa.Backend.Notification;
using NotificationException = JalriZa.Backend.Notification.NotificationException;
using Xamarin.Forms;

namespace JalriZa.ViewModels.Commands
{
    class NotificationEnableCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// When true, the next Execute does nothing but set it back to false; starts false.
        /// </summary>
        public bool UpdateFromCode { get; set; }

        public ImpostazioniVM ImpostazioniVM { get; set; }

        public NotificationEnableCommand(ImpostazioniVM impostazioniVM)
        {
            ImpostazioniVM = impostazioniVM;
            UpdateFromCode = false;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public async void Execute(object parameter)
        {
            if (!UpdateFromCode)
            {
                ((App)Application.Current).menuView.LoadingOverlay.IsVisible = true;
                // The parameter must be ToggledEventArgs: Value true registers, false unregisters.
                if (((ToggledEventArgs)parameter).Value)
                {
                    try
                    {
                        await ImpostazioniVM.NotificationRegisterClient.RegisterDeviceAsync();
                    }
                    catch (NotificationException.CreateNotificationException)
                    {
                        await Application.Current.MainPage.DisplayAlert("Impossibile attivare le notifiche", "É accaduto un errore durante l'attivazione delle notiche. Riprova più tardi", "OK");
                        // Set before reverting NotificationEnabled so the Execute that follows the
                        // revert skips the client call.
                        UpdateFromCode = true;
                        ImpostazioniVM.NotificationEnabled = false;
                    }
                }

                else
                {
                    try
                    {
                        await ImpostazioniVM.NotificationRegisterClient.UnregisterDeviceAsync();
                    }
                    catch (NotificationException.DeleteNotificationException)
                    {
                        await Application.Current.MainPage.DisplayAlert("Impossibile disattivare le notifiche", "É accaduto un errore durante la disattivazione delle notiche. Riprova più tardi", "OK");
                        UpdateFromCode = true;
                        ImpostazioniVM.NotificationEnabled = true;
                    }
                }
                ((App)Application.Current).menuView.LoadingOverlay.IsVisible = false;
            }
            else
            {
                UpdateFromCode = false;
            }
        }
    }
}
