using System;
using System.Collections.Generic;
using RepGestionBase;
using RepGestionBase.Replication;

namespace Objectif
{
    /// <summary>
    /// Objectifs de chiffre d'affaires d'une période, by day, for each store (table objectif) or
    /// each salesperson (table objectifs_vendeur): one group per store or salesperson.
    /// </summary>
    public class ManageObjectifs
    {
        public enum TypesObjectif
        {
            Magasin,
            Vendeur
        }

        private readonly List<ManageObjectifsGroup> _Groupes = new List<ManageObjectifsGroup>();

        public ManageObjectifs(TypesObjectif TypeObjectif)
        {
            this.TypeObjectif = TypeObjectif;
        }

        public TypesObjectif TypeObjectif { get; private set; }

        public IEnumerable<ManageObjectifsGroup> Groupes
        {
            get { return _Groupes; }
        }

        /// <summary>
        /// Objectifs du magasin ou du vendeur ; made when it has none yet.
        /// </summary>
        public ManageObjectifsGroup GetGroupe(string NoEntite)
        {
            ManageObjectifsGroup groupe = _Groupes.Find(g => g.NoEntite == NoEntite);
            if (groupe == null)
            {
                groupe = new ManageObjectifsGroup(this, NoEntite);
                _Groupes.Add(groupe);
            }
            return groupe;
        }

        /// <summary>
        /// Lit les objectifs de la période (bounds included), replacing those held.
        /// </summary>
        public void Load(ContexteMetier ContexteMetier, DateTime Debut, DateTime Fin)
        {
            string sql = TypeObjectif == TypesObjectif.Vendeur
                ? "SELECT no_objectifs_vendeur AS o_id, no_vendeur AS o_entite, date_vte AS o_date_vte, ca_prev AS o_ca_prev FROM objectifs_vendeur"
                : "SELECT no_objectif AS o_id, no_magasin AS o_entite, date_vte AS o_date_vte, ca_prev AS o_ca_prev FROM objectif";
            _Groupes.Clear();
            ContexteMetier.SqlForEach(sql + " WHERE quarantaine = 0 AND date_vte BETWEEN {0} AND {1} ORDER BY o_entite, date_vte", reader =>
            {
                ManageObjectifsGroup groupe = GetGroupe(reader.GetString(reader.GetOrdinal("o_entite")));
                var objectif = new ManageObjectifsDetail(groupe, "", DateTime.MinValue, 0);
                objectif.LoadFromDataReader(reader);
                groupe.Add(objectif);
            }, Debut.Date, Fin.Date);
        }

        /// <summary>
        /// Enregistre les objectifs changés, as one operation; Load again to go on with the
        /// numbers of the new ones.
        /// </summary>
        public NoReturns Sauvegarde(ContexteMetier ContexteMetier)
        {
            var instructions = new Instructions();
            foreach (ManageObjectifsGroup groupe in _Groupes)
                instructions.AddRange(groupe.Sauvegarde(ContexteMetier.ProgressTraitment, ContexteMetier.Pool));
            return ContexteMetier.SendToReplicateur(instructions);
        }
    }
}
