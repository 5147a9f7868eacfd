/*
 * Batches log lines queued from any thread and posts them to the Logs.Propagate endpoint, one line
 * per row of the request body. A background thread started by the constructor wakes on each
 * QueueLog signal, or after 30 seconds, and calls FlushQueueNow. Dispose stops that thread and
 * then flushes once more on the caller's thread. The queue has its own lock, and a second lock
 * keeps the background flush and the final flush from posting at the same time.
 */
using logger;
using LoadResources;
using NetworkLayer.Utilitaires;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Threading;

using TemplateObjet;

namespace RepClient
{
    /// <summary>
    /// Transmetteur de journalisation instantanée pour les connexions lentes
    /// </summary>
    internal class LogsPipeline : IDisposable 
    {
        private RepStream _RepStream;
        private Thread _LogsProcessThread;
        private Queue<string> _LogsToSend = new Queue<string>();
        /// <summary>
        /// Created signalled, so the worker's first wait returns at once.
        /// </summary>
        private AutoResetEvent _LogsRecorded = new AutoResetEvent(true);
        private object _FlushingQueueSync = new object();
        private HttpClient _HttpClient;

        public LogsPipeline(RepStream repStream)
        {
            _RepStream = repStream;
            _LogsProcessThread = new Thread(ProcessThread);
            _LogsProcessThread.Start();
        }


        public void QueueLog(string logLine)
        {
            lock (_LogsToSend)
            {
                _LogsToSend.Enqueue(logLine);
                _LogsRecorded.Set();
            }
        }

        public void Dispose()
        {
            var thread = _LogsProcessThread;
            // Clearing the field is what ends the worker loop, and Set wakes the worker from its
            // 30-second wait so Join does not block that long.
            _LogsProcessThread = null;
            if (thread != null)
            {
                _LogsRecorded.Set();
                thread.Join();
            }

            // This last flush runs on the caller's thread, so a WebException raised while posting
            // reaches whoever called Dispose.
            FlushQueueNow();
        }

        /// <summary>
        /// Routine d'envoi, permettant de vider la queue
        /// </summary>
        public void FlushQueueNow()
        {
            lock(_FlushingQueueSync)
            {
                while (true)
                {
                    lock (_LogsToSend)
                    {
                        if (_LogsToSend.Count == 0)
                            return;
                    }

                    // On vérifie que le client HTTP est valide
                    var client = _HttpClient;
                    if (client == null)
                    {
                        // The client is fetched lazily and kept until a WebException clears it; if
                        // none is available, the lines stay queued for a later attempt.
                        client = _RepStream.WebAPI.GetHttpClient();
                        _HttpClient = client;
                    }

                    // On passe si le client est toujours null
                    if (client == null)
                        return;

                    try
                    {
                        var webRequest = client.GetWebRequest("/core/api/Logs.Propagate", null);
                        webRequest.Method = "POST";

                        using (var requestStream = new System.IO.StreamWriter(webRequest.GetRequestStream()))
                        {
                            string line = null;
                            // Dequeues one line at a time under the lock, so lines queued while
                            // the body is being written go into the same request.
                            do
                            {
                                lock (_LogsToSend)
                                    line = _LogsToSend.Count > 0 ? _LogsToSend.Dequeue() : null;
                                if (line != null)
                                    requestStream.WriteLine(line);
                            } while (line != null);
                        }

                        using (var postReturn = webRequest.GetResponse()) { }
                    }
                    catch (WebException)
                    {
                        // Dropping the client makes the next flush fetch a new one; lines already
                        // dequeued into this request are not put back in the queue.
                        _HttpClient = null;
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Un thread qui va envoyer les logs régulièrement
        /// </summary>
        private void ProcessThread()
        {
            while (_LogsProcessThread != null)
            {
                // Any failure is dropped and the loop waits again, so a failing post is retried on
                // the next signal or after 30 seconds.
                try
                {
                    _LogsRecorded.WaitOne(30000);
                    FlushQueueNow();
                }
                catch
                {
                    // Pas de problème, il n'envoi aucune journalisation, car c'est aussi une journalisation !
                }
            }
        }
    }
}
