/*
 * Checks network status, probes the server connection and stops and restarts the inbox, outbox and
 * location workers. Restart starts a worker, cancels it on a pool thread within 30 seconds, checks
 * that it is idle and then checks that a second start makes it busy again.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ElreTro;
using Xunit;

namespace ElreTro.Tests
{
    [Collection("server")]
    public class ServiceTests
    {
        [Fact]
        public void NetworkStatusCountsAWiredLinkAndTestConnectionAsksTheServer()
        {
            ServerUtils.OnNetworkStatusChanged();
            Assert.True(ServerUtils.IsConnectedToNetwork());
            Assert.True(ServerUtils.testConnectionToServer(AppSettings.GetServerUrl(), false));
            // A freshly taken free port has nothing listening on it, so the probe has to fail.
            Assert.False(ServerUtils.testConnectionToServer("http://127.0.0.1:" + ElreTroServer.Server.FreePort() + "/clientInterface", false));
        }

        [Fact]
        public void CancelStopsEachWorkerAndBeginStartsItAgain()
        {
            Restart(() => LocalInboxService.Instance.IsBusy, LocalInboxService.Instance.begin, LocalInboxService.Instance.Cancel);
            Restart(() => LocalOutboxService.Instance.IsBusy, LocalOutboxService.Instance.begin, LocalOutboxService.Instance.Cancel);
            Restart(() => LocalLocationService.Instance.IsBusy, LocalLocationService.Instance.begin, LocalLocationService.Instance.Cancel);
        }

        private static void Restart(Func<bool> isBusy, Action begin, Action cancel)
        {
            ServerFixture.Outside(begin);
            // Wait returns false if cancelling takes longer than 30 seconds.
            Assert.True(Task.Run(cancel).Wait(30000));
            Assert.False(isBusy());
            ServerFixture.Outside(begin);
            Assert.True(isBusy());
        }
    }
}
