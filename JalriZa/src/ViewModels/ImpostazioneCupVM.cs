/*
 * Supplies the visible ULSS companies from AziendeULSS.VENETO to the CUP settings screen, filtered
 * once when the view model is created.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace JalriZa.ViewModels
{
    class ImpostazioneCupVM : INotifyPropertyChanged
    {
        private List<AziendaULSS> listaAziende;

        public event PropertyChangedEventHandler PropertyChanged;

        public List<AziendaULSS> ListaAziende
        {
            get
            {
                return listaAziende;
            }
            set
            {
                // Reassigning the same list instance is ignored, so only a new list notifies the
                // view.
                if (listaAziende == value)
                    return;

                listaAziende = value;
                OnPropertyChanged("ListaAziende");
            }
        }

        public ImpostazioneCupVM()
        {
            ListaAziende = AziendeULSS.VENETO.Where(u => u.Visible).ToList();
        }

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
