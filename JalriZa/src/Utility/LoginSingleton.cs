/*
 * Holds one Aggiornamento and one list of Segnalazione objects for the whole process, exposed
 * through static get and set methods that all act on one private instance. demoVersion is a
 * separate static auto-property that does not go through the instance.
 */
using System.Collections.Generic;
using JalriZa.BusinessObjects;
using JalriZa.Backend.AppVersion.Model;
using Aggiornamento = JalriZa.BusinessObjects.Aggiornamento;
using Newtonsoft.Json.Linq;

namespace JalriZa.Utility
{
    public sealed class LoginSingleton
    {
        private LoginSingleton()
        {
        }

        private Aggiornamento agg;
        private List<Segnalazione> list;
        private bool fromSpid;

        public static DemoVersionResponse demoVersion { get; set; }


        /// <summary>
        /// Built at type initialization, and the private constructor prevents any other instance
        /// from being created, so all callers share these fields.
        /// </summary>
        private static readonly LoginSingleton instance = new LoginSingleton();

        public static LoginSingleton Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Stores the reference as given; a null value is accepted and later returned by
        /// getAggiornamento.
        /// </summary>
        public static void setAggiornamento(Aggiornamento value){
            Instance.agg = value;
        }

        public static void setSegnalazioni(List<Segnalazione> value){
            Instance.list = value;
        }

        public static Aggiornamento getAggiornamento(){
            return Instance.agg;
        }

        public static List<Segnalazione> getSegnalazioni(){
            return Instance.list;
        }

        public static JObject GetJSon()
        {

            JObject json = new JObject();

            return json;


        }

        public static void SetJSon(JObject jo)
        {

        }

    }
}
