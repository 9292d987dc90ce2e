using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ElreTro;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElreTro.Tests
{
    /// <summary>
    /// One server stand-in for the whole run, on a free loopback port, with the client's
    /// settings read from appconfig.xml (as at start) and serverUrl pointed at it.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public readonly ElreTroServer.Server Server;

        public ServerFixture()
        {
            foreach (string folder in new[] { "LocalState", "received" })
                if (Directory.Exists(Path.Combine(AppContext.BaseDirectory, folder)))
                    Directory.Delete(Path.Combine(AppContext.BaseDirectory, folder), true);
            Server = new ElreTroServer.Server(Path.Combine(AppContext.BaseDirectory, "server-data"),
                                              Path.Combine(AppContext.BaseDirectory, "received"), 0);
            Server.Start();
            Outside(AppSettings.Init);
            SpinWait.SpinUntil(() => AppSettings.GetValue("submitGpsBreadCrumbs") != "", 5000);
            AppSettings.SetValue(AppSettings.SERVER_URL_KEY, Server.BaseUrl + "/clientInterface");
            AppSettings.IDSetting = "5551234567";
        }

        /// <summary>
        /// Runs the program's own start of a job without the test's synchronization context,
        /// which would otherwise wait for the job's async void workers (they never end) before
        /// the test could finish.
        /// </summary>
        public static void Outside(Action start)
        {
            Task.Run(() =>
            {
                SynchronizationContext.SetSynchronizationContext(null);
                start();
            }).Wait();
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
