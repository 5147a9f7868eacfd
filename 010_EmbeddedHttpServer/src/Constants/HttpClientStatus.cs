namespace EmbeddedHttpServer.Constants
{
    using System;

    /// <summary>
    /// Flags, so one value can combine several stages. Idle is zero and cannot be tested with
    /// HasFlag, because HasFlag on zero is always true.
    /// </summary>
    [Flags]
    public enum HttpClientStatus
    {
        /// <summary>
        /// Inactif
        /// </summary>
        Idle = 0x00,

        /// <summary>
        /// Lecture en cours
        /// </summary>
        Reading = 0x01,

        /// <summary>
        /// Recopie en cours
        /// </summary>
        Writing = 0x02,

        /// <summary>
        /// Lecture requête en cours
        /// </summary>
        ReadingRequest = 0x04,

        /// <summary>
        /// Collecte de l'environnement en cours
        /// </summary>
        CollectingEnv = 0x08,

        /// <summary>
        /// Exécution en cours
        /// </summary>
        Executing = 0x10,

        /// <summary>
        /// ENvoi de la réponse en cours
        /// </summary>
        WritingResponse = 0x20,

        /// <summary>
        /// Fermeture en cours
        /// </summary>
        Closing = 0x40
    }

}
