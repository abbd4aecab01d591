/*
 * Refreshes a CertificatiVM by setting Refreshing, awaiting RetrieveMetadata, then clearing
 * Refreshing; Execute is async void, so callers cannot await it.
 */
using System;
using System.Windows.Input;

namespace JalriZa.ViewModels.Commands
{
	public class RefreshCommand : ICommand
	{
		private CertificatiVM certificatiVM;
		public event EventHandler CanExecuteChanged;

		public RefreshCommand(CertificatiVM certificatiVM)
		{
			this.certificatiVM = certificatiVM;
		}
		public bool CanExecute(object parameter)
		{
			return true;
		}

		public async void Execute(object parameter)
		{
			certificatiVM.Refreshing = true;
			await certificatiVM.RetrieveMetadata();
			certificatiVM.Refreshing = false;

		}
	}
}
