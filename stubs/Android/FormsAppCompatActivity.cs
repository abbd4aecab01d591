// Stand-in for Xamarin.Forms.Platform.Android: FormsAppCompatActivity. LoadApplication makes the
// app Application.Current; the activity's lifecycle drives the Forms app as Xamarin.Forms does:
// created then started sends Start, paused then stopped sends Sleep, stopped then restarted sends
// Resume; the back key goes to the app's page first. A page set as MainPage appears, as the
// platform's renderer makes it do, and the page it replaces disappears. Each page the app shows
// (the main page and the pages inside it) is platform-enabled while it is shown, as the renderer
// Android's platform makes for it does: only then do its alerts and action sheets go out.
using ABundle = Android.OS.Bundle;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        enum State { None, Created, Started, Resumed, Paused, Stopped, Restarted }

        Application application;
        State previous, current;

        protected void LoadApplication(Application application)
        {
            this.application = application ?? throw new System.ArgumentNullException(nameof(application));
            Application.Current = application;
            application.PropertyChanging += (s, e) =>
            {
                if (e.PropertyName != nameof(Application.MainPage)) return;
                ((IPageController)application.MainPage)?.SendDisappearing();
                SetPlatformEnabled(application.MainPage, false);
            };
            application.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName != nameof(Application.MainPage)) return;
                SetPlatformEnabled(application.MainPage, true);
                ((IPageController)application.MainPage)?.SendAppearing();
            };
            application.DescendantAdded += (s, e) => { if (e.Element is Page) SetPlatformEnabled(e.Element, true); };
            application.DescendantRemoved += (s, e) => { if (e.Element is Page) SetPlatformEnabled(e.Element, false); };
            SetPlatformEnabled(application.MainPage, true);
            ((IPageController)application.MainPage)?.SendAppearing();
        }

        /// <summary>What the platform's renderers set on the pages they show (an internal setter of Xamarin.Forms).</summary>
        static void SetPlatformEnabled(Element element, bool enabled)
        {
            if (element == null) return;
            if (element is Page page) typeof(VisualElement).GetProperty(nameof(VisualElement.IsPlatformEnabled)).SetValue(page, enabled);
            foreach (var child in ((IElementController)element).LogicalChildren) SetPlatformEnabled(child, enabled);
        }

        protected override void OnCreate(ABundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetState(State.Created);
        }

        protected override void OnStart()
        {
            base.OnStart();
            SetState(State.Started);
        }

        protected override void OnResume()
        {
            base.OnResume();
            SetState(State.Resumed);
        }

        protected override void OnPause()
        {
            base.OnPause();
            SetState(State.Paused);
        }

        protected override void OnStop()
        {
            base.OnStop();
            SetState(State.Stopped);
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            SetState(State.Restarted);
        }

        public override void OnBackPressed()
        {
            if (application?.MainPage?.SendBackButtonPressed() == true) return;
            base.OnBackPressed();
        }

        void SetState(State state)
        {
            previous = current;
            current = state;
            if (application == null) return;
            if (previous == State.Created && current == State.Started) application.SendStart();
            else if (previous == State.Stopped && current == State.Restarted) application.SendResume();
            else if (previous == State.Paused && current == State.Stopped) application.SendSleep();
        }
    }
}
