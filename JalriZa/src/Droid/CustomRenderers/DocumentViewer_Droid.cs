/*
 * Opens a local file in another app on Android. It wraps the file path in a FileProvider content
 * URI, grants read and write access to that URI, and starts a view intent with the given MIME
 * type.
 */
using Android.App;
using Android.Content;
using Android.Webkit;
using System;
using Android.Support.V4.Content;

[assembly: Xamarin.Forms.Dependency(typeof(JalriZa.Droid.CustomRenderers.DocumentViewer_Droid))]
namespace JalriZa.Droid.CustomRenderers
{
    public class DocumentViewer_Droid :PCL.Dependency.IDocumentViewer
    {
        public void ShowDocumentFile(string filepath, string mimeType)
        {
            try
            {
                Android.Content.Context context = Android.App.Application.Context;
                Intent intent = new Intent();
                Java.IO.File file = new Java.IO.File(filepath);
                // NewTask is needed because the activity is started from the application context
                // rather than from an Activity. The grant flags let the receiving app open the
                // content URI.
                intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);
                intent.SetAction(Android.Content.Intent.ActionView);
                // The authority is the package name plus ".provider". FileProvider.GetUriForFile
                // only succeeds if that authority matches a provider registered for the app and
                // the path is under one of its configured roots.
                string packageName = context.ApplicationContext.PackageName + ".provider";
                Android.Net.Uri uri = FileProvider.GetUriForFile(context, packageName, file);
                intent.SetDataAndType(uri, mimeType);
                // Failures are caught and ignored, for example when no app can handle the MIME
                // type or the URI cannot be built, so nothing is opened and no error is raised.
                context.StartActivity(intent);
            }
            catch (Exception)
            {
            }
        }




    }

}
