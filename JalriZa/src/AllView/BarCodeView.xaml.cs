using System.Collections.Generic;
using JalriZa.BusinessObjects;
using JalriZa.State;
using JalriZa.Masterdetail;
using JalriZa.Models;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalriZa.AllView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BarCodeView : ContentView
    {
        /// <summary>
        /// The other constructors chain here, so the named labels exist before they set them.
        /// </summary>
        public BarCodeView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Utilizzabile per i codici ricetta agli ospiti
        /// </summary>
        /// <param name="ricettaCode"></param>
        public BarCodeView(string ricettaCode) : this()
        {
            // The indexer throws if "CodiceRicetta" is missing from the header dictionary.
            Dictionary<string, string> helpHeaderDictionary = HelpManager.GetHeaderDict();

            double ScreenWidth = Application.Current.MainPage.Width;

            ((App)Application.Current).menuView.infoPopUp = "CodiciRicetta";
            ((App)Application.Current).menuView.MenuHeader.Text = helpHeaderDictionary["CodiceRicetta"];

            AppState.MenuManager.Level = MenuLevel.Primo;

            // The asterisks make the tax code scannable in the free3of9 font, while lblCF shows
            // the plain text.
            lblCFBarCode.Text = "*" + AppState.CurrentCF + "*";
            lblCF.Text = AppState.CurrentCF;

            // Code 39 fonts read "*" as the start and stop mark, so each piece is wrapped in
            // asterisks to scan. The code must have at least 15 characters or Substring throws;
            // anything past the fifteenth is never shown. Example: "123456789012345" gives
            // "*12345*" and "*6789012345*".
            string code1 = "*" + ricettaCode.Substring(0, 5) + "*";
            string code2 = "*" + ricettaCode.Substring(5, 10) + "*"; // prendo l'ultima metà

            barcode1.Text = code1;
            barcode2.Text = code2;

            // il numero del barcode sarà su una sola riga, il primo pezzo è alla sinistra, il secondo alla destra
            barcode1Num.Text = code1 + " /";
            barcode2Num.Text = " " + code2;
        }

        /// <summary>
        /// Utilizzabile per i codici alle ricette specialistiche
        /// </summary>
        /// <param name="ricettaVisita"></param>
        public BarCodeView(PrescrizioneVisita ricettaVisita) : this()
        {
            string ricettaCode = ricettaVisita.NRE;

            Dictionary<string, string> helpHeaderDictionary = HelpManager.GetHeaderDict();

            double ScreenWidth = Application.Current.MainPage.Width;

            ((App)Application.Current).menuView.infoPopUp = "CodiciRicetta SPEC";
            ((App)Application.Current).menuView.MenuHeader.Text = helpHeaderDictionary["CodiceRicetta"];

            // Specialist prescriptions sit under the Ricette menu level, not Primo.
            AppState.MenuManager.Level = MenuLevel.Ricette;

            lblCFBarCode.Text = "*" + AppState.CurrentCF + "*";
            lblCF.Text = AppState.CurrentCF;

            // Same split as the guest constructor: this needs an NRE of at least 15 characters,
            // and it shows only the first 15.
            string code1 = "*" + ricettaCode.Substring(0, 5) + "*";
            string code2 = "*" + ricettaCode.Substring(5, 10) + "*"; // prendo l'ultima metà

            barcode1.Text = code1;
            barcode2.Text = code2;

            // il numero del barcode sarà su una sola riga, il primo pezzo è alla sinistra, il secondo alla destra
            barcode1Num.Text = code1 + " /";
            barcode2Num.Text = " " + code2;

            // mostro anche il cod fiscale medico per ricette specialistiche
            cfMedicoSeparator.IsVisible = true;
            cfMedicoLayout.IsVisible = true;
            lblCFMedicoBarCode.Text = ricettaVisita.MedicoPrescrittoreCF;
            lblCFMedico.Text = ricettaVisita.MedicoPrescrittoreCF;

            // The top and bottom margins drop from 30 to 10 so the third block, the doctor's code,
            // fits with the other two.
            cfLayout.Margin = new Thickness(30, 10, 30, 10);
            ricettaLayout.Margin = new Thickness(30, 10, 30, 10);
        }
    }
}
