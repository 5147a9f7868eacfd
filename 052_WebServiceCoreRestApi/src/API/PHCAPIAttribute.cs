namespace WebServiceCore.API
{
    using System;

    /// <summary>
    /// Désigne une méthode d'API servie sous /core/api/&lt;Classe&gt;.&lt;Méthode&gt;, avec l'expression des droits
    /// nécessaires pour l'appeler.
    /// <para>
    /// L'expression combine par OR (et parenthèses) : ID (appelant identifié), REPSERVICE (session de service),
    /// admin (droit d'administration), droit:&lt;droit&gt; (droit de l'utilisateur, voir IOLicence.CSTRights),
    /// lien:&lt;type de lien&gt; (voir EmbeddedHttpServer.LinkType). Les mots ne tiennent pas compte de la casse ; une
    /// expression vide n'exige rien.
    /// </para>
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class PHCAPIAttribute : Attribute
    {
        /// <summary>
        /// Expression des droits nécessaires
        /// </summary>
        public string AccessRights { get; set; }

        /// <summary>
        /// Expression des droits nécessaires (nom employé par des versions précédentes, même valeur que
        /// <see cref="AccessRights"/>)
        /// </summary>
        public string Crypto
        {
            get => AccessRights;
            set => AccessRights = value;
        }

        /// <summary>
        /// Second argument des appelants (null ou vrai), conservé sans effet
        /// </summary>
        public object Options { get; private set; }

        /// <summary>
        /// Troisième argument des appelants, conservé sans effet
        /// </summary>
        public bool Flag { get; private set; }

        /// <summary>
        /// Méthode destinée aux services ; conservé sans effet (des pages l'appellent aussi)
        /// </summary>
        public bool IsServiceOnly { get; private set; }

        /// <summary>
        /// Si les droits manquent à un appelant non identifié, lui demander de s'identifier (401) plutôt que refuser
        /// (403)
        /// </summary>
        public bool RequireAuthentication { get; private set; }

        /// <summary>
        /// Méthode qui accepte le jeton par défaut ; conservé sans effet
        /// </summary>
        public bool DefaultToken { get; private set; }

        /// <summary>
        /// Désigner une méthode d'API
        /// </summary>
        /// <param name="rights">expression des droits nécessaires</param>
        /// <param name="options">conservé sans effet</param>
        /// <param name="flag">conservé sans effet</param>
        /// <param name="isServiceOnly">méthode destinée aux services, conservé sans effet</param>
        /// <param name="requireAuthentication">demander l'identification d'un appelant non identifié à qui les droits manquent</param>
        /// <param name="defaultToken">conservé sans effet</param>
        public PHCAPIAttribute(string rights = null, object options = null, bool flag = false, bool isServiceOnly = false, bool requireAuthentication = true, bool defaultToken = false)
        {
            AccessRights = rights;
            Options = options;
            Flag = flag;
            IsServiceOnly = isServiceOnly;
            RequireAuthentication = requireAuthentication;
            DefaultToken = defaultToken;
        }
    }
}
