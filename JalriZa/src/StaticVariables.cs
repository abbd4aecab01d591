using System;
using JalriZa.Utiliy;
using Xamarin.Forms;

namespace JalriZa
{
    public static class StaticVariables
    {
        public static string VERSIONE = "1.0.0";

        #region Servizi

        /// <summary>
        /// Base address of every service: the environment variable JALRIZA_SERVER_URL, or
        /// http://127.0.0.1:5080 when it is not set. A trailing '/' is dropped.
        /// </summary>
        public static readonly string SERVER = ReadServer();

        private static string ReadServer()
        {
            string server = Environment.GetEnvironmentVariable("JALRIZA_SERVER_URL");
            if (string.IsNullOrWhiteSpace(server))
            {
                server = "http://127.0.0.1:5080";
            }
            return server.Trim().TrimEnd('/');
        }

        // Credenziali: segnaposto, come gli altri del codice
        public static string AWS_API_KEY = "<AWS_API_KEY>";
        public static string username139_140 = "<RVE139_140_USERNAME>";
        public static string password139_140 = "<RVE139_140_PASSWORD>";

        // Versione, avvisi, FAQ, account
        public static string CHECK_VERSION = SERVER + "/check_version";
        public static string DEMO_VERSION = SERVER + "/demo_version";
        public static string SEGNALAZIONI = SERVER + "/segnalazioni";
        public static string FAQ = SERVER + "/faq";
        public static string RESET_PASSWORD = SERVER + "/reset_password";
        public static string CHANGE_PASSWORD = SERVER + "/change_password";
        public static string CHANGE_DATA = SERVER + "/change_data";

        // Login e assistiti; GET_ASSISTANCE and GET_RELATIONS are followed directly by the CF
        public static string RVE1A = SERVER + "/rve1a";
        public static string GET_ASSISTANCE = SERVER + "/get_assistance/";
        public static string GET_RELATIONS = SERVER + "/get_relations/";

        /// <summary>
        /// Format string: {0} is the patient's MPI.
        /// </summary>
        public static string PATIENTANONYMISATION = SERVER + "/patientanonymisation?mpi={0}";

        // Paziente e medico
        public static string RVE18 = SERVER + "/rve18";
        public static string RVE15 = SERVER + "/rve15";
        public static string RVE122 = SERVER + "/rve122";

        /// <summary>
        /// Not a service: the RVE15 answer used when the patient has no doctor code (CREG), a
        /// doctor with empty name and phone.
        /// </summary>
        public static string MEDICO_JSON = "{\"dati\":[{\"nm\":\"\",\"cn\":\"\",\"amb\":[{\"tel\":\"\",\"via\":\"\",\"co\":\"\",\"pv\":\"\",\"orari\":[]}]}]}";

        // Documenti (ricette farmaceutiche, visite, certificati, consensi)
        public static string ITI67 = SERVER + "/iti67";
        public static string DOC_XML = SERVER + "/doc_xml/";
        public static string GET_PDF_REFERTO = SERVER + "/get_pdf_referto";
        public static string RVE10 = SERVER + "/rve10";
        public static string RVE11 = SERVER + "/rve11";
        public static string RVE12 = SERVER + "/rve12";
        public static string RVE13 = SERVER + "/rve13";
        public static string RVE14 = SERVER + "/rve14";
        public static string RVE21 = SERVER + "/rve21";

        // Prenotazione visite
        public static string RVE27 = SERVER + "/rve27";
        public static string RVE28 = SERVER + "/rve28";

        /// <summary>
        /// Followed by the relative reference of a booked appointment's PDF (for example
        /// "Binary/123"), without a leading '/'.
        /// </summary>
        public static string RVE28_BASE = SERVER + "/rve28_base/";
        public static string RVE29 = SERVER + "/rve29";
        public static string RVE137 = SERVER + "/rve137";
        public static string RVE138 = SERVER + "/rve138";
        public static string RVE139 = SERVER + "/rve139";
        public static string RVE140 = SERVER + "/rve140";

        // Consensi: BASE_URL + CUD_URL + SET_CONSENTS_URL
        public static string BASE_URL = SERVER;
        public static string CUD_URL = "/cud";
        public static string SET_CONSENTS_URL = "/set_consents";
        public static string POST_CONSENSI = SERVER + "/post_consensi";

        // Notifiche; REGISTER_DEVICE is also followed by "/<sha>/<token>" for the DELETE
        public static string REGISTER_NOTIFICATIONS = SERVER + "/register_notifications";
        public static string UNREGISTER_NOTIFICATIONS = SERVER + "/unregister_notifications";
        public static string REGISTER_DEVICE = SERVER + "/register_device";

        #endregion

        #region Tempi e date

        /// <summary>
        /// Milliseconds a request may take.
        /// </summary>
        public static int SOCKET_TIMEOUT = 30000;

        /// <summary>
        /// Days searched back when the whole drug prescription range is fetched again (ten years).
        /// </summary>
        public static int SearchRangeInDays = 3650;

        /// <summary>
        /// Minutes after the token time within which a resumed session is still valid.
        /// </summary>
        public static double LoginTimeoutInMinutes = 30;

        /// <summary>
        /// Minutes after the last update after which a resumed session downloads the data again.
        /// </summary>
        public static double ForceRefreshInMinutes = 15;

        /// <summary>
        /// Start of the first download of a user's documents and of the yearly history windows.
        /// </summary>
        public static DateTime FIRST_DATE = new DateTime(2018, 1, 1);
        public static DateTime FIRST_DATE_RICETTE = new DateTime(2018, 1, 1);
        public static DateTime FIRST_DATE_VISITE = new DateTime(2018, 1, 1);

        #endregion

        #region Colori

        public static Color BLACK = Color.Black;
        public static Color WHITE = Color.White;
        public static Color PRIMARY = Color.FromHex("#1B7EA9");
        public static Color DISABLED = Color.FromHex("#AAAAAA");
        public static Color RED = Color.FromHex("#C0392B");
        public static Color INFO = Color.FromHex("#008DA6");
        public static Color DEFAULT = Color.FromHex("#D3D3D3");
        public static Color GREEN = Color.FromHex("#2E7D32");
        public static Color ORANGE = Color.FromHex("#E67E22");

        #endregion

        /// <summary>
        /// Stores the patient's age, gender, city and doctor, encrypted under user, as
        /// AppInfoUtil.Set does.
        /// </summary>
        public static void Set(string age, string gender, string user, string city, string mmg)
        {
            AppInfoUtil.Set(age, gender, user, city, mmg);
        }

        public enum StatiRicettaVisita
        {
            DISPONIBILE,
            IN_CARICO,
            EROGATA,
            ANNULLATA
        }

        public enum StatiPrenotazione
        {
            InAttesaRicontatto,
            NonPrenotabile,
            NonPrenotabileBrancaTre,
            PrenotabileForm,
            PrenotabileStandard,
            PrenotabileUrgente,
            PresaInCarico
        }

        /// <summary>
        /// Priority of a visit prescription: U urgent, B short, D deferred, P planned.
        /// </summary>
        public enum Priorita_TipoEnum
        {
            U,
            B,
            D,
            P
        }

        public enum ButtonActionKeyDettaglio
        {
            Archivia,
            ChiamaCUP,
            ContattaCUP,
            DettaglioPrenotazione,
            EsportaRicetta,
            RichiestaContatto
        }

        /// <summary>
        /// Answer of an online booking search (RVE27): NONE before any answer, Disponibilita with
        /// free slots, Form when the user has to ask the CUP for a call back, Diretta when the
        /// service is taken at the counter without booking (accettazione diretta).
        /// </summary>
        public enum RispostaPrenotazione
        {
            NONE,
            Form,
            Diretta,
            Disponibilita
        }
    }
}
