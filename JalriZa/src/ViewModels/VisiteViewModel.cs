/*
 * Backs the visits list page: it holds PrescrizioneVisita items and a refresh command. The command
 * clears them, awaits BackendManager.RetrieveVisiteData for AppState.CurrentCF and then awaits
 * Refresh on the page given as IConfigurationSerializer.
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
    public class VisiteViewModel : INotifyPropertyChanged
    {
        IConfigurationSerializer view;

        bool isBusy;
        ICommand refreshCommand;

        public ObservableCollection<PrescrizioneVisita> Items { get; set; }

        public VisiteViewModel(IConfigurationSerializer page)
        {
            view = page;
            this.Items = new ObservableCollection<PrescrizioneVisita>();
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
            // Built lazily on first read and cached, so later reads return the same command.
            get { return refreshCommand ?? (refreshCommand = new Command(async () => await ExecuteRefreshCommand())); }
        }

        async Task ExecuteRefreshCommand()
        {
            // Items is emptied before the fetch, and nothing here refills it. If
            // RetrieveVisiteData throws, the page refresh is skipped.
            Items.Clear();

            string CF = AppState.CurrentCF;
            string token = AppState.Token;
            await BackendManager.RetrieveVisiteData(CF, null);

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

}
