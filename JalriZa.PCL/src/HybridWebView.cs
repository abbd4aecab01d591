/*
 * Extends WebView with bindable Uri and CallBackUrl strings, a single replaceable string callback
 * and an event that carries a URL. Callers push data in through InvokeAction and
 * AuthenticationSuccededCall, and these forward it to whatever handlers are attached at that
 * moment.
 */
using System;

using Xamarin.Forms;

namespace JalriZa.PCL
{
    public class HybridWebView : WebView
    {
        public delegate void OnAuthenticationSucceededDelegate(string url);
        public static readonly BindableProperty UriProperty = BindableProperty.Create(
            propertyName: "Uri",
            returnType: typeof(string),
            declaringType: typeof(HybridWebView),
            defaultValue: default(string));

        public static readonly BindableProperty CallBackUrlProperty = BindableProperty.Create(
            propertyName: "CallBackUrl",
            returnType: typeof(string),
            declaringType: typeof(HybridWebView),
            defaultValue: default(string));

        public string CallBackUrl
        {
            get { return (string)GetValue(CallBackUrlProperty); }
            set { SetValue(CallBackUrlProperty, value); }
        }

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }


        /// <summary>
        /// Holds at most one callback. RegisterAction replaces any earlier one and Cleanup drops
        /// it.
        /// </summary>
        Action<string> action;
        public event EventHandler AuthenticationSucceded;

        public void RegisterAction(Action<string> callback)
        {
            action = callback;
        }

        public void Cleanup()
        {
            action = null;
        }

        public void InvokeAction(string data)
        {
            // If no callback is registered, or the data is null, the call does nothing.
            if (action == null || data == null)
            {
                return;
            }
            action.Invoke(data);
        }

        public void AuthenticationSuccededCall(string url)
        {
            try
            {
                // Any exception from a subscriber is caught and discarded, so it never reaches the
                // caller. Subscribers after the failing one in the invocation list are not run.
                OnAuthenticationSucceeded?.Invoke(url);
            }
            catch (Exception e)
            {
            }
        }

        public event OnAuthenticationSucceededDelegate OnAuthenticationSucceeded;
    }
}
