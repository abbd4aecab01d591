namespace JalriZa.BusinessObjects
{
    /// <summary>
    /// One visit or exam of a visit prescription, read from an observation of the CDA document.
    /// </summary>
    public class Visita
    {
        public Visita()
        {
        }

        /// <summary>
        /// Code of the regional catalogue (CVP) of the prescribed service.
        /// </summary>
        public string CodiceCVP { get; set; }
        public string Display { get; set; }
        public string Versione { get; set; }
        public string Accorpamento { get; set; }
        public string Priorita { get; set; }
        public int QuantitaPrescritta { get; set; }
        public string NotaDelMedico { get; set; }
        public string QuesitoDiagnostico { get; set; }
        public string ReasonCode { get; set; }
        public string ReasonDisplay { get; set; }

        /// <summary>
        /// Filled from the RVE140 answer (the "descrizione" of the matching "codice").
        /// </summary>
        public string Descrizione { get; set; }

        /// <summary>
        /// The code sent to RVE140 and matched against its "cvp" entries: the CVP code itself.
        /// Nothing assigns it, so it is derived and not stored.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string Codice
        {
            get
            {
                return CodiceCVP;
            }
        }
    }
}
