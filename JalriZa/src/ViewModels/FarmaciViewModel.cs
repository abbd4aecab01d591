/*
 * Backs the prescriptions list page and defines the item model for a single drug. FarmaciViewModel
 * keeps an ObservableCollection of Prescrizione and a refresh command. The command clears the
 * collection, asks BackendManager to fetch prescription data for AppState.CurrentCF and then calls
 * Refresh on the page passed in as IConfigurationSerializer. FarmacoItemModel wraps a Farmaco with
 * a selection flag and with derived code, description, key and display text.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using JalriZa.BusinessObjects;
using JalriZa.State;
using Xamarin.Forms;

namespace JalriZa.ViewModels
{
    public class FarmaciViewModel : INotifyPropertyChanged
    {

        IConfigurationSerializer view;

        bool isBusy;
        ICommand refreshCommand;

        public ObservableCollection<Prescrizione> Items { get; set; }

        public FarmaciViewModel(IConfigurationSerializer page)
        {
            view = page;
            this.Items = new ObservableCollection<Prescrizione>();
        }

        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                if (isBusy == value)
                    return;
                isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        public ICommand RefreshCommand
        {
            // Created on first read and reused afterwards, so every binding gets the same command
            // instance.
            get { return refreshCommand ?? (refreshCommand = new Command(async () => await ExecuteRefreshCommand())); }
        }

        async Task ExecuteRefreshCommand()
        {
            // Items is emptied before the fetch, and nothing here refills it. The page's Refresh
            // is awaited only after the backend call completes, and IsBusy is not changed by this
            // command.
            Items.Clear();

            string CF = AppState.CurrentCF;
            string token = AppState.Token;
            await BackendManager.RetriveRicetteData(CF, null);

            await view.Refresh();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    // -------------------- ITEM MODEL
    public class FarmacoItemModel : Farmaco, INotifyPropertyChanged
    {
        private bool selezionato;

        public FarmacoItemModel() : base() { }
        public event PropertyChangedEventHandler PropertyChanged;

        public FarmacoItemModel(bool selected = false)
        {
        }

        public FarmacoItemModel(Farmaco farmaco, bool selected = false)
        {
            AIC = farmaco.AIC;
            DescrizioneAIC = farmaco.DescrizioneAIC;
            CodiceGruppoDiEquivalenza = farmaco.CodiceGruppoDiEquivalenza;
            DescrizioneGruppoDiEquivalenza = farmaco.DescrizioneGruppoDiEquivalenza;
            CodiceNonSostituibilita = farmaco.CodiceNonSostituibilita;
            Quantita = farmaco.Quantita;
            Prezzo = farmaco.Prezzo;
            // Spaces in the purchase date become slashes; a null DataUltimoAcquisto throws here.
            DataUltimoAcquisto = farmaco.DataUltimoAcquisto.Replace(' ', '/');

            selezionato = selected;
        }

        /// <summary>
        /// Prefers the trimmed AIC when it is non-empty, then the trimmed equivalence-group code,
        /// and otherwise returns the empty string.
        /// </summary>
        public string CodiceCalcolato
        {
            get
            {
                if (AIC != null && AIC != "")
                    return AIC.Trim();
                if (CodiceGruppoDiEquivalenza != null)
                    return CodiceGruppoDiEquivalenza.Trim();

                return "";
            }
        }

        public string DescrizioneCalcolata
        {
            get
            {
                // With no AIC, the group text is returned untrimmed, falling back to the group
                // code when the description is null.
                if (AIC != null && AIC != "")
                    return DescrizioneAIC.Trim();
                else
                    return DescrizioneGruppoDiEquivalenza != null ? DescrizioneGruppoDiEquivalenza : CodiceGruppoDiEquivalenza;
            }
        }

        public string ChiaveUnivoca
        {
            get
            {
                // String concatenation treats null as empty, so a null AIC with group code "X"
                // gives "X".
                return AIC + CodiceGruppoDiEquivalenza;
            }
        }

        public bool Selezionato
        {
            get { return selezionato; }
            set
            {
                if (selezionato != value)
                {
                    selezionato = value;
                    if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("Selezionato"));
                }
            }
        }

        public FormattedString FormattedCose
        {
            get
            {
                // A new FormattedString is built on every read, and the setter ignores
                // assignments. The fontM resource must exist and hold a double, or the cast
                // throws.
                FormattedString fs = new FormattedString();
                fs.Spans.Add(new Span
                {
                    Text = "ultimo acquisto ",
                    FontSize = (double)((App)Application.Current).Resources["fontM"],
                    FontAttributes = FontAttributes.None,
                });
                fs.Spans.Add(new Span
                {
                    Text = this.DataUltimoAcquisto,
                    FontSize = (double)((App)Application.Current).Resources["fontM"],
                    FontAttributes = FontAttributes.Bold,
                });
                return fs;
            }
            set { }
        }

        // Enabled = Prescritto o Erogato
        public bool Erogato
        {
            get
            {
                if (this.DataUltimoAcquisto == null) { return false; }
                // The comparison is exact and case-sensitive: only the literal "prescritto" counts
                // as not dispensed.
                return !this.DataUltimoAcquisto.Equals("prescritto");
            }
        }
    }
}
