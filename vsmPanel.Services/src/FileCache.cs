/*
 * Keeps copies of files and resource blobs in one directory on disk, indexed in memory by name and
 * last-modified time. A static instance is set up by Initialize; Get, Add, Purge and BaseDir
 * require it and forward to the Internal methods, which take _sync so that an index lookup and the
 * matching file access happen together. CacheFile and CacheResource build on Get and Add: a hit
 * opens the cached copy, and a miss writes a new copy and returns a stream over the data. The
 * class and its entries are ISerializable, carrying the index but not the base directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using vsmPanel.Lib;
using vsmPanel.Lib.Collections.Extensions;
using Lanrotor.Common.Validation;

namespace vsmPanel.Services
{
    [Serializable]
    public class FileCache : ISerializable
    {
        /// <summary>
        /// Index record of a cached file's name and the modification time it was cached with; a
        /// lookup hits only when the time matches exactly.
        /// </summary>
        [Serializable]
        public class FileCacheEntry : ISerializable
        {
            public string FileName
            {
                get;
                private set;
            }

            public DateTime Modified
            {
                get;
                private set;
            }

            public FileCacheEntry(
                string sFileName,
                DateTime dtModified)
            {
                FileName = sFileName;
                Modified = dtModified;
            }

            protected FileCacheEntry(
                SerializationInfo info,
                StreamingContext context)
            {
                // The version is read, so data without it fails to load, but its value is not
                // checked.
                info.GetByte("Version");
                Modified = info.GetDateTime("Modified");
                FileName = info.GetString("FileName");
            }

            public void GetObjectData(
                SerializationInfo info,
                StreamingContext context)
            {
                const byte _version = 1;
                info.AddValue("Version", _version);
                info.AddValue("Modified", Modified);
                info.AddValue("FileName", FileName);
            }
        }

        static FileCache _instance;
        public const string IndexFileName = "Index.dat";
        /// <summary>
        /// Keyed by bare file name; each copy lives at _baseDir plus a backslash plus that name.
        /// </summary>
        readonly Dictionary<string, FileCacheEntry> _entries = new Dictionary<string, FileCacheEntry>();
        string _baseDir;
        readonly object _sync = new object();

        FileCache()
        {
        }

        /// <summary>
        /// Only the first call creates the instance and sets the directory; later calls keep the
        /// first directory and just purge entries whose files are gone.
        /// </summary>
        public static void Initialize(string baseDir)
        {
            if (_instance != null)
            {
                _instance.InternalPurge();
            }
            else
            {
                _instance = new FileCache {_baseDir = baseDir};
            }
        }

        public static void Initialize()
        {
            var sFolder = Tools.TempPath;
            try
            {
                if (!Directory.Exists(sFolder))
                {
                    Directory.CreateDirectory(sFolder);
                }
            }
            catch (Exception e)
            {
                // An instance with no base directory replaces any previous one, so _instance is
                // not null when the exception leaves.
                _instance = new FileCache();
                throw new Exception("Failed to access/create FileCache directory!", e);
            }

            Initialize(sFolder);
        }

        public static string BaseDir
        {
            get
            {
                Contract.IsTrue<InvalidOperationException>(_instance != null,
                  () => new InvalidOperationException("FileCache not created before call to BaseDir"));
                return _instance._baseDir;
            }
        }

        public static Stream Get(string fileName,
            DateTime modified)
        {
            Contract.IsTrue<InvalidOperationException>(_instance != null,
                () => new InvalidOperationException("FileCache not created before call to Get"));
            return _instance.InternalGet(fileName, modified);
        }

        public static Stream Add(string fileName,
            DateTime modified,
            Stream dataStream)
        {
            Contract.IsTrue<InvalidOperationException>(_instance != null,
                () => new InvalidOperationException("FileCache not created before call to Add"));
            return _instance.InternalAdd(fileName, modified, dataStream);
        }

        public static void Purge()
        {
            Contract.IsTrue<InvalidOperationException>(_instance != null,
                () => new InvalidOperationException("FileCache not created before call to Purge"));
            _instance.InternalPurge();
        }

        /// <summary>
        /// The key is info.Name without its folder, so two files with the same name in different
        /// folders share one entry, and differing write times make each overwrite the other's copy.
        /// The caller owns and must dispose the returned stream.
        /// </summary>
        public static Stream CacheFile(string filePath)
        {
            var info = new FileInfo(filePath);
            var s = Get(info.Name, info.LastWriteTimeUtc);
            if (s == null)
            {
                using (var o = info.OpenRead())
                {
                    s = Add(info.Name, info.LastWriteTimeUtc, o);
                }
            }

            // When the cached copy can be neither opened nor written (it is locked by another
            // reader's Add stream), the source file is read instead.
            return s ?? info.OpenRead();
        }

        /// <summary>
        /// As the stretching code gets a byte array first, we use a byte array here.
        /// </summary>
        public static Stream CacheResource(string id,
            DateTime modified,
            byte[] rawData)
        {
            var s = Get(id, modified);
            if (s != null)
            {
                return s;
            }

            // Not writable, so the caller can read rawData through it but not change it.
            var ms = new MemoryStream(rawData, false);
            // Only the file copy is wanted here; the stream Add returns is closed at once, which
            // also releases its exclusive share.
            using (Add(id, modified, ms))
            {
            }

            // Writing the copy read the stream to its end, so it is rewound for the caller.
            ms.Position = 0;
            return ms;
        }

        Stream InternalAdd(string fileName,
            DateTime modified,
            Stream dataStream)
        {
            Stream innerStream = null;

            lock (_sync)
            {
                // An entry with the same name and an equal time is left alone and innerStream
                // stays null, so Add returns null. A different time, e.g. t1 against a stored t0,
                // rewrites both the file and the entry.
                if (!_entries.ContainsKey(fileName) || (modified != _entries[fileName].Modified))
                {
                    var sPath = _baseDir + "\\" + fileName;
                    var bFail = false;
                    try
                    {
                        // FileShare.None makes this fail while any Get stream on the same file is
                        // open; that failure sets bFail and Add returns null.
                        innerStream = new FileStream(sPath, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
                        Utility.StreamCopy(dataStream, innerStream);

                        // Recorded only after the copy completes, so a failed write leaves any
                        // earlier entry unchanged.
                        _entries[fileName] = new FileCacheEntry(fileName, modified);
                    }
                    catch (Exception)
                    {
                        bFail = true;
                    }
                    finally
                    {
                        if (innerStream != null)
                        {
                            if (bFail)
                            {
                                innerStream.Close();
                                innerStream = null;
                            }
                            else
                            {
                                innerStream.Flush();
                            }
                        }
                    }
                }

                if (innerStream != null)
                {
                    // Rewound so the caller reads the fresh copy from its start.
                    innerStream.Position = 0;
                }
            }

            return innerStream;
        }

        Stream InternalGet(string fileName,
            DateTime dt)
        {
            lock (_sync)
            {
                if (_entries.ContainsKey(fileName) && (dt == _entries[fileName].Modified))
                {
                    Stream stream = null;
                    var sPath = _baseDir + "\\" + fileName;
                    try
                    {
                        // An entry whose file cannot be opened yields null, the same as a miss, so
                        // CacheFile reads the source file instead.
                        stream = new FileStream(sPath, FileMode.Open, FileAccess.Read);
                    }
                    catch (Exception)
                    {
                    }

                    return stream;
                }
            }

            return null;
        }

        void InternalPurge()
        {
            lock (_sync)
            {
                // ToArray takes the keys first because removing from a Dictionary while
                // enumerating its Keys throws.
                _entries.Keys.Where(key => !File.Exists(_baseDir + "\\" + key))
                    .ToArray()
                    .ForEach(key => _entries.Remove(key));
            }
        }

        /// <summary>
        /// _baseDir is not stored, so it stays null in a deserialized object, and that object is
        /// not the static instance.
        /// </summary>
        protected FileCache(SerializationInfo info, StreamingContext context)
        {
            info.GetByte("Version");
            _entries = (Dictionary<string, FileCacheEntry>) info.GetValue("Entries",
                typeof(Dictionary<string, FileCacheEntry>));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            const byte _version = 1;
            info.AddValue("Version", _version);
            info.AddValue("Entries", _entries);
        }
    }
}
