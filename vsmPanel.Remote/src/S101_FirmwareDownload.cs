/*
 * Receives a firmware image from the host over an S101 connection, block by block, and writes it
 * to an update file in the machine-wide application data folder. The caller sets State to the step
 * the host just sent and then calls GoNext. For a Write step the caller first passes the block
 * through RetrieveFirmwareData and sets Offset. GoNext acknowledges a step only if PreviousState
 * shows the steps arrived in the order Request, Attention, Erase, one or more Writes, then Done.
 * Initialize must run first, and the single shared instance keeps the CRC totals and the file
 * stream across calls.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows;

using Microsoft.Win32;

using vsmPanel.Base;
using vsmPanel.Lib.Extensions;
using vsmPanel.Lib.Security;
using vsmPanel.Services;

namespace vsmPanel.Remote
{
    /// <summary>
    /// Handles the S101 codes for communication with the host concerning the firmware downloading.
    /// </summary>
    internal sealed class S101_FirmwareDownload
    {
        #region Private Properties .............................................................
         
        /// <summary>
        /// Folder under the common application data directory where PrepareUpdate creates the
        /// update file; it is created there if it does not yet exist.
        /// </summary>
        readonly string _productUpdatePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Virtual Studio Manager");

        /// <summary>
        /// Stores the singleton instance.
        /// </summary>
        static volatile S101_FirmwareDownload s_instance;

        /// <summary>
        /// Set by Initialize; while it is null, GoNext throws, and its own catch logs the error.
        /// </summary>
        S101_Connection _connection;
        /// <summary>
        /// Identifier sent back in every acknowledgement.
        /// </summary>
        byte _identifier;
        /// <summary>
        /// Payload of the latest block, consumed by the next Write step; each call to
        /// RetrieveFirmwareData replaces it.
        /// </summary>
        byte[] _receivedData;

        /// <summary>
        /// Opened at Erase, written at each Write and closed at Done; its Length is the number of
        /// image bytes already stored, which the Write step uses to check Offset and to size the
        /// padding.
        /// </summary>
        FileStream _fileStream;
        /// <summary>
        /// Parent directory of the registry InstallFolder value, compared with the current
        /// directory in the Attention step.
        /// </summary>
        string _installationPath;

        /// <summary>
        /// Running CRC over the raw payloads of all blocks, returned with every Write
        /// acknowledgement; PrepareUpdate resets it to all ones.
        /// </summary>
        uint _wordDataCrc = 0xFFFFFFFF;
        /// <summary>
        /// Running CRC over the bytes actually written for each block, gap padding included,
        /// compared with NewFirmware.CRCValue at Done.
        /// </summary>
        uint _fileCrc = 0xFFFFFFFF;

        /// <summary>
        /// Makes the availability notice and the OperationPermitted subscription happen once per
        /// download; cleared at Done.
        /// </summary>
        bool _hasSentFirmwareAvailable = false;
        #endregion //Private Properties ############################################################

        #region Constructors ................................................................

        /// <summary>
        /// Initializes the instance of the <see cref="S101_FirmwareDownload"/> class.
        /// </summary>
        S101_FirmwareDownload()
        {
        }
        #endregion

        #region Public Properties ...........................................................

        /// <summary>
        /// Double-checked locking: the outer test skips the lock once the instance exists, and the
        /// inner test stops two threads that both saw null from each building one.
        /// </summary>
        public static S101_FirmwareDownload Instance
        {
            get
            {
                if (s_instance == null)
                {
                    lock (s_syncRoot)
                    {
                        if (s_instance == null)
                        {
                            s_instance = new S101_FirmwareDownload();
                        }
                    }
                }

                return s_instance;
            }
        }

        /// <summary>
        /// Last step that was acknowledged; it only advances on success, so a refused or failed
        /// step leaves it unchanged and later steps out of order are ignored.
        /// </summary>
        public FirmwareDownloadStates PreviousState { get; private set; }

        /// <summary>
        /// Set by the caller before GoNext; GoNext sets it to Error itself when the Attention step
        /// is refused.
        /// </summary>
        public FirmwareDownloadStates State { get; set; }

        /// <summary>
        /// Attention needs this non-null with ClassID and Version; its Size bounds writes and
        /// padding, and its CRCValue is checked at Done.
        /// </summary>
        public Firmware NewFirmware { get; set; }

        /// <summary>
        /// Position in the image where the block held in _receivedData starts; must be set before
        /// each Write step.
        /// </summary>
        public int Offset { get; set; }
        #endregion 

        #region Public Methods ..............................................................

        /// <summary>
        /// Returns false only when the registry read throws; a missing value simply leaves the path
        /// null. GetDirectoryName drops the last segment, e.g. "C:\A\B\app.exe" becomes "C:\A\B".
        /// </summary>
        public bool Initialize(S101_Connection connection, byte identifier)
        {
            _connection = connection;
            _identifier = identifier;

            try
            {
                _installationPath = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\VirtualStudioManager\\vsmPanel", "InstallFolder", null) as string;
                if (!string.IsNullOrEmpty(_installationPath))
                {
                    _installationPath = Path.GetDirectoryName(_installationPath);
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Write("Errors occurred when initializing firmware download: \r\n{0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Retrieves the firmware data from the host and save it temporarily before being saved into the file.
        /// <param name="inputData">The buffer received from the host.</param>
        /// </summary>
        public void RetrieveFirmwareData(byte[] inputData, int startIndex)
        {
            // Copies from startIndex and drops the last 5 bytes, e.g. a 100-byte frame with
            // startIndex 10 gives 85 bytes, indexes 10 to 94; the frame must hold at least
            // startIndex + 5 bytes.
            _receivedData = new byte[inputData.Length - startIndex - 5];

            Array.Copy(inputData, startIndex, _receivedData, 0, inputData.Length - startIndex - 5);
        }

        /// <summary>
        /// Handles the state of the firmware downloading.
        /// Currently only the basic flow is considered: firmware updating exists, files need updating and user is allowed to do it.
        /// </summary>
        public void GoNext()
        {
            // Any exception is logged and swallowed: no acknowledgement is sent and PreviousState
            // stays as it was.
            try
            {
                if (_connection == null)
                {
                    throw new Exception("Connection is not set for firmware downloading.");
                }

                var connector = _connection.Connector;
                var firmwareVersion = connector.FirmwareVersion;
                var firmwareClass = connector.FirmwareClass;
                var kernel = connector.Kernel;

                // An Error state goes to the connector instead of the log; the switch has no Error
                // case, so nothing else happens.
                if (State != FirmwareDownloadStates.Error)
                {
                    Log.Write("Received the Flash {0} message.", State.ToString());
                }
                else
                {
                    connector.OnFirmwareError();
                }

                switch (State)
                {
                    case FirmwareDownloadStates.Request:
                        // Matches only when the connector has a class value; otherwise the request
                        // goes unacknowledged and PreviousState stays, so a later Attention is
                        // ignored.
                        if (firmwareClass is ushort classId)
                        {
                            _connection.AcknowledgeFlashRequestMessage(_identifier, classId);
                            Log.Write("Acknowledged the Flash Request message with its class ID {0}.", classId.ToString("X"));
                            this.PreviousState = FirmwareDownloadStates.Request;
                        }
                        break;
                    case FirmwareDownloadStates.Attention:
                        // Accepted only right after an acknowledged Request and only for firmware
                        // of the connected device's class.
                        if (PreviousState == FirmwareDownloadStates.Request && NewFirmware != null &&
                            NewFirmware.ClassID == firmwareClass && NewFirmware.Version.HasValue && NewFirmware.ClassID.HasValue)
                        {
                            // A version of 0xFFFF forces the download; otherwise it must be newer,
                            // e.g. against current 0x0102, 0x0103 passes and 0x0101 does not.
                            if (NewFirmware.Version > firmwareVersion || NewFirmware.Version == 0xFFFF)
                            {
                                // Both paths are made full, stripped of a trailing backslash and
                                // compared ignoring case, so only an instance started from its
                                // installation folder updates.
                                if (String.Compare(Path.GetFullPath(Directory.GetCurrentDirectory()).TrimEnd('\\'), Path.GetFullPath(_installationPath).TrimEnd('\\'),
                                            StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    if (kernel.CheckOperationPermission(PermissonType.Update))
                                    {
                                        // 8192 is the block size in bytes offered to the host.
                                        _connection.AcknowledgeFlashAttentionMessage(_identifier, 8192);
                                        Log.Write("Found a new version '{0}' of firmware to download.", NewFirmware.Version.Value.ToString("X"));
                                        Log.Write("Acknowledged the Flash Attention message with block size {0} bytes.", (ushort)8192);

                                        this.PreviousState = FirmwareDownloadStates.Attention;
                                    }
                                    else
                                    {
                                        // When permission is missing, the connector is told once
                                        // that firmware is available and the handler waits for a
                                        // grant; Kernel_OperationPermitted then replays Attention,
                                        // which passes the order check because PreviousState is
                                        // still Request.
                                        if(!_hasSentFirmwareAvailable)
                                        {
                                            connector.OnFirmwareBecomingAvailable(_connection.Protocol); 
                                            kernel.OperationPermitted += Kernel_OperationPermitted;
                                            _hasSentFirmwareAvailable = true;
                                        }

                                        Log.Write("The user does not have permission to perform the update.");
                                        this.State = FirmwareDownloadStates.Error;
                                    }
                                }
                                else
                                {
                                    Log.Write("Update does not continue as the product was started from a non-installation path.");
                                    this.State = FirmwareDownloadStates.Error;
                                }
                            }
                            else
                            {
                                Log.Write("The current firmware does not need update.");
                            }
                        }
                        break;
                    case FirmwareDownloadStates.Erase:
                        if (this.PreviousState == FirmwareDownloadStates.Attention)
                        {
                            Log.Write("Starts preparation for update...");
                            // Resets both CRCs and opens an empty update file before the host
                            // starts sending blocks.
                            this.PrepareUpdate();

                            _connection.AcknowledgeFlashEraseMessage(_identifier);
                            Log.Write("Acknowledged the Flash Erase message.");
                            this.PreviousState = FirmwareDownloadStates.Erase;

                            // The connector gets the total image size, the counterpart of the
                            // per-block counts passed to OnFirmwareBytesRead.
                            connector.OnFirmwareErase(NewFirmware.Size);
                        }
                        break;
                    case FirmwareDownloadStates.Write:
                        if (this.PreviousState == FirmwareDownloadStates.Erase || this.PreviousState == FirmwareDownloadStates.Write)
                        {
                            if (this.PreviousState == FirmwareDownloadStates.Erase)
                            {
                                Log.Write("Starts receiving the firmware data...");
                            }

                            // Folds the raw payload into the CRC that runs across all blocks of
                            // this download.
                            foreach (byte item in this._receivedData)
                            {
                                _wordDataCrc = Crc.CrcCCITT32(_wordDataCrc, item);
                            }

                            // The block must start at or after the stored bytes and end inside the
                            // image. With 16384 bytes stored and Size 65536, Offset 16384 with
                            // 8192 bytes passes, Offset 8192 overlaps and fails, and Offset 61440
                            // ends at 69632 and fails.
                            if (this.Offset < this._fileStream.Length || (long)this.Offset + this._receivedData.Length > NewFirmware.Size)
                            {
                                throw new InvalidDataException(string.Format("Firmware block at offset {0} lies outside the firmware image.", this.Offset));
                            }

                            // Fills any gap between the file end and Offset with 0xFF, e.g. 8192
                            // stored and Offset 16384 gives 8192 padding bytes before the payload.
                            byte[] fData = this.BuildFirmwareData(this._receivedData, (this.Offset - this._fileStream.Length));
                            foreach (byte item in fData)
                            {
                                _fileCrc = Crc.CrcCCITT32(_fileCrc, item);
                            }

                            if (_fileStream != null)
                            {
                                _fileStream.Write(fData, 0, fData.Length);
                                Log.Write("Received and saved {0} bytes of data.", (ushort)8192);
                                _connection.AcknowledgeFlashWriteMessage(_identifier, _wordDataCrc);
                                Log.Write("Acknowledged the Flash Write message with a CRC value of {0}.", _wordDataCrc.ToString("X"));
                                connector.OnFirmwareBytesRead(fData.Length);

                                this.PreviousState = FirmwareDownloadStates.Write;
                            }
                        }
                        break;
                    case FirmwareDownloadStates.Done:
                        if (this.PreviousState == FirmwareDownloadStates.Write)
                        {
                            connector.FirmwareUpdateInProgress = false;

                            // Pads the tail to the full Size with 0xFF, e.g. 60000 stored with
                            // Size 65536 adds 5536 bytes; these are written straight to the stream
                            // and not added to _fileCrc.
                            if (this._fileStream.Length < NewFirmware.Size)
                            {
                                long paddingLength = NewFirmware.Size - this._fileStream.Length;
                                for (long i = 0; i < paddingLength; i++)
                                {
                                    this._fileStream.WriteByte(0xFF);
                                }
                            }
                            Log.Write("Finished saving all the firmware data into the file.");

                            this._fileStream.Close();
                            this._fileStream.Dispose();

                            // On a CRC mismatch the host gets no Done acknowledgement, yet
                            // PreviousState still moves to Done.
                            if (this._fileCrc == this.NewFirmware.CRCValue)
                            {
                                _connection.AcknowledgeFlashDoneMessage(_identifier);
                                Log.Write("Acknowledged the Flash Done message by confirming the file CRC value of {0}.", _fileCrc.ToString("X"));
                            }

                            this.PreviousState = FirmwareDownloadStates.Done;
                            _hasSentFirmwareAvailable = false;
                        }
                        break;
                    case FirmwareDownloadStates.Reset:
                        // Handled whatever the previous state was.
                        connector.FirmwareUpdateSuccess = true;
                        Log.Write("Will close itself and start the update process...");
                        break;
                }
            }
            catch (Exception ex)
            {
                Log.Write("Errors occurred when updating firmware: \r\n{0}", ex.Message);
            }
        }
        #endregion

        #region Private Methods .............................................................

        /// <summary>
        /// Subscribed in the Attention step; an Update grant re-enters GoNext as Attention, and any
        /// other permission is ignored.
        /// </summary>
        private void Kernel_OperationPermitted(object sender, OperationPermittedEventArg e)
        {
            if(e.Permission == PermissonType.Update)
            {
                State = FirmwareDownloadStates.Attention;
                GoNext();
            }
        }

        /// <summary>
        /// Returns the input array itself when offset is zero; otherwise it returns a new array
        /// with offset bytes of 0xFF followed by the data. The Write step's bounds check keeps
        /// offset from being negative.
        /// </summary>
        private byte[] BuildFirmwareData(byte[] receivedData, long offset)
        {
            if (offset == 0)
            {
                return receivedData;
            }

            byte[] bytes = new byte[receivedData.Length + offset];
            for (int i = 0; i < offset; i++)
            {
                bytes[i] = 0xFF;
            }

            Array.Copy(receivedData, 0, bytes, offset, receivedData.Length);

            return bytes;
        }

        /// <summary>
        /// Checks if the application exists which is used for self-updating.
        /// <param name="workingPath">The path where the application exists in.</param>
        /// </summary>
        private bool CheckUpdateApplication(string workingPath)
        {
            // Looks only directly inside workingPath, not in subfolders.
            return File.Exists(Path.Combine(workingPath, "vsmPanel.Update.exe"));
        }

        /// <summary>
        /// Prepares the update folder and opens a fresh file to receive the firmware data.
        /// </summary>
        private void PrepareUpdate()
        {
            // Access rules are set only when the folder is created here; an existing folder is
            // left as it is.
            if (!Directory.Exists(this._productUpdatePath))
            {
                Directory.CreateDirectory(this._productUpdatePath);

                DirectoryInfo directoryInfo = new DirectoryInfo(this._productUpdatePath);
                DirectorySecurity dSecurity = new DirectorySecurity();
                // InheritOnly with container and object inheritance makes the rule apply to files
                // and subfolders created inside, not to the folder itself.
                FileSystemAccessRule fsRule = new FileSystemAccessRule(WindowsIdentity.GetCurrent().User,
                                                                        FileSystemRights.FullControl, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                                                                        PropagationFlags.InheritOnly, AccessControlType.Allow);
                dSecurity.SetAccessRule(fsRule);

                directoryInfo.SetAccessControl(dSecurity);
            }

            // Each download starts its CRCs afresh.
            _wordDataCrc = _fileCrc = 0xFFFFFFFF;

            // A file left from an earlier download is deleted, so Append opens an empty file whose
            // Length starts at 0, as the Write step's offset arithmetic expects.
            var updateFile = Path.Combine(this._productUpdatePath, @"Update.pFL");
            if (File.Exists(updateFile))
            {
                File.Delete(updateFile);
            }

            this._fileStream = new FileStream(updateFile, FileMode.Append, FileAccess.Write);
        }
        #endregion

        #region  Member Variables ...........................................................

        /// <summary>
        /// The static lock object for the singleton creation.
        /// </summary>
        static readonly object s_syncRoot = new object();
        #endregion

    }
}
