/*
 * Drives the selection side of a medicine request screen: toggling rows marks FarmacoItemModel
 * entries as Selezionato, and that state enables richiestaPrescrizioneButton and feeds the
 * confirmation popup. GetDatiInvio reads patient, doctor and tutor data from encrypted Store
 * entries and calls the backend to fill medData. GetCanaleInfo reads medData to list clinic rows
 * with call buttons, so any clinics appear only if that call has finished before the popup is
 * built. ListItem_Tap and FarmacoButton_Clicked share the isFromLsitItem flag so a row tap does
 * not play its sound twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json.Linq;
using JalriZa.BusinessObjects;
using JalriZa.Masterdetail;
using JalriZa.PCL;
using JalriZa.State;
using JalriZa.ViewModels;
using Newtonsoft.Json;


namespace JalriZa.AllView
{
    public partial class FarmaciRequestView : ContentView, IConfigurationSerializer
    {
        /// <summary>
        /// Because this is async void, callers cannot await it, and medData stays unchanged until
        /// the backend call below returns.
        /// </summary>
        private async void GetDatiInvio()
        {
            // The stored value is parsed before the try, so only failures while walking the JSON
            // are swallowed; in that case nome and cognome keep their previous values.
            var paziRegObj1 = JObject.Parse(Store.GetEncrypted("RVE18", AppState.CurrentCF));
            try
            {
                JToken paziRecObj;
                // Two entry layouts are accepted: a Patient object directly in "entry" with its
                // own resourceType, or one nested under each entry's "resource" property.
                if (paziRegObj1["entry"].Where(x => x["resourceType"] != null && x["resourceType"].Value<string>() == "Patient").Any())
                    paziRecObj = paziRegObj1["entry"].Where(x => x["resourceType"].Value<string>() == "Patient").First();
                else
                    paziRecObj = paziRegObj1["entry"].Where(x => x["resource"]["resourceType"].Value<string>() == "Patient").First()["resource"];
                // Only the first name object and its first given name are used; for example, given
                // ["X","Y"] with family "Z" gives nome "X" and cognome "Z".
                nome = paziRecObj["name"].First()["given"][0].Value<string>();
                cognome = paziRecObj["name"].First()["family"].Value<string>();
            }
            catch (Exception e) { }

            // The cache key joins the login CF with the doctor code stored for the current CF, so
            // cached contacts are kept per login user and per doctor.
            if (Store.ContainsKey("medicoContatti", AppState.LoginCF + Store.GetEncrypted("medicoCRM", AppState.CurrentCF)))
            {
                medico = JsonConvert.DeserializeObject<Persona>(
                       Store.GetEncrypted("medicoContatti", AppState.LoginCF + Store.GetEncrypted("medicoCRM", AppState.CurrentCF)));
            }
            string cf = AppState.CurrentCF;

            // The result replaces medData, which GetCanaleInfo later reads for the
            // "dati"[0]["amb"] clinic list.
            medData = await BackendManager.RVE15_PhysicianSearchCRM(Store.GetEncrypted("medicoCRM", cf),
                                                             cf, false);
            // When the current profile is not the principal user, the logged-in user is recorded
            // as tutor, and that user's name is read with the same two-layout lookup.
            if (!AppState.IsUtentePrincipale)
            {
                if (Store.ContainsKey("RVE18", AppState.LoginCF))
                {
                    paziRegObj1 = JObject.Parse(Store.GetEncrypted("RVE18", AppState.LoginCF));
                    try
                    {
                        JToken paziRecObj;
                        if (paziRegObj1["entry"].Where(x => x["resourceType"] != null && x["resourceType"].Value<string>() == "Patient").Any())
                            paziRecObj = paziRegObj1["entry"].Where(x => x["resourceType"].Value<string>() == "Patient").First();
                        else
                            paziRecObj = paziRegObj1["entry"].Where(x => x["resource"]["resourceType"].Value<string>() == "Patient").First()["resource"];
                        // The tutor name is built as given plus a space plus family, for example
                        // "X Z".
                        tutoreNomeCognome = paziRecObj["name"].First()["given"][0].Value<string>() + " " + paziRecObj["name"].First()["family"].Value<string>();
                        tutoreCF = AppState.LoginCF;
                    }
                    catch (Exception e) { }
                }
                else
                {
                    // Without a stored record for the login user, the tutor CF is still set, but
                    // the name is left null.
                    tutoreNomeCognome = null;
                    tutoreCF = AppState.LoginCF;
                }
            }
        }


        /// <summary>
        /// Lays out the popup body: one bold label per selected item, 2-unit black separators
        /// between them, a 4-unit rule, and then the channel block from GetCanaleInfo, all inside
        /// one ScrollView.
        /// </summary>
        private ContentView CreatePopUppContetnt(string imgSource, string name)
        {
            var view = new ContentView();
            var scroll = new ScrollView();
            StackLayout stackLayout = new StackLayout();

            StackLayout farmaciSelezionati = new StackLayout
            {
                Margin = new Thickness(10, 5, 10, 5),
            };

            // i only decides separators: with three selected items, two separators are added,
            // placed before the second and third labels.
            int i = 0;
            foreach (FarmacoItemModel farmaco in ListaFarmaci.Where(x => x.Selezionato))
            {
                if(i>0)
                    farmaciSelezionati.Children.Add(new BoxView { BackgroundColor = StaticVariables.BLACK, HeightRequest = 2 });
                // The label text comes from a new FarmacoItemModel built from each selected item
                // with false, not from the list item itself.
                var temp = new FarmacoItemModel(farmaco, false);
                farmaciSelezionati.Children.Add(new CustomLabel
                {
                    Text = temp.DescrizioneCalcolata,
                    FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform],
                    FontSize = (double)Application.Current.Resources["fontM"],
                    LineBreakMode = LineBreakMode.WordWrap,
                    TextColor = StaticVariables.BLACK,
                    FontAttributes = FontAttributes.Bold
                });
                i++;
            }
            stackLayout.Children.Add(farmaciSelezionati);

            stackLayout.Children.Add(new BoxView { BackgroundColor = StaticVariables.BLACK, HeightRequest = 4 });
            stackLayout.Children.Add(GetCanaleInfo(imgSource, name));
            scroll.Content = stackLayout;
            view.Content = scroll;
            return view;
        }

        /// <summary>
        /// Builds a header row showing imgSource as a glyph in the icon font, next to the channel
        /// name in bold.
        /// </summary>
        private StackLayout GetCanaleInfo(string imgSource, string name)
        {
            
            var i = 0;
            StackLayout stackLayout = new StackLayout
            {
                Margin = new Thickness(14, 10, 14, 10)
            };
            StackLayout info = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
            };
            StackLayout layAmbulatori = new StackLayout();
            ScrollView scrollView = new ScrollView();

            info.Children.Add(new CustomLabel
            {
                VerticalTextAlignment = TextAlignment.Center,
                Text = imgSource,
                ForceOneLine = true,
                TextColor = StaticVariables.BLACK,
                FontFamily = HelpManager.FONT_ICON[Device.RuntimePlatform],
                FontSize = (double)Application.Current.Resources["fontIconXL"]
            });
            info.Children.Add(new CustomLabel
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Text = name,
                FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform],
                FontSize = (double)Application.Current.Resources["fontXL"],
                FontAttributes = FontAttributes.Bold,
                TextColor = StaticVariables.BLACK
            });

            // Clinic rows are added only when name matches "chiamata ambulatorio" exactly (Equals
            // is case-sensitive), and medData has a non-empty "dati" whose first element has
            // "amb"; otherwise only the header is returned.
            if (name.Equals("chiamata ambulatorio") && medData != null && medData["dati"]!=null && medData["dati"].Any() && medData["dati"][0]["amb"] != null)
            {
                foreach (JToken ambulatorio in medData["dati"][0]["amb"])
                {

                    CustomButton buttonTel = new CustomButton()
                    {
                        Text = "Chiama",
                        FontAttributes= FontAttributes.Bold,
                        TextColor = StaticVariables.WHITE,
                        BackgroundColor = StaticVariables.PRIMARY,
                        BorderRadius=0
                    };
                    // Two auto-height rows sit in a 2:1 column split; the labels fill column 0 and
                    // the call button fills column 1.
                    Grid grdAmbulatorio = new Grid
                    {
                        ColumnSpacing = 2,
                        RowSpacing = 5,
                        RowDefinitions =
                        {
                            new RowDefinition {Height = GridLength.Auto },
                            new RowDefinition {Height = GridLength.Auto }
                        },
                        ColumnDefinitions =
                        {
                            new ColumnDefinition {Width = new GridLength(2, GridUnitType.Star)},
                            new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                        }
                    };
                    // i is incremented before it is used, so clinics are numbered from 1 and
                    // separators go before the second and later clinics.
                    i++;
                    grdAmbulatorio.Children.Add(
                        new CustomLabel()
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Text = "ambulatorio "+i.ToString(),
                            FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform],
                            FontSize = (double)Application.Current.Resources["fontM"],
                            TextColor = StaticVariables.BLACK,
                        }
                        , 0, 0);

                    // The address reads "<via>, <co> (<pv>)", with via and co passed through
                    // CapitalizeFirst and pv used as stored.
                    grdAmbulatorio.Children.Add(
                        new CustomLabel()
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Text = HelpManager.CapitalizeFirst(ambulatorio["via"].Value<string>())+", "+ HelpManager.CapitalizeFirst(ambulatorio["co"].Value<string>()) + " (" + ambulatorio["pv"].Value<string>() + ")",
                            FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform],
                            FontSize = (double)Application.Current.Resources["fontM"],
                            FontAttributes=FontAttributes.Bold,
                            TextColor = StaticVariables.BLACK,
                        }
                        , 0, 1);

                    // With the left, right, top, bottom overload, this spans column 1 across rows
                    // 0 and 1.
                    grdAmbulatorio.Children.Add(buttonTel, 1, 2, 0, 2);

                    if (i > 1)
                        layAmbulatori.Children.Add(new BoxView { BackgroundColor = StaticVariables.BLACK, HeightRequest = 2 });
                    layAmbulatori.Children.Add(grdAmbulatorio);
                

                    // The foreach variable is a fresh variable on each pass, so each handler sends
                    // its own clinic's "tel" value after the alert is closed.
                    buttonTel.Clicked += (sender, e) =>
                    {
                        ((App)Application.Current).menuView.CloseAlert(false);
                        SendRichiestaPrescrizione(0, ambulatorio["tel"].ToString());
                    };
                }
            }
            scrollView.Content = layAmbulatori;
            stackLayout.Children.Add(info);
            stackLayout.Children.Add(scrollView);

            return stackLayout;
        }

        /// <summary>
        /// The tapped item is read from the CommandParameter of the sender's first gesture
        /// recognizer, so the sender must be a StackLayout whose recognizer at index 0 is a
        /// TapGestureRecognizer, or the casts throw.
        /// </summary>
        public async void PreviewDetail(object sender, EventArgs e)
        {
            await HelpManager.playEffect(false);
            var temp = (FarmacoItemModel)((TapGestureRecognizer)((StackLayout)sender).GestureRecognizers[0]).CommandParameter;

            MenuView menu = ((App)Application.Current).menuView;

            var view = new ContentView();
            var scroll = new ScrollView();

            StackLayout stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical
            };


            stackLayout.Children.Add(new CustomLabel
            {
                Text = temp.DescrizioneCalcolata,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(10, 10, 10, 20),
                FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform],
                FontSize = (double)Application.Current.Resources["fontM"],
                TextColor = StaticVariables.BLACK
            });
            scroll.Content = stackLayout;
            view.Content = scroll;
            // Shows the item's DescrizioneCalcolata as a scrollable "Dettagli farmaco" popup with
            // one "Ok" button.
            menu.PopUpSingle(view, null, null, "Info", "Ok", false, true, false, "Dettagli farmaco", false, false, true);

        }

        /// <summary>
        /// The sound is skipped when ListItem_Tap set isFromLsitItem, because that handler has
        /// already played it; the flag is reset on every call, so each row tap suppresses the sound
        /// only once.
        /// </summary>
        public async void FarmacoButton_Clicked(object sender, EventArgs e)
        {
            if (!isFromLsitItem)
            {
                await HelpManager.playEffect(false);
            }
            isFromLsitItem = false;

            var itemId = (string)((ToggleButton)sender).CommandParameter;
            // Matching is by ChiaveUnivoca; if no item matches, no flag changes, but the button
            // state is still recomputed.
            var farmaco = ListaFarmaci.Where(x => x.ChiaveUnivoca == itemId).FirstOrDefault();
            if (farmaco != null)
            {
                farmaco.Selezionato = ((ToggleButton)sender).IsChecked;
            }
            // The request button is enabled exactly when at least one item in ListaFarmaci is
            // selected.
            if (ListaFarmaci.Where(x => x.Selezionato).Any())
            {
                richiestaPrescrizioneButton.IsEnabled = true;
            }
            else
            {
                richiestaPrescrizioneButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// The event args must be ItemTappedEventArgs, and the tapped item is matched to its row by
        /// comparing ChiaveUnivoca with each row button's CommandParameter string.
        /// </summary>
        public async void ListItem_Tap(object sender, EventArgs e)
        {
            await HelpManager.playEffect(true);
            var farmaco = (FarmacoItemModel)((ItemTappedEventArgs)e).Item;
            var itemId = farmaco.ChiaveUnivoca;
            this.isFromLsitItem = true;
           
            if (e.GetType() != typeof(ToggleButton))
            {
                // Every templated cell must be a ViewCell wrapping a ContentView whose content is
                // a FlexLayout with the ToggleButton as its first child; any other template throws
                // on these casts.
                foreach (var item in (IEnumerable<Cell>)((ListView)sender).TemplatedItems)
                {
                    // Matches the row's toggle button through its CommandParameter and flips it;
                    // its Clicked runs FarmacoButton_Clicked, which sets Selezionato from it.
                    if (((ToggleButton)((FlexLayout)((ContentView)((ViewCell)item).View).Content).Children[0]).CommandParameter.ToString() == itemId)
                    {
                        ((ToggleButton)((FlexLayout)((ContentView)((ViewCell)item).View).Content).Children[0]).Toogle();
                    }
                }
            }
        }

        /// <summary>
        /// Returns false both for a null list and for a list with nothing selected.
        /// </summary>
        public bool isFaramacoSelected()
        {
            if (ListaFarmaci != null)
                if (ListaFarmaci.Where(x => x.Selezionato).Any())
                    return true;
            return false;
        }
        /// <summary>
        /// Model flags are cleared first, and then only buttons that are checked are toggled, so
        /// unchecked rows are not flipped on.
        /// </summary>
        public void ClearListSelection()
        {
            foreach (FarmacoItemModel item in ListaFarmaci)
            {
                item.Selezionato = false;
            }
            foreach (var item in ((IEnumerable<Cell>)FarmaciList.TemplatedItems))
            {
                var button = ((ToggleButton)((FlexLayout)((ContentView)((ViewCell)item).View).Content).Children[0]);
                if (button.IsChecked)
                    button.Toogle();
            }
        }


        /// <summary>
        /// Exposes _selezioneCanale as read-only; nothing in this part of the class assigns it.
        /// </summary>
        public bool SelezioneCanale
        {
            get { return _selezioneCanale; }
        }
        /// <summary>
        /// InvioPanel and RequestPanel store nothing themselves and read and write the IsVisible of
        /// selezionaInvio and richiestaLayout directly.
        /// </summary>
        public bool InvioPanel
        {
            get { return selezionaInvio.IsVisible; }
            set { selezionaInvio.IsVisible = value; }
        }
        public bool RequestPanel
        {
            get { return richiestaLayout.IsVisible; }
            set { richiestaLayout.IsVisible = value; }
        }

        /// <summary>
        /// The IConfigurationSerializer members keep no state: GetConfiguration returns a new empty
        /// list on each call, SetConfiguration ignores its argument, and BackgroundRefresh does
        /// nothing.
        /// </summary>
        public List<string> GetConfiguration()
        {
            return new List<string>();
        }

        public void SetConfiguration(List<string> configuration)
        {
        }

        public void BackgroundRefresh()
        {
        }
    }
}
