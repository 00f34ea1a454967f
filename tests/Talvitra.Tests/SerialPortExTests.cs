/*
 * Tests of SerialPortEx over a pseudo-terminal pair: bytes written to the port must reach the peer
 * end, and Dispose reports its problems through OnErrorMessage rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Talvitra.SerialPort;
using Xunit;

namespace Talvitra.Tests
{
    // test.sh starts the serial stand-in: a socat pty pair whose ends it names in these variables.
    public class SerialPortExTests
    {
        private static readonly string PortName = Environment.GetEnvironmentVariable("TALVITRA_SERIAL_PORT");
        private static readonly string PeerName = Environment.GetEnvironmentVariable("TALVITRA_SERIAL_PEER");

        [Fact]
        public async Task WritesToPeerAndDisposeReportsInsteadOfThrowing()
        {
            var errors = new List<string>();
            var port = new SerialPortEx(PortName, 9600);
            port.OnErrorMessage += errors.Add;
            port.Open();
            using (var peer = new FileStream(PeerName, FileMode.Open, FileAccess.Read))
            {
                // Read may return fewer bytes than asked, so the loop runs until all three have
                // arrived.
                var read = Task.Run(() =>
                {
                    var buffer = new byte[3];
                    for (var count = 0; count < 3;)
                        count += peer.Read(buffer, count, 3 - count);
                    return buffer;
                });
                port.Write(new byte[] { 0x10, 0x20, 0x30 }, 0, 3);
                // The 5 s delay turns a lost write into a failure instead of a hang.
                Assert.Same(read, await Task.WhenAny(read, Task.Delay(5000)));
                Assert.Equal(new byte[] { 0x10, 0x20, 0x30 }, await read);
            }

            port.Dispose();
            // Disposing an open port reports a message naming EventLoopRunner and leaves the port
            // unusable for writes.
            Assert.Contains(errors, e => e.Contains("EventLoopRunner"));
            Assert.ThrowsAny<Exception>(() => port.Write(new byte[] { 1 }, 0, 1));
        }

        [Fact]
        public void ClosesAgainAfterReopen()
        {
            var port = new SerialPortEx(PortName, 9600);
            // Two rounds check that a closed port can be opened and closed again.
            for (var i = 0; i < 2; i++)
            {
                port.Open();
                port.Close();
                Assert.False(port.IsOpen);
            }
        }

        [Fact]
        public void DisposeOfUnopenedPortReports()
        {
            var errors = new List<string>();
            var port = new SerialPortEx(PortName);
            port.OnErrorMessage += errors.Add;
            port.Dispose();
            // Disposing a port that was never opened reports the missing stream instead of
            // throwing.
            Assert.Contains(errors, e => e.Contains("internal stream reference was not acquired"));
        }
    }
}
