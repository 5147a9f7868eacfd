using System;

namespace Listes
{
    /// <summary>
    /// Asks a column how it and the columns that go with it are shown; the handler fills
    /// ContextAffichage (see BColumnHeader.GetContextAffichage).
    /// </summary>
    public class ContextEventArgs : EventArgs
    {
        /// <summary>
        /// The answer, as the handler gives it; null when no handler answers.
        /// </summary>
        public int[] ContextAffichage;
    }
}
