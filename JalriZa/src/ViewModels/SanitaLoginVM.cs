/*
 * Login view model that only creates a ComunicazioneImportanteCommand and keeps it in a private
 * field.
 */
using JalriZa.ViewModels.Commands;

namespace JalriZa.ViewModels
{
    class SanitaLoginVM
    {
        private JalriZa.ViewModels.Commands.ComunicazioneImportanteCommand comunicazioneImportanteCommand;

        public SanitaLoginVM()
        {
            comunicazioneImportanteCommand = new ComunicazioneImportanteCommand();
        }
    }
}
