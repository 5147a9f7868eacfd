/*
 * Declares an exception type whose only content is a message passed unchanged to Exception.
 */
using System;

namespace RepGestionBase.Utilitaire.TacheCron
{
    public class SOAPException : Exception
    {
        public SOAPException(string Erreur)
            : base(Erreur)
        {
        }
    }
}
