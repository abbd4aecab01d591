namespace JalriZa.BusinessObjects
{
    /// <summary>
    /// A drug of a prescription or of the dispensed list.
    /// </summary>
    public class Farmaco
    {
        public Farmaco()
        {
        }

        public string AIC { get; set; }
        public string DescrizioneAIC { get; set; }
        public string CodiceGruppoDiEquivalenza { get; set; }
        public string DescrizioneGruppoDiEquivalenza { get; set; }
        public string CodiceNonSostituibilita { get; set; }
        public string PrincipioAttivo { get; set; }
        public string NoteDelMedico { get; set; }
        public int Quantita { get; set; }
        public decimal Prezzo { get; set; }

        /// <summary>
        /// "dd MM yyyy" (for example "03 06 2024"), or "prescritto" for a drug that has only been
        /// prescribed.
        /// </summary>
        public string DataUltimoAcquisto { get; set; }
    }
}
