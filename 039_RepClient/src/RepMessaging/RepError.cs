/*
 * Carries an exception's full type name and message to the client as XML. The parameterless
 * constructor lets the serializer rebuild it, and both fields start empty rather than null.
 */
using System;

using TemplateObjet;

namespace RepClient.RepMessaging
{
    /// <summary>
    /// Erreur renvoyée au client d'une commande
    /// </summary>
    [Serializable]
    public class RepError : SerializableXml<RepError>
    {
        public RepError() { }

        public RepError(Exception error)
        {
            ErrorType = error.GetType().FullName;
            Message = error.Message;
        }

        public string ErrorType = "";
        public string Message = "";
    }
}
