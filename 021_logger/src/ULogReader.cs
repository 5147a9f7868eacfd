/*
 * Reads log lines back from the per-NUR directories, merged in timestamp order and restricted to a
 * closed date window. Each NurLogFile is a cursor over one NUR directory. It opens the files in
 * name order within the window, whether bz2 or plain, skips "* " lines and lines that fail to
 * parse, and keeps a one-line lookahead. A cursor also carries the signature of the last signed
 * line, so that each returned line can have its signature status checked. That chain is seeded by
 * searching the files before the first one opened. ReadNextAsync peeks the head line of every
 * cursor, returns the earliest, and advances only that cursor through NextLine.
 */
using ICSharpCode.SharpZipLib.BZip2;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace logger
{
    public class ULogReader : IDisposable
    {

        /// <summary>
        /// A cursor over one NUR directory. It holds the open reader, the last file consumed, one
        /// buffered parsed line and the running signature.
        /// </summary>
        class NurLogFile : IDisposable
        {
            public ULogSystem System;
            public int NUR;

            public DateTime StartDate;
            public DateTime EndDate;


            public StreamReader InputStream;


            /// <summary>
            /// The signature of the most recent signed line read. It is handed to
            /// ComputeSignatureStatus as the predecessor of the next line. It is seeded once, from
            /// the earlier files, when the first file is opened.
            /// </summary>
            byte[] previousSignature;
            /// <summary>
            /// This starts empty so that, on the first scan, every file name compares greater than
            /// it.
            /// </summary>
            string _LastFilename = "";

            ULogParsedLine _ReadedLine;

            /// <summary>
            /// Opens the next file to read and leaves InputStream null when none is left.
            /// </summary>
            async Task NextFileAsync()
            {
                // The start is kept to the day only, and the end is kept to the minute. An end at
                // 18:30 yields a 12-digit tag ending in 1830, and any tag that compares greater
                // than it ends the scan.
                var start = StartDate.ToString("yyyyMMdd");
                var end = EndDate.ToString("yyyyMMddHHmm");
                string nextFilename = null;
                foreach (var f in ULogSystem.FetchLogFiles(System.GetDirectoryForNUR(NUR)))
                {
                    if ((string.Compare(f, _LastFilename) > 0))
                    {
                        var lfd = ULogFile.ConvertFilenameToDetail(f);
                        // A tag is the time its file was opened and a file holds one day, so files
                        // are kept from the start's day ("yyyyMMdd" sorts before that day's tags).
                        if ((string.Compare(lfd.DateTag, start) >= 0))
                        {
                            // Names are scanned in sorted order, so the scan stops at the first
                            // tag past the end and the files after it are not considered.
                            if ((string.Compare(lfd.DateTag, end) > 0))
                                break;
                            // Only a name greater than _LastFilename can reach this point, so this
                            // keeps the smallest such name that is still in the window.
                            if ((nextFilename == null || string.Compare(f, nextFilename) < 0))
                                nextFilename = f;
                        }

                    }

                }
                if (nextFilename != null)
                {
                    // This runs once per cursor. includeThisFile is false so that the chain starts
                    // from the last signature before this file, and lines inside the file are then
                    // checked against it.
                    if (previousSignature == null)
                    {
                        previousSignature = await SearchSignatureAsync(nextFilename, false).ConfigureAwait(false);
                    }
                    // InputStream is owned by the cursor. It is disposed at end of file or in
                    // Dispose.
                    InputStream = OpenLogFile(nextFilename);
                    _LastFilename = nextFilename;
                    // A plain "x.log" is recorded as "x.log.bz2". If the same file later shows up
                    // compressed under that name, it compares equal rather than greater and is not
                    // read a second time.
                    if (!_LastFilename.EndsWith(".bz2"))
                        _LastFilename += ".bz2";
                }
            }

            /// <summary>
            /// Drops the lookahead, so that the next ReadLineAsync parses a new line instead of
            /// returning the same one again.
            /// </summary>
            public void NextLine()
            {
                _ReadedLine = null;
            }

            /// <summary>
            /// Returns the next raw line across file boundaries. At the end of a file it disposes
            /// the reader and opens the next file. It returns null only when no file is left.
            /// </summary>
            async Task<string> _InternalReadLineAsync()
            {
                string result;
                while (true)
                {
                    if (this.InputStream == null)
                    {
                        await NextFileAsync().ConfigureAwait(false);
                        if (this.InputStream == null)
                            return null;
                    }
                    result = await InputStream.ReadLineAsync().ConfigureAwait(false);
                    if (result != null)
                        break;
                    else
                    {
                        InputStream.Dispose();
                        InputStream = null;
                    }
                }
                return result;
            }

            /// <summary>
            /// Returns the buffered line on every call until NextLine clears it. Otherwise it reads
            /// forward to the first parsable line inside the window. It returns null when the files
            /// are exhausted.
            /// </summary>
            public async Task<ULogParsedLine> ReadLineAsync()
            {
                if (_ReadedLine != null)
                    return _ReadedLine;
                string line;
                while ((line = await _InternalReadLineAsync().ConfigureAwait(false)) != null)
                {
                    ULogParsedLine lpline;

                    /// On a pas l'audit, on passe
                    if (!line.StartsWith("* ") && ULogParsedLine.TryParse(line, out lpline, false))
                    {

                        // The previous signature is captured before it is overwritten, so that the
                        // line is verified against the signature that preceded it and not against
                        // its own.
                        var oldSigned = this.previousSignature;
                        // Signatures are taken even from lines outside the window, so the chain is
                        // still correct when the first in-range line is reached.
                        if (lpline.Signature != null)
                            previousSignature = lpline.Signature;

                        // Both bounds are inclusive. Horodatage's DateTime is the clock time
                        // without its offset, compared with the local times built in the
                        // constructor.
                        DateTime jl = lpline.Horodatage.DateTime;
                        if ((jl >= this.StartDate && jl <= this.EndDate))
                        {
                            lpline.ComputeSignatureStatus(System.PubKey, oldSigned);
                            _ReadedLine = lpline;
                            return lpline;
                        }
                    }

                }
                return null;
            }

            public void Dispose()
            {
                if (InputStream != null)
                {
                    InputStream.Dispose();
                    InputStream = null;
                }
            }
        }

        /// <summary>
        /// The cursors that may still yield lines. When a cursor runs out, it is dropped by
        /// replacing the array with a new one.
        /// </summary>
        NurLogFile[] LogFiles;
        bool SkipErrors = true;

        /// <summary>
        /// Crée un lecture de journaux
        /// </summary>
        /// <param name="NUR">NURs à lister, ou null pour tous</param>
        /// <param name="start">date à partir de laquelle il faut lister les journaux (UTC/Local, ferome compris)</param>
        /// <param name="end">date jusqu'à laquelle il faut lister les journaux (UTC/Local ferme compris)</param>
        public ULogReader(ULogSystem logSystem, IEnumerable<int> NUR = null, DateTime? start = null, DateTime? end = null, bool skipErrors = true)
        {
            // When NUR is null, every NUR directory is used. A UTC start or end is converted to
            // local time, and a Local or Unspecified value is kept as it is. A missing start means
            // no lower bound. A missing end means the current time, taken once here, so lines
            // written later are not returned.
            var _LF = new List<NurLogFile>();
            foreach (int nur in NUR != null ? NUR : logSystem.ListLogNURs())
            {
                _LF.Add(new NurLogFile()
                {
                    System = logSystem,
                    NUR = nur,
                    StartDate = (start.HasValue ? (start.Value.Kind == DateTimeKind.Utc ? new DateTimeOffset(start.Value).ToLocalTime() : new DateTimeOffset(start.Value)) : DateTimeOffset.MinValue).DateTime,
                    EndDate = (end.HasValue ? (end.Value.Kind == DateTimeKind.Utc ? new DateTimeOffset(end.Value).ToLocalTime() : new DateTimeOffset(end.Value)) : DateTimeOffset.Now).DateTime,
                });
            }
            this.LogFiles = _LF.ToArray();
            this.SkipErrors = skipErrors;
        }

        public void Dispose()
        {
            if (LogFiles != null)
            {
                foreach (var f in LogFiles) f.Dispose();
            }
        }

        /// <summary>
        /// FileShare.ReadWrite lets a file be read while the logger still has it open for writing.
        /// A name ending in ".bz2" is decompressed on the fly, and the text is decoded as UTF-8.
        /// </summary>
        static public StreamReader OpenLogFile(string filename)
        {
            Stream fileStream = System.IO.File.Open(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
            if (filename.EndsWith(".bz2"))
            {
                fileStream = new BZip2InputStream(fileStream);
            }
            return new StreamReader(fileStream, System.Text.Encoding.UTF8);
        }


        /// <summary>
        /// Returns the signature of the last AUDIT line in the file, or null. Any error, such as a
        /// missing file or corrupt bz2 data, is swallowed, and the last signature found before the
        /// error is returned.
        /// </summary>
        public static async Task<byte[]> SearchLastSignatureForFileAsync(string filename)
        {
            byte[] signature = null;
            try
            {
                using (StreamReader sr = OpenLogFile(filename))
                {
                    string line;

                    while ((line = await sr.ReadLineAsync().ConfigureAwait(false)) != null)
                    {
                        ULogParsedLine lpline;

                        // On a pas l'audit, on passe
                        if (!line.StartsWith("* "))
                        {
                            // A cheap substring test that avoids parsing lines which cannot be
                            // AUDIT entries.
                            if (line.Contains("\tAUDIT\t"))
                            {
                                if (ULogParsedLine.TryParse(line, out lpline, false) && lpline != null && lpline.Level == LogLevel.AUDIT)
                                {
                                    signature = lpline.Signature;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {

            }
            return signature;
        }

        /// <summary>
        /// Rechercher la signature immédiatement précedente au fichier
        /// </summary>
        /// <param name="filename">Nom du fichier</param>
        /// <returns>Signature trouvée ou null</returns>
        public static async Task<byte[]> SearchSignatureAsync(string filename, bool includeThisFile = true)
        {
            // Walks backwards one file at a time through the file's own directory until a file
            // yields a signature. It returns null once no earlier file exists.
            byte[] signature = includeThisFile ? await SearchLastSignatureForFileAsync(filename).ConfigureAwait(false) : null;
            while (signature == null)
            {
                // FetchLogFiles returns names sorted, so the last name below the current one is
                // its immediate predecessor. The list is fetched again on every step.
                var previousFile = ULogSystem.FetchLogFiles(Path.GetDirectoryName(filename)).LastOrDefault(f => f.CompareTo(filename) < 0);
                if (previousFile == null)
                    break;
                signature = await SearchLastSignatureForFileAsync(previousFile).ConfigureAwait(false);
                if (signature != null)
                {
                    break;
                }
                else
                {
                    filename = previousFile;
                }
            }
            return signature;
        }

        /// <summary>
        /// A merge across NURs. For example, if NUR 1's head line is at 10:00 and NUR 2's is at
        /// 09:00, NUR 2's line is returned, and NUR 1 keeps its buffered line for the next call. On
        /// equal timestamps, the cursor that comes earlier in the array wins because the comparison
        /// is strict. The method returns null once every cursor is exhausted.
        /// </summary>
        public async Task<ULogParsedLine> ReadNextAsync()
        {
            // A local snapshot, because LogFiles is replaced during the loop whenever a cursor
            // runs out.
            NurLogFile[] _LogFiles = this.LogFiles;
            ULogParsedLine selectedLogLine = null;
            NurLogFile selectedLogFile = null;
            foreach (NurLogFile logFile in _LogFiles)
            {
                ULogParsedLine l = await logFile.ReadLineAsync().ConfigureAwait(false);
                if (l == null)
                {
                    // End of logs
                    var _newLogFiles = new List<NurLogFile>(_LogFiles);
                    _newLogFiles.Remove(logFile);
                    this.LogFiles = _newLogFiles.ToArray();
                }
                else if (selectedLogLine == null || (l.Horodatage < selectedLogLine.Horodatage))
                {
                    selectedLogFile = logFile;
                    selectedLogLine = l;
                }
            }
            // Only the cursor whose line was returned is advanced. The other cursors return the
            // same buffered line on the next call.
            if (selectedLogFile != null)
                selectedLogFile.NextLine();
            return selectedLogLine;
        }

        /// <summary>
        /// Blocks until the async read completes. The awaits inside use ConfigureAwait(false), so
        /// the continuations do not wait for the blocked context.
        /// </summary>
        public ULogParsedLine ReadNext()
        {
            return ReadNextAsync().ConfigureAwait(false).GetAwaiter().GetResult();
        }

        /// <summary>
        /// A blocking wrapper over SearchSignatureAsync, built the same way as ReadNext.
        /// </summary>
        public static byte[] SearchSignature(string filename, bool includeThisFile = true)
        {
            return SearchSignatureAsync(filename, includeThisFile).ConfigureAwait(false).GetAwaiter().GetResult();
        }
    }
}
