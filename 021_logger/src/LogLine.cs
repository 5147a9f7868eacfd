using System;

namespace logger
{
    /// <summary>
    /// A journal entry as handed to the log system's callback.
    /// </summary>
    public class LogLine
    {
        public readonly ULog Log;
        public readonly Exception Exception;
        public readonly DateTime Date;
        public readonly string LogName;
        public readonly string Text;
        public readonly LogLevel Level;
        /// <summary>
        /// The line as written to the journal file.
        /// </summary>
        public readonly string EncodedLine;

        public LogLine(ULog log, Exception exception, DateTime date, string logName, string text, LogLevel level, string encodedLine)
        {
            Log = log;
            Exception = exception;
            Date = date;
            LogName = logName;
            Text = text;
            Level = level;
            EncodedLine = encodedLine;
        }
    }
}
