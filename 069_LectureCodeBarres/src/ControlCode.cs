using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Windows.Forms;
using MelnoBex;
using TemplateObjet;

namespace LectureCodeBarres
{
    /// <summary>
    /// Zone de lecture d'un code barres : the code typed or read by a scanner (ended by Enter) is
    /// looked up in the table code (column Champs), outside quarantine, and resolved to what
    /// TypeRecherche asks; EvRechercheTerminee then gives the numbers found, none for an unknown
    /// code. The text is cleared after the search unless KeepDisplay.
    /// </summary>
    public class ControlCode : VTextBox
    {
        /// <summary>
        /// Column of the table code that holds the barcode.
        /// </summary>
        [DefaultValue("code")]
        public string Champs { get; set; } = "code";

        /// <summary>
        /// Keeps the code read in the box after the search.
        /// </summary>
        public bool KeepDisplay { get; set; }

        public TypeRecherche TypeRecherche { get; set; } = TypeRecherche.CritMod;

        /// <summary>
        /// Raised at the end of each search.
        /// </summary>
        public event EventHandler<EventArgsSelect> EvRechercheTerminee;

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Enter)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                Rechercher();
            }
        }

        /// <summary>
        /// Looks the code of the box up; an empty box searches nothing.
        /// </summary>
        public void Rechercher()
        {
            string code = Text.Trim();
            if (code == "")
                return;

            string champ;
            switch (TypeRecherche)
            {
                case TypeRecherche.Article:
                    champ = "a.no_article";
                    break;
                case TypeRecherche.Modele:
                    champ = "c.no_modele";
                    break;
                default:
                    champ = "c.no_critmod";
                    break;
            }
            string sql = $"SELECT DISTINCT {champ} FROM code AS cd JOIN article AS a ON (a.no_article = cd.no_article) JOIN critmod AS c ON (c.no_critmod = a.no_critmod) WHERE cd.{Champs} = @code AND cd.quarantaine = 0 ORDER BY {champ}";

            List<string> nos = new List<string>();
            ProgressTraitment traitment = new ProgressTraitment();
            DbConnection connection = LienSGBDM.SGBDM.ListeConnexions.GetConnection(traitment);
            try
            {
                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    DbParameter parameter = command.CreateParameter();
                    parameter.ParameterName = "code";
                    parameter.Value = code;
                    command.Parameters.Add(parameter);
                    using (DbDataReader reader = command.ExecuteReader())
                        while (reader.Read())
                            nos.Add(Convert.ToString(reader.GetValue(0), System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            finally
            {
                LienSGBDM.SGBDM.ListeConnexions.Delock(connection);
            }

            if (!KeepDisplay)
                Text = "";

            EvRechercheTerminee?.Invoke(this, new EventArgsSelect(code, nos));
        }
    }
}
