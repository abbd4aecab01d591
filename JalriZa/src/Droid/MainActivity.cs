/*
 * Hosts the Xamarin.Forms app on Android and passes platform events into it. OnCreate clears
 * WebView cookies, stores screen metrics in App's static fields, initialises Forms and the
 * authentication client, and builds App with the push flag from the launch intent, keeping it in
 * the static fields that the messaging service reads. Authentication results arrive as a deep link
 * at launch (OnCreate) or while running (OnNewIntent), or as an activity result with request code
 * 0; each is sent over MessagingCenter as an AutenticationCallback on
 * "ExternalAuthenticationCallback". MainApplication keeps CrossCurrentActivity pointed at the
 * latest created, started or resumed activity.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using Xam.Plugin.WebView.Droid;
using System;
using Android.Graphics;
using Android.Widget;
using System.Threading.Tasks;
using Firebase.Messaging;
using Android.Content;
using JalriZa.Backend;
using Android.Util;
using JalriZa.Backend.Notification;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using Plugin.Permissions;
using System.Net;
using System.Collections.Generic;
using JalriZa.State;
using JalriZa;
using JaltaRia.AuthenticationSdk;
using PerpetualEngine.Storage;

using Firebase.Iid;
using Android.Graphics.Drawables;
using JalriZa.AllView;
using JalriZa.Utility;
using Android.Webkit;
using System.Security.Cryptography;

namespace JalriZa.Droid
{
    /// <summary>
    /// SingleTask keeps a single instance, so a deep link arriving while the app runs goes to
    /// OnNewIntent instead of creating a new activity; declared orientation and screen-size changes
    /// do not recreate it.
    /// </summary>
    [Activity(Theme = "@style/Theme.Splash", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait,LaunchMode = LaunchMode.SingleTask)]
    [IntentFilter(new[] { Android.Content.Intent.ActionView },
                    DataScheme = "skz",
                    DataHost = "healthapp.example",
                    DataPathPrefix = "/authentication",
                    Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable })]
    public class MainActivity : FormsAppCompatActivity
    {
        // Set in OnCreate and read by FirebaseMessagingServiceSKZ.dialogNotify, so they stay null
        // until this activity has been created.
        public static MainActivity instance;
        public static App sanitaApp;
        public const string TAG = "MainActivity";

		protected override void OnCreate(Bundle bundle)
        {
            instance = this;
            // To remove splash once it is loaded
            SetTheme(Resource.Style.MainTheme);

			// The theme switch above has to come before base.OnCreate so that the splash theme is
			// replaced before the views are built.
			base.OnCreate(bundle);

            // Store calls here and in RegisterWithGCM need this context.
            SimpleStorage.SetContext(ApplicationContext);


            // True when the app is opened from a notification built by
            // FirebaseMessagingServiceSKZ; the value is passed to the App constructor.
            var isFromPush=this.Intent.GetBooleanExtra("notification", false);
             

            // API 21 and above use the CookieManager calls plus Flush, and older versions need
            // CookieSyncManager; either way, every start begins with no WebView cookies.
            if ((int)global::Android.OS.Build.VERSION.SdkInt >= 21)
            {
                //Nuovo codice      
                CookieManager.Instance.RemoveAllCookies(null);
                CookieManager.Instance.RemoveAllCookie();
                CookieManager.Instance.RemoveSessionCookies(null);
                CookieManager.Instance.Flush();
            }
            else
            {
                var cookieSyncMngr = global::Android.Webkit.CookieSyncManager.CreateInstance(ApplicationContext);
                cookieSyncMngr.StartSync();
                var cookieManager = CookieManager.Instance;
                cookieManager.RemoveAllCookie();
                cookieSyncMngr.StopSync();
                
            }

            // Only logs the launch extras; GetString gives null for values that are not strings.
            if (Intent.Extras != null)
            {
                foreach (var key in Intent.Extras.KeySet())
                {
                    if (key != null)
                    {
                        var value = Intent.Extras.GetString(key);
                        Log.Debug(TAG, "Key: {0} Value: {1}", key, value);
                    }
                }
            }

            var widthPixels = Resources.DisplayMetrics.WidthPixels;
            var density = Resources.DisplayMetrics.Density;
            App.nativeWidth = widthPixels;
            App.scale = density;
            // Converts pixels to density-independent units, e.g. 1080 px at density 3 gives
            // (1079.5 / 3) = 359.83, truncated to 359.
            App.screenWidth = (int)((widthPixels - 0.5f) / density);
            var heightPixels = Resources.DisplayMetrics.HeightPixels;
            App.nativeHeight = heightPixels;
            // Same for height, e.g. 1920 px at density 3 gives 639.
            App.screenHeight = (int)((heightPixels - 0.5f) / density);

            FormsWebViewRenderer.Initialize();

				Forms.Init(this, bundle);

                // Initialize the authentication client
                AuthenticationClient.InitializePlatformServices();

                // The push flag goes into the constructor; deviceType "AND" is set only after
                // construction.
                sanitaApp = new App(isFromPush);
                sanitaApp.deviceType = "AND";

                //Followed change for chrome custom tabs usage
                var uri = this?.Intent?.Data;
                // Launched by a deep link: the full URI string is sent as the callback Value.
                if (uri != null)
                {
                    MessagingCenter.Send<AutenticationCallback>(
                        new AutenticationCallback()
                        {
                            Value = uri.ToString()
                        },
                        "ExternalAuthenticationCallback");
                }
                //End change

                ServicePointManager.ServerCertificateValidationCallback =
                (sender, certificate, chain, error) => {
                    // A server certificate passes only when there are no SSL policy errors; this
                    // handler covers all ServicePointManager connections in the process.
                    if (SslPolicyErrors.None.Equals(error))
                    {
                        return true;
                    }

                    return false;

                };

                // Runs after the launch callback has been sent and the certificate handler is in
                // place.
                LoadApplication(sanitaApp);
            
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] global::Android.Content.PM.Permission[] grantResults)
        {
            // Passes permission results to the permissions plugin so that its pending requests can
            // complete.
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        // Gathers the stored patient values for the current user and for each dependant, skipping
        // any that fail to load, then deletes the Firebase instance ID and reads the token again;
        // every exception is caught, and the result is always true.
        public async System.Threading.Tasks.Task<bool> RegisterWithGCM()
        {
            try
            {
                var patientMPI = Store.GetEncrypted("patientMPI", AppState.CurrentCF);
                var tutelatiMpi = new List<String> { patientMPI };
                foreach (var dependant in AppState.Tutelati)
                {
                    try
                    {
                        string mpi = Store.GetEncrypted("patientMPI", dependant);

                        tutelatiMpi.Add(mpi);
                        //Tuteliamo tutti

                    }
                    catch
                    {
                    }
                }

                await System.Threading.Tasks.Task.Run(() => {
                    // DeleteInstanceId is a blocking call, so it runs on a worker thread.
                    FirebaseInstanceId.Instance.DeleteInstanceId();

                });
                var refreshedToken2 = FirebaseInstanceId.Instance.Token;

				await System.Threading.Tasks.Task.Run(() => {
				});
            }
            catch (Exception e)
            {
            }
            return true;
        }

        // A deep link that reaches the running SingleTask activity arrives here, and its
        // DataString is sent on the same channel as a launch link.
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);

            //Change for chrome custom tabs support
            if (intent.Data != null)
            {
                MessagingCenter.Send<AutenticationCallback>(
                new AutenticationCallback()
                {
                    Value = intent.DataString
                },
                "ExternalAuthenticationCallback");
            }
            //End Change
        }

        protected override void OnResume()
        {
             var app = Xamarin.Forms.Application.Current;

             var mainpage = app.MainPage;

            base.OnResume();
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Android.App.Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Request code 1 is the file-save picker; the chosen content URI is sent as a
            // System.Uri on its own message channel.
            if (requestCode == 1 && resultCode == Android.App.Result.Ok)
            {
                //Here is the operation after selct the file for the save
                if (data != null)
                {
                    MessagingCenter.Send<CreateFileCallback>(
                        new CreateFileCallback()
                        {
                            Uri = new Uri(data.Data.ToString())
                        },
                        "CreateFileExternalAuthenticationCallback");
                }


            }
            // Request code 0 is the authentication activity's result.
            if (requestCode == 0) { 
                if (resultCode == Android.App.Result.Ok)
                {

                    // Success depends only on a non-empty "URL" extra; the same string is used for
                    // both Value and QueryParamenter.
                    string authenticationUri = data.GetStringExtra("URL");
                    if (authenticationUri != null && authenticationUri.Length > 0)
                    {
                        MessagingCenter.Send<AutenticationCallback>(
                        new AutenticationCallback()
                        {
                            ValidAuthentication = true, 
                            Value = data.GetStringExtra("URL"),
                            QueryParamenter = data.GetStringExtra("URL")
                        },
                        "ExternalAuthenticationCallback");

                    }
                    else {

                        // With no URL, the message comes from the "ERROR" string extra; when that
                        // is absent, integer code 1 maps to a fixed text and any other code leaves
                        // ErrorMessage null.
                        int errorValue = data.GetIntExtra("ERROR", 0);
                        string errorText = data.GetStringExtra("ERROR");

                        if (errorText == null)
                        {
                            switch(errorValue) {
                                case 1:
                                    errorText = "Attenzione: non è registrata nessuna carta CIE.";
                                    break;
                            }
                        }

                        
                        Console.WriteLine("Error");
                        MessagingCenter.Send<AutenticationCallback>(
                        new AutenticationCallback()
                        {
                            ValidAuthentication = false,
                            ErrorMessage = errorText
                        },
                        "ExternalAuthenticationCallback");
                        }
                    }
                else if (resultCode == Android.App.Result.Canceled)
                {
                    // Cancellation is reported as a failure with a fixed message.
                    Console.WriteLine("canceled");

                    string regionalizedMessage;
                    regionalizedMessage = "Operazione annullata dall'utente";
                    MessagingCenter.Send<AutenticationCallback>(
                         new AutenticationCallback()
                         {
                             ValidAuthentication = false,
                             ErrorMessage = regionalizedMessage
                         },
                    "ExternalAuthenticationCallback");

                }
                else
                {
                    // Any other result code is reported as a failure with no message.
                    Console.WriteLine("Generic error");
                    MessagingCenter.Send<AutenticationCallback>(
                        new AutenticationCallback()
                        {
                            ValidAuthentication = false
                        },
                    "ExternalAuthenticationCallback");
                }
            }
        }
    }

    /// <summary>
    /// Registers itself for lifecycle callbacks on all activities in the process.
    /// </summary>
    [global::Android.App.Application]
    public class MainApplication : global::Android.App.Application, global::Android.App.Application.IActivityLifecycleCallbacks
    {
        /// <summary>
        /// Android needs this handle constructor to create the managed Application object.
        /// </summary>
        public MainApplication(IntPtr handle, JniHandleOwnership transer) : base(handle, transer) { }

        public override void OnCreate()
        {
            base.OnCreate();
            RegisterActivityLifecycleCallbacks(this);
        }

        public override void OnTerminate()
        {
            base.OnTerminate();
            UnregisterActivityLifecycleCallbacks(this);
        }

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
            // Keeps CrossCurrentActivity pointed at the most recently created, started or resumed
            // activity so that plugins get a live activity.
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityDestroyed(Activity activity) { }

        public void OnActivityPaused(Activity activity) { }

        public void OnActivityResumed(Activity activity)
        {
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState) { }

        public void OnActivityStarted(Activity activity)
        {
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityStopped(Activity activity) { }
    }
}
