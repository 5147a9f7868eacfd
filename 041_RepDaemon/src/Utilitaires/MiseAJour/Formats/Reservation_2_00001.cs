/*
 * At version 2.00001, finds the si_detcdecli rows that still lack no_article. For each one it
 * builds an InstArticle from the line's no_critmod, the header's no_magasin and the row's
 * no_libtaille. The instructions are collected while the reader runs. If there are any, they are
 * wrapped in one Operation and processed on the same connection with an environment from
 * _RepDaemon.
 */
using RepGestionBase.Replication;
using RepGestionSQL;
using System;
using System.Text;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class Reservation_2_00001 : ConversionTable
    {
        protected override string Table
        {
            get
            {
                return "si_entcdecli";
            }
        }

        protected override decimal Version
        {
            get
            {
                return 2.00001m;
            }
        }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // The LEFT JOINs can return nulls for no_critmod or no_magasin; such rows are
            // skipped.
            SQLDirectReader reader = new SQLDirectReader(this._SqlConnection, "SELECT l.no_critmod, e.no_magasin, d.no_libtaille FROM si_detcdecli AS d LEFT JOIN si_ligcdecli AS l ON(l.no_si_ligcdecli = d.no_si_ligcdecli) LEFT JOIN si_entcdecli AS e ON(l.no_si_entcdecli = e.no_si_entcdecli) WHERE d.no_article IS null");

            // Filled inside the reader callback and used only after Execute returns.
            RepGestionBase.Replication.Instructions instructions = new RepGestionBase.Replication.Instructions();

            reader.DatasTraitment += (Reader, SqlDataResult) =>
            {
                while (SqlDataResult.DataReader.Read())
                {
                    // Reader.CancelCheck is called for each row before its columns are read.
                    Reader.CancelCheck();

                    if (SqlDataResult.DataReader.IsDBNull(0) || SqlDataResult.DataReader.IsDBNull(1))
                        continue;

                    InstArticle article = new InstArticle(
                        SqlDataResult.DataReader.GetString(0),
                        SqlDataResult.DataReader.GetString(1),
                        SqlDataResult.DataReader.GetString(2));

                    instructions.Add(article);
                }
            };

            reader.Execute(ConversionTraitment, new object[] { });

            // With no rows left to fix, no Operation is built and no environment is created.
            if (instructions.Count > 0)
            {
                Operation operation = new Operation
                {
                    Instructions = { instructions }
                };

                operation.TraitementOperation(ConversionTraitment, this._RepDaemon.CreateEnvironment(), this._SqlConnection);
            }
        }
    }
}
