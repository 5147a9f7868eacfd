using System;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using RepGestionBase.Replication;
using TemplateObjet.API;

namespace norteRo.Metier.Produit.Modele
{
    /// <summary>
    /// Code barre calculé à l'insertion du code (code.code) : an EAN-13 made of the prefix Codage
    /// (digits), the serial that follows the largest one of the EAN-13 codes of these types that
    /// begin with Codage, and its check digit. Prefix "200" after 2000000000015 gives 2000000000022.
    /// </summary>
    [Serializable]
    public class AutoCodeBarres : AutoCalCul
    {
        public string Codage;
        public TTypeDeCode[] TypesDeCode;

        public AutoCodeBarres()
        {
        }

        public AutoCodeBarres(string Codage, TTypeDeCode[] TypesDeCode)
            : base("code")
        {
            this.Codage = Codage;
            this.TypesDeCode = TypesDeCode;
        }

        protected internal override string Calcul(DbConnection Connection, string Table, Fields Fields)
        {
            int longueur = 12 - Codage.Length;
            using (DbCommand command = Connection.CreateCommand())
            {
                command.CommandText = "SELECT COALESCE(MAX(substring(code, @p0 + 1, @p1)::bigint), 0) + 1 FROM code WHERE type = ANY(@p2) AND length(code) = 13 AND left(code, @p0) = @p3 AND code ~ '^[0-9]+$'";
                AddParameter(command, "p0", Codage.Length);
                AddParameter(command, "p1", longueur);
                AddParameter(command, "p2", TypesDeCode.Select(t => (int)t).ToArray());
                AddParameter(command, "p3", Codage);
                long serie = (long)command.ExecuteScalar();
                return Ean13.CalculEan(Codage + serie.ToString(CultureInfo.InvariantCulture).PadLeft(longueur, '0'));
            }
        }

        private static void AddParameter(DbCommand Command, string Name, object Value)
        {
            DbParameter parameter = Command.CreateParameter();
            parameter.ParameterName = Name;
            parameter.Value = Value;
            Command.Parameters.Add(parameter);
        }
    }
}
