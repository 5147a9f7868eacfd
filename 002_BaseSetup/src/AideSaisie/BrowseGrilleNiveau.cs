/*
 * Shows LienGrilleNiveau items in a list with a single "Libellé" column. The constructor builds
 * and configures that column and subscribes a per-row handler. The handler fills the visible cell
 * with the item's Libelle and keeps the item itself in the row's data.
 */
#region

using System.Collections.Generic;
using Listes;
using norteRo.Metier.BaseSetup;
using static norteRo.Metier.BaseSetup.MetierGrilleNiveau;

#endregion

namespace BaseSetup.AideSaisie
{
    public class BrowseGrilleNiveau : BrowseMem<LienGrilleNiveau>
    {
        private BColumnHeader bColumnHeader1;

        public BrowseGrilleNiveau()
        {
            bColumnHeader1 = new BColumnHeader();

            Columns.AddRange(new[] {bColumnHeader1});
            bColumnHeader1.AutoTrie = false;
            bColumnHeader1.ColFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F,
                System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            bColumnHeader1.ColForeColor = System.Drawing.Color.Black;
            bColumnHeader1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F,
                System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            bColumnHeader1.ForeColor = System.Drawing.SystemColors.ControlText;
            bColumnHeader1.IconPackImg = null;
            // Ties the header to this list view, and PosIndex 0 makes it the first data slot,
            // which the row handler writes to with data[0].
            bColumnHeader1.ListView = this;
            bColumnHeader1.MargeColumn = new System.Drawing.Rectangle(0, 0, 0, 0);
            bColumnHeader1.PosIndex = 0;
            bColumnHeader1.Text = "Libellé";
            bColumnHeader1.Width = 312;
            AppelLigneParLigne += _AppelLigneParLigne;
        }

        /// <summary>
        /// Each row's data array holds the visible cells first, then the source object at the slot
        /// just past them.
        /// </summary>
        private void _AppelLigneParLigne(List<LienGrilleNiveau> Liste, LienGrilleNiveau DonneeDansListe,
            BListViewItem Ligne)
        {
            Ligne.data[0].donnee = DonneeDansListe.Libelle;
            // Columns.Count is 1 here, so the object goes in data[1], one past the only displayed
            // cell, data[0]; adding columns moves that slot.
            Ligne.data[Columns.Count].donnee = DonneeDansListe;
        }
    }
}
