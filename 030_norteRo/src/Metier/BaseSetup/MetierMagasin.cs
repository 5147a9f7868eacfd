using System.Collections.Generic;
using RepGestionBase;
using RepMetier;
using TemplateObjet.ParamsControl;

namespace norteRo.Metier.BaseSetup
{
    /// <summary>
    /// Magasin (table magasin), read only: its name and its address.
    /// </summary>
    public class MetierMagasin : CMetier
    {
        private TClassTable _Magasin;

        private MetierMagasin(IEnumerable<PluginMetier> PluginMetiers) : base(PluginMetiers)
        {
        }

        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _Magasin = new TClassTable(Parent, new TRefTable("magasin") { TypeRW = TypeRW.LECTURE }, ContexteCMetier);
            return new[] { _Magasin };
        }

        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            return new List<int>();
        }

        /// <summary>
        /// Le magasin de ce numéro ; an unknown number leaves the object in creation
        /// (IsCreation), with an empty name and address. The licence and the parameter set are
        /// not needed to read it.
        /// </summary>
        public static MetierMagasin LoadFromMagasin(ContexteMetier Contexte, string No_Magasin, IEnumerable<PluginMetier> PluginMetiers, IOLicence.IOLicence Licence, ParamsSet Set)
        {
            var magasin = new MetierMagasin(PluginMetiers);
            long no;
            if (long.TryParse(No_Magasin, out no))
            {
                magasin.Load(Contexte, no);
            }
            return magasin;
        }

        public string GetMagasinNom() { return Texte("nom"); }
        public string GetMagasinAdresse1() { return Texte("adresse1"); }
        public string GetMagasinAdresse2() { return Texte("adresse2"); }
        public string GetMagasinAdresse3() { return Texte("adresse3"); }
        public string GetMagasinCodePostal() { return Texte("code_postal"); }
        public string GetMagasinVille() { return Texte("ville"); }

        private string Texte(string Champ)
        {
            return (string)_Magasin[Champ] ?? "";
        }
    }
}
