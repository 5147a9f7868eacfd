// Stand-in for the ACME certificate authority (DNS-01 issuance of the service's web certificate).
// No certificate authority can be reached from here: every order is refused, and the service keeps
// its self-signed or given certificate.
namespace EmbeddedHttpServer.Acme
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Client of the certificate authority: orders a certificate for some names, proving each by a
    /// DNS-01 challenge that the caller publishes.
    /// </summary>
    public class AcmeClient
    {
        /// <summary>
        /// Orders a certificate for the names and writes it (PKCS#12) to the file. Here the authority
        /// is never reached: the order is refused.
        /// </summary>
        /// <param name="names">names of the certificate, the first one being its subject</param>
        /// <param name="certificateFile">file to write</param>
        /// <param name="publishDns01">publishes the DNS-01 challenge text before validation</param>
        public Task OrderCertificateAsync(string[] names, string certificateFile, Func<string, CancellationToken, Task> publishDns01, CancellationToken ct)
        {
            throw new NotSupportedException("Autorité de certification injoignable : aucun certificat ne peut être délivré");
        }
    }
}
