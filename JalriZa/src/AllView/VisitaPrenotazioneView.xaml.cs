/*
 * Fills a view with one visit's lowercased description and a booking's date, time and place,
 * giving each label the same text as its screen-reader name.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using JalriZa.BusinessObjects;
using JalriZa.ViewModels;

namespace JalriZa.AllView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VisitaPrenotazioneView : ContentView
    {
        private readonly Visita visita;

        public VisitaPrenotazioneView(Visita v, PrenotazioneViewModel prenotazione)
        {
            // Must run first, because it creates the named labels that the lines below fill in;
            // before it they are null.
            InitializeComponent();
            this.visita = v;
            // A null description gives an empty label instead of failing on ToLower; for example,
            // "Visita Oculistica" shows as "visita oculistica".
            var text = v.Descrizione != null ? v.Descrizione.ToLower() : "";
            nomeVisita.Text = text;
            AutomationProperties.SetName(nomeVisita, text);
            dataPrenotazione.Text = prenotazione.DataDisponibilita;
            AutomationProperties.SetName(dataPrenotazione, prenotazione.DataDisponibilita);
            oraPrenotazione.Text = prenotazione.OraDisponibilita;
            AutomationProperties.SetName(oraPrenotazione, prenotazione.OraDisponibilita);
            luogoPrenotazione.Text = prenotazione.Luogo;
            AutomationProperties.SetName(luogoPrenotazione, prenotazione.Luogo);
        }
    }
}
