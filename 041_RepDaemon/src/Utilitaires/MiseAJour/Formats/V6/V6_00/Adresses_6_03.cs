/*
 * Lowercases every non-empty address label in the adresses table as the single step of the version
 * 6.0301 conversion. The UPDATE runs directly on the database connection, and no transaction,
 * delay or cleanup is requested.
 */
using System;
using norroZo;
using RepDaemon.Utilitaires.MiseAJour.Formats.V6;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V6.V6_00
{
    class Adresses_6_03 : ConversionTable
    {
        protected override string Table
        {
            get { return "adresses"; }
        }

        protected override decimal Version
        {
            get { return 6.0301M; }
        }

        public override bool DoDelayed()
        {
            return false;
        }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            ContexteReplicateur contexte = GetContexteMetier(ConversionTraitment);

            // NULL labels also fail the WHERE test, because NULL <> '' is not true. A label such
            // as "Domicile" becomes "domicile".
            SQLExecuteNoError("UPDATE adresses set libelle = lower(libelle) WHERE libelle <> ''");
		}
    }
}
