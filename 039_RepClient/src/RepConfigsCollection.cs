using System;
using System.Collections.Generic;

using TemplateObjet;

namespace RepClient
{
    /// <summary>
    /// Contenu du fichier repdconf.xml : les services de réplication de la machine
    /// </summary>
    [Serializable]
    public class RepConfigsCollection : SerializableXml<RepConfigsCollection>
    {
        /// <summary>Services déclarés, dans l'ordre du fichier</summary>
        public List<RepConfig> RepServices = new List<RepConfig>();
    }
}
