/*
 * Shows or hides the Frame in a ComunicazionLabelModel parameter, setting its Label to "M" when
 * hiding and "N" when showing; CanExecute always allows it.
 */
using System;
using System.Windows.Input;
using JalriZa.Models;

namespace JalriZa.ViewModels.Commands
{
    class ComunicazioneImportanteCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // The parameter must be a ComunicazionLabelModel, otherwise the cast throws.
            var prm = (ComunicazionLabelModel)parameter;
            if (prm.Frame.IsVisible)
            {
                prm.Frame.IsVisible = false;
                prm.Label.Text = "M";
            }
            else
            {
                prm.Frame.IsVisible = true;
                prm.Label.Text = "N";
            }

        }
    }
}
