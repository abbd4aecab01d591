/*
 * Downloads a certificate PDF for the DocumentReference passed as the command parameter and lets
 * the user open it from a popup. Execute first refuses one type code for non-main users. Otherwise
 * it shows the loading overlay around BackendManager.TraduttoreFSEr_ITI43, picks a per-user folder
 * through getFileId and a file name from the type code. With bytes it offers EsportaPdfAction;
 * with no bytes but AppState.HasError set it offers OpenPdfAction on the file already on disk.
 * Either action runs only when the popup's callback fires.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Input;
using JalriZa.Models;
using JalriZa.PCL;
using JalriZa.State;
using Xamarin.Forms;

namespace JalriZa.ViewModels.Commands
{
    /// <summary>
    /// CanExecute always returns true and this class never raises CanExecuteChanged, so the bound
    /// control stays enabled.
    /// </summary>
    public class ScaricaPDFCertificatoCommand : ICommand
    {
        private CertificatiVM ViewModel { get; set; }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// The help texts are loaded once when the command is built, and Execute takes its
        /// "Esporta" text from this copy.
        /// </summary>
        private Dictionary<string, string> helps = Masterdetail.HelpManager.GetHelpDict();

        public ScaricaPDFCertificatoCommand(CertificatiVM viewModel)
        {
            ViewModel = viewModel;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public async void Execute(object parameter)
        {
            // A parameter of another type makes this cast throw, while a null parameter skips the
            // check below and goes to the download branch.
            var reference = (DocumentReference)parameter;

            // When AppState.IsUtentePrincipale is false, type code 97500-3 is refused with the
            // ErroreDownloadDGCTutelato help text and nothing is fetched.
            if (!AppState.IsUtentePrincipale && reference != null && reference.TypeCode.Equals("97500-3"))
            {
                ContentView erroreView = Masterdetail.HelpManager.GetContentViewFromKey(Masterdetail.HelpManager.GetHelpDict()["ErroreDownloadDGCTutelato"], TextAlignment.Start);
                ((App)Application.Current).menuView.PopUpSingle(erroreView, null, null, "Attenzione!", "Ok", false, true, false, null, false, false, true);
            }
            else
            {
                ((App)Application.Current).menuView.LoadingOverlay.IsVisible = true;
                // The overlay is shown before this await and hidden after it; a null result is
                // handled below as either a cached file or an error.
                byte[] document = await BackendManager.TraduttoreFSEr_ITI43(ViewModel.MPI, AppState.CurrentCF, reference);
                ((App)Application.Current).menuView.LoadingOverlay.IsVisible = false;

                int fileId = getFileId();
                // The folder named after the id is created whatever the download outcome, and both
                // file paths below point into it.
                FileUtility.createDirectory(fileId.ToString());

                ContentView esportaView = new ContentView
                {
                    Content = new CustomLabel
                    {
                        Text = helps["Esporta"],
                        FontFamily = Masterdetail.HelpManager.FONT_FAMILY[Device.RuntimePlatform],
                        FontSize = (double)Application.Current.Resources["fontM"],
                        TextColor = StaticVariables.BLACK,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Start,
                        Margin = new Thickness(10, 10, 10, 20)
                    }
                };

                // Only two type codes get a name. For any other code fileName stays empty, and the
                // path becomes, for example, "42/.pdf".
                string fileName = "";
                switch (reference.TypeCode)
                {
                    case "30964-1":
                        fileName = "certificato_vaccinale";
                        break;
                    case "97500-3":
                        // Hashing Created.ToString() gives a name that stays the same for a given
                        // creation time, so a repeat download maps to the same file. That string
                        // follows the current culture's date format.
                        fileName = "dgc_green_pass_" + CreateMD5(reference.Created.ToString());
                        break;
                }

                // With no bytes but AppState.HasError set, the popup offers the copy already on
                // disk; with neither, a generic error popup is shown instead.
                if (document == null)
                {
                    if (AppState.HasError)
                    {
                        ((App)Application.Current).menuView.PopUpSingle(esportaView, () =>
                        {
                            OpenPdfAction(string.Format("{0}/{1}.pdf", fileId, fileName));
                            return false;
                        }, null, "Attenzione", "Ok", false, true, false, null, false, false, true);
                    }
                    else
                    {
                        ContentView erroreView = Masterdetail.HelpManager.GetContentViewFromKey("Ops, si è verificato un errore!\nTi invitiamo a riprovare più tardi.", TextAlignment.Start);
                        ((App)Application.Current).menuView.PopUpSingle(erroreView, null, null, "Attenzione", "Ok", false, true, false, null, false, false, true);
                    }
                }
                else
                {
                    ((App)Application.Current).menuView.PopUpSingle(esportaView, () =>
                    {
                        // The lambda captures document, so the bytes stay referenced until the
                        // popup's callback runs.
                        EsportaPdfAction(document, string.Format("{0}/{1}.pdf", fileId, fileName));
                        return false;
                    }, null, "Attenzione", "Ok", false, true, false, null, false, false, true);
                }
            }
        }

        /// <summary>
        /// With bytes, it passes them to FileUtility.OpenFile along with the relative path. With
        /// null, it falls back to an existing file or an alert, the same as OpenPdfAction.
        /// </summary>
        public async void EsportaPdfAction(byte[] byteArrayPdf, string fileName)
        {
            if (byteArrayPdf == null)
            {
                if (FileUtility.CheckFileExist(fileName, "application/pdf"))
                {
                    FileUtility.OpenFile(fileName, "application/pdf");
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Impossibile recuperare il file", "É accaduto un errore durante il recupero del file.", "OK");
                }
            }
            else
            {
                FileUtility.OpenFile(byteArrayPdf, fileName, "application/pdf");
            }
        }

        public async void OpenPdfAction(string fileName)
        {
            if (FileUtility.CheckFileExist(fileName, "application/pdf"))
            {
                FileUtility.OpenFile(fileName, "application/pdf");
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert("Impossibile recuperare il file", "É accaduto un errore durante il recupero del file.", "OK");
            }
        }

        /// <summary>
        /// Returns a folder number stored under "fileId" for AppState.CurrentCF. The first time,
        /// Random.Next(99) yields a value from 0 to 98 and draws again while a folder of that name
        /// exists (if 17 is taken, it draws again). Later calls reuse the stored number, so one
        /// user's files share one folder.
        /// </summary>
        public int getFileId()
        {
            int fileId = 0;
            if (!Store.ContainsKey("fileId", AppState.CurrentCF))
            {
                var random = new Random();
                fileId = random.Next(99);
                while (FileUtility.CheckDirectoryExist(fileId.ToString()))
                {
                    fileId = random.Next(99);
                }
                Store.Set<int>("fileId", fileId, AppState.CurrentCF);
            }
            else
            {
                fileId = Store.Get<int>("fileId", AppState.CurrentCF);
            }
            return fileId;
        }

        /// <summary>
        /// Returns 32 uppercase hex characters of the MD5 of the input's ASCII bytes; any non-ASCII
        /// character becomes '?' before hashing.
        /// </summary>
        public static string CreateMD5(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] inputBytes = Encoding.ASCII.GetBytes(input);
                byte[] hashBytes = md5.ComputeHash(inputBytes);
                var sb = new StringBuilder();
                for (int i = 0; i < hashBytes.Length; i++)
                {
                    sb.Append(hashBytes[i].ToString("X2"));
                }
                return sb.ToString();
            }
        }
    }
}
