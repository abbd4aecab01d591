/*
 * View model for the welcome screen: it exposes the proceed command and a main text chosen once in
 * the constructor, based on whether AppState.Tutelati is empty.
 */
using JalriZa.State;
using JalriZa.ViewModels.Commands;
using System.ComponentModel;

namespace JalriZa.ViewModels
{
    class BenvenutoVM : INotifyPropertyChanged
    {
        private string testoPrincipale = null;

        public event PropertyChangedEventHandler PropertyChanged;

        public BenvenutoProcediCommand BenvenutoProcediCommand { get; private set; }

        public string TestoPrincipale
        {
            get
            {
                return testoPrincipale;
            }
            set
            {
                // No PropertyChanged is raised here, so a bound view sees only the value present
                // when it reads the property.
                testoPrincipale = value;
            }
        }


        public BenvenutoVM()
        {
            BenvenutoProcediCommand = new BenvenutoProcediCommand();

            TestoPrincipale = (AppState.Tutelati.Count == 0) ? "Con questa app puoi gestire le tue ricette e scaricare i tuoi certificati." : "Con questa app puoi gestire, per te e i tuoi profili collegati, le ricette e scaricare i certificati.";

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
