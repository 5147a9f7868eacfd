using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace RepDaemon.Manager
{
    /// <summary>
    /// Client of the manager server (REST, JSON) for a service end point: it posts the metrics of
    /// the service, updates its DNS record (addresses, ACME DNS-01 challenge), reads the tasks the
    /// manager plans for it and reports how they ended. The service is identified by the
    /// X-Api-Key header of the HttpClient given; product and service null: the ones of that key.
    /// </summary>
    public class Manager
    {
        readonly HttpClient _HttpClient;

        /// <summary>
        /// Address of the manager API (without the final /).
        /// </summary>
        public string BaseUrl { get; set; } = "";

        public Manager(HttpClient httpClient)
        {
            _HttpClient = httpClient;
        }

        string Url(string path, string product = null, string service = null)
        {
            var url = new StringBuilder(BaseUrl.TrimEnd('/')).Append("/api/Endpoints/").Append(path);
            char sep = path.Contains("?") ? '&' : '?';
            if (product != null)
            {
                url.Append(sep).Append("product=").Append(Uri.EscapeDataString(product));
                sep = '&';
            }
            if (service != null)
                url.Append(sep).Append("service=").Append(Uri.EscapeDataString(service));
            return url.ToString();
        }

        async Task<T> SendAsync<T>(HttpMethod method, string url, HttpContent content, CancellationToken ct, string etag = null)
        {
            using (var request = new HttpRequestMessage(method, url) { Content = content })
            {
                if (etag != null)
                    request.Headers.TryAddWithoutValidation("If-Match", etag);
                using (var response = await _HttpClient.SendAsync(request, ct).ConfigureAwait(false))
                {
                    string body = response.Content == null ? "" : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                        throw new ManagerException((int)response.StatusCode, body);
                    return body == "" ? default(T) : JsonConvert.DeserializeObject<T>(body);
                }
            }
        }

        static HttpContent Json(object value)
        {
            return new StringContent(JsonConvert.SerializeObject(value), Encoding.UTF8, "application/json");
        }

        /// <summary>
        /// Posts metrics (lines "code";"value"); etag: the one of the previous post. The answer
        /// tells when the next post is welcome.
        /// </summary>
        public Task<MetricsResult> EndpointsPostMetricsAsync(string etag, string product, string service, string endPoint, string metrics, CancellationToken ct)
        {
            string url = Url("Metrics", product, service);
            if (endPoint != null)
                url += (url.Contains("?") ? "&" : "?") + "endpoint=" + Uri.EscapeDataString(endPoint);
            return SendAsync<MetricsResult>(HttpMethod.Post, url, new StringContent(metrics ?? "", Encoding.UTF8, "text/csv"), ct, etag);
        }

        /// <summary>
        /// Updates the DNS record of the end point (empty fields are left as they are). An ACME
        /// challenge gives a task, whose status tells when the record is published.
        /// </summary>
        public Task<DnsUpdateResult> EndpointsUpdateDnsAsync(string product, string service, DnsUpdateRequest request, CancellationToken ct)
        {
            return SendAsync<DnsUpdateResult>(HttpMethod.Put, Url("Dns", product, service), Json(request), ct);
        }

        /// <summary>
        /// The task with its status.
        /// </summary>
        public Task<ServiceTaskInfo> EndpointsGetTaskStatusAsync(long taskId, CancellationToken ct = default(CancellationToken))
        {
            return SendAsync<ServiceTaskInfo>(HttpMethod.Get, Url("Tasks/" + taskId), null, ct);
        }

        /// <summary>
        /// The tasks planned for the end point that it has not reported yet.
        /// </summary>
        public async Task<ICollection<ServiceTaskInfo>> EndpointsGetTasksAsync(string product, string service, CancellationToken ct)
        {
            return await SendAsync<List<ServiceTaskInfo>>(HttpMethod.Get, Url("Tasks", product, service), null, ct).ConfigureAwait(false)
                ?? new List<ServiceTaskInfo>();
        }

        /// <summary>
        /// Reports how a task ended.
        /// </summary>
        public Task EndpointsSetTaskStatusAsync(long taskId, ServiceTaskStatus status, string message, CancellationToken ct)
        {
            return SendAsync<object>(HttpMethod.Put, Url("Tasks/" + taskId), Json(new ServiceTaskInfo { Id = taskId, Status = status, Message = message }), ct);
        }
    }
}
