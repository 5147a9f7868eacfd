using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

using TemplateObjet;

namespace RepClient.Utilitaires
{
    /// <summary>
    /// Arguments passés au programme de mise à jour (update.exe argfile "fichier")
    /// </summary>
    [Serializable]
    public class UpdateParams : SerializableXml<UpdateParams>
    {
        /// <summary>
        /// Mode d'exécution du service à relancer après la mise à jour
        /// </summary>
        public enum ExecutingMethod
        {
            ConsoleApplication = 0,
            Service = 1,

            // Autres graphies des appelants ; écrites dans le fichier sous le nom principal
            [XmlIgnore] _CONSOLE = ConsoleApplication,
            [XmlIgnore] SERVICE = Service,
        }

        /// <summary>Dossier de l'installation</summary>
        public string WorkingDir = "";

        /// <summary>Mode d'exécution à relancer</summary>
        public ExecutingMethod ExeMode;

        /// <summary>Exécutable à relancer</summary>
        public string ExeFullFile = "";

        /// <summary>Fichier de configuration du service</summary>
        public string ConfFile = "";

        /// <summary>Nom du service Windows à relancer (vide : aucun)</summary>
        public string ServiceName = "";

        /// <summary>Dossiers des fichiers à installer, dans l'ordre</summary>
        public List<string> Patches = new List<string>();

        /// <summary>
        /// Ecrit les arguments dans un fichier temporaire et renvoie son chemin
        /// </summary>
        public string SaveIntoArgsFile()
        {
            var fileName = Path.GetTempFileName();
            SaveToHumanXmlFile(fileName);
            return fileName;
        }
    }
}
