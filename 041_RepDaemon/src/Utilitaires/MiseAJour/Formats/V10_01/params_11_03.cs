/*
 * Normalises parameter keys at version 11.035. When the context reports IsTLR, it first runs
 * CheckTLastModif in a transaction, then paramscontrol deduplicates keys case-insensitively in
 * params_base, in params_magasin per no_magasin and in params_profil per no_profil. Whether or not
 * IsTLR holds, it then sends a delete of ParamsFontFenetre rows to the replicator.
 */
using RepGestionBase;
using RepGestionSQL;
using System.Data;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class params_11_03 : ConversionTable
    {
        protected override string Table => "params";

        protected override decimal Version => 11.035M;

        protected override bool DoTransaction()
        { return false; }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {

        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            var ctx = GetContexteMetier(ConversionTraitment);
            if (ctx.IsTLR)
            {
                var transaction = ctx.SqlConnection.BeginTransaction();
                try
                {
                    CheckTLastModif(ConversionTraitment, _RepDaemon, ctx.Pool.BaseSchema, ctx.SqlConnection);
                }
                finally
                {
                    // Commits in finally, whether CheckTLastModif returns or throws.
                    transaction.Commit();
                }

                paramscontrol(ctx, "params_base", "");
                paramscontrol(ctx, "params_magasin", "no_magasin");
                paramscontrol(ctx, "params_profil", "no_profil");
            }
            // ilike without wildcards matches the key case-insensitively, so rows are deleted for
            // any casing of ParamsFontFenetre.
            ctx.SendToReplicateur(new RepGestionBase.Replication.InstSQL("DELETE FROM params_profil where params_key ilike 'ParamsFontFenetre' and params_value != 'Microsoft Sans Serif, 8.25pt'"));
        }

        /// <summary>
        /// nolimitant names the grouping column; an empty value treats the whole table as one
        /// group.
        /// </summary>
        private void paramscontrol(ContexteReplicateur ctx, string table, string nolimitant)
        {
            string oldparam = "";
            string oldlimitant = "";
            RepGestionBase.Replication.Instructions ins = new RepGestionBase.Replication.Instructions();
            // For params_magasin this reads no_params_magasin, params_key, no_magasin ordered by
            // no_magasin, lower(params_key), t_lastmodif. Duplicates therefore sit next to each
            // other, oldest first.
            ctx.SQLReader(string.Format("select no_{0}, params_key {1} FROM {0} order by  {2} lower(params_key), t_lastmodif asc",
                table,
                (nolimitant != "" ? "," + nolimitant : ""),
                (nolimitant != "" ? nolimitant + "," : ""))
            , (SQLReaderResult data) =>
            {
                var no = data.DataReader.GetInt64(0);
                var key = data.DataReader.GetString(1);
                string limitant = "";
                if (nolimitant != "")
                {
                    limitant = data.DataReader.GetString(2);
                }

                // Resetting oldparam keeps an equal key in another group from counting as a
                // duplicate.
                if (oldlimitant != limitant)
                {
                    oldparam = "";
                }

                // Example in one group: an older 'Foo' is kept and lowered to 'foo', and a later
                // 'FOO' matches oldparam and is deleted.
                if (oldparam == key.ToLower())
                {
                    ins.Add(new RepGestionBase.Replication.InstructionDelete(table, no.ToString()));
                }
                else
                {
                    if (key != key.ToLower())
                    {
                        ins.Add(new RepGestionBase.Replication.InsUpdateMagic(table, new RepGestionBase.Replication.Field("params_key", key.ToLower()), no));
                    }
                }

                oldparam = key.ToLower();
                oldlimitant = limitant;
            });
            // Every delete and update collected above is sent in one batch after the read ends.
            ctx.SendToReplicateur(ins);
        }
    }
}
