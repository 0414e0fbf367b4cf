/*
 * Runs OTAManager against a one-request HttpListener on a free loopback port. The listener is
 * reached by pointing Settings.Default.OtaServer at it. Each case checks the result code for a
 * newer version, an equal version, HTTP faults, bad bodies and no server at all. OTAManager and
 * the settings are static, so every test overwrites the shared state of the one before.
 */
namespace garvafen.Tests
{
    using garvafen.Model;
    using garvafen.Properties;
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading.Tasks;
    using Xunit;

    public class OTAManagerTests
    {
        private static int FreePort()
        {
            // Binding to port 0 makes the system choose a free port; the listener is stopped at
            // once so HttpListener can take that port.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        private static OTAManager.OtaResult AskServer(int status, string body)
        {
            var prefix = string.Format("http://127.0.0.1:{0}/", FreePort());
            // This is set in memory only, without Save, so OTAManager resolves "version" against
            // this listener.
            Settings.Default.OtaServer = prefix;
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(prefix);
                listener.Start();
                // The task serves exactly one request and then lets the listener be disposed.
                var serve = Task.Run(() =>
                {
                    var context = listener.GetContext();
                    // This assertion checks that resolving against the prefix gives the path
                    // /version.
                    Assert.Equal("/version", context.Request.Url.AbsolutePath);
                    var bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.StatusCode = status;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                });
                OTAManager.IsOTAAvailable();
                // Wait rethrows, inside an AggregateException, any assertion that failed on the
                // server task.
                serve.Wait();
            }
            return OTAManager.OTAResult;
        }

        [Fact]
        public void NewerVersionIsOfferedWithItsPackage()
        {
            var result = AskServer(200, "{\"version\":\"2.1.0.0\",\"url\":\"http://127.0.0.1/pkg/DalviLio.msi.zip\",\"sign\":\"c2lnbg==\"}");
            Assert.Equal(OTAManager.OtaResult.eOK, result);
            Assert.True(OTAManager.IsOTAUpdate);
            Assert.Equal("2.1.0.0", OTAManager.OTAVer);
            Assert.Equal("http://127.0.0.1/pkg/DalviLio.msi.zip", OTAManager.OTADownloadURL);
            Assert.Equal("c2lnbg==", OTAManager.OTASign);
            Assert.Equal("DalviLio.msi.zip", OTAManager.OTADownloadFileName);
        }

        [Fact]
        public void SameVersionIsUpToDate()
        {
            var result = AskServer(200, "{\"version\":\"1.0.0.0\",\"url\":\"http://127.0.0.1/DalviLio.msi.zip\",\"sign\":\"c2lnbg==\"}");
            Assert.Equal(OTAManager.OtaResult.eUptodate, result);
            Assert.False(OTAManager.IsOTAUpdate);
        }

        /// <summary>
        /// 404 is below 500, so it is a rejection; 503 is a server error. "not json" throws
        /// SerializationException, and a body without version and sign fails the field check.
        /// </summary>
        [Theory]
        [InlineData(404, "", OTAManager.OtaResult.eServerReject)]
        [InlineData(503, "", OTAManager.OtaResult.eServerError)]
        [InlineData(200, "not json", OTAManager.OtaResult.eServerError)]
        [InlineData(200, "{\"url\":\"http://127.0.0.1/DalviLio.msi.zip\"}", OTAManager.OtaResult.eServerError)]
        public void ServerFaultsAreErrors(int status, string body, OTAManager.OtaResult expected)
        {
            Assert.Equal(expected, AskServer(status, body));
            Assert.False(OTAManager.IsOTAUpdate);
        }

        [Fact]
        public void NoServerIsANetworkError()
        {
            // Nothing listens on the freed port, so the connection fails with a WebException that
            // has no response.
            Settings.Default.OtaServer = string.Format("http://127.0.0.1:{0}/", FreePort());
            Assert.False(OTAManager.IsOTAAvailable());
            Assert.Equal(OTAManager.OtaResult.eNetworkError, OTAManager.OTAResult);
        }
    }
}
