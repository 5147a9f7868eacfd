using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace IOLicence
{
    /// <summary>
    /// Metrics of the service (versions, ports, addresses, usage counts...) kept by code, and sent
    /// to the manager when they change. Sending goes through the handler given at construction,
    /// one batch at a time, never before the delay the last answer asked for.
    /// </summary>
    public class MetricsManager
    {
        /// <summary>
        /// Thrown by the send handler when it cannot send yet: the metrics stay pending and go
        /// with the next sending.
        /// </summary>
        public class NotReadyException : Exception
        {
            public NotReadyException(string message) : base(message)
            {
            }
        }

        /// <summary>
        /// Sends a batch of metrics; returns the number of seconds before the next sending may
        /// take place.
        /// </summary>
        public delegate Task<int> SendMetricsHandler(MetricsManager manager, IEnumerable<MetricData> metrics, string etag, CancellationToken ct);

        /// <summary>
        /// The metrics of the application. Until the service sets its own, a manager that keeps
        /// the metrics and sends nothing.
        /// </summary>
        public static MetricsManager App { get; set; } = new MetricsManager(null, null, false);

        readonly Func<string, bool> _CanCollectOptional;
        readonly SendMetricsHandler _SendHandler;
        readonly bool _AutoSend;

        readonly object _Sync = new object();
        readonly Dictionary<string, string> _Values = new Dictionary<string, string>();
        readonly HashSet<string> _Pending = new HashSet<string>();
        readonly Dictionary<string, long> _Usages = new Dictionary<string, long>();
        DateTime _NextSendingAllowed = DateTime.MinValue;
        bool _Sending;

        /// <param name="canCollectOptional">Says whether an optional metric (a usage count) may be
        /// kept; null: none may.</param>
        /// <param name="sendHandler">Sends a batch; null: nothing is sent.</param>
        /// <param name="autoSend">Send the changed metrics by themselves, when a metric is
        /// collected with forceSend.</param>
        public MetricsManager(Func<string, bool> canCollectOptional, SendMetricsHandler sendHandler, bool autoSend)
        {
            _CanCollectOptional = canCollectOptional;
            _SendHandler = sendHandler;
            _AutoSend = autoSend;
        }

        /// <summary>
        /// Keeps the value of a metric (as invariant text). A value that changed is pending until
        /// sent; with forceSend, the pending metrics are sent now.
        /// </summary>
        public void Collect(string code, object value, bool forceSend = true)
        {
            string text = Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
            lock (_Sync)
            {
                if (_Values.TryGetValue(code, out string old) && old == text)
                    return;
                _Values[code] = text;
                _Pending.Add(code);
            }
            if (forceSend)
                RequestSending();
        }

        /// <summary>
        /// Counts one use of a feature (an optional metric, kept only when allowed).
        /// </summary>
        public void AddUsage(string code, bool forceSend = false)
        {
            if (_CanCollectOptional == null || !_CanCollectOptional(code))
                return;
            long count;
            lock (_Sync)
            {
                _Usages.TryGetValue(code, out count);
                _Usages[code] = ++count;
            }
            Collect(code, count, forceSend);
        }

        void RequestSending()
        {
            if (!_AutoSend || _SendHandler == null)
                return;
            lock (_Sync)
            {
                if (_Sending || _Pending.Count == 0)
                    return;
                _Sending = true;
            }
            Task.Run(SendPendingAsync);
        }

        /// <summary>
        /// Sends the pending metrics batch after batch, as long as some are pending. A batch that
        /// fails goes back to pending; when the handler is not ready, sending stops until the next
        /// request.
        /// </summary>
        async Task SendPendingAsync()
        {
            while (true)
            {
                TimeSpan wait = _NextSendingAllowed - DateTime.UtcNow;
                if (wait > TimeSpan.Zero)
                    await Task.Delay(wait).ConfigureAwait(false);

                List<MetricData> batch;
                lock (_Sync)
                {
                    if (_Pending.Count == 0)
                    {
                        _Sending = false;
                        return;
                    }
                    batch = _Pending.OrderBy(c => c, StringComparer.Ordinal).Select(c => new MetricData(c, _Values[c])).ToList();
                    _Pending.Clear();
                }

                try
                {
                    int delay = await _SendHandler(this, batch, ETag(batch), CancellationToken.None).ConfigureAwait(false);
                    _NextSendingAllowed = DateTime.UtcNow.AddSeconds(Math.Max(delay, 0));
                }
                catch (Exception ex)
                {
                    lock (_Sync)
                    {
                        foreach (var metric in batch)
                            _Pending.Add(metric.Code);
                        if (ex is NotReadyException)
                        {
                            _Sending = false;
                            return;
                        }
                    }
                    logger.ULog.AppLog.Warning(ex, "Envoi des métriques impossible");
                    _NextSendingAllowed = DateTime.UtcNow.AddMinutes(5);
                }
            }
        }

        /// <summary>
        /// Tag of a batch: a digest of its codes and values, the same for the same batch.
        /// </summary>
        static string ETag(IEnumerable<MetricData> batch)
        {
            var text = new StringBuilder();
            foreach (var metric in batch)
                text.Append(metric.Code).Append('=').Append(metric.Value).Append('\n');
            using (var sha = SHA1.Create())
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(text.ToString()))).Replace("-", "").ToLowerInvariant();
        }
    }
}
