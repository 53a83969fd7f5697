/*
 * Tests saving and loading proxy settings and ExistURL. Each test gets its own settings file and a
 * loopback server holding one family file. Dispose deletes the file and clears the static
 * settings, so nothing carries over to other test classes.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;
using static drariZa.Functions;

namespace drariZa.Tests
{
    public class ProxyTests : IDisposable
    {
        readonly LoopbackServer server = new LoopbackServer();

        public ProxyTests()
        {
            // ProxyFile is static, so a fresh name per test instance keeps saved settings from
            // leaking between tests.
            Data.Path.ProxyFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".xml");
            server.Files["/families/Door.rfa"] = "door";
        }

        public void Dispose()
        {
            server.Dispose();
            File.Delete(Data.Path.ProxyFile);
            ProxySettings.Settings = null;
        }

        /// <summary>
        /// Also used by TokenTests. It replaces the whole settings object with a custom proxy and
        /// writes it to ProxyFile.
        /// </summary>
        internal static void UseCustomProxy(string url, int port)
        {
            ProxySettings.Settings = new Proxy { proxyMode = ProxyMode.CustomProxy };
            ProxySettings.Settings.customProxySettings.Url = url;
            ProxySettings.Settings.customProxySettings.Port = port;
            SaveProxySettings();
        }

        [Fact]
        public void SavedSettingsLoadBackAndNoFileGivesNone()
        {
            UseCustomProxy("proxy.example", 3128);
            ProxySettings.Settings.customProxySettings.User = "user";
            ProxySettings.Settings.customProxySettings.Password = "secret";
            ProxySettings.Settings.customProxySettings.ByPassList.Add("*.local");
            SaveProxySettings();
            // Resetting to a blank object before Load shows that the values come back from the
            // file, not from memory.
            ProxySettings.Settings = new Proxy();

            ProxySettings.Load();

            CustomProxySettings custom = ProxySettings.Settings.customProxySettings;
            Assert.Equal(ProxyMode.CustomProxy, ProxySettings.Settings.proxyMode);
            Assert.Equal(new object[] { "proxy.example", 3128, "user", "secret" }, new object[] { custom.Url, custom.Port, custom.User, custom.Password });
            Assert.Equal(new[] { "*.local" }, custom.ByPassList);

            File.Delete(Data.Path.ProxyFile);
            ProxySettings.Load();
            Assert.Equal(ProxyMode.None, ProxySettings.Settings.proxyMode);
        }

        [Fact]
        public void ExistUrlIsTrueOnlyWhenTheHostAnswers()
        {
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            int closedPort = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            // No file was written for this instance, so Load gives ProxyMode.None and these checks
            // go direct.
            ProxySettings.Load();

            Assert.True(ExistURL("http://" + server.Origin + "/families/Door.rfa"));
            Assert.False(ExistURL("http://" + server.Origin + "/families/Window.rfa"));
            // A port that was just bound and released has no listener, so the connection is
            // refused.
            Assert.False(ExistURL("http://127.0.0.1:" + closedPort + "/families/Door.rfa"));
        }
    }
}
