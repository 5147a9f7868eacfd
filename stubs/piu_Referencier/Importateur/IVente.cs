// Stand-in for the sales importer of piu_Referencier's import engine
// (piu_Referencier.Importateur.IVente), whose engine is not part of the shipped source. It does
// the plain work: the rows of a CSV file go back into the table its settings name.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using LoadResources;
using piu_Referencier.Utilitaire;
using RepGestionBase.Replication;
using TemplateObjet;
using TemplateObjet.ParamsControl;

namespace piu_Referencier.Importateur
{
    /// <summary>
    /// Importation de ventes. The file's first line names the columns; each row is added to the
    /// table of the settings, or updates the row already there with the same key (OptionImp.Cles),
    /// all rows in one operation of the replication. The product's choices for what the file
    /// lacks (supplier catalogue, sub-family, salesperson, currency, stock left alone) are kept
    /// but not applied: the rows are written as the file gives them.
    /// </summary>
    public class IVente
    {
        private readonly IEReplicateur _Client;
        private readonly OptionImp _Options;

        public IVente(IEReplicateur Client, IParamsValues UserParams, OptionImp Options, string NoReferencier, string NoSousFamille, string NoVendeur, bool Monnaies, string NoMonnaie, bool SansModifStock)
        {
            _Client = Client;
            _Options = Options;
        }

        public void Importer(string Fichier, ProgressTraitment Traitment)
        {
            List<string[]> rows = LireCsv(File.ReadAllText(Fichier, Encoding.UTF8));
            if (rows.Count == 0)
                throw new LException("Le fichier «{0}» est vide", Path.GetFileName(Fichier));
            string[] header = rows[0];
            var instructions = new List<Instruction>();
            for (int r = 1; r < rows.Count; r++)
            {
                if (rows[r].Length != header.Length)
                    throw new LException("Ligne {0} du fichier «{1}» : {2} valeurs pour {3} colonnes", r + 1, Path.GetFileName(Fichier), rows[r].Length, header.Length);
                instructions.Add(new InstInsToUpdate(_Options.Table, _Options.Cles.ToArray(),
                    header.Select((column, i) => new Field(column, rows[r][i] ?? Field.NULL))));
            }
            using (Traitment.LogDoing("Importation de {0} ligne(s) dans «{1}»", instructions.Count, _Options.Table))
            {
                if (instructions.Count > 0)
                    _Client.Contexte.SendToReplicateur(instructions);
            }
        }

        /// <summary>
        /// Lines of the file, split at the separator outside quotes; a value in quotes may hold
        /// the separator, line breaks and doubled quotes. An empty value without quotes is null.
        /// </summary>
        private List<string[]> LireCsv(string text)
        {
            var rows = new List<string[]>();
            var row = new List<string>();
            var value = new StringBuilder();
            bool quoted = false, inQuotes = false;
            char sep = _Options.Separateur[0];
            char quote = string.IsNullOrEmpty(_Options.Cote) ? '\0' : _Options.Cote[0];
            for (int i = 0; i <= text.Length; i++)
            {
                char c = i < text.Length ? text[i] : '\n';
                if (inQuotes)
                {
                    if (c != quote || i == text.Length)
                        value.Append(c);
                    else if (i + 1 < text.Length && text[i + 1] == quote)
                        value.Append(text[++i]);
                    else
                        inQuotes = false;
                }
                else if (c == quote && quote != '\0')
                    quoted = inQuotes = true;
                else if (c == sep || c == '\n')
                {
                    row.Add(quoted || value.Length > 0 ? value.ToString() : null);
                    value.Clear();
                    quoted = false;
                    if (c == '\n')
                    {
                        if (row.Count > 1 || row[0] != null)
                            rows.Add(row.ToArray());
                        row.Clear();
                    }
                }
                else if (c != '\r')
                    value.Append(c);
            }
            return rows;
        }
    }
}
