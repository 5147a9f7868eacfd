using System;
using System.Data.Common;
using RepCommon.Constantes;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Numéro calculé par groupe de lignes : the next count among the rows of the table that have
    /// the same ChampGroupe and ChampNur values as the inserted row, shifted by ConstId.BITSSHIFT,
    /// plus that NUR (a NUR's numbers, as the counters give them). For serialrfid with gtin and
    /// nur: the first row of a GTIN at NUR 3 gets (1 &lt;&lt; 14) + 3, the next (2 &lt;&lt; 14) + 3.
    /// </summary>
    [Serializable]
    public class AutoCode : AutoCalCul
    {
        public string ChampGroupe;
        public string ChampNur;

        public AutoCode()
        {
        }

        public AutoCode(string ChampAutoCalcul, string ChampGroupe, string ChampNur, string ForceValeur)
            : base(ChampAutoCalcul)
        {
            this.ChampGroupe = ChampGroupe;
            this.ChampNur = ChampNur;
            this.ForceValeur = ForceValeur ?? "";
        }

        protected internal override string Calcul(DbConnection Connection, string Table, Fields Fields)
        {
            string nur = Fields.ValeurChamp(ChampNur);
            var sql = new SqlText("SELECT COALESCE(MAX(" + SqlText.Identifier(ChampAutoCalcul) + " >> " + ConstId.BITSSHIFT + "), 0) + 1 FROM " + SqlText.Identifier(Table));
            sql.Append(" WHERE " + SqlText.Identifier(ChampGroupe) + " = ").Append(sql.Value(Fields.ValeurChamp(ChampGroupe)));
            sql.Append(" AND " + SqlText.Identifier(ChampNur) + " = ").Append(sql.Value(nur));
            long count;
            using (DbCommand command = sql.CreateCommand(Connection))
                count = Convert.ToInt64(command.ExecuteScalar());
            return ((count << ConstId.BITSSHIFT) + Convert.ToInt64(nur)).ToString();
        }
    }
}
