using System;
using System.Collections.Generic;

namespace JalriZa.BusinessObjects
{
    /// <summary>
    /// A drug prescription, stored per user under "prescrizioni".
    /// </summary>
    public class Prescrizione
    {
        public Prescrizione()
        {
            Farmaci = new List<Farmaco>();
        }

        public string NRE { get; set; }
        public string NumeroRicetta { get; set; }
        public string Stato { get; set; }
        public DateTime DataPrescrizione { get; set; }
        public string CodiceEsenzione { get; set; }
        public string NotaAIFA { get; set; }
        public string QuesitoDiagnostico { get; set; }

        /// <summary>
        /// Never null: the CDA reader appends to it.
        /// </summary>
        public List<Farmaco> Farmaci { get; set; }
    }
}
