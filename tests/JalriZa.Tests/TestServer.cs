using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;

namespace JalriZa.Tests
{
    /// <summary>
    /// The services stand-in, started in this process on a free loopback port with the tests'
    /// data file when the tests load; the app finds it through JALRIZA_SERVER_URL.
    /// </summary>
    public static class TestServer
    {
        public static string Url { get; private set; }

        [ModuleInitializer]
        internal static void Start()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = "http://127.0.0.1:" + port;
            Environment.SetEnvironmentVariable("JALRIZA_SERVER_URL", Url);
            string data = Path.Combine(AppContext.BaseDirectory, "test-data.json");
            var entry = typeof(HealthServer.Api).Assembly.EntryPoint;
            new Thread(() => entry.Invoke(null, new object[] { new[] { "--urls", Url, data } })) { IsBackground = true }.Start();
        }

        static bool ready;

        /// <summary>Waits until the server answers.</summary>
        public static void WaitReady()
        {
            if (ready) return;
            using (var http = new HttpClient())
            {
                for (int i = 0; i < 100; i++)
                {
                    try { if (ready = http.GetAsync(Url + "/faq").Result.IsSuccessStatusCode) return; }
                    catch (AggregateException) { }
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException("the services stand-in did not start");
        }
    }
}
