/*
 * TCP client connection with a background reader thread that starts in the constructor. Connect
 * turns reconnection on and connects at once, and Disconnect turns it off. The reader thread polls
 * the socket, raises OnDataReceived with every byte currently available, and drops the socket when
 * it finds it closed. When ReconnectIntervalMs is not 0, the thread reconnects after each failed
 * attempt and interval. Socket, IsConnected and the reconnection flag are guarded by _locker.
 * Events may be raised on the reader thread or on the caller's thread.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Talvitra.Exceptions;

namespace Talvitra.Sockets
{
    public class TAConnection : INotifyPropertyChanged, IDisposable
    {
        public delegate void OnConnectionChangedDelegate(bool isConnected);

        public delegate void OnDataReceivedDelegate(byte[] data);

        public delegate void OnErrorDelegate(TAException exp);
        /// <summary>
        /// Monitor locks are re-entrant, so DoDisconnect can take _locker again while Disconnect or
        /// Dispose already holds it.
        /// </summary>
        private readonly object _locker = new object();
        private bool _isConnected;
        /// <summary>
        /// Read by the reader loop without the lock, and cleared only by Dispose to end that loop.
        /// </summary>
        private bool _isReaderThreadActive;

        /// <summary>
        /// True from Connect until Disconnect. The reader thread reconnects only while it is set.
        /// </summary>
        private bool _isReConnectionOn;

        private Thread _readerThread;

        /// <summary>
        /// No connection is made here; the thread only starts polling. A reconnectIntervalMs of 0
        /// turns off automatic reconnection, so only Connect can open a socket.
        /// </summary>
        public TAConnection(IPEndPoint connectionAddress, uint reconnectIntervalMs = 0)
        {
            lock (_locker)
            {
                ConnectionAddress = connectionAddress;
                ReconnectIntervalMs = reconnectIntervalMs;

                _readerThread = new Thread(RX_Thread)
                {
                    Name = "TAConnection data reader",
                    IsBackground = true
                };

                _isReaderThreadActive = true;
                _readerThread.Start();
            }
        }

        public Socket Socket { get; private set; }

        public IPEndPoint ConnectionAddress { get; private set; }

        public bool IsConnected
        {
            get { return _isConnected; }
            // Events are raised only on a real change, and always from DoConnect or DoDisconnect
            // while _locker is held. Handlers therefore run with the lock held by the calling
            // thread.
            private set
            {
                if (_isConnected != value)
                {
                    _isConnected = value;
                    NotifyPropertyChanged("IsConnected");
                    NotifyConnectionChanged(IsConnected);
                }
            }
        }

        public uint ReconnectIntervalMs { get; private set; }

        public event OnConnectionChangedDelegate OnConnectionChanged;

        public event OnDataReceivedDelegate OnDataReceived;

        public event OnErrorDelegate OnError;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called here, DoConnect runs inside this lock, so the whole blocking connect holds
        /// _locker. Connection failures are thrown to the caller.
        /// </summary>
        public void Connect()
        {
            lock (_locker)
            {
                _isReConnectionOn = true;
                DoConnect();
            }
        }

        private void DoConnect()
        {
            // The new socket connects outside the lock and is stored only once connected, so an
            // attempt from the reader thread does not hold up Send, Disconnect or Dispose.
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                lock (_locker)
                {
                    // Any previous socket is dropped first, and IsConnected is set to false, which
                    // raises its events if it was true.
                    DoDisconnect();
                }

                socket.Connect(ConnectionAddress);
                if (!socket.Connected)
                {
                    throw new TAException("Connection failed");
                }

                // NoDelay turns off Nagle's algorithm, so small sends are not held back to be
                // combined.
                socket.NoDelay = true;
                lock (_locker)
                {
                    // A Connect or Disconnect made while the reader thread was connecting wins.
                    if (Socket != null || !_isReConnectionOn)
                    {
                        socket.Close();
                        return;
                    }

                    Socket = socket;
                    // Socket and IsConnected are set together under the lock, and the readers of
                    // Socket check it under the same lock.
                    IsConnected = true;
                }
            }
            catch (Exception)
            {
                // On failure the half-built socket is closed before the exception reaches the
                // caller; Socket and IsConnected were already reset above.
                socket.Close();
                throw;
            }
        }

        public void Disconnect()
        {
            lock (_locker)
            {
                _isReConnectionOn = false;
                DoDisconnect();
            }
        }

        /// <summary>
        /// Shuts down only a connected socket and then closes it. It always clears Socket and
        /// IsConnected, so calling it with no socket is harmless and raises no event.
        /// </summary>
        private void DoDisconnect()
        {
            lock (_locker)
            {
                if (Socket != null)
                {
                    if (Socket.Connected)
                    {
                        Socket.Shutdown(SocketShutdown.Both);
                    }

                    Socket.Close();
                }

                Socket = null;

                IsConnected = false;
            }
        }

        /// <summary>
        /// Dispose holds _locker while it waits. A reader thread blocked at its lock can therefore
        /// only end after the Interrupt, whose ThreadInterruptedException the loop swallows before
        /// it sees the cleared flag. Abort is the last resort after 1100 ms in total. A second call
        /// finds _readerThread null and only disconnects again.
        /// </summary>
        public void Dispose()
        {
            lock (_locker)
            {
                _isReaderThreadActive = false;
                Disconnect();
                if (_readerThread != null)
                {
                    _readerThread.Join(100);
                    if (_readerThread.IsAlive)
                    {
                        _readerThread.Interrupt();
                    }

                    _readerThread.Join(1000);
                    if (_readerThread.IsAlive)
                    {
                        _readerThread.Abort();
                    }

                    _readerThread = null;
                }
            }
        }

        /// <summary>
        /// With no socket, the data is silently dropped. Socket errors are rethrown as TAException
        /// with the original as the inner exception.
        /// </summary>
        public void Send(byte[] data)
        {
            try
            {
                lock (_locker)
                {
                    if (Socket != null)
                    {
                        Socket.Send(data);
                    }
                }
            }
            catch (Exception exp)
            {
                throw new TAException(MethodBase.GetCurrentMethod().Name + " : Data send error", exp);
            }
        }

        private void RX_Thread()
        {
            try
            {
                while (_isReaderThreadActive)
                {
                    try
                    {
                        var isDisconnected = true;
                        byte[] socketData = null;

                        // Reconnection runs only between Connect and Disconnect, only while no
                        // socket exists, and never when ReconnectIntervalMs is 0. The attempt and
                        // the wait after it run outside the lock.
                        if (_isReConnectionOn && Socket == null && ReconnectIntervalMs != 0)
                        {
                            try
                            {
                                DoConnect();
                            }
                            catch (Exception exp)
                            {
                                NotifyError(new TAException("Connection error", exp));
                            }

                            // After a failed attempt, the thread waits ReconnectIntervalMs in 10
                            // ms sleeps, about 500 of them for 5000 ms. It stops early once
                            // Dispose clears the active flag, and then skips reading for this
                            // pass.
                            if (Socket == null)
                            {
                                var startTime = DateTime.Now;
                                for (var i = 0; ((DateTime.Now - startTime).TotalMilliseconds < ReconnectIntervalMs) && _isReaderThreadActive;
                                    i++)
                                {
                                    Thread.Sleep(10);
                                }

                                continue;
                            }
                        }

                        lock (_locker)
                        {
                            if (Socket != null)
                            {
                                socketData = ReadDataFromSocket(Socket, out isDisconnected);
                            }

                            // With no socket, isDisconnected keeps its initial true, so each pass
                            // calls DoDisconnect, which changes nothing and raises no event, and
                            // continues.
                            if (isDisconnected)
                            {
                                DoDisconnect();
                                continue;
                            }
                        }

                        // Data events are raised outside the lock, on the reader thread. With no
                        // data, the thread sleeps 1 ms before polling again.
                        if (socketData != null && socketData.Length > 0)
                        {
                            NotifyDataReceived(socketData);
                        }
                        else
                        {
                            Thread.Sleep(1);
                        }
                    }
                    catch (ThreadInterruptedException)
                    {
                    }
                }
            }
            catch (Exception exp)
            {
                // Any exception other than an interrupt ends the thread after it is reported.
                // Reading and reconnection then stop for the rest of the object's life.
                NotifyError(new TAException(MethodBase.GetCurrentMethod().Name + " : ERROR in receiver thread", exp));
            }
        }

        /// <summary>
        /// Poll waits up to 1000 microseconds. A socket that polls readable with 0 bytes available
        /// has had its connection closed by the peer, so it counts as disconnected.
        /// </summary>
        public bool IsSocketConnected()
        {
            var s = Socket;
            if (s == null)
                return false;

            var isReadable = s.Poll(1000, SelectMode.SelectRead);
            var isNothingAvailable = (s.Available == 0);
            if (isReadable && isNothingAvailable)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Returns null with isDisconnected true for a missing, unconnected or peer-closed socket,
        /// and null with false when no data is waiting. Otherwise it reads all Available bytes in
        /// one Receive. Only ObjectDisposedException and SocketException during the read mark the
        /// socket disconnected. Other failures are only reported and leave the socket in place.
        /// </summary>
        private byte[] ReadDataFromSocket(Socket s, out bool isDisconnected)
        {
            isDisconnected = false;
            try
            {
                byte[] socketData = null;
                if (s == null || !s.Connected || !IsSocketConnected())
                {
                    isDisconnected = true;
                    return null;
                }

                try
                {
                    if (s.Available > 0)
                    {
                        socketData = new byte[s.Available];
                        s.Receive(socketData);
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (ObjectDisposedException exp)
                {
                    s?.Disconnect(false);
                    isDisconnected = true;
                    NotifyError(new TAException(MethodBase.GetCurrentMethod().Name + " : socket closed.", exp));
                }
                catch (SocketException exp)
                {
                    s?.Disconnect(false);
                    isDisconnected = true;
                    NotifyError(new TAException(
                        MethodBase.GetCurrentMethod().Name + " : " + exp.Message + " (Error code:" +
                        exp.ErrorCode + ")", exp));
                }

                return socketData;
            }
            catch (Exception exp)
            {
                // A failure in the checks above, such as Poll on a closed socket, lands here. The
                // method returns null without setting isDisconnected.
                NotifyError(new TAException(MethodBase.GetCurrentMethod().Name + " :socket receive error", exp));
            }

            return null;
        }

        /// <summary>
        /// The notify methods invoke their event on the current thread. With no subscribers, the
        /// notice is dropped.
        /// </summary>
        private void NotifyConnectionChanged(bool isConnected)
        {
            OnConnectionChanged?.Invoke(isConnected);
        }

        private void NotifyDataReceived(byte[] data)
        {
            OnDataReceived?.Invoke(data);
        }

        private void NotifyError(TAException evt)
        {
            OnError?.Invoke(evt);
        }

        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
