using System;
using System.Threading;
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
            Assert.False(ServerUtils.testConnectionToServer("http://127.0.0.1:" + ElreTroServer.Server.FreePort() + "/clientInterface", false));
        }
    }
}
