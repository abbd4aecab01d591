/*
 * Shows one prescribed visit as a row: its description in lower case and, only when more than one
 * was prescribed, the quantity. Tapping plays an effect and then asks the app's menu view to open
 * a popup. The popup's content is built on each tap from the stored visit, showing the doctor's
 * note or a fallback message.
 */
using System;
using JalriZa.BusinessObjects;
using JalriZa.Masterdetail;
using JalriZa.PCL;
using JalriZa.Utility;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalriZa.AllView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VisitaRicettaView : ContentView
    {
        /// <summary>
        /// Kept so each tap builds the popup from this visit's current note.
        /// </summary>
        Visita visita;
        public VisitaRicettaView(Visita v)
        {
            this.InitializeComponent();
            this.visita = v;
            this.nomeVisita.Text = v.Descrizione?.ToLower() ?? "";
            // A quantity of 1 or less leaves the label blank; 3 gives "quantità: 3".
            if (v.QuantitaPrescritta > 1)
            {
                this.qtyLbl.Text = $"quantità: {v.QuantitaPrescritta}";
            }
            else
            {
                this.qtyLbl.Text = "";
            }
        }


        private async void OpenVisitaNotes(object sender, EventArgs e)
        {
            // The effect is awaited, so the popup opens only after it finishes.
            await HelpManager.playEffect(true);
            ((App)Application.Current).menuView.PopUpSingle(this.GetDettaglioNoteMedico(), null, null, "Note del medico", "Ok");
        }

        private ContentView GetDettaglioNoteMedico()
        {
            ContentView view = new ContentView()
            {
                Content = new StackLayout
                {
                    Margin = new Thickness(10, 10, 10, 20),
                    Children =
                    {
                        new CustomLabel {
                            Text = String.IsNullOrEmpty(visita.NotaDelMedico)
                                    ? "Nessuna nota inserita dal medico"
                                    : visita.NotaDelMedico,
                            FontFamily = HelpManager.FONT_FAMILY[ Device.RuntimePlatform ],
                            FontSize = (double)Application.Current.Resources[ "fontM" ],
                            TextColor = StaticVariables.BLACK
                        }
                    }
                }
            };
            // Screen readers get the same text as the label, including the fallback message when
            // there is no note.
            AutomationProperties.SetName(view.Content, String.IsNullOrEmpty(visita.NotaDelMedico)
                                            ? "Nessuna nota inserita dal medico"
                                            : visita.NotaDelMedico);
            AutomationProperties.SetIsInAccessibleTree(view.Content, true);

            return view;
        }
    }
}
