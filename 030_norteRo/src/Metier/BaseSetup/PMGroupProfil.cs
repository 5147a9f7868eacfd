/*
 * Loads, for one profile, the list of profile groups with a flag telling whether the profile
 * belongs to each. On save, it turns each changed flag into an insert or a delete on
 * groupe_profils_composition. OnApresLoad fills the list and records the profile number, callers
 * change Actif on the list items, and OnApresSauvegarde compares Actif with the value read and
 * sends only the differences to the replicator. Loading must come first: with nothing loaded the
 * list is empty and a save sends nothing.
 */
using System.Collections.Generic;
using RepGestionBase;
using RepGestionBase.Replication;
using RepMetier;

namespace norteRo.Metier.BaseSetup
{
    /// <summary>
    /// Groupes de profils d'un profil : loaded with a MetierProfil, the groups (groupe_profils,
    /// outside quarantine, those Accepte lets) and whether the profile is in each
    /// (groupe_profils_composition). Setting Actif of a group and saving the profile adds or
    /// removes the profile from it.
    /// </summary>
    public class PMGroupProfil : PluginMetier
    {
        public class GroupeProfilsComposition
        {
            public string NoGroupe { get; internal set; }
            public string NomGroupe { get; internal set; }
            public bool Actif { get; set; }
            /// <summary>
            /// Value of Actif as last read or saved; a group is written only when Actif differs
            /// from it.
            /// </summary>
            internal bool ActifLu;
        }

        private readonly List<GroupeProfilsComposition> _Groupes = new List<GroupeProfilsComposition>();
        private string _NoProfil = "";

        public PMGroupProfil()
            : base("groupe_profils")
        {
        }

        /// <summary>
        /// The group is one this plug-in shows.
        /// </summary>
        protected virtual bool Accepte(string NomGroupe)
        {
            return true;
        }

        /// <summary>
        /// Returns the plug-in's own list, not a copy, so Actif set on its items is what the next
        /// save compares.
        /// </summary>
        public List<GroupeProfilsComposition> GetGroupeProfilsCompositions()
        {
            return _Groupes;
        }

        protected internal override void OnApresLoad(ContexteMetier ContexteMetier, CMetier Metier, List<ChampWhere> ChampWheres, ContexteDeLecture ContexteDeLecture)
        {
            // Cleared first so that loading again does not add each group a second time.
            _Groupes.Clear();
            // The cast throws unless the plug-in is attached to a MetierProfil.
            _NoProfil = ((MetierProfil)Metier).GetNoProfil();
            // The EXISTS sub-query yields the membership flag as a boolean. {0} takes _NoProfil,
            // cast to bigint, and groups in quarantine are left out.
            ContexteMetier.SqlForEach("SELECT g.no_groupe_profils::text, g.groupname, EXISTS (SELECT 1 FROM groupe_profils_composition AS c WHERE c.no_groupe_profils = g.no_groupe_profils AND c.no_profil = {0}::bigint) FROM groupe_profils AS g WHERE g.quarantaine = 0 ORDER BY g.groupname", r =>
            {
                if (Accepte(r.GetString(1)))
                    _Groupes.Add(new GroupeProfilsComposition { NoGroupe = r.GetString(0), NomGroupe = r.GetString(1), Actif = r.GetBoolean(2), ActifLu = r.GetBoolean(2) });
            }, _NoProfil);
        }

        protected internal override void OnApresSauvegarde(ContexteMetier ContexteMetier, CMetier Metier, NoReturns NoReturns, ContexteDeSauvegarde ContexteDeSauvegarde)
        {
            List<Instruction> instructions = new List<Instruction>();
            foreach (GroupeProfilsComposition groupe in _Groupes)
            {
                if (groupe.Actif == groupe.ActifLu)
                    continue;
                if (groupe.Actif)
                    instructions.Add(new InsInsertMagic("groupe_profils_composition", new MagicField("no_groupe_profils_composition"),
                        new Field("no_groupe_profils", long.Parse(groupe.NoGroupe)), new Field("no_profil", long.Parse(_NoProfil))));
                else
                    instructions.Add(new InstructionDeleteWithCondition("groupe_profils_composition", "no_groupe_profils = {0} AND no_profil = {1}",
                        new Field("no_groupe_profils", long.Parse(groupe.NoGroupe)), new Field("no_profil", long.Parse(_NoProfil))));
                // Keeps a second save from sending the same change again. For example, a group
                // read as a member and then unticked gives one delete, after which ActifLu becomes
                // false.
                groupe.ActifLu = groupe.Actif;
            }
            // Nothing is sent when no flag changed.
            if (instructions.Count > 0)
                ContexteMetier.SendToReplicateur(instructions);
        }
    }
}
