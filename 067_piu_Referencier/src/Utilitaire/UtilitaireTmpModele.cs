namespace piu_Referencier.Utilitaire
{
    /// <summary>
    /// Modèles temporaires (table tmpmodele) : a counter of their changes, raised by the service
    /// each time the table changes, so that what was built from them can tell it is out of date.
    /// </summary>
    public static class UtilitaireTmpModele
    {
        /// <summary>
        /// Verrou de controleTmp
        /// </summary>
        public static readonly object _TmpModeleLock = new object();

        /// <summary>
        /// Nombre de changements des modèles temporaires, under _TmpModeleLock
        /// </summary>
        public static long controleTmp;
    }
}
