/*
 * Wraps a Prenotazione for display, formatting its availability date and time as strings and
 * exposing the place and the cancellation deadline.
 */
using JalriZa.BusinessObjects;
using System;
using System.ComponentModel;

namespace JalriZa.ViewModels
{
    public class PrenotazioneViewModel : INotifyPropertyChanged
    {
        private readonly DateTime _dataDisponibilita;
        private readonly DateTime _dataFineCancellazione;

        /// <summary>
        /// Leaves both dates at the default DateTime value, and Luogo and Prenotazione null.
        /// </summary>
        public PrenotazioneViewModel() { }

        public PrenotazioneViewModel(Prenotazione disponibilita)
        {
            _dataDisponibilita = disponibilita.DataDisponibilita;
            _dataFineCancellazione = disponibilita.DataFineAnnullamentoPrenotazione;
            Luogo = disponibilita.Luogo;
            Prenotazione = disponibilita;
        }

        /// <summary>
        /// In these custom formats, "/" and ":" are replaced by the current culture's date and time
        /// separators.
        /// </summary>
        public string DataDisponibilita => _dataDisponibilita.ToString("dd/MM/yyyy");
        public string OraDisponibilita => _dataDisponibilita.ToString("HH:mm");

        public string Luogo { get; private set; }
        public DateTime DataFineCancellazionePrenotazione => _dataFineCancellazione;

        public Prenotazione Prenotazione;

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
