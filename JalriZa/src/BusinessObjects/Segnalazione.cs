using System;
using System.Globalization;
using System.Net;

namespace JalriZa.BusinessObjects
{
    /// <summary>
    /// A service notice from the SEGNALAZIONI service, a JSON array of
    /// {"id", "Titolo", "Testo", "Data"}.
    /// </summary>
    public class Segnalazione
    {
        public Segnalazione()
        {
        }

        public string id { get; set; }
        public string Titolo { get; set; }

        /// <summary>
        /// HTML text; its links are kept, so "##" links open the in-app viewer.
        /// </summary>
        public string Testo { get; set; }

        /// <summary>
        /// Publication date; not shown when missing.
        /// </summary>
        public DateTime? Data { get; set; }

        /// <summary>
        /// The notice as one block of the notice page: the title is HTML-encoded, the text is
        /// inserted as it is.
        /// </summary>
        public string getHtml()
        {
            string html = "<div class=\"avviso\" data-key=\"" + WebUtility.HtmlEncode(id ?? "") + "\">\n";
            html += "    <h2>" + WebUtility.HtmlEncode(Titolo ?? "") + "</h2>\n";
            if (Data.HasValue)
            {
                html += "    <p class=\"data\">" + Data.Value.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + "</p>\n";
            }
            html += "    <p>" + (Testo ?? "") + "</p>\n";
            html += "</div>";
            return html;
        }
    }
}
