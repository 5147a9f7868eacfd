/*
 * Recomputes etat on every tmpmodele row as a delayed conversion, by calling the database function
 * retournEtat with each row's no_critmod, modele, erreur and iscde.
 */
using System;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V10_01
{
    class difftmpmodele3_13_03 : ConversionTable
    {

        protected override string Table
        {
            get
            {
                return "diff.tmpmodele3";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 13.0306m;
            }

        }

        public override bool DoDelayed()
        {
            return true;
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
            // There is no WHERE clause, so every row is rewritten. This needs retournEtat to
            // accept those four columns' types and the erreur and iscde columns to exist.
            SQLExecute("UPDATE tmpmodele set etat = retournEtat(tmpmodele.no_critmod, tmpmodele.modele, tmpmodele.erreur, tmpmodele.iscde)");

        }
    }
}
