namespace WebServiceCore.API
{
    using System;

    /// <summary>
    /// Description d'une méthode d'API et de son résultat. Les appelants nomment la description du résultat de
    /// plusieurs façons : <see cref="return_"/> les rassemble.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class PHCAPIMethodDocAttribute : Attribute
    {
        /// <summary>
        /// Description de la méthode
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Description du résultat
        /// </summary>
        public string return_ { get; set; }

        /// <summary>
        /// Libellé du résultat
        /// </summary>
        public string label { get; set; }

        /// <summary>
        /// Commentaires
        /// </summary>
        public string Comments { get; set; }

        /// <summary>
        /// Remarques
        /// </summary>
        public string Remarks { get; set; }

        /// <summary>
        /// Second argument des appelants (toujours null), conservé sans effet
        /// </summary>
        public object Sample { get; private set; }

        /// <summary>
        /// Quatrième et cinquième arguments des appelants (0 et 1), conservés sans effet
        /// </summary>
        public int VersionMajor { get; private set; }

        public int VersionMinor { get; private set; }

        /// <summary>
        /// Décrire une méthode d'API
        /// </summary>
        public PHCAPIMethodDocAttribute(string description = null, object sample = null, string returnDoc = null, int versionMajor = 0, int versionMinor = 0,
            string iReturnComment = null, string resultDoc = null, string result_description = null, string returnDescription = null,
            string comments = null, string remarks = null)
        {
            Description = description;
            Sample = sample;
            return_ = returnDoc ?? iReturnComment ?? resultDoc ?? result_description ?? returnDescription;
            VersionMajor = versionMajor;
            VersionMinor = versionMinor;
            Comments = comments;
            Remarks = remarks;
        }
    }
}
