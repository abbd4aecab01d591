using System;
using System.Collections.Generic;
using Xamarin.Forms;
using JaltaRia.AuthenticationSdk;
using PerpetualEngine.Storage;
using System.Net.Http;

using XLabs.Platform.Services;
using Xamarin.Forms.Xaml.Internals;
using PerpetualEngine.Storage;
using JalriZa.AllView;
using JalriZa.AllView.Visite;
using JalriZa.Masterdetail;
using JalriZa.Models;
using JalriZa.State;
using JalriZa.PCL.Dependency;
using Android.Content;
using Android.OS;
using Plugin.CurrentActivity;

namespace JalriZa
{
	/// <summary>
	/// Questa view gestisce la logica del menù laterale all'interno del quale si possono selezionare le voci in base alle preferenze dell'utente 
  /// </summary>
	class MasterPage : ContentPage
	{  


        public MasterPage()
        {

            // Records the login time under the shared "allusers" scope, formatted to the minute,
            // e.g. 2024-03-05T14:07.
            Store.Set<string>("LastLogin", System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm"), "allusers");
            ((App)App.Current).NavigationHistory = new Stack<HistoryItem>();
            // Each new MasterPage starts with an empty back history, so views pushed before a new
            // login are not reachable afterwards.
            var menu = new MenuView();
            ((App)App.Current).menuView = menu; // setto la menù view nella App cosi da poter recuperare l'istanza da qualsiasi view
            // The first screen depends on the user's state. A served user with consent C1 sees
            // prescriptions. A served user without C1 is sent to consent management. A non-served
            // guardian sees the list of people in their care. In any other case the body is left
            // as MenuView set it up.
            if (AppState.Servito && AppState.Consensi.C1)
            {
                menu.BodyAreaContentView.Content = new AllView.Ricette();   // rimanda alla view delle ricette
            }
            else if(AppState.Servito && !AppState.Consensi.C1)
            {
                menu.BodyAreaContentView.Content = new GestioneConsensi(" - Consensi mancanti al login");
            }
            else if(!AppState.Servito && AppState.Tutore)
            {
                menu.BodyAreaContentView.Content =  new ListaTutelati();
            }



            Content = menu;  // setto il contenuto come Menùview
            // Any sender can ask for a refresh with the "Refresh" message. The refresh only acts
            // when the body currently holds a RicetteHome; otherwise nothing happens.
            MessagingCenter.Subscribe<string>(this, "Refresh", async (sender) =>
            { 
                
                // Errors while refreshing are swallowed so that a failed network call does not
                // crash the message handler.
                try
                {
                    FarmaciRequestView farmView = null;
                    RicetteView ricView = null;
                    View v = ((App)App.Current).menuView.BodyAreaContentView.Content;
                    if (v is RicetteHome)
                    {
                        RicetteHome home = (RicetteHome)v;
                        // The home is refreshed first, and only then is its inner content read, so
                        // the inner view that gets refreshed is the one in place after the home
                        // refresh.
                        await home.Refresh();
                        farmView = home.RicetteView.Content as FarmaciRequestView;
                        ricView = home.RicetteView.Content as RicetteView;
                    }
                    if (farmView != null)
                    {
                        await farmView.Refresh();
                    }
                    if(ricView != null)
                    {
                        await ricView.Refresh();
                    }
                    
                }
                catch (Exception)
                {
                }
             
               return ;
            });// messaggio di refresh ricetta
        }

        /// <summary>
        /// Every path returns true, so the hardware back button never closes the activity directly.
        /// Leaving the app goes only through Exit and its confirmation dialog.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            

            // Checked first because every branch below dereferences menuView.
            if ((App)Application.Current == null || ((App)Application.Current).menuView == null)
            {
                return true ;// blocco cosi non posso andar piu indietro , altrimenti si cerca di accedere a view che non esistono piu  e porta a probelmi
            }




            // The order of checks sets priority. An open side panel is handled first, then a
            // popup, then the fixed menu-level rules when the history is empty, and only then the
            // history stack.
            if (((App)Application.Current).menuView.PanelShowing)
            {
                // With the second level of the panel open, back steps to the first level. It
                // neither closes the panel nor changes the body.
                if (((App)Application.Current).menuView.SecondLevelOpen)
                {
                    ((App)Application.Current).menuView.backToFirstLevel();
                    return true;
                }
                else
                {
                    ((App)Application.Current).menuView.AnimatePanel();
                    ((App)Application.Current).menuView.BodyAreaContentView.Content = new AllView.Ricette();
                    return true;
                }
            }
            else if (((App)Application.Current).menuView.PopUpShowing)
            {
                // While the onboarding popup is over VisiteView, back is ignored so the onboarding
                // cannot be dismissed this way.
                if (((App)Application.Current).menuView.OnBoardingShowing && ((App)Application.Current).menuView.BodyAreaContentView.Content as VisiteView != null)
                {
                    return true;
                }
                else

                {
                    ((App)Application.Current).menuView.CloseAlert(false);
                    return true;
                }
            }
            else if (HistoryManager.NavigationHistory() == null || !HistoryManager.HasElements()) // se c'e scorriamo tra i menu e -> altrimenti entriamo nel ramo else e apriamo la view standard
            {
                // In this view, back must not move anywhere while canOpenSideMenu returns false.
                var c = ((App)Application.Current).menuView.BodyAreaContentView.Content as JalriZa.AllView.Visite.ImpostazioneCup;
                if(c != null)
                {
                    if (!c.canOpenSideMenu())//se siamo nel menu scannerizza cup e non è permesso tornare indietro allora ritorno true senza far nulla altrimenti si va a caso
                        return true;
                }
                
                // With an empty history, the current menu level decides the action. Only the Exit
                // level asks to leave the app.
                if (AppState.MenuManager.Level== MenuLevel.Exit)
                {
                    Exit();
                    return true;
                }
                //  vedere che imposto è in modo che se uno è nella schermata delle ricette eà nel primo ramo del primo livello e schiacio il tasto indietro non mando dialog di uscire ma apro il menù con il primo in genere .Rami secondari comportamento nella else
                else if (AppState.MenuManager.Level == MenuLevel.Primo)
                { //  se siamo nella schermata di liv 1 e uno preme indietro -> apriamo slidemenu
                    ((App)Application.Current).menuView.AnimatePanel();
                    return true;
                }
               
                else if (AppState.MenuManager.Level == MenuLevel.Secondo)
                { //  se siamo nella schermata di liv 2 e uno preme indietro -> riapriamo slidemenu di primo livelllo  al ramo di secondo
                    ((App)Application.Current).menuView.AnimatePanel("secondo");
                    return true;
                }
             
               
                else if (AppState.MenuManager.Level == MenuLevel.Ricette) // se siamo nella schermata di live3 e premo indietro apriamo slide menu e selezionamo il ramo di liv 1  , stessa cosa vale per i successivi
                {
                    ((App)Application.Current).menuView.AnimatePanel();
                    return true;
                }
                else if (AppState.MenuManager.Level == MenuLevel.Profili)
                {
                    ((App)Application.Current).menuView.ReturnToMainUser(null, null);
                    ((App)Application.Current).menuView.AnimatePanel("profili");
                }
                
                //  se pulsante indietro premuto da schermata -> apriamo view delle ricette
                ((App)Application.Current).menuView.BodyAreaContentView.Content = new AllView.Ricette();
                return true;
            }
            else // se c`è qualcosa sperimentiamo questo nuovo metodo , 
            {
                // The history is not empty. Views that know their own parent are rebuilt directly
                // here. All other views fall through to HistoryManager.Pop at the end.
                View nextView;
                try
                {
                    nextView = ((App)Application.Current).menuView.BodyAreaContentView.Content;
                }
                catch (Exception)
                {
                    // If the current body cannot be read, the history entry is used instead.
                    HistoryManager.Pop();
                    return true;

                }
                if (nextView == null) 
                {
                    HistoryManager.Pop();
                    return true;
     
                 }
                        var historyView = nextView as JalriZa.AllView.Visite.ImpostazioneCup;
                if (historyView != null)//if callback scannerizza cup != do 
                {
                    if (!historyView.canOpenSideMenu())// se vogliamo tornare indietro e non ci sono profili allora non fare nulla
                        return true;
                        
                }
                    
                // RicetteHome wraps either FarmaciRequestView or RicetteView. Back is decided on
                // the inner view, and the inner selection states are undone before any navigation
                // happens.
                if (nextView is RicetteHome) // se la prossiama view è ricettehome , considerabile come contenitore di farmacirequest e ricetteview  ,poi si provvederà alla richiesta di farmco e vederre se è NDR aprire farmaco o ricetta
                {
                    nextView = ((RicetteHome)nextView).RicetteView.Content; // stessa precedente operazione ma in ricette home al posto ci sarà farmiacirequestview o ricetteview
                    if (nextView is FarmaciRequestView)
                    {
                        FarmaciRequestView view = (FarmaciRequestView)nextView;

                        // The channel-selection panel is closed first. Only a second back clears
                        // the selected medicine.
                        if (view.SelezioneCanale)
                        {
                            view.ClosePanel();
                            return true;
                        }
                        if (view.isFaramacoSelected())// se uno è nelle view di lista farmaci e preme indietro facciamo clearselection in modo che la cella che ha selezionato rientri nel normale
                        {
                            view.ClearListSelection();
                            return true;
                        }
                    }
                    else if (nextView is RicetteView) // se è una ricetta ci torniamo a ricetta di default in quanto sotto di esse è vuoto e non ci sono altre front Pages
                    {
                        ((App)Application.Current).menuView.BodyAreaContentView.Content = new AllView.Ricette();
                        return true;
                    }
                }
                else if (nextView is VisiteView) // torniamo a view visite prenotate come view di default da qui 
                {
                    ((App)Application.Current).menuView.BodyAreaContentView.Content = new AllView.Ricette();
                    return true;
                }
                else if (nextView is VisitaView) // qui vi si accede da view visite prenotate , se premo tasto indietro ri ritorna a visite prenotate
                {
                    var visitaView = nextView as VisitaView;

                    ((App)Application.Current).menuView.BodyAreaContentView.Content = new VisiteView(visitaView.BindingContext as ViewModels.VisitaViewModel);
                    return true;
                }
                else if (nextView is ArchivioVisitaView)// qui come sopra ma per ritornare a visite ed esami passati
                {
                    var visitaView = nextView as ArchivioVisitaView;

                    ((App)Application.Current).menuView.BodyAreaContentView.Content = new ArchivioVisiteView(visitaView.BindingContext as ViewModels.VisitaViewModel);
                    return true;
                }
                else if (nextView is ContattaAltroCup) // caso di visualizzazione di contattame dal contatta altro cup + specificare se il mio numero non è quello. In questi casi devo tornare a richiesta di contatto ma voglio ripristinare le impostazioni precedenti algi imput della utente
                {
                    var view = nextView as ContattaAltroCup;
                    // When CanSetCUP is false, back does nothing and the history is not popped.
                    if (view.CanSetCUP())
                    {
                        ((App)Application.Current).menuView.BodyAreaContentView.Content = new RichiediContattoCUP(view.visitaViewModel, view.currentCup, view.emailChecked, view.cellulareChecked, view.note);
                    }
                    return true;
                }
                else if (nextView is RichiediContattoCUP) // caso di visualizzazione di contattame semplice o dettaglio visita
                {
                    var view = nextView as RichiediContattoCUP;

                    if (view.IsFromVisiteEdEsami)//vado alla view visite Prenotate
                    {
                        ((App)Application.Current).menuView.BodyAreaContentView.Content = new VisiteView(view.GetCurrentPrescrizioneVisita());
                        return true;
                    }
                }
                else if (nextView is RichiediContattoCUPRiepilogo)//caso visita non ambulato in riepilogo prenotazione
                {

                    var view = nextView as RichiediContattoCUPRiepilogo;


                    // The back action is tracked before the view is replaced, while its data is
                    // still available.
                    view.TrackBackAction();
                    ((App)Application.Current).menuView.BodyAreaContentView.Content = new RichiediContattoCUP(view.visitaViewModel, view.cup, view.emailChecked, view.cellulareChecked, view.note);
                    return true;
                }
                else if (nextView is ChiamaCUP)
                {
                    var view = nextView as ChiamaCUP;
                    // The Is... flags are tested in this order; the first one set decides the
                    // target. If none is set, control falls through to the history pop.
                    if (view.IsFromContattaCUP)//vado alla view contatta cup
                    {
                        ((App)Application.Current).menuView.BodyAreaContentView.Content = new ContattaCUP(view.GetCurrentPrescrizioneVisita(), view.selectedCup);
                        return true;
                    }    
                    else if(view.IsFromDettagliPrenotazione)
                    {
                        ((App)Application.Current).menuView.BodyAreaContentView.Content = new DettagliPrenotazione(view.GetCurrentPrescrizioneVisita().prescrizione);
                        return true;
                    }
                    else if (view.IsFromDettagliVisita)// se è guardiamo dettagli visita e clicchiamo contatta cup ci andiamo
                    {
                        //ora sono alla view di contattame semplice, devo tonare a dettaglio visita
                        ((App)Application.Current).menuView.BodyAreaContentView.Content = new VisitaView(view.GetCurrentPrescrizioneVisita());     
                        return true ;

                    }
                    else if((view.IsFromRichiestaContatto)){
                        ((App)Application.Current).menuView.BodyAreaContentView.Content = new CancellaRichiestaContattoCUP(view.GetCurrentPrescrizioneVisita(), true);
                        return true;

                    }
                    

                }
                else if(nextView is ContattaCUP)// se visualizziamo contattaCUP e schiacciamo indietro ci ritorniamo in visite prenotate
                {
                    var view = nextView as ContattaCUP;
                    if (view.IsFromVisite)
                    {
                        ((App)Application.Current).menuView.BodyAreaContentView.Content = new VisiteView(view.GetCurrentPrescrizioneVisita());
                        return true;
                    }

                }
                else if(nextView is CancellaRichiestaContattoCUP)// se visualizziamo CancellaRichiestaContattoCUP e schiacciamo indietro ci ritorniamo in visite prenotate
                {
                    var view = nextView as CancellaRichiestaContattoCUP;
                    if(view.IsFromVisite)
                    {
                        view.ReturnToVisiteEsami();
                        return true;
                    }

                }
                else if (nextView is RichiestaPrenotazione) // caso di richiesta prenotazione, si torna a contatta cup
                {
                    var view = nextView as RichiestaPrenotazione;
                    ((App)Application.Current).menuView.BodyAreaContentView.Content = new ContattaCUP(view.GetCurrentPrescrizioneVisita(), view.GetCurrentCUP());
                    return true;

                }

            }

            // Reached only for views not handled above, or for handled views whose conditions did
            // not match.
            HistoryManager.Pop();// rimpiazza la view
            return true;
        }

      
        /// <summary>
        /// Asks for confirmation before logging out. Both callbacks return false, and any failure
        /// inside them or while building the dialog is swallowed, so Exit never throws.
        /// </summary>
        public void Exit()
        {
            try
            {
                // Requires an "Uscire" entry in the help dictionary. If the key is missing, the
                // dialog is not shown at all.
                var contentView = HelpManager.GetContentViewFromKey(HelpManager.GetHelpDict()["Uscire"], TextAlignment.Start);
                ((App)Application.Current).menuView.PopUpDouble("Attenzione", contentView, "si", "no", () => 
                {
                    try
                    {
                        ((App)Application.Current).menuView.Logout();
                    }
                    catch  
                    {
                    }
                    return false;
                }, () => 
                {
                    try
                    {
                        ((App)Application.Current).menuView.CloseAlert(false);
                    }
                    catch 
                    {
                    }
                    return false;

                });

            }
            catch
            {
            }
        }

    }

    public class MyAccessibilityManager
    {
        /// <summary>
        /// Counts as TalkBack only when accessibility and touch exploration are both enabled. Any
        /// failure reading the service gives false.
        /// </summary>
        public static bool IsTalkBackEnabled()
        {
            try
            {
                Android.Views.Accessibility.AccessibilityManager accessibilityManager = (Android.Views.Accessibility.AccessibilityManager)Android.App.Application.Context.GetSystemService(Context.AccessibilityService);
                bool b1 = accessibilityManager.IsEnabled;
                bool b2 = accessibilityManager.IsTouchExplorationEnabled;
                if ( b1 && b2)
                {
                    return true;
                }

            }
            catch(Exception)
            {

            }
            return false;

        }
        /// <summary>
        /// Changes visibility only when TalkBack is on. Otherwise the view keeps its current
        /// IsVisible.
        /// </summary>
        public static void SetAccessibility(View view, Boolean state)
        {
            if (IsTalkBackEnabled())
                view.IsVisible = state;
        }
    }
 


    static class GestureManager
    {
        /// <summary>
        /// Adds the same recognizer instance to the view and, recursively, to its descendants
        /// through ContentView, RelativeLayout and StackLayout. An exact type match is used, so
        /// subclasses of these layouts do not recurse.
        /// </summary>
        public static void AddGesture(this View v, IGestureRecognizer gest)
        {
            if (v == null || gest == null)
                return;
              
            v.GestureRecognizers.Add(gest);
            if (v.GetType() == typeof(ScrollView))
            {
                ScrollView view = (ScrollView)v;
          
            }
            else if (v.GetType() == typeof(ContentView))
            {
                AddGesture(((ContentView)v).Content, gest);
            }
            else if (v.GetType() == typeof(RelativeLayout))
            {
                foreach(View element in ((RelativeLayout)v).Children)
                {
                    AddGesture(element, gest);
                }

            }
            else if (v.GetType() == typeof(StackLayout))
            {
                foreach (View element in ((StackLayout)v).Children)
                {
                    AddGesture(element, gest);
                }
            }
            else if (v.GetType() == typeof(Grid))
            {
           
                // The children of a Grid receive the recognizer directly, without recursing
                // further into them.
                foreach (View element in ((Grid)v).Children)
                {
                    element.GestureRecognizers.Add(gest);
                }
            }
   
         

        }
        /// <summary>
        /// Mirrors AddGesture and walks the same containers. It removes every recognizer, not just
        /// the ones added there.
        /// </summary>
        public static void Cleargesture(View v)
        {
            if (v == null)
                return;
            v.GestureRecognizers.Clear();
            if (v.GetType() == typeof(ContentView))
            {
                Cleargesture(((ContentView)v).Content);
            }
            else if(v.GetType() == typeof(RelativeLayout))
            {
                foreach(View element in ((RelativeLayout)v).Children)
                {
                    Cleargesture(element);
                }
       
            }
            else if(v.GetType() == typeof(StackLayout))
            {
                foreach (View element in ((StackLayout)v).Children)
                {
                    Cleargesture(element);
                }
            }
            else if(v.GetType() == typeof(Grid))
            {
                foreach(View element in ((Grid)v).Children)
                {
                    element.GestureRecognizers.Clear();
                }
            }

        }

    }

    public class HistoryItem
    {
        public Type ViewType { get; set; }
        public List<string> Configuration { get; set; }
    }

    /// <summary>
    /// Back history. Each entry stores the view type and the string configuration the view reports,
    /// not the view instance. Views are created again on Pop.
    /// </summary>
    public class HistoryManager  // classe che gestisce lo stack di view per consentirci di navigare tra le varie view e recuperarne lo stato

    {
        static Dictionary<string, string> historyInfo = new Dictionary<string, string>() {
            {"Page", "HistoryManager"},
        };

        /// <summary>
      /// salva l'istanza corrente della view nello stack, in modo da potervi tornare successivamente senza conseguenze.
      /// </summary>
      public static void Push()
        {
            // Requires the current body to implement IConfigurationSerializer. If it does not, the
            // cast throws and nothing is pushed.
            try
            {
                View v = ((App)Application.Current).menuView.BodyAreaContentView.Content;
                HistoryItem item = new HistoryItem
                {
                    ViewType = v.GetType(),
                    Configuration = ((IConfigurationSerializer)v).GetConfiguration(),
                };
                if (NavigationHistory() != null)
                    NavigationHistory().Push(item);
            }
            catch (Exception)
            {
            }
        }


      

        /// <summary>
        /// Torna alla view precedente
        /// </summary>
        public static void Pop()
        {
            try
            {
                if (NavigationHistory() == null)
                    return;
                HistoryItem item = NavigationHistory().Pop();
                // Needs the view type to have a parameterless constructor. The configuration is
                // applied before the view is shown. On failure the entry has already been removed
                // from the stack.
                View v = (View)Activator.CreateInstance(item.ViewType);
                ((IConfigurationSerializer)v).SetConfiguration(item.Configuration);
                ((App)Application.Current).menuView.BodyAreaContentView.Content = v;
            }
            catch (Exception)
            {
            }
        }

        public static bool HasElements()
        {
            if (NavigationHistory() == null)
                return false;
            if (NavigationHistory().Count > 0)
                return true;
            return false;

        }
        public static void  Clear()
        {
            if (NavigationHistory() == null)
                return;
            NavigationHistory().Clear();
        }
        /// <summary>
        /// Replaces the configuration of the top entry while keeping its view type. It throws if
        /// the history is null or empty.
        /// </summary>
        public static void ReplaceConfiguration(List<string> newConfig)
        {
            HistoryItem temp = NavigationHistory().Pop();
            temp.Configuration = newConfig;
            ((App)Application.Current).NavigationHistory.Push(temp);
        }

        /// <summary>
        /// The stack lives on App, so it is shared by all views and replaced whenever a new
        /// MasterPage is built.
        /// </summary>
        public static  Stack<HistoryItem> NavigationHistory()
        {
            return ((App)Application.Current).NavigationHistory;
        }

    }

    public class FileUtility
    {

        /// <summary>
        /// Converts an EXIF orientation value to degrees of rotation. Each flipped variant maps to
        /// the same angle as its plain rotation, e.g. Transpose gives 90 and Transverse gives 270.
        /// Unknown values give 0.
        /// </summary>
        public static int GetRotation(int orientation)
        {
            switch (orientation)
            {
                case (int)Android.Media.Orientation.Normal:
                    return 0;
                case (int)Android.Media.Orientation.FlipHorizontal:
                    return 0;
                case (int)Android.Media.Orientation.Rotate180:
                    return 180;
                case (int)Android.Media.Orientation.FlipVertical:
                    return 180;
                case (int)Android.Media.Orientation.Rotate90:
                    return 90;
                case (int)Android.Media.Orientation.Transpose:
                    return 90;
                case (int)Android.Media.Orientation.Rotate270:
                    return 270;
                case (int)Android.Media.Orientation.Transverse:
                    return 270;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Apro il file selezionato sia dal percorso documenti che dalla memoria FileUtility
        /// </summary>
        public static void OpenFile(Byte[] bb, string filename, string type)
        {
            string targetFile = "";
            try
            {
                

                // The bytes are written to the app's external documents folder. Files with the
                // same name are overwritten.
                targetFile = System.IO.Path.Combine(Android.App.Application.Context.GetExternalFilesDir(Android.OS.Environment.DirectoryDocuments).Path, filename);
              
                System.IO.File.WriteAllBytes(targetFile, bb);                        

                if ( System.IO.File.Exists (targetFile))
                     
                {
                    DependencyService.Get<IDocumentViewer>().ShowDocumentFile(targetFile, type);
                }
                else
                {
                    Application.Current.MainPage.DisplayAlert("Impossibile recuperare il file", "É accaduto un errore durante il recupero del file.", "OK");
                }

                
                // The same bytes are also written to the internal documents folder.
                targetFile = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), filename);
                System.IO.File.WriteAllBytes(targetFile, bb);

                if (System.IO.File.Exists(targetFile))

                {
                    DependencyService.Get<IDocumentViewer>().ShowDocumentFile(targetFile, type);
                }
                else
                {
                    Application.Current.MainPage.DisplayAlert("Impossibile recuperare il file", "É accaduto un errore durante il recupero del file.", "OK");
                }


            }
            catch (Exception)
            {

            }

           
        }

        /// <summary>
        /// Apro il file selezionato sia dal percorso documenti che dalla memoria FileUtility
        /// </summary>
        public static void OpenFile(string filename, string type)
        {

            string targetFile = "";
            try
            {
                // Looks for the file in the app's external documents folder first, then, if it is
                // not there, in the internal documents folder.
                targetFile = System.IO.Path.Combine(Android.App.Application.Context.GetExternalFilesDir(Android.OS.Environment.DirectoryDocuments).Path, filename);

                if (System.IO.File.Exists(targetFile))

                {
                    DependencyService.Get<IDocumentViewer>().ShowDocumentFile(targetFile, type);
                    return;
                }
                targetFile = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), filename);

                if (System.IO.File.Exists(targetFile))

                {
                    DependencyService.Get<IDocumentViewer>().ShowDocumentFile(targetFile, type);
                }
                else
                {
                    Application.Current.MainPage.DisplayAlert("Impossibile recuperare il file", "É accaduto un errore durante il recupero del file.", "OK");
                }
            }
            catch (Exception)
            {

            }
           
           
        }

        /// <summary>
        /// Controllo se il file esiste sia dal  percorso documenti che dalla memoria FileUtility
        /// </summary>
        public static bool CheckFileExist(string filename,string type)
        {
            bool isExist = false;
            try
            {
                // Checks both the external and the internal documents folders; a file in either
                // counts.
                var targetFile = System.IO.Path.Combine(Android.App.Application.Context.GetExternalFilesDir(Android.OS.Environment.DirectoryDocuments).Path, filename);
                if (System.IO.File.Exists(targetFile))
                {
                    isExist = true;
                }
                targetFile = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), filename);
                isExist = isExist || System.IO.File.Exists(targetFile);

            }
            catch (Exception)
            {
                return isExist;
            }
            return isExist;

        }

        /// <summary>
        /// Creates the folder in both the external and the internal documents locations if it is
        /// missing there. Errors are swallowed.
        /// </summary>
        public static void createDirectory(string folderName)
        {
            
            string targetFile = "";
            try
            {                       
                targetFile = System.IO.Path.Combine(Android.App.Application.Context.GetExternalFilesDir(Android.OS.Environment.DirectoryDocuments).Path, folderName);

                if (!System.IO.Directory.Exists(targetFile))
                {
                    System.IO.Directory.CreateDirectory(targetFile);

                }
                targetFile = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), folderName);

                if (!System.IO.Directory.Exists(targetFile))
                {
                    System.IO.Directory.CreateDirectory(targetFile);

                }

            }
            catch (Exception)
            {

            }


        }

        public static bool CheckDirectoryExist(string folderName)
        {
          
            bool isExist = false;
            try
            {
                // Like CheckFileExist, a folder in either location counts.
                var targetFile = System.IO.Path.Combine(Android.App.Application.Context.GetExternalFilesDir(Android.OS.Environment.DirectoryDocuments).Path, folderName);
                if (System.IO.Directory.Exists(targetFile))
                {
                    isExist = true;
                }
                targetFile = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), folderName);
                isExist = isExist || System.IO.Directory.Exists(targetFile);

            }
            catch (Exception)
            {
                return isExist;
            }
            return isExist;

        }


    }
}
