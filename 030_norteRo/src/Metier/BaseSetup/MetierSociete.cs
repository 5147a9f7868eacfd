using System.Collections.Generic;
using RepGestionBase;
using RepMetier;

namespace norteRo.Metier.BaseSetup
{
    /// <summary>
    /// Société (table societe), read only: its name and its address.
    /// </summary>
    public class MetierSociete : CMetier
    {
        private TClassTable _Societe;

        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _Societe = new TClassTable(Parent, new TRefTable("societe") { TypeRW = TypeRW.LECTURE }, ContexteCMetier);
            return new[] { _Societe };
        }

        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            return new List<int>();
        }

        /// <summary>
        /// La société de ce numéro ; an unknown number leaves the object in creation
        /// (IsCreation), with an empty name and address.
        /// </summary>
        public static MetierSociete LoadFromSocietes(ContexteMetier Contexte, string No_Societe)
        {
            var societe = new MetierSociete();
            long no;
            if (long.TryParse(No_Societe, out no))
            {
                societe.Load(Contexte, no);
            }
            return societe;
        }

        public string GetSocietesNom() { return Texte("nom"); }
        public string GetSocietesAdresse1() { return Texte("adresse1"); }
        public string GetSocietesAdresse2() { return Texte("adresse2"); }
        public string GetSocietesAdresse3() { return Texte("adresse3"); }
        public string GetSocietesCodePostal() { return Texte("code_postal"); }
        public string GetSocietesVille() { return Texte("ville"); }

        private string Texte(string Champ)
        {
            return (string)_Societe[Champ] ?? "";
        }
    }
}
