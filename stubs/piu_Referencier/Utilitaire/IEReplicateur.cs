// Stand-in for the replication side of piu_Referencier's import engine
// (piu_Referencier.Utilitaire.IEReplicateur), whose engine is not part of the shipped source: the
// import settings it loads, and the context the importers write through.
using System;
using System.Data.Common;
using System.IO;
using LoadResources;
using RepGestionBase;
using TemplateObjet;
using TemplateObjet.API;

namespace piu_Referencier.Utilitaire
{
    /// <summary>
    /// Client d'importation du service : the rows imported go through the replication, on the
    /// connection given, and the work is written in the progress's journal.
    /// </summary>
    public class IEReplicateur
    {
        private const string _Resource = "res://";

        public OptionImp OptionImp { get; private set; }

        public ContexteReplicateur Contexte { get; private set; }

        /// <summary>
        /// Definition: the import settings (OptionImp XML), «res://Name» for a resource of the
        /// program, else a file.
        /// </summary>
        public IEReplicateur(ProgressTraitment Traitment, DbConnection SqlConnection, RepEnvironment Environment, string Definition)
        {
            Contexte = new ContexteReplicateur(Traitment, Environment, SqlConnection);
            if (Definition.StartsWith(_Resource))
            {
                using (Stream stream = typeof(IEReplicateur).Assembly.GetManifestResourceStream(Definition.Substring(_Resource.Length)))
                {
                    if (stream == null)
                        throw new LException("Définition d'importation «{0}» introuvable", Definition);
                    using (var reader = new StreamReader(stream))
                        OptionImp = SerializableXml<OptionImp>.LoadFromXMLWithError(reader.ReadToEnd());
                }
            }
            else
                OptionImp = SerializableXml<OptionImp>.LoadFromXMLWithError(File.ReadAllText(Definition));
        }

        /// <summary>
        /// Journal de l'importation
        /// </summary>
        public ULogInfo GetULogInfo()
        {
            return new ULogInfo(Contexte.Logs);
        }
    }
}
