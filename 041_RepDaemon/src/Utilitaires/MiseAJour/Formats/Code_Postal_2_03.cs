/*
 * Loads the embedded Villes_2_03.csv postal-code list into code_postal for version 2.03, but only
 * when this node is the master; otherwise the step just counts itself done. Each row becomes an
 * InstInsToUpdate instruction collected in memory. The instructions are then drained in batches
 * into Operation objects, which run on the shared _SqlConnection.
 */
using RepGestionBase.Replication;
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace RepDaemon.Utilitaires.MiseAJour.Formats
{
    class Code_Postal_2_03 : ConversionTable
    {
        protected override string Table { get { return "code_postal"; } }
        protected override decimal Version { get { return 2.03M; } }

        protected override void Conversion(TemplateObjet.ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;

            if (_RepDaemon.Config.IsMasterRep)
            {
                StreamReader file = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("RepDaemon.Utilitaires.MiseAJour.Formats.SqlScripts.V2.V2_3.Villes_2_03.csv"), Encoding.UTF8);
                // Discards the header line; a null read ends the loop.
                string ligne = file.ReadLine();
                ligne = file.ReadLine();
                Instructions instructions = new Instructions();
                while (ligne != null)
                {
                    // Each row needs nine semicolon-separated fields, or indexing up to decoup[8]
                    // throws; quotes are stripped only from the first five.
                    string[] decoup = ligne.Split(';');

                    // mise a jour
                    Fields champs = new Fields();
                    champs.Add(new Field("code_poste", decoup[0].Trim('"')));
                    champs.Add(new Field("ville", decoup[1].Trim('"')));
                    champs.Add(new Field("bureau", decoup[2].Trim('"')));
                    champs.Add(new Field("lieudit", decoup[3].Trim('"')));

                    decoup[4] = decoup[4].Trim('"');
                    // A blank flag leaves the column out of the instruction.
                    if (decoup[4] != "")
                    {
                        champs.Add(new Field("flag", decoup[4]));
                    }

                    champs.Add(new Field("quarantaine", decoup[5]));
                    // The invariant culture makes the dot the decimal separator, whatever the
                    // machine locale.
                    champs.Add(new Field("lat", Convert.ToDecimal(decoup[6], CultureInfo.InvariantCulture)));
                    champs.Add(new Field("lng", Convert.ToDecimal(decoup[7], CultureInfo.InvariantCulture)));
                    champs.Add(new Field("no_pays", decoup[8]));

                    instructions.Add(new InstInsToUpdate("code_postal", champs));
                    ligne = file.ReadLine();
                }

                // taille maximale d'un paquet d'instructions
                int tailleOp = 50;

                // traitement de walou walou
                while (instructions.Count > 0)
                {
                    Operation op = new Operation();
                    // i runs from 0 to tailleOp inclusive, so a batch holds up to 51 instructions:
                    // 120 rows give batches of 51, 51 and 18.
                    for (int i = 0; i <= tailleOp; i++)
                    {
                        if (instructions.Count == 0)
                        {
                            break;
                        }
                        op.Instructions.Add(instructions[0]);
                        instructions.RemoveAt(0);
                    }

                    // Each batch gets a fresh environment but the same connection.
                    op.TraitementOperation(ConversionTraitment, _RepDaemon.CreateEnvironment(), _SqlConnection);
                }
            }

            Progress.Done++;
        }
    }
}
