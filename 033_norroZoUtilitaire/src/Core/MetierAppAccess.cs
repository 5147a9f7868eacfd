using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Newtonsoft.Json;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;

namespace norroZo.Core
{
    /// <summary>
    /// Accès d'une application externe au service (a row of app_access): its identifiers (GUID and
    /// secret, the x-api-key of the REST API), its title, its profile, the applications it declares
    /// and the API classes they grant, its options, and the identifiers given to pair it
    /// (AppBindResponse).
    /// </summary>
    public class MetierAppAccess
    {
        private string _Title = "";
        private long _No;
        private string _Guid = "";
        private string _Secret = "";
        private long _NoProfil;
        private long _NoRepReplicateur;
        private long _NoRepReplicateurUse;
        private bool _Quarantaine;
        private bool _Suspended;
        private bool _TestMode;
        private Dictionary<string, IAppConfig> _Options = new Dictionary<string, IAppConfig>();

        private static AppStore _AppStore;

        /// <summary>
        /// Identifiants d'association : the service's address, the PIN code to type on the
        /// application and the fingerprint of the service's certificate.
        /// </summary>
        public class AppBindResponse
        {
            public string URL = "";
            public string PinCode = "";
            public string CFP = "";
        }

        /// <summary>
        /// Applications the access declares, the first being the main one; null or empty when it
        /// declares none.
        /// </summary>
        public AppInfo[] AppsInfo { get; set; }

        /// <summary>
        /// Accès réservé au service principal (TLR)
        /// </summary>
        public bool IsOnlyRoot { get; private set; }

        /// <summary>
        /// Accès valable sur le seul service de réplication qui lui est attaché
        /// </summary>
        public bool IsValidOnlyOnOwnRep { get; private set; }

        /// <summary>
        /// Les classes d'API accordées par les applications déclarées
        /// </summary>
        public ICollection<string> GrantedApi { get; private set; } = new HashSet<string>();

        public string GetAppAccessTitle()
        {
            return _Title;
        }

        /// <summary>
        /// Sets the title; null is kept as "".
        /// </summary>
        public void SetAppAccessTitle(string Title)
        {
            _Title = Title ?? "";
        }

        public long GetAppAccessNo() { return _No; }
        public string GetAppAccessGuid() { return _Guid; }
        public long GetAppAccessNoProfil() { return _NoProfil; }
        public long GetAppAccessNoRepReplicateur() { return _NoRepReplicateur; }
        public long GetAppAccessNoRepReplicateurUse() { return _NoRepReplicateurUse; }
        public void SetAppAccessNoRepReplicateurUse(long noRepReplicateurUse) { _NoRepReplicateurUse = noRepReplicateurUse; }
        public bool GetAppAccessQuarantaine() { return _Quarantaine; }
        public bool GetAppAccessSuspended() { return _Suspended; }
        public bool GetAppAccessTestMode() { return _TestMode; }
        public Dictionary<string, IAppConfig> GetAppAccessOptions() { return _Options; }

        /// <summary>
        /// Vrai si le secret donné est celui de l'accès
        /// </summary>
        public bool CheckSecret(string secret)
        {
            return !string.IsNullOrEmpty(_Secret) && secret == _Secret;
        }

        /// <summary>
        /// Le magasin d'applications, lu dans WebApps/AppStore.xml à côté du service (vide sans ce fichier)
        /// </summary>
        public static AppStore GetAppStoreDescription()
        {
            if (_AppStore == null)
            {
                string file = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "WebApps", "AppStore.xml");
                AppStore store = new AppStore();
                if (File.Exists(file))
                {
                    using (var reader = File.OpenRead(file))
                        store = (AppStore)new XmlSerializer(typeof(AppStore)).Deserialize(reader);
                }
                _AppStore = store;
            }
            return _AppStore;
        }

        /// <summary>
        /// L'accès de ce GUID si le secret est le sien ; null sinon
        /// </summary>
        public static MetierAppAccess LoadFromGuidAndSecret(ContexteMetier ctx, string guid, string secret)
        {
            MetierAppAccess access = Load(ctx, "guid = {0}", guid);
            return access != null && access.CheckSecret(secret) ? access : null;
        }

        /// <summary>
        /// Le cache des accès par numéro, vidé quand la table app_access change
        /// </summary>
        public static MetierCache<long, MetierAppAccess> GetCacheApp(ReplicationCaches store)
        {
            return MetierCache<long, MetierAppAccess>.Get(store, "app_access", (ctx, no) => Load(ctx, "no_app_access = {0}", no), "app_access");
        }

        private static MetierAppAccess Load(ContexteMetier ctx, string where, object value)
        {
            MetierAppAccess access = null;
            ctx.SqlForEach("SELECT * FROM app_access WHERE " + where, r => access = FromRow(r), value);
            return access;
        }

        private static MetierAppAccess FromRow(DbDataReader r)
        {
            var columns = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < r.FieldCount; i++)
                columns[r.GetName(i)] = r.IsDBNull(i) ? null : r.GetValue(i);
            object Column(string name) => columns.TryGetValue(name, out object v) ? v : null;
            long Long(string name) => Column(name) == null ? 0 : Convert.ToInt64(Column(name));
            bool Bool(string name) => Column(name) != null && (Column(name) is bool b ? b : Convert.ToInt64(Column(name)) != 0);

            var access = new MetierAppAccess
            {
                _No = Long("no_app_access"),
                _Guid = Convert.ToString(Column("guid")) ?? "",
                _Secret = Convert.ToString(Column("secret")) ?? "",
                _Title = Convert.ToString(Column("title")) ?? "",
                _NoProfil = Long("no_profil"),
                _NoRepReplicateur = Long("no_rep_replicateur"),
                _NoRepReplicateurUse = Long("no_rep_replicateur_use"),
                _Quarantaine = Bool("quarantaine"),
                _Suspended = Bool("suspended"),
                _TestMode = Bool("test_mode"),
                IsOnlyRoot = Bool("only_root"),
                IsValidOnlyOnOwnRep = !Bool("multirep"),
            };

            string options = Convert.ToString(Column("options"));
            if (!string.IsNullOrEmpty(options))
                access._Options = JsonConvert.DeserializeObject<Dictionary<string, IAppConfig>>(options, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All }) ?? access._Options;

            string[] appsId = (Convert.ToString(Column("apps_id")) ?? "").Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            access.AppsInfo = appsId.Select(id => GetAppStoreDescription().Products.FirstOrDefault(p => p.Id == id)).Where(p => p != null).ToArray();
            var granted = new HashSet<string>();
            foreach (AppInfo app in access.AppsInfo)
                foreach (string api in app.Api ?? new string[0])
                    granted.Add(api);
            access.GrantedApi = granted;
            return access;
        }

        /// <summary>
        /// Enregistre le service de réplication qui a servi l'accès en dernier (par le réplicateur)
        /// </summary>
        public void Sauvegarde(ContexteMetier ctx, bool checkData)
        {
            ctx.SendToReplicateur(new InstructionUpdate("app_access", new[] { new Field("no_rep_replicateur_use", _NoRepReplicateurUse) }, _No));
        }
    }
}
