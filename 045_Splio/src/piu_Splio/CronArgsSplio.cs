using System.Collections.Generic;
using TemplateObjet;

namespace piu_Splio
{
    /// <summary>
    /// Options of the customer synchronisation task with the mailing service: its address (DSN,
    /// without scheme), universe and API key, and the stores whose customers are sent.
    /// </summary>
    public class CronArgsSplio : SerializableXml<CronArgsSplio>
    {
        public string DSN = "";
        public string Univers = "";
        public string CleAPI = "";
        public List<string> ListMagasin = new List<string>();
    }
}
