using System.Collections.Generic;
using System.Data;

using RepCommon;
using RepGestionSQL;
using TemplateObjet;
using TemplateObjet.ParamsControl;

namespace InfosReaders
{
    public partial class InfosVendeur : IInfosReader
    {
        public static string GetSqlFields(string vendeur_alias, string pays_alias, string code_alias)
        {
            // {1} is the code table alias, whose code column gives the EAN; names must match
            // CreateFromDataReader.
            return string.Format("{0}.no_vendeur AS {0}_no_vendeur, {0}.code_vendeur AS {0}_code_vendeur, {0}.no_magasin AS {0}_no_magasin, {0}.nom AS {0}_nom, {0}.prenom AS {0}_prenom, {0}.adresse1 AS {0}_adresse1, {0}.adresse2 AS {0}_adresse2, {0}.adresse3 AS {0}_adresse3, {0}.code_postal AS {0}_code_postal, {0}.ville AS {0}_ville, {0}.tel1 AS {0}_tel1, {0}.tel2 AS {0}_tel2, {0}.mail1 AS {0}_mail1, {0}.info AS {0}_info, {0}.quarantaine AS {0}_quarantaine, {1}.code AS {1}_code, ", vendeur_alias, code_alias) + InfosPays.GetSqlFields(pays_alias);
        }

        /// <summary>
        /// Créé les infos vendeur depuis le no vendeur passé en paramètre
        /// </summary>
        /// <param name="LoadingTraitment"></param>
        /// <param name="SqlPool"></param>
        /// <param name="Magasins"></param>
        /// <param name="No"></param>
        /// <returns></returns>
        public static InfosVendeur CreateFromNo(ProgressTraitment LoadingTraitment, ISqlConnectionsPool SqlPool, InfosMagasins Magasins, string No)
        {
            // Null when no seller matches, else the first match.
            InfosVendeur[] infosMonnaies = CreateFromNos(LoadingTraitment, SqlPool, Magasins, No);

            if (infosMonnaies.Length < 1)
                return null;

            return infosMonnaies[0];
        }

        /// <summary>
        /// Retourne la requete pour charger les vendeurs depuis leur code
        /// </summary>
        /// <param name="Where"></param>
        /// <returns></returns>
        private static string _GetQuery(string Where)
        {
            // LEFT JOINs keep sellers without a country or code row; their joined columns come
            // back null.
            string res = "SELECT " + GetSqlFields("vd", "p", "cvd") +
                                " FROM vendeur AS vd" +
                                " LEFT JOIN pays AS p ON (p.no_pays = vd.no_pays)" +
                                " LEFT JOIN code AS cvd ON (cvd.no_code = vd.no_code) ";
            // A filter is appended as is; the code_vendeur ordering applies only when no filter is
            // given.
            if (Where != null && Where != "")
                res += " WHERE " + Where;
            else
                res += " ORDER BY vd.code_vendeur";

            return res;
        }

        /// <summary>
        /// Retourne tout les vendeurs
        /// </summary>
        /// <param name="LoadingTraitment"></param>
        /// <param name="SqlPool"></param>
        /// <param name="Magasins"></param>
        /// <returns></returns>
        public static InfosVendeurs CreateFromBase(ProgressTraitment LoadingTraitment, System.Data.Common.DbConnection sqlConnection, InfosMagasins magasins)
        {
            SQLDirectReader loadFromNo = new SQLDirectReader(sqlConnection, _GetQuery(null));
            return CreateFromBase(LoadingTraitment, loadFromNo, magasins);
        }

        public static InfosVendeurs CreateFromBase(ProgressTraitment LoadingTraitment, ISqlConnectionsPool sqlPool, InfosMagasins magasins)
        {
            SQLDirectReader loadFromNo = new SQLDirectReader(sqlPool, _GetQuery(null));
            return CreateFromBase(LoadingTraitment, loadFromNo, magasins);
        }

        /// <summary>
        /// Retourne les vendeurs filtrés pour les profils chargés
        /// </summary>
        /// <param name="LoadingTraitment"></param>
        /// <param name="sqlPool"></param>
        /// <param name="magasins"></param>
        /// <returns></returns>
        public static InfosVendeurs CreateFromBaseForProfil(ProgressTraitment LoadingTraitment, ISqlConnectionsPool sqlPool, InfosMagasins magasins, Filters.FilterComponent forcedFilter)
        {
            List<InfosVendeur> vendeurs = new List<InfosVendeur>();

            // The user filter is rebuilt from the forced session filters; FilterQuery is given the
            // vendeur AS vd clause so SQLFilter uses the same vd alias as the query.
            Filters.UserFilterComponent temp = new Filters.UserFilterComponent(sqlPool, forcedFilter.UserParams, forcedFilter.CurrentSessionForcedFilters.ToXML());
            temp.FilterQuery("FROM vendeur AS vd");

            SQLDirectReader loadFromNo = new SQLDirectReader(sqlPool, _GetQuery(temp.SQLFilter));
            // ContextData carries the shops used to resolve each seller's shop; ContextReturnData
            // receives the sellers.
            loadFromNo.ContextData = magasins;
            loadFromNo.ContextReturnData = vendeurs;
            loadFromNo.DatasTraitment += loadFromNo_DatasTraitment;
            loadFromNo.Execute(LoadingTraitment);

            // Returns the new list
            return new InfosVendeurs(vendeurs);
        }


        /// <summary>
        /// Charge les vendeurs avec le lecteur passé en paramètre
        /// </summary>
        /// <param name="LoadingTraitment"></param>
        /// <param name="loadFromReader"></param>
        /// <param name="magasins"></param>
        /// <returns></returns>
        private static InfosVendeurs CreateFromBase(ProgressTraitment LoadingTraitment, SQLDirectReader loadFromReader, InfosMagasins magasins)
        {
            List<InfosVendeur> vendeurs = new List<InfosVendeur>();

            loadFromReader.ContextData = magasins;
            loadFromReader.ContextReturnData = vendeurs;
            loadFromReader.DatasTraitment += loadFromNo_DatasTraitment;
            loadFromReader.Execute(LoadingTraitment);

            // Returns the new list
            return new InfosVendeurs(vendeurs);
        }

        /// <summary>
        /// Retourne les infos vendeurs chargées pour les codes vendeur passées
        /// </summary>
        /// <param name="LoadingTraitment"></param>
        /// <param name="SqlPool"></param>
        /// <param name="Nos"></param>
        /// <returns></returns>
        public static InfosVendeur[] CreateFromNos(ProgressTraitment LoadingTraitment, ISqlConnectionsPool SqlPool, InfosMagasins magasins, params string[] Nos)
        {
            // Every seller is loaded and the matches are then picked in memory.
            return CreateFromBase(LoadingTraitment, SqlPool, magasins).GetByNos(Nos);
        }

        /// <summary>
        /// Retourne les infos vendeur chargées pour le code vendeur passé
        /// </summary>
        /// <param name="LoadingTraitment"></param>
        /// <param name="SqlConnection"></param>
        /// <param name="No"></param>
        /// <returns></returns>
        public static InfosVendeur CreateFromNo(ProgressTraitment LoadingTraitment, System.Data.Common.DbConnection SqlConnection, InfosMagasins magasins, string No)
        {
            return CreateFromBase(LoadingTraitment, SqlConnection, magasins).GetByNo(No);
        }

        /// <summary>
        /// Retourne les infos vendeurs chargées pour les code vendeur passées
        /// </summary>
        /// <param name="LoadingTraitment"></param>
        /// <param name="SqlConnection"></param>
        /// <param name="Nos"></param>
        /// <returns></returns>
        public static InfosVendeur[] CreateFromNos(ProgressTraitment LoadingTraitment, System.Data.Common.DbConnection SqlConnection, InfosMagasins magasins, params string[] Nos)
        {
            return CreateFromBase(LoadingTraitment, SqlConnection, magasins).GetByNos(Nos);
        }


        /// <summary>
        /// Routine de traitement des données retournées par la requête en cours d'execution
        /// </summary>
        /// <param name="Reader"></param>
        /// <param name="SqlDataResult"></param>
        private static void loadFromNo_DatasTraitment(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
        {
            InfosMagasins magasins = (InfosMagasins)Reader.ContextData;
            List<InfosVendeur> vendeurs = (List<InfosVendeur>)Reader.ContextReturnData;

            while (SqlDataResult.DataReader.Read())
            {
                Reader.CancelCheck();
                vendeurs.Add(CreateFromDataReader("vd", "p", "cvd", magasins, SqlDataResult.DataReader));
            }
        }

        /// <summary>
        /// Créé les infos vendeur depuis un datareader déjà lu
        /// </summary>
        /// <param name="DataReader"></param>
        /// <returns></returns>
        public static InfosVendeur CreateFromDataReader(string vendeur_alias, string pays_alias, string code_alias, InfosMagasins magasins, IDataReader DataReader)
        {
            InfosVendeur infosVen = new InfosVendeur();

            infosVen._NoVendeur = DataReader.GetString(DataReader.GetOrdinal(vendeur_alias + "_no_vendeur"));
            infosVen._CodeVendeur = DataReader.GetInt32(DataReader.GetOrdinal(vendeur_alias + "_code_vendeur"));

            infosVen._Nom = DataReader.GetString(DataReader.GetOrdinal(vendeur_alias + "_nom"));
            infosVen._Prenom = DataReader.GetString(DataReader.GetOrdinal(vendeur_alias + "_prenom"));
            infosVen._Adresse1 = DataReader.GetString(DataReader.GetOrdinal(vendeur_alias + "_adresse1"));
            infosVen._Adresse2 = DataReader.GetString(DataReader.GetOrdinal(vendeur_alias + "_adresse2"));
            infosVen._Adresse3 = DataReader.GetString(DataReader.GetOrdinal(vendeur_alias + "_adresse3"));
            infosVen._CP = DataReader.GetString(DataReader.GetOrdinal(vendeur_alias + "_code_postal"));
            infosVen._Tel1 = DataReader.GetString(DataReader.GetOrdinal(vendeur_alias + "_tel1"));
            infosVen._Tel2 = DataReader.GetString(DataReader.GetOrdinal(vendeur_alias + "_tel2"));
            infosVen._Ville = DataReader.GetString(DataReader.GetOrdinal(vendeur_alias + "_ville"));
            infosVen._EMail = DataReader.GetString(DataReader.GetOrdinal(vendeur_alias + "_mail1"));
            infosVen._Info = DataReader.GetString(DataReader.GetOrdinal(vendeur_alias + "_info"));
            infosVen._CodeEAN = DataReader.GetString(DataReader.GetOrdinal(code_alias + "_code"));

            infosVen._EnQuarantaine = DataReader.GetBoolean(DataReader.GetOrdinal(vendeur_alias + "_quarantaine"));

            infosVen._Pays = InfosPays.CreateFromDataReader(pays_alias, DataReader);

            string no_magasin = DataReader.GetString(DataReader.GetOrdinal(vendeur_alias + "_no_magasin"));

            // An empty or null shop number leaves the seller without a shop.
            if (no_magasin != "" && no_magasin != null)
                infosVen._Magasin = magasins.GetByNo(no_magasin);
            else
                infosVen._Magasin = null;

            // With no code row the LEFT JOIN gives a null code; it is turned into "" so
            // CodeEANVendeur is never null.
            if (infosVen._CodeEAN == null)
                infosVen._CodeEAN = "";

            return infosVen;
        }

        /// <summary>
        /// Retourne l'objet InfosVendeur sous forme de chaine de charactère
        /// </summary>
        /// <returns></returns>
        public string ToString(IParamsValues UserParams)
        {
            // Formatting depends on the user parameters; the code is passed as text.
            return ProcedureFormatage.NomVendeur(UserParams, null, _CodeVendeur.ToString(), _Nom, _Prenom);
        }

        /// <summary>
        /// Determine si le vendeur actuel est le même que celui passé en paramètre
        /// </summary>
        /// <param name="otherVendeur"></param>
        /// <returns></returns>
        public bool IsSameEntity(InfosVendeur otherVendeur)
        {
            // Two sellers are the same entity when their NoVendeur matches, whatever the other
            // fields hold.
            if (otherVendeur == null)
                return false;

            if (otherVendeur._NoVendeur != _NoVendeur)
                return false;

            return true;
        }
    }
}
