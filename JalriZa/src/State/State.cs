/*
 * Holds the session's identity, tokens and flags as an observable object, used as a binding source
 * through AppState.BindableState. Most properties follow one pattern: store the value, then raise
 * PropertyChanged with the property's name as a literal string. No setter compares the old and new
 * values, so assigning an unchanged value still raises the event. Tutelati and the auto-properties
 * at the end store their values silently, so bindings do not learn of those changes. LoginMPI,
 * CanRate and QueryStoricaEffettuata have no forwarding property in AppState and are reached only
 * through the State object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace JalriZa.State
{
    public class State : INotifyPropertyChanged
    {
        private string _loginCF;
        private string _currentCF;
        private string _loginMPI;
        private string _token;
        private bool _servito;
        private bool _tutore;
        private bool _prenotazioneVisite;
        private bool _tutelatoPrenotazioneVisite;
        private bool _mainTutelatiPrenotazioneVisite;
        private bool _isFromSpid;
        private bool _isFromCie;
        private bool _errorsEncountered;
        private string _jwtToken;
        private bool _canRate;
        private bool _appInErrorState;
        private List<String> _tutelati;
        private bool _queryStoricaEffettuata;
        /// <summary>
        /// Starts as true, so a new session counts as the main user until something sets it to
        /// false. AppState's initializer does not override this value.
        /// </summary>
        private bool _isUtentePrincipale = true;

        /// <summary>
        /// Handlers run synchronously inside each setter, on the caller's thread, before the setter
        /// returns.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public string LoginCF
        {
            get
            {
                return _loginCF;
            }
            set
            {
                _loginCF = value;
                // The event name string must match the property name exactly, or bindings on
                // LoginCF will not refresh. The same holds for every notifying setter below.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LoginCF"));
            }
        }

        /// <summary>
        /// Kept separate from LoginCF. AppInfoUtil reads LoginCF for the tutor's anonymous id when
        /// IsUtentePrincipale is false.
        /// </summary>
        public string CurrentCF
        {
            get
            {
                return _currentCF;
            }
            set
            {
                _currentCF = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CurrentCF"));
            }
        }

        public string Token
        {
            get
            {
                return _token;
            }
            set
            {
                _token = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Token"));
            }
        }

        public string LoginMPI
        {
            get
            {
                return _loginMPI;
            }
            set
            {
                _loginMPI = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LoginMPI"));
            }
        }

        public bool Servito
        {
            get
            {
                return _servito;
            }
            set
            {
                _servito = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Servito"));
            }
        }

        public bool ErrorsEncountered
        {
            get
            {
                return _errorsEncountered;
            }
            set
            {
                _errorsEncountered = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ErrorsEncountered"));
            }
        }

        public bool Tutore
        {
            get
            {
                return _tutore;
            }
            set
            {
                _tutore = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Tutore"));
            }
        }

        public bool IsFromSpid
        {
            get
            {
                return _isFromSpid;
            }
            set
            {
                _isFromSpid = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsFromSpid"));
            }
        }

        public bool IsFromCie
        {
            get
            {
                return _isFromCie;
            }
            set
            {
                _isFromCie = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsFromCie"));
            }
        }

        public bool PrenotazioneVisite
        {
            get
            {
                return _prenotazioneVisite;
            }
            set
            {
                _prenotazioneVisite = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PrenotazioneVisite"));
            }
        }

        public bool TutelatoPrenotazioneVisite
        {
            get
            {
                return _tutelatoPrenotazioneVisite;
            }
            set
            {
                _tutelatoPrenotazioneVisite = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TutelatoPrenotazioneVisite"));
            }
        }

        public bool MainTutelatiPrenotazioneVisite
        {
            get
            {
                return _mainTutelatiPrenotazioneVisite;
            }
            set
            {
                _mainTutelatiPrenotazioneVisite = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MainTutelatiPrenotazioneVisite"));
            }
        }

        /// <summary>
        /// AppState.HasError forwards here, so bindings should use the name AppInErrorState.
        /// </summary>
        public bool AppInErrorState
        {
            get
            {
                return _appInErrorState;
            }
            set
            {
                _appInErrorState = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AppInErrorState"));
            }
        }

        public bool CanRate
        {
            get
            {
                return _canRate;
            }
            set
            {
                _canRate = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanRate"));
            }
        }

        public bool QueryStoricaEffettuata
        {
            get
            {
                return _queryStoricaEffettuata;
            }
            set
            {
                _queryStoricaEffettuata = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("QueryStoricaEffettuata"));
            }
        }

        public bool IsUtentePrincipale
        {
            get
            {
                return _isUtentePrincipale;
            }
            set
            {
                _isUtentePrincipale = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsUtentePrincipale"));
            }
        }

        /// <summary>
        /// Held separately from Token; both are plain strings that start as null.
        /// </summary>
        public string JwtToken
        {
            get
            {
                return _jwtToken;
            }
            set
            {
                _jwtToken = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("JwtToken"));
            }
        }

        /// <summary>
        /// The setter swaps the list reference without notifying. Adding to or removing from the
        /// list raises nothing either, because List&lt;String&gt; has no change events.
        /// </summary>
        public List<String> Tutelati
        {
            get
            {
                return _tutelati;
            }
            set
            {
                _tutelati = value;
            }
        }

        /// <summary>
        /// GotDatiContatto, GotDatiContattoCUP and the members below are plain auto-properties with
        /// no change notification.
        /// </summary>
        public bool GotDatiContatto { get; set; }

        public bool GotDatiContattoCUP { get; set; }

        /// <summary>
        /// Both recipe lists hold Object, so their items have no fixed type here; AppState starts
        /// both lists empty.
        /// </summary>
        public List<Object> RicetteAttive { get; set; }

        public List<Object> RicetteErogate { get; set; }

        public Models.Menu Menu { get; set; }

        public Models.Consensi Consensi { get; set; }
    }
}
