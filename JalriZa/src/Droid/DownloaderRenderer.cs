/*
 * Saves a byte array as a PDF chosen by the user. SaveFile opens the system "create document"
 * picker with a suggested file name. When MainActivity posts a CreateFileCallback with the picked
 * Uri, the bytes are written there through the content resolver. Picker errors and write errors
 * are caught and not reported to the caller.
 */
using Android.Content;
using Android.Media;
using Android.OS;
using JalriZa.PCL.CustomControl;
using JalriZa.Utility;
using System;
using Xamarin.Forms;
using Uri = Android.Net.Uri;
using Android.App;
using System.IO;
using Xamarin.Forms.Platform.Android;
using JalriZa.Droid;

[assembly: Dependency(typeof(DownloaderRenderer))]
namespace JalriZa.Droid
{
    class DownloaderRenderer : Downloader
    {
        Context context = Android.App.Application.Context;
        public DownloaderRenderer()
        {
        }
        void Downloader.SaveFile(string name, byte[] b)
        {
            try
            {
                // The write happens when the activity posts the picked Uri. Any earlier subscription
                // is removed first, so only the latest bytes are written.
                MessagingCenter.Unsubscribe<CreateFileCallback>(this, "CreateFileExternalAuthenticationCallback");
                // The handler captures b, so the bytes stay in memory until the callback arrives
                // or a later SaveFile replaces the subscription.
                MessagingCenter.Subscribe<CreateFileCallback>(this, "CreateFileExternalAuthenticationCallback", async (callback) =>
                {
                    try
                    {
                        // The picked Uri is opened in "w" mode and the whole array is written in
                        // one call. The stream and the descriptor are then closed.
                        var pfd = MainActivity.instance.ContentResolver.OpenFileDescriptor(Uri.Parse(callback.Uri.AbsoluteUri), "w");
                        var fileOutputStream = new Java.IO.FileOutputStream(pfd.FileDescriptor);
                        fileOutputStream.Write(b);
                        fileOutputStream.Close();
                        pfd.Close();
                    }
                    catch (System.IO.FileNotFoundException ex)
                    {
                    }
                    catch (System.IO.IOException ex)
                    {
                    }
                    catch (Java.Lang.Exception ex)
                    {
                    }
                });

                // Request code 1 lets MainActivity tell this result apart from the WebView's
                // request code 0.
                Intent intent = new Intent(Intent.ActionCreateDocument);
                intent.AddCategory(Intent.CategoryOpenable);
                intent.SetType("application/pdf");
                intent.PutExtra(Intent.ExtraTitle, name);
                ((Activity)MainActivity.instance).StartActivityForResult(intent, 1);
            }
            catch (Exception ex)
            {
            }

        }
    }
}
