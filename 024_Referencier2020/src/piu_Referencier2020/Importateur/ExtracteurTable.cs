using System;
using System.Collections.Generic;
using System.Linq;
using logger;
using piu_Referencier2020.Utilitaire;
using RepGestionBase;
using RepGestionBase.Replication;
using TemplateObjet.ParamsControl;

namespace piu_Referencier2020.Importateur
{
    /// <summary>
    /// Importation de lignes dans une table de la base: each field the settings place on a line
    /// (InfoChamp.Nom) is the table's column of that name; the values the import screen gives
    /// (store, brand, date, ...) are added to every line. A line whose key columns (Cles) are
    /// those of a row already there updates it, any other line adds a row; all lines go through
    /// the replication in one operation.
    /// </summary>
    public abstract class ExtracteurTable : Extracteur
    {
        protected readonly List<Dictionary<string, object>> _Lignes = new List<Dictionary<string, object>>();
        private readonly Dictionary<string, object> _Fixes = new Dictionary<string, object>();

        protected ExtracteurTable(IEClient Client, IParamsValues UserParams, OptionImp OptionImp, string NoReferencier)
            : base(Client, UserParams, OptionImp, NoReferencier)
        {
        }

        /// <summary>
        /// Table que les lignes remplissent
        /// </summary>
        protected abstract string Table { get; }

        /// <summary>
        /// Colonnes qui désignent une ligne déjà présente; empty: the table's number column
        /// </summary>
        protected virtual string[] Cles
        {
            get { return new string[0]; }
        }

        /// <summary>
        /// Valeur donnée à l'écran pour chaque ligne; left out when empty ("" or null).
        /// </summary>
        protected void Fixe(string Colonne, object Valeur)
        {
            if (Valeur != null && !(Valeur is string && (string)Valeur == ""))
                _Fixes[Colonne] = Valeur;
        }

        protected override void Lire(ContexteMetier Contexte, int NoLigne, Func<string, string> Valeur)
        {
            var ligne = new Dictionary<string, object>();
            foreach (InfoChamp champ in _Info.InfoChamps.Where(c => c.Nom != ""))
                ligne[champ.Nom.ToLower()] = Valeur(champ.Nom);
            if (ligne.Values.All(v => (string)v == ""))
            {
                _Client.Log.Log(LogLevel.WARN, "Ligne {0} : aucune valeur", NoLigne);
                return;
            }
            foreach (string cle in Cles.Where(c => ligne.ContainsKey(c) && (string)ligne[c] == ""))
            {
                _Client.Log.Log(LogLevel.WARN, "Ligne {0} : pas de {1}", NoLigne, cle);
                return;
            }
            foreach (var fixe in _Fixes)
                ligne[fixe.Key] = fixe.Value;
            _Lignes.Add(ligne);
        }

        public override void FinEnregistrement(ContexteMetier Contexte)
        {
            var instructions = _Lignes.Select(l => (Instruction)new InstInsToUpdate(Table, Cles, l.Select(v => new Field(v.Key, v.Value)))).ToList();
            if (instructions.Count > 0)
                Contexte.SendToReplicateur(instructions);
            _Client.Log.Log(LogLevel.INFO, "{0} ligne(s) importée(s) dans «{1}»", instructions.Count, Table);
            MarqueImporte(Contexte);
        }
    }
}
