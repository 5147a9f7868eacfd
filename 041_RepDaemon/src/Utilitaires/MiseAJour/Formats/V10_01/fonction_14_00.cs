/*
 * Upgrades fonction to version 14.006. It runs script V14.V14_00.fonction_14_00.sql, then attaches
 * triggers tgmvtmagasinlastmodif and tgmvtentlastmodif, both calling ilastmodif(), to tables
 * mvtmagasin and mvtent. CleanUp does nothing.
 */
using RepCommon.Constantes;
using System;
using System.Web;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class fonction_14_00 : ConversionTable
    {
        protected override string Table
        {
            get { return "fonction"; }
        }

        protected override decimal Version
        {
            get
            {
                return new decimal(14.006);
            }
        }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            // Calcul la progression
            Progress.Todo = 1;
            ExecuteSQLScript(ConversionTraitment, "V14.V14_00.fonction_14_00.sql");
            // ilastmodif(), as LastModif_3_06 defines it, sets new.t_lastmodif to
            // CURRENT_TIMESTAMP, so each of these tables needs a t_lastmodif column. The EXECUTE
            // FUNCTION form needs PostgreSQL 11 or later.
            SQLExecuteNoError("CREATE TRIGGER tgmvtmagasinlastmodif BEFORE INSERT OR UPDATE ON mvtmagasin FOR EACH ROW EXECUTE FUNCTION ilastmodif();");
            SQLExecuteNoError("CREATE TRIGGER tgmvtentlastmodif BEFORE INSERT OR UPDATE ON mvtent FOR EACH ROW EXECUTE FUNCTION ilastmodif();");

        }
    }

}
