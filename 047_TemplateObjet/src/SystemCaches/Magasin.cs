namespace TemplateObjet.SystemCaches
{
    /// <summary>
    /// A store as the session knows it (table magasin).
    /// </summary>
    public class Magasin
    {
        public long NoMagasin { get; set; }

        /// <summary>
        /// Code of the store, the number shown to users
        /// </summary>
        public int Code { get; set; }

        public string Nom { get; set; } = "";
        public string Ville { get; set; } = "";

        /// <summary>
        /// Name of the company the store belongs to
        /// </summary>
        public string NomSociete { get; set; } = "";

        /// <summary>
        /// Mail address of the store; "" when none is set.
        /// </summary>
        public string EMail { get; set; } = "";

        public long NoPays { get; set; }

        public override string ToString()
        {
            return Nom;
        }
    }
}
