/*
 * Supplies the ULSS companies for the CUP call screen: ListaAziende holds only entries with
 * Visible set, and ListaAziendeFull holds the unfiltered AziendeULSS.VENETO.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace JalriZa.ViewModels
{
    class ChiamaCupVM : INotifyPropertyChanged
    {
        private List<AziendaULSS> listaAziende;
        private List<AziendaULSS> listaAziendeFull;

        public event PropertyChangedEventHandler PropertyChanged;

        public List<AziendaULSS> ListaAziende
        {
            get
            {
                return listaAziende;
            }
            set
            {
                if (listaAziende == value)
                    return;

                listaAziende = value;
                OnPropertyChanged("ListaAziende");
            }
        }

        public List<AziendaULSS> ListaAziendeFull
        {
            get
            {
                return listaAziendeFull;
            }
            set
            {
                // Unlike ListaAziende, this setter raises no PropertyChanged and has no equality
                // check.
                listaAziendeFull = value;
            }
        }

        public ChiamaCupVM()
        {
            // ToList builds a new list, so the filtered list is a separate instance from VENETO.
            ListaAziende = AziendeULSS.VENETO.Where(u => u.Visible).ToList();
            ListaAziendeFull = AziendeULSS.VENETO;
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
