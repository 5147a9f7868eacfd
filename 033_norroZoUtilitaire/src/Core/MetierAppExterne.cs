using System.Collections.Generic;
using RepGestionBase;
using RepMetier;

namespace norroZo.Core
{
    /// <summary>
    /// Application externe (a row of app_externe) qui ouvre des sessions d'application : its
    /// number, name, profile and options (XML read by the app's API, e.g. Companion).
    /// </summary>
    public class MetierAppExterne : CMetier
    {
        private TClassTable _AppExterne;

        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _AppExterne = new TClassTable(Parent, new TRefTable("app_externe") { TypeRW = TypeRW.Read }, ContexteCMetier);
            return new[] { _AppExterne };
        }

        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            return new List<int>();
        }

        public long GetAppExterneNo()
        {
            return (long?)_AppExterne["no_app_externe"] ?? 0;
        }

        public string GetAppExterneNom()
        {
            return (string)_AppExterne["libelle"] ?? "";
        }

        /// <summary>
        /// Profil dont l'application prend les droits ; null when it has none.
        /// </summary>
        public string GetAppExterneNoProfil()
        {
            return ((long?)_AppExterne["no_profil"])?.ToString();
        }

        /// <summary>
        /// Options de l'application (XML) ; null when it has none.
        /// </summary>
        public string GetAppExterneOptions()
        {
            string options = (string)_AppExterne["options"];
            return string.IsNullOrEmpty(options) ? null : options;
        }
    }
}
