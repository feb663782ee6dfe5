using System.Net;
using System.Net.Sockets;
using System.Threading;
using SyvoRia;
using Xunit;

namespace SyvoRia.Tests
{
    /// <summary>The web platform calls against the stand-in in stubs/CloudServer.</summary>
    public class PlatformTests
    {
        /// <summary>
        /// Binding to port 0 makes the OS pick an unused port, which is read back and then
        /// released.
        /// </summary>
        private static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public void PlatformCalls()
        {
            int port = FreePort();
            string tpath = "127.0.0.1:" + port;
            new Thread(() => CloudServer.Program.Main(new[] { port.ToString() })) { IsBackground = true }.Start();
            PRINOVIO_API api = new PRINOVIO_API();
            // Retries up to 50 times, 100 ms apart (about 5 seconds), while the server thread
            // starts listening.
            for (int i = 0; i < 50 && !api.API_Open(tpath); i++) Thread.Sleep(100);

            Assert.True(api.API_Open(tpath));
            // A port that was just freed has no listener, so API_Open is expected to fail.
            Assert.False(api.API_Open("127.0.0.1:" + FreePort()));
            Assert.False(api.API_Open(""));
            Assert.Equal("go", api.YzUser(tpath, "学生", "密码"));
            Assert.Equal("该用户已经登录", api.YzUser(tpath, "学生", "密码"));
            Assert.Equal("账户或密码有错误", api.YzUser(tpath, "teacher", "wrong"));
            Assert.Equal("账户被锁,联系管理员", api.YzUser(tpath, "locked", "secret"));
            Assert.Equal("1", api.CloseRoom("http://" + tpath, "room1", "1001", "1"));
            // With nothing listening, CloseRoom is expected to give an empty string rather than
            // throw.
            Assert.Equal("", api.CloseRoom("http://127.0.0.1:" + FreePort(), "room1", "1001", "1"));

            // The two fixed host names reach the stand-in through a proxy set on this machine.
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port);
            try
            {
                Assert.Equal("1001", api.GetUserID(tpath, "teacher"));
                Assert.StartsWith("1.0.0 ", api.GetNew());
            }
            finally
            {
                // Cleared in finally so the proxy does not reach later tests, even after a failed
                // assertion.
                WebRequest.DefaultWebProxy = null;
            }
        }
    }
}
