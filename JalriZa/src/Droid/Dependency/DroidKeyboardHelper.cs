/*
 * Hides the Android soft keyboard and reports whether it appears to be open, for shared code that
 * uses IKeyboardHelper.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Xamarin.Forms;
using AndroidApplication = Android.App.Application;
using Uri = Android.Net.Uri;
using JalriZa.Utility;

[assembly: Dependency(typeof(JalriZa.Droid.Dependency.DroidKeyboardHelper))]
namespace JalriZa.Droid.Dependency
{
    public class DroidKeyboardHelper : IKeyboardHelper
    {
        public void HideKeyboard()
        { 
            var context = Forms.Context;
            var inputMethodManager = context.GetSystemService(Context.InputMethodService) as InputMethodManager;
            // Forms.Context is used as an Activity only when it is one. Otherwise the call does
            // nothing.
            if (inputMethodManager != null && context is Activity)
            {
                var activity = context as Activity;
                // The token is null when no view has focus.
                var token = (context as Activity).CurrentFocus?.WindowToken;
                inputMethodManager.HideSoftInputFromWindow(token, HideSoftInputFlags.None);
                // Focus is cleared, and the window is set so the keyboard stays hidden, so that a
                // focused field does not bring the keyboard straight back.
                activity.Window.DecorView.ClearFocus();
                activity.Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
            }
        }
        public bool isKeyboardOpen()
        {
            InputMethodManager imm = (InputMethodManager)AndroidApplication.Context.GetSystemService(Context.InputMethodService);
            // IsAcceptingText reports whether a text input connection is active, and this result
            // is used as the open-keyboard answer.
            return imm.IsAcceptingText;
        }

    }
}
