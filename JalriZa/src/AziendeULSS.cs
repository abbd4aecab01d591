/*
 * Builds a fixed, static catalogue of health authorities and exposes it under two names that point
 * to the same list. Each authority is an AziendaULSS, which is itself the list of its CUP entries.
 * CUP entries raise change notifications for their two flags, so anything bound to them updates
 * when a flag is toggled. Because the entries live in static lists, flag values persist for the
 * life of the process and are shared by every reader of the catalogue.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace JalriZa
{
    /// <summary>
    /// Holds the catalogue as static fields; nothing here copies or filters it, so callers receive
    /// the live, shared instances.
    /// </summary>
    public static class AziendeULSS
    {
        /// <summary>
        /// Thirteen authorities in order: nine with Visible true, then four with Visible false.
        /// Static fields initialize in textual order, so this field must stay above SELRIVO, which
        /// would otherwise capture null.
        /// </summary>
        public static List<AziendaULSS> VENETO = new List<AziendaULSS> {
            new AziendaULSS {
                // Codes are strings, so leading zeros are kept and lookups compare text. One code
                // can name both an authority and a CUP: "050912" is a CUP under AULSS 9 and also a
                // hidden authority of its own.
                Codice = "050501",
                Descrizione = "AULSS 1 Dolomiti",
                Visible = true,
                ListaULSS = {
                    new CUP {Codice = "050101",MacroArea = "", Descrizione = "Belluno"},
                    new CUP {Codice = "050102",MacroArea = "", Descrizione = "Feltre"},
                }

            },
            new AziendaULSS {
                Codice = "050502",
                Descrizione = "AULSS 2 Marca Trevigiana",
                Visible = true,
                ListaULSS = {
                    new CUP {Codice = "050107",MacroArea = "", Descrizione = "Pieve di Soligo/Conegliano/Vittorio Veneto"},
                    new CUP {Codice = "050108",MacroArea = "", Descrizione = "Asolo/Castelfranco/Montebelluna"},
                    new CUP {Codice = "050109",MacroArea = "", Descrizione = "Treviso/Oderzo"},
                }
            },
            new AziendaULSS {
                Codice = "050503",
                Descrizione = "AULSS 3 Serenissima",
                Visible = true,
                ListaULSS = {
                    new CUP {Codice = "050112",MacroArea = "", Descrizione = "Venezia/Mestre"},
                    new CUP {Codice = "050113",MacroArea = "", Descrizione = "Mirano/Dolo"},
                    new CUP {Codice = "050114",MacroArea = "", Descrizione = "Chioggia/Cavarzere"},
                }
            },
            new AziendaULSS {
                Codice = "050504",
                Descrizione = "AULSS 4 Veneto Orientale",
                Visible = true,
                ListaULSS = {
                  new CUP {Codice = "050110",MacroArea = "", Descrizione = "Veneto Orientale"},
                }
            },
            new AziendaULSS {
                Codice = "050505",
                Descrizione = "AULSS 5 Polesana",
                Visible = true,
                ListaULSS = {
                    new CUP {Codice = "050118",MacroArea = "", Descrizione = "Rovigo/Adria"},
                }
            },
            new AziendaULSS {
                Codice = "050506",
                Descrizione = "AULSS 6 Euganea e Azienda Ospedale-Università Padova",
                Visible = true,
                ListaULSS = {
                    new CUP {Codice = "050115",MacroArea = "", Descrizione = "Camposampiero/Cittadella"},
                    new CUP {Codice = "050116",MacroArea = "", Descrizione = "Padova-Piove di Sacco/Azienda Ospedale-Università Padova"},
                    new CUP {Codice = "050117",MacroArea = "", Descrizione = "Monselice/Conselve"},
                }
            },
            new AziendaULSS {
                Codice = "050507",
                Descrizione = "AULSS 7 Pedemontana",
                Visible = true,
                ListaULSS = {
                    new CUP {Codice = "050103",MacroArea = "", Descrizione = "Bassano - Asiago"},
                    new CUP {Codice = "050104",MacroArea = "", Descrizione = "Alto Vicentino"},
                }
            },
            new AziendaULSS {
                Codice = "050508",
                Descrizione = "AULSS 8 Berica",
                Visible = true,
                ListaULSS = {
                    new CUP {Codice = "050105",MacroArea = "", Descrizione = "Arzignano"},
                    new CUP {Codice = "050106",MacroArea = "", Descrizione = "Vicenza"},
                }
            },
            new AziendaULSS {
                Codice = "050509",
                Descrizione = "AULSS 9 Scaligera e Azienda Ospedaliera Universitaria Integrata di Verona",
                Visible = true,
                ListaULSS = {
                    new CUP {Codice = "050120",MacroArea = "", Descrizione = "Verona"},
                    new CUP {Codice = "050121",MacroArea = "", Descrizione = "Legnago"},
                    new CUP {Codice = "050122",MacroArea = "", Descrizione = "Bussolengo"},
                    new CUP {Codice = "050912",MacroArea = "AO Universitaria di Verona", Descrizione = "Azienda Ospedaliera Universitaria Integrata di Verona"},
                }
            },
            new AziendaULSS {
                Codice = "050912",
                Descrizione = "Azienda Ospedaliera Universitaria Integrata di Verona",
                Visible = false,
                ListaULSS = {
                    new CUP {Codice = "050912",MacroArea = "", Descrizione = "Azienda Ospedaliera Universitaria Integrata di Verona"},
                }
            },
            new AziendaULSS {
                Codice = "050901",
                Descrizione = "AziendaOspedale-Università Padova",
                Visible = false,
                ListaULSS = {
                    new CUP {Codice = "050901",MacroArea = "", Descrizione = "AziendaOspedale-Università Padova"},
                }
            },
            new AziendaULSS {
                Codice = "050952",
                Descrizione = "IOV",
                Visible = false,
                ListaULSS = {
                    new CUP {Codice = "952001",MacroArea = "", Descrizione = "IOV - Padova"},
                    new CUP {Codice = "952002",MacroArea = "", Descrizione = "IOV - Castelfranco"},
                }
            },
            new AziendaULSS {
                Codice = "050999",
                Descrizione = "AULSS TEST Renmeria",
                Visible = false,
                ListaULSS = {
                    new CUP {
                        // This first CUP reuses its authority's code, as do the single entries of
                        // 050912 and 050901, so a code match alone does not distinguish an
                        // authority from a CUP.
                        Codice = "050999",
                        MacroArea = "",
                        Descrizione = "CUP Renmeria"
                    },
                    new CUP {
                        Codice = "050600",
                        MacroArea = "",
                        Descrizione = "CUP TEST"
                    },
                }
            },
        };

        /// <summary>
        /// The authorities whose booking centres the app works with: the same catalogue.
        /// </summary>
        public static List<AziendaULSS> SELRIVO = VENETO;
    }

    /// <summary>
    /// Inherits List&lt;CUP&gt; rather than holding one, so an authority is its own CUP collection
    /// and can be enumerated or counted directly.
    /// </summary>
    public class AziendaULSS : List<CUP>
    {
        public string Codice { get; set; }
        public string Descrizione { get; set; }
        /// <summary>
        /// Returns the object itself, which lets the nested collection initializer ListaULSS = {
        /// ... } in the catalogue call Add on the authority. A getter that returned a new list
        /// would discard those entries. With no setter, the collection cannot be replaced.
        /// </summary>
        public List<CUP> ListaULSS { get { return this; } }

        /// <summary>
        /// False for the last four catalogue entries; nothing in these classes reads it or acts on
        /// it.
        /// </summary>
        public bool Visible { get; set; }
    }

    public class CUP : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised only by the two flag setters below; changes to Codice, MacroArea or Descrizione
        /// are not announced.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

      

        public string Codice { get; set; }
        /// <summary>
        /// Empty for every catalogue entry except the CUP "050912" listed under AULSS 9.
        /// </summary>
        public string MacroArea { get; set; }
        public string Descrizione { get; set; }
        /// <summary>
        /// Backing field for Selezionato; it starts false for every catalogue entry, since no
        /// initializer sets it.
        /// </summary>
        bool selezionato;
        public bool Selezionato
        {
            set
            {
                // Skipping equal assignments means that setting true on a flag that is already
                // true raises no event, so bound handlers do not fire twice.
                if (selezionato != value)
                {
                    selezionato = value;
                    // The null-conditional call makes notification a no-op when no handler is
                    // attached.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Selezionato"));
                }
            }
            get
            {
                return selezionato;
            }
        }
        /// <summary>
        /// Independent of selezionato: a CUP can hold both flags, either one or neither.
        /// </summary>
        bool selezionatoChiamata ;
        public bool SelezionatoChiamata
        {
            set
            {
                if (selezionatoChiamata != value)
                {
                    selezionatoChiamata = value;
                    // The property name is passed as a literal, so renaming the property means
                    // changing this string too, or bindings stop refreshing.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SelezionatoChiamata"));
                }
            }
            get
            {
                return selezionatoChiamata;
            }
        }
    }
}
