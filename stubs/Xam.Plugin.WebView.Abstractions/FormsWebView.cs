// Stand-in for Xam.Plugin.WebView's FormsWebView (not served by any registry here): a view that
// holds a source URL and raises the plugin's navigation events for each navigation it is asked
// to make. The device stand-in drives Navigate when the user follows a link.
using System;
using Xam.Plugin.WebView.Abstractions.Delegates;
using Xamarin.Forms;

namespace Xam.Plugin.WebView.Abstractions
{
    public class FormsWebView : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(
            nameof(Source), typeof(string), typeof(FormsWebView), null,
            propertyChanged: (b, o, n) => { if (n != null) ((FormsWebView)b).Navigate((string)n); });

        public string Source
        {
            get => (string)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        /// <summary>The address last loaded, after any navigation that was not cancelled.</summary>
        public string CurrentUrl { get; private set; }

        public event EventHandler<DecisionHandlerDelegate> OnNavigationStarted;
        public event EventHandler<string> OnNavigationCompleted;

        /// <summary>Starts a navigation; returns false when a handler cancelled it.</summary>
        public bool Navigate(string url)
        {
            var decision = new DecisionHandlerDelegate { Uri = url };
            OnNavigationStarted?.Invoke(this, decision);
            if (decision.Cancel) return false;
            CurrentUrl = url;
            OnNavigationCompleted?.Invoke(this, url);
            return true;
        }
    }
}

namespace Xam.Plugin.WebView.Abstractions.Delegates
{
    public class DecisionHandlerDelegate
    {
        public string Uri { get; set; }
        public bool Cancel { get; set; }
    }
}
