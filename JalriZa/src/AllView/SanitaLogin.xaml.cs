/*
 * A login screen built partly in XAML and partly in code. The constructor restores saved CF values
 * from Store into the autocomplete entry's suggestions and puts the last-used one in the field. It
 * then builds a loading indicator, a dark overlay and a popup with two close modes, normal and
 * go-to-store. Every popup close handler releases the shared semaphore, which starts at zero.
 * OnAppearing updates first-run and update flags in Store and may show an update alert, while
 * PerformInputValidation gates login on a non-empty password and a CF that has 16 characters once
 * spaces are removed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using JalriZa;
using JalriZa.PCL;
using System.Threading;
using JalriZa.State;
using JalriZa.Masterdetail;
using JalriZa.Models;
using JalriZa.ViewModels.Commands;
using JalriZa.Utility;
using Plugin.Messaging;
using JalriZa.AllView;

namespace JalriZa.AllView
{
    public partial class SanitaLogin : ContentPage
    {
        /// <summary>
        /// Help texts looked up by key; this page reads "FirstLogon", "CFError" and "PWDError", and
        /// indexing a key that is absent throws KeyNotFoundException.
        /// </summary>
        private Dictionary<string, string> helps = HelpManager.GetHelpDict();
        /// <summary>
        /// Starts with a count of zero, so any WaitAsync on it stays pending until a popup close
        /// handler calls Release.
        /// </summary>
        private SemaphoreSlim semaphore = new SemaphoreSlim(0);

        public SanitaLogin()
        {
            InitializeComponent();

            // Clears the shared error flag each time a new instance of this page is built.
            AppState.HasError = false;

            if (Suggestions == null)
                Suggestions = new List<string>();

            // A saved list replaces the suggestions outright; it is not merged with what
            // Suggestions already held.
            if (Store.ContainsKey("listCF", "allusers"))
            {
                List<string> mySavedCFs = Store.Get<List<string>>("listCF", "allusers");
                Suggestions = mySavedCFs;
            }


            // The saved value is stored encrypted, so it is read back through GetEncrypted and
            // written into the inner entry of txtCF.
            if (Store.ContainsKey("previousCF", "allusers"))
            {
                string cf = Store.GetEncrypted("previousCF", "allusers");
                txtCF._entText.Text = cf;
            }

            // Row template for the suggestion list: the left label shows the suggestion string and
            // the right icon label deletes it when tapped.
            DataTemplate template = new DataTemplate(() =>
            {
                StackLayout stack = new StackLayout { Orientation = StackOrientation.Horizontal };
                stack.Margin = new Thickness(10);

                CustomLabel lbl = new CustomLabel
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform],
                    FontSize = (double)Application.Current.Resources["fontM"],
                    TextColor = StaticVariables.BLACK,
                    Padding = new Thickness(10)
                };

                CustomLabel lblDelete = new CustomLabel
                {
                    HorizontalTextAlignment = TextAlignment.End,
                    FontFamily = HelpManager.FONT_ICON[Device.RuntimePlatform],
                    FontSize = (double)Application.Current.Resources["fontIcon"],
                    TextColor = StaticVariables.PRIMARY,
                    Text = "i",
                    Padding = new Thickness(10)
                };

                stack.Children.Add(lbl);
                stack.Children.Add(lblDelete);

                TapGestureRecognizer removeGestureRecognizer = new TapGestureRecognizer();
                removeGestureRecognizer.Tapped += (s, e) =>
                {
                    // The icon's BindingContext comes from the ViewCell, so it is the suggestion
                    // string of that row, which RemoveCF then takes out of the saved list.
                    if (s is CustomLabel)
                    {
                        CustomLabel lblRemove = (CustomLabel)s;
                        RemoveCF(lblRemove.BindingContext);
                    }
                };
                GestureManager.AddGesture(lblDelete, removeGestureRecognizer);

                // Binds to "." so the label shows the bound item itself, here the plain string.
                lbl.SetBinding(CustomLabel.TextProperty, ".");
                return new ViewCell { View = stack };
            });
            // Suggestions are assigned before the template, and RemoveCF reassigns them later to
            // refresh the list.
            txtCF.Suggestions = Suggestions;
            txtCF.SuggestionItemDataTemplate = template;

            // previousCF is read again below, after this call, and assigned through txtCF.Text
            // instead of the inner entry.
            Store.CopyCF();

            if (Store.ContainsKey("previousCF", "allusers"))
            {
                string cf = Store.GetEncrypted("previousCF", "allusers");
                txtCF.Text = cf;
            }


            attachEvents();

            // Full-page activity indicator, hidden until it is needed, showing a loading message
            // with progress preset to 0.2.
            act = new ActivityIndicatorView
            {
                Text = "Caricamento dei dati in corso..",
                Progress = 0.2,
                IsVisible = false,
            };
            AutomationProperties.SetIsInAccessibleTree(act, true);
            // The four constraints give x = 0, y = 0 and the parent's width and height, so the
            // indicator covers the whole layout.
            MainRelativeLayout.Children.Add(act,
            Constraint.RelativeToParent((RelativeLayout p) =>
            {
                return 0;
            }),
            Constraint.RelativeToParent((RelativeLayout p) =>
            {
                return 0;
            }), Constraint.RelativeToParent((RelativeLayout p) =>
            {
                return p.Width;
            }),
            Constraint.RelativeToParent((RelativeLayout p) =>
            {
                return p.Height;
            }));

            // BB000000 is an ARGB hex value, a translucent black that dims the page under the
            // popup; like the indicator, it fills the parent.
            LoadingOverlay = new ContentView { BackgroundColor = Color.FromHex("BB000000"), IsVisible = false };
            MainRelativeLayout.Children.Add(LoadingOverlay,
            Constraint.RelativeToParent((RelativeLayout p) =>
            {
                return 0;
            }),
            Constraint.RelativeToParent((RelativeLayout p) =>
            {
                return 0;
            }), Constraint.RelativeToParent((RelativeLayout p) =>
            {
                return p.Width;
            }),
            Constraint.RelativeToParent((RelativeLayout p) =>
            {
                return p.Height;
            }));
            AutomationProperties.SetIsInAccessibleTree(LoadingOverlay, true);

            PopUpTitle = new CustomLabel
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                TextColor = StaticVariables.BLACK,
                FontAttributes = FontAttributes.Bold,
                ForceOneLine = true,
                FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform],
                FontSize = (double)Application.Current.Resources["fontXL"]
            };

            AutomationProperties.SetIsInAccessibleTree(PopUpTitle, true);
            CustomLabel lblClosePopUp = new CustomLabel { Text = "CHIUDI", ForceOneLine = true, TextColor = StaticVariables.PRIMARY, FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform], VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, FontSize = (double)Application.Current.Resources["fontS"] };
            CustomLabel iconClosePopUp = new CustomLabel { Text = "i", ForceOneLine = true, TextColor = StaticVariables.PRIMARY, FontFamily = HelpManager.FONT_ICON[Device.RuntimePlatform], VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, FontSize = (double)Application.Current.Resources["fontIcon"] };

            // Normal close control, visible by default; GoToStoreClose below is its counterpart
            // for the update popup and starts hidden.
            popUpClose = new StackLayout
            {
                Children =
                {
                    iconClosePopUp,
                    lblClosePopUp
                },
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            AutomationProperties.SetIsInAccessibleTree(popUpClose, true);
            AutomationProperties.SetName(popUpClose, "Chiudi");

            GoToStoreClose = new StackLayout
            {
                Children =
                {
                    new CustomLabel { Text = "i", ForceOneLine = true, TextColor = StaticVariables.PRIMARY, FontFamily = HelpManager.FONT_ICON[Device.RuntimePlatform], VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, FontSize = (double)Application.Current.Resources["fontIcon"] },
                    new CustomLabel { Text = "CHIUDI", ForceOneLine = true, TextColor = StaticVariables.PRIMARY, FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform], VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.Center, FontSize = (double)Application.Current.Resources["fontS"] }

                },
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                IsVisible = false
            };
            PopUpText = new CustomLabel
            {
                VerticalOptions = LayoutOptions.Start,
                Text = string.Empty,
                TextColor = StaticVariables.BLACK,
                FontSize = (double)Application.Current.Resources["fontM"],
                VerticalTextAlignment = TextAlignment.End,
                Margin = new Thickness(10, 10, 10, 20),
                FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform],
                HorizontalOptions = LayoutOptions.Center
            };
            AutomationProperties.SetIsInAccessibleTree(PopUpText, true);
            // Main action button of the popup; its text is not set here.
            PopUpButton = new CustomButton
            {
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = StaticVariables.PRIMARY,
                FontSize = (double)Application.Current.Resources["fontL"],
                TextColor = StaticVariables.WHITE,
                FontAttributes = FontAttributes.Bold,
                FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform],
                Margin = new Thickness(10, 0, 10, 10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BorderRadius = 0
            };
            AutomationProperties.SetIsInAccessibleTree(PopUpButton, true);
            // Store button, hidden by default and shown in place of PopUpButton only in update
            // mode.
            GotoStoreButton = new CustomButton
            {
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = StaticVariables.PRIMARY,
                FontSize = (double)Application.Current.Resources["fontL"],
                TextColor = StaticVariables.WHITE,
                FontAttributes = FontAttributes.Bold,
                IsVisible = false,
                Text = "Aggiorna ora",
                FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform],
                Margin = new Thickness(10, 0, 10, 10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BorderRadius = 0
            };
            AutomationProperties.SetIsInAccessibleTree(GotoStoreButton, true);

            // A black outer view around a white inner view with margin 3 draws a three-unit black
            // border round the popup content.
            PopUp = new ContentView
            {
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = StaticVariables.BLACK,
                IsVisible = false,
                Content = new ContentView
                {
                    Margin = 3,
                    BackgroundColor = StaticVariables.WHITE,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Content = new StackLayout
                    {
                        Children =
                        {
                            new StackLayout
                            {
                                // Title row: both close controls sit in it, and the visibility
                                // flags decide which one shows.
                                Orientation = StackOrientation.Horizontal,
                                Margin = new Thickness(10, 10, 10, 10),
                                Children = {PopUpTitle, popUpClose, GoToStoreClose}
                            },
                            new CustomSeparator{ StrokeColor = StaticVariables.BLACK, HeightRequest = 10 },
                            PopUpText,
                            PopUpButton,
                            GotoStoreButton
                        }

                    }
                }
            };
            // Plays the sound or feedback effect with true, hides the popup, then releases the
            // semaphore so whatever awaits the alert can go on.
            PopUpButton.Clicked += async (sender, e) =>
            {
                await HelpManager.playEffect(true);
                CloseAlert();
                semaphore.Release();
            };

            // Closing resets the popup to normal mode (main button and normal close visible, store
            // controls hidden) so the next alert does not inherit update mode.
            TapGestureRecognizer popUpCloseTapped = new TapGestureRecognizer();
            popUpCloseTapped.Tapped += async (s, e) =>
            {
                PopUpButton.IsVisible = true;
                popUpClose.IsVisible = true;
                GotoStoreButton.IsVisible = false;
                GoToStoreClose.IsVisible = false;
                await HelpManager.playEffect(false);
                CloseAlert();
                semaphore.Release();
            };
            GestureManager.AddGesture(popUpClose, popUpCloseTapped);

            // Resets to normal mode like the close handlers, then opens the store through App
            // before releasing the semaphore.
            GotoStoreButton.Clicked += async (sender, e) =>
            {
                PopUpButton.IsVisible = true;
                popUpClose.IsVisible = true;
                GotoStoreButton.IsVisible = false;
                GoToStoreClose.IsVisible = false;
                await HelpManager.playEffect(true);
                CloseAlert();
                ((App)Application.Current).GoToStore();
                semaphore.Release();
            };

            // Closing an update popup also opens the store, same as the button, but with
            // playEffect(false).
            TapGestureRecognizer goToStoreCloseTapped = new TapGestureRecognizer();
            goToStoreCloseTapped.Tapped += async (s, e) =>
            {
                PopUpButton.IsVisible = true;
                popUpClose.IsVisible = true;
                GotoStoreButton.IsVisible = false;
                GoToStoreClose.IsVisible = false;
                await HelpManager.playEffect(false);
                CloseAlert();
                ((App)Application.Current).GoToStore();
                semaphore.Release();
            };
            GestureManager.AddGesture(GoToStoreClose, goToStoreCloseTapped);

            // x = 10 and width = parent width − 20 leave a 10-unit gap on each side; on a 400-wide
            // layout the popup spans 10 to 390.
            MainRelativeLayout.Children.Add(PopUp,
                Constraint.RelativeToParent((RelativeLayout p) =>
                {
                    return 10;
                }),
                Constraint.RelativeToParent((RelativeLayout p) =>
                {
                    return 0;
                }), Constraint.RelativeToParent((RelativeLayout p) =>
                {
                    return p.Width - 20;
                }),
                Constraint.RelativeToParent((RelativeLayout p) =>
                {
                    return p.Height;
                }));

            // Tapping quiLabel opens an external web page with Device.OpenUri.
            TapGestureRecognizer CFLayoutGestureRecognizer = new TapGestureRecognizer();
            CFLayoutGestureRecognizer.Tapped += (s, e) =>
            {
                Device.OpenUri(new Uri("https://www.portale-salute.example/informazioni-dismissione-credenziali/"));
            };
            GestureManager.AddGesture(quiLabel, CFLayoutGestureRecognizer);

            // One model holding frameTesto and labelArrow is shared as the command parameter of
            // all three recognizers, so tapping labelComunicazione, labelArrow or frameTitle gives
            // the command the same frame and label.
            var comunicazioneModel = new ComunicazionLabelModel();
            comunicazioneModel.Frame = frameTesto;
            comunicazioneModel.Label = labelArrow;

            TapGestureRecognizer isComunicazioneImportante = new TapGestureRecognizer();
            isComunicazioneImportante.Command = new ComunicazioneImportanteCommand();
            isComunicazioneImportante.CommandParameter = comunicazioneModel;
            GestureManager.AddGesture(labelComunicazione, isComunicazioneImportante);
            TapGestureRecognizer isComunicazioneImportanteFrame = new TapGestureRecognizer();
            isComunicazioneImportanteFrame.Command = new ComunicazioneImportanteCommand();
            isComunicazioneImportanteFrame.CommandParameter = comunicazioneModel;
            GestureManager.AddGesture(labelArrow, isComunicazioneImportanteFrame);
            TapGestureRecognizer isComunicazioneImportanteText = new TapGestureRecognizer();
            isComunicazioneImportanteText.Command = new ComunicazioneImportanteCommand();
            isComunicazioneImportanteText.CommandParameter = comunicazioneModel;
            GestureManager.AddGesture(frameTitle, isComunicazioneImportanteText);

            // Hooks up the back gestures; attachEvents, called earlier, wires the entry and
            // password events.
            attchEvents();

        }

        /// <summary>
        /// One recognizer instance is attached to both btnBack and lblBack, so either one triggers
        /// back.
        /// </summary>
        private void attchEvents()
        {
            TapGestureRecognizer backGestureRecognizer = new TapGestureRecognizer();
            backGestureRecognizer.Tapped += back;
            GestureManager.AddGesture(btnBack, backGestureRecognizer);
            GestureManager.AddGesture(lblBack, backGestureRecognizer);
        }

        /// <summary>
        /// Waits for the button animation, then swaps the whole MainPage for a new Login page
        /// instead of pushing onto a navigation stack.
        /// </summary>
        private async void back(object sender, EventArgs e)
        {
            await HelpManager.animateView(btnBack);
            Application.Current.MainPage = new Login();
        }

        /// <summary>
        /// Ignores a binding context that is not a string, and does nothing unless a saved list
        /// exists and contains the value.
        /// </summary>
        private void RemoveCF(object bindingContext)
        {
            string cf = bindingContext as string;
            if (cf != null)
            {
                if (Store.ContainsKey("listCF", "allusers"))
                {
                    List<string> mySavedCFs = Store.Get<List<string>>("listCF", "allusers");
                    if (mySavedCFs.Contains(cf))
                    {
                        //remove and store
                        mySavedCFs.Remove(cf);
                        // List.Remove drops only the first match; the shortened list is saved,
                        // then given to txtCF so the suggestion view updates.
                        Store.Set<List<string>>("listCF", mySavedCFs, "allusers");
                        Suggestions = mySavedCFs;
                        txtCF.Suggestions = Suggestions;
                    }
                }
            }
        }

        private void attachEvents()
        {
            // On focus the scroll view moves down by the suggestions' requested height, with no
            // animation; any exception is swallowed.
            txtCF._entText.Focused += (s, e) =>
               {
                   try
                   {
                       mainScroll.ScrollToAsync(0, mainScroll.ScrollY + txtCF.SuggestionsHeightRequest, false);
                   }
                   catch { }
               };
            // Return on the CF entry moves focus to the password, and return on the password
            // starts logon through OnLogon.
            txtCF._entText.Completed += (s, e) =>
            {
                txtPassword.Focus();
            };
            txtPassword.Completed += (s, e) =>
            {
                OnLogon(s, e);
            };

            TapGestureRecognizer forgotPasswordGestRecognizer = new TapGestureRecognizer();
            forgotPasswordGestRecognizer.Tapped += goToForgotPassword;
            // Tapping lblPasswordDimenticata runs goToForgotPassword, and tapping stkHideShow runs
            // hideShowPassword.
            GestureManager.AddGesture(lblPasswordDimenticata, forgotPasswordGestRecognizer);
            TapGestureRecognizer eyeTapped = new TapGestureRecognizer();
            eyeTapped.Tapped += hideShowPassword;
            GestureManager.AddGesture(stkHideShow, eyeTapped);
        }


        /// <summary>
        /// The FAQ page becomes MainPage first, then its Initialization task is awaited, so loading
        /// runs while the page is already shown.
        /// </summary>
        private async void openFaq(object sender, EventArgs e)
        {
            await HelpManager.playEffect(false);
            FaqPage myFaqPage = new FaqPage();
            Application.Current.MainPage = myFaqPage;
            await myFaqPage.Initialization;
        }

        /// <summary>
        /// First run, meaning the flag is absent or false, shows the FirstLogon help, marks it
        /// shown and sets AppUpdated to false if it is absent. Later runs set AppUpdated to true
        /// only if it is absent. A fresh install thus ends with AppUpdated false, and an older
        /// install that already had FirstLogonShown ends with true.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (!Store.ContainsKey("FirstLogonShown", "allusers") || !Store.Get<bool>("FirstLogonShown", "allusers"))
            {
                await ShowAlert("Informazioni", helps["FirstLogon"], "ok");
                Store.Set<bool>("FirstLogonShown", true, "allusers");

                if (!Store.ContainsKey("AppUpdated", "allusers"))
                {
                    Store.Set<bool>("AppUpdated", false, "allusers");
                }
            }
            else
            {
                if (!Store.ContainsKey("AppUpdated", "allusers"))
                {
                    Store.Set<bool>("AppUpdated", true, "allusers");
                }
            }
            // The update info is kept in agg, and the update alert is shown only when it is not
            // null, after the first-run alert has finished.
            agg = LoginSingleton.getAggiornamento();
            if (agg != null)
            {
                await ShowUpdateAlert();
            }
        }


        /// <summary>
        /// Checks run in order and stop at the first failure, showing the matching help text and
        /// returning false: empty CF, empty password, CF length, password length.
        /// </summary>
        async Task<bool> PerformInputValidation()
        {
            await HelpManager.playEffect(true);
            if (string.IsNullOrWhiteSpace(txtCF.Text))
            {
                await ShowAlert("Informazioni", helps["CFError"], "ok");
                return false;
            }
            if (string.IsNullOrWhiteSpace(txtPassword.Text))
            {
                await ShowAlert("Informazioni", helps["PWDError"], "ok");
                return false;
            }

            // Local normalized copy only; txtCF.Text is left as typed. Only plain spaces are
            // removed, so a 19-character input with 3 spaces becomes 16 characters and passes the
            // length check.
            var check = txtCF.Text.ToUpper().Replace(" ", "");

            var check2 = txtPassword.Text;

            // Whitespace-only input was already rejected above, so this catches a non-empty CF of
            // the wrong length, such as 15 or 17 characters once spaces are removed.
            if (check.Length != 16)
            {
                await ShowAlert("Informazioni", helps["CFError"], "ok");
                return false;
            }

            if (check2.Length < 1)
            {
                await ShowAlert("Informazioni", helps["PWDError"], "ok");
                return false;
            }


            return true;
        }
    }
}
