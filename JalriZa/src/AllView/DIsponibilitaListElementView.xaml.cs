/*
 * Shows one available appointment slot's date, time and place; when Prenota_Clicked runs, it plays
 * an effect and replaces the app's main body content with a booking request page built from the
 * visit, slot and CUP given at construction.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using JalriZa.ViewModels;
using JalriZa.Masterdetail;

namespace JalriZa.AllView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DisponibilitaListElementView : ContentView
    {
        private VisitaViewModel prescrizioneVisita;
        private PrenotazioneViewModel disponibilita;
        private readonly CUP currentCUP;


        /// <summary>
        /// The labels are filled once from the slot, and all three arguments are stored so they can
        /// be passed on unchanged.
        /// </summary>
        public DisponibilitaListElementView(VisitaViewModel _prescrizioneVisita, PrenotazioneViewModel _disponibilita, CUP _currentCUP)
		{
			InitializeComponent();
            disponibilita = _disponibilita;
            prescrizioneVisita = _prescrizioneVisita;
            currentCUP = _currentCUP;
            dataDisponibilita.Text = disponibilita.DataDisponibilita;
            oreDisponibilita.Text = disponibilita.OraDisponibilita;
            localitaDisponibilita.Text = disponibilita.Luogo;

        }


        public async void Prenota_Clicked(System.Object sender, System.EventArgs e)
        {
            // Awaited first, so the page swap happens only after the effect call completes.
            await HelpManager.playEffect(false);
            ((App)App.Current).menuView.BodyAreaContentView.Content = new Visite.RichiestaPrenotazione(prescrizioneVisita, disponibilita, currentCUP);
        }
	}
}
