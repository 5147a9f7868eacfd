using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using LoadResources;
using RepCommon;
using RepGestionSQL;

namespace RepMetier
{
    /// <summary>
    /// Comportement d'une table de l'objet métier sous un alias : its fields, taken from the
    /// schema of the base, how each is read and written, and the part of the query that reads
    /// them. Every record of the same alias in an object shares it.
    /// The schema is that of SchemaPool, the pool of the service's base; the fields of a table are
    /// kept until the pool reloads its schema.
    /// </summary>
    public class Comportement
    {
        private static readonly object _SchemaSync = new object();
        private static InfoTables _Schema;
        private static readonly Dictionary<string, List<TClassChampStruct>> _Structures = new Dictionary<string, List<TClassChampStruct>>();

        /// <summary>
        /// Pool dont le schéma donne les champs des tables
        /// </summary>
        public static ISqlConnectionsPool SchemaPool;

        internal readonly string _Table;
        internal readonly string _Alias;
        internal readonly string _NomNo_Interne;

        /// <summary>
        /// Champs de la table, by name
        /// </summary>
        public readonly Dictionary<string, TClassChampStruct> _ChampsStructure = new Dictionary<string, TClassChampStruct>();

        /// <summary>
        /// Champs lus, fixed by FormatChampsLecture
        /// </summary>
        private List<TClassChampStruct> _ChampsLecture = new List<TClassChampStruct>();

        public Comportement(string Table, string Alias)
        {
            _Table = Table;
            _Alias = Alias;
            _NomNo_Interne = "no_" + Table;
            foreach (TClassChampStruct champ in Structure(Table))
                _ChampsStructure.Add(champ.Champ, champ.Copie());
        }

        /// <summary>
        /// Champs d'une table, from the schema of SchemaPool.
        /// </summary>
        private static List<TClassChampStruct> Structure(string Table)
        {
            if (SchemaPool == null)
                throw new LException("Le schéma de la base n'est pas connu pour la table {0}", Table);
            InfoTables schema = SchemaPool.BaseSchema;
            lock (_SchemaSync)
            {
                if (!ReferenceEquals(schema, _Schema))
                {
                    _Structures.Clear();
                    _Schema = schema;
                }
                List<TClassChampStruct> structure;
                if (_Structures.TryGetValue(Table, out structure))
                    return structure;
                InfoTable infoTable = schema?.ReturnObject(Table);
                if (infoTable == null)
                    throw new LException("La table {0} n'existe pas dans la base", Table);
                structure = new List<TClassChampStruct>();
                foreach (DescriptionChamp champ in infoTable.Champs)
                    structure.Add(new TClassChampStruct(champ.Nom, Table, champ.Nom == "no_" + Table, false, champ.Type, champ.Taille, champ.NotNull, ""));
                _Structures.Add(Table, structure);
                return structure;
            }
        }

        public string Table
        {
            get { return _Table; }
        }

        public string Alias
        {
            get { return _Alias; }
        }

        /// <summary>
        /// Champ du numéro des lignes de la table : no_ + table
        /// </summary>
        public string NomNo_Interne
        {
            get { return _NomNo_Interne; }
        }

        /// <summary>
        /// Colonne du numéro dans la requête de lecture : the field's own name (no_table) when
        /// the alias is the table, as a table is read once in a query; alias_no_table otherwise.
        /// </summary>
        public string ChampNo_Interne
        {
            get { return _Alias == _Table ? _NomNo_Interne : _Alias + "_" + _NomNo_Interne; }
        }

        /// <summary>
        /// Lecture et écriture de la table
        /// </summary>
        public TypeRW TypeRW { get; set; }

        public bool IsChampExist(string Champ)
        {
            return Champ != null && _ChampsStructure.ContainsKey(Champ);
        }

        /// <summary>
        /// Donne ce mode de lecture et d'écriture aux champs nommés
        /// </summary>
        public void Force(TypeRW TypeRW, params string[] Champs)
        {
            foreach (string champ in Champs)
            {
                if (_ChampsStructure.ContainsKey(champ))
                    _ChampsStructure[champ].TypeChamp = TypeRW;
            }
        }

        /// <summary>
        /// Donne ce mode de lecture et d'écriture à tous les champs
        /// </summary>
        public void ForceAll(TypeRW TypeRW)
        {
            foreach (TClassChampStruct champ in _ChampsStructure.Values)
                champ.TypeChamp = TypeRW;
        }

        /// <summary>
        /// Fixe les champs lus : those with the read mode once the table is built.
        /// </summary>
        public void FormatChampsLecture()
        {
            _ChampsLecture = new List<TClassChampStruct>();
            foreach (TClassChampStruct champ in _ChampsStructure.Values)
            {
                if ((champ.TypeChamp & TypeRW.RWR) == TypeRW.RWR)
                    _ChampsLecture.Add(champ);
            }
        }

        /// <summary>
        /// Nom de la colonne d'un champ dans la requête : alias_champ, and ChampNo_Interne for the
        /// number.
        /// </summary>
        internal string Colonne(string Champ)
        {
            return Champ == _NomNo_Interne ? ChampNo_Interne : _Alias + "_" + Champ;
        }

        /// <summary>
        /// Ajoute les colonnes lues, each followed by ", ". The number of the table reads 0 when
        /// the joined row does not exist.
        /// </summary>
        internal void _AddChamp(StringBuilder Query)
        {
            foreach (TClassChampStruct champ in _ChampsLecture)
            {
                if (champ.Champ == _NomNo_Interne)
                    Query.AppendFormat("COALESCE({0}.{1}, 0) AS {2}, ", _Alias, champ.Champ, Colonne(champ.Champ));
                else
                    Query.AppendFormat("{0}.{1} AS {2}, ", _Alias, champ.Champ, Colonne(champ.Champ));
            }
        }

        /// <summary>
        /// Lit les champs de la ligne dans l'enregistrement, which is then in the base.
        /// </summary>
        internal void _Implementation(IDataReader DataReader, ContexteDeLecture ContexteDeLecture, TClassTable ClassTable)
        {
            foreach (TClassChampStruct champ in _ChampsLecture)
            {
                object value = DataReader.GetValue(GetOrdinal(DataReader, ContexteDeLecture, Colonne(champ.Champ)));
                ClassTable._TableDonnee[champ.Champ].Lecture = value is DBNull ? null : value;
            }
            ClassTable._TableDonnee._ExistBase = true;
        }

        /// <summary>
        /// Position d'une colonne de la ligne, by its name in the query (see Colonne). Positions
        /// are kept for the reader being read.
        /// </summary>
        public static int GetOrdinal(IDataReader DataReader, ContexteDeLecture ContexteDeLecture, string Champ)
        {
            return ContexteDeLecture.GetOrdinal(DataReader, Champ);
        }

        public override string ToString()
        {
            return _Table + " " + _Alias;
        }
    }
}
