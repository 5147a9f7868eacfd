using System;
using System.Data.Common;

namespace logger
{
    /// <summary>
    /// Exception portant un code d'erreur numérique et ses arguments.
    /// </summary>
    public class UEG_Exception : Exception
    {
        public readonly UError UError;

        public UEG_Exception(uint IdErr, params object[] Args)
            : this(null, IdErr, Args)
        {
        }

        public UEG_Exception(Exception InnerException, uint IdErr, params object[] Args)
            : this(new UError(IdErr, Args), InnerException)
        {
        }

        private UEG_Exception(UError UError, Exception InnerException)
            : base(UError.Titre, InnerException)
        {
            this.UError = UError;
        }

        /// <summary>
        /// Retourne la première erreur de base de données de la chaîne des exceptions, ou null.
        /// </summary>
        public static DbException ContainsDbError(Exception Ex)
        {
            for (; Ex != null; Ex = Ex.InnerException)
            {
                if (Ex is DbException dbException)
                    return dbException;
            }
            return null;
        }
    }
}
