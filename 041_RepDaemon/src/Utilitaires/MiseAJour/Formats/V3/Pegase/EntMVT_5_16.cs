/*
 * Widens libelle to 100 characters on four tables: entmvt, entcde, entvte and mvtent. The step is
 * registered under entmvt alone. CleanUp is empty, and in PostgreSQL raising a varchar length
 * keeps every existing value unchanged.
 */
using System;
using RepCommon.Constantes;
using RepGestionBase.Replication;
using RepGestionBase;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class EntMVT_5_16 : ConversionTable
    {
        protected override string Table { get { return "entmvt"; } }
        protected override decimal Version { get { return 5.16m; } }

        protected override bool DoTransaction() { return false; }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            // This one unit of work covers all four ALTER statements below.
            Progress.Todo = 1;

            SQLExecuteNoError("ALTER TABLE entmvt  ALTER COLUMN libelle TYPE character varying(100); ");
            SQLExecuteNoError("ALTER TABLE entcde  ALTER COLUMN libelle TYPE character varying(100); ");
            SQLExecuteNoError("ALTER TABLE entvte  ALTER COLUMN libelle TYPE character varying(100); ");
            SQLExecuteNoError("ALTER TABLE mvtent  ALTER COLUMN libelle TYPE character varying(100); ");
        }
    }
}
