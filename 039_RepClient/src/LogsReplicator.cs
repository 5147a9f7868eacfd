/*
 * Sends each local log, identified by its NUR number, to the supervising replication service. A
 * timer queues SendLogs every 10 seconds. For each NUR, SendLogs asks the service which line it
 * received last through Logs.RetrievePosition, places a ULogReader just after that line, and posts
 * the lines that follow to Logs.Propagate. Each NUR's reader is kept in a Work entry and reused on
 * later ticks. The position is asked for again only when the log system reports a new file for
 * that NUR or when a send fails.
 */
using logger;
using LoadResources;
using NetworkLayer.Utilitaires;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

using TemplateObjet;

namespace RepClient
{
    /// <summary>
    /// Permettant d'envoyer des journaux
    /// </summary>
    internal class LogsReplicator : IDisposable
    {
        /// <summary>
        /// Parses text of the form "index.line": "3.42" gives Index 3 and Ligne 42. Text without
        /// exactly one dot leaves both at zero, and a non-numeric part makes Convert.ToInt32 throw.
        /// </summary>
        public class Position : SerializableXml<Position>
        {
            public int Index;
            public int Ligne;

            static public Position CreateFromString(string str)
            {
                Position pos = new Position() ;
                var tmp = str.Split(new char[] { '.' });
                if (tmp.Length == 2)
                {
                    pos.Index = Convert.ToInt32(tmp[0]);
                    pos.Ligne = Convert.ToInt32(tmp[1]);
                }

                return pos;
            }
        }
        /// <summary>
        /// Reading state for one NUR: the reader is reopened whenever DateChanged is later than
        /// DateLoaded, and DateLoaded starts at DateTime.MinValue so the first pass always opens
        /// one.
        /// </summary>
        class Work
        {
            public ULogReader LogReader;
            public DateTime DateChanged = DateTime.UtcNow;
            public DateTime DateLoaded = DateTime.MinValue;
        }

		private readonly ULogSystem _LogSystem;
        private readonly RepStream _Replicateur;
        private System.Threading.Timer _RecurrentSendTimer;
        /// <summary>
        /// The timer callback sets this before queuing SendLogs, and SendLogs clears it on each of
        /// its exits, so ticks that arrive during a send queue nothing.
        /// </summary>
        private bool _Sending = false;

        private ConcurrentDictionary<int, Work> _Positions = new ConcurrentDictionary<int, Work>();
        /// <summary>
        /// Static, so sends from every instance in the process run one at a time.
        /// </summary>
        private static object _MultiExecPreventObj = new object();

        TemplateObjet.ProgressTraitment _Traitment;

        public LogsReplicator(ULogSystem logSystem, RepStream repStream)
        {
            const int envoiLogstoutes = 10000; // toutes les 10s

            _LogSystem = logSystem;
            _Replicateur = repStream;
            _Traitment = new ProgressTraitment(LString.From("Réplication des journaux"), null, ULog.AppLog.CreateLogOperation("send-logs"));
            using (_Traitment.Doing("Initialisation du système d'envoi de journalisation"))
            {
                _LogSystem.LogFileOpened += new ULogSystem.OpenedLogFileEventHandler(_LogSystem_LogFileOpened);

                foreach (var nur in _Traitment.Logs.LogSystem.ListLogNURs())
                {
					if (nur != 0)
						_Positions.TryAdd(nur, new Work());
                }
            }


            // The first tick comes 10 seconds after construction, then one every 10 seconds.
            _RecurrentSendTimer = new System.Threading.Timer(
                delegate (object o)
                {
                    if (!_Sending)
                    {
                        _Sending = true;
                        System.Threading.ThreadPool.QueueUserWorkItem(SendLogs);
                    }
                },null, envoiLogstoutes, envoiLogstoutes);

        }

        private void _LogSystem_LogFileOpened(ULogSystem logSystem, ULogSystem.OpenedLogFileEventArgs args)
        {
            try
            {
                // A new file bumps DateChanged, so the next pass drops its reader and asks the
                // service for its position again. GetOrAdd also starts tracking NURs that appear
                // after construction; NUR 0 is never tracked.
                if (args.IsNewFile && args.NUR != 0)
                {
                    _Positions.GetOrAdd(args.NUR, new Work()).DateChanged = DateTime.UtcNow;
                }
            }
            catch { }
        }

        public void Dispose()
        {
			// The timer field doubles as the disposed flag, so a second Dispose does nothing.
			// Cancelling the treatment makes CancelCheck and CancelableSleep in a running SendLogs
			// throw CancelException, which ends it.
			if (_RecurrentSendTimer != null)
			{
				_LogSystem.LogFileOpened -= new ULogSystem.OpenedLogFileEventHandler(_LogSystem_LogFileOpened);
				_RecurrentSendTimer.Dispose();
				_Traitment.SystemCancel();
				_RecurrentSendTimer = null;

                _Traitment.Dispose();
			}
        }

        /// <summary>
        /// Envoi des messages
        /// </summary>
        /// <param name="obj"></param>
        private void SendLogs(object obj)
        {
            // Starting at true makes the while loop run at least once; each pass clears hasNewLog,
            // and only a request that reaches the line cap sets it again.
            const bool FORCE_HAS_NEW_LOG = true;

            bool hasNewLog = FORCE_HAS_NEW_LOG ;
            using (var doing = _Traitment.Doing("Envoi des journaux au superviseur"))
            {
                try
                {
                    // When the link is not connected nothing is sent, and the flag is cleared here
                    // because this return skips the reset at the end.
                    if ((_Replicateur.LinkState & RepStream.StreamState.Connected) != RepStream.StreamState.Connected)
                    {
                        _Sending = false;
                        return;
                    }

                    doing.SetProgress("attente dispo");
                    lock (_MultiExecPreventObj)
                    {
                        var client = _Replicateur.WebAPI.GetHttpClient();

                        // Flushing first writes buffered entries into the log files so the readers
                        // can see them.
                        _Traitment.Logs.LogSystem.Flush();

                        while (hasNewLog)
                        {
                            doing.SetProgress("init.");
                            hasNewLog = false;
                            try
                            {
                                foreach (var instance in _Positions)
                                {
                                    try
                                    {
                                        _Traitment.CancelCheck();

                                        var lectureLog = instance.Value.LogReader;
                                        if (lectureLog == null || instance.Value.DateChanged > instance.Value.DateLoaded)
                                        {
                                            instance.Value.DateLoaded = DateTime.UtcNow;
                                            if (lectureLog != null)
                                            {
                                                lectureLog.Dispose();
                                                instance.Value.LogReader = null;
                                            }
                                            doing.SetProgress("question superviseur sur les journaux à envoyer");

                                            // The reply is parsed for its timestamp and compared
                                            // with OriginalLine below; an empty or unparsable
                                            // reply falls through to the resend-all branch.
                                            var logPosition = _Replicateur.WebAPI.GetString(_Traitment, string.Format("Logs.RetrievePosition?NUR={0}", instance.Key));

                                            ULogParsedLine line;
                                            if (logPosition != "" && ULogParsedLine.TryParse(logPosition, out line, false))
                                            {
                                                doing.SetProgress("calcul des journaux à envoyer");

                                                lectureLog = new ULogReader(_Traitment.Logs.LogSystem, new int[] { instance.Key }, line.Horodatage.DateTime, null, true);
                                                ULogParsedLine tmp = null;
                                                // Skips lines up to and including the exact match,
                                                // leaving the reader on the line after it. If a line
                                                // later than the returned timestamp comes first, the
                                                // reader is reopened at that timestamp, so
                                                // everything from it onward is sent again.
                                                while ((tmp = lectureLog.ReadNext()) != null)
                                                {
                                                    if (tmp.OriginalLine == logPosition)
                                                        break;

                                                    if (tmp.Horodatage > line.Horodatage)
                                                    {
                                                        lectureLog.Dispose();
                                                        lectureLog = new ULogReader(_Traitment.Logs.LogSystem, new int[] { instance.Key }, line.Horodatage.DateTime, null, true);
                                                        break;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                _Traitment.Logs.Warning("Piste de journalisation non trouvée sur le service de réplication parent, nous renvoyons tout !");
                                                // Opened with no start time, matching the warning
                                                // that everything is sent again.
                                                lectureLog = new ULogReader(_Traitment.Logs.LogSystem, new int[] { instance.Key }, null, null, true);
                                            }

                                            instance.Value.LogReader = lectureLog;
                                        }

                                        const int nombreMaxLogParRequete = 10000;
                                        int compteMaxLogParRequete = nombreMaxLogParRequete;

                                        var web = client.GetWebRequest(string.Format("/core/api/Logs.Propagate"), null);
                                        web.Method = "POST";

                                        using(var stream = new System.IO.StreamWriter(web.GetRequestStream()))
                                        {
                                            while (true)
                                            {
                                                var line = lectureLog.ReadNext();
                                                if (line == null)
                                                    break;
                                                stream.WriteLine(line.OriginalLine);

                                                // The post-decrement tests the old value: starting
                                                // from 10000, the test first succeeds after the
                                                // 10001st line. That ends this request and sets
                                                // hasNewLog for another pass, and the reader keeps
                                                // its place for that pass.
                                                if (compteMaxLogParRequete-- <= 0)
                                                {
                                                    hasNewLog |= FORCE_HAS_NEW_LOG;
                                                    break;
                                                }
                                            }
                                        }
                                        // A request is posted for every NUR even when its reader
                                        // had no new lines; closing the response releases the
                                        // connection.
                                        web.GetResponse().Close();
                                    }
                                    catch
                                    {
                                        // Marking the entry changed makes the next pass ask for
                                        // the position again, because lines read into the failed
                                        // request may not have reached the service. Rethrowing
                                        // skips the remaining NURs in this pass.
                                        instance.Value.DateChanged = DateTime.UtcNow;
                                        throw;
                                    }
                                }
                            }
                            catch (CancelException) { }
                            catch (Exception ex)
                            {
                                // 1000 * 60 * 5 = 300000 ms, which is five minutes. The wait can
                                // be cancelled, and afterwards the loop repeats only if an earlier
                                // NUR in this pass reached the cap.
                                const int delaisAvantDebutDeNouveauxEnvoi = 1000 * 60 * 5; // attente de 5min avant un nouvel essai
                                TimeSpan delais = new TimeSpan(delaisAvantDebutDeNouveauxEnvoi * TimeSpan.TicksPerMillisecond);
                                _Traitment.Logs.Error(ex, "erreur dans l'envoi des journaux");
                                doing.SetProgress("attente de {0} avant réessai", delais);
                                _Traitment.CancelableSleep(delaisAvantDebutDeNouveauxEnvoi);
                            }
                        }
                    }
                }
                catch (CancelException) { }
                catch (Exception ex)
                {
                    // Catches failures outside the per-NUR loop, such as getting the HTTP client
                    // or flushing the log system.
                    _Traitment.Logs.Error(ex, "erreur dans l'envoi des journaux généraux");
                }
            }

            _Sending = false;
        }
    }
}
