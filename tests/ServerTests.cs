using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Server.Tests
{
    public class ServerTests
    {
        [Fact]
        public void StartServerListsTheIPv4AddressesAndHidesTheButton()
        {
            using (var form = new Form1())
            {
                form.Show();
                var start = form.Controls.OfType<Button>().Single(b => b.Text == "Start Server");
                start.PerformClick();

                var expected = Dns.GetHostEntry(Dns.GetHostName()).AddressList
                    .Where(a => a.AddressFamily == AddressFamily.InterNetwork)
                    .Select(a => a.ToString()).ToArray();
                var listed = form.Controls.OfType<ListBox>().Single().Items.Cast<string>().ToArray();
                Assert.Equal(expected, listed);
                Assert.False(start.Visible);
            }
        }

        [Fact]
        public void UseWithNoAddressSelectedStartsNoListener()
        {
            using (var form = new Form1())
            {
                form.Show();
                form.Controls.OfType<Button>().Single(b => b.Text == "Use Selected").PerformClick();
                // With no address selected this must return rather than block or throw.
                form.CreateListener(null);
            }
        }

        [Fact]
        public void ListenerServesLoginLogoutFileNamesAndFiles()
        {
            Directory.CreateDirectory("fsSaves");
            // Clears leftovers so GFN lists exactly the three files written below.
            foreach (var f in Directory.GetFiles("fsSaves")) File.Delete(f);

            StartListener(IPAddress.Loopback);
            Assert.Equal("False`", Request("GFN "));

            Assert.Equal("True`", Request("LIN admin|admin"));
            Assert.Equal("False`", Request("LIN admin|wrong"));
            Assert.Equal("False`", Request("LIN"));
            Assert.Equal("`", Request("GFN "));

            File.WriteAllText("fsSaves/a.txt", "first file");
            File.WriteAllText("fsSaves/b.txt", "second");
            // 65508 bytes is one more than the largest IPv4 UDP payload (65507), so this file
            // cannot fit in one datagram and UFS must refuse it.
            File.WriteAllBytes("fsSaves/big.bin", new byte[65508]);
            string names = Request("GFN ");
            Assert.EndsWith("|`", names);
            Assert.Equal(new[] { "a.txt", "b.txt", "big.bin" }, names.TrimEnd('`').Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).OrderBy(n => n));

            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 80)))
            {
                udp.Client.ReceiveTimeout = 5000;
                Assert.Equal("False`", Request("UFS"));
                Assert.Equal("False`", Request("UFS missing.txt"));
                Assert.Equal("False`", Request("UFS big.bin"));

                Assert.Equal("True`", Request("LOT "));
                // Login state persists across connections, so a second logout fails.
                Assert.Equal("False`", Request("LOT "));
                Assert.Equal("False`", Request("UFS b.txt"));

                Assert.Equal("True`", Request("LIN admin|admin"));
                Assert.Equal("True`", Request("UFS a.txt"));
                var from = new IPEndPoint(IPAddress.Any, 0);
                Assert.Equal(File.ReadAllBytes("fsSaves/a.txt"), udp.Receive(ref from));
            }
        }

        [Fact]
        public void EmptyRequestLeavesTheListenerServing()
        {
            // Each listener test uses its own loopback address, because background listeners keep
            // running and every one binds port 80.
            var ip = IPAddress.Parse("127.0.0.3");
            StartListener(ip);
            // Closing the send side without writing makes an empty request.
            using (var client = Connect(ip)) client.Client.Shutdown(SocketShutdown.Send);
            Assert.Equal("True`", Request("LIN admin|admin", ip));
        }

        [Fact]
        public void FileOutsideTheSaveFolderIsRefused()
        {
            var ip = IPAddress.Parse("127.0.0.4");
            Exception error = null;
            var listener = StartListener(ip, e => error = e);
            Request("LIN admin|admin", ip);
            Request("UFS ../Server.exe", ip);
            // A path outside fsSaves makes the listener throw and end its thread.
            Assert.True(listener.Join(5000));
            Assert.IsType<UnauthorizedAccessException>(error);
        }

        private static Thread StartListener(IPAddress ip, Action<Exception> onError = null)
        {
            var form = new Form1();
            var thread = new Thread(() =>
            {
                try { form.CreateListener(ip); }
                catch (Exception e) { onError?.Invoke(e); }
            }) { IsBackground = true };
            thread.Start();
            // Gives the listener time to bind before the first request connects.
            Thread.Sleep(500);
            return thread;
        }

        private static TcpClient Connect(IPAddress server)
        {
            var client = new TcpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 0));
            client.Connect(server, 80);
            return client;
        }

        private static string Request(string message, IPAddress server = null)
        {
            using (var client = Connect(server ?? IPAddress.Loopback))
            {
                client.ReceiveTimeout = 5000;
                var stream = client.GetStream();
                byte[] bytes = Encoding.ASCII.GetBytes(message);
                stream.Write(bytes, 0, bytes.Length);

                var reply = new StringBuilder();
                var buffer = new byte[256];
                int read;
                // Replies end with a backtick, so reading stops there instead of waiting for the
                // server to close the connection.
                while (!reply.ToString().EndsWith("`") && (read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    reply.Append(Encoding.ASCII.GetString(buffer, 0, read));
                return reply.ToString();
            }
        }
    }
}
