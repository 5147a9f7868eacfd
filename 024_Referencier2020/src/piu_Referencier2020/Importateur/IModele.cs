using System;
using System.Collections.Generic;
using System.Linq;
using logger;
using piu_Referencier2020.Common;
using piu_Referencier2020.Utilitaire;
using RepGestionBase;
using RepGestionBase.Replication;
using TemplateObjet.ParamsControl;

namespace piu_Referencier2020.Importateur
{
    /// <summary>
    /// Importation des modèles (modele), for the brand of the screen: a model whose code
    /// (code_modele) is new is added; one whose code is already in the base is not changed but
    /// left in DicListeModele, for the user to choose in the manual import screen (ImportManuel).
    /// The collection and season of the screen go on the model's variants (critmod), a new model
    /// getting one; the model tables have no column for the stores and currency of the screen.
    /// </summary>
    public class IModele : ExtracteurTable
    {
        /// <summary>
        /// Modèles du fichier déjà dans la base, by code: the values of their line
        /// </summary>
        public readonly Dictionary<string, Dictionary<string, object>> DicListeModele = new Dictionary<string, Dictionary<string, object>>();

        /// <summary>
        /// Valeurs de l'écran pour les déclinaisons (critmod) de chaque modèle
        /// </summary>
        private readonly Dictionary<string, object> _FixesCritmod = new Dictionary<string, object>();

        public IModele(IEClient Client, IParamsValues UserParams, OptionImp OptionImp, string NoReferencier, string NoCollection, string NoMarque, string NoSaison, List<long> Magasins, bool Monnaies, string NoMonnaie)
            : base(Client, UserParams, OptionImp, NoReferencier)
        {
            Fixe("no_marque", NoMarque);
            if (!string.IsNullOrEmpty(NoCollection))
                _FixesCritmod["no_collection"] = NoCollection;
            if (!string.IsNullOrEmpty(NoSaison))
                _FixesCritmod["no_saison"] = NoSaison;
        }

        /// <summary>
        /// The model's row, then, with a collection or season given, its variants' (critmod),
        /// found by the model's number.
        /// </summary>
        protected override IEnumerable<Instruction> Instructions(List<Field> Champs)
        {
            var modele = new MagicField("no_modele");
            Champs.Add(modele);
            yield return new InstInsToUpdate(Table, Cles, Champs);
            if (_FixesCritmod.Count > 0)
                yield return new InstInsToUpdate("critmod", new[] { "no_modele" }, new Field[] { new MagicField("no_modele", "", modele.MagicID) }.Concat(_FixesCritmod.Select(f => new Field(f.Key, f.Value))));
        }

        public override TImp TypeImport
        {
            get { return TImp.MODELE; }
        }

        protected override string Table
        {
            get { return "modele"; }
        }

        protected override string[] Cles
        {
            get { return new[] { "code_modele" }; }
        }

        public override void FinEnregistrement(ContexteMetier Contexte)
        {
            foreach (var ligne in _Lignes.Where(l => l.ContainsKey("code_modele")).ToList())
            {
                if (Contexte.SqlList<long>("SELECT no_modele FROM modele WHERE code_modele = {0}", ligne["code_modele"]).Count == 0)
                    continue;
                DicListeModele[(string)ligne["code_modele"]] = ligne;
                _Lignes.Remove(ligne);
            }
            if (DicListeModele.Count > 0)
                _Client.Log.Log(LogLevel.INFO, "{0} modèle(s) déjà présent(s) laissé(s) à l'import manuel", DicListeModele.Count);
            base.FinEnregistrement(Contexte);
        }

        /// <summary>
        /// Importe les modèles déjà présents que l'utilisateur a choisis (ImportManuel): they take the
        /// values of their line, and leave DicListeModele.
        /// </summary>
        public void ImporterManuel(ContexteMetier Contexte, IEnumerable<string> Codes)
        {
            _Lignes.Clear();
            foreach (string code in Codes.ToList())
            {
                _Lignes.Add(DicListeModele[code]);
                DicListeModele.Remove(code);
            }
            base.FinEnregistrement(Contexte);
        }
    }
}
