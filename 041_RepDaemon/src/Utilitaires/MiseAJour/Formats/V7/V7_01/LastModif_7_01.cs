/*
 * Defines the plpgsql trigger function ilastmodif, which sets new.t_lastmodif to the current UTC
 * time, and binds it to no trigger here. It then pulls every future t_lastmodif back to the
 * current UTC time in each table of the schema.
 */
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V7.V7_01
{
    using RepCommon;

    internal class LastModif_7_01 : ConversionTable
    {
        protected override string Table { get { return "lastmodif"; } }
        protected override decimal Version { get { return 7.011M; } }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            //////////////// Insérer ajout fonction ilastmodif
            SQLExecuteNoError("CREATE OR REPLACE FUNCTION ilastmodif() RETURNS trigger AS $BODY$ BEGIN new.t_lastmodif = current_timestamp at time zone 'utc'; RETURN new; END $BODY$ LANGUAGE plpgsql VOLATILE;");

            // Only BaseSchema entries whose TypeTable is Table are updated; entries of any other
            // kind are skipped.
            foreach (InfoTable infotable in _RepDaemon.SqlPool.BaseSchema)
            {
                if (infotable.TypeTable == TypeTable.Table)
                {
                    try
                    {
                        SQLExecute(string.Format("UPDATE {0} SET t_lastmodif = CURRENT_TIMESTAMP AT TIME ZONE 'utc' WHERE t_lastmodif > CURRENT_TIMESTAMP AT TIME ZONE 'utc'", infotable.Table));
                    }
                    catch (System.Exception e)
                    {
                        // A failing table is logged as a warning and the loop carries on with the
                        // next one, so a single error does not stop the step.
                        ConversionTraitment.Logs.Warning(e, "erreur lors de la correction du t_lastmodif pour la table {0}", infotable.Table);
                    }
                }
            }
            //////////////// Fin insérer ajout fonction ilastmodif

            Progress.Done++;
        }
    }
}
