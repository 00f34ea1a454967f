/*
 * Tests of the TAConnection TCP client against loopback listeners. Received bytes arrive through
 * OnDataReceived, state changes through OnConnectionChanged and PropertyChanged, and failures
 * through OnError as TAException. Given a retry interval, a failed or dropped connection is
 * retried in the background until the peer accepts. Disconnect must return within a second even
 * while a retry waits or hangs.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Talvitra.Exceptions;
using Talvitra.Sockets;
using Xunit;

namespace Talvitra.Tests
{
    public class TAConnectionTests
    {
        private static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            // Polls every 10 ms for up to 5 s, then asserts once more, so a timeout fails on the
            // condition's final value.
            while (!condition() && watch.ElapsedMilliseconds < 5000)
                Thread.Sleep(10);
            Assert.True(condition());
        }

        private static byte[] ReadExactly(NetworkStream stream, int count)
        {
            var buffer = new byte[count];
            // Stream reads can return fewer bytes than asked, so this loops until count bytes are
            // in.
            for (var read = 0; read < count;)
                read += stream.Read(buffer, read, count - read);
            return buffer;
        }

        [Fact]
        public void ExchangesDataAndReportsPeerClosing()
        {
            // Port 0 lets the system choose a free port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var changes = new ConcurrentQueue<bool>();
            var properties = new ConcurrentQueue<string>();
            var received = new BlockingCollection<byte>();
            try
            {
                using (var connection = new TAConnection((IPEndPoint)listener.LocalEndpoint))
                {
                    connection.OnConnectionChanged += changes.Enqueue;
                    connection.PropertyChanged += (s, e) => properties.Enqueue(e.PropertyName);
                    connection.OnDataReceived += data => Array.ForEach(data, received.Add);
                    // Connect succeeds before AcceptTcpClient because the listener queues the
                    // incoming connection.
                    connection.Connect();
                    Assert.True(connection.IsConnected);

                    using (var peer = listener.AcceptTcpClient())
                    {
                        connection.Send(new byte[] { 1, 2, 3 });
                        Assert.Equal(new byte[] { 1, 2, 3 }, ReadExactly(peer.GetStream(), 3));
                        peer.GetStream().Write(new byte[] { 4, 5 }, 0, 2);
                        // Take(2) ends the wait after two bytes; the token gives up after 5 s and
                        // throws instead of blocking.
                        Assert.Equal(new byte[] { 4, 5 }, received.GetConsumingEnumerable(new CancellationTokenSource(5000).Token).Take(2));
                    }

                    // Closing the peer ends the stream; without a retry interval the connection
                    // stays down, giving exactly one true and one false.
                    WaitFor(() => !connection.IsConnected);
                    Assert.Equal(new[] { true, false }, changes);
                    Assert.Equal(new[] { "IsConnected", "IsConnected" }, properties);
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void ReconnectsWhenServerComesUpAndAfterPeerDrops()
        {
            // Opening and then stopping a listener yields a local port with nothing listening, so
            // connection attempts are refused.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var address = (IPEndPoint)probe.LocalEndpoint;
            probe.Stop();

            var errors = new ConcurrentQueue<TAException>();
            var changes = new ConcurrentQueue<bool>();
            using (var connection = new TAConnection(address, 50))
            {
                connection.OnError += errors.Enqueue;
                connection.OnConnectionChanged += changes.Enqueue;
                // The first attempt fails to the caller, yet retries go on every 50 ms, each
                // reported as a TAException wrapping the SocketException.
                Assert.Throws<SocketException>(() => connection.Connect());
                Assert.False(connection.IsConnected);
                WaitFor(() => errors.Count > 1);
                Assert.IsType<SocketException>(errors.First().InnerException);

                var listener = new TcpListener(address);
                listener.Start();
                try
                {
                    // The first accepted connection is dropped at once, so the connection comes
                    // up, goes down and reconnects: true, false, true.
                    listener.AcceptTcpClient().Close();
                    using (listener.AcceptTcpClient())
                    {
                        WaitFor(() => changes.Count == 3 && connection.IsConnected);
                        Assert.Equal(new[] { true, false, true }, changes);
                    }

                    connection.Disconnect();
                    Assert.False(connection.IsConnected);
                }
                finally
                {
                    listener.Stop();
                }
            }
        }

        [Fact]
        public void ReconnectAttemptsDoNotHoldUpCallers()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var address = (IPEndPoint)probe.LocalEndpoint;
            probe.Stop();

            // After a refused attempt the reader waits out the interval.
            var errors = new ConcurrentQueue<TAException>();
            // With a 10 s interval the reader is waiting after the refused attempt, and Disconnect
            // must cut that wait short.
            using (var connection = new TAConnection(address, 10000))
            {
                connection.OnError += errors.Enqueue;
                Assert.Throws<SocketException>(() => connection.Connect());
                WaitFor(() => errors.Count > 0);
                var watch = Stopwatch.StartNew();
                connection.Disconnect();
                Assert.True(watch.ElapsedMilliseconds < 1000);
            }

            // With the listener's queue full, the reader's attempt after the peer drops hangs.
            var listener = new TcpListener(address);
            listener.Start(0);
            var filler = new TcpClient();
            try
            {
                using (var connection = new TAConnection(address, 10000))
                {
                    connection.Connect();
                    var peer = listener.AcceptTcpClient();
                    filler.Connect(address);
                    peer.Close();
                    WaitFor(() => !connection.IsConnected);
                    // Gives the reader time to start its retry before Disconnect is timed.
                    Thread.Sleep(200);
                    var watch = Stopwatch.StartNew();
                    connection.Disconnect();
                    Assert.True(watch.ElapsedMilliseconds < 1000);
                }
            }
            finally
            {
                listener.Stop();
                filler.Close();
            }
        }
    }
}
