/*
 * Tests each IOCtrl link type against a local endpoint: a loopback TCP listener, a temp file named
 * by IOCTRL_USB, and a port-named file in the IOCTRL_COM_DIR directory. Each case opens, writes
 * the fixed payload, closes, then compares what arrived with the payload.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace P038_ODM_utility.Tests
{
    // IOCtrl is static, so all its cases stay in this one class and never run in parallel.
    public class IOCtrlTests
    {
        static readonly byte[] Data = Encoding.ASCII.GetBytes("^XA^FDODM^FS^XZ");

        [Fact]
        public void Net_WritesToListener_AndWriteFailsWhenClosedOrAddressIsBad()
        {
            // The listener must be running on 9100 before Open, since Open with only an address is
            // expected to connect there.
            var listener = new TcpListener(IPAddress.Loopback, 9100);
            listener.Start();
            try
            {
                Assert.True(IOCtrl.Open(IOCtrl.IOType.Net, "127.0.0.1"));
                Assert.True(IOCtrl.isOpen);
                Assert.Equal(Data.Length, IOCtrl.Write(Data));
                // Accepting after Write works because the connection waits in the listener's
                // backlog with its data buffered.
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    var received = new byte[Data.Length];
                    int count = 0;
                    // A single Read may return fewer bytes than asked, so it loops until the whole
                    // payload is in.
                    while (count < received.Length) { count += client.GetStream().Read(received, count, received.Length - count); }
                    Assert.Equal(Data, received);
                }
                IOCtrl.Close();
                Assert.False(IOCtrl.isOpen);
                // Write returns -1 once the link is closed.
                Assert.Equal(-1, IOCtrl.Write(Data));
                // Host text that is not an IP address is expected to make Open fail.
                Assert.False(IOCtrl.Open(IOCtrl.IOType.Net, "printer"));
            }
            finally
            {
                // Closing here as well keeps a failed assertion from leaving the shared link open.
                IOCtrl.Close();
                listener.Stop();
            }
        }

        [Fact]
        public void Usb_WritesToTheIOCTRL_USBFile()
        {
            string file = Path.GetTempFileName();
            // The variable is process-wide and is set before Open.
            Environment.SetEnvironmentVariable("IOCTRL_USB", file);
            Assert.True(IOCtrl.Open(IOCtrl.IOType.USB));
            Assert.Equal(Data.Length, IOCtrl.Write(Data));
            IOCtrl.Close();
            Assert.Equal(Data, File.ReadAllBytes(file));
            File.Delete(file);
        }

        [Theory]
        [InlineData("COM3")]
        [InlineData("COM12")] // opened as \\.\COM12
        public void Com_WritesToThePortInIOCTRL_COM_DIR(string port)
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            // The empty port file exists beforehand, so afterwards it holds only what Write sent.
            File.WriteAllBytes(Path.Combine(dir, port), new byte[0]);
            Environment.SetEnvironmentVariable("IOCTRL_COM_DIR", dir);
            Assert.True(IOCtrl.Open(IOCtrl.IOType.COM, port, 9600));
            Assert.Equal(Data.Length, IOCtrl.Write(Data));
            IOCtrl.Close();
            Assert.Equal(Data, File.ReadAllBytes(Path.Combine(dir, port)));
            Directory.Delete(dir, true);
        }
    }
}
