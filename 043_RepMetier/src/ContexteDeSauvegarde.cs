using System.Collections.Generic;
using RepGestionBase.Replication;
using RepMetier.Lecteur;

namespace RepMetier
{
    /// <summary>
    /// État d'une sauvegarde, shared by the objects saved in one transaction: how the instructions
    /// are split by store (Segmentation, _ListMagasin), whether an update that changes no row is
    /// an error (ErreurStop), and which field waits for the number of each magic number, to give
    /// it the number the replication returns (SetMagic).
    /// </summary>
    public class ContexteDeSauvegarde
    {
        private readonly Dictionary<long, List<ChampDonnee>> _Magics = new Dictionary<long, List<ChampDonnee>>();

        /// <summary>
        /// True: a record with a store gets the instructions of that store (see TClassTable._Write)
        /// </summary>
        public readonly bool Segmentation;

        public readonly bool ErreurStop;

        /// <summary>
        /// Magasins qui reçoivent toutes les instructions de la sauvegarde ; none by default.
        /// </summary>
        internal readonly List<string> _ListMagasin = new List<string>();

        public ContexteDeSauvegarde(bool Segmentation, bool ErreurStop)
        {
            this.Segmentation = Segmentation;
            this.ErreurStop = ErreurStop;
        }

        /// <summary>
        /// Le champ attend le numéro de ce numéro magique
        /// </summary>
        public void SetIDMagic(long MagicID, ChampDonnee ChampDonnee)
        {
            List<ChampDonnee> champs;
            if (!_Magics.TryGetValue(MagicID, out champs))
                _Magics.Add(MagicID, champs = new List<ChampDonnee>());
            if (!champs.Contains(ChampDonnee))
                champs.Add(ChampDonnee);
        }

        /// <summary>
        /// Donne aux champs les numéros que la réplication a rendus.
        /// </summary>
        public void SetMagic(NoReturns NoReturns)
        {
            if (NoReturns == null)
                return;
            foreach (NoReturns.MagicReturn magic in NoReturns.ListMagic)
            {
                List<ChampDonnee> champs;
                if (magic.MagicID == 0 || !_Magics.TryGetValue(magic.MagicID, out champs))
                    continue;
                foreach (ChampDonnee champ in champs)
                    champ.SetTexte(magic.Valeur);
            }
        }
    }
}
