/*
 * ICommand that can always run; Execute replaces the main page with a new Notifiche page through
 * SwitchMainPage.
 */
using System;
using System.Windows.Input;
using JalriZa.AllView.Onboarding;

namespace JalriZa.ViewModels.Commands
{
	class BenvenutoProcediCommand : ICommand
	{
		public event EventHandler CanExecuteChanged;

		public bool CanExecute(object parameter)
		{
			return true;
		}

		public async void Execute(object parameter)
		{
			await SwitchMainPage.Switch(new Notifiche());
		}
	}
}
