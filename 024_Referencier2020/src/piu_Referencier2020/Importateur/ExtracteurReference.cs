using System;
using System.Collections.Generic;
using logger;
using norteRo.Metier.Import;
using piu_Referencier2020.Utilitaire;
using RepGestionBase;
using RepGestionBase.Replication;
using TemplateObjet.ParamsControl;

namespace piu_Referencier2020.Importateur
{
    /// <summary>
    /// Importation d'une liste de référence (categories, levels, seasons, brands): each line
    /// gives a supplier code ("Code") and its label ("Libelle"). The base's row mapped to the
    /// code takes the label; a code still without mapping at the end is left out, with a warning
    /// in the journal.
    /// </summary>
    public abstract class ExtracteurReference : Extracteur
    {
        private readonly List<KeyValuePair<string, string>> _Lignes = new List<KeyValuePair<string, string>>();

        protected ExtracteurReference(IEClient Client, IParamsValues UserParams, OptionImp OptionImp, string NoReferencier)
            : base(Client, UserParams, OptionImp, NoReferencier)
        {
        }

        /// <summary>
        /// Kind of reference; its name is also the base's table (lower case).
        /// </summary>
        protected abstract MetierRefMapping.TypeRefMapping TypeMapping { get; }

        protected override void Lire(ContexteMetier Contexte, int NoLigne, Func<string, string> Valeur)
        {
            string code = Valeur("Code");
            if (code == "")
            {
                _Client.Log.Log(LogLevel.WARN, "Ligne {0} : pas de code", NoLigne);
                return;
            }
            _Lignes.Add(new KeyValuePair<string, string>(code, Valeur("Libelle")));
            Mappe(Contexte, TypeMapping, code);
        }

        public override void FinEnregistrement(ContexteMetier Contexte)
        {
            string table = TypeMapping.ToString().ToLower();
            var instructions = new List<Instruction>();
            foreach (var ligne in _Lignes)
            {
                long? lien = Mappe(Contexte, TypeMapping, ligne.Key);
                if (lien == null)
                    _Client.Log.Log(LogLevel.WARN, "Code «{0}» sans mappage : ignoré", ligne.Key);
                else if (ligne.Value != "")
                    instructions.Add(new InsUpdateMagic(table, new Field("libelle", ligne.Value), lien.Value));
            }
            if (instructions.Count > 0)
                Contexte.SendToReplicateur(instructions);
            _Client.Log.Log(LogLevel.INFO, "{0} libellé(s) de «{1}» mis à jour", instructions.Count, table);
            MarqueImporte(Contexte);
        }
    }
}
