using System;
using Newtonsoft.Json.Linq;

namespace JalriZa.BusinessObjects
{
    /// <summary>
    /// An appointment slot offered by the CUP (RVE27) or a booked appointment (RVE28, RVE137).
    /// Appointment, Slot and Location keep the FHIR resources as received, so a booking can send
    /// them back unchanged.
    /// </summary>
    public class Prenotazione
    {
        public Prenotazione()
        {
        }

        public JToken Appointment { get; set; }
        public JToken Slot { get; set; }
        public JToken Location { get; set; }

        /// <summary>
        /// Code of the CUP that holds the booking.
        /// </summary>
        public string CUP { get; set; }
        public string CodicePrenotazione { get; set; }
        public string Luogo { get; set; }
        public string StatoAppuntamento { get; set; }

        /// <summary>
        /// Start of the slot.
        /// </summary>
        public DateTime DataDisponibilita { get; set; }

        /// <summary>
        /// Last moment the booking can be cancelled (the appointment's "end").
        /// </summary>
        public DateTime DataFineAnnullamentoPrenotazione { get; set; }
    }
}
