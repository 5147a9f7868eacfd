/*
 * Changes vendeur.code_vendeur to integer at version 2.0700, counted as one progress unit.
 */
using System;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V2_7
{
    class Vendeur_2_07 : ConversionTable
    {
        protected override string Table
        {
            get { return "vendeur"; }
        }

        protected override decimal Version
        {
            get
            {
                return 2.0700M;
            }
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // With no USING clause, PostgreSQL needs an implicit or assignment cast from the
            // current type. Every existing value must convert, or the whole ALTER fails.
            SQLExecute("ALTER TABLE vendeur ALTER COLUMN code_vendeur TYPE integer;");

            Progress.Done++;
        }
    }
}
