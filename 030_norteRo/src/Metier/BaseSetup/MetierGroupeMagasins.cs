using System;
using System.Collections.Generic;
using System.Linq;
using RepGestionBase;
using RepGestionBase.Replication;

namespace norteRo.Metier.BaseSetup
{
    /// <summary>
    /// Groupe de magasins (table groupe_magasins, its stores in magasin_groupe), as the backup and
    /// sync utilities create it: a new group with its label and stores.
    /// </summary>
    public class MetierGroupeMagasins
    {
        private string _Libelle = "";
        private List<string> _Magasins = new List<string>();
        private long _NoGroupeMagasins;

        public void SetGroupeMagasinsLibelle(string Libelle)
        {
            _Libelle = Libelle;
        }

        public void SetMagasin(List<string> NoMagasins)
        {
            _Magasins = NoMagasins;
        }

        public long GetNoGroupeMagasins()
        {
            return _NoGroupeMagasins;
        }

        /// <summary>
        /// Writes the group and its stores through the replication in one transaction; the group
        /// gets its number from the replication.
        /// </summary>
        public void Sauvegarde(ContexteMetier ctx, bool Reload = false)
        {
            ctx.Transaction(Reload);
            try
            {
                var groupe = new InstructionInsert("groupe_magasins", new Field("libelle", _Libelle));
                ctx.SendToReplicateur(groupe);
                _NoGroupeMagasins = Convert.ToInt64(groupe.Fields.First(f => f.Champ == "no_groupe_magasins").Value);
                ctx.SendToReplicateur(_Magasins.Select(no => (Instruction)new InstructionInsert("magasin_groupe",
                    new Field("no_magasin", no), new Field("no_groupe_magasins", _NoGroupeMagasins))));
                ctx.Commit();
            }
            catch
            {
                ctx.RollBack();
                throw;
            }
        }
    }
}
