using System;
using System.IO;
using vsmPanel.Lib.Security;

namespace vsmPanel.Lib.S101
{
    /// <summary>
    /// Implements S101 framing and deframing rules.
    /// </summary>
    public class S101_Framing:IDisposable
    {
        /// <summary>
        /// The S101 "Beginning Of Frame" byte.
        /// </summary>
        private const byte S101_BOF = 0xFE;
        /// <summary>
        /// The S101 "End Of Frame" byte.
        /// </summary>
        private const byte S101_EOF = 0xFF;
        /// <summary>
        /// The S101 "Control Escape" byte.
        /// </summary>
        private const byte S101_CE = 0xFD;
        /// <summary>
        /// The S101 "Synchronize" byte.
        /// </summary>
        private const byte S101_SYN = 0xFC;
        /// <summary>
        /// The S101 "Enquire" byte.
        /// </summary>
        private const byte S101_ENQ = 0xFB;
        /// <summary>
        /// The S101 "Acknowledge" byte.
        /// </summary>
        private const byte S101_ACK = 0xFA;
        /// <summary>
        /// The S101 "Not Acknowledged" byte.
        /// </summary>
        private const byte S101_NAK = 0xF9;
        /// <summary>
        /// The S101 "Pad Bytes" byte.
        /// </summary>
        private const byte S101_PadBytes = 0x02;
        /// <summary>
        /// The S101 "Clients" byte.
        /// </summary>
        private const byte S101_Clients = 0xF0;
        /// <summary>
        /// The S101 "Invalid" byte.
        /// </summary>
        private const byte S101_Invalid = 0xF8;

        /// <summary>
        /// Array of bytes representing the EOF character
        /// </summary>
        private static readonly byte[] ArrayEOF = { S101_EOF, S101_EOF, S101_EOF };

        /// <summary>
        /// Array of bytes representing the BOF character
        /// </summary>
        private static readonly byte[] ArrayBOF = { S101_BOF };

        protected MemoryStream m_oRxStream = new MemoryStream();

        /// <summary>
        /// Set to true if the last character deframed was the S101_CE character.
        /// The next character received will then be the escaped character.
        /// </summary>
        protected bool m_bDataLinkEscape;
        /// <summary>
        /// Counter of the amount of bytes received in the current frame.
        /// </summary>
        protected int m_nRxMessage;
        /// <summary>
        /// Continously calculated CRC16 of the current deframed message.
        /// </summary>
        protected ushort m_wCrc;

        /// <summary>
        /// How many out-of-frame data bytes received since last valid S101 frame.
        /// </summary>
        private int m_nOutOfFrameBytes;

        /// <summary>
        /// This event is raised when a valid, complete S101 packet
        /// has been received.
        /// </summary>
        public event EventHandler<MessageReceivedArgs> MessageReceived;

        /// <summary>
        /// Raises the MessageReceived event for this S101_Framing instance.
        /// </summary>
        /// <param name="oArgs">A valid EventArgs instance</param>
        protected virtual void OnMessageReceived(MessageReceivedArgs oArgs)
        {
            // With no subscribers the event field is null, so raising it unguarded would throw.
            if (MessageReceived != null)
            {
                MessageReceived(this, oArgs);
            }
        }

        /// <summary>
        /// Receives and processes a single byte.
        /// </summary>
        /// <param name="Byte">The byte to process</param>
        /// <param name="framingErrorCallback">Callback if S101 framing error occurs;
        /// may be NULL</param>
        public virtual void ReceiveByte(byte Byte, VoidDelegate1<string> framingErrorCallback)
        {
            // Wait for BOF
            if (0 == m_nRxMessage)
            {
                // A BOF while waiting starts a frame: the stream restarts with the BOF byte, the
                // count becomes 1 and any pending escape is dropped.
                if (0xfe == Byte)
                {
                    m_oRxStream.SetLength(0);
                    m_oRxStream.Write(ArrayBOF, 0, ArrayBOF.Length);
                    m_nRxMessage = 1;
                    m_bDataLinkEscape = false;
                    // The running CRC starts at 0xFFFF, the same initial value WriteMessage uses
                    // when computing the trailing CRC.
                    m_wCrc = 0xffff;

                    // BOF is valid, report any previously received
                    // out-of-frame data bytes.
                    if ((m_nOutOfFrameBytes > 0) && (framingErrorCallback != null))
                    {
                        framingErrorCallback("S101: " + m_nOutOfFrameBytes.ToString() + " out of frame data bytes!");
                    }
                    // Cleared only here, so the count covers every byte discarded since the last
                    // BOF, including bytes after an aborted frame.
                    m_nOutOfFrameBytes = 0;
                }
                else
                {
                    // discard, out of frame data!
                    m_nOutOfFrameBytes++;
                }
            }
            else
            {
                // A BOF inside a frame abandons the partial frame and restarts reception, exactly
                // like the BOF branch above.
                if (0xfe == Byte)
                {
                    if (framingErrorCallback != null)
                    {
                        framingErrorCallback("S101: BOF in frame!");
                    }
                    m_oRxStream.SetLength(0);
                    m_oRxStream.Write(ArrayBOF, 0, ArrayBOF.Length);
                    m_nRxMessage = 1;
                    m_bDataLinkEscape = false;
                    m_wCrc = 0xffff;
                    // BOF is valid, report any previously received
                    // out-of-frame data bytes.
                    if ((m_nOutOfFrameBytes > 0) && (framingErrorCallback != null))
                    {
                        framingErrorCallback("S101: " + m_nOutOfFrameBytes.ToString() + " out of frame data bytes!");
                    }
                    m_nOutOfFrameBytes = 0;
                }
                else if (0xff == Byte)
                {
                    // At end of frame, put EOF character into the frame
                    m_oRxStream.Write(ArrayEOF, 0, ArrayEOF.Length);
                    // The count is 1 for the BOF plus one per decoded byte, including the two CRC
                    // bytes, so 4 or more means at least one payload byte. Shorter frames are
                    // discarded.
                    if (m_nRxMessage >= 4)
                    {
                        // Check CRC

                        if (0xf0b8 == m_wCrc)
                        {
                            // CRC is valid
                            OnMessageReceived(new MessageReceivedArgs(m_nRxMessage - 3, m_oRxStream.ToArray()));
                        }
                        else
                        {
                            // Fatal error - invalid CRC
                            if (framingErrorCallback != null)
                            {
                                framingErrorCallback("S101: CRC error!");
                            }
                        }
                    }
                    else if (0 == m_nRxMessage)
                    {
                        // EOF unexpected
                        if (framingErrorCallback != null)
                        {
                            framingErrorCallback("S101: EOF out of frame!");
                        }
                    }

                    // Leave at end of frame
                    m_oRxStream.SetLength(0);
                    // Back to waiting for BOF. The escape flag is left as it is but is cleared by
                    // the next BOF.
                    m_nRxMessage = 0;
                }
                else if (0xfd == Byte)
                {
                    // Data Link Escape character
                    m_bDataLinkEscape = true;
                }
                else
                {
                    // Check for framing error
                    if (Byte >= 0xf8)
                    {
                        // Fatal error, - invalid S101 character
                        if (framingErrorCallback != null)
                        {
                            framingErrorCallback("S101: Invalid character received!");
                        }
                        m_oRxStream.SetLength(0);
                        // The partial frame is dropped and bytes up to the next BOF are counted as
                        // out-of-frame data.
                        m_nRxMessage = 0;
                    }
                    else
                    {
                        // data
                        if (m_bDataLinkEscape)
                        {
                            // If we get the S101_CE character we need to XOR the next character
                            m_bDataLinkEscape = false;
                            // Toggle bit 5 using XOR:
                            Byte = (byte) (Byte ^ 0x20);
                        }
                        // Write raw byte to stream
                        m_oRxStream.WriteByte(Byte);
                        m_nRxMessage++;

                        // Calculate running CRC
                        m_wCrc = Crc.CrcCCITT16(m_wCrc, Byte);
                    }
                }
            }
        }

        /// <summary>
        /// Receives and processes a single byte.
        /// </summary>
        /// <param name="Byte">The byte to process</param>
        public void ReceiveByte(byte Byte)
        {
            ReceiveByte(Byte, null);
        }
        
        /// <summary>
        /// Writes the given message into a S101 frame stream (array)
        /// </summary>
        /// <param name="aMessage">The byte array containing the message</param>
        /// <param name="nLength">The length of aMessage</param>
        /// <param name="nNewLength">The length of the returned byte array</param>
        /// <returns>The S101 frame encapsulating the given message</returns>
        public byte[] WriteMessage(byte[] aMessage, int nLength, out int nNewLength)
        {
            byte Byte = 0;
            int i = 0;
            
            // Allocate enough space for the full frame, assuming all input bytes needs escaping, plus 6 bytes for BOF, EOF and escaped crc
            byte[] aWriteBack = new byte[nLength * 2 + 6];

            // BOF
            aWriteBack[i++] = 0xfe;

            // Store ~CRC from initial value and including payload
            ushort wCRC = (ushort)~Crc.CrcCCITT16(0xffff, aMessage, 0, nLength);

            // Quote each character and write to stream
            for (int j = 0; j < nLength + 2; j++)
            {
                // Two extra iterations emit the CRC, low byte first, through the same escaping as
                // the payload.
                if (j == nLength)
                {
                    // First byte of CRC
                    Byte = (byte) (wCRC & 0xff);
                }
                else if (j == nLength + 1)
                {
                    // Second byte of CRC
                    Byte = (byte)((wCRC >> 8) & 0xff);
                }
                else
                {
                    // Normal payload byte
                    Byte = aMessage[j];
                }

                // Perform DLE XOR if needed
                if (Byte >= 0xf8)
                {
                    // Write DLE character
                    aWriteBack[i++] = 0xfd;

                    // Invert bit 5
                    Byte = (byte) (Byte ^ 0x20);
                }

                // Write byte
                aWriteBack[i++] = Byte;
            }

            // EOF
            aWriteBack[i++] = 0xff;

            // The buffer is sized for the worst case, so callers must use nNewLength rather than
            // the array length.
            nNewLength = i;

            return aWriteBack;
        }

        /// <summary>
        /// Resets state of S101_Framing instance.
        /// </summary>
        public void Dispose()
        {
            m_nRxMessage = 0;
            if (m_oRxStream != null)
            {
                try
                {
                    m_oRxStream.Close();
                }
                catch (ObjectDisposedException)
                {
                    // Already closed
                }
                // Nulling the field makes a second Dispose skip the close.
                m_oRxStream = null;
            }
            m_wCrc = 0;
            m_bDataLinkEscape = false;
        }

        /// <summary>
        /// The MessageReceived event arguments
        /// </summary>
        public class MessageReceivedArgs:EventArgs
        {
            /// <summary>
            /// The length of the received message in bytes.
            /// </summary>
            public readonly int Length;
            /// <summary>
            /// The message data bytes (array is
            /// likely to be longer than length, the array.Length
            /// member can not be used to determine the length).
            /// </summary>
            public readonly byte[] Data;

            /// <summary>
            /// Creates a MessageReceivedArgs instance.
            /// </summary>
            /// <param name="nLength">The length of the received message
            /// in bytes.</param>
            /// <param name="aData">The message data bytes</param>
            public MessageReceivedArgs(int nLength, byte[] aData)
            {
                Length = nLength;
                Data = aData;
            }
        }
    }
}
