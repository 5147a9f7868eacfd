using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Data;
using System.Reflection;
using System.Text;
using WebServiceCore.API;
using EmbeddedHttpServer.Core;
using LoadResources;
using System.Globalization;
using Newtonsoft.Json;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using Filters;
using Filters.Extractor;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using RazorEngine;
using RazorEngine.Templating;
using RepCommon;

namespace RepDaemon.WebService2
{
    public abstract class ConnecteurWebFrom
    {
        public class DataCommande // LIST pour le filtrage
        {
            public int take;
            public int skip;
            public int page;
            public int pageSize;
            public DataSort[] sort;
            public DataFilter filter;
            public DataCommande(){}
        }
        public class DataSort
        {
            public string field = "";
            public string dir = "desc";
            public DataSort() { }

        }
        public class DataFilter
        {
            public DataFilters[] filters;
            public string logic = "and";
            public string GetAddWhere()
            {
                StringBuilder sb_filter = new StringBuilder();
                if (filters != null)
                {
                    for (int i = 0; i < filters.Length; i++)
                    {
                        DataFilters DF = filters[i];
                        sb_filter.Append(DF.GetAddWhere());
                        if (i != filters.Length - 1)
                        {
                            sb_filter.Append(" ");
                            sb_filter.Append(logic);
                            sb_filter.Append(" ");
                        }
                    }
                }
                return sb_filter.ToString();
            }
            public DataFilter() { }
        }
        public class DataFilters
        {            
            public bool ignoreCase;
            public string value = "";
            [System.Xml.Serialization.XmlAttribute("operator")]
            public string Operator = "contains";
            public string field="";
            public string GetAddWhere()
            {
                StringBuilder sb_filter = new StringBuilder();
                string valeurSql = value?.Replace("'", "''");
                if (!EstIdentifiantSql(field))
                    throw new ArgumentException("field");
                sb_filter.Append(field);
                switch (Operator.ToLower())
                {
                    case "eq":
                        sb_filter.Append(" = '");
                        sb_filter.Append(valeurSql);
                        sb_filter.Append("'");
                        break;
                    case "neq":
                        sb_filter.Append(" <> '");
                        sb_filter.Append(valeurSql);
                        sb_filter.Append("'");
                        break;
                    case "isnull":
                        sb_filter.Append(" is null");
                        break;
                    case "isnotnull":
                        sb_filter.Append(" is not null");
                        break;
                    case "isempty":
                        sb_filter.Append(" = ''");
                        break;
                    case "isnotempty":
                        sb_filter.Append(" <> ''");
                        break;
                    case "isnullorempty":
                        sb_filter.Insert(0, "(");
                        sb_filter.Append(" is null or ");
                        sb_filter.Append(field);
                        sb_filter.Append(" = '')");
                        break;
                    case "isnotnullorempty":
                        sb_filter.Insert(0, "(");
                        sb_filter.Append(" is not null or ");
                        sb_filter.Append(field);
                        sb_filter.Append(" <> '')");
                        break;
                    default:
                        if (Operator.ToLower() == "neq" || Operator.ToLower() == "doesnotcontain")
                            sb_filter.Append(" not ");                        
                        if (ignoreCase)
                        {
                            sb_filter.Append(" ilike '");
                        }
                        else
                        {
                            sb_filter.Append(" ilike '");
                        }
                        switch (Operator.ToLower())
                        {
                            case "doesnotcontain":
                            case "contains":
                                sb_filter.Append("%");
                                sb_filter.Append(valeurSql);
                                sb_filter.Append("%");
                                break;
                            case "endswith":
                                sb_filter.Append("%");
                                sb_filter.Append(valeurSql);
                                break;
                            case "startswith":
                                sb_filter.Append(valeurSql);
                                sb_filter.Append("%");
                                break;
                        }
                        sb_filter.Append("'");

                        break;
                }
                return sb_filter.ToString();
            }
            public DataFilters() { }
        }
        public class ValeurCombo
        {
            public string ID="";
            public string Name="";

            public ValeurCombo(){}
            public ValeurCombo(string id, string name)
            {
                this.ID = id;
                this.Name = name;
            }            
        }
        public class ComAPIBrowser : SerializableJSON<ComAPIBrowser>
        {
            public string Guid = "";
            public int Width;
            public int Height;
            public string SQLWhere = "";
            public bool AffichePhoto = true;
            public PhotoSize PhotoSize = PhotoSize.k48;            
            public int Page = 1;
            public int IndiceVue;
            public long[] NoSelection;
            public long NoProfil = 16384;
            public bool IsFiltre;
            public bool IsCaisse;
        }
        public class ComAPI : SerializableJSON<ComAPI>
        {
            public string Guid = "";
            public int Width;
            public int Height;
        }
        public class GridGUIDParams : SerializableJSON<GridGUIDParams>
        {
            public int version;
            public object[] columns;
            public object[] schemaModelFields;
            public object[] DataFixe;
            public string ProcUI;
            public string templateRow;
            public string altRowTemplate;
            public object Tooltip;
            public string ProcCal;
            public SQLInfo[] SQLLibre;
            public string OrderUnion;
            public object ValueAxis;
            public object CategoryAxis;
            public Serie[] Series;


            public class SQLInfo
            {
                public string Query = "";
                public string Filtre = "";
                public string QueryFiltre = "";
            }
            public class Serie
            {
                public string Titre;
                public SQLInfo[] SQL;
                internal string Categorie;
                public string categoriesName;
                public string Axis;
                public string Type;
                public string OrderUnion;
                public object labels;
            }
            public TypeDonne TypeGrid = TypeDonne.Fixe;
            public enum TypeDonne
            {
                GridSql, Fixe, ProcUI, Graphe, SqlLibre
            }
            public string Titre = "";
            public string Typegraphe = "column";
            public bool Legendvisible=true;

            public string GUID = "";
            public bool MultiSelect = false;
            public string FiltrePrincipal = "";
            public string SqlFROM = "";
            public string No_Reference = "";
            public string SQLColonnes = "";
            public string SQLWhere = "";
            public bool View = false;
            public string ViewTemplate = "";
            public string ViewCSS = "";
            public int ViewBlockW = 180;
            public int ViewBlockHPlusPhoto = 0;
            public int ViewBlockMinH = 60;
            public List<string> ListColonneTemplate = new List<string>();
            public Colonne ColonnePhoto;
            public List<Colonne> ListColonne = new List<Colonne>();
            public string ListCSS = "";
            public int ListMinH = 60;
            public string SortDefaut = "";

        internal int MaxCpp = 1;
            internal List<TFitreActif> FiltreActif = new List<TFitreActif>();
            internal class TFitreActif
            {
                public int index;
                public string champ { get { return Type + ":" + Recherche; } }
                public string Recherche = "";
                public string Type = "";
            }

            public GridGUIDParams(string GUID)
            {
                this.GUID = GUID;
            }
            public GridGUIDParams() { }
            public string GetSQLCount()
            {
                return String.Format("SELECT count(*) FROM {0}", SqlFROM);
            }
            public string GetSQLRequete(RepGestionBase.ContexteMetier ContexteMetier)
            {
                return String.Format("SELECT {0} as no_reference, {1}, {2} as c40 FROM {3}", No_Reference, SQLColonnes, ColonneQuarantaine(ContexteMetier), SqlFROM);
            }

            string _ColonneQuarantaine;
            public string ColonneQuarantaine(RepGestionBase.ContexteMetier ContexteMetier)
            {
                if (_ColonneQuarantaine != null)
                    return _ColonneQuarantaine;
                FilterComponent FilterComponent = new UserFilterComponent(ContexteMetier);
                FilterComponent.FilterQuery("FROM " + SqlFROM);
                _ColonneQuarantaine = FilterComponent.ColonneQuarantaine;
                return _ColonneQuarantaine;
            }
            public string SqlQuarantaine(RepGestionBase.ContexteMetier ContexteMetier)
            {
                FilterComponent FilterComponent = new UserFilterComponent(ContexteMetier);
                FilterComponent.FilterQuery("FROM " + SqlFROM);
                _ColonneQuarantaine = FilterComponent.ColonneQuarantaine;
                return FilterComponent.SQLFilter;
            }



            public class Colonne
            {
                public List<ChampRecherche> ChampRecherches = new List<ChampRecherche>();
                public string template = "";
                public string field = "";
                public string title = "";
                public bool sortable = true;
                public bool hidden = false;
                public string Add = "";
                public string GetHtml(IParamsValues IParamsValues)
                {
                    StringBuilder sb = new StringBuilder();
                    if (template != "")
                        sb.AppendFormat("template: kendo.template($(\"#{0}\").html()),", template);
                    if (ParamNom != "")
                        sb.AppendFormat("title: \"{0}\",", IParamsValues.GetString(ParamNom));
                    else
                        sb.AppendFormat("title: \"{0}\",", title);
                    sb.AppendFormat("field: \"{0}\",", field);
                    if (!sortable)
                        sb.AppendFormat("sortable: {0},", sortable.ToString().ToLower());
                    if (hidden)
                        sb.AppendFormat("hidden: {0},", hidden.ToString().ToLower());
                    if (Add != "")
                        sb.Append(Add);
                    return sb.ToString();
                }
                public string ParamTypeUtilisation = "";
                public string ParamNom = "";
                public Colonne()
                {

                }
                public Colonne(string field, string title, bool sortable = true, bool hidden = false, string template = "", string add = "", string ParamTypeUtilisation = "", string ParamNom="")
                {
                    this.field = field;
                    this.title = title;
                    this.hidden = hidden;
                    this.sortable = sortable;
                    this.template = template;
                    this.Add = add;
                    this.ParamTypeUtilisation = ParamTypeUtilisation;
                    this.ParamNom = ParamNom;
                }
                public void AddChamp(string Nom, string NomCourt, string SQL)
                {
                    ChampRecherches.Add(new ChampRecherche(Nom, NomCourt, SQL));
                }
            }
            public class ChampRecherche
            {
                public string Nom = "";
                public string  SQL = "";
                public string NomCourt = "";

                public ChampRecherche()
                {
                }

                public ChampRecherche(string Nom, string NomCourt, string SQL)
                {
                    this.Nom = Nom;
                    this.NomCourt = NomCourt;
                    this.SQL = SQL;
                }
            }
        }
        public class ParamsBrowse : SerializableXml<ParamsBrowse>
        {
            public readonly string GUID = "";            
            public bool MultiSelect = false;
            public string FiltrePrincipal = "";
            public string SqlFROM = "";
            public string No_Reference = "";
            public string SQLColonnes = "";
            public string SQLWhere = "";
            public bool View = false;
            public string ViewTemplate = "";
            public string ViewCSS = "";
            public int ViewBlockW = 180;
            public int ViewBlockHPlusPhoto = 0;
            public int ViewBlockMinH = 60;
            public List<string> ListColonneTemplate = new List<string>();
            public Colonne ColonnePhoto;
            public List<Colonne> ListColonne = new List<Colonne>();
            public string ListCSS = "";
            public int ListMinH = 60;
            public string SortDefaut = "";

            internal int MaxCpp = 1;
            internal List<TFitreActif> FiltreActif = new List<TFitreActif>();
            internal class TFitreActif
            {
                public int index;
                public string champ
                {
                    get { return Type + ":" + Recherche; }
                }

                public string Recherche = "";
                public string Type = "";
            }

            public ParamsBrowse(string GUID)
            {
                this.GUID = GUID;
            }
            public ParamsBrowse() { }
            public string GetSQLCount()
            {
                return String.Format("SELECT count(*) FROM {0}", SqlFROM);
            }
            public string GetSQLRequete(RepGestionBase.ContexteMetier ContexteMetier)
            {
                return String.Format("SELECT {0} as no_reference, {1}, {2} as c40 FROM {3}", No_Reference, SQLColonnes, ColonneQuarantaine(ContexteMetier), SqlFROM);
            }

            string _ColonneQuarantaine;
            public string ColonneQuarantaine(RepGestionBase.ContexteMetier ContexteMetier)
            {
                if (_ColonneQuarantaine != null)
                    return _ColonneQuarantaine;
                FilterComponent FilterComponent = new UserFilterComponent(ContexteMetier);
                FilterComponent.FilterQuery("FROM " + SqlFROM);
                _ColonneQuarantaine = FilterComponent.ColonneQuarantaine;
                return _ColonneQuarantaine;
            }
            public string SqlQuarantaine(RepGestionBase.ContexteMetier ContexteMetier)
            {
                FilterComponent FilterComponent = new UserFilterComponent(ContexteMetier);
                FilterComponent.FilterQuery("FROM " + SqlFROM);
                _ColonneQuarantaine = FilterComponent.ColonneQuarantaine;
                return FilterComponent.SQLFilter;
            }

            public class Colonne
            {
                public List<ChampRecherche> ChampRecherches = new List<ChampRecherche>();
                public string template = "";
                public string field = "";
                public string title = "";
                public bool sortable = true;
                public bool hidden = false;
                public string Add = "";
                public string GetHtml(IParamsValues IParamsValues)
                {
                    StringBuilder sb = new StringBuilder();
                    if (template != "")
                        sb.AppendFormat("template: kendo.template($(\"#{0}\").html()),", template);
                    if (ParamNom != "")
                        sb.AppendFormat("title: \"{0}\",", IParamsValues.GetString(ParamNom));
                    else
                        sb.AppendFormat("title: \"{0}\",", title);
                    sb.AppendFormat("field: \"{0}\",", field);
                    if (!sortable)
                        sb.AppendFormat("sortable: {0},", sortable.ToString().ToLower());
                    if (hidden)
                        sb.AppendFormat("hidden: {0},", hidden.ToString().ToLower());
                    if (Add != "")
                        sb.Append(Add);
                    return sb.ToString();
                }
                public string ParamTypeUtilisation = "";
                public string ParamNom = "";
                public Colonne()
                {

                }
                public Colonne(string field, string title, bool sortable = true, bool hidden = false, string template = "", string add = "", string ParamTypeUtilisation = "", string ParamNom = "")
                {
                    this.field = field;
                    this.title = title;
                    this.hidden = hidden;
                    this.sortable = sortable;
                    this.template = template;
                    this.Add = add;
                    this.ParamTypeUtilisation = ParamTypeUtilisation;
                    this.ParamNom = ParamNom;
                }
                public void AddChamp(string Nom, string NomCourt, string SQL)
                {
                    ChampRecherches.Add(new ChampRecherche(Nom, NomCourt, SQL));
                }
            }
            public class ChampRecherche
            {
                public string Nom = "";
                public string SQL = "";
                public string NomCourt = "";

                public ChampRecherche()
                {
                }

                public ChampRecherche(string Nom, string NomCourt, string SQL)
                {
                    this.Nom = Nom;
                    this.NomCourt = NomCourt;
                    this.SQL = SQL;
                }
            }
        }
        public class DataCommandeUI : SerializableJSON<DataCommandeUI>
        {
            public string Action = "";
            public string[] ActionRef;

            public DataCommandeUI() { }
            public DataCommandeUI(string action,params string[] actionRef)
            {
                this.Action = action;
                this.ActionRef = actionRef;
            }

            public string JsonURL()
            {
                return System.Web.HttpUtility.UrlEncode(this.ToPrettyJSON());
            }
        }

        public static string FormatPrix(RepGestionBase.ContexteMetier ContexteMetier, decimal valeur, string symbole)
        {
            return string.Format("{0:############0." + "0000".Substring(0, ContexteMetier.UserParams.LocalComportement.TailleDecimal) + "} {1}", valeur, symbole);
        }
        private static bool EstIdentifiantSql(string texte)
        {
            if (string.IsNullOrEmpty(texte))
                return false;
            foreach (char c in texte)
            {
                if (!char.IsLetterOrDigit(c) && c != '_' && c != '.')
                    return false;
            }
            return true;
        }
        public const string droitUI = "droit:Connected";
        static Dictionary<string, GridGUIDParams> GuidUI = new Dictionary<string, GridGUIDParams>();
        static int NbBrowseUI = _InitUI();
        static Dictionary<string, ParamsBrowse> GuidBrowses = new Dictionary<string, ParamsBrowse>();
        static int NbBrowse = _Init();
        protected internal EmbeddedHttpServer.Core.HttpValues _HttpValues;
        protected internal HttpResponse _HttpResponse;
        const string LectureRights = "droit:NoRightsNeeded";
        [PHCAPIAttribute(droitUI)]
        [PHCAPIMethodDocAttribute("Retourne les parametres programme", iReturnComment: "returne une page de transport")]
        public string GetPolarisParams(RepGestionBase.ContexteReplicateur ContexteMetier, HttpResponse HttpResponse)
        {                        
            StringBuilder transport = new StringBuilder();            
            var resp = new Dictionary<string, object>()
            {
                { "IsTLR", ContexteMetier.IsTLR },
                { "ProfilToken", ContexteMetier.UserParams.ProfilToken?.ToString() },                
            };
            if (ContexteMetier.UserParams.No_Profil != null && ContexteMetier.UserParams.No_Profil != "")
            {
                norteRo.Metier.BaseSetup.MetierProfil metierProfil = norteRo.Metier.BaseSetup.MetierProfil.LoadFromProfil(ContexteMetier, ContexteMetier.UserParams.No_Profil, null, null, null);
                resp.Add("ProfilMagasin", metierProfil.GetProfilNoMagasin().ToString());

            }
            else
            {
                resp["ProfilToken"] = ContexteMetier.UserParams.ProfilToken?.ToString();
                resp.Add("ProfilMagasin", ContexteMetier.UserParams.No_Magasin);
            }
            resp.Add("version", LoadPack.ProductVersionToString() + " " + (LoadPack.Beta ? "RC" : ""));

            var ListRights = ContexteMetier.Rights.GetActifRights();
            foreach (var RIGHT in ListRights)
            {
                resp.Add("droit-" + RIGHT.ToString(), "true");
            }
            HttpResponse.ContentType = "application/json";
            return SerializableJSON<Dictionary<string, object>>.ToJSON(resp).ToString();
        }


        #region Def grid

        protected static GridGUIDParams ReadGridGUID(string GridGUIDName)
        {
            Stream stream = Assembly.GetCallingAssembly().GetManifestResourceStream(GridGUIDName);
            if (stream == null)
                throw new Exception(LoadPack.StringFormat("Le script de modification de base nommé «{0}» est introuvable !", GridGUIDName));
            string returnValue = new StreamReader(stream, Encoding.UTF8).ReadToEnd();
            try
            {
                return JsonConvert.DeserializeObject<GridGUIDParams>(returnValue);
            }
            catch
            {
                return null;
            }
        }
        static int _InitUI()
        {
            foreach (string resName in Assembly.GetCallingAssembly().GetManifestResourceNames())
            {
                if (resName.IndexOf("GridGUID") >= 0)
                {
                    GridGUIDParams gridguidp = ReadGridGUID(resName);
                    if (gridguidp != null)
                    {
                        JsonConvert.SerializeObject(gridguidp, Formatting.Indented);
                        GuidUI.Add(gridguidp.GUID, gridguidp);
                    }
                }
            }
            return GuidUI.Count;
        }
        protected GridGUIDParams GetGuidUI(string GUID, IParamsValues userParams, string licenceID)
        {
            if (GUID == "{91BAC2BD-6485-4130-BA40-5227679C9C27}" && licenceID.ToLower() == "XX-X0-00000-0000".ToLower())
                GUID = "{3244B0D0-C9A3-45D9-95A4-54D2F4DDFEFF}";

        if (GuidUI.ContainsKey(GUID))
                return GuidUI[GUID];
            return null;
        }
        
        void AddTableJSON(StringBuilder transport, string name, object[] tables)
        {
            if (tables == null)
                return;
            transport.AppendFormat(",\"{0}\":[", name);
            int cpt = 0;
            foreach (object tablename in tables)
            {
                if (cpt > 0)
                    transport.Append(",");
                transport.Append(tablename.ToString());
                cpt++;
            }
            transport.Append("]");
        }
        void AddObjectJSON(StringBuilder transport, string name, object Object)
        {
            if (Object == null)
                return;
            transport.AppendFormat(",\"{0}\":", name);
            transport.Append(Object.ToString());
        }

        string _GetRef(GridGUIDParams paramsbrowse, GridGUIDParams.TFitreActif fa)
        {
            foreach (GridGUIDParams.Colonne Col in paramsbrowse.ListColonne)
            {
                foreach (GridGUIDParams.ChampRecherche Ch in Col.ChampRecherches)
                {
                    if (Ch.NomCourt.ToLower().Trim() == fa.Type.ToLower().Trim() || Ch.Nom.ToLower().Trim() == fa.Type.ToLower().Trim())
                        return Ch.SQL;
                }
            }
            return "";
        }
        string _GetType(GridGUIDParams paramsbrowse, string reftype)
        {
            foreach (GridGUIDParams.Colonne Col in paramsbrowse.ListColonne)
            {
                foreach (GridGUIDParams.ChampRecherche Ch in Col.ChampRecherches)
                {
                    if (Ch.Nom.ToLower().Trim() == reftype.ToLower().Trim())
                        return Ch.NomCourt;
                }
            }
            return "reftype";
        }

        [PHCAPIAttribute(droitUI)]
        [PHCAPIMethodDocAttribute("Retour la liste la taille de la liste", iReturnComment: "returne un la lsite de donnee")]
        long GetValuesBrowseCount(RepGestionBase.ContexteMetier ContexteMetier, GridGUIDParams ParamsBrowse, string Where = "")
        {
            return (long)ContexteMetier.SQLReader(ParamsBrowse.GetSQLCount() + Where);
        }

        [PHCAPIAttribute(droitUI)]
        [PHCAPIMethodDocAttribute("Retourne les données de transport", iReturnComment: "returne une page de transport")]
        public string GetPolarisValues(RepGestionBase.ContexteReplicateur ContexteMetier, HttpResponse HttpResponse,
            [PHCAPIParamDocAttribute(IParamRequieredComment = "GUID")] string guid = null,
            [PHCAPIParamDocAttribute(IParamRequieredComment = "Filtrage")] string filtre = "",
            [PHCAPIParamDocAttribute(IParamRequieredComment = "Commande du serveur")] DataCommande dataCommande = null)
        {
            StringBuilder transport = new StringBuilder();
            GridGUIDParams paramsbrowse = GetGuidUI(guid, ContexteMetier.UserParams, ContexteMetier.IOLicence.LicenceID);
            if (paramsbrowse == null)
                return "";

            GridGUIDParams gridguidp = paramsbrowse;

            transport.Append("{\"ver\":");
            transport.Append(gridguidp.version);
            AddTableJSON(transport, "columns", gridguidp.columns);
            AddTableJSON(transport, "schemaModelFields", gridguidp.schemaModelFields);
            if (gridguidp.templateRow != null)
            {
                transport.Append(",\"templateRow\": \"");
                transport.Append(gridguidp.templateRow.Replace("\"", "\\\""));
                transport.Append("\"");
            }
            if (gridguidp.altRowTemplate != null)
            {
                transport.Append(",\"altRowTemplate\": \"");
                transport.Append(gridguidp.altRowTemplate.Replace("\"", "\\\""));
                transport.Append("\"");
            }
            transport.Append(",");

            switch (gridguidp.TypeGrid)
            {
                case GridGUIDParams.TypeDonne.SqlLibre:
                    transport.Append("\"titre\":\"");
                    transport.Append(gridguidp.Titre);
                    transport.Append("\",\"datas\": [");
                    int cptligne = 0;


                    Filters.FilterComponent FilterComponent = GetFiltrecompent(ContexteMetier, filtre);

                    ContexteMetier.SQLReader(GetQuery(ContexteMetier, gridguidp.SQLLibre, gridguidp.OrderUnion, filtre),
                        data =>
                        {
                            if (cptligne > 0)
                                transport.Append(",");
                            transport.Append("{");
                            for (int i = 0; i < data.DataReader.FieldCount; i++)
                            {
                                if (i > 0)
                                    transport.Append(",");
                                transport.Append("\"");
                                transport.Append(data.DataReader.GetName(i));
                                transport.Append("\":\"");
                                transport.Append(data.DataReader.GetString(i));
                                transport.Append("\"");

                            }
                            transport.Append("}");
                            cptligne++;
                        });

                    transport.Append("], \"count\":");
                    transport.Append(cptligne);
                    transport.Append("}");
                    break;
                case GridGUIDParams.TypeDonne.Graphe:
                    transport.Append("\"count\":");
                    transport.Append(2);

                    transport.Append(",\"titre\":\"");
                    transport.Append(gridguidp.Titre);
                    transport.Append("\",\"typegraphe\":\"");
                    transport.Append(gridguidp.Typegraphe);
                    transport.Append("\",\"legendvisible\":");
                    transport.Append(gridguidp.Legendvisible.ToString().ToLower());
                    if (gridguidp.Tooltip != null)
                    {
                        transport.Append(",\"tooltip\":");
                        transport.Append(gridguidp.Tooltip.ToString());
                    }
                    transport.Append(",\"series\": [");
                    int cptGraph = 0;
                    foreach (GridGUIDParams.Serie serie in gridguidp.Series)
                    {
                        if (cptGraph > 0)
                            transport.Append(",");

                        transport.Append("{\"name\":\"");
                        transport.Append(serie.Titre);
                        // attention on a de series comme les camemberts qui on soit axis soit oyauté en parralelle ...
                        if (serie.Axis != null && serie.Axis != "")
                        {
                            transport.Append("\",\"axis\":\"");
                            transport.Append(serie.Axis);
                        }
                        if (serie.Type != null && serie.Type != "")
                        {
                            transport.Append("\",\"type\":\"");
                            transport.Append(serie.Type);
                        }
                        transport.Append("\"");
                        AddObjectJSON(transport, "labels", serie.labels);
                        transport.Append(",\"explodeField\":\"explode");
                        transport.Append("\",\"data\":[");
                        int cptTable = 0;
                        string reqserie = GetQuery(ContexteMetier, serie.SQL, serie.OrderUnion, filtre);
                        int cpt = 0;

                        StringBuilder serieSB = new StringBuilder();
                        List<Dictionary<string, object>> listeDonnees = new List<Dictionary<string, object>>();
                        ContexteMetier.SQLReader(reqserie, data =>
                        {
                            Dictionary<string, object> Enreg = new Dictionary<string, object>();
                            for (int i = 0; i < data.DataReader.FieldCount; i++)
                            {
                                Enreg.Add(data.DataReader.GetName(i), data.DataReader.GetValue(i));
                            }
                            listeDonnees.Add(Enreg);
                        });
                        if (gridguidp.ProcCal != null && gridguidp.ProcCal != "")
                        {
                            IProcCal Proc = Activator.CreateInstance(Type.GetType(gridguidp.ProcCal)) as IProcCal;
                            listeDonnees = Proc.GetData(ContexteMetier, listeDonnees);
                        }

                        foreach (var Enreg in listeDonnees)
                        {
                            if (cptTable > 0)
                                serieSB.Append(",");
                            serieSB.Append("{");
                            DicJSON(Enreg, serieSB, ref cpt);
                            serieSB.Append("}");
                            cptTable++;
                        }
                        if (cpt > 0)
                            transport.Append(serieSB);
                        switch (gridguidp.Typegraphe)
                        {
                            case "pie":
                            case "donut":
                                break;
                            default:
                                int cptCat = 0;
                                StringBuilder CategorieSB = new StringBuilder();
                                CategorieSB.Append("[");
                                foreach (var Enreg in listeDonnees)
                                {
                                    if (cptCat > 0)
                                        CategorieSB.Append(",");
                                    if (Enreg.ContainsKey("category"))
                                        CategorieSB.Append(Enreg["category"]);
                                    cptCat++;
                                }
                                CategorieSB.Append("]");
                                serie.Categorie = CategorieSB.ToString();
                                break;
                        }


                        transport.Append("]}");
                        cptGraph++;
                    }
                    transport.Append("]");
                    if (gridguidp.ValueAxis != null)
                    {
                        transport.Append(",\"valueAxis\":");
                        transport.Append(gridguidp.ValueAxis.ToString());
                    }
                    if (gridguidp.CategoryAxis != null)
                    {
                        transport.Append(",\"categoryAxis\":");
                        string JSONCate = gridguidp.CategoryAxis.ToString();
                        foreach (GridGUIDParams.Serie Serie in gridguidp.Series)
                        {
                            if (Serie.categoriesName != null && Serie.categoriesName != "")
                                JSONCate = JSONCate.Replace("\"" + Serie.categoriesName + "\"", Serie.Categorie);
                        }
                        transport.Append(JSONCate);
                    }

                    transport.Append("}");
                    break;
                case GridGUIDParams.TypeDonne.ProcUI:
                    try
                    {
                        IProcUI ProcUI = Activator.CreateInstance(Type.GetType(gridguidp.ProcUI)) as IProcUI;
                        object[] tables = ProcUI.GetData(ContexteMetier);
                        transport.Append("\"count\":");
                        transport.Append(tables.Length);
                        AddTableJSON(transport, "data", tables);
                    }
                    catch (Exception ex)
                    {
                        ContexteMetier.Logs.Warning(ex);
                        transport.Append("\"count\":");
                        transport.Append(0);
                        transport.Append(",\"data\":");
                        transport.Append("[]");
                    }
                    transport.Append("}");
                    break;
                case GridGUIDParams.TypeDonne.Fixe:
                    if (gridguidp.DataFixe != null)
                    {
                        object[] tables = gridguidp.DataFixe;
                        transport.Append("\"count\":");
                        transport.Append(tables.Length);

                        AddTableJSON(transport, "data", tables);
                    }
                    else
                    {
                        transport.Append("\"count\":");
                        transport.Append(0);
                        transport.Append(",\"data\":");
                        transport.Append("[]");
                    }
                    transport.Append("}");
                    break;
                case GridGUIDParams.TypeDonne.GridSql:
                    StringBuilder sqlwhere = new StringBuilder();
                    if (paramsbrowse.SQLWhere != "")
                    {
                        sqlwhere.Append(" WHERE (");
                        sqlwhere.Append(paramsbrowse.SQLWhere);
                    }
                    if (filtre != "")
                    {
                        if (sqlwhere.Length > 0)
                            sqlwhere.Append(") AND (");
                        else
                            sqlwhere.Append(" WHERE (");

                        sqlwhere.Append(filtre);
                    }

                    if (dataCommande != null && dataCommande.filter != null)
                    {
                        if (sqlwhere.Length > 0)
                            sqlwhere.Append(") AND (");
                        else
                            sqlwhere.Append(" WHERE (");
                        sqlwhere.Append(dataCommande.filter.GetAddWhere());
                    }
                    if (paramsbrowse.FiltreActif != null && paramsbrowse.FiltreActif.Count > 0)
                    {

                        if (sqlwhere.Length > 0)
                            sqlwhere.Append(") AND (");
                        else
                            sqlwhere.Append(" WHERE (");
                        int cptw = 0;

                        Dictionary<string, List<GridGUIDParams.TFitreActif>> Typefiltres = new Dictionary<string, List<GridGUIDParams.TFitreActif>>();
                        foreach (var fa in paramsbrowse.FiltreActif)
                        {
                            if (!Typefiltres.ContainsKey(fa.Type))
                                Typefiltres.Add(fa.Type, new List<GridGUIDParams.TFitreActif>());
                            Typefiltres[fa.Type].Add(fa);
                        }
                        foreach (var Typefiltre in Typefiltres.Values)
                        {
                            if (cptw > 0)
                                sqlwhere.Append(" AND (");
                            else
                                sqlwhere.Append("(");
                            int cpt = 0;
                            foreach (GridGUIDParams.TFitreActif fa in Typefiltre)
                            {
                                string Ref = _GetRef(paramsbrowse, fa);
                                if (Ref == "")
                                    continue;
                                if (cpt > 0) sqlwhere.Append(" OR ");
                                sqlwhere.Append(Ref);
                                sqlwhere.Append(" ilike '");
                                sqlwhere.Append(fa.Recherche?.Replace("'", "''"));
                                sqlwhere.Append("%'");
                                cptw++;
                                cpt++;
                            }
                            sqlwhere.Append(")");
                        }
                        if (cptw == 0)
                            sqlwhere.Append("true");
                    }
                    if (sqlwhere.Length > 0)
                        sqlwhere.Append(") ");
                    transport.Append("{\"count\":");
                    transport.Append(GetValuesBrowseCount(ContexteMetier, paramsbrowse, sqlwhere.ToString()));
                    transport.Append(",\"data\":[");
                    int cpt2 = 0;
                    StringBuilder orderBy = new StringBuilder();
                    if (dataCommande != null)
                    {
                        orderBy.Append(sqlwhere);
                        orderBy.Append("ORDER BY ");                        
                        if (dataCommande.sort != null && dataCommande.sort.Length > 0)
                        {
                            StringBuilder sortsb = new StringBuilder();
                            for (int i = 0; i < dataCommande.sort.Length; i++)
                            {
                                DataSort ds = dataCommande.sort[i];
                                if (ds.dir == null || ds.dir == "") ds.dir = "desc";
                                sortsb.Append("{field:\"");
                                sortsb.Append(ds.field);
                                sortsb.Append("\", dir: \"");
                                sortsb.Append(ds.dir);
                                sortsb.Append("\"}, ");                                
                                if (!ds.field.Split(',').All(f => EstIdentifiantSql(f.Trim())) || (ds.dir.ToLower() != "asc" && ds.dir.ToLower() != "desc"))
                                    throw new ArgumentException("sort");
                                orderBy.Append(ds.field.Replace(",", " " + ds.dir + ","));
                                orderBy.Append(" ");
                                orderBy.Append(ds.dir);
                                orderBy.Append(",");
                            }
                        }
                        orderBy.Append(paramsbrowse.No_Reference);
                        ContexteMetier.SQLReader(paramsbrowse.GetSQLRequete(ContexteMetier) + String.Format(" {2} LIMIT {0} offset {1}", dataCommande.pageSize, (dataCommande.page - 1) * dataCommande.pageSize, orderBy.ToString()),
                            data =>
                            {
                                if (cpt2 > 0)
                                    transport.Append(",");
                                cpt2++;
                                transport.Append("{");
                                for (int i = 0; i < data.DataReader.FieldCount; i++)
                                {

                                    transport.Append("\"");
                                    transport.Append(data.DataReader.GetName(i));
                                    transport.Append("\":");
                                    if (!data.DataReader.IsDBNull(i))
                                    {
                                        object o = data.DataReader.GetValue(i);
                                        if (o is string || o is DateTime?)
                                        {
                                            transport.Append("\"");
                                            transport.Append(o);
                                            transport.Append("\"");
                                        }
                                        else
                                        {
                                            transport.Append(o);
                                        }

                                    }
                                    else
                                    {
                                        transport.Append("null");
                                    }
                                    if (i != data.DataReader.FieldCount - 1)
                                        transport.Append(",");
                                }
                                transport.Append("}");
                            });
                    }
                    transport.Append("]}");
                    break;
            }
            HttpResponse.ContentType = "application/json";
            return transport.ToString();
        }
        Filters.UserFilterComponent GetFiltrecompent(RepGestionBase.ContexteMetier ContexteMetier, string filtre, string filtreExterieur = "")
        {
            Filters.UserFilterComponent Filtrecompent = ContexteMetier.CreateFilter(filtreExterieur);
            AppliqueFiltre(filtre, Filtrecompent);
            return Filtrecompent;
        }

        void AppliqueFiltre(string filtre, Filters.UserFilterComponent filtrecompent)
        {
            filtre = filtre.Trim(new char[] { '"' });
            if (filtre == "" || filtre[0] != '{')
                return;
            Dictionary<string, object> dicfiltre = SerializableJSON<Dictionary<string, object>>.LoadFromJSON(filtre);
            if (dicfiltre.Count == 0)
                return;
            foreach (var Entry in dicfiltre)
            {
                
                filtrecompent.ExcludeAll(Entry.Key);
                if (Entry.Key.IndexOf("Date.") == 0)
                {
                    Dictionary<string, object> dicFiltre = (Dictionary<string, object>)Entry.Value;
                    ((DateFilter)((Dictionary<string, Filters.Extractor.Filter>)filtrecompent.RAWFilter)[Entry.Key]).Date.Mode = (FilterDateData)Enum.Parse(typeof(FilterDateData), dicFiltre["mode"].ToString());
                    if (dicFiltre.ContainsKey("AnneeX"))
                        ((DateFilter)((Dictionary<string, Filters.Extractor.Filter>)filtrecompent.RAWFilter)[Entry.Key]).Date.AnneeX = Convert.ToInt32(dicFiltre["AnneeX"]);
                }
                else
                {
                    ArrayList listeiDFiltre = (ArrayList)Entry.Value;
                    foreach (var ArrayItem in listeiDFiltre)
                    {
                        filtrecompent.Include(Entry.Key, ArrayItem.ToString());
                    }
                }
            }
        }
        string GetQuery(RepGestionBase.ContexteMetier ContexteMetier, GridGUIDParams.SQLInfo[] querys, string OrderUnion, string Filtre)
        {
            string FiltreAccueil = ContexteMetier.UserParams.GetString("FiltreAccueil");
            StringBuilder Req = new StringBuilder();
            int cpt = 0;
            foreach (GridGUIDParams.SQLInfo querysinfos in querys)
            {
                Filters.UserFilterComponent Filtrecompent = GetFiltrecompent(ContexteMetier, Filtre, FiltreAccueil);
                string UserFiltre = "true";
                if (Filtrecompent != null)
                {
                    AppliqueFiltre(querysinfos.Filtre, Filtrecompent);
                    if (querysinfos.QueryFiltre != null && querysinfos.QueryFiltre != "")
                        Filtrecompent.FilterQuery(querysinfos.QueryFiltre);
                    else
                        Filtrecompent.FilterQuery(querysinfos.Query);
                    UserFiltre = Filtrecompent.SQLFilter;
                    if (UserFiltre == "" || UserFiltre == "()")
                        UserFiltre = "true";
                }
                string querysFiltre = querysinfos.Query.Replace("#= FILTRE #", UserFiltre);
                if (cpt > 0)
                    Req.Append(" UNION ALL ");
                Req.Append(querysFiltre);
                cpt++;
            }
            if (OrderUnion != null && OrderUnion != "")
            {
                Req.Insert(0, "(");
                Req.Append(")");
                Req.Append(" ORDER BY ");
                Req.Append(OrderUnion);
            }
            return Req.ToString();
        }
        void DicJSON(Dictionary<string, object> dictable, StringBuilder serieSB, ref int cptvaleur)
        {
            int cpt = 0;
            foreach (var vals in dictable)
            {
                if (cpt > 0)
                    serieSB.Append(",");
                serieSB.Append("\"");
                serieSB.Append(vals.Key);
                serieSB.Append("\":");
                if (vals.Value is decimal)
                {
                    if (vals.Key == "value" && (decimal)vals.Value != 0)
                        cptvaleur++;
                    serieSB.Append(((decimal)vals.Value).ToString(CultureInfo.InvariantCulture));
                }
                else if (vals.Value is long || vals.Value is int)
                {
                    if (vals.Key == "value" && Convert.ToInt64(vals.Value) != 0)
                        cptvaleur++;
                    serieSB.Append(vals.Value);
                }
                else if (vals.Value is bool)
                {
                    serieSB.Append(vals.Value.ToString().ToLower());
                }
                else
                {
                    serieSB.Append("\"");
                    serieSB.Append(vals.Value.ToString());
                    serieSB.Append("\"");
                }
                cpt++;
            }
        }
        #endregion
        #region MonoCoté
        protected ParamsBrowse GetGuidBrowses(string GUID)
        {
            if (GuidBrowses.ContainsKey(GUID))
                return GuidBrowses[GUID];
            return null;
        }
        static int _Init()
        {
            ParamsBrowse pb = new ParamsBrowse("{18610E8A-30F9-48ED-BA4B-3A6F3F21ABE0}");
            pb.SqlFROM = "pays";
            pb.No_Reference = "no_pays";
            pb.SQLColonnes = "pays, province, t_lastmodif";

            GuidBrowses.Add(pb.GUID, pb);


            ParamsBrowse pbmodele = new ParamsBrowse("{77CA8F7D-2127-44F3-99E8-F4FA17708C06}");
            pbmodele.MultiSelect = true;
            pbmodele.FiltrePrincipal = "Modele";
            pbmodele.SqlFROM = @"modele as m 
                                LEFT JOIN critmod as c USING(no_modele)     
                                LEFT JOIN saison as s USING(no_saison)
                                LEFT JOIN collection as col USING(no_collection)                                
                                LEFT JOIN listesequencephoto as ls ON(ls.no_sequencephoto = c.no_sequencephoto and ls.index = 0)
                                LEFT JOIN niveau1 as n1 USING(no_niveau1)
                                LEFT JOIN niveau2 as n2 USING(no_niveau2)
                                LEFT JOIN niveau3 as n3 USING(no_niveau3)
                                LEFT JOIN niveau4 as n4 USING(no_niveau4)
                                LEFT JOIN categorie1 as c1 USING(no_categorie1)
                                LEFT JOIN categorie2 as c2 USING(no_categorie2)
                                LEFT JOIN categorie3 as c3 USING(no_categorie3)
                                LEFT JOIN categorie4 as c4 USING(no_categorie4)
                                LEFT JOIN sous_famille as sf USING(no_sous_famille)
                                LEFT JOIN marque as mq USING(no_marque)";
            pbmodele.No_Reference = "no_critmod";
            pbmodele.SQLColonnes = @"code_modele, COALESCE(no_photo, 0) as no_photo, m.t_lastmodif, n1.libelle as nlibelle1 , n2.libelle as nlibelle2, n3.libelle as nlibelle3, n4.libelle as nlibelle4, c1.libelle as clibelle1 , c2.libelle as clibelle2, c3.libelle as clibelle3, c4.libelle as clibelle4, sf.code_rfs as rfscode, sf.libelle as rfslibelle, mq.nom as marque, m.libelle as mlibelle, c.libelle as clibelle, COALESCE(coderef(m.coderef, c.coderef), code_modele) as coderef, col.libelle as collibelle, s.libelle as slibelle, sf.no_sous_famille as no_sous_famille, trim(both from m.zonage || ' ' || c.zonage, ' ') as zonage";
            pbmodele.View = true;
            pbmodele.ViewBlockW = 0;
            pbmodele.ViewBlockHPlusPhoto = 60;
            pbmodele.ViewBlockMinH = 72;
            pbmodele.ViewTemplate = @"
<div class=""viewblockimg"">
    # if (no_photo != ""0"") {{ # 
        <div class = ""divbasephoto"">
            <img src= ""../core/api/Medias.FetchPhoto?noPhoto=#:no_photo#&photoSize={0}"" alt="""" class=""img-rounded basephoto"" /> 
        </div>    
    # }}  else 
        {{ #
        <div class = ""divnophoto"">
            <img src= ""resource/ui/Media/resim-yok-{0}.jpg"" alt="""" class=""img-rounded nophoto"" /> 
        </div>
    # }} # 
</div>   
 # if (c40 == ""0"") {{ # 
<div class=""viewblock"">   
 # }}  else 
 {{ #
<div class=""viewblock"" style=""text-decoration: line-through;""> 
# }} # 
    <div class=""colonnemodele""> 
        <span class=""principale"">#:coderef#</span> 
    </div>  
    # if (coderef != code_modele) {{ # 
    <div class=""colonnemodele""> 
        <span class=""tertiaire"">#:code_modele#</span> 
    </div>  
    # }} #
    <div class=""colonnemodele""> 
        <span class=""secondaire"">
        # if (nlibelle1 != """") {{ # 
            #:nlibelle1#
        # }} # 
        # if (nlibelle2 != """") {{ # 
            #:nlibelle2#
        # }} # 
        # if (nlibelle3 != """") {{ # 
            #:nlibelle3#
        # }} # 
        # if (nlibelle4 != """") {{ #                         
            #:nlibelle4#
        # }} #
        </span>                    
    </div> 
</div>";
            pbmodele.ViewCSS = @"
.viewproduct
{{
    text-align:center;
}}
.viewblockimg 
{{ 
    float:none;  
    display: inline-block; 
    line-height: {2}px;
}}
.viewblock 
{{   
    float:none;  
    display: inline; 
    width: {1}px;
    height: {4}px;
}}
.principale
{{
    margin: 0;
    padding: 0;
    font-weight: bold;  
    font-stretch: condensed;   
    text-transform:uppercase;
    font-size: 100%;
    text-decoration:inherit;
}}
.secondaire  
{{
    margin: 0;
    padding: 0;
    font-style: italic;
    font-stretch: condensed;
    font-size: 80%;
    text-transform:capitalize;
    text-decoration:inherit;
}}
.tertiaire
{{
    margin: 0;
    padding: 0;
    font-stretch: condensed;
    font-size: 80%;   
    text-transform:capitalize;
    text-decoration:inherit;
}}
.tablemodele 
{{
    /*border: 1px solid black;*/
    border-collapse: collapse;
    width:100%;
    margin: 0;
    padding: 0;
}}
.colonnemodele 
{{
    /*border: 1px solid black;*/
    border-collapse: collapse;
    padding: 2px;
    margin: 0;
    vertical-align: top;
    overflow: inherit;
    text-overflow: ellipsis;
    white-space: nowrap;
}}
";            

            pbmodele.ListColonneTemplate.Add(@"
<script id=""photoTemplate"" type=""text/x-kendo-tmpl"">
	<div class=""listblockimg"">
        # if (no_photo != ""0"") {{ # 
        <div class = ""divbasephoto"">
            <img src= ""../core/api/Medias.FetchPhoto?noPhoto=#:no_photo#&photoSize={0}"" alt="""" class=""img-rounded basephoto"" /> 
        </div>    
        # }}  else 
            {{ #
            <div class = ""divnophoto"">
                <img src= ""resource/ui/Media/resim-yok-{0}.jpg"" alt="""" class=""img-rounded nophoto"" /> 
            </div>
        # }} #   
	</div>		           
</script>");
            ParamsBrowse.Colonne colblock = new ParamsBrowse.Colonne("no_photo", "Photos", sortable: false, hidden: false, template: "photoTemplate", add: "width: {0} + 6, menu:false");
            pbmodele.ColonnePhoto = colblock;
            pbmodele.ListColonneTemplate.Add(@"
<script id=""modeleTemplate"" type=""text/x-kendo-tmpl"">  
    <ul  class=""ListBlockColonne"">                  
        <span class=""principale"">#:code_modele#</span>  
        <span class=""secondaire"">              
        # if (nlibelle1 != """") {{ # 
            #:nlibelle1#
        # }} # 
        # if (nlibelle2 != """") {{ # 
            #:nlibelle2#
        # }} # 
        # if (nlibelle3 != """") {{ # 
            #:nlibelle3#
        # }} # 
        # if (nlibelle4 != """") {{ #                         
            #:nlibelle4#
        # }} # 
        </span>                     
    </ul > 		           
</script>");
            ParamsBrowse.Colonne colModele = new ParamsBrowse.Colonne("code_modele, nlibelle1, nlibelle2, nlibelle3, nlibelle4", "Modèles", template: "modeleTemplate");
            colModele.AddChamp("Code Modèle", "mod", "m.code_modele");
            colModele.AddChamp("Code de reférence", "ref", "coderef(m.coderef, c.coderef)");
            colModele.AddChamp("Sous-famille", "sf", "sf.libelle");
            colModele.AddChamp("Marque", "mar", "mq.nom");
            colModele.AddChamp("Niveau 1", "n1", "n1.libelle");
            colModele.AddChamp("Niveau 2", "n2", "n2.libelle");
            colModele.AddChamp("Niveau 3", "n3", "n3.libelle");
            colModele.AddChamp("Niveau 4", "n4", "n4.libelle");
            colModele.AddChamp("Catégorie 1", "c1", "c1.libelle");
            colModele.AddChamp("Catégorie 2", "c2", "c2.libelle");
            colModele.AddChamp("Catégorie 3", "c3", "c3.libelle");
            colModele.AddChamp("Catégorie 4", "c4", "c4.libelle");
            colModele.AddChamp("Code RFS", "rfs", "sf.code_rfs");
            colModele.AddChamp("Collection", "col", "col.libelle");
            colModele.AddChamp("Saison", "sai", "s.libelle");
            colModele.AddChamp("Libellé Modèle", "lmod", "m.libelle");
            colModele.AddChamp("Libellé Critère", "lc", "c.libelle");
            colModele.AddChamp("Zonage", "Z", "trim(both from m.zonage || ' ' || c.zonage, ' ')");
            pbmodele.ListColonne.Add(colModele);
            ParamsBrowse.Colonne colcat1 = new ParamsBrowse.Colonne("clibelle1", "Catégorie 1", ParamTypeUtilisation: "ParamsClassUseCat1", ParamNom: "ParamsClassNameCat1");
            pbmodele.ListColonne.Add(colcat1);
            ParamsBrowse.Colonne colcat2 = new ParamsBrowse.Colonne("clibelle2", "Catégorie 2", ParamTypeUtilisation: "ParamsClassUseCat2", ParamNom: "ParamsClassNameCat2");
            pbmodele.ListColonne.Add(colcat2);
            ParamsBrowse.Colonne colcat3 = new ParamsBrowse.Colonne("clibelle3", "Catégorie 3", ParamTypeUtilisation: "ParamsClassUseCat3", ParamNom: "ParamsClassNameCat3");
            pbmodele.ListColonne.Add(colcat3);
            ParamsBrowse.Colonne colcat4 = new ParamsBrowse.Colonne("clibelle4", "Catégorie 4", ParamTypeUtilisation: "ParamsClassUseCat4", ParamNom: "ParamsClassNameCat4");
            pbmodele.ListColonne.Add(colcat4);
            ParamsBrowse.Colonne colmarque = new ParamsBrowse.Colonne("marque", "Marque");
            pbmodele.ListColonne.Add(colmarque);
            pbmodele.ListColonneTemplate.Add(@"
<script id=""RfsTemplate"" type=""text/x-kendo-tmpl"">                 
    <div  class=""ListBlockColonne"">
        <span class=""tertiaire"" style = ""text-transform:uppercase"">
            #:rfscode#
        </span>
        <span class=""tertiaire"">
            #:rfslibelle#
        </span>
    </div > 		           
</script>");
            ParamsBrowse.Colonne colrfs = new ParamsBrowse.Colonne("rfscode, rfslibelle", "Sous-Famille", template: "RfsTemplate");
            pbmodele.ListColonne.Add(colrfs);
            ParamsBrowse.Colonne colliblelleModele = new ParamsBrowse.Colonne("mlibelle", "Libellé modèle", hidden: true, ParamTypeUtilisation: "LibModeleUse");
            pbmodele.ListColonne.Add(colliblelleModele);
            ParamsBrowse.Colonne collibelleCritere = new ParamsBrowse.Colonne("clibelle", "Libellé critère", hidden: true, ParamTypeUtilisation: "LibCritereUse");
            pbmodele.ListColonne.Add(collibelleCritere);
            ParamsBrowse.Colonne colcoderef = new ParamsBrowse.Colonne("coderef", "Code de référence", hidden: true);
            pbmodele.ListColonne.Add(colcoderef);
            ParamsBrowse.Colonne colcollection = new ParamsBrowse.Colonne("collibelle", "Collection");
            pbmodele.ListColonne.Add(colcollection);
            ParamsBrowse.Colonne colsaison = new ParamsBrowse.Colonne("slibelle", "Saison");
            pbmodele.ListColonne.Add(colsaison);
            ParamsBrowse.Colonne colniv1 = new ParamsBrowse.Colonne("nlibelle1", "Niveau1", hidden: true, ParamTypeUtilisation: "ParamsClassUseNiv1", ParamNom: "ParamsClassNameNiv1");
            pbmodele.ListColonne.Add(colniv1);
            ParamsBrowse.Colonne colniv2 = new ParamsBrowse.Colonne("nlibelle2", "Niveau2", hidden: true, ParamTypeUtilisation: "ParamsClassUseNiv2", ParamNom: "ParamsClassNameNiv2");
            pbmodele.ListColonne.Add(colniv2);
            ParamsBrowse.Colonne colniv3 = new ParamsBrowse.Colonne("nlibelle3", "Niveau3", hidden: true, ParamTypeUtilisation: "ParamsClassUseNiv3", ParamNom: "ParamsClassNameNiv3");
            pbmodele.ListColonne.Add(colniv3);
            ParamsBrowse.Colonne colniv4 = new ParamsBrowse.Colonne("nlibelle3", "Niveau4", hidden: true, ParamTypeUtilisation: "ParamsClassUseNiv4", ParamNom: "ParamsClassNameNiv4");
            pbmodele.ListColonne.Add(colniv4);
            ParamsBrowse.Colonne colZonage = new ParamsBrowse.Colonne("zonage", "Zonage", hidden: true, ParamTypeUtilisation: "", ParamNom: "");
            pbmodele.ListColonne.Add(colZonage);
            pbmodele.ListMinH = 16;
            pbmodele.ListCSS = @"
.blockliste td
{{
    margin: 0;
    padding: 0 .2em 0 .2em;
    font-weight: normal;  
    font-stretch: condensed;   
    text-transform:capitalize;
    font-size: 100%;
    text-decoration: inherit;
}}
.principale
{{
    margin: 0;
    padding: 0 0 0 0;
    font-weight: bold;  
    font-stretch: condensed;   
    text-transform:uppercase;
    font-size: 100%;
    text-decoration:inherit;
}}
.secondaire  
{{
    margin: 0;
    padding: 0 0 0 0;
    font-style: italic;
    font-stretch: condensed;
    font-size: 75%;
    text-transform:capitalize;
    text-decoration:inherit;
}}
.tertiaire
{{
    margin: 0;
    padding: 0 0 0 0;
    font-stretch: condensed;
    font-size: 100%;   
    text-transform:capitalize;
    text-decoration:inherit;
}}
.listblockimg
{{
    float:none;  
    display: inline-block; 
    line-height: {2}px;   
}}";
            pbmodele.SortDefaut = @"
{{ field: ""code_modele, nlibelle1, nlibelle2, nlibelle3, nlibelle4"", dir: ""asc"" }},
            {{ field: ""marque"", dir: ""asc"" }},
{{ field: ""rfscode, rfslibelle"", dir: ""asc"" }},";
            GuidBrowses.Add(pbmodele.GUID, pbmodele);


            ParamsBrowse pbmodele2 = new ParamsBrowse("{C2B902B8-D2F4-4046-BA2F-95154EF859CE}");
            pbmodele2.MultiSelect = false;
            pbmodele2.FiltrePrincipal = "Modele";
            pbmodele2.SqlFROM = @"modele as m 
                                LEFT JOIN critmod as c USING(no_modele)   
                                LEFT JOIN saison as s USING(no_saison)
                                LEFT JOIN collection as col USING(no_collection)                               
                                LEFT JOIN listesequencephoto as ls ON(ls.no_sequencephoto = c.no_sequencephoto and ls.index = 0)
                                LEFT JOIN niveau1 as n1 USING(no_niveau1)
                                LEFT JOIN niveau2 as n2 USING(no_niveau2)
                                LEFT JOIN niveau3 as n3 USING(no_niveau3)
                                LEFT JOIN niveau4 as n4 USING(no_niveau4)
                                LEFT JOIN categorie1 as c1 USING(no_categorie1)
                                LEFT JOIN categorie2 as c2 USING(no_categorie2)
                                LEFT JOIN categorie3 as c3 USING(no_categorie3)
                                LEFT JOIN categorie4 as c4 USING(no_categorie4)
                                LEFT JOIN sous_famille as sf USING(no_sous_famille)
                                LEFT JOIN marque as mq USING(no_marque)";
            pbmodele2.No_Reference = "no_critmod";
            pbmodele2.SQLColonnes = @"code_modele, COALESCE(no_photo, 0) as no_photo, m.t_lastmodif, n1.libelle as nlibelle1 , n2.libelle as nlibelle2, n3.libelle as nlibelle3, n4.libelle as nlibelle4, c1.libelle as clibelle1 , c2.libelle as clibelle2, c3.libelle as clibelle3, c4.libelle as clibelle4, sf.code_rfs as rfscode, sf.libelle as rfslibelle, mq.nom as marque, m.libelle as mlibelle, c.libelle as clibelle, coderef(m.coderef, c.coderef) as coderef, col.libelle as collibelle, s.libelle as slibelle, sf.no_sous_famille as no_sous_famille";
            pbmodele2.View = true;
            pbmodele2.ViewBlockW = 0;
            pbmodele2.ViewBlockHPlusPhoto = 60;
            pbmodele2.ViewBlockMinH = 72;
            pbmodele2.ViewTemplate = @"
<div class=""viewblockimg"">
    # if (no_photo != ""0"") {{ # 
        <div class = ""divbasephoto"">
            <img src= ""../core/api/Medias.FetchPhoto?noPhoto=#:no_photo#&photoSize={0}"" alt="""" class=""img-rounded basephoto"" /> 
        </div>    
    # }}  else 
        {{ #
        <div class = ""divnophoto"">
            <img src= ""resource/ui/Media/resim-yok-{0}.jpg"" alt="""" class=""img-rounded nophoto"" /> 
        </div>
    # }} # 
</div>   
 # if (c40 == ""0"") {{ # 
<div class=""viewblock"">   
 # }}  else 
 {{ #
<div class=""viewblock"" style=""text-decoration: line-through;""> 
# }} # 
    <div class=""colonnemodele""> 
        <span class=""principale"">#:coderef#</span> 
    </div>           
    <div class=""colonnemodele""> 
        <span class=""tertiaire"">#:code_modele#</span> 
    </div>          
    <div class=""colonnemodele""> 
        <span class=""secondaire"">
        # if (nlibelle1 != """") {{ # 
            #:nlibelle1#
        # }} # 
        # if (nlibelle2 != """") {{ # 
            #:nlibelle2#
        # }} # 
        # if (nlibelle3 != """") {{ # 
            #:nlibelle3#
        # }} # 
        # if (nlibelle4 != """") {{ #                         
            #:nlibelle4#
        # }} #
        </span>                    
    </div> 
</div>";
            pbmodele2.ViewCSS = @"
.viewproduct
{{
    text-align:center;
}}
.viewblockimg 
{{ 
    float:none;  
    display: inline-block; 
    line-height: {2}px;
}}
.viewblock 
{{   
    float:none;  
    display: inline; 
    width: {1}px;
    height: {4}px;
}}
.principale
{{
    margin: 0;
    padding: 0;
    font-weight: bold;  
    font-stretch: condensed;   
    text-transform:uppercase;
    font-size: 100%;
    text-decoration:inherit;
}}
.secondaire  
{{
    margin: 0;
    padding: 0;
    font-style: italic;
    font-stretch: condensed;
    font-size: 80%;
    text-transform:capitalize;
    text-decoration:inherit;
}}
.tertiaire
{{
    margin: 0;
    padding: 0;
    font-stretch: condensed;
    font-size: 80%;   
    text-transform:capitalize;
    text-decoration:inherit;
}}
.tablemodele 
{{
    /*border: 1px solid black;*/
    border-collapse: collapse;
    width:100%;
    margin: 0;
    padding: 0;
}}
.colonnemodele 
{{
    /*border: 1px solid black;*/
    border-collapse: collapse;
    padding: 2px;
    margin: 0;
    vertical-align: top;
    overflow: inherit;
    text-overflow: ellipsis;
    white-space: nowrap;
}}
";

            pbmodele2.ListColonneTemplate.Add(@"
<script id=""photoTemplate"" type=""text/x-kendo-tmpl"">
	<div class=""listblockimg"">
        # if (no_photo != ""0"") {{ # 
        <div class = ""divbasephoto"">
            <img src= ""../core/api/Medias.FetchPhoto?noPhoto=#:no_photo#&photoSize={0}"" alt="""" class=""img-rounded basephoto"" /> 
        </div>    
        # }}  else 
            {{ #
            <div class = ""divnophoto"">
                <img src= ""resource/ui/Media/resim-yok-{0}.jpg"" alt="""" class=""img-rounded nophoto"" /> 
            </div>
        # }} #   
	</div>		           
</script>");
            colblock = new ParamsBrowse.Colonne("no_photo", "Photos", sortable: false, hidden: false, template: "photoTemplate", add: "width: {0} + 6, menu:false");
            pbmodele2.ColonnePhoto = colblock;
            pbmodele2.ListColonneTemplate.Add(@"
<script id=""modeleTemplate"" type=""text/x-kendo-tmpl"">  
    <ul  class=""ListBlockColonne"">                  
        <span class=""principale"">#:code_modele#</span>  
        <span class=""secondaire"">              
        # if (nlibelle1 != """") {{ # 
            #:nlibelle1#
        # }} # 
        # if (nlibelle2 != """") {{ # 
            #:nlibelle2#
        # }} # 
        # if (nlibelle3 != """") {{ # 
            #:nlibelle3#
        # }} # 
        # if (nlibelle4 != """") {{ #                         
            #:nlibelle4#
        # }} # 
        </span>                     
    </ul > 		           
</script>");
            colModele = new ParamsBrowse.Colonne("code_modele, nlibelle1, nlibelle2, nlibelle3, nlibelle4", "Modèles", template: "modeleTemplate");
            colModele.AddChamp("Code Modèle", "mod", "code_modele");
            colModele.AddChamp("Code de reférence", "ref", "coderef(m.coderef, c.coderef)");
            colModele.AddChamp("Sous-famille", "sf", "sf.libelle");
            colModele.AddChamp("Marque", "mar", "mq.nom");
            colModele.AddChamp("Niveau 1", "n1", "n1.libelle");
            colModele.AddChamp("Niveau 2", "n2", "n2.libelle");
            colModele.AddChamp("Niveau 3", "n3", "n3.libelle");
            colModele.AddChamp("Niveau 4", "n4", "n4.libelle");
            colModele.AddChamp("Catégorie 1", "c1", "c1.libelle");
            colModele.AddChamp("Catégorie 2", "c2", "c2.libelle");
            colModele.AddChamp("Catégorie 3", "c3", "c3.libelle");
            colModele.AddChamp("Catégorie 4", "c4", "c4.libelle");
            colModele.AddChamp("Code RFS", "rfs", "sf.code_rfs");
            colModele.AddChamp("Collection", "col", "col.libelle");
            colModele.AddChamp("Saison", "sai", "s.libelle");
            pbmodele2.ListColonne.Add(colModele);
            colcat1 = new ParamsBrowse.Colonne("clibelle1", "Catégorie 1");
            pbmodele2.ListColonne.Add(colcat1);
            colcat2 = new ParamsBrowse.Colonne("clibelle2", "Catégorie 2");
            pbmodele2.ListColonne.Add(colcat2);
            colcat3 = new ParamsBrowse.Colonne("clibelle3", "Catégorie 3");
            pbmodele2.ListColonne.Add(colcat3);
            colcat4 = new ParamsBrowse.Colonne("clibelle4", "Catégorie 4");
            pbmodele2.ListColonne.Add(colcat4);
            colmarque = new ParamsBrowse.Colonne("marque", "Marque");
            pbmodele2.ListColonne.Add(colmarque);
            pbmodele2.ListColonneTemplate.Add(@"
<script id=""RfsTemplate"" type=""text/x-kendo-tmpl"">                 
    <div  class=""ListBlockColonne"">
        <span class=""tertiaire"" style = ""text-transform:uppercase"">
            #:rfscode#
        </span>
        <span class=""tertiaire"">
            #:rfslibelle#
        </span>
    </div > 		           
</script>");
            colrfs = new ParamsBrowse.Colonne("rfscode, rfslibelle", "Sous-Famille", template: "RfsTemplate");
            pbmodele2.ListColonne.Add(colrfs);
            colliblelleModele = new ParamsBrowse.Colonne("mlibelle", "Libellé modèle");
            pbmodele2.ListColonne.Add(colliblelleModele);
            collibelleCritere = new ParamsBrowse.Colonne("clibelle", "Libellé critère");
            pbmodele2.ListColonne.Add(collibelleCritere);
            colcoderef = new ParamsBrowse.Colonne("coderef", "Code de référence");
            pbmodele2.ListColonne.Add(colcoderef);
            colcollection = new ParamsBrowse.Colonne("collibelle", "Collection");
            pbmodele2.ListColonne.Add(colcollection);
            colsaison = new ParamsBrowse.Colonne("slibelle", "Saison");
            pbmodele2.ListColonne.Add(colsaison);

            pbmodele2.ListMinH = 16;
            pbmodele2.ListCSS = @"
.blockliste td
{{
    margin: 0;
    padding: 0 .2em 0 .2em;
    font-weight: normal;  
    font-stretch: condensed;   
    text-transform:capitalize;
    font-size: 100%;
    text-decoration: inherit;
}}
.principale
{{
    margin: 0;
    padding: 0 0 0 0;
    font-weight: bold;  
    font-stretch: condensed;   
    text-transform:uppercase;
    font-size: 100%;
    text-decoration:inherit;
}}
.secondaire  
{{
    margin: 0;
    padding: 0 0 0 0;
    font-style: italic;
    font-stretch: condensed;
    font-size: 75%;
    text-transform:capitalize;
    text-decoration:inherit;
}}
.tertiaire
{{
    margin: 0;
    padding: 0 0 0 0;
    font-stretch: condensed;
    font-size: 100%;   
    text-transform:capitalize;
    text-decoration:inherit;
}}
.listblockimg
{{
    float:none;  
    display: inline-block; 
    line-height: {2}px;   
}}";
            pbmodele2.SortDefaut = @"
{{ field: ""code_modele, nlibelle1, nlibelle2, nlibelle3, nlibelle4"", dir: ""asc"" }},
            {{ field: ""marque"", dir: ""asc"" }},
{{ field: ""rfscode, rfslibelle"", dir: ""asc"" }},";
            GuidBrowses.Add(pbmodele2.GUID, pbmodele2);
            return GuidBrowses.Count;
        }
        internal void Init(HttpResponse HttpResponse)
        {
            this._HttpResponse = HttpResponse;
            this._HttpValues = HttpResponse.Request.QueryData;
        }
        /// <summary>
        /// retourne les valeurs du TRANSPORT
        /// </summary>
        /// <param name="ContexteMetier">Le contexte Metier</param>
        /// <param name="HttpResponse">la test http de reponese</param>
        /// <param name="guid">Le GUID de la grille a mettre en reference pour la configuration</param>
        /// <param name="sqlwhere">Le filtre SQL a appliquer</param>
        /// <param name="dataCommande">Les informations de; filtrage sur la grille</param>
        /// <returns></returns>
        [PHCAPIAttribute()]
        [PHCAPIMethodDocAttribute("Retourne les données de transport", iReturnComment: "returne une page de transport")]
        public string GetValuesBrowse(RepGestionBase.ContexteMetier ContexteMetier, HttpResponse HttpResponse,
            [PHCAPIParamDocAttribute(IParamRequieredComment = "GUID")] string guid = null,
            [PHCAPIParamDocAttribute(IParamRequieredComment = "Filtrage")] string sqlwhere = "",
            [PHCAPIParamDocAttribute(IParamRequieredComment = "Commande du serveur")] DataCommande dataCommande = null)
        {
            StringBuilder transport = new StringBuilder();
            ParamsBrowse paramsbrowse = GetGuidBrowses(guid);
            if (paramsbrowse == null)
                return "";


            StringBuilder sqlWhere2 = new StringBuilder();
            if (paramsbrowse.SQLWhere != "")
            {
                sqlWhere2.Append(" WHERE (");
                sqlWhere2.Append(paramsbrowse.SQLWhere);
            }
            if (sqlwhere != "")
            {
                if (sqlWhere2.Length > 0)
                    sqlWhere2.Append(") AND (");
                else
                    sqlWhere2.Append(" WHERE (");

                sqlWhere2.Append(sqlwhere);
            }
            if (dataCommande != null && dataCommande.filter != null)
            {                
                if (sqlWhere2.Length > 0)
                    sqlWhere2.Append(") AND (");
                else
                    sqlWhere2.Append(" WHERE (");
                sqlWhere2.Append(dataCommande.filter.GetAddWhere());
            }
            if (paramsbrowse.FiltreActif != null && paramsbrowse.FiltreActif.Count > 0)
            {

                if (sqlWhere2.Length > 0)
                    sqlWhere2.Append(") AND (");
                else
                    sqlWhere2.Append(" WHERE (");
                int cptw = 0;

                Dictionary<string, List<ParamsBrowse.TFitreActif>> Typefiltres = new Dictionary<string, List<ParamsBrowse.TFitreActif>>();
                foreach (var fa in paramsbrowse.FiltreActif)
                {
                    if (!Typefiltres.ContainsKey(fa.Type))
                        Typefiltres.Add(fa.Type, new List<ParamsBrowse.TFitreActif>());
                    Typefiltres[fa.Type].Add(fa);
                }
                foreach (var Typefiltre in Typefiltres.Values)
                {
                    if (cptw > 0)
                        sqlWhere2.Append(" AND (");
                    else
                        sqlWhere2.Append("(");
                    int cpt = 0;
                    foreach (ParamsBrowse.TFitreActif fa in Typefiltre)
                    {
                        string Ref = _GetRef(paramsbrowse, fa);
                        if (Ref == "")
                            continue;
                        if (cpt > 0) sqlWhere2.Append(" OR ");
                        sqlWhere2.Append(Ref);
                        sqlWhere2.Append(" ilike '");
                        sqlWhere2.Append(fa.Recherche?.Replace("'", "''"));
                        sqlWhere2.Append("%'");
                        cptw++;
                        cpt++;
                    }
                    sqlWhere2.Append(")");
                }
                if (cptw == 0)
                    sqlWhere2.Append("true");
            }

            if (sqlWhere2.Length > 0)
                sqlWhere2.Append(") ");

            transport.Append("{\"count\":");
            transport.Append(GetValuesBrowseCount(ContexteMetier, paramsbrowse, sqlWhere2.ToString()));
            transport.Append(",\"list\":[");

            int cpt2 = 0;
            StringBuilder orderBy = new StringBuilder();
            if (dataCommande != null)
            {
                orderBy.Append(sqlWhere2);
                orderBy.Append("ORDER BY ");

                if (dataCommande.sort != null && dataCommande.sort.Length > 0)
                {
                    StringBuilder sortsb = new StringBuilder();
                    for (int i = 0; i < dataCommande.sort.Length; i++)
                    {
                        DataSort ds = dataCommande.sort[i];
                        if (ds.dir == null || ds.dir == "") ds.dir = "desc";
                        sortsb.Append("{field:\"");
                        sortsb.Append(ds.field);
                        sortsb.Append("\", dir: \"");
                        sortsb.Append(ds.dir);
                        sortsb.Append("\"}, ");
                        if (!ds.field.Split(',').All(f => EstIdentifiantSql(f.Trim())) || (ds.dir.ToLower() != "asc" && ds.dir.ToLower() != "desc"))
                            throw new ArgumentException("sort");
                        orderBy.Append(ds.field.Replace(",", " " + ds.dir + ","));
                        orderBy.Append(" ");
                        orderBy.Append(ds.dir);
                        orderBy.Append(",");
                    }
                }
                orderBy.Append(paramsbrowse.No_Reference);
                ContexteMetier.SQLReader(paramsbrowse.GetSQLRequete(ContexteMetier) + String.Format(" {2} LIMIT {0} offset {1}", dataCommande.pageSize, (dataCommande.page - 1) * dataCommande.pageSize, orderBy.ToString()),
                    data =>
                    {
                        if (cpt2 > 0)
                            transport.Append(",");
                        cpt2++;
                        transport.Append("{");
                        for (int i = 0; i < data.DataReader.FieldCount; i++)
                        {

                            transport.Append("\"");
                            transport.Append(data.DataReader.GetName(i));
                            transport.Append("\":");
                            if (!data.DataReader.IsDBNull(i))
                            {
                                object o = data.DataReader.GetValue(i);
                                if (o is string || o is DateTime?)
                                {
                                    transport.Append("\"");
                                    transport.Append(o);
                                    transport.Append("\"");
                                }
                                else
                                {
                                    transport.Append(o);
                                }
                               
                            }
                            else
                            {
                                transport.Append("null");
                            }
                            if (i != data.DataReader.FieldCount - 1)
                                transport.Append(",");
                        }
                        transport.Append("}");
                    });
            }
            transport.Append("]}");
            HttpResponse.ContentType = "application/json";
            return transport.ToString();
        }

        string _GetRef(ParamsBrowse paramsbrowse, ParamsBrowse.TFitreActif fa)
        {
            foreach (ParamsBrowse.Colonne Col in paramsbrowse.ListColonne)
            {
                foreach (ParamsBrowse.ChampRecherche Ch in Col.ChampRecherches)
                {
                    if (Ch.NomCourt.ToLower().Trim() == fa.Type.ToLower().Trim() || Ch.Nom.ToLower().Trim() == fa.Type.ToLower().Trim())
                        return Ch.SQL;
                }
            }
            return "";
        }
        string _GetType(ParamsBrowse paramsbrowse, string reftype)
        {
            foreach (ParamsBrowse.Colonne Col in paramsbrowse.ListColonne)
            {
                foreach (ParamsBrowse.ChampRecherche Ch in Col.ChampRecherches)
                {
                    if (Ch.Nom.ToLower().Trim() == reftype.ToLower().Trim())
                        return Ch.NomCourt;
                }
            }
            return "reftype";
        }

        [PHCAPIAttribute()]
        [PHCAPIMethodDocAttribute("Retour la liste la taille de la liste", iReturnComment: "returne un la lsite de donnee")]
        long GetValuesBrowseCount(RepGestionBase.ContexteMetier ContexteMetier, ParamsBrowse ParamsBrowse, string Where = "")
        {
            return (long)ContexteMetier.SQLReader(ParamsBrowse.GetSQLCount() + Where);
        }

        [PHCAPIAttribute()]
        [PHCAPIMethodDocAttribute("Retourne les données de transport", iReturnComment: "returne une page de transport")]
        public string GetFiltreBrowse(RepGestionBase.ContexteMetier ContexteMetier,
            [PHCAPIParamDocAttribute(IParamRequieredComment = "GUID")] string guid = null,
            [PHCAPIParamDocAttribute(IParamRequieredComment = "Filtrage")] string typerecherche = "",
            [PHCAPIParamDocAttribute(IParamRequieredComment = "Commande du serveur")] DataCommande dataCommande = null)
        {
            ParamsBrowse paramsbrowse = GetGuidBrowses(guid);
            if (paramsbrowse == null)
                return "";
            StringBuilder transport = new StringBuilder();
            if (dataCommande != null && dataCommande.filter != null)
            {                
                transport.Append("{\"count\":");
                transport.Append(dataCommande.filter.filters.Length + paramsbrowse.FiltreActif.Count);
                transport.Append(",\"list\":[");
                int cpt = 0;
                int maxCpp = paramsbrowse.MaxCpp;
                foreach (DataFilters filter in dataCommande.filter.filters)
                {
                    if (cpt > 0)
                        transport.Append(",");
                    transport.Append("{ \"text\":\"");
                    if (filter.value.IndexOf(":") > 0)
                        transport.Append(filter.value);
                    else
                        transport.Append(_GetType(paramsbrowse, typerecherche) + ":" + filter.value);
                    transport.Append("\", \"value\":");
                    transport.Append(++maxCpp);
                    transport.Append("}");
                    cpt++;
                }
                foreach (ParamsBrowse.TFitreActif fa in paramsbrowse.FiltreActif)
                {
                    if (cpt > 0)
                        transport.Append(",");
                    transport.Append("{ \"text\":\"");
                    transport.Append(fa.Type + ":" + fa.Recherche);
                    transport.Append("\", \"value\":");
                    transport.Append(fa.index);
                    transport.Append("}");
                    cpt++;
                }
                transport.Append("]}");
            }
            return transport.ToString();
        }


        [PHCAPIAttribute()]
        [PHCAPIMethodDocAttribute("Retourne les données de transport", iReturnComment: "returne une page de transport")]
        public string SetFiltreBrowse(RepGestionBase.ContexteMetier ContexteMetier,
            [PHCAPIParamDocAttribute(IParamRequieredComment = "GUID")] string guid = null,
            [PHCAPIParamDocAttribute(IParamRequieredComment = "Filtrage")] string filtre = "")
        {
            ParamsBrowse paramsbrowse = GetGuidBrowses(guid);
            if (paramsbrowse == null || filtre == "")
                return "";

            // The browse and its filters are shared by every request thread.
            lock (paramsbrowse.FiltreActif)
            {
                foreach (ParamsBrowse.TFitreActif fa in paramsbrowse.FiltreActif)
                {
                    if (fa.champ == filtre)
                        return "";
                }

                ParamsBrowse.TFitreActif TAc = new ParamsBrowse.TFitreActif();
                TAc.Recherche = filtre.Split(':')[1];
                TAc.Type = filtre.Split(':')[0];
                TAc.index = ++paramsbrowse.MaxCpp;
                paramsbrowse.FiltreActif.Add(TAc);
            }
            return "";
        }

        [PHCAPIAttribute()]
        [PHCAPIMethodDocAttribute("Retourne les données de transport", iReturnComment: "returne une page de transport")]
        public string DeleteFiltreBrowse(RepGestionBase.ContexteMetier ContexteMetier,
            [PHCAPIParamDocAttribute(IParamRequieredComment = "GUID")] string guid = null,
            [PHCAPIParamDocAttribute(IParamRequieredComment = "Filtrage")] string filtre = "")
        {
            ParamsBrowse paramsbrowse = GetGuidBrowses(guid);
            if (paramsbrowse == null || filtre == "")
                return "";

            lock (paramsbrowse.FiltreActif)
            {
                ParamsBrowse.TFitreActif fatodelete = null;
                foreach (ParamsBrowse.TFitreActif fa in paramsbrowse.FiltreActif)
                {
                    if (fa.champ == filtre)
                    {
                        fatodelete = fa;
                    }
                }

                paramsbrowse.FiltreActif.Remove(fatodelete);
            }

            return "";
        }

        [PHCAPIAttribute()]
        [PHCAPIMethodDocAttribute("Retourne les données de transport", iReturnComment: "returne une page de transport")]
        public string InfoBrowse(RepGestionBase.ContexteMetier ContexteMetier, HttpResponse HttpResponse,
            [PHCAPIParamDocAttribute(IParamRequieredComment = "GUID")] string guid = null)
        {            
            ParamsBrowse paramsbrowse = GetGuidBrowses(guid);
            if (paramsbrowse == null)
                return "";
            StringBuilder transport = new StringBuilder();
            transport.Append("[");
            transport.Append("\""+paramsbrowse.SqlFROM+"\"");
            transport.Append(',');
            transport.Append("\"" + paramsbrowse.FiltrePrincipal + "\"");
            transport.Append(',');
            transport.Append("\"" + paramsbrowse.No_Reference + "\"");
            transport.Append("]");
            HttpResponse.ContentType = "application/json";
            return transport.ToString();
        }


        [PHCAPIAttribute(LectureRights)]
        [PHCAPIMethodDocAttribute("Retour la liste des donnes pour un combo", iReturnComment: "returne un la lsite de donnee")]
        public ValeurCombo[] GetValuesValeurCombo(RepGestionBase.ContexteMetier ContexteMetier,
            [PHCAPIParamDocAttribute(IParamRequieredComment = @"Type de liste
<lu style=""margin-left : 10em;padding-left : 10em"">
    <li>
        Enum : ""donnees"" doit contenir le champ enumerateur sous forme d'assembly
    </li>    
    <li>
        Langue : retourne les informations les langues
        <div>
        <lu>            
            <li>
                PolarisLanguages : Langues supportées
            </li>    
            <li>
                PolarisRegions : Régions supportées
            </li>
            <li>
                SystemCodesISO : Codes ISO supportés
            </li>
        </lu>
        </div>
    </li>
</lu>
")]
            string type = "Enum",
            [PHCAPIParamDocAttribute(IParamRequieredComment = "Information sur le type")] string donnees = "",
            [PHCAPIParamDocAttribute(IParamRequieredComment = "tri les données de la combo par ordre alphabétique")] bool tri = true)
        {
            List<ValeurCombo> LVC = new List<ValeurCombo>();
            switch (type.ToLower())
            {
                case "enum":
                    foreach (object x in Enum.GetValues(Type.GetType(donnees, true, true)))
                        LVC.Add(new ValeurCombo(((int)x).ToString(), EnumDescription.ReturnDescription((Enum)x)));
                    break;
                case "langue":
                    List<CultureInfo> PolarisLanguages = new List<CultureInfo>();
                    switch(donnees.ToLower())
                    {
                        case "polarislanguages":
                            PolarisLanguages.AddRange(LoadPack.NeutralCultures);
                            break;
                        case "polarisregions":
                            PolarisLanguages.AddRange(LoadPack.FormatCultures);
                            break;
                        case "systemcodesiso":
                            PolarisLanguages.AddRange(CultureInfo.GetCultures(CultureTypes.SpecificCultures));
                            break;
                    }
                    foreach (CultureInfo cltr in PolarisLanguages)
                        LVC.Add(new ValeurCombo(cltr.Name, cltr.NativeName));
                    break;
            }
            if (tri)
                LVC.Sort((x, y) => x.Name.CompareTo(y.Name));
            return LVC.ToArray();
        }

        #endregion

        #region Section Poncune

        public string NamecsHtml { get; set; }
        public string GuildCache { get; set; }
        public string Titre { get; set; }
        public bool EcranFull { get; set; }

        static string MetaOS = AddMetaOS();

        static string AddMetaOS()
        {
            Engine.Razor = RazorEngine.Templating.RazorEngineService.Create(new RazorEngine.Configuration.TemplateServiceConfiguration
            {
                Language = RazorEngine.Language.CSharp,
                EncodedStringFactory = new RazorEngine.Text.RawStringFactory()
            });

            return MetaOS;
        }
        public ConnecteurWebFrom()
        {
            NamecsHtml = "";
            GuildCache = "";
            Titre = "";

        }
        public virtual StringBuilder GetHead()
        {
            StringBuilder sb = new StringBuilder();
            if (MetaOS != "")
                sb.AppendLine(MetaOS);
            sb.AppendLine("    <meta charset=\"utf-8\">");
            sb.AppendLine("    <link href=\"resource/ui/bootstrap/css/bootstrap.css\" rel=\"stylesheet\">");
            sb.AppendLine("    <link href=\"resource/ui/styles/kendo.common.min.css\" rel=\"stylesheet\">");
            sb.AppendLine("    <link href=\"resource/ui/styles/kendo.default.min.css\" rel=\"stylesheet\">");
            sb.AppendLine("    <link href=\"resource/ui/styles/kendo.default.mobile.min.css\" rel=\"stylesheet\">");
            sb.AppendLine("    <script src=\"resource/ui/js/jquery.min.js\"></script>");
            sb.AppendLine("    <script src=\"resource/ui/js/kendo.all.min.js\"></script>");
            sb.AppendLine("    <script src=\"resource/ui/js/messages/kendo.messages.fr-FR.min.js\"></script>");
            sb.AppendLine("    <script src=\"resource/ui/js/cultures/kendo.culture.fr-FR.min.js\"></script>");
            return sb;
        }
        public virtual StringBuilder GetHeader()
        {
            return new StringBuilder();
        }
        public virtual StringBuilder GetFooter()
        {
            return new StringBuilder();
        }
        public virtual StringBuilder GetBody(RepGestionBase.ContexteMetier ContexteMetier)
        {
            return new StringBuilder();
        }
        public virtual string GetPage(RepGestionBase.ContexteMetier ContexteMetier)
        {
            if (NamecsHtml != "")
                return Engine.Razor.RunCompile(ReadcsHtml(ContexteMetier, NamecsHtml), GuildCache, GetType(), this, null);

            StringBuilder sb = new StringBuilder();

            sb.Append(@"<!DOCTYPE html>
<html>");
            sb.Append("<head>");
            sb.Append(GetHead());
            sb.Append("<script>");
            sb.Append(" var appelApi = \"../core/api/\";");
            sb.Append("</script>");
            sb.Append("</head>");
            sb.Append("<body>");
            StringBuilder HeadBuilder = GetHeader();
            if (HeadBuilder.Length > 0)
            {
                sb.Append("<header>");
                sb.AppendFormat("<div class=\"container{0} k-content\">", EcranFull ? "-fluid" : "");
                sb.Append(HeadBuilder);
                sb.Append("</div>");
                sb.Append("</header>");
            }
            sb.AppendFormat("<div class=\"container{0} k-content\">", EcranFull ? "-fluid" : "");
            sb.Append(GetBody(ContexteMetier));
            sb.Append("</div>");
            StringBuilder FootBuilder = GetFooter();
            if (FootBuilder.Length > 0)
            {
                sb.Append("<footer>");
                sb.AppendFormat("<div class=\"container{0} k-content\">", EcranFull ? "-fluid" : "");
                sb.Append(FootBuilder);
                sb.Append("</div>");
                sb.Append("</footer>");
            }
            sb.Append("</body>");
            sb.Append("</html>");
            return sb.ToString();
        }
        protected string ReadcsHtml(RepGestionBase.ContexteMetier ContexteMetier, string HtmlName)
        {
            Stream stream = Assembly.GetCallingAssembly().GetManifestResourceStream("RepDaemon.WebService2.WebControleur.csHtml."+HtmlName);
            if (stream == null)
                throw new Exception(LoadPack.StringFormat("Le script de modification de base nommé «{0}» est introuvable !", HtmlName));
            return new StreamReader(stream, Encoding.UTF8).ReadToEnd();
        }
        #endregion
    }
}
