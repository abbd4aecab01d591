using System;
using System.IO;
using System.Reflection;
using JalriZa.State;
using AndroidHost;
using PerpetualEngine.Storage;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JalriZa.Tests
{
    /// <summary>
    /// Starts the app the way the device does, on a data folder of the test's own, and runs its
    /// commands; the screen is read as the device prints it.
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        public readonly string Folder;
        public Device Device { get; private set; }

        public AppSession(string folder = null)
        {
            Folder = folder ?? Path.Combine(Path.GetTempPath(), "jalriza-app-" + Guid.NewGuid().ToString("N"));
            SimpleStorage.Folder = Folder;
        }

        public AppSession Start()
        {
            TestServer.WaitReady();
            // Each start of the device is a new process of the app: its session state begins anew.
            var state = typeof(AppState).GetField("state", BindingFlags.Instance | BindingFlags.NonPublic);
            state.SetValue(AppState.Instance, state.GetValue(Activator.CreateInstance(typeof(AppState), true)));
            Device = new Device();
            Device.Start();
            return this;
        }

        public string Screen => AndroidHost.Screen.Print();

        /// <summary>A new session on the login page, the terms already accepted.</summary>
        public static AppSession AtLogin()
        {
            var session = new AppSession();
            JalriZa.Store.Set<bool>("AccettazioneTermini_08", true, "allusers");
            return session.Start().Do("wait 500");
        }

        /// <summary>A new session logged in with the credentials, through the onboarding to the home.</summary>
        public static AppSession LoggedIn(string cf, string password)
        {
            return AtLogin().Do("tap Accedi con le credenziali", "tap accedi con Sanit",
                "type Codice fiscale " + cf, "type Password " + password, "wait 2000",
                "tap Procedi", "wait 300", "tap Conferma", "wait 2000");
        }

        /// <summary>What the device prints (dialer, SMS, e-mail, browser, started activities) while the commands run.</summary>
        public string Printed(params string[] commands)
        {
            var old = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try { Do(commands); }
            finally { Console.SetOut(old); }
            return output.ToString();
        }

        public AppSession Do(params string[] commands)
        {
            foreach (var command in commands) Device.Execute(command);
            return this;
        }

        public void Dispose()
        {
            if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
        }
    }
}
