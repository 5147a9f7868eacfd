/*
 * Turns si_marque.description into a text column with an empty-string default, at version 2.0500,
 * counted as one progress unit.
 */
using TemplateObjet;
using RepGestionSQL;
using RepCommon;
using System;
using System.Data.Common;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class SiMarque_1_12 : ConversionTable
    {
        protected override string Table
        {
            get { return "si_marque"; }
        }
        protected override decimal Version
        {
            get { return 2.0500M; }
        }

        protected override bool DoTransaction()
        {
            return true;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // The type change runs first. PostgreSQL casts each existing value to the new type,
            // and the default set next applies only to later inserts.
            SQLExecute("ALTER TABLE si_marque ALTER description TYPE text");
            SQLExecute("ALTER TABLE si_marque ALTER COLUMN description SET DEFAULT ''");

            Progress.Done++;
        }

    }
}
