/*
 * Talks to a peripheral over a serial port using S101 framing. The constructor opens the port and
 * starts a chain of asynchronous reads; each completed read feeds its bytes one at a time into
 * S101_Framing, whose MessageReceived handler decides what to pass on. State frames raise
 * StateChanged and switch the forwarding of other frames on or off, and forwarded frames reach
 * MessageReceived. SendMessage frames outgoing bytes and writes them synchronously, and Dispose
 * closes the port, which ends the read chain.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using vsmPanel.Lib.S101;

namespace vsmPanel.Services
{
    public class PeripheralsDriver : IDisposable
    {
        private SerialPort _port;
        private readonly S101_Framing _framing;
        /// <summary>
        /// Starts true so that frames are forwarded before the first state frame arrives.
        /// </summary>
        private bool _isNotificationEnabled = true;


        public PeripheralsDriver(string portName)
        {
            PortName = portName;

            _framing = new S101_Framing();
            // Hooked before the port opens so that frames from the very first read are handled.
            _framing.MessageReceived += Framing_MessageReceived;
            // 115200 baud, no parity, 8 data bits; stop bits keep the SerialPort default of one.
            _port = new SerialPort(portName, 115200, Parity.None, 8);

            // Throws if the port cannot be opened, and then no driver is returned.
            _port.Open();
            Stream stream = _port.BaseStream;

            var state = new ReadState(stream);
            stream.BeginRead(state.Buffer, 0, state.Buffer.Length, Callback_Read, state);
        }

        public string PortName
        {
            get;
            private set;
        }

        /// <summary>
        /// Names of the serial ports present on this machine at the time of the call.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<string> PortNames
        {
            get
            {
                return SerialPort.GetPortNames();
            }
        }

        #region MessageReceivedArgs

        public class MessageReceivedArgs : EventArgs
        {
            public MessageReceivedArgs(byte[] message)
            {
                Message = message;
            }

            public byte[] Message
            {
                get;
                private set;
            }
        }

        #endregion

        #region StateChangedArgs

        public  class StateChangedArgs : EventArgs
        {
            public PeripheralsState State
            {
                get;
                private set;
            }


            public StateChangedArgs(PeripheralsState state)
            {
                State = state;
            }
        }

        #endregion

        private class ReadState
        {
            public readonly Stream Stream;
            /// <summary>
            /// One buffer serves every read in the chain; each read's bytes are processed before
            /// the next read is started.
            /// </summary>
            public readonly byte[] Buffer = new byte[1024];


            public ReadState(Stream stream)
            {
                Stream = stream;
            }
        }


        /// <summary>
        /// Does nothing while the port is null or closed. Only the bytes from offset to
        /// offset+length are framed, and outLen says how much of the returned buffer to send.
        /// </summary>
        public void SendMessage(byte[] message, int offset, int length)
        {
            if (_port != null)
            {
                if (_port.IsOpen)
                {
                    byte[] data = message.Skip(offset).Take(length).ToArray();
                    int outLen;
                    byte[] output = _framing.WriteMessage(data, length, out outLen);
                    _port.Write(output, 0, outLen);
                }
            }
        }


        public event EventHandler<MessageReceivedArgs> MessageReceived;

        protected virtual void OnMessageReceived(MessageReceivedArgs oArgs)
        {
            if (MessageReceived != null)
            {
                MessageReceived(this, oArgs);
            }
        }


        public event EventHandler<StateChangedArgs> StateChanged;

        protected virtual void OnStateChanged(StateChangedArgs oArgs)
        {
            if (StateChanged != null)
            {
                StateChanged(this, oArgs);
            }
        }

        private void Callback_Read(IAsyncResult result)
        {
            // Handlers of StateChanged and MessageReceived run on the thread that completes the
            // read, not on a thread the subscriber chose.
            ReadState state = (ReadState) result.AsyncState;

            try
            {
                Stream stream = state.Stream;
                byte[] buffer = state.Buffer;

                int bytesRead = stream.EndRead(result);
                try
                {
                    for (int i = 0; i < bytesRead; i++)
                    {
                        _framing.ReceiveByte(buffer[i]);
                    }
                }
                catch (Exception ex)
                {
                    // A failure in framing or in a handler drops these bytes; reading carries on.
                    DebugOut.TraceLine(ex.ToString());
                }

                // An exception from the port itself, including the one raised when Dispose closes
                // the port, ends the chain of reads.
                stream.BeginRead(state.Buffer, 0, state.Buffer.Length, Callback_Read, state);
            }
            catch (Exception ex)
            {
                DebugOut.TraceLine(ex.ToString());
            }
        }

        private void Framing_MessageReceived(
            object sender,
            S101_Framing.MessageReceivedArgs e)
        {
            // Frames with a Length below 2 are dropped without raising any event.
            if (e.Length >= 2)
            {
                byte[] buffer = e.Data;
                int bytesRead = e.Length;
                bool bNoTrace = false;

                // A state frame needs Length of at least 3: this reads bytes 2 and 3 of Data (0 is BOF).
                // The byte at 3 is cast to PeripheralsState, where 2 means On.
                if (bytesRead >= 3 && buffer[2] == 0x15)
                {
                    PeripheralsState peripheralsState = (PeripheralsState) buffer[3];
                    // Only On turns forwarding on; Off, Standby or any other byte value turns it
                    // off.
                    _isNotificationEnabled = (peripheralsState == PeripheralsState.On);

                    // The state frame itself is always forwarded, even when it turns forwarding
                    // off.
                    bNoTrace = true;
                    OnStateChanged(new StateChangedArgs(peripheralsState));
                }

                if (_isNotificationEnabled || bNoTrace)
                {
                    // Byte 0 is dropped and Length bytes after it are taken, so subscribers see
                    // the frame without its first byte.
                    MessageReceivedArgs oArgs = new MessageReceivedArgs(buffer.Skip(1).Take(bytesRead).ToArray());
                    OnMessageReceived(oArgs);
                }
            }
        }

        [System.Diagnostics.Conditional("DEBUG")]
        private void TraceMessage(byte[] message, int length)
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < (length + 1); i++)
            {
                if (sb.Length != 0)
                {
                    sb.Append(' ');
                }

                sb.Append(message[i].ToString("X2"));
            }

            DebugOut.TraceLine(sb.ToString());
        }
        #region IDisposable
        public void Dispose()
        {
            if (_port != null)
            {
                if (_port.IsOpen)
                {
                    _port.Close();
                }

                _port.Dispose();
                // Set to null so that SendMessage and a second Dispose do nothing.
                _port = null;
            }
        }
        #endregion
    }
}
