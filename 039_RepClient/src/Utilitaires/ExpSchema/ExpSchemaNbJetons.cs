using System;

namespace RepClient.Utilitaires.ExpSchema
{
    /// <summary>
    /// Nombre de jetons d'un type attribués à un service
    /// </summary>
    [Serializable]
    public class ExpSchemaNbJetons
    {
        public IOLicence.TokenKind Key;
        public int Value;
    }
}
