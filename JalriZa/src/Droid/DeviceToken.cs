/*
 * Firebase-backed device-token service, registered for Xamarin.Forms DependencyService. GetToken
 * turns on messaging auto-init and returns the current instance token. Disable turns auto-init off
 * and deletes the instance ID on a worker thread.
 */
using Firebase.Iid;
using System.Threading.Tasks;
using JalriZa.Droid;
using Xamarin.Forms;
using JalriZa.PCL.CustomControl;
using Firebase.Messaging;
using System;
using Android.OS;

[assembly: Dependency(typeof(DeviceToken))]
namespace JalriZa.Droid
{
    internal class DeviceToken : IDeviceToken
    {
        public string GetToken()
        {
            FirebaseMessaging.Instance.AutoInitEnabled = true;
            // Returns whatever token the instance currently holds; this call does not wait for one
            // to be generated.
            return FirebaseInstanceId.Instance.Token;
        }

        public async Task Disable()
        {
            FirebaseMessaging.Instance.AutoInitEnabled = false;
            // Deleting the instance ID is a blocking call, so it runs through Task.Run, off the
            // calling thread.
            await Task.Run(() => {
                FirebaseInstanceId.Instance.DeleteInstanceId();
            });
        }
    }
}
