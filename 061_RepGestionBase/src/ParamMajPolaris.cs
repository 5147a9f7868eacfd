using System;
using TemplateObjet;

namespace RepGestionBase
{
    /// <summary>
    /// An update of the software as a user plans it: the version wanted, when, and who asked.
    /// DateWanted null cancels the planned update, DateTime.MinValue installs it at once,
    /// DateTime.MaxValue skips this version.
    /// </summary>
    [Serializable]
    public class ParamMajPolaris : SerializableXml<ParamMajPolaris>
    {
        public string VersionWanted;

        public DateTime? DateWanted;

        /// <summary>
        /// Profile of the user who planned it.
        /// </summary>
        public string NoProfil = "";
    }
}
