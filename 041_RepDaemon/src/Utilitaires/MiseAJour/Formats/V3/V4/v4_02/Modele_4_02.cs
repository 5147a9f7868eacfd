/*
 * Creates or replaces the PostgreSQL function libellemetrique, for version 4.022 (4022 with scale
 * 3). It maps an integer measurement-system code to a unit label.
 */
using System;
using Npgsql;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.V4.v4_02
{
    class Modele_4_02 : ConversionTable
    {
        protected override string Table
        {
            get { return "modele"; }
        }

        protected override decimal Version
        {
            get
            {
                return new decimal(4022, 0, 0, false, 3);
            }
        }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            // Calcul la progression
            Progress.Todo = 1;

            // The function body is one single-quoted literal, so strings inside it use doubled
            // quotes such as ''Litre''. Codes 1 to 5 give a label; for example, 4 gives
            // Kilogramme. Code 0, any other value and NULL match no label branch, so the result is
            // the empty temptext.
            SQLExecute(
            "CREATE OR REPLACE FUNCTION libellemetrique(systememetrique integer)  RETURNS character varying AS " +
            "'declare     temptext character varying := '''';" +
            "begin    IF SystemeMetrique = 0 THEN     temptext = '''';" +
            "    ELSIF SystemeMetrique = 1 THEN         temptext = ''Mètre'';" +
            "    ELSIF SystemeMetrique = 2 THEN         temptext = ''Métre carré'';" +
            "    ELSIF SystemeMetrique = 3 THEN         temptext = ''Mètre cube'';" +
            "    ELSIF SystemeMetrique = 4 THEN         temptext = ''Kilogramme'';" +
            "    ELSIF SystemeMetrique = 5 THEN temptext = ''Litre''; END IF; return temptext; end' LANGUAGE plpgsql STABLE"
            );

            Progress.Done++;
        }
    }
}
