using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using LoadResources;
using norroZo.Core;
using RepGestionBase;
using RepMetier;
using TemplateObjet.ParamsControl;
using TemplateObjet.SystemCaches;

namespace norroZo.Parametre
{
    /// <summary>
    /// Valeurs des paramètres (ParamsSet) stockées dans les tables params_* : params_base for the
    /// whole base, params_magasin for a store, params_profil for a profile, params_magasin_profil
    /// for a profile in a store. A value is the text of params_value; the most specific table that
    /// holds the key gives it (store-profile, profile, store, base), else the parameter's default.
    /// The rows of one table (the one the object writes) are read and saved as a business object
    /// through the replication; the others are only read.
    /// </summary>
    public class MetierParametre : CMetier, IParamsValues
    {
        /// <summary>
        /// Tables dont dépendent les paramètres en cache
        /// </summary>
        private static readonly string[] Tables = { "params_base", "params_magasin", "params_profil", "params_magasin_profil", "profil" };

        private readonly string _Table;
        private readonly Dictionary<string, object> _Owner;
        private TClassTables _Params;

        /// <summary>
        /// Valeurs des tables plus précises que celle écrite (store-profile over profile)
        /// </summary>
        private readonly Dictionary<string, string> _Dessus = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Valeurs des tables moins précises (store, base), the first one holding a key giving it
        /// </summary>
        private readonly Dictionary<string, string> _Dessous = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private ParamsSet _Set;
        private IOLicence.IOLicence _Licence;
        private LocalComportement _LocalComportement;

        /// <param name="Table">table écrite (params_base, params_magasin or params_profil)</param>
        /// <param name="Owner">its owner columns (no_magasin, no_profil) with their values, given to new rows</param>
        private MetierParametre(string Table, Dictionary<string, object> Owner) : base(false)
        {
            _Table = Table;
            _Owner = Owner;
            NewMetier();
        }

        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _Params = new TClassTables(Parent, new TRefTable(_Table), ContexteCMetier);
            return new TClassTable[] { _Params };
        }

        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            return new List<int>();
        }

        #region Chargement

        /// <summary>
        /// Paramètres d'un magasin : its params_magasin rows (written by SetValue and Sauvegarde)
        /// over those of the base. Without a store number, those of the base (params_base).
        /// </summary>
        public static MetierParametre LoadFromRepMagasin(ContexteMetier Contexte, IOLicence.IOLicence Licence, ParamsSet Set, string No_Magasin)
        {
            long noMagasin;
            MetierParametre parametres;
            if (long.TryParse(No_Magasin, out noMagasin))
            {
                parametres = new MetierParametre("params_magasin", new Dictionary<string, object> { { "no_magasin", noMagasin } });
                parametres.No_Magasin = No_Magasin;
                parametres.LoadTable(Contexte, "params_magasin.no_magasin = " + noMagasin);
                parametres.LoadValues(Contexte, parametres._Dessous, "SELECT params_key, params_value FROM params_base WHERE quarantaine = 0");
            }
            else
            {
                parametres = new MetierParametre("params_base", new Dictionary<string, object>());
                parametres.No_Magasin = "";
                parametres.LoadTable(Contexte, null);
            }
            parametres._Licence = Licence;
            parametres._Set = Set;
            return parametres;
        }

        /// <summary>
        /// Paramètres généraux du service (those of its store over those of the base), kept in the
        /// service's caches until a params table changes.
        /// </summary>
        public static MetierParametre GetCacheParameters(ContexteMetier Contexte)
        {
            return GetCacheParameters(Contexte, null);
        }

        /// <summary>
        /// Paramètres d'un profil : its rows (params_profil, written by SetValue and Sauvegarde),
        /// under those of the profile in its store and over those of its store and of the base;
        /// kept in the service's caches until a params table or the profiles change. The
        /// profile's store is its own, or the service's when it has none.
        /// </summary>
        public static MetierParametre GetCacheParameters(ContexteMetier Contexte, string No_Profil)
        {
            ReplicationCaches store = Contexte.CacheStore;
            if (store == null)
            {
                return LoadParameters(Contexte, No_Profil);
            }
            return MetierCache<string, MetierParametre>.Get(store, "parametres", (ctx, no) => LoadParameters(ctx, no == "" ? null : no), Tables)
                .Fetch(Contexte, No_Profil ?? "");
        }

        private static MetierParametre LoadParameters(ContexteMetier Contexte, string No_Profil)
        {
            string noMagasinService = Contexte.Daemon?.Config?.RemoteConfiguration?.NoMagasin ?? "";
            long noProfil;
            if (No_Profil == null || !long.TryParse(No_Profil, out noProfil))
            {
                MetierParametre service = LoadFromRepMagasin(Contexte, Contexte.IOLicence, Contexte.ParamsSet, noMagasinService);
                service.No_Profil = No_Profil ?? "";
                return service;
            }

            string username = "";
            long noMagasin = 0;
            Contexte.SqlForEach("SELECT utilisateur, COALESCE(no_magasin, 0) FROM profil WHERE no_profil = {0}", r =>
            {
                username = r.GetString(0);
                noMagasin = Convert.ToInt64(r.GetValue(1));
            }, noProfil);
            if (noMagasin == 0)
            {
                long.TryParse(noMagasinService, out noMagasin);
            }

            var parametres = new MetierParametre("params_profil", new Dictionary<string, object> { { "no_profil", noProfil } });
            parametres.No_Profil = No_Profil;
            parametres.No_Magasin = noMagasin == 0 ? "" : noMagasin.ToString(CultureInfo.InvariantCulture);
            parametres._Username = username;
            parametres._Licence = Contexte.IOLicence;
            parametres._Set = Contexte.ParamsSet;
            parametres.LoadTable(Contexte, "params_profil.no_profil = " + noProfil);
            if (noMagasin != 0)
            {
                parametres.LoadValues(Contexte, parametres._Dessus, "SELECT params_key, params_value FROM params_magasin_profil WHERE no_magasin = {0} AND no_profil = {1} AND quarantaine = 0", noMagasin, noProfil);
                parametres.LoadValues(Contexte, parametres._Dessous, "SELECT params_key, params_value FROM params_magasin WHERE no_magasin = {0} AND quarantaine = 0", noMagasin);
            }
            parametres.LoadValues(Contexte, parametres._Dessous, "SELECT params_key, params_value FROM params_base WHERE quarantaine = 0");
            return parametres;
        }

        /// <summary>
        /// Lit les lignes de la table écrite (those not in quarantine).
        /// </summary>
        private void LoadTable(ContexteMetier Contexte, string Condition)
        {
            string condition = _Table + ".quarantaine = 0";
            if (!string.IsNullOrEmpty(Condition))
            {
                condition = Condition + " AND " + condition;
            }
            Load(Contexte, new ChampWhere(_Table, condition));
        }

        /// <summary>
        /// Ajoute les valeurs de la requête (key, value) that are not already in Valeurs.
        /// </summary>
        private void LoadValues(ContexteMetier Contexte, Dictionary<string, string> Valeurs, string Sql, params object[] Args)
        {
            Contexte.SqlForEach(Sql, r =>
            {
                string key = r.GetString(0);
                if (!r.IsDBNull(1) && !Valeurs.ContainsKey(key))
                {
                    Valeurs.Add(key, r.GetString(1));
                }
            }, Args);
        }

        #endregion

        #region Valeurs

        /// <summary>
        /// Les paramètres connus
        /// </summary>
        public ParamsSet Set
        {
            get { return _Set; }
        }

        /// <summary>
        /// Ligne de la table écrite pour cette clé, or null
        /// </summary>
        private TClassTable Ligne(string Params_Key)
        {
            foreach (TClassTable ligne in _Params)
            {
                if (string.Equals((string)ligne["params_key"], Params_Key, StringComparison.OrdinalIgnoreCase))
                {
                    return ligne;
                }
            }
            return null;
        }

        /// <summary>
        /// Texte de la valeur, or null when no table holds the key
        /// </summary>
        private string Texte(string Params_Key)
        {
            string texte;
            if (_Dessus.TryGetValue(Params_Key, out texte))
            {
                return texte;
            }
            TClassTable ligne = Ligne(Params_Key);
            if (ligne != null && ligne["params_value"] != null)
            {
                return (string)ligne["params_value"];
            }
            return _Dessous.TryGetValue(Params_Key, out texte) ? texte : null;
        }

        private Param Descripteur(string Params_Key)
        {
            return _Set == null ? null : _Set[Params_Key];
        }

        /// <summary>
        /// Valeur du paramètre, of the type of its default value; its default value when no table
        /// holds it, or when its text does not convert. An unknown parameter gives its text (null
        /// when none).
        /// </summary>
        public object GetValue(string Params_Key)
        {
            Param param = Descripteur(Params_Key);
            string texte = Texte(Params_Key);
            if (param == null)
            {
                return texte;
            }
            if (texte == null)
            {
                return param.DefaultValue;
            }
            return ConvertParamValueFromString(texte, Params_Key) ?? param.DefaultValue;
        }

        /// <summary>
        /// Valeur du texte pour ce paramètre, of the type of its default value (a yes/no also
        /// reads "1" and "0"); null when the parameter is unknown or the text does not convert.
        /// </summary>
        public object ConvertParamValueFromString(string Value, string Params_Key)
        {
            Param param = Descripteur(Params_Key);
            if (param == null)
            {
                return null;
            }
            if (param.DefaultValue == null || param.DefaultValue is string)
            {
                return Value;
            }
            return Convertir(Value, param.DefaultValue.GetType());
        }

        /// <summary>
        /// Texte en valeur du type ; null when it does not convert.
        /// </summary>
        private static object Convertir(string Value, Type Type)
        {
            if (Value == null)
            {
                return null;
            }
            if (Type == typeof(string))
            {
                return Value;
            }
            if (Type == typeof(bool))
            {
                if (Value == "1")
                {
                    return true;
                }
                if (Value == "0")
                {
                    return false;
                }
            }
            try
            {
                return TypeDescriptor.GetConverter(Type).ConvertFromInvariantString(Value);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Valeur en texte, as it is stored (invariant culture)
        /// </summary>
        private static string EnTexte(object Value)
        {
            if (Value == null)
            {
                return null;
            }
            if (Value is string)
            {
                return (string)Value;
            }
            return TypeDescriptor.GetConverter(Value.GetType()).ConvertToInvariantString(Value);
        }

        public T Get<T>(string Params_Key)
        {
            object value = GetValue(Params_Key);
            if (value is T)
            {
                return (T)value;
            }
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            object converti = value is string ? Convertir((string)value, type) : value == null ? null : Convertir(EnTexte(value), type);
            return converti == null ? default(T) : (T)converti;
        }

        public bool GetBool(string Params_Key)
        {
            return Get<bool>(Params_Key);
        }

        public Color GetColor(string Params_Key)
        {
            return Get<Color>(Params_Key);
        }

        public DateTime GetDateTime(string Params_Key)
        {
            return Get<DateTime>(Params_Key);
        }

        public decimal GetDecimal(string Params_Key)
        {
            return Get<decimal>(Params_Key);
        }

        public Font GetFont(string Params_Key)
        {
            return Get<Font>(Params_Key);
        }

        public int GetInt32(string Params_Key)
        {
            return Get<int>(Params_Key);
        }

        public long GetInt64(string Params_Key)
        {
            return Get<long>(Params_Key);
        }

        /// <summary>
        /// Valeur en texte ; "" when there is none.
        /// </summary>
        public string GetString(string Params_Key)
        {
            return EnTexte(GetValue(Params_Key)) ?? "";
        }

        /// <summary>
        /// Donne cette valeur au paramètre dans la table écrite (a new row when the key has none
        /// there); Sauvegarde writes it.
        /// </summary>
        public void SetValue(string Params_Key, object Params_Value)
        {
            TClassTable ligne = Ligne(Params_Key);
            if (ligne == null)
            {
                ligne = _Params.AddNewClassTable();
                foreach (KeyValuePair<string, object> owner in _Owner)
                {
                    ligne[owner.Key] = owner.Value;
                }
                ligne["params_key"] = Params_Key;
            }
            ligne["params_value"] = EnTexte(Params_Value);
        }

        /// <summary>
        /// Enregistre les valeurs changées through the replication.
        /// </summary>
        void IParamsValues.Sauvegarde(IContexteMetier IContexteMetier)
        {
            Sauvegarde((ContexteMetier)IContexteMetier, true);
        }

        #endregion

        #region Session

        private string _Username = "";

        public bool Drafting { get; set; }

        public IOLicence.IOLicence Licence
        {
            get { return _Licence; }
        }

        public string No_Magasin { get; set; }

        public string No_Profil { get; set; }

        /// <summary>
        /// No filter is imposed on the profile through its parameters.
        /// </summary>
        public string XmlFilter
        {
            get { return ""; }
        }

        public string Username
        {
            get { return _Username; }
        }

        public DateTime ValidityDate
        {
            get { return DateTime.MaxValue; }
        }

        public DateTime LimitDate
        {
            get { return DateTime.MaxValue; }
        }

        public DateTime LimitDateExercice
        {
            get { return DateTime.MaxValue; }
        }

        public CultureInfo ProfilCulture
        {
            get { return LoadPack.CurrentCulture; }
        }

        public LocalComportement LocalComportement
        {
            get
            {
                if (_LocalComportement == null)
                {
                    _LocalComportement = new LocalComportement(this);
                }
                return _LocalComportement;
            }
        }

        public CacheBase SystemCache
        {
            get { return _Set?.SystemCache; }
        }

        public IOLicence.TokenKind? ProfilToken
        {
            get { return null; }
        }

        #endregion
    }
}
