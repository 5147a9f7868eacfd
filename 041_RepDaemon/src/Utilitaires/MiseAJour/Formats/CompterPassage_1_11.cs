/*
 * Runs the V1.V1_11.CompterPassage_1_11.sql script for compterpassage at version 1.11002, with
 * false as the last argument, and marks its single unit of progress done.
 */
using RepGestionBase.Replication;
using RepGestionSQL;
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class CompterPassage_1_11 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "compterpassage";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 1.11002m;
            }
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            // One unit of work, matched by the single Done increment.
            Progress.Todo = 1;
            this.ExecuteSQLScript(ConversionTraitment, "V1.V1_11.CompterPassage_1_11.sql", false);
            Progress.Done++;
        }
    }
}
