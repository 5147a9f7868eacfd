namespace EmbeddedHttpServer.Utils
{
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Un IAsyncFinishingStream possède la méthode FinishAsync
    /// </summary>
    public interface IAsyncFinishingStream
    {

        /// <summary>
        /// Terminer l'opération asynchrone de traitement
        /// </summary>
        /// <param name="cancellationToken"></param>
        Task FinishAsync(CancellationToken cancellationToken);
    }
}
