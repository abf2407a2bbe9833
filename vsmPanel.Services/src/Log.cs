/*
 * Writes timestamped log entries to numbered text files on a background thread. Write queues a
 * LogMessage under _logSync; the thread started by Create wakes every 100 ms and, once the queue
 * holds at least WriteOutThreshold entries, renders them all and starts one asynchronous write.
 * The write callback counts bytes and moves to the next numbered file when the size limit is
 * reached. Create must run before Write for anything to be kept, and Release signals the thread,
 * which flushes what is left before exiting, then closes the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;

namespace vsmPanel.Services
{
    public class Log : IDisposable
    {
        /// <summary>
        /// Size in bytes at which the callback moves to a new file; it is checked after each write,
        /// so a file can exceed it by up to one batch.
        /// </summary>
        public const int MaxFileSize = 256000;
        public const string BaseFileName = "Log_";
        private static Log s_instance;
        private static readonly object s_sync = new object();
        private readonly Queue<LogMessage> _messageQueue = new Queue<LogMessage>();
        private readonly object _logSync = new Object();
        private readonly Thread _thread;
        private readonly ManualResetEvent _stopEvent = new ManualResetEvent(false);
        /// <summary>
        /// Starts signaled so that closing before any write does not wait.
        /// </summary>
        private readonly ManualResetEvent _writeOutDoneEvent = new ManualResetEvent(true);
        private Stream _outStream;
        private string _filePath;
        /// <summary>
        /// Bytes in the current file, including what it already held when opened for appending.
        /// </summary>
        private int _currentLogFileLength;


        #region ErrorArgs

        public class ErrorArgs : EventArgs
        {
            public ErrorArgs(Exception oException)
            {
                Exception = oException;
            }

            public Exception Exception
            {
                get;
            }
        }

        #endregion

        /// <summary>
        /// Raised on the thread that hit the failure: the caller of Create, the writer thread, or
        /// the asynchronous write callback.
        /// </summary>
        public event EventHandler<ErrorArgs> Error;


        protected virtual void OnError(ErrorArgs oArgs)
        {
            if (Error != null)
            {
                Error(this, oArgs);
            }
        }

        #region AsyncStreamState

        private class AsyncStreamState
        {
            public Stream Stream
            {
                get;
                private set;
            }

            public byte[] Data
            {
                get;
                private set;
            }

            public AsyncStreamState(Stream stream, byte[] data)
            {
                Stream = stream;
                Data = data;
            }
        }

        #endregion

        #region LogMessage

        private class LogMessage
        {
            private string _format;
            private DateTime _time;
            private object[] _parameters;

            public LogMessage(string format, object[] parameters)
            {
                _format = format;
                _parameters = parameters;
                // Taken when Write is called, so the entry shows the call time, not the time its
                // batch was written.
                _time = DateTime.Now;
            }

            public string Render()
            {
                StringBuilder sb = new StringBuilder();
                XmlTextWriter xw = new XmlTextWriter(new StringWriter(sb));
                xw.WriteStartElement("Entry");
                xw.WriteStartAttribute("At");
                // Local time in the current culture's default format, then three-digit
                // milliseconds, e.g. 7 ms gives ":007".
                xw.WriteString(_time.ToString() + ":" + _time.Millisecond.ToString("000"));
                xw.WriteEndAttribute();
                string text;
                try
                {
                    // A format whose placeholders do not match the parameters is logged as its raw
                    // text instead of throwing.
                    text = string.Format(_format, _parameters);
                }
                catch (FormatException)
                {
                    text = _format;
                }

                // The writer escapes the text, so markup characters in a message cannot break the
                // Entry element.
                xw.WriteString(text);
                xw.WriteEndElement();
                // Each entry is a standalone Entry element on its own line; the file is a sequence
                // of them with no enclosing root element.
                xw.WriteWhitespace(Environment.NewLine);
                xw.Close();
                return sb.ToString();
            }
        }

        #endregion

        private Log()
        {
            // Created here but started only by a successful InternalCreate; a Thread can be
            // started just once.
            _thread = new Thread(Run) {Priority = ThreadPriority.Lowest};
        }


        public static Log Instance
        {
            get
            {
                // Checked again inside the lock so concurrent first calls still create only one
                // Log.
                if (s_instance == null)
                {
                    lock (s_sync)
                    {
                        if (s_instance == null)
                        {
                            s_instance = new Log();
                        }
                    }
                }

                return s_instance;
            }
        }


        protected string BaseDir
        {
            get;
            private set;
        }


        protected int WriteOutThreshold
        {
            get;
            private set;
        }


        public static void Create(string logPath,
            int writeOutThreshold)
        {
            Instance.InternalCreate(logPath, writeOutThreshold);
        }


        public static void Create(string logPath)
        {
            // Default threshold: messages are written in batches of at least eight.
            Create(logPath, 8);
        }


        public static void Write(string format, params Object[] parameters)
        {
            Instance.InternalWrite(format, parameters);
        }


        public static void Release()
        {
            if (s_instance != null)
            {
                s_instance.Dispose();
            }
        }


        private void InternalCreate(
            string logPath,
            int writeOutThreshold)
        {
            // Matching single or double quotes around the whole path are removed, so a path given
            // as "C:\Logs" with its quotes becomes C:\Logs. logPath must not be empty.
            if (((logPath[0] == '"') && (logPath[logPath.Length - 1] == '"')) ||
                ((logPath[0] == '\'') && (logPath[logPath.Length - 1] == '\'')))
            {
                logPath = logPath.Substring(1, logPath.Length - 2);
            }

            try
            {
                BaseDir = Path.GetFullPath(logPath);
            }
            catch (ArgumentException e)
            {
                // With no usable directory the thread never starts, and InternalWrite then drops
                // every message.
                OnError(new ErrorArgs(e));
                return;
            }

            WriteOutThreshold = writeOutThreshold;

            if (BaseDir[BaseDir.Length - 1] != Path.DirectorySeparatorChar)
            {
                BaseDir += Path.DirectorySeparatorChar;
            }

            // Continues the highest-numbered existing file instead of starting a new one.
            _filePath = GetLogFileName(false);
            try
            {
                OpenLogFile(_filePath);
                _thread.Start();
            }
            catch (Exception e)
            {
                if (_outStream != null)
                {
                    _outStream.Close();
                    _outStream = null;
                }

                OnError(new ErrorArgs(e));
            }
        }


        private void InternalWrite(
            string format,
            params Object[] parameters)
        {
            // Messages are accepted only while the writer thread runs; before a successful Create
            // or after Dispose they are discarded.
            if ((_thread != null) && _thread.IsAlive)
            {
                lock (_logSync)
                {
                    _messageQueue.Enqueue(new LogMessage(format, parameters));
                }
            }
        }


        private void Run()
        {
            StringBuilder sb = new StringBuilder();

            // 2 means running; once the stop event is seen it drops to 1 for one final pass that
            // writes any queued message regardless of the threshold, then to 0, which ends the
            // loop.
            int iLoopCount = 2;
            while (iLoopCount > 0)
            {
                sb.Length = 0;
                lock (_logSync)
                {
                    // While running, fewer queued messages than the threshold stay in memory until
                    // more arrive or the thread is stopped.
                    if ((_messageQueue.Count >= WriteOutThreshold) ||
                        ((iLoopCount < 2) && (_messageQueue.Count > 0)))
                    {
                        while (_messageQueue.Count > 0)
                        {
                            LogMessage oMessage = _messageQueue.Dequeue();
                            sb.Append(oMessage.Render());
                        }
                    }
                }

                if (sb.Length > 0)
                {
                    string sBuffer = sb.ToString();
                    AsyncStreamState oStreamState = new AsyncStreamState(_outStream,
                        Encoding.Default.GetBytes(sBuffer));

                    try
                    {
                        // Reset before the write starts so that CloseLogFile, which waits on this
                        // event, holds off closing while the write is pending.
                        _writeOutDoneEvent.Reset();
                        _outStream.BeginWrite(oStreamState.Data, 0, oStreamState.Data.Length,
                            Callback_WriteOutDone,
                            oStreamState);
                    }
                    catch (Exception e)
                    {
                        OnError(new ErrorArgs(e));
                    }
                }

                if (iLoopCount == 2)
                {
                    // The 100 ms wait sets how often the queue is checked; a signaled stop event
                    // moves the loop to its final pass.
                    if (_stopEvent.WaitOne(100, false))
                    {
                        iLoopCount--;
                    }
                }
                else
                {
                    iLoopCount--;
                }
            }
        }


        private void Callback_WriteOutDone(IAsyncResult oResult)
        {
            AsyncStreamState oStreamState = (AsyncStreamState) oResult.AsyncState;
            Stream stream = oStreamState.Stream;
            try
            {
                stream.EndWrite(oResult);
                stream.Flush();
                // Signaled before the size check so the CloseLogFile call below does not wait on
                // the write that just finished.
                _writeOutDoneEvent.Set();

                _currentLogFileLength += oStreamState.Data.Length;
                // E.g. a file at 255,900 bytes plus a 200-byte batch reaches 256,100, so that file
                // is closed and the next number is opened.
                if (_currentLogFileLength >= MaxFileSize)
                {
                    CloseLogFile();
                    // true asks for the first unused number, one past the file just closed.
                    OpenLogFile(GetLogFileName(true));
                }
            }
            catch (Exception e)
            {
                OnError(new ErrorArgs(e));
            }
        }


        private void OpenLogFile(string sFile)
        {
            _filePath = sFile;
            // Append keeps earlier content when an existing file is reopened; FileShare.Read lets
            // other programs read it meanwhile.
            _outStream = new FileStream(_filePath, FileMode.Append, FileAccess.Write, FileShare.Read);
            _currentLogFileLength = (int) _outStream.Length;
            _filePath = sFile;
        }


        private void CloseLogFile()
        {
            if (_outStream != null)
            {
                // Waits at most one second for a pending write to finish, then closes either way.
                _writeOutDoneEvent.WaitOne(1000, false);
                _outStream.Close();
            }
        }


        /// <summary>
        /// Scans Log_1.txt, Log_2.txt and so on up to the first missing number. With Log_1 and
        /// Log_2 present, next=false gives Log_2.txt and next=true gives Log_3.txt; with none
        /// present, both give Log_1.txt.
        /// </summary>
        private string GetLogFileName(bool next)
        {
            // Find the current log number
            int iLogNumber = 1;
            string sFile;
            string sCurrent = null;

            do
            {
                sFile = BaseDir + BaseFileName + iLogNumber + ".txt";
                if (File.Exists(sFile) == false)
                {
                    break;
                }

                iLogNumber++;
                sCurrent = sFile;
            } while (true);

            if ((sCurrent == null) || next)
            {
                return sFile;
            }

            return sCurrent;
        }

        #region IDisposable Members

        public void Dispose()
        {
            // kill thread
            if ((_thread != null) && _thread.IsAlive)
            {
                _stopEvent.Set();
                // Allows up to 2.5 seconds for the final flush pass; the stop event is reset
                // afterwards.
                _thread.Join(2500);
                _stopEvent.Reset();
            }

            // close out file and stream
            CloseLogFile();
        }

        #endregion
    }
}
