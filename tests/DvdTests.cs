/*
 * Tests the Dvd singleton against a local far end for each transport. TCP uses a loopback
 * TcpListener. Serial uses a socat process that links a pseudo-terminal at COM1 and copies
 * received bytes to its stdout. The tests check return values and the exact six-byte frames that
 * arrive.
 */
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Tordevo.Device;
using Xunit;

namespace Tordevo.Device.Tests
{
    // Dvd keeps its socket and serial port in static fields, so each transport's checks run in one method, in order.
    public class DvdTests
    {
        // Reads count bytes, or fewer at end of stream; fails instead of hanging when they don't come.
        private static byte[] Read(Stream stream, int count)
        {
            byte[] bytes = new byte[count];
            Task<int> read = stream.ReadAtLeastAsync(bytes, count, false).AsTask();
            Assert.True(read.Wait(5000));
            // Slicing to the bytes actually read lets an empty result show that the peer closed
            // the stream.
            return bytes[..read.Result];
        }

        [Fact]
        public void TcpConnectSendCommandDisConnect()
        {
            Dvd dvd = Dvd.GetInstance();
            Assert.False(dvd.SendCommand(0x12));

            // Port 0 lets the OS pick a free port, which is read back on the next line.
            TcpListener player = new TcpListener(IPAddress.Loopback, 0);
            player.Start();
            int port = ((IPEndPoint)player.LocalEndpoint).Port;
            Assert.True(dvd.Connect("127.0.0.1", port));
            Assert.True(player.Pending());
            using (TcpClient first = player.AcceptTcpClient())
            {
                Assert.True(dvd.SendCommand(0x12));
                // Each expected frame ends with 0x01 XOR the command, e.g. 0x01 ^ 0x12 = 0x13.
                Assert.Equal(new byte[] { 0x50, 0xFA, 0x01, 0x12, 0x00, 0x13 }, Read(first.GetStream(), 6));
                Assert.True(dvd.DisConnect());
                // An empty read means DisConnect closed the socket.
                Assert.Empty(Read(first.GetStream(), 1));
            }

            // After DisConnect, the test expects SendCommand to reconnect to the same endpoint,
            // which shows up as a new pending client.
            Assert.True(dvd.SendCommand(0x20));
            Assert.True(player.Pending());
            using (TcpClient second = player.AcceptTcpClient())
            {
                Assert.Equal(new byte[] { 0x50, 0xFA, 0x01, 0x20, 0x00, 0x21 }, Read(second.GetStream(), 6));
            }
            player.Stop();
            // With the listener stopped nothing accepts, so Connect must fail.
            Assert.False(dvd.Connect("127.0.0.1", port));
        }

        [Fact]
        public void SerialTComConnectSend232Command()
        {
            Dvd dvd = Dvd.GetInstance();
            // A leftover COM1 link would let TComConnect succeed.
            File.Delete("COM1");
            Assert.False(dvd.TComConnect());

            ProcessStartInfo start = new ProcessStartInfo("socat", "-u pty,raw,echo=0,link=COM1 -");
            start.RedirectStandardOutput = true;
            using (Process player = Process.Start(start))
            {
                while (!File.Exists("COM1"))
                {
                    Thread.Sleep(50);
                }
                // Expected to open the port itself, without a prior TComConnect.
                Assert.True(dvd.Send232Command(0x12));
                Assert.Equal(new byte[] { 0x50, 0xFA, 0x01, 0x12, 0x00, 0x13 }, Read(player.StandardOutput.BaseStream, 6));
                Assert.True(dvd.TComConnect());
                Assert.True(dvd.Send232Command(0x7F));
                Assert.Equal(new byte[] { 0x50, 0xFA, 0x01, 0x7F, 0x00, 0x7E }, Read(player.StandardOutput.BaseStream, 6));
                // socat keeps running until it is killed.
                player.Kill();
            }
        }
    }
}
