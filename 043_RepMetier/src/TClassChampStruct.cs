namespace RepMetier
{
    /// <summary>
    /// Structure d'un champ d'une table : its column in the base (name, type, size), whether it is
    /// the table's number (no_ + table), and how the object reads and writes it (TypeChamp).
    /// </summary>
    public class TClassChampStruct
    {
        /// <summary>
        /// Type du champ, as it is written in the instructions
        /// </summary>
        public enum TypeDeChamps
        {
            Autre,
            String,
            Bool,
            Int16,
            Int32,
            /// <summary>
            /// Nombre sur 64 bits : the numbers of the rows and the references to them
            /// </summary>
            Reference,
            Decimal,
            Double,
            /// <summary>
            /// Date sans heure
            /// </summary>
            DateTime,
            /// <summary>
            /// Date et heure
            /// </summary>
            SmallDateTime,
            ArrayNumeric
        }

        public readonly string Champ;
        public readonly string Table;
        public readonly bool ClePrimaire;
        public readonly bool UseCleUnique;

        /// <summary>
        /// Type de la colonne, as PostgreSQL names it ("bigint", "character varying(50)"...)
        /// </summary>
        public readonly string TypeSql;

        /// <summary>
        /// Longueur maximale d'un texte ; 0 or less for no limit
        /// </summary>
        public readonly int Taille;

        public readonly bool NotNull;
        public readonly string Defaut;
        public readonly TypeDeChamps Type;

        /// <summary>
        /// Lecture et écriture du champ
        /// </summary>
        public TypeRW TypeChamp = TypeRW.RWR | TypeRW.RWW;

        public TClassChampStruct(string Champ, string Table, bool ClePrimaire, bool UseCleUnique, string TypeSql, int Taille, bool NotNull, string Defaut)
        {
            this.Champ = Champ;
            this.Table = Table;
            this.ClePrimaire = ClePrimaire;
            this.UseCleUnique = UseCleUnique;
            this.TypeSql = TypeSql ?? "";
            this.Taille = Taille;
            this.NotNull = NotNull;
            this.Defaut = Defaut;
            Type = TypeOf(this.TypeSql);
        }

        /// <summary>
        /// Copie, with the read and write mode of the original
        /// </summary>
        internal TClassChampStruct Copie()
        {
            return new TClassChampStruct(Champ, Table, ClePrimaire, UseCleUnique, TypeSql, Taille, NotNull, Defaut) { TypeChamp = TypeChamp };
        }

        private static TypeDeChamps TypeOf(string TypeSql)
        {
            string type = TypeSql.ToLowerInvariant();
            if (type.EndsWith("[]"))
            {
                string element = type.Substring(0, type.Length - 2);
                return TypeOf(element) >= TypeDeChamps.Int16 && TypeOf(element) <= TypeDeChamps.Double ? TypeDeChamps.ArrayNumeric : TypeDeChamps.Autre;
            }
            if (type == "bigint")
                return TypeDeChamps.Reference;
            if (type == "integer")
                return TypeDeChamps.Int32;
            if (type == "smallint")
                return TypeDeChamps.Int16;
            if (type.StartsWith("numeric") || type == "money")
                return TypeDeChamps.Decimal;
            if (type == "double precision" || type == "real")
                return TypeDeChamps.Double;
            if (type == "boolean")
                return TypeDeChamps.Bool;
            if (type == "date")
                return TypeDeChamps.DateTime;
            if (type.StartsWith("timestamp"))
                return TypeDeChamps.SmallDateTime;
            if (type.StartsWith("character") || type == "text" || type == "json" || type == "jsonb" || type == "uuid")
                return TypeDeChamps.String;
            return TypeDeChamps.Autre;
        }

        public override string ToString()
        {
            return Table + "." + Champ;
        }
    }
}
