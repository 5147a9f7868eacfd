namespace WebServiceCore.API
{
    using System;

    /// <summary>
    /// Description d'une classe d'API
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class PHCAPIDocAttribute : Attribute
    {
        /// <summary>
        /// La description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Remarques
        /// </summary>
        public string Remarks { get; set; }

        /// <summary>
        /// Groupe de la classe dans la documentation
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// Décrire une classe d'API
        /// </summary>
        public PHCAPIDocAttribute(string description = null, string remarks = null)
        {
            Description = description;
            Remarks = remarks;
        }
    }
}
