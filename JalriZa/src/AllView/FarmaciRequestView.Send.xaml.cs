/*
 * Binds the pharmacy-request view's named XAML elements to fields and reacts when the user picks
 * one of five ways to send a request. InvioTapped turns the picked option's id into a short code,
 * a label and a confirm text. For some options it reads the contact details in medico to decide
 * whether that option can be used yet. When a code is set, a confirmation popup leads to
 * SendRichiestaPrescrizione or Invio; when it stays empty, a popup asks for the missing contact
 * and passes it to SalvaContatto. Every popup goes through the menuView of the running App, so
 * Application.Current must be an App.
 */
using System;
using Xamarin.Forms;
using JalriZa.Masterdetail;

//
// Genere par XamlG (https://github.com/xamarin/Xamarin.Forms)
//
namespace JalriZa.AllView
{
    [global::Xamarin.Forms.Xaml.XamlFilePath ("AllView\\FarmaciRequestView.xaml")]
    public partial class FarmaciRequestView : global::Xamarin.Forms.ContentView, IConfigurationSerializer
    {
        /// <summary>
        /// Each field holds the element with the same x:Name in FarmaciRequestView.xaml and stays
        /// null until __InitComponentRuntime has run.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode ("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.StackLayout update;
        [global::System.CodeDom.Compiler.GeneratedCode ("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.ActivityIndicator activity;
        [global::System.CodeDom.Compiler.GeneratedCode ("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::JalriZa.PCL.CustomLabel description;
        [global::System.CodeDom.Compiler.GeneratedCode ("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.StackLayout messageLayout;
        [global::System.CodeDom.Compiler.GeneratedCode ("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::JalriZa.PCL.CustomLabel lblMessage;
        [global::System.CodeDom.Compiler.GeneratedCode ("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.ListView FarmaciList;
        [global::System.CodeDom.Compiler.GeneratedCode ("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.StackLayout richiestaLayout;
        [global::System.CodeDom.Compiler.GeneratedCode ("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::JalriZa.PCL.CustomButton richiestaPrescrizioneButton;
        [global::System.CodeDom.Compiler.GeneratedCode ("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.StackLayout selezionaInvio;
        [global::System.CodeDom.Compiler.GeneratedCode ("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.StackLayout btnCloseRequest;
        [global::System.CodeDom.Compiler.GeneratedCode ("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::JalriZa.PCL.CustomLabel lblClose;
        [global::System.CodeDom.Compiler.GeneratedCode ("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.StackLayout ambulatorio;
        [global::System.CodeDom.Compiler.GeneratedCode ("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::JalriZa.PCL.CustomLabel lblFisso;
        [global::System.CodeDom.Compiler.GeneratedCode ("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.StackLayout cellulare;
        [global::System.CodeDom.Compiler.GeneratedCode ("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::JalriZa.PCL.CustomLabel lblCellulare;
        [global::System.CodeDom.Compiler.GeneratedCode ("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.StackLayout email;
        [global::System.CodeDom.Compiler.GeneratedCode ("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::JalriZa.PCL.CustomLabel lblEmail;
        [global::System.CodeDom.Compiler.GeneratedCode ("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.StackLayout sms;
        [global::System.CodeDom.Compiler.GeneratedCode ("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::JalriZa.PCL.CustomLabel lblSms;
        [global::System.CodeDom.Compiler.GeneratedCode ("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.StackLayout whatsapp;
        [global::System.CodeDom.Compiler.GeneratedCode ("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::JalriZa.PCL.CustomLabel lblWhatsapp;

        /// <summary>
        /// Fills every element field; it must run before any handler, such as InvioTapped, reads
        /// them.
        /// </summary>
        void __InitComponentRuntime ()
        {
            // This must come first, because FindByName can only find elements once the XAML tree
            // has been loaded into this view.
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml (this, typeof(FarmaciRequestView));
            update = this.FindByName<global::Xamarin.Forms.StackLayout> ("update");
            activity = this.FindByName<global::Xamarin.Forms.ActivityIndicator> ("activity");
            description = this.FindByName<global::JalriZa.PCL.CustomLabel> ("description");
            messageLayout = this.FindByName<global::Xamarin.Forms.StackLayout> ("messageLayout");
            lblMessage = this.FindByName<global::JalriZa.PCL.CustomLabel> ("lblMessage");
            FarmaciList = this.FindByName<global::Xamarin.Forms.ListView> ("FarmaciList");
            richiestaLayout = this.FindByName<global::Xamarin.Forms.StackLayout> ("richiestaLayout");
            richiestaPrescrizioneButton = this.FindByName<global::JalriZa.PCL.CustomButton> ("richiestaPrescrizioneButton");
            selezionaInvio = this.FindByName<global::Xamarin.Forms.StackLayout> ("selezionaInvio");
            btnCloseRequest = this.FindByName<global::Xamarin.Forms.StackLayout> ("btnCloseRequest");
            lblClose = this.FindByName<global::JalriZa.PCL.CustomLabel> ("lblClose");
            ambulatorio = this.FindByName<global::Xamarin.Forms.StackLayout> ("ambulatorio");
            lblFisso = this.FindByName<global::JalriZa.PCL.CustomLabel> ("lblFisso");
            cellulare = this.FindByName<global::Xamarin.Forms.StackLayout> ("cellulare");
            lblCellulare = this.FindByName<global::JalriZa.PCL.CustomLabel> ("lblCellulare");
            email = this.FindByName<global::Xamarin.Forms.StackLayout> ("email");
            lblEmail = this.FindByName<global::JalriZa.PCL.CustomLabel> ("lblEmail");
            sms = this.FindByName<global::Xamarin.Forms.StackLayout> ("sms");
            lblSms = this.FindByName<global::JalriZa.PCL.CustomLabel> ("lblSms");
            whatsapp = this.FindByName<global::Xamarin.Forms.StackLayout> ("whatsapp");
            lblWhatsapp = this.FindByName<global::JalriZa.PCL.CustomLabel> ("lblWhatsapp");
        }

        /// <summary>
        /// Handles a tap on a sending option. The id picks the option: 0 clinic call, 1 mobile
        /// call, 2 SMS, 3 e-mail, 4 WhatsApp. If v is given, it is animated first. Because the
        /// method is async void, an exception thrown after the first await reaches no caller.
        /// </summary>
        private async void InvioTapped (int id, View v)
        {
            if (v != null)
            {
                // The animation is awaited, so any popup appears only after it has finished.
                await HelpManager.animateView (v);
            }

            // An empty code means the chosen channel lacks the contact it needs. The check after
            // the switch relies on this to offer adding that contact instead.
            string code = "";
            string name = "";
            string confirmText = "";
            // This is the default title of the add-contact popup; only the e-mail option replaces
            // it.
            string addTitle = "Aggiungi numero di cellulare";

            switch (id)
            {
                // The clinic-call option needs no stored contact. It shows a single-button popup
                // and returns at once, so it never reaches the branches after the switch.
                case 0:
                    code = "a";
                    name = "chiamata ambulatorio";
                    ((App)Application.Current).menuView.PopUpSingle (CreatePopUppContetnt (code, name), null, null, "Hai selezionato", "Ok", false, false, false, null, false, false, true);
                    return;
                case 1:
                    name = "chiamata cellulare";
                    confirmText = "chiama";
                    // Without a mobile number, code stays empty and the user is asked to add one;
                    // the SMS option below makes the same check.
                    if (!string.IsNullOrEmpty (medico.Cellulare))
                    {
                        code = "b";
                    }
                    break;
                case 2:
                    name = "sms";
                    confirmText = "continua";
                    if (!string.IsNullOrEmpty (medico.Cellulare))
                    {
                        code = "d";
                    }
                    break;
                case 3:
                    name = "e-mail";
                    confirmText = "continua";
                    // When medico.Email is empty, the e-mail option asks for an address rather
                    // than a mobile number.
                    addTitle = "Aggiungi indirizzo e-mail";
                    if (!string.IsNullOrEmpty (medico.Email))
                    {
                        code = "c";
                    }
                    break;
                case 4:
                    name = "whatsapp";
                    confirmText = "continua";
                    // WhatsApp checks no stored contact, so its code is always set and it always
                    // reaches the confirmation popup.
                    code = "e";
                    break;
            }

            // An id outside 0 to 4 leaves both code and name empty. It therefore also lands in the
            // add-contact branch, under the mobile-number title. Example: id 3 with an empty
            // medico.Email gives the title "Aggiungi indirizzo e-mail" and the name "e-mail".
            if (!string.IsNullOrEmpty (code))
            {
                // Example: id 1 with a stored mobile number gives code "b" and confirm text
                // "chiama", and confirming runs SendRichiestaPrescrizione. Ids 2, 3 and 4, with
                // codes "d", "c" and "e", run Invio instead.
                if ("a".Equals (code) || "b".Equals (code))
                {
                    ((App)Application.Current).menuView.PopUpDouble ("Hai selezionato", CreatePopUppContetnt (code, name), confirmText, "Annulla", () =>
                    {
                        // Runs only when the user confirms; "Annulla" has no action here, so
                        // nothing is sent if it is chosen.
                        SendRichiestaPrescrizione (id, "");
                        return false;
                    }, null, null, false, true, false, false, false);
                }
                else
                {
                    ((App)Application.Current).menuView.PopUpDouble ("Hai selezionato", CreatePopUppContetnt (code, name), confirmText, "Annulla", () =>
                    {
                        // SMS, e-mail and WhatsApp are sent through Invio with the same id that
                        // selected them and an empty second argument.
                        Invio (id, "");
                        return false;
                    }, null, null, false, true, false, true, false);
                }
            }
            else
            {
                ((App)Application.Current).menuView.PopUpDouble (addTitle, GetAddContattoContent (name), "Salva", "Inserisci più tardi", () =>
                {
                    // The contact entered in the popup is saved through SalvaContatto, together
                    // with the channel name and the original id. Choosing "Inserisci più tardi"
                    // runs no action.
                    SalvaContatto (name, id);
                    return false;
                }, null, null, false, true, false, true, false);
            }
        }
    }
}
