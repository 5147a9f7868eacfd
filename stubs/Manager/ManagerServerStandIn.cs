// Stand-in for the manager server (extranet.manager.example/manager) that ManagerLink talks to:
// it keeps the metrics and the DNS record each service end point sends, hands out the tasks
// planned for an end point (AddTask) and keeps how they ended, and tells a caller its address.
// The end point is the one of the X-Api-Key header ("@sep@<uid>/<password>"). It listens on
// 127.0.0.1 only; point ManagerLink.ManagerURL and ManagerLink.ManagerIPv4URL at Url.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using RepDaemon.Manager;

namespace Stubs.Manager
{
    public class ManagerServerStandIn : IDisposable
    {
        readonly HttpListener _Listener = new HttpListener();
        readonly Thread _Thread;
        readonly object _Sync = new object();
        readonly Dictionary<string, Dictionary<string, string>> _Metrics = new Dictionary<string, Dictionary<string, string>>();
        readonly Dictionary<string, DnsUpdateRequest> _Dns = new Dictionary<string, DnsUpdateRequest>();
        readonly List<KeyValuePair<string, ServiceTaskInfo>> _Tasks = new List<KeyValuePair<string, ServiceTaskInfo>>();
        long _LastTaskId;

        /// <summary>
        /// Address of the manager (without the final /).
        /// </summary>
        public readonly string Url;

        public ManagerServerStandIn()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/manager";
            _Listener.Prefixes.Add(Url + "/");
            _Listener.Start();
            _Thread = new Thread(Listen) { IsBackground = true, Name = "manager stand-in" };
            _Thread.Start();
        }

        /// <summary>
        /// Plans a task for an end point; returns its number.
        /// </summary>
        public long AddTask(string endPoint, string task, IDictionary<string, string> args)
        {
            lock (_Sync)
            {
                var info = new ServiceTaskInfo { Id = ++_LastTaskId, Task = task, Args = new Dictionary<string, string>(args ?? new Dictionary<string, string>()), Status = ServiceTaskStatus.New };
                _Tasks.Add(new KeyValuePair<string, ServiceTaskInfo>(endPoint, info));
                return info.Id;
            }
        }

        public ServiceTaskInfo Task(long id)
        {
            lock (_Sync)
                return _Tasks.Select(t => t.Value).FirstOrDefault(t => t.Id == id);
        }

        /// <summary>
        /// The last value of each metric the end point sent.
        /// </summary>
        public Dictionary<string, string> Metrics(string endPoint)
        {
            lock (_Sync)
                return _Metrics.TryGetValue(endPoint, out var m) ? new Dictionary<string, string>(m) : new Dictionary<string, string>();
        }

        /// <summary>
        /// The DNS record of the end point (null: none sent).
        /// </summary>
        public DnsUpdateRequest Dns(string endPoint)
        {
            lock (_Sync)
                return _Dns.TryGetValue(endPoint, out var d) ? d : null;
        }

        void Listen()
        {
            while (_Listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _Listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception ex)
                {
                    Reply(context, 500, ex.Message);
                }
            }
        }

        static string EndPoint(HttpListenerRequest request)
        {
            string key = request.Headers["X-Api-Key"] ?? "";
            if (key.StartsWith("@sep@"))
                key = key.Substring("@sep@".Length);
            int slash = key.IndexOf('/');
            return slash < 0 ? key : key.Substring(0, slash);
        }

        void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            string path = request.Url.AbsolutePath.Substring(new Uri(Url).AbsolutePath.Length).TrimEnd('/');
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            string endPoint = EndPoint(request);

            if (path == "/api/Public/MyIpAddress" && request.HttpMethod == "GET")
            {
                Reply(context, 200, request.RemoteEndPoint.Address.ToString());
                return;
            }
            if (endPoint == "")
            {
                Reply(context, 401, "X-Api-Key manquant");
                return;
            }
            lock (_Sync)
            {
                if (path == "/api/Endpoints/Metrics" && request.HttpMethod == "POST")
                {
                    if (!_Metrics.TryGetValue(endPoint, out var metrics))
                        _Metrics[endPoint] = metrics = new Dictionary<string, string>();
                    foreach (var line in body.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        int sep = line.IndexOf("\";\"", StringComparison.Ordinal);
                        if (sep > 0)
                            metrics[line.Substring(1, sep - 1).Replace("\"\"", "\"")] = line.Substring(sep + 3).TrimEnd('"').Replace("\"\"", "\"");
                    }
                    Json(context, new MetricsResult { MinimumNextTimeDate = DateTime.UtcNow.AddMinutes(5) });
                }
                else if (path == "/api/Endpoints/Dns" && request.HttpMethod == "PUT")
                {
                    var change = JsonConvert.DeserializeObject<DnsUpdateRequest>(body);
                    if (!_Dns.TryGetValue(endPoint, out var record))
                        _Dns[endPoint] = record = new DnsUpdateRequest();
                    record.IPv4 = change.IPv4 ?? record.IPv4;
                    record.IPv6 = change.IPv6 ?? record.IPv6;
                    record.PrivateIP = change.PrivateIP ?? record.PrivateIP;
                    record.AcmeDns01 = change.AcmeDns01 ?? record.AcmeDns01;
                    long taskId = 0;
                    // a challenge is published by a task of the manager, done at once here
                    if (!string.IsNullOrEmpty(change.AcmeDns01))
                    {
                        var info = new ServiceTaskInfo { Id = ++_LastTaskId, Task = "PublishAcmeDns01", Status = ServiceTaskStatus.Finished };
                        _Tasks.Add(new KeyValuePair<string, ServiceTaskInfo>("", info));
                        taskId = info.Id;
                    }
                    Json(context, new DnsUpdateResult { TaskId = taskId });
                }
                else if (path == "/api/Endpoints/Tasks" && request.HttpMethod == "GET")
                {
                    Json(context, _Tasks.Where(t => t.Key == endPoint && t.Value.Status == ServiceTaskStatus.New).Select(t => t.Value).ToList());
                }
                else if (path.StartsWith("/api/Endpoints/Tasks/") && long.TryParse(path.Substring("/api/Endpoints/Tasks/".Length), out long id))
                {
                    var task = _Tasks.Select(t => t.Value).FirstOrDefault(t => t.Id == id);
                    if (task == null)
                        Reply(context, 404, "Tâche inconnue");
                    else if (request.HttpMethod == "PUT")
                    {
                        var report = JsonConvert.DeserializeObject<ServiceTaskInfo>(body);
                        task.Status = report.Status;
                        task.Message = report.Message;
                        Reply(context, 204, "");
                    }
                    else
                        Json(context, task);
                }
                else
                    Reply(context, 404, "Ressource inconnue : " + path);
            }
        }

        static void Json(HttpListenerContext context, object value)
        {
            context.Response.ContentType = "application/json";
            Reply(context, 200, JsonConvert.SerializeObject(value));
        }

        static void Reply(HttpListenerContext context, int code, string text)
        {
            context.Response.StatusCode = code;
            byte[] data = Encoding.UTF8.GetBytes(text);
            if (code != 204)
                context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            _Listener.Stop();
            _Listener.Close();
        }
    }
}
