/*
 * Holds process-wide session state: one AppState instance owns a State object, and static
 * properties read or write its members, so any code can reach them without holding a reference.
 * BindableState hands out that same State for data binding. As a result, writes through the static
 * setters that map to notifying State properties refresh bound views. Several static names differ
 * from the State member they forward to, for example HasError for AppInErrorState, FromSpid for
 * IsFromSpid, FromCie for IsFromCie and MenuManager for Menu.
 */
using System;
using System.Collections.Generic;
using JalriZa.Models;
using Xamarin.Forms;

namespace JalriZa.State
{
    public sealed class AppState
    {
        /// <summary>
        /// The initial session has a fresh Menu and Consensi, empty lists and every listed flag
        /// false. IsUtentePrincipale is not set here and keeps State's default of true. Strings
        /// such as Token, JwtToken, LoginCF and CurrentCF start as null.
        /// </summary>
        private State state = new State() { 
            Menu= new Models.Menu(),
            Consensi = new Models.Consensi(),
            Tutelati = new List<String>(),
            RicetteAttive = new List<Object>(),
            RicetteErogate = new List<Object>(),
            AppInErrorState = false,
            PrenotazioneVisite = false,
            TutelatoPrenotazioneVisite = false,
            MainTutelatiPrenotazioneVisite = false,
            GotDatiContatto = false,
            GotDatiContattoCUP = false,
            ErrorsEncountered = false
        } ;

        /// <summary>
        /// Returns the live State rather than a copy, so bindings see the same values as the static
        /// accessors below.
        /// </summary>
        public static State BindableState
        {
            get {
                return Instance.state;
            }
        }



        public static bool FromSpid
        {
            set
            {
                Instance.state.IsFromSpid = value;
            }
            get
            {
                return Instance.state.IsFromSpid;
            }
        }

        public static bool FromCie
        {
            set
            {
                Instance.state.IsFromCie = value;
            }
            get
            {
                return Instance.state.IsFromCie;
            }
        }

        public static bool ErrorsEncountered
        {
            set
            {
                Instance.state.ErrorsEncountered = value;
            }
            get
            {
                return Instance.state.ErrorsEncountered;
            }
        }

        public static bool Tutore
        {
            set
            {
                Instance.state.Tutore = value;
            }
            get
            {
                return Instance.state.Tutore;
            }
        }

        public static bool Servito
        {
            set
            {
                Instance.state.Servito = value;
            }
            get
            {
                return Instance.state.Servito;
            }
        }

        public static string Token
        {
            set
            {
                Instance.state.Token = value;
            }
            get
            {
                return Instance.state.Token;
            }
        }

        /// <summary>
        /// HasError reads and writes State.AppInErrorState, which notifies under the name
        /// "AppInErrorState".
        /// </summary>
        public static bool HasError
        {
            set
            {
                Instance.state.AppInErrorState = value;
            }
            get
            {
                return Instance.state.AppInErrorState;
            }
        }

        public static string LoginCF
        {
            set
            {
                Instance.state.LoginCF = value;
            }
            get
            {
                return Instance.state.LoginCF;
            }
        }

        public static string CurrentCF
        {
            set
            {
                Instance.state.CurrentCF = value;
            }
            get
            {
                return Instance.state.CurrentCF;
            }
        }

        public static bool IsUtentePrincipale
        {
            set
            {
                Instance.state.IsUtentePrincipale = value;
            }
            get
            {
                return Instance.state.IsUtentePrincipale;
            }
        }

        public static bool PrenotazioneVisite
        {
            set
            {
                Instance.state.PrenotazioneVisite = value;
            }
            get
            {
                return Instance.state.PrenotazioneVisite;
            }
        }

        public static bool TutelatoPrenotazioneVisite
        {
            set
            {
                Instance.state.TutelatoPrenotazioneVisite = value;
            }
            get
            {
                return Instance.state.TutelatoPrenotazioneVisite;
            }
        }

        public static bool MainTutelatiPrenotazioneVisite
        {
            set
            {
                Instance.state.MainTutelatiPrenotazioneVisite = value;
            }
            get
            {
                return Instance.state.MainTutelatiPrenotazioneVisite;
            }
        }

        /// <summary>
        /// Read-only: the Menu object set by the initializer stays the same for the whole run,
        /// though its own contents can change.
        /// </summary>
        public static Models.Menu MenuManager{
            get { 
                return Instance.state.Menu; }
        }

        /// <summary>
        /// Every caller shares the same Consensi object; loading or saving it for a given cf is
        /// done through its own methods.
        /// </summary>
        public static Models.Consensi Consensi
        {
            get
            {
                return Instance.state.Consensi;
            }
        }

        /// <summary>
        /// Replacing the list through this setter raises no PropertyChanged, because State.Tutelati
        /// does not notify.
        /// </summary>
        public static List<String> Tutelati
        {
            get
            {
                return Instance.state.Tutelati;
            }

            set
            {
                Instance.state.Tutelati = value;
            }
        }

        /// <summary>
        /// GotDatiContatto and GotDatiContattoCUP are plain auto-properties in State, so changes
        /// made here never notify bindings.
        /// </summary>
        public static bool GotDatiContatto
        {
            get
            {
                return Instance.state.GotDatiContatto;
            }

            set
            {
                Instance.state.GotDatiContatto = value;
            }
        }

        public static bool GotDatiContattoCUP
        {
            get
            {
                return Instance.state.GotDatiContattoCUP;
            }

            set
            {
                Instance.state.GotDatiContattoCUP = value;
            }
        }

        public static string JwtToken
        {
            get
            {
                return Instance.state.JwtToken;
            }

            set
            {
                Instance.state.JwtToken = value;
            }
        }


        public AppState()
        {
        }

        /// <summary>
        /// Created once at type initialization; every static member above reads and writes state
        /// through this instance.
        /// </summary>
        public static AppState Instance
        {
            get;
        } = new AppState();
    }
}
