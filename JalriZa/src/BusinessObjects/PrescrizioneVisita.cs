using System;
using System.Collections.Generic;
using JalriZa.State;

namespace JalriZa.BusinessObjects
{
    /// <summary>
    /// A visit prescription with its booking state, stored per user under "prescrizioniVisite".
    /// </summary>
    public class PrescrizioneVisita
    {
        public PrescrizioneVisita()
        {
            Visite = new List<Visita>();
        }

        // Dati della ricetta (ITI67 e documento CDA)
        public string NRE { get; set; }
        public string NumeroRicetta { get; set; }
        public string Url { get; set; }

        /// <summary>
        /// Workflow state: DISPONIBILE, IN_CARICO, EROGATA or ANNULLATA.
        /// </summary>
        public string Stato { get; set; }

        /// <summary>
        /// Priority letter U, B, D or P.
        /// </summary>
        public string Priorita { get; set; }
        public DateTime DataPrescrizione { get; set; }
        public string MedicoPrescrittoreCF { get; set; }
        public string MedicoPrescrittoreNome { get; set; }
        public string MedicoPrescrittoreCognome { get; set; }
        public string AziendaULSSDelMedico { get; set; }
        public string Esenzione { get; set; }
        public string EsenzioneDescrizione { get; set; }
        public string CodeSystem { get; set; }

        /// <summary>
        /// Never null: the CDA reader clears and refills it.
        /// </summary>
        public List<Visita> Visite { get; set; }

        // Dettagli RVE140
        public bool Prenotabile { get; set; }
        public bool Form { get; set; }
        public bool Laboratorio { get; set; }
        public bool Chiamata { get; set; }

        /// <summary>
        /// The document or its details could not be read; the next sync tries again.
        /// </summary>
        public bool InError { get; set; }
        public bool Archiviata { get; set; }

        // Prenotazione
        /// <summary>
        /// Code of the authority that took the prescription in charge (from the workflow
        /// document).
        /// </summary>
        public string AULSSErogazionePrestazionePrenotata { get; set; }

        /// <summary>
        /// Code of the CUP chosen for the online booking.
        /// </summary>
        public string CUPSelezionato { get; set; }
        public Prenotazione PrenotazioneBooked { get; set; }
        public bool PrenotataInApp { get; set; }

        // Richiesta di contatto (RVE138)
        public bool AttesaRicontatto { get; set; }
        public CUP CupContatto_RVE138 { get; set; }
        public string IdAppuntamento { get; set; }
        public string Request138JSON { get; set; }
        public DateTime DataRichiestaContatto { get; set; }
        public DateTime DataScadenzaContatto { get; set; }

        /// <summary>
        /// Writes this prescription into the stored list of the current profile
        /// (AppState.CurrentCF): every stored entry with the same NumeroRicetta is replaced by it,
        /// or it is appended when there is none. As with SetPrescrizioniVisite, nothing is written
        /// without a session token.
        /// </summary>
        public void Save()
        {
            string user = AppState.CurrentCF;
            List<PrescrizioneVisita> prescrizioni = BackendManager.GetPrescrizioniVisite(user);

            bool trovata = false;
            for (int i = 0; i < prescrizioni.Count; i++)
            {
                if (prescrizioni[i].NumeroRicetta == NumeroRicetta)
                {
                    prescrizioni[i] = this;
                    trovata = true;
                }
            }
            if (!trovata)
            {
                prescrizioni.Add(this);
            }

            BackendManager.SetPrescrizioniVisite(prescrizioni, user);
        }
    }
}
