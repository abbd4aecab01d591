using Newtonsoft.Json.Linq;

namespace JalriZa.BusinessObjects
{
    /// <summary>
    /// A frequently asked question from the FAQ service.
    /// </summary>
    public class Faq
    {
        public Faq()
        {
        }

        /// <summary>
        /// Reads an entry of the FAQ answer, {"id", "Titolo", "Testo"}; a missing field stays null.
        /// </summary>
        public Faq(JObject jo)
        {
            id = jo.Value<string>("id");
            Titolo = jo.Value<string>("Titolo");
            Testo = jo.Value<string>("Testo");
        }

        public string id { get; set; }
        public string Titolo { get; set; }

        /// <summary>
        /// HTML text, inserted in the FAQ page as it is.
        /// </summary>
        public string Testo { get; set; }
    }
}
