using Lanrotor.Common.Validation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using vsmPanel.Lib;
using vsmPanel.Lib.Extensions;
using vsmPanel.Remote.Messages;
using vsmPanel.Services;

namespace vsmPanel.Remote
{
    /// <summary>
    /// Implements the host-side of the TCP/IP connection with either the client driver or
    /// a cascaded panel.
    /// </summary>
    /// <equivalentIn file="VSCP/NetworkConn.cpp" class="CS101_Connection"/>
    internal sealed class S101_Connection
    {
        public const int RemotePort = 8000;
        public const string DeviceName = "vsmPanel";
        public const string ResourceSharingFolder = "vsmPanelResources$";

        #region Member Variables ............................................................

        readonly System.Threading.Timer _pollTimer;
        bool _timeOut;
        int _retryCount;

        readonly ushort _deviceClass;

        volatile Socket _socket;

        string _hostResourceFolder;
        IPAddress[] _allHostAddresses;

        #endregion // Member Variables  #####################################################

        #region Constructor(s) ..............................................................

        /// <summary>
        /// Initializes a new instance of the <see cref="S101_Connection" /> class.
        /// </summary>
        public S101_Connection(Connector connector)
        {
            if (connector == null)
            {
                DebugOut.TraceLine("Connector in S101_Connection is null");
                return;
            }

            _retryCount = 4;
            _timeOut = false;
            _pollTimer = new Timer(PollTimerTick, null, 5000, 5000);

            this.Connector = connector;

            _deviceClass = connector.DeviceClass;
        }

        #endregion // Constructor(s)  #######################################################

        #region Public Properties ...........................................................

        public Connector Connector
        {
            get;
        }

        public IPAddress HostAddress
        {
            get;
            private set;
        }

        public bool IsConnected
        {
            get;
            private set;
        }

        public S101_Protocol Protocol
        {
            get;
            set;
        }

        /// <summary>
        /// Gets a value indicating whether the connection has been deliberately closed because of some
        /// error and should not auto-reconnect.
        /// </summary>
        public bool IsShutDown
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the host name.
        /// </summary>
        public string HostName
        {
            get;
            private set;
        }

        #endregion // Public Properties  ####################################################

        #region Public Methods ..............................................................

        /// <summary>
        /// Connects to the host at the given address.
        /// </summary>
        public void Connect(ZoneMember host, Action connectHandler, Action errorHandler)
        {
            IsShutDown = false;

            HostAddress = host.Address;
            HostName = host.HostName;

            if (HostAddress == null)
            {
                errorHandler?.Invoke();
                return;
            }

            var endpoint = new IPEndPoint(HostAddress, RemotePort);
            var socket = new Socket(endpoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

            _socket = socket;

            socket.ReceiveBufferSize = 131072; //128KB
            socket.NoDelay = true;

            try
            {
                //Starts to establish the connection asynchronously.
                socket.BeginConnect(endpoint, ConnectCallback, Tuple.Create(socket, connectHandler, errorHandler));
            }
            catch (SocketException)
            {
                errorHandler?.Invoke();
                return;
            }
        }

        /// <summary>
        /// Writes the specified bytes to the socket connection for transmission to the host.
        /// </summary>
        /// <param name="bytes">
        /// A byte array or enumeration containing the bytes of an integral number of fully-formatted messages.
        /// </param>
        /// <param name="length">Specifies the number of bytes in <paramref name="bytes"/> that are to be
        /// transmitted.</param>
        /// <equivalentIn file="NetworkConn.cpp" class="CS101_Connection" member="WriteBytes"/>
        public void WriteBytes(byte[] bytes, int length)
        {
            Contract.ArgumentNotNull(bytes, nameof(bytes));
            Contract.ArgumentWithinRange(length, 0, bytes.Length, nameof(length));

            var connector = this.Connector;

            #region Optionally log to a separate file for diagnostic purposes.

            if (connector.LogXml)
            {
                string logXmlPath = string.Empty;

                try
                {
                    logXmlPath = connector.LogXmlPath;

                    // Ensure the directory exists.
                    if (!Directory.Exists(Path.GetDirectoryName(logXmlPath)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(logXmlPath));
                    }

                    // Log the transmitted bytes to the XML log file.
                    using (var writer = new StreamWriter(logXmlPath, true))
                    {
                        writer.WriteLine(string.Format("<!-- Following logged at {0} -->", DateTime.Now.ToString("yyy-MM-dd HH:mm:ss.fff")));
                        writer.Write(string.Format("<TxMessage to=\"{0}\">", HostAddress));

                        for (int i = 0; i < length; i++)
                        {
                            writer.Write(string.Format((i == length - 1) ? "{0:X2}" : "{0:X2} ", bytes[i]));
                        }
                        writer.WriteLine("</TxMessage>");
                    }
                }
                catch (IOException)
                { }
            }

            #endregion          

            var socket = this._socket;
            try
            {
                socket?.BeginSend(bytes, 0, length, SocketFlags.None, result =>
                {
                    try
                    {
                        socket?.EndSend(result);
                    }
                    catch (SocketException e)
                    {
                        connector?.OnConnectionError(this, e);
                    }
                    catch (ObjectDisposedException)
                    { }
                }, null);
            }
            catch (SocketException e)
            {
                connector?.OnConnectionError(this, e);
            }
            catch (ObjectDisposedException)
            { }
        }


        /// <summary>
        /// Writes a message to the host system. If this connection is actively connected, then the message
        /// should be sent. If it is not connected, then there does not appear to be a waiting queue.
        /// </summary>
        /// <param name="message">The message to be transmitted.</param>
        /// <param name="length">The length.</param>
        /// <equivalentIn file="NetworkConn.cpp" class="CS101_Connection" member="WriteMessage"/>
        public void WriteMessage(byte[] message, int length)
        {
            // Access the byte-level Layer Two protocol to get  the framed and checksummed form
            // of the message, and send it through the TCP/IP socket.
            if (Protocol == null)
            {
                return;
            }

            int outLength;

            var result = Protocol.WriteMessage(message, length, out outLength);

            WriteBytes(result, outLength);
        }

        /// <summary>
        /// Writes a message to the host system. 
        /// </summary>
        /// <param name="message">The message to be transmitted.</param>
        public void WriteMessage(byte[] message)
        {
            if (IsConnected)
            {
                WriteMessage(message, message.Length);
            }
        }

        #region S101 Messages ......................................................................

        /// <summary>
        /// Writes the UserInfo message to the host.
        /// </summary>
        /// <param name="message">The message to be sent.</param>
        /// <equivalentIn file="NetworkConn.cpp" class="CS101_Connection" member="WriteUserInfoMessage"/>
        public void WriteUserInfoMessage(byte s101Identifier, UserInfoMessage message)
        {
            Log.Write("UserInfo message ({0}) sent to {1}", message.UserInfo, HostAddress);

            this.WriteMessage(message.Render(s101Identifier));
        }

        /// <summary>
        /// Writes the "Remove" message to the host.
        /// </summary>
        /// <equivalentIn file="NetworkConn.cpp" class="CS101_Connection" member="WriteRemoveMessage"/>
        public void WriteRemoveMessage(byte s101Identifier)
        {
            byte[] bytes = new byte[] { s101Identifier, 0x81, 0x04 };

            Log.Write("Remove message sent to {0}", HostAddress);

            WriteMessage(bytes);
        }

        /// <summary>
        /// Writes the "Device Info" message to the host.
        /// </summary>
        /// <equivalentIn file="NetworkConn.cpp" class="CS101_Connection" member="WriteDeviceInfoMessage"/>
        public void WriteDeviceInfoMessage(byte s101Identifier, int panelNumber)
        {
            byte[] bytes = GetDeviceMessage(s101Identifier, panelNumber, false);

            Log.Write("Device Info message sent to {0}", this.HostAddress);

            WriteMessage(bytes.ToArray());
        }

        /// <summary>
        /// Writes the "Reset" message to the host.
        /// </summary>
        public void WriteResetMessage(byte s101Identifier, int panelNumber)
        {
            byte[] bytes = GetDeviceMessage(s101Identifier, panelNumber, true);

            Log.Write("Reset message sent to {0}", this.HostAddress);

            WriteMessage(bytes.ToArray());
        }

        /// <summary>
        /// Writes the Information message to the host.
        /// </summary>
        /// <remarks>
        /// Currently, this method only supports writing a message with zero data length.
        /// </remarks>
        /// <equivalentIn file="NetworkConn.cpp" class="CS101_Connection" member="WriteInformationMessage"/>
        public void WriteInformationMessage(byte s101Identifier)
        {
            byte[] bytes = new byte[9];

            bytes[0] = s101Identifier;
            bytes[1] = 0x90;
            bytes[2] = 0xFF;
            bytes[3] = 0xFF;

            WriteMessage(bytes);
        }

        /// <summary>
        /// Writes the ConnectionState message to the host.
        /// </summary>
        /// <equivalentIn file="NetworkConn.cpp" class="CS101_Connection" member="WriteConnectionStateMessage"/>
        public void WriteConnectionStateMessage(bool isActiveConnection)
        {
            byte[] bytes = new byte[] { 0xFF, 0x8F, 0x04, (byte)(isActiveConnection == true ? 0x01 : 0x00) };

            Log.Write("ConnectionState = {0} message sent to {1}", isActiveConnection ? "Master" : "Backup", HostAddress);

            WriteMessage(bytes);
        }

        /// <summary>
        /// Writes the S101 Flash Request message to the host.
        /// </summary>
        /// <equivalentIn file="NetworkConn.cpp" class="CS101_Connection" member="AcknowledgeFlashRequestMessage"/>
        public void AcknowledgeFlashRequestMessage(byte s101Identifier, ushort firmwareClass)
        {
            byte[] bytes = new byte[] { s101Identifier, 0x85, 0x00, (byte)(firmwareClass & 0xFF), (byte)((firmwareClass >> 8) & 0xFF) };

            WriteMessage(bytes);
        }

        /// <summary>
        /// Writes the S101 Flash Attention message to the host.
        /// </summary>
        /// <equivalentIn file="NetworkConn.cpp" class="CS101_Connection" member="AcknowledgeFlashAttentionMessage"/>
        public void AcknowledgeFlashAttentionMessage(byte s101Identifier)
        {
            byte[] bytes = new byte[] { s101Identifier, 0x85, 0x01 };

            WriteMessage(bytes);
        }

        /// <summary>
        /// Writes the S101 Flash Attention message to the host.
        /// </summary>
        public void AcknowledgeFlashAttentionMessage(byte s101Identifier, ushort blockLength)
        {
            byte[] bytes = new byte[] { s101Identifier, 0x85, 0x01, (byte)(blockLength & 0xFF), (byte)((blockLength >> 8) & 0xFF) };

            WriteMessage(bytes);
        }

        /// <summary>
        /// Writes the S101 Flash Erase message to the host.
        /// </summary>
        public void AcknowledgeFlashEraseMessage(byte s101Identifier)
        {
            byte[] bytes = new byte[] { s101Identifier, 0x85, 0x02 };

            WriteMessage(bytes);
        }

        /// <summary>
        /// Writes the S101 Flash Write message to the host.
        /// </summary>
        /// <equivalentIn file="NetworkConn.cpp" class="CS101_Connection" member="AcknowledgeFlashWriteMessage"/>
        public void AcknowledgeFlashWriteMessage(byte s101Identifier, uint crcCode)
        {
            byte[] bytes = new byte[] { s101Identifier, 0x85, 0x05, (byte)(crcCode & 0xFF), (byte)((crcCode >> 8) & 0xFF), (byte)((crcCode >> 16) & 0xFF), (byte)((crcCode >> 24) & 0xFF) };

            WriteMessage(bytes);
        }

        /// <summary>
        /// Writes the S101 Flash Done message to the host.
        /// </summary>
        /// <equivalentIn file="NetworkConn.cpp" class="CS101_Connection" member="AcknowledgeFlashDoneMessage"/>
        public void AcknowledgeFlashDoneMessage(byte s101Identifier)
        {
            byte[] bytes = new byte[] { s101Identifier, 0x85, 0x0A };

            WriteMessage(bytes);
        }

        /// <summary>
        /// Writes the S101 Flash Reset message to the host.
        /// </summary>
        /// <equivalentIn file="NetworkConn.cpp" class="CS101_Connection" member="AcknowledgeFlashResetMessage"/>
        public void AcknowledgeFlashResetMessage(byte s101Identifier)
        {
            byte[] bytes = new byte[] { s101Identifier, 0x85, 0x0B };

            WriteMessage(bytes);
        }

        public void Shutdown()
        {
            if (IsConnected)
            {
                Log.Write("Shutdown Connection to {0}", HostAddress);
            }

            IsShutDown = true;
            _pollTimer?.Dispose();

            var socket = _socket;
            _socket = null;

            if (socket != null)
            {
                Tools.Try(() => socket.Shutdown(SocketShutdown.Both));
                Tools.Try(() => socket.Close());
            }

            IsConnected = false;
            Protocol = null;
            _hostResourceFolder = null;
        }

        /// <summary>
        /// Gets the path to the host resource (binary) folder.
        /// </summary>
        /// <equivalentIn file="NetworkConn.cpp" class="CS101_Connection" member="GetHostResourceFolder"/>
        public string GetHostResourceFolder()
        {
            lock (this)
            {
                if (_hostResourceFolder == null)
                {
                    // We'll check the name suggested by the host...
                    var possiblePaths = GetPossibleHostResourcePaths();

                    foreach (var path in possiblePaths)
                    {
                        try
                        {
                            File.GetAttributes(path + @"\test.file");

                            // We can access it, so must exist.
                            _hostResourceFolder = path;
                            break;
                        }
                        catch (FileNotFoundException)
                        {
                            _hostResourceFolder = path;
                            break;
                        }
                        catch (Exception ex)
                        {
                            Log.Write("Test for resource folder \"{0}\" failed: {1}", path, ex.Message);
                        }
                    }

                    Log.Write("Resource folder is \"{0}\"", _hostResourceFolder ?? "(NONE)");
                }

                return _hostResourceFolder;
            }
        }
        #endregion

        #endregion //Public Methods  #################################################

        #region Timer Events .................................................................

        /// <summary>
        /// Resets the poll timer.
        /// </summary>
        void ResetPollTimer()
        {
            // Reset the time-out clock (the timer is disposed once the connection is shut down)
            Tools.Try(() => _pollTimer.Change(5000, 5000));

            // Reset the Connector clock too
            this.Connector.Reconnect();
        }

        /// <summary>
        /// Handles the Tick event of the pollTimer control.
        /// </summary>
        /// <param name="state">Arbitrary state captured from the timer's constructor.</param>
        void PollTimerTick(object state)
        {
            if (_timeOut)
            {
                if (!IsShutDown)
                {
                    _retryCount = 4;
                    _timeOut = false;

                    this.Connector.Disconnect(this);
                }
            }
            else if (_socket != null && _socket.Connected && this.Connector.IsConnected)
            {
                WriteBytes(new byte[] { 0, 0xFB }, 2);

                _retryCount--;
                _timeOut = _retryCount < 1;

                this.ResetPollTimer();
            }
        }
        #endregion // Timer Events  ###########################################################

        #region Private Methods .............................................................

        /// <summary>
        /// Builds the name of the possible host resource paths.
        /// </summary>
        string[] GetPossibleHostResourcePaths()
        {
            if (_allHostAddresses == null)
            {
                _allHostAddresses = Dns.GetHostEntry(this.HostName, AddressFamily.InterNetwork).AddressList;
            }

            var addresses = this.HostAddress.ToEnumerable().Concat(_allHostAddresses);

            var resourcePaths = addresses.Select(address => @"\\" + address.ToString() + @"\" + ResourceSharingFolder).Distinct();

            return resourcePaths.ToArray();
        }

        /// <summary>
        /// Connects to host callback.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <equivalentIn file="NetworkConn.cpp" class="CS101_Connection" member="ConnectCallback"/>
        void ConnectCallback(IAsyncResult result)
        {
            var data = (Tuple<Socket, Action, Action>)result.AsyncState;

            try
            {
                var socket = data.Item1;

                // Finishes the connection and gets ready to read the data from the socket.
                socket.EndConnect(result);
                this.IsConnected = true;
                data.Item2?.Invoke();    // Connect handler.

                // Sets the buffer and completion event for the reading operation.
                var buffer = new byte[131072]; // 128KB 
                var e = new SocketAsyncEventArgs() { UserToken = socket };
                e.SetBuffer(buffer, 0, buffer.Length);
                e.Completed += ReceiveCallback;

                // Starts receiving from the host; if the receive completes at once, the data is handled directly.
                if (!socket.ReceiveAsync(e))
                {
                    ReceiveCallback(null, e);
                }

                // The connection is established, so the host may ask information about this device. The following
                // is the very first message sent from this device to the host.
                var message = new byte[] { 0xFF, 0x81, 0x03 };

                this.WriteMessage(message, message.Length);
            }
            catch (SocketException)
            {
                // A connection that could not be made is given up, which releases its socket and poll timer.
                Shutdown();
                data.Item3?.Invoke();
            }
            catch (ObjectDisposedException)
            { }
            catch (InvalidOperationException)
            { }
            catch (ArgumentException)
            { }
            catch (NullReferenceException)
            { } // Sockets disposed on an abortive shutdown
        }

        /// <summary>
        /// Handles receive callback.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event argument.</param>
        /// <equivalentIn file="NetworkConn.cpp" class="CS101_Connection" member="ReceiveCallback"/>
        void ReceiveCallback(object sender, SocketAsyncEventArgs e)
        {
            void OnError(Exception exception)
            {
                e.Dispose();
                
                this.Connector.OnConnectionError(this, exception);
            }

            // Reset the counter so that the poll timeout is written.
            _retryCount = 4;
            _timeOut = false;

            ResetPollTimer();

            if (e.SocketError != SocketError.Success || e.BytesTransferred == 0)
            {
                OnError(new SocketException((int)e.SocketError));
                return;
            }

            var socket = (Socket)e.UserToken;

            var protocol = this.Protocol;

            if (protocol != null)
            {
                // Read the data until all of it has been read.
                for (int i = 0; i < e.BytesTransferred; i++)
                {
                    protocol.ReceiveByte(e.Buffer[i]);
                }
            }

            try
            {
                // Keep reading data until all of the data is received.
                if (!socket.ReceiveAsync(e))
                {
                    ReceiveCallback(sender, e);
                }
            }
            catch (SocketException exception)
            {
                OnError(exception);
            }
            catch (ObjectDisposedException)
            {
                e.Dispose();
            }
            catch (InvalidOperationException)
            {
                e.Dispose();
            }
        }

        /// <summary>
        /// Gets the bytes of a device message.
        /// </summary>
        /// <param name="isReset">A "reset" message is sent from the server to the client to cause it to terminate the
        /// software and restart it.</param>
        /// <param name="panelNumber">The panel number (not sent unless this device is a cascaded operator panel).</param>
        byte[] GetDeviceMessage(byte s101Identifier, int panelNumber, bool isReset)
        {
            var connector = this.Connector;

            ushort version = connector.FirmwareVersion;

            var message = new List<byte> { s101Identifier, 0x81, (byte)(isReset ? 0x01 : 0x00), (byte)(panelNumber & 0xFF), (byte)((panelNumber >> 8) & 0xFF),
                           (byte)(_deviceClass & 0xFF), (byte)((_deviceClass >> 8) & 0xFF), (byte)(version & 0xFF), (byte)((version >> 8) & 0xFF) };

            message.AddRange(Encoding.ASCII.GetBytes(DeviceName));
            message.Add(0x00);

            return message.ToArray();
        }
        #endregion // Private Methods  #######################################################
    }
}
