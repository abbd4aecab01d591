/*
 * Registers and unregisters this device for push notifications through Firebase and
 * BackendManager. It does this once for the encrypted value stored under "patientMPI" for
 * AppState.CurrentCF and once for each entry in AppState.Tutelati, passing the app's device type.
 * Register and Unregister both switch Firebase auto-init and finish by writing the
 * "notification_enable" flag scoped to AppState.CurrentCF. IsRegister reads that flag back.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Firebase.Iid;
using Firebase.Messaging;
using JalriZa.State;
using System.Threading.Tasks;
using JalriZa.PCL;

namespace JalriZa.Droid.CustomRenderer
{
    class NotificationHubImpl 
    {
        public string PNSHandle { get; private set; }

        public NotificationHubImpl()
        {
        }

        public async Task Register()
        {
            try
            {

                await Task.Run(() =>
                {
                });


                FirebaseMessaging.Instance.AutoInitEnabled = true;

                // If this read fails, the outer catch swallows the exception and everything below
                // is skipped, including the flag.
                string patientMPI = Store.GetEncrypted("patientMPI", AppState.CurrentCF);
                List<string> patientMPIs =  new List<string>()
                {
                    patientMPI
                };

                foreach(var item in AppState.Tutelati)
                {
                    try
                    {
                        var itemEncrypt = Store.GetEncrypted("patientMPI", item);
                        patientMPIs.Add(itemEncrypt);
                    }catch
                    {

                    }
                }

                // The backend calls run only when Firebase already has a token. Without one, the
                // flag below is still set to true.
                if (FirebaseInstanceId.Instance.Token != null)
                {

                    await Task.Run(() =>
                    {
                    });



                    await BackendManager.RegisterNotifications(AppState.CurrentCF, patientMPI, ((App)Xamarin.Forms.Application.Current).deviceType);

                    foreach (var item in AppState.Tutelati)
                    {
                        // A failure for one entry is ignored, so the remaining entries are still
                        // registered.
                        try
                        {
                            var itemEncrypt = Store.GetEncrypted("patientMPI", item);
                            await BackendManager.RegisterNotifications(AppState.CurrentCF, itemEncrypt, ((App)Xamarin.Forms.Application.Current).deviceType);
                        }
                        catch
                        {

                        }
                    }


                }


                Store.Set<bool>("notification_enable", true, AppState.CurrentCF);


            }
            catch (Exception)
            {
            }

        }


        /// <summary>
        /// There is no outer catch here, so an error before the last line reaches the caller and
        /// leaves the stored flag unchanged.
        /// </summary>
        public async Task Unregister()
        {
            FirebaseMessaging.Instance.AutoInitEnabled = false;

            await Task.Run(() =>
            {
                // Task.Run moves the instance id deletion off the calling thread.
                FirebaseInstanceId.Instance.DeleteInstanceId();
            });

            var patientMPI = Store.GetEncrypted("patientMPI", AppState.CurrentCF);

            await BackendManager.UnregisterNotifications(AppState.CurrentCF, patientMPI, ((App)Xamarin.Forms.Application.Current).deviceType);

            foreach (var item in AppState.Tutelati)
            {
                try
                {
                    var itemEncrypt = Store.GetEncrypted("patientMPI", item);
                    await BackendManager.UnregisterNotifications(AppState.CurrentCF, itemEncrypt, ((App)Xamarin.Forms.Application.Current).deviceType);
                }
                catch
                {

                }
            }

            Store.Set<bool>("notification_enable", false, AppState.CurrentCF);
        }

        public bool IsRegister()
        {
            // A missing key counts as not registered, and the check runs first so Get is never
            // called for an absent key.
            if (Store.ContainsKey("notification_enable", AppState.CurrentCF) && Store.Get<bool>("notification_enable", AppState.CurrentCF))
            {
                return true;
            }
            return false;
        }
    }
}
