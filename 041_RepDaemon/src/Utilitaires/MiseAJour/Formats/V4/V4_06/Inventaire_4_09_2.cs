/*
 * Adjusts invnewarticle at version 4.0901 with three statements run through SQLExecuteNoError: a
 * column rename, an index on no_article and a cascading foreign key to article.
 */
using System;
using TemplateObjet;
using RepGestionBase;
using RepCommon;
using RepCommon.Constantes;
using RepGestionSQL;
using RepGestionBase.Replication;
using IOLicence;


namespace RepDaemon.Utilitaires.MiseAJour.Formats.V4.V4_06
{
    /// <summary>
    /// Mise à jour de invnewarticle.
    /// </summary>
    public class Inventaire_4_09_2 : ConversionTable
    {

        protected override string Table
        {
            get
            {
                return "invnewarticle";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 4.0901M;
            }
        }

        /// <summary>
        /// Conversion des tables.
        /// </summary>
        /// <param name="ConversionTraitment"></param>
        /// <param name="Progress"></param>
        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // Renames qtransite to qtransit; after this step, code that reads the old column name
            // no longer finds it.
            SQLExecuteNoError("ALTER TABLE invnewarticle RENAME qtransite  TO qtransit;");
            SQLExecuteNoError("create index ix_article_invnewarticle on invnewarticle (no_article);");
            // With ON DELETE CASCADE, deleting an article removes its invnewarticle rows, and a
            // changed no_article is carried over by ON UPDATE CASCADE; the index created just
            // before covers the lookups these cascades make.
            SQLExecuteNoError("alter table invnewarticle add  foreign key (no_article) references article (no_article) "+
                                  "on update cascade on delete cascade;");
            
            
            Progress.Done++;
        }


    }
}
