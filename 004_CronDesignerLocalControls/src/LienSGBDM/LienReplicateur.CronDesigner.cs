namespace LienSGBDM
{
    /// <summary>
    /// The user logged on the linked service, and the rights of its profile.
    /// </summary>
    public partial class LienReplicateur
    {
        public class Utilisateur
        {
            /// <summary>
            /// Profile number (profil.no_profil).
            /// </summary>
            public string No_Profil = "";

            /// <summary>
            /// Name the user logs on with; recipients of internal messages are given by it.
            /// </summary>
            public string Name = "";
        }

        /// <summary>
        /// Null until a user has logged on.
        /// </summary>
        public Utilisateur CurrentUser { get; set; }

        public IOLicence.Rights CurrentRights { get; set; }
    }
}
