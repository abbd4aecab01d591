/*
 * Builds a screen that lists the profiles linked to the current user, with one tappable bordered
 * row per code in Tutelati showing an icon and the first and last name. The constructor points the
 * shared menu's info popup and header at this screen, sets the menu level from Servito, fills the
 * list, and then may show a welcome popup once. Tapping a row passes that code and its displayed
 * names to the menu's changeProfile.
 */
using JalriZa.Masterdetail;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using JalriZa.Models;
using JalriZa.PCL;
using static JalriZa.State.AppState;

namespace JalriZa.AllView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListaTutelati : ContentView
    {
        public ListaTutelati()
        {
            InitializeComponent();
            // The header text always uses the ProfiliCollegati entry, while the info popup key
            // gains a V suffix when PrenotazioneVisite is set.
            var headerDict = HelpManager.GetHeaderDict();
            ((App)Application.Current).menuView.infoPopUp = PrenotazioneVisite ? "ProfiliCollegatiV" : "ProfiliCollegati";
            ((Label)((App)Application.Current).menuView.MenuHeader).Text = headerDict["ProfiliCollegati"];

            if (Servito)
            {
                MenuManager.Level = MenuLevel.Secondo;
            }
            else
            {
                MenuManager.Level = MenuLevel.Primo;
            }


            // The rows are added before any welcome popup is opened, so the list already exists
            // behind it.
            PopolaLista();

            // The welcome flag is stored per CurrentCF, and a missing key counts as not yet shown.
            // The flag is written only when the popup actually appears, so a served or
            // non-guardian login is checked again on every later construction.
            if (!Store.ContainsKey("WelcomeHelpShown", CurrentCF) || !Store.Get<bool>("WelcomeHelpShown", CurrentCF))
            {
                if (!Servito && Tutore)
                {

                    ((App)Application.Current).menuView.PopUpSingle(GetInfoContent(), null, null, "Benvenuto!", "Ok", false, true);
                    Store.Set<bool>("WelcomeHelpShown", true, CurrentCF);
                }

            }
        }

        private ContentView GetInfoContent()
        {
            string key = "FirstLogInfoMNA";
            // With PrenotazioneVisite the key FirstLogInfoMNA becomes FirstLogInfoMNAV, the same
            // V-suffix pattern the constructor uses for the info popup key.
            if (PrenotazioneVisite)
            {
                key += "V";
            }
            return new ContentView()
            {
                Content = new StackLayout()
                {
                    Orientation = StackOrientation.Vertical,
                    Children =
                {
                    new CustomLabel()
                    {
                        Text = HelpManager.GetHelpDict()[key],
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Start,
                    Margin = new Thickness(10, 30, 10, 15),
                    TextColor = StaticVariables.BLACK,

                        FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform],
                        FontSize = (double)((App)Application.Current).Resources["fontM"],
                        
                    }
                }
                }
            };
        }

        void PopolaLista()
        {

            foreach (string cf in Tutelati) {
                // The code itself is the fallback first name and the surname defaults to empty, so
                // a profile with no stored data is shown as the code followed by a trailing space.
                string nomeTutelato = cf;
                string cognomeTutelato = "";
                if (Store.ContainsKey("nome", cf))
                {
                    // Each field is read from the store only after ContainsKey confirms it, keyed
                    // by the profile's own code rather than CurrentCF.
                    nomeTutelato = Store.GetEncrypted("nome", cf);
                }
                if (Store.ContainsKey("cognome", cf))
                {
                    cognomeTutelato = Store.GetEncrypted("cognome", cf);
                }
                CustomContentView contentView = new CustomContentView
                {
                    BorderSize = new Thickness(5),
                    Padding = new Thickness(15),
                    Margin = new Thickness(0, 5),
                    BorderColor = StaticVariables.PRIMARY,
                    Content = new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children =
                                        {
                                    new CustomLabel()
                                    {
                                        Text = HelpManager.getUserIcon(cf),
                                        HorizontalOptions = LayoutOptions.Start,
                                        TextColor = StaticVariables.BLACK,

                                        FontFamily = HelpManager.FONT_ICON[Device.RuntimePlatform],
                                        FontSize = (double)(Application.Current.Resources["fontIconM"]),

                                    },
                                    new CustomLabel()
                                    {
                                        Text = nomeTutelato + " " + cognomeTutelato,
                                        VerticalOptions = LayoutOptions.Center,
                                        TextColor = StaticVariables.BLACK,

                                        FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform],
                                        FontSize = (double)(Application.Current.Resources["fontM"]),
                                        FontAttributes = FontAttributes.Bold,

                                    }
                                }
                    }
                };

                TapGestureRecognizer tapGesture = new TapGestureRecognizer();
                // Since C# 5 each foreach iteration has its own cf variable, and the names are
                // locals of the loop body, so every row switches to its own profile rather than
                // the last one.
                tapGesture.Tapped += (s, e) =>
                {
                    ((App)Application.Current).menuView.changeProfile(cf, nomeTutelato, cognomeTutelato);
                };
                GestureManager.AddGesture(contentView, tapGesture);
                // Rows are appended in the order of Tutelati, and nothing here clears stkTutelati
                // first.
                stkTutelati.Children.Add(contentView);
            }
        }
    }
}
