namespace logger
{
    /// <summary>
    /// Erreur identifiée par un code numérique et ses arguments. Aucune table de messages n'existe :
    /// le titre est le code suivi des arguments.
    /// </summary>
    public class UError
    {
        /// <summary>
        /// Code de l'erreur
        /// </summary>
        public readonly uint IdErr;

        /// <summary>
        /// Arguments de l'erreur
        /// </summary>
        public readonly object[] Args;

        public UError(uint IdErr, object[] Args)
        {
            this.IdErr = IdErr;
            this.Args = Args ?? new object[0];
        }

        /// <summary>
        /// Example: code 16777251 with the argument "db:5432" gives "[16777251] db:5432".
        /// </summary>
        public string Titre
        {
            get
            {
                if (Args.Length == 0)
                    return "[" + IdErr + "]";
                return "[" + IdErr + "] " + string.Join(", ", Args);
            }
        }

        public override string ToString()
        {
            return Titre;
        }
    }
}
