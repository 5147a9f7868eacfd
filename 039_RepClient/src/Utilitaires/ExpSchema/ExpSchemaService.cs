using System;
using System.Collections.Generic;

namespace RepClient.Utilitaires.ExpSchema
{
    /// <summary>
    /// Service de réplication exporté (table rep_replicateur), avec ses tâches et ses jetons
    /// </summary>
    [Serializable]
    public class ExpSchemaService
    {
        /// <summary>Code numérique du magasin du service</summary>
        public int CodeMagasin;
        public string URL = "";
        public int Port;
        public string CompleteName = "";
        public int Action;
        public string PEMCertificate = "";
        public string RepConf = "";
        public string ExtraConf = "";
        /// <summary>Groupe de magasins du service (vide : aucun)</summary>
        public string No_Groupe_Magasins = "";
        public string ParentServiceURL = "";
        /// <summary>0 : pas de service parent</summary>
        public int ParentServicePort;
        public List<ExpSchemaCronTab> ListesCronTab = new List<ExpSchemaCronTab>();
        /// <summary>Jetons à lui attribuer, par type</summary>
        public List<ExpSchemaNbJetons> NbJetons = new List<ExpSchemaNbJetons>();
    }
}
