/*
 * Adds free-text property columns propriete1 to propriete40 to critmod and propriete1 to
 * propriete60 to modele, each character varying(50). Its cleanup drops a table named propriete if
 * one exists.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class critmod_12_01 : ConversionTable
    {

        protected override string Table
        {
            get
            {
                return "critmod";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 12.0220m;
            }
        }


        protected override bool DoTransaction()
        {
            return true;
        }


        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            // IF EXISTS keeps the cleanup from failing on databases that never had a propriete
            // table.
            SQLExecuteCleanUp(CleanUpTraitment, "DROP TABLE IF EXISTS propriete;");
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            //Propriétés
            for (int i = 1; i <= 40; i++)
            {
               // The loop is inclusive of 40, producing the names propriete1 through propriete40.
               SQLCreateColumn("critmod", "propriete" + i, "character varying(50)", null, false, true);
            }
            // modele gets 60 columns, 20 more than critmod, so propriete41 to propriete60 exist
            // only on modele.
            for (int i = 1; i <= 60; i++)
            {
                SQLCreateColumn("modele", "propriete" + i, "character varying(50)", null, false, true);
            }
        }
    }
}
