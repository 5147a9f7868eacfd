/*
 * Upgrade step at version 6.0302 that replaces the foreign key from groupe_profils_composition to
 * groupe_profils with one that cascades. The cleanup is empty.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using RepCommon.Constantes;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V6.V6_00
{
    class groupe_profils_composition_6_03 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "groupe_profils_composition";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 6.0302M;
            }
        }

        public override bool DoDelayed()
        {
            return false;
        }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(TemplateObjet.ProgressTraitment CleanUpTraitment)
        {

        }
        /// <param name="ConversionTraitment">Le Traitement</param>
        /// <param name="Progress">Objet pour notifier la progresion</param>
        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            // The old constraint is dropped first because the new one reuses the same name, and
            // two constraints with that name cannot exist on the table.
            SQLExecuteNoError("ALTER TABLE groupe_profils_composition DROP CONSTRAINT groupe_profils_composition_no_groupe_profils_fkey;");
            // With ON DELETE CASCADE, deleting a groupe_profils row also deletes its composition
            // rows. ON UPDATE CASCADE carries a changed no_groupe_profils into them.
            SQLExecuteNoError("ALTER TABLE groupe_profils_composition\r\n" +
                "  ADD CONSTRAINT groupe_profils_composition_no_groupe_profils_fkey FOREIGN KEY(no_groupe_profils)\r\n" +
                "      REFERENCES groupe_profils(no_groupe_profils) MATCH SIMPLE\r\n" +
                "      ON UPDATE CASCADE ON DELETE CASCADE");
        }
    }
}
