using System;
using System.Collections.Generic;
using RepGestionBase.Replication;
using RepGestionSQL;
using TemplateObjet;

namespace Objectif
{
    /// <summary>
    /// Objectifs d'un magasin ou d'un vendeur (NoEntite), one a day.
    /// </summary>
    public class ManageObjectifsGroup
    {
        private readonly List<ManageObjectifsDetail> _Objectifs = new List<ManageObjectifsDetail>();
        private decimal? _ObjectifToDo;

        public ManageObjectifsGroup(ManageObjectifs ObjectifsGlobaux, string NoEntite)
        {
            this.ObjectifsGlobaux = ObjectifsGlobaux;
            this.NoEntite = NoEntite;
        }

        public ManageObjectifs ObjectifsGlobaux { get; private set; }

        /// <summary>
        /// Numéro du magasin ou du vendeur
        /// </summary>
        public string NoEntite { get; private set; }

        public IEnumerable<ManageObjectifsDetail> Objectifs
        {
            get { return _Objectifs; }
        }

        /// <summary>
        /// Objectif du jour ; a new one of 0 when the day has none.
        /// </summary>
        public ManageObjectifsDetail GetObjectif(DateTime Date)
        {
            ManageObjectifsDetail objectif = _Objectifs.Find(o => o.Date == Date.Date);
            if (objectif == null)
            {
                objectif = new ManageObjectifsDetail(this, "", Date.Date, 0);
                Add(objectif);
            }
            return objectif;
        }

        internal void Add(ManageObjectifsDetail Objectif)
        {
            _Objectifs.Add(Objectif);
            InvalidateCaches();
        }

        /// <summary>
        /// Total des objectifs, kept until a target changes
        /// </summary>
        public decimal ObjectifToDo
        {
            get
            {
                if (!_ObjectifToDo.HasValue)
                {
                    decimal total = 0;
                    foreach (ManageObjectifsDetail objectif in _Objectifs)
                        total += objectif.ObjectifToDo;
                    _ObjectifToDo = total;
                }
                return _ObjectifToDo.Value;
            }
        }

        public void InvalidateCaches()
        {
            _ObjectifToDo = null;
        }

        /// <summary>
        /// Instructions des objectifs changés
        /// </summary>
        public Instructions Sauvegarde(ProgressTraitment Traitment, ISqlConnectionsPool SqlPool)
        {
            var instructions = new Instructions();
            foreach (ManageObjectifsDetail objectif in _Objectifs)
                instructions.AddRange(objectif.Sauvegarde(Traitment, SqlPool));
            return instructions;
        }
    }
}
