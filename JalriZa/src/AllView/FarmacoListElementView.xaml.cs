using JalriZa.BusinessObjects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalriZa.AllView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FarmacoListElementView : ContentView
    {
        /// <summary>
        /// Picks the display name by which of equivalence-group code and AIC are present, and by
        /// the non-substitutability code; any mix not matched below falls back to the equivalence
        /// group.
        /// </summary>
        public FarmacoListElementView(Farmaco farmaco)
        {
            InitializeComponent();

            // Null codes become "" so the branch tests compare against empty only.
            var gruppoDiEquivalenza = farmaco.CodiceGruppoDiEquivalenza ?? "";
            var codiceAIC = farmaco.AIC ?? "";

            // Impilo Concetto
            // IL RIFERIMENTO IMPEGNATIVO A UN SOLODEI PRODOTTI
            // DI UN GRUPPO DI EQUIVALENZA
            if ((gruppoDiEquivalenza != "") && (codiceAIC == ""))
            {
                if (!string.IsNullOrEmpty(farmaco.DescrizioneGruppoDiEquivalenza))
                {
                    FarmacoName = farmaco.DescrizioneGruppoDiEquivalenza ?? "";
                }
                else
                {
                    FarmacoName = farmaco.CodiceGruppoDiEquivalenza ?? "";
                }
            }
            // Impilo Concetto
            // IL FARMACO HA L'AIC SOLO E QUINDI
            // RAPPRESENTA UN SINGOLO PRODOTTO.
            else if ((gruppoDiEquivalenza == "") && (codiceAIC != "") && (farmaco.CodiceNonSostituibilita == "4"))
            {
                // AIC alone with code "4": product description, else the raw AIC.
                FarmacoName = farmaco.DescrizioneAIC ?? farmaco.AIC ?? "";
            }
            // Impilo Concetto 
            // IL MEDICO HA PRESCRITTO IL FARMACO CON L'AIC PRECISO
            // IL FARMACO E' INTERCAMBIABILE MA SI E' INDICATO  IL SINGOLO PRODOTTO
            else if ((gruppoDiEquivalenza != "") && (codiceAIC != "") && (farmaco.CodiceNonSostituibilita == "1" || farmaco.CodiceNonSostituibilita == "2" || farmaco.CodiceNonSostituibilita == "3"))
            {
                // Both codes set and code "1", "2" or "3": product description first, then the
                // group code.
                FarmacoName = farmaco.DescrizioneAIC ?? farmaco.CodiceGruppoDiEquivalenza ?? "";
            }
            else // qualunque altro caso
            {
                if (!string.IsNullOrEmpty(farmaco.DescrizioneGruppoDiEquivalenza))
                {
                    FarmacoName = farmaco.DescrizioneGruppoDiEquivalenza ?? "";
                }
                else
                {
                    FarmacoName = farmaco.CodiceGruppoDiEquivalenza ?? "";
                }
            }

            // Singular label only for exactly 1; zero and negatives take the plural.
            confezioni.Text = farmaco.Quantita.ToString() + (farmaco.Quantita == 1 ? " confezione" : " confezioni");
        }

        /// <summary>
        /// Metodo per separare la descrizione dal nome del farmaco
        /// </summary>
        /// <param name="s"></param>
        private void SplitNameDesc(string s)
        {
            // Splitting on single spaces yields empty entries for repeated spaces; element 0
            // always exists, so the indexing holds even for "".
            string[] parolearray = s.Split(' ');
            
            FarmacoName = parolearray[0];
            for(int i = 1; i < parolearray.Length; i++)
            {
                // Appends to whatever Descrizione already holds, with a leading space on each
                // word.
                this.Descrizione = this.Descrizione + " " + parolearray[i].ToString();
            }
        }

        /// <summary>
        /// Nome del farmaco
        /// </summary>
        public string FarmacoName
        {
            get
            {
                return farmacoName.Text;
            }
            set
            {
                // Null is ignored and the previous text kept; other values are shown upper-cased,
                // so the getter returns the upper-cased form.
                if (value != null)
                {
                    farmacoName.Text = value.ToUpper();
                }
            }
        }

        /// <summary>
        /// Descrizione del farmaco
        /// </summary>
        public string Descrizione
        {
            get
            {
                return descrizione.Text;
            }
            set
            {
                descrizione.Text = value;
            }
        }

    }
}
