namespace RepClient.RepMessaging
{
    /// <summary>
    /// Code de réponse accompagné, s'il y a lieu, de l'avancement (en %) de ce qui le motive : un
    /// refus «sauvegarde en cours» peut dire où en est la sauvegarde.
    /// </summary>
    public class ExtendedRepProtocol
    {
        public readonly RepProtocol Response;

        /// <summary>
        /// -1 when the code comes without progress.
        /// </summary>
        public readonly int Percent;

        public ExtendedRepProtocol(RepProtocol response, int percent = -1)
        {
            Response = response;
            Percent = percent;
        }
    }
}
