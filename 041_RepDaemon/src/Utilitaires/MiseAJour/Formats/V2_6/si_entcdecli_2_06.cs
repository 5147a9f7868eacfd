/*
 * When Config.IsMasterRep is true, gives a code_ent to each of this year's typecommande 0 orders
 * that lack one. code_ent holds a counter above the low 14 bits and NUR in those 14 bits. The step
 * finds the highest counter already used with this NUR this year, then numbers the missing orders
 * after it in no_si_entcdecli order. Updates are queued in Operation objects and flushed in
 * batches through TraitementOperation.
 */
using System;
using System.Text;
using System.Collections.Generic;
using RepGestionSQL;
using TemplateObjet;
using RepGestionBase;
using RepCommon;
using RepGestionBase.Replication;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V2_6
{
    class si_entcdecli_2_06 : ConversionTable
    {
        protected override string Table
        {
            get { return "si_entcdecli"; }
        }
        protected override decimal Version
        {
            get { return 2.0613M; }
        }

        protected override bool DoTransaction()
        {
            // Answers false, unlike the other steps here that override it.
            return false;
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            // Other nodes skip straight to Done++. Orders dated in earlier years, by the local
            // clock, are not touched.
            if (this._RepDaemon.Config.IsMasterRep == true)
            {
                List<string> toRenumber = new List<string>();
                UInt64 max_code_ent = 0;
                // Récupération des commandes de l'ancien format
                SQLDirectReader sqlCommandes = new SQLDirectReader(_SqlConnection, "SELECT no_si_entcdecli FROM si_entcdecli WHERE typecommande = 0 AND date_part('years'::text, date_cde) = " + DateTime.Now.Year + " AND (code_ent IS NULL) ORDER BY no_si_entcdecli");
                sqlCommandes.DatasTraitment +=
                    delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                    {
                        while (SqlDataResult.DataReader.Read())
                        {
                            toRenumber.Add(SqlDataResult.DataReader.GetString(0));
                        }
                    };
                sqlCommandes.Execute(ConversionTraitment);
                // The 16383 mask keeps only the low 14 bits, which must equal NUR, and >>14
                // removes them to leave the counter. COALESCE yields 0 when no code exists, so
                // numbering starts at 1.
                SQLDirectReader sqlMax = new SQLDirectReader(_SqlConnection, String.Format("SELECT COALESCE(MAX(code_ent), 0)>>14 FROM si_entcdecli WHERE typecommande = 0 AND code_ent IS NOT NULL AND (code_ent & {0}) = {1} AND date_part('years'::text, date_cde) = '{2}'", 16383, _RepDaemon.Environment.NUR, DateTime.Now.Year));
                sqlMax.DatasTraitment +=
                    delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                    {
                        while (SqlDataResult.DataReader.Read())
                        {
                            max_code_ent = (UInt64)SqlDataResult.DataReader.GetInt64(0);
                        }
                    };
                sqlMax.Execute(ConversionTraitment);
                Operation Operation = new Operation();
                foreach (var item in toRenumber)
                {
                    max_code_ent++;
                    // Example: NUR 5 and a highest code_ent of (7<<14)+5 = 114693 give a counter
                    // of 7, so the first order gets (8<<14)+5 = 131077. NUR must stay below 16384
                    // or it spills into the counter bits.
                    UInt64 ent = (max_code_ent << 14) + (UInt64)_RepDaemon.Environment.NUR;
                    Operation.Instructions.Add(new InstructionUpdate("si_entcdecli", new[] { new Field("code_ent", ent.ToString()) }, item));
                    // The batch is flushed once it passes 1000 entries, so each full batch holds
                    // 1001 updates; a fresh Operation then starts the next batch.
                    if (Operation.Instructions.Count > 1000)
                    {
                        Operation.TraitementOperation(ConversionTraitment, _RepDaemon.CreateEnvironment(), this._SqlConnection);
                        Operation = new Operation();
                    }
                }

                // Sends the last partial batch, if any.
                if (Operation.Instructions.Count > 0)
                {
                    Operation.TraitementOperation(ConversionTraitment, _RepDaemon.CreateEnvironment(), this._SqlConnection);
                }
            }
            Progress.Done++;
        }
    }
}
