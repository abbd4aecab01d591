/*
 * Builds and shows modal pop-ups inside the app's menu view and handles a few shell-level actions.
 * PopUpSingle, PopUpDouble and PopUpConfirm each wrap the caller's ContentView with their own
 * buttons in a vertical stack, put it in popUpBody, and rebind the close gesture. They then show
 * popUp with LoadingOverlay behind it and take the page body out of the accessibility tree. Each
 * closing path calls CloseAlert before running the caller's callback or completing the confirm
 * task. The pop-ups share _popUpShowing, isBtn1Enabled and btn1Reference. The file also hides the
 * loading overlay, sets offline text, picks the avatar letter from stored gender and age, swaps
 * the menu and back buttons, and logs out.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using JalriZa.AllView;
using JalriZa.State;
using JalriZa.PCL;
using JalriZa.Utility;

namespace JalriZa.Masterdetail
{
    public partial class MenuView : ContentView
    {
        /// <summary>
        /// Static so any code can call it; it reaches the live MenuView through the App's menuView
        /// field. It clears the message first, then hides the same LoadingOverlay that the pop-ups
        /// use as their backdrop.
        /// </summary>
        public static async Task HideLoading()
        {
            ((App)Application.Current).menuView.LoadingMessage.Text = string.Empty;
            ((App)Application.Current).menuView.LoadingOverlay.IsVisible = false;


        }

        public void SetOffline(bool state, string text)
        {
            // HasError is set to true whatever state is passed.
            AppState.HasError = true;
            // text is a key into helps, and the looked-up value is what Offline shows.
            Offline.Text = helps[text];
        }

        // _popUpShowing is true while a pop-up is open; _onBoardingShowing while that pop-up is the
        // onboarding over VisiteView, which the back button must not close.
        private bool _popUpShowing, _onBoardingShowing;

        // The next double pop-up's first button starts enabled only when isBtn1Enabled is true (a
        // caller clears it to keep the button off until its entry has text, CloseAlert sets it back);
        // btn1Reference is that button, so the caller can enable it later.
        public bool isBtn1Enabled = true;
        public CustomButton btn1Reference;

        /// <summary>
        /// Callbacks run after the pop-up is closed. urgente only turns urgenteLayout on; nothing
        /// here hides it again. The isRating icon takes priority over showCloseIcon.
        /// </summary>
        public void PopUpSingle(ContentView contentView, Func<object> btnFunc = null, Func<object> closeFunc = null, string title = "Info", string btnText = "Ok", bool urgente = false, bool isBtnVisible = true, bool isBtnNegative = false, FormattedString fTitle = null, bool isRating = false, bool btnOpenPopUp = false, bool showCloseIcon = true)
        {
            #region CLOSE POP UP
            // A new recognizer is built on each call so it captures this call's closeFunc.
            TapGestureRecognizer closePopUp = new TapGestureRecognizer();
            closePopUp.Tapped += async (sender, e) =>
            {
                // The effect is awaited before closing, with false for the close icon and true for
                // the button.
                await HelpManager.playEffect(false);
                CloseAlert(false);
                closeFunc?.Invoke();
            };

            //non possiamo usare OnTapAddHighlight perchè il contentView figlio ha troppi fratelli
            GestureManager.Cleargesture(ClosePopUpButton);
                // Both close targets are cleared first, so the handler left by an earlier pop-up
                // can't also fire and run that pop-up's closeFunc.
                GestureManager.Cleargesture(RatingClose);
                if (isRating)
                {
                    RatingClose.IsVisible = true;
                    ClosePopUpButton.IsVisible = false;
                    GestureManager.AddGesture(RatingClose, closePopUp);
                }
                else if (showCloseIcon)
                {
                    RatingClose.IsVisible = false;
                    ClosePopUpButton.IsVisible = true;
                    GestureManager.AddGesture(ClosePopUpButton, closePopUp);
                }
                else
                {
                    // In this branch only the X icon is hidden; RatingClose keeps the visibility
                    // it already had.
                    ClosePopUpButton.IsVisible = false;
                }

            #endregion 

            #region POP UP BUTTON
            var btn1 = new CustomButton
            {
                Text = HelpManager.CapitalizeFirst(btnText),
                TextColor = StaticVariables.WHITE,
                Margin = new Thickness(10, 0, 10, 10),
                FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform],
                FontSize = (double)Application.Current.Resources["fontL"],
                BackgroundColor = StaticVariables.PRIMARY,
                CornerRadius = 0,
                IsNegative = isBtnNegative
            };
            // The button is built per call and lives only inside this pop-up's content.
            AutomationProperties.SetIsInAccessibleTree(btn1, true);
            btn1.Clicked += async (s, e) =>
            {
                await HelpManager.playEffect(true);

                // btnOpenPopUp goes to CloseAlert before btnFunc runs, so anything btnFunc shows
                // appears after this pop-up is closed.
                CloseAlert(btnOpenPopUp);

                btnFunc?.Invoke();
            };

            // With isBtnVisible false the button stays in the stack but is hidden, so the pop-up
            // can then only be left through the close icon, when one is shown, or through the
            // caller's content.
            btn1.IsVisible = isBtnVisible;
            #endregion

            #region POP UP BODY
            var content = new ContentView
            {

                Content = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,

                    Children = {
                        contentView,
                        btn1
                    }
                }

            };
            if (urgente)
            {
                urgenteLayout.IsVisible = true;
            }
            if (fTitle != null)
            {
                // ForceOneLine is only switched off here, so a formatted title also affects later
                // pop-ups that don't reset it.
                popUpTitle.ForceOneLine = false;
            }

            popUpTitle.Text = HelpManager.CapitalizeFirst(title);
            // Assigned even when fTitle is null, replacing whatever formatted title the previous
            // pop-up left.
            popUpTitle.FormattedText = fTitle;
            AutomationProperties.SetIsInAccessibleTree(popUpTitle, true);
            #endregion
            #region HIDE ALALYT
            // Set before the pop-up becomes visible, so the flag is already true when popUp
            // appears.
            _popUpShowing = true;
            #endregion
            popUpBody.Content = content;
            popUp.IsVisible = true;
                // The loading overlay doubles as the dimmed backdrop behind the pop-up.
                LoadingOverlay.IsVisible = true;
            // Removing the page body and the overlay from accessibility keeps a screen reader
            // inside the pop-up.
            MyAccessibilityManager.SetAccessibility(BodyStack, false);
            MyAccessibilityManager.SetAccessibility(LoadingOverlay, false);
            content.Focus();
        }

        /// <summary>
        /// Unlike the other two, no sound effect plays. The X icon is shown whenever isRating is
        /// false. btn1 takes its enabled state from isBtn1Enabled at the moment of the call.
        /// </summary>
        public void PopUpDouble(string title, ContentView contentView, string btn1Text, string btn2Text, Func<object> func1 = null, Func<object> func2 = null, Func<object> closeFunc = null, bool isBtn1Negative = false, bool isBtn2Negative = true, bool isRating = false, bool btn1OpenPopUp = false, bool btn2OpenPopUp = false)
        {
            #region CLOSE POP UP
            TapGestureRecognizer closePopUp = new TapGestureRecognizer();
            closePopUp.Tapped += (sender, e) =>
            {
                    // The pop-up is closed before closeFunc runs, as with the buttons.
                    CloseAlert(false);

                closeFunc?.Invoke();
            };

            //non possiamo usare OnTapAddHighlight perchè il contentView figlio ha troppi fratelli
            GestureManager.Cleargesture(ClosePopUpButton);
            GestureManager.Cleargesture(RatingClose);

                    if (isRating)
                    {
                        RatingClose.IsVisible = true;
                        ClosePopUpButton.IsVisible = false;
                        GestureManager.AddGesture(RatingClose, closePopUp);
                    }
                    else
                    {
                        RatingClose.IsVisible = false;
                        ClosePopUpButton.IsVisible = true;
                        GestureManager.AddGesture(ClosePopUpButton, closePopUp);
                    }
            #endregion

            #region POP UP BUTTON
            // Text is left empty and filled in further down, once the layout is built.
            var btn1 = new CustomButton
            {
                Text = "",
                TextColor = Color.White,
                BackgroundColor = StaticVariables.PRIMARY,
                CornerRadius = 0,
                Margin = new Thickness(10, 0, 10, 3),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsNegative = isBtn1Negative,
                IsEnabled = isBtn1Enabled,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform],
                FontSize = (double)Application.Current.Resources["fontL"]
            };
            // Overwritten on every call, so it always refers to the first button of the latest
            // double pop-up.
            btn1Reference = btn1;
            AutomationProperties.SetIsInAccessibleTree(btn1, true);
            var btn2 = new CustomButton
            {
                Text = "",
                TextColor = Color.White,
                BackgroundColor = StaticVariables.PRIMARY,
                CornerRadius = 0,
                Margin = new Thickness(10, 0, 10, 10),
                IsNegative = isBtn2Negative,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform],
                FontSize = (double)Application.Current.Resources["fontL"]

            };
            AutomationProperties.SetIsInAccessibleTree(btn2, true);
            #endregion

            #region POP UP BODY
            var content = new ContentView
            {

                Content = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,

                    Children = {
                        contentView,new StackLayout // l'ho messo qua dentro così posso rendere la popupbody un content view che si espande (altrimenti anche i pulzanti vengono percentualizzati)
                        {
                            Orientation = StackOrientation.Vertical,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Children ={
                                btn1,
                                btn2
                            }
                        }
                    }
                }

            };

            popUpTitle.Text = HelpManager.CapitalizeFirst(title);
            AutomationProperties.SetIsInAccessibleTree(popUpTitle, true);
            btn1.Text = HelpManager.CapitalizeFirst(btn1Text);
            btn2.Text = HelpManager.CapitalizeFirst(btn2Text);

            // Each handler forwards its own OpenPopUp flag, so either button can lead to another
            // pop-up.
            btn2.Clicked += (s, e) =>
            {
                CloseAlert(btn2OpenPopUp);

                func2?.Invoke();
            };

            btn1.Clicked += (s, e) =>
            {
                CloseAlert(btn1OpenPopUp);

                func1?.Invoke();
            };
            #endregion

            #region HIDE ALALYT
            _popUpShowing = true;
            #endregion
            popUpBody.Content = content;
            popUp.IsVisible = true;
                // Unlike the other two pop-ups, LoadingOverlay is not removed from accessibility
                // here.
                LoadingOverlay.IsVisible = true;
            MyAccessibilityManager.SetAccessibility(BodyStack, false);
            // Focus goes to popUp itself rather than to the new content.
            popUp.Focus();
        }


        /// <summary>
        /// Returns a task that completes when one of the two buttons is tapped: true for
        /// confirm, false for decline. Closing with the top icon runs closeFunc and completes
        /// the task with false.
        /// </summary>
        public Task<bool> PopUpConfirm(ContentView contentView, Func<object> closeFunc = null, string title = "Conferma", string confirmTxt = "Sì", string declineTxt = "No")
        {
            // The task handed back to the caller; each closing path completes it once.
            var tcs = new TaskCompletionSource<bool>();
            #region CLOSE POP UP
            TapGestureRecognizer closePopUp = new TapGestureRecognizer();
            closePopUp.Tapped += async (sender, e) =>
            {
                await HelpManager.playEffect(false);
                CloseAlert(false);
                closeFunc?.Invoke();
                // TrySetResult, not SetResult, so any later tap is ignored instead of throwing on
                // an already-completed task. For example, close then confirm gives false.
                tcs.TrySetResult(false);
            };

            //non possiamo usare OnTapAddHighlight perchè il contentView figlio ha troppi fratelli
            GestureManager.Cleargesture(ClosePopUpButton);
            GestureManager.Cleargesture(RatingClose);
            // The X icon is always used here, so a rating icon left by an earlier pop-up is
            // hidden.
            GestureManager.AddGesture(ClosePopUpButton, closePopUp);
            RatingClose.IsVisible = false;
            ClosePopUpButton.IsVisible = true;
            #endregion
            #region POP UP BUTTON
            var btn1 = new CustomButton
            {
                Text = HelpManager.CapitalizeFirst(confirmTxt),
                TextColor = StaticVariables.WHITE,
                Margin = new Thickness(10, 0, 10, 10),
                FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform],
                FontSize = (double)Application.Current.Resources["fontL"],
                BackgroundColor = StaticVariables.PRIMARY,
                HorizontalOptions = LayoutOptions.Fill,
                CornerRadius = 0
            };
            AutomationProperties.SetIsInAccessibleTree(btn1, true);
            // The screen-reader name uses the raw text, not the capitalised label.
            AutomationProperties.SetName(btn1, confirmTxt);
            var btn2 = new CustomButton
            {
                Text = HelpManager.CapitalizeFirst(declineTxt),
                TextColor = StaticVariables.PRIMARY,
                Margin = new Thickness(10, 0, 10, 10),
                FontFamily = HelpManager.FONT_FAMILY[Device.RuntimePlatform],
                FontSize = (double)Application.Current.Resources["fontL"],
                BackgroundColor = StaticVariables.WHITE,
                BorderColor = StaticVariables.PRIMARY,
                BorderWidth = 3,
                HorizontalOptions = LayoutOptions.Fill,
                CornerRadius = 0
            };
            AutomationProperties.SetIsInAccessibleTree(btn2, true);
            AutomationProperties.SetName(btn2, declineTxt);

            btn1.Clicked += async (s, e) =>
            {
                await HelpManager.playEffect(true);
                // The pop-up is closed before the result is set, because continuations awaiting
                // the task may run inside TrySetResult and should find it already gone.
                CloseAlert(false);
                tcs.TrySetResult(true);
            };

            btn2.Clicked += async (s, e) =>
            {
                await HelpManager.playEffect(true);

                CloseAlert(false);
                tcs.TrySetResult(false);
            };
            #endregion
            #region POP UP BODY
            // Spacing 0 keeps the gap between the two buttons down to their margins.
            var popupButtons = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Spacing = 0,
                Children = { btn1, btn2 }
            };
            var content = new ContentView
            {

                Content = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,

                    Children = {
                        contentView, popupButtons
                    }
                }

            };

            popUpTitle.Text = HelpManager.CapitalizeFirst(title);
            AutomationProperties.SetIsInAccessibleTree(popUpTitle, true);
            #endregion
            _popUpShowing = true;
            popUpBody.Content = content;
            popUp.IsVisible = true;
                LoadingOverlay.IsVisible = true;
            MyAccessibilityManager.SetAccessibility(BodyStack, false);
            MyAccessibilityManager.SetAccessibility(LoadingOverlay, false);
            content.Focus();
            // Callers await this task and branch on true or false.
            return tcs.Task;
        }

        public void SetImage()
        {
            // Gender and age are read from the Store entries of the current CF.
            var cf = AppState.CurrentCF;

            if (Store.ContainsKey("gender", cf))
            {
                var gender = Store.GetEncrypted("gender", cf);
                // A missing age key leaves 18, so the avatar counts as adult. If the stored age
                // can't be parsed, TryParse sets age to 0. For example, stored "abc" gives 0, and
                // so "C" or "D".
                int age = 18;
                if (Store.ContainsKey("age", cf))
                {
                    int.TryParse(Store.GetEncrypted("age", cf), out age);
                }
                // The comparisons are case-sensitive, so "Male" matches neither branch and Selfie
                // keeps its earlier text.
                if (gender.Equals("male") || gender.Equals("M") || gender.Equals("m"))
                {
                    Selfie.Text = (age < 18) ? "C" : "E";
                }
                if (gender.Equals("female") || gender.Equals("F") || gender.Equals("f"))
                {
                    Selfie.Text = (age < 18) ? "D" : "G";
                }
            }

        }
        /// <summary>
        /// Questa funzione ci server per disiubilitare le azioni nei vari stateView, che non ci permettrebbero di navidare all'interno delle pagine
        /// </summary>
        public void isTopLevel(bool x)
        {
            // Exactly one of the side-menu and back buttons is visible at a time.
            SideMenuButton.IsVisible = x;
            backMenuButton.IsVisible = !x;
        }

        public async void Logout()
        {
            // Unsubscribing first stops "Refresh" messages from reaching this view while the
            // session is torn down.
            MessagingCenter.Unsubscribe<string>(this, "Refresh");
            HistoryManager.Clear();
            // Must run before CurrentCF is cleared, since it is given the current CF.
            BackendManager.Logout(AppState.CurrentCF);
            // The update info is fetched and stored for the login page before it is shown.
            LoginSingleton.setAggiornamento(await ((App)Application.Current).GetUpdate());
            AppState.CurrentCF = null;
            // Login replaces the main page only after the session state has been reset.
            await SwitchMainPage.Switch(new Login());
        }
    }
}
