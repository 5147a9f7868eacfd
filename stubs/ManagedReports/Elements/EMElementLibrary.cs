// Stand-in for the library of report elements of the ManagedReports report engine
// (ManagedReports.Elements.EMElementLibrary), whose engine is not part of the shipped source.
using System.Collections.Generic;
using norteRo.Metier.BaseSetup;
using RepGestionBase;

namespace ManagedReports.Elements
{
    /// <summary>
    /// Eléments d'analyse enregistrés (definitions of category Elements), by UID.
    /// </summary>
    public class EMElementLibrary
    {
        private readonly Dictionary<string, EMElement> _Elements = new Dictionary<string, EMElement>();

        /// <summary>
        /// The element of this UID; null when none.
        /// </summary>
        public EMElement this[string UID]
        {
            get
            {
                EMElement element;
                return _Elements.TryGetValue(UID, out element) ? element : null;
            }
        }

        /// <summary>
        /// The shared elements, and with Personnel those of the context's profile too.
        /// </summary>
        public static EMElementLibrary CreateFromBdd(ContexteMetier ctx, bool Personnel)
        {
            var library = new EMElementLibrary();
            foreach (var file in MetierDefinitions.ListAllFilesByUID(ctx))
            {
                if (file.Value.Category != MetierDefinitions.Category.Elements)
                    continue;
                bool shared = string.IsNullOrEmpty(file.Value.Profil) || file.Value.Profil == "%nil%";
                if (shared || (Personnel && file.Value.Profil == ctx.NoProfil))
                    library._Elements[file.Key] = EMSQLElement.FromXml(MetierDefinitions.LoadFromDefinitions(ctx, file.Key).GetDefinitionsDef());
            }
            return library;
        }
    }
}
