/*
 * Conversion step for the article table: it gives ConversionTable the table name, the version
 * 2.0501 and a Conversion override whose only work is one ExecuteSQLScript call on the script
 * V2.V2_5.Article_2_05.sql.
 */
using System;
using RepGestionSQL;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class Article_2_05 : ConversionTable
    {
        protected override string Table
        {
            get { return "article"; }
        }

        protected override decimal Version
        {
            get
            {
                return 2.0501M;
            }
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            ExecuteSQLScript(ConversionTraitment, "V2.V2_5.Article_2_05.sql");
        }
    }
}
