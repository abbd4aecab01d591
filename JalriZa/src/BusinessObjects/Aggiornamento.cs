namespace JalriZa.BusinessObjects
{
    /// <summary>
    /// The update prompt shown at login, built by App.GetUpdate from the CHECK_VERSION answer.
    /// </summary>
    public class Aggiornamento
    {
        public Aggiornamento()
        {
        }

        /// <summary>
        /// True when the app cannot be used before updating.
        /// </summary>
        public bool obbligatorio { get; set; }
        public string titolo { get; set; }
        public string testo { get; set; }
    }
}
