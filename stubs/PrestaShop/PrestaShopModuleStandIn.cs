// Stand-in for a PrestaShop shop with its PolarisLink module (index.php?fc=module&module=polarislink
// &controller=<call>), which sydaZo.PrestaShop.LinkApi calls. It keeps the shop's state: what the
// service sent (customers, vouchers, products, stocks, discounts, warehouses, photos, from the
// import documents of api_enqueueJob, in parts or not, gzipped or not) and what happened on the
// shop (customers and orders added with ShopCustomer/ShopOrder), that api_pullchanges returns from
// a date. Basic authentication linkapi/<API key> for every call but api_version. It listens on
// 127.0.0.1 only; give Url as the site's URL.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Stubs.PrestaShop
{
    public class PrestaShopModuleStandIn : IDisposable
    {
        private readonly HttpListener _Listener = new HttpListener();
        private readonly Thread _Thread;
        private readonly string _ApiKey;
        private readonly object _Lock = new object();
        private readonly Dictionary<string, MemoryStream> _Parts = new Dictionary<string, MemoryStream>();
        private readonly List<(DateTime Date, XElement Change)> _ShopChanges = new List<(DateTime, XElement)>();

        /// <summary>
        /// Adresse du site (ends with "/").
        /// </summary>
        public readonly string Url;

        /// <summary>
        /// Version du module et taille maximale d'un envoi
        /// </summary>
        public string Version = "3.12";
        public int MaxUpload = 4000000;

        /// <summary>
        /// Le site demande une synchronisation totale (api_info resync; api_info&amp;resync_ok=1 clears it).
        /// </summary>
        public bool Resync;

        /// <summary>
        /// Etat reçu du service, by kind of element (customer, voucher, product, stock...) then by
        /// its key (mail, ref, group, sku...); a deleted element is removed.
        /// </summary>
        public readonly Dictionary<string, Dictionary<string, XElement>> Received = new Dictionary<string, Dictionary<string, XElement>>();

        /// <summary>
        /// Photos reçues : etag by number.
        /// </summary>
        public readonly Dictionary<ulong, string> Photos = new Dictionary<ulong, string>();

        public PrestaShopModuleStandIn(string apiKey)
        {
            _ApiKey = apiKey;
            var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            _Listener.Prefixes.Add(Url);
            _Listener.Start();
            _Thread = new Thread(Serve) { IsBackground = true };
            _Thread.Start();
        }

        /// <summary>
        /// Un client s'inscrit ou change son compte sur le site.
        /// </summary>
        public void ShopCustomer(string mail, string firstname, string lastname, bool optin)
        {
            AddChange(new XElement("customer", new XElement("firstname", firstname), new XElement("lastname", lastname),
                new XElement("optin", optin ? 1 : 0), new XElement("mails", new XElement("mail", mail))));
        }

        /// <summary>
        /// Une commande est passée sur le site : its products (sku, quantity, unit price, tax rate)
        /// and one payment of its total.
        /// </summary>
        public void ShopOrder(int id, string reference, string mail, string payment, params (string Sku, int Qty, decimal Price, decimal TaxRate)[] products)
        {
            string date = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            decimal total = products.Sum(p => p.Qty * p.Price);
            AddChange(new XElement("order", new XAttribute("id", id),
                new XElement("date", date), new XElement("payment", payment), new XElement("reference", reference), new XElement("mail", mail),
                new XElement("total_products_tax_incl", Amount(total)), new XElement("total_tax_incl", Amount(total)), new XElement("total_paid", Amount(total)),
                new XElement("payments", new XElement("payment", new XAttribute("type", payment), new XAttribute("date", date), Amount(total))),
                new XElement("details", products.Select(p => new XElement("product", new XAttribute("sku", p.Sku), new XAttribute("ean13", ""),
                    new XElement("qty", p.Qty), new XElement("tax_rate", Amount(p.TaxRate)),
                    new XElement("product_price_tax_incl", Amount(p.Price)), new XElement("total_price_tax_incl", Amount(p.Qty * p.Price)))))));
        }

        private static string Amount(decimal value)
        {
            return value.ToString("F2", CultureInfo.InvariantCulture);
        }

        private void AddChange(XElement change)
        {
            lock (_Lock)
                _ShopChanges.Add((DateTime.UtcNow, change));
        }

        private void Serve()
        {
            while (_Listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _Listener.GetContext();
                }
                catch
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception e)
                {
                    Reply(context, 500, "{\"error\":1,\"msg\":" + Quote(e.Message) + "}");
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var query = context.Request.QueryString;
            if (query["module"] != "polarislink" || query["fc"] != "module")
            {
                Reply(context, 404, "not found");
                return;
            }
            string call = query["controller"];
            if (call != "api_version" && !Authorized(context.Request))
            {
                context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"PolarisLink\"");
                Reply(context, 401, "{\"error\":401,\"msg\":\"authentification requise\"}");
                return;
            }
            byte[] body;
            using (var ms = new MemoryStream())
            {
                context.Request.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }
            lock (_Lock)
            {
                switch (call)
                {
                    case "api_version":
                        Reply(context, 200, "{\"api_enabled\":true,\"support_zip\":true,\"version\":\"" + Version + "\",\"max_upload\":" + MaxUpload + "}");
                        break;
                    case "api_info":
                        if (query["resync_ok"] == "1")
                            Resync = false;
                        Reply(context, 200, "{\"accept_photos\":1,\"resync\":" + (Resync ? 1 : 0) + ",\"Taxes\":[]}");
                        break;
                    case "api_pullchanges":
                        Reply(context, 200, PullChanges(query["since"]));
                        break;
                    case "api_photoInfo":
                        var asked = new HashSet<ulong>(Text(body).Split(',').Where(s => s.Trim() != "").Select(s => ulong.Parse(s.Trim())));
                        Reply(context, 200, "[" + string.Join(",", Photos.Where(p => asked.Contains(p.Key)).Select(p => "{\"id_polaris\":" + p.Key + ",\"etag\":" + Quote(p.Value) + "}")) + "]");
                        break;
                    case "api_storePhoto":
                        Photos[ulong.Parse(query["id"])] = query["etag"];
                        Reply(context, 200, "{\"id\":" + Quote(query["id"]) + ",\"len\":" + body.Length + "}");
                        break;
                    case "api_enqueueJob":
                        Reply(context, 200, Enqueue(query["partial"] == "1", query["id"], body));
                        break;
                    case "api_run":
                        Reply(context, 200, "{}");
                        break;
                    default:
                        Reply(context, 200, "{\"error\":2,\"msg\":\"appel inconnu\"}");
                        break;
                }
            }
        }

        private bool Authorized(HttpListenerRequest request)
        {
            string header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Basic "))
                return false;
            string credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6)));
            return credentials == "linkapi:" + _ApiKey;
        }

        private string PullChanges(string since)
        {
            DateTime from = DateTime.ParseExact(since ?? "2000-01-01 00:00:00", "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            DateTime now = DateTime.UtcNow;
            var changes = new XElement("changes", new XAttribute("date", now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)),
                _ShopChanges.Where(c => c.Date > from && c.Date <= now).Select(c => new XElement(c.Change)));
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" + changes.ToString();
        }

        /// <summary>
        /// Un document d'import, whole or in parts: parts are gathered under the id given to the
        /// first one, and the last call (without partial) imports them.
        /// </summary>
        private string Enqueue(bool partial, string id, byte[] body)
        {
            if (string.IsNullOrEmpty(id))
                id = Guid.NewGuid().ToString("N");
            MemoryStream gathered;
            if (!_Parts.TryGetValue(id, out gathered))
                _Parts[id] = gathered = new MemoryStream();
            gathered.Write(body, 0, body.Length);
            if (!partial)
            {
                _Parts.Remove(id);
                Import(gathered.ToArray());
            }
            return "{\"id\":" + Quote(id) + ",\"len\":" + gathered.Length + "}";
        }

        private void Import(byte[] document)
        {
            Stream input = new MemoryStream(document);
            if (document.Length > 2 && document[0] == 0x1f && document[1] == 0x8b)
                input = new GZipStream(input, CompressionMode.Decompress);
            XElement import = XElement.Load(input);
            foreach (XElement element in import.Elements())
            {
                string kind = element.Name.LocalName;
                string key = (string)element.Attribute("mail") ?? (string)element.Attribute("ref") ?? (string)element.Attribute("sku")
                    ?? (string)element.Attribute("group") ?? (string)element.Attribute("code") ?? (string)element.Attribute("skus") ?? element.ToString().GetHashCode().ToString();
                if (kind == "category")
                    kind += ":" + (string)element.Attribute("type");
                Dictionary<string, XElement> elements;
                if (!Received.TryGetValue(kind, out elements))
                    Received[kind] = elements = new Dictionary<string, XElement>();
                if ((string)element.Attribute("deleted") == "1")
                    elements.Remove(key);
                else
                    elements[key] = element;
            }
        }

        private static string Text(byte[] body)
        {
            if (body.Length > 2 && body[0] == 0x1f && body[1] == 0x8b)
                using (var reader = new StreamReader(new GZipStream(new MemoryStream(body), CompressionMode.Decompress)))
                    return reader.ReadToEnd();
            return Encoding.UTF8.GetString(body);
        }

        private static string Quote(string value)
        {
            return "\"" + (value ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        private static void Reply(HttpListenerContext context, int code, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = code;
            context.Response.ContentType = text.StartsWith("<") ? "application/xml" : "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            _Listener.Close();
        }
    }
}
