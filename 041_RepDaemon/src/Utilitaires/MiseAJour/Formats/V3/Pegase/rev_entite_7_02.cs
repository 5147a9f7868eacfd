/*
 * Registered under rev_entite at version 7.021, this step widens city columns to VARCHAR(64). It
 * makes eleven changes across ten tables, with one ALTER per column.
 */
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class rev_entite_7_02 : ConversionTable
    {
        /// *********************************************
        protected override String Table
        {
            get { return "rev_entite"; }
        }

        /// *********************************************
        protected override decimal Version
        {
            get { return 7.021M; }
        }

        /// *********************************************
        protected override bool DoTransaction()
        {
            return false;
        }

        /// *********************************************
        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            // One unit of progress covers all eleven ALTER statements.
            Progress.Todo = 1;

            // ALTER COLUMN TYPE checks every existing value against the new type. Values from a
            // shorter VARCHAR fit unchanged, but any stored value longer than 64 makes the
            // statement fail.
            this.SQLExecuteNoError("ALTER TABLE adresses ALTER COLUMN ville TYPE VARCHAR(64)");
            this.SQLExecuteNoError("ALTER TABLE magasin ALTER COLUMN ville TYPE VARCHAR(64)");
            this.SQLExecuteNoError("ALTER TABLE societe ALTER COLUMN ville TYPE VARCHAR(64)");
            this.SQLExecuteNoError("ALTER TABLE rev_entite ALTER COLUMN ville TYPE VARCHAR(64)");
            this.SQLExecuteNoError("ALTER TABLE code_postal ALTER COLUMN ville TYPE VARCHAR(64)");
            this.SQLExecuteNoError("ALTER TABLE contactfournisseur ALTER COLUMN ville TYPE VARCHAR(64)");
            this.SQLExecuteNoError("ALTER TABLE contactmarque ALTER COLUMN ville TYPE VARCHAR(64)");
            this.SQLExecuteNoError("ALTER TABLE fournisseur ALTER COLUMN ville TYPE VARCHAR(64)");
            this.SQLExecuteNoError("ALTER TABLE marque ALTER COLUMN ville TYPE VARCHAR(64)");
            // facture holds two city columns, vd_ville and ac_ville, so it needs two statements.
            this.SQLExecuteNoError("ALTER TABLE facture ALTER COLUMN vd_ville TYPE VARCHAR(64)");
            this.SQLExecuteNoError("ALTER TABLE facture ALTER COLUMN ac_ville TYPE VARCHAR(64)");
        }
    }
}
