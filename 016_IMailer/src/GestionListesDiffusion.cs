/*
 * Shows the profile groups on the left and, for the selected group, every profile, ticked when it
 * belongs to that group. Changing a tick writes one row into or out of groupe_profils_composition.
 * Group and profile numbers are kept in lists whose indexes match the list boxes' items. A reading
 * flag keeps ticks set by code while filling from being saved as user changes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using AvForm;
using DesignProgress;
using LienSGBDM;
using LoadResources;
using MelnoBex;
using norroZo.IMail;
using RepGestionBase.Replication;
using TemplateObjet;

namespace IMailer
{
    /// <summary>
    /// Listes de diffusion : the profile groups (groupe_profils) other than the system
    /// notifications, and for the group chosen the profiles, ticked when they are in it;
    /// ticking or unticking a profile adds it to or removes it from the group.
    /// </summary>
    public class GestionListesDiffusion : VForm
    {
        private readonly ListBox _Groupes = new ListBox { Dock = DockStyle.Left, Width = 180 };
        private readonly CheckedListBox _Profils = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
        /// <summary>
        /// Group numbers as text, index for index with _Groupes.Items; both are only filled
        /// together, in the constructor.
        /// </summary>
        private readonly List<string> _NoGroupes = new List<string>();
        /// <summary>
        /// Profile numbers as text, index for index with _Profils.Items, so e.Index in
        /// Profils_ItemCheck finds the profile that was ticked.
        /// </summary>
        private readonly List<string> _NoProfils = new List<string>();
        /// <summary>
        /// Profils_ItemCheck ignores every check change while this is true, so ticks set while
        /// loading a group are never written back.
        /// </summary>
        private bool _Lecture;

        public GestionListesDiffusion()
        {
            Text = LoadPack.Translate("Listes de diffusion");
            Size = new System.Drawing.Size(450, 350);
            Controls.Add(_Profils);
            Controls.Add(_Groupes);
            _Groupes.SelectedIndexChanged += (s, e) => LireProfils();
            _Profils.ItemCheck += Profils_ItemCheck;
            Lire(() =>
            {
                using (var ctx = new ContexteFrontEnd(new ProgressTraitment()))
                    ctx.SqlForEach("SELECT no_groupe_profils::text, groupname FROM groupe_profils WHERE quarantaine = 0 ORDER BY groupname", r =>
                    {
                        TypeInfoSyst type;
                        // A group whose name parses as a TypeInfoSyst value, case ignored, is left
                        // out. Enum.TryParse also accepts numbers, so a group named with digits
                        // only is left out too.
                        if (!Enum.TryParse(r.GetString(1), true, out type))
                        {
                            _NoGroupes.Add(r.GetString(0));
                            _Groupes.Items.Add(r.GetString(1));
                        }
                    });
            });
        }

        private void Lire(Action Lecture)
        {
            // The finally resets the flag even when the query throws, so later user ticks are
            // saved again.
            _Lecture = true;
            try { Lecture(); }
            finally { _Lecture = false; }
        }

        private void LireProfils()
        {
            // With no selection, as when the group list is empty, the profile list is left as it
            // is.
            if (_Groupes.SelectedIndex < 0)
                return;
            string groupe = _NoGroupes[_Groupes.SelectedIndex];
            Lire(() =>
            {
                // Both lists are cleared together so their indexes keep matching.
                _Profils.Items.Clear();
                _NoProfils.Clear();
                using (var ctx = new ContexteFrontEnd(new ProgressTraitment()))
                    ctx.SqlForEach("SELECT p.no_profil::text, p.utilisateur, EXISTS (SELECT 1 FROM groupe_profils_composition AS c WHERE c.no_groupe_profils = {0}::bigint AND c.no_profil = p.no_profil) FROM profil AS p WHERE p.quarantaine = 0 ORDER BY p.utilisateur", r =>
                    {
                        _NoProfils.Add(r.GetString(0));
                        // The third column tells whether the profile is in the group, and it sets
                        // the initial tick.
                        _Profils.Items.Add(r.GetString(1), r.GetBoolean(2));
                    }, groupe);
            });
        }

        private void Profils_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // Nothing is saved while lists are being filled or when no group is selected.
            if (_Lecture || _Groupes.SelectedIndex < 0)
                return;
            // The numbers are read now, at the tick, so the save uses this group and profile even
            // if the selection changes before it runs.
            long groupe = long.Parse(_NoGroupes[_Groupes.SelectedIndex]);
            long profil = long.Parse(_NoProfils[e.Index]);
            // ItemCheck comes before the box changes, so NewValue is the state being set: Checked
            // adds the profile, and any other state removes it.
            bool ajout = e.NewValue == CheckState.Checked;
            Traitment traitment = new Traitment(LoadPack.Translate("Enregistrement de la liste de diffusion"));
            traitment.TraitmentProc += (Source, Stats) =>
            {
                using ContexteFrontEnd ctx = new ContexteFrontEnd((ProgressTraitment)Source);
                if (ajout)
                    ctx.SendToReplicateur(new InsInsertMagic("groupe_profils_composition", new MagicField("no_groupe_profils_composition"), new Field("no_groupe_profils", groupe), new Field("no_profil", profil)));
                else
                    ctx.SendToReplicateur(new InstructionDeleteWithCondition("groupe_profils_composition", "no_groupe_profils = {0} AND no_profil = {1}", new Field("no_groupe_profils", groupe), new Field("no_profil", profil)));
            };
            traitment.BeginExecute(this);
        }
    }
}
