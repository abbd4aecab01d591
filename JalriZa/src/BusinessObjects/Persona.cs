namespace JalriZa.BusinessObjects
{
    /// <summary>
    /// Name and contacts of a person, used for the family doctor ("medicoContatti").
    /// </summary>
    public class Persona
    {
        public Persona()
        {
        }

        public string Nome { get; set; }
        public string Cognome { get; set; }
        public string Telefono { get; set; }
        public string Cellulare { get; set; }
        public string Email { get; set; }
    }
}
