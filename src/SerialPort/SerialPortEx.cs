/*
 * Subclass of SerialPort whose disposal, reached through Close or Dispose, goes through
 * SafeDisconnect. SafeDisconnect first gets the port's internal stream, from BaseStream or else
 * from a private field through reflection. It then stops the stream's private event loop through
 * reflection and closes the stream and then the port. Failure text from these steps is collected
 * rather than thrown and raised through OnErrorMessage. SafeDisconnect is public and static, so it
 * can also be used on any plain SerialPort.
 */
using Talvitra.Exceptions;
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Talvitra.SerialPort
{
    // wraps .NET SerialPort with methods and functions handling Dispose() crashes
    public class SerialPortEx : System.IO.Ports.SerialPort
    {
        public delegate void OnErrorMessageDelegate(string errorDescription);

        /// <summary>
        /// Raised with the collected error text after a disposal that hit problems. It is invoked
        /// on the thread that closed or disposed the port.
        /// </summary>
        public event OnErrorMessageDelegate OnErrorMessage;
        private bool _isDisposed;

        /// <summary>
        /// The constructors only forward to the matching SerialPort constructors; every extra
        /// behaviour is in the disposal path.
        /// </summary>
        public SerialPortEx()
        {
        }

        public SerialPortEx(string portName)
            : base(portName)
        {
        }

        public SerialPortEx(string portName, int baudRate)
            : base(portName, baudRate)
        {
        }

        public SerialPortEx(string portName, int baudRate, Parity parity)
            : base(portName, baudRate, parity)
        {
        }

        public SerialPortEx(string portName, int baudRate, Parity parity, int dataBits)
            : base(portName, baudRate, parity, dataBits)
        {
        }

        public SerialPortEx(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
            : base(portName, baudRate, parity, dataBits, stopBits)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                // Set before SafeDisconnect, which may call port.Dispose() and so re-enter this
                // method. The flag makes that second call a no-op. It is cleared at the end, so a
                // port opened again after Close() is closed again by the next Close().
                _isDisposed = true;
                string error;
                SafeDisconnect(this, out error);
                // SafeDisconnect reports through error instead of throwing, so disposal always
                // goes on to base.Dispose even after partial failures.
                if (!string.IsNullOrEmpty(error))
                {
                    NotifyErrorMessage(error);
                }

                // Runs after the stream and event loop are shut down, letting the component finish
                // its own disposal.
                base.Dispose(disposing);
                _isDisposed = false;
            }

            // This also runs on the re-entered call that skipped the block above, so finalization
            // is suppressed whenever disposal is explicit.
            if (disposing)
            {
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// BaseStream throws when the port is not open. In that case the private
        /// internalSerialStream field is read instead, and it may itself hold null. retError is set
        /// only when that field cannot be found, and the method then returns null.
        /// </summary>
        private static Stream GetInternalSerialStream(System.IO.Ports.SerialPort port, out string retError)
        {
            retError = string.Empty;
            Stream internalSerialStream = null;
            try
            {
                internalSerialStream = port.BaseStream;
            }
            catch (Exception exp)
            {
                if (internalSerialStream == null)
                {
                    var internalSerialStreamField = typeof(System.IO.Ports.SerialPort).GetField("internalSerialStream", BindingFlags.Instance | BindingFlags.NonPublic);
                    if (internalSerialStreamField == null)
                    {
                        retError =
                            "An exception occurred while creating the serial port adapter, the internal stream reference was not acquired and we were unable to get it using reflection. The serial port may not be accessible any further until the serial port object finalizer has been run: {0}\n" 
                            +
                            TAException.GetDetailedMessage(exp) + "\n";
                    }
                    else
                    {
                        internalSerialStream = (Stream)internalSerialStreamField.GetValue(port);
                    }
                }
            }

            return internalSerialStream;
        }

        public static void SafeDisconnect(System.IO.Ports.SerialPort port, out string retError)
        {
            // A null stream means there is nothing to shut down by hand, so the port is simply
            // closed and disposed. For a SerialPortEx, this re-enters Dispose, where the flag
            // makes it a no-op.
            Stream internalSerialStream = GetInternalSerialStream(port, out retError);

            if (internalSerialStream == null)
            {
                port.Close();
                port.Dispose();
                return;
            }

            // Both the port and its stream are taken off the finalizer queue, so their finalizers
            // do not run again on objects closed by hand here.
            GC.SuppressFinalize(port);
            GC.SuppressFinalize(internalSerialStream);

            // This out call replaces retError. The earlier text can only be non-empty when the
            // stream is null, and that path has already returned.
            ShutdownEventLoopHandler(internalSerialStream, out retError);

            try
            {
                // The stream is closed after its event loop has stopped, and the port is closed
                // last. Failures in either step are added to retError instead of ending the
                // method.
                internalSerialStream.Close();
            }
            catch (Exception exp)
            {
                retError += string.Format("Exception in serial stream shutdown of port {0}: {1}", port.PortName, exp);
                
            }

            try
            {
                port.Close();
            }
            catch (Exception exp)
            {
                retError += string.Format("Exception in port {0} shutdown: {1}", port.PortName, exp);
            }
        }

        /// <summary>
        /// Reaches into the stream's private eventRunner object and reads three of its private
        /// fields. It sets endEventLoop to true, then keeps setting the comm wait handle and
        /// waiting up to 2000 ms for the loop-ended signal. It repeats this until the signal
        /// arrives, with no limit on the number of rounds. If any field is missing, it returns with
        /// an error text and changes nothing.
        /// </summary>
        private static void ShutdownEventLoopHandler(Stream internalSerialStream, out string retError)
        {
            try
            {
                retError = string.Empty;
                var eventRunnerField = internalSerialStream.GetType().GetField("eventRunner", BindingFlags.Instance | BindingFlags.NonPublic);
                if (eventRunnerField == null)
                {
                    retError =
                        "Unable to find EventLoopRunner field. SerialPort workaround failure. Application may crash after disposing SerialPort unless .NET 1.1 unhanded exception policy is enabled from the application's config file.";
                    return;
                }

                var eventRunner = eventRunnerField.GetValue(internalSerialStream);
                var eventRunnerType = eventRunner.GetType();

                var endEventLoopField = eventRunnerType.GetField("endEventLoop", BindingFlags.Instance | BindingFlags.NonPublic);
                var eventLoopEndedSignalField = eventRunnerType.GetField("eventLoopEndedSignal", BindingFlags.Instance | BindingFlags.NonPublic);
                var waitCommEventWaitHandleField = eventRunnerType.GetField("waitCommEventWaitHandle", BindingFlags.Instance | BindingFlags.NonPublic);

                if (endEventLoopField == null || eventLoopEndedSignalField == null || waitCommEventWaitHandleField == null)
                {
                    retError =
                        "Unable to find the EventLoopRunner internal wait handle or loop signal fields. SerialPort workaround failure. Application may crash after disposing SerialPort unless .NET 1.1 unhanded exception policy is enabled from the application's config file.";
                    return;
                }

                var eventLoopEndedSignal = (WaitHandle)eventLoopEndedSignalField.GetValue(eventRunner);
                var waitCommEventWaitHandle = (ManualResetEvent) waitCommEventWaitHandleField.GetValue(eventRunner);

                // The end flag is set before the wait handle is pulsed, so the woken loop sees the
                // flag and exits instead of waiting again.
                endEventLoopField.SetValue(eventRunner, true);

                do
                {
                    waitCommEventWaitHandle.Set();
                } while (!eventLoopEndedSignal.WaitOne(2000));
            }
            catch (Exception exp)
            {
                retError =
                    "SerialPort workaround failure. Application may crash after disposing SerialPort unless .NET 1.1 unhanded exception policy is enabled from the application's config file: {0}.\n" + TAException.GetDetailedMessage(exp);
            }
        }

        /// <summary>
        /// Protected and virtual so a subclass can handle error text itself. With no subscribers,
        /// the text is dropped.
        /// </summary>
        protected virtual void NotifyErrorMessage(string errorDescription)
        {
            OnErrorMessage?.Invoke(errorDescription);
        }
    }
}
