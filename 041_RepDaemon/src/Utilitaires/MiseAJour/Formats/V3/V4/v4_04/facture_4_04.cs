/*
 * Adds column type to facture, classifies every invoice from its linked rows, writes one value per
 * invoice and then makes type NOT NULL, for version 4.04000.
 */
using RepCommon.Constantes;
using RepGestionSQL;
using System;
using System.Collections.Generic;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.V4.v4_04
{
    public class facture_4_04 : ConversionTable
    {
        protected override decimal Version => new decimal(404000, 0, 0, false, 5);
        protected override string Table => "facture";

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            // Calcul la progression
            Progress.Todo = 1;

            SQLCreateColumn("facture", "type", "integer", null, false, false);
            
            // Returns one row per facture: its number, the count of its mvtmagasinfacture rows,
            // no_membre and no_familleclient.
            string query = $"SELECT f.no_facture, (SELECT COUNT(*) FROM mvtmagasinfacture WHERE no_facture = f.no_facture), f.no_membre, f.no_familleclient FROM facture AS f";
            // Results are collected first, so no UPDATE goes to _SqlConnection while the reader is
            // still reading from it. Add throws on a repeated no_facture.
            Dictionary<long, norteRo.Metier.Mouvement.MetierFacture.TypeFacture> factsToDo = new Dictionary<long, norteRo.Metier.Mouvement.MetierFacture.TypeFacture>();

            new SQLDirectReader(_SqlConnection, query).OnData((source, result) =>
            {

                while (result.DataReader.Read())
                {
                    long no_fact = result.DataReader.GetInt64(0);
                    if (result.DataReader.GetInt32(1) > 0)
                    {
                        var no_membre = result.DataReader.GetValue(2);
                        var no_family = result.DataReader.GetValue(3);

                        // GetValue returns DBNull.Value for SQL NULL. With linked rows, a member
                        // or a family gives Customer, and neither gives Undefined. With a count of
                        // 0 the invoice is Seller, even when no_membre is 7.
                        if ((no_membre != null && no_membre != DBNull.Value) || (no_family != null && no_family != DBNull.Value))
                        {
                            factsToDo.Add(no_fact, norteRo.Metier.Mouvement.MetierFacture.TypeFacture.Customer);
                        }
                        else
                        {
                            factsToDo.Add(no_fact, norteRo.Metier.Mouvement.MetierFacture.TypeFacture.Undefined);
                        }
                    }
                    else
                    {
                        factsToDo.Add(no_fact, norteRo.Metier.Mouvement.MetierFacture.TypeFacture.Seller);
                    }
                }
            }).Execute(ConversionTraitment);            

            foreach(var element in factsToDo)
            {
                // Issues one UPDATE per invoice and writes the enum as its integer value.
                SQLExecute($"UPDATE facture SET type = {(int)element.Value} WHERE no_facture = {element.Key.ToString()}");
            }

            // Succeeds only if every facture row now has a type. A row inserted after the read
            // stays NULL and makes this fail.
            SQLExecute($"ALTER TABLE facture ALTER COLUMN type SET NOT NULL");
            
            Progress.Done = 1;
        }
    }
}
