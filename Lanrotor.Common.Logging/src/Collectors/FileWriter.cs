/*
 * Appends log text to a file through a background pump. WriteToTarget only encodes each message as
 * UTF-8 and queues it; a task started by the constructor drains the queue every 250 ms and writes
 * batches to a lazily opened FileStream. GetFileStreamOrNull builds the path from the Filename,
 * Directory, rotation and time-stamp settings, trying at most once per five seconds after a
 * failure or close. Close releases the stream and, with LogRotation on, renames the file to a
 * time-stamped archive name, so reaching MaxSize starts a new file. Dispose stops the pump, writes
 * what is still queued and closes the file.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Threading;
using Lanrotor.Common.Types;

namespace Lanrotor.Common.Logging.Collectors
{
    public sealed class FileWriter : Collector, IDisposable
    {
        public const string MaxSizePropertyName = "MaxSize";
        public const string LogTimeStampPropertyName = "LogTimeStamp";
        public const string AppendTimeStampToFilenamePropertyName = "AppendTimeStampToFilename";
        public const string AppendContentPropertyName = "AppendContent";
        public const string FilenamePropertyName = "Filename";
        public const string DirectoryPropertyName = "Directory";
        public const string LogRotationName = "LogRotation";
        private bool _appendTimeStampToFilename;
        private bool _appendToExistingFile;
        private string _directory;
        private readonly Encoding _encoding = Encoding.UTF8;
        private string _filename;
        private long _maxSize;
        /// <summary>
        /// Encoded messages waiting to be written; logging callers fill it, and only the pump and
        /// DrainMessages empty it.
        /// </summary>
        private readonly ConcurrentQueue<byte[]> _messages = new ConcurrentQueue<byte[]>();
        private bool _disposed;
        private bool _logTimeStamp;
        /// <summary>
        /// Current open file, or null; swapped through Atomic helpers because the pump, Close and
        /// Dispose can reach it from different threads.
        /// </summary>
        private FileStream _stream;
        /// <summary>
        /// Not backed by a store property, so it stays false unless the LogRotation setter is used.
        /// </summary>
        private bool _logRotation;
        /// <summary>
        /// Time of the last open attempt or close; GetFileStreamOrNull waits five seconds from it
        /// before trying to open again.
        /// </summary>
        private DateTime _lastAttemptToOpenFile;
        private readonly CancellationTokenSource _cancelSource = new CancellationTokenSource();
        private Task _pump;

        /// <summary>
        /// Defaults are a 1 GiB size limit (1024 * 1024 * 1024 = 1,073,741,824 bytes), time stamps
        /// on, overwrite rather than append, and "Logfile.log" with an empty Directory, which
        /// resolves to the application's base directory.
        /// </summary>
        public FileWriter(string name, IReadOnlySeverityMap map)
            : base(
                name,
                map,
                new Tuple<string, Variant>(MaxSizePropertyName, new Variant(1024L * 1024L * 1024L)),
                new Tuple<string, Variant>(LogTimeStampPropertyName, new Variant(true)),
                new Tuple<string, Variant>(AppendTimeStampToFilenamePropertyName, new Variant(false)),
                new Tuple<string, Variant>(AppendContentPropertyName, new Variant(false)),
                new Tuple<string, Variant>(FilenamePropertyName, new Variant("Logfile.log")),
                new Tuple<string, Variant>(DirectoryPropertyName, new Variant(string.Empty)))
        {
            // Copies the initial property values into fields, which the pump and WriteToTarget
            // read without going through the store.
            _maxSize = this[MaxSizePropertyName].Value.AsInt64();
            _logTimeStamp = this[LogTimeStampPropertyName].Value.AsBool();
            _appendTimeStampToFilename = this[AppendTimeStampToFilenamePropertyName].Value.AsBool();
            _appendToExistingFile = this[AppendContentPropertyName].Value.AsBool();
            _filename = this[FilenamePropertyName].Value.AsString();
            _directory = this[DirectoryPropertyName].Value.AsString();
            _logRotation = false;

            // Starts the pump at once; the file itself is opened only when the first queued
            // message is processed.
            LogMessagePumpAsync();
        }

        /// <summary>
        /// Without Dispose, the finalizer cancels the pump and closes the file, but messages still
        /// queued are not written.
        /// </summary>
        ~FileWriter()
        {
            Dispose(false);
        }

        public long MaxSize
        {
            get
            {
                return this[MaxSizePropertyName].Value.AsInt64();
            }
            set
            {
                this[MaxSizePropertyName].Value = new Variant(value);
            }
        }

        public bool LogTimeStamp
        {
            get
            {
                return this[LogTimeStampPropertyName].Value.AsBool();
            }
            set
            {
                this[LogTimeStampPropertyName].Value = new Variant(value);
            }
        }

        public bool AppendTimeStampToFilename
        {
            get
            {
                return this[AppendTimeStampToFilenamePropertyName].Value.AsBool();
            }
            set
            {
                this[AppendTimeStampToFilenamePropertyName].Value = new Variant(value);
            }
        }

        public bool AppendContent
        {
            get
            {
                return this[AppendContentPropertyName].Value.AsBool();
            }
            set
            {
                this[AppendContentPropertyName].Value = new Variant(value);
            }
        }

        public string Filename
        {
            get
            {
                return this[FilenamePropertyName].Value.AsString();
            }
            set
            {
                this[FilenamePropertyName].Value = new Variant(value);
            }
        }

        public string Directory
        {
            get
            {
                return this[DirectoryPropertyName].Value.AsString();
            }
            set
            {
                this[DirectoryPropertyName].Value = new Variant(value);
            }
        }

        /// <summary>
        /// A change takes effect at the next Close and the next open of the file.
        /// </summary>
        public bool LogRotation
        {
            get
            {
                return _logRotation;
            }
            set
            {
                _logRotation = value;
            }
        }

        protected override void WriteToTarget(Severity severity, string message)
        {
            // The stamp uses local time on a 12-hour clock with an AM/PM marker; no newline is
            // added, so each message must end with its own.
            if (_logTimeStamp)
            {
                message = string.Format(
                    "[{0}] {1}",
                    DateTime.Now.ToString("yyyy-MM-dd - hh:mm:ss.fff tt", CultureInfo.InvariantCulture),
                    message);
            }

            _messages.Enqueue(_encoding.GetBytes(message));
            // Above 262,144 queued messages (256 * 1024) the whole backlog is dropped, which
            // bounds memory while the file cannot be opened or written.
            if (_messages.Count > 256 * 1024)
            {
                _messages.Clear();
            }
        }

        protected override void OnCustomPropertyChanged(Property<Variant> property)
        {
            base.OnCustomPropertyChanged(property);

            var name = property.Name;
            if (name == AppendContentPropertyName)
            {
                _appendToExistingFile = property.Value.AsBool();
            }
            else if (name == AppendTimeStampToFilenamePropertyName)
            {
                _appendTimeStampToFilename = property.Value.AsBool();
            }
            else if (name == DirectoryPropertyName)
            {
                _directory = property.Value.AsString();
                // A null directory is replaced by an empty one, meaning the application's base
                // directory, and written back to the property.
                if (_directory == null)
                {
                    _directory = string.Empty;
                    property.Value = new Variant(_directory);
                    return;
                }
            }
            else if (name == FilenamePropertyName)
            {
                _filename = property.Value.AsString();
                // A null or empty name falls back to a default file name, which is written back to
                // the property.
                if (_filename.IsNullOrEmpty())
                {
                    _filename = "LogFile.log";
                    property.Value = new Variant(_filename);
                    return;
                }
            }
            else if (name == LogTimeStampPropertyName)
            {
                _logTimeStamp = property.Value.AsBool();
            }
            else if (name == MaxSizePropertyName)
            {
                // Negative sizes become 0, and 0 turns off the size check in the pump.
                _maxSize = Math.Max(0L, property.Value.AsInt64());
            }
        }

        private void LogMessagePumpAsync()
        {
            // The token cancels both the Task.Run start and the delay between passes.
            var token = _cancelSource.Token;

            _pump = Task.Run(
                async () =>
                {
                    while (!_cancelSource.IsCancellationRequested)
                    {
                        if (!_messages.IsEmpty)
                        {
                            // Null while the file cannot be opened or the five-second wait is
                            // running; the queue is kept and tried again after the delay.
                            var stream = GetFileStreamOrNull();
                            if (stream != null)
                            {
                                try
                                {
                                    // Takes at most 1024 messages per pass and pre-sizes the
                                    // buffer at 64 bytes each; with 3000 queued, the first pass
                                    // takes 1024 and the rest follow in later passes.
                                    var cloudPoint = Math.Min(_messages.Count, 1024);
                                    using (var memory = new MemoryStream(cloudPoint * 64))
                                    {
                                        while (cloudPoint > 0)
                                        {
                                            byte[] result;
                                            if (!_messages.TryDequeue(out result))
                                            {
                                                break;
                                            }

                                            await memory.WriteAsync(result, 0, result.Length).ConfigureAwait(false);
                                            --cloudPoint;
                                        }

                                        memory.Seek(0L, SeekOrigin.Begin);
                                        // Copies the whole batch in one call, with the buffer size
                                        // equal to the batch length and at least 1 so an empty
                                        // batch still passes a valid size.
                                        await memory.CopyToAsync(stream, Math.Max(1, (int)memory.Length)).ConfigureAwait(false);
                                    }

                                    await stream.FlushAsync().ConfigureAwait(false);

                                    var length = stream.Length;
                                    // After the close, the next open (five seconds later at the
                                    // earliest) truncates the file with FileMode.Create unless
                                    // AppendContent is set, and with rotation the old file has
                                    // already been archived.
                                    if (_maxSize > 0L && length >= _maxSize)
                                    {
                                        Close();
                                    }

                                    // Skips the delay after a successful batch so a backlog drains
                                    // without waiting 250 ms between batches.
                                    continue;
                                }
                                catch (ObjectDisposedException)
                                {
                                    // The stream was already disposed elsewhere, for example by
                                    // Close; only the stale reference is cleared, without
                                    // archiving or changing the retry time.
                                    Atomic.InterlockedGetAndSet(ref _stream, null);
                                }
                                catch (NotSupportedException)
                                {
                                    Close();
                                }
                                catch (IOException)
                                {
                                    Close();
                                }
                                catch (Exception)
                                {
                                    // Any other failure closes the stream the same way, which also
                                    // starts the five-second wait before reopening.
                                    Close();
                                }
                            }
                        }

                        // On cancellation this delay throws, ending the pump task as canceled;
                        // Dispose absorbs that as the AggregateException from Wait.
                        await Task.Delay(250, token).ConfigureAwait(false);
                    }
                },
                token);
        }


        /// <summary>
        /// The _disposed flag makes the cancel, wait and drain run once; Close still runs on every
        /// call.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _disposed = true;
                _cancelSource.Cancel();
                if (disposing)
                {
                    try
                    {
                        if (_pump != null)
                        {
                            // Waits for the pump to stop before draining, so the two never dequeue
                            // at the same time.
                            _pump.Wait();
                        }
                    }
                    catch (AggregateException) { }
                    // Only an explicit Dispose writes the queued messages; the finalizer path
                    // skips this step.
                    DrainMessages();
                }
            }
            Close();
        }

        /// <summary>
        /// Writes every remaining message synchronously, with no batch limit; if the file cannot be
        /// opened the messages stay queued, and a write error silently ends the drain.
        /// </summary>
        private void DrainMessages()
        {
            var stream = GetFileStreamOrNull();
            if (stream == null)
            {
                return;
            }

            try
            {
                byte[] result;
                while (_messages.TryDequeue(out result))
                {
                    stream.Write(result, 0, result.Length);
                }
            }
            catch { }
        }

        private void Close()
        {
            var utcNow = DateTime.UtcNow;
            // Taking the stream out atomically lets only one caller flush, dispose and archive a
            // given stream.
            var stream = Atomic.InterlockedGetAndSet(ref _stream, null);
            // Stamping the time here makes the next open wait five seconds, even after a normal
            // size-limit close.
            _lastAttemptToOpenFile = utcNow;
            if (stream != null)
            {
                try
                {
                    stream.Flush();
                }
                catch { }
                try
                {
                    stream.Dispose();
                }
                catch { }

                try
                {
                    if (_logRotation)
                    {
                        // Archiving comes after disposal, so this writer's handle no longer holds
                        // the file when it is moved.
                        ArchiveFile(stream.Name);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// A missing source is left alone; an exception from File.Move reaches the caller, and both
        /// callers catch it.
        /// </summary>
        private void ArchiveFile(string sourceFileName)
        {
            var fileInfo = new FileInfo(sourceFileName);
            if (!fileInfo.Exists)
            {
                return;
            }

            // For example, "Logfile.log" becomes "Logfile @ yyyy-MM-dd HH-mm-ss.log" in local
            // time. A second archive within the same second finds the name taken, and File.Move
            // throws.
            var destFile = Path.Combine(
                fileInfo.DirectoryName,
                fileInfo.Name.Substring(0, fileInfo.Name.Length - fileInfo.Extension.Length) +
                " @ " +
                DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") +
                fileInfo.Extension);

            File.Move(sourceFileName, destFile);
        }

        private FileStream GetFileStreamOrNull()
        {
            // Returns the open stream when there is one; otherwise it tries to open the file,
            // subject to the five-second wait.
            var fileStream = Atomic.InterlockedGet(ref _stream);
            if (fileStream == null)
            {
                var directory = _directory;
                var filename = Path.GetFileNameWithoutExtension(_filename);
                var extension = Path.GetExtension(_filename);
                var utcNow = DateTime.UtcNow;
                if (!_lastAttemptToOpenFile.Expired(utcNow, TimeSpan.FromSeconds(5.0)))
                {
                    return null;
                }
                _lastAttemptToOpenFile = utcNow;

                // A name without an extension gets ".log", so "app" becomes "app.log".
                if (extension.IsNullOrEmpty())
                {
                    extension = ".log";
                }

                // Rotation keeps a fixed name so every archive is renamed from the same file; the
                // time-stamped name applies only without rotation.
                if (_logRotation)
                {
                    filename += extension;
                }
                else if (_appendTimeStampToFilename)
                {
                    // For example "Logfile.log" becomes "Logfile yyyy-MM-dd HH-mm-ss.log" in local
                    // time, so each reopen gets a new file name.
                    filename = filename + " " + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + extension;
                }
                else
                {
                    filename += extension;
                }

                // A directory that does not exist as given, including the empty string, is taken
                // relative to the application's base directory; nothing is created, so if it is
                // still missing File.Open fails and the method returns null.
                if (!System.IO.Directory.Exists(directory))
                {
                    var baseDirectory = AppContext.BaseDirectory;
                    if (directory.IsNullOrEmpty())
                    {
                        directory = Path.GetDirectoryName(baseDirectory);
                    }
                    else
                    {
                        directory = Path.Combine(Path.GetDirectoryName(baseDirectory), directory);
                    }
                }

                var path = Path.Combine(directory, filename);
                try
                {
                    // With rotation and overwrite mode, an existing file is archived first so
                    // FileMode.Create does not erase its content.
                    if (_logRotation && !_appendToExistingFile && File.Exists(path))
                    {
                        ArchiveFile(path);
                    }
                }
                catch { }

                try
                {
                    // Append continues an existing file while Create truncates or creates it;
                    // FileShare.Read lets others read the log while it is being written.
                    var mode = (_appendToExistingFile
                        ? FileMode.Append
                        : FileMode.Create);
                    fileStream = File.Open(
                        path,
                        mode,
                        FileAccess.Write,
                        FileShare.Read);

                    // Exchange the value.
                    if (Atomic.InterlockedGetAndSetIfEqual(ref _stream, null, fileStream) != null)
                    {
                        // A non-null result means _stream was already set by another thread, so
                        // the stream opened here is disposed.
                        fileStream.Dispose();
                    }
                }
                catch (ArgumentException) { /* Specified path is a zero-length. */ }
                catch (PathTooLongException) { /* Path and/or filename are too long. */ }
                catch (DirectoryNotFoundException) { /* Directory not found. */ }
                catch (IOException) { /* Unable to open or access the file. */ }
                catch (UnauthorizedAccessException) { /* Missing permissions. */ }
                catch (NotSupportedException) { /* File path is in an invalid format. */ }
            }

            return fileStream;
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
