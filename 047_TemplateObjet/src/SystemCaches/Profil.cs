namespace TemplateObjet.SystemCaches
{
    /// <summary>
    /// A user profile as the session knows it (table profil).
    /// </summary>
    public class Profil
    {
        public long NoProfil { get; set; }

        /// <summary>
        /// Name of the user of the profile
        /// </summary>
        public string Nom { get; set; } = "";

        public string EMail { get; set; } = "";

        /// <summary>
        /// Store of the profile; 0 for none.
        /// </summary>
        public long NoMagasin { get; set; }

        public override string ToString()
        {
            return Nom;
        }
    }
}
