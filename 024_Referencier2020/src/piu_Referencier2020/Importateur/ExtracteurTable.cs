using System;
using System.Collections.Generic;
using System.Linq;
using logger;
using norteRo.Metier.Import;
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
    /// the replication in one operation. A column named after a kind of reference as the mapping
    /// screens join it (no_categorie1, no_marque, ...: "no_" and the TypeRefMapping's name) holds
    /// the supplier's code, written as its mapped reference.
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
            // The codes are looked up now, so that the mapping screens open for those with no
            // mapping before the lines are written.
            foreach (var code in ligne.Where(v => TypeCode(v.Key) != null && !_Fixes.ContainsKey(v.Key) && (string)v.Value != ""))
                Mappe(Contexte, TypeCode(code.Key).Value, (string)code.Value);
            _Lignes.Add(ligne);
        }

        /// <summary>
        /// Sorte de référence dont la colonne tient les codes; null for another column.
        /// </summary>
        private static MetierRefMapping.TypeRefMapping? TypeCode(string Colonne)
        {
            foreach (MetierRefMapping.TypeRefMapping type in Enum.GetValues(typeof(MetierRefMapping.TypeRefMapping)))
                if (Colonne == "no_" + type.ToString().ToLower())
                    return type;
            return null;
        }

        /// <summary>
        /// Champs écrits pour une ligne: a supplier code takes its mapped reference; an empty code,
        /// or one still without mapping (with a warning in the journal), leaves its column out.
        /// </summary>
        private List<Field> Champs(ContexteMetier Contexte, Dictionary<string, object> Ligne)
        {
            var champs = new List<Field>();
            foreach (var valeur in Ligne)
            {
                MetierRefMapping.TypeRefMapping? type = _Fixes.ContainsKey(valeur.Key) ? null : TypeCode(valeur.Key);
                if (type == null)
                    champs.Add(new Field(valeur.Key, valeur.Value));
                else if ((string)valeur.Value != "")
                {
                    long? lien = Mappe(Contexte, type.Value, (string)valeur.Value);
                    if (lien == null)
                        _Client.Log.Log(LogLevel.WARN, "Code «{0}» de «{1}» sans mappage : ignoré", valeur.Value, valeur.Key);
                    else
                        champs.Add(new Field(valeur.Key, lien.Value));
                }
            }
            return champs;
        }

        /// <summary>
        /// Instructions qui écrivent une ligne: its row of Table.
        /// </summary>
        protected virtual IEnumerable<Instruction> Instructions(List<Field> Champs)
        {
            yield return new InstInsToUpdate(Table, Cles, Champs);
        }

        public override void FinEnregistrement(ContexteMetier Contexte)
        {
            var instructions = _Lignes.SelectMany(l => Instructions(Champs(Contexte, l))).ToList();
            if (instructions.Count > 0)
                Contexte.SendToReplicateur(instructions);
            _Client.Log.Log(LogLevel.INFO, "{0} ligne(s) importée(s) dans «{1}»", _Lignes.Count, Table);
            MarqueImporte(Contexte);
        }
    }
}
