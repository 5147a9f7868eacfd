/*
 * Deletes two kinds of Category 16 rows from table definitions, as version 13.032 of the step
 * named definition.
 */
using RepMetier;
using System;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class definition_13_03 : ConversionTable
    {
        protected override string Table
        {
            get { return "definition"; }
        }

        protected override decimal Version
        {
            get
            {
                return 13.032M;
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
            Progress.Todo = 1;
            // substring(UID, 1, 1) is the first character, so a UID 'abc' is deleted and '{abc' is
            // kept. A null UID gives a null comparison and is kept.
            SQLExecute("DELETE FROM definitions where substring(UID, 1 , 1) != '{' and Category = 16");
            // The first ten characters are compared with '{propriete', so '{propriete_x}' is
            // deleted and '{prop}' is kept.
            SQLExecute("DELETE FROM definitions where substring(UID, 1 , 10) = '{propriete' and Category = 16");
        }
    }
}
