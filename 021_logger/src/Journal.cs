using System.Windows.Forms;
using TemplateObjet.API;

namespace logger
{
    /// <summary>
    /// Fenêtre de fin d'un traitement: the journal's name, whether it holds warnings or errors,
    /// and the address at which the service shows its lines (ULogInfo.GetLienURL).
    /// </summary>
    public static class Journal
    {
        /// <summary>
        /// Shows the journal of Info over Parent; Modal waits until the window is closed;
        /// AllProcess gives the address of the whole process rather than of this journal; TopMost
        /// keeps the window above the others.
        /// </summary>
        public static Form ViewJournal(ULogInfo Info, Form Parent, bool Modal, bool AllProcess, bool TopMost)
        {
            string etat = Info.HasErrors ? "Terminé avec des erreurs" : Info.HasWarning ? "Terminé avec des avertissements" : "Terminé";
            var fenetre = new Form { Text = Info.LogName, TopMost = TopMost, Width = 480, Height = 160, StartPosition = FormStartPosition.CenterParent };
            fenetre.Controls.Add(new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, Text = LoadResources.LoadPack.Translate(etat) + "\r\n" + Info.GetLienURL(AllProcess) });
            if (Modal)
                fenetre.ShowDialog(Parent);
            else
                fenetre.Show(Parent);
            return fenetre;
        }
    }
}
