using System;
using System.IO;

namespace logger.AuditNF525
{
    /// <summary>
    /// Gestionnaire en place tant qu'aucune piste d'audit n'est ouverte : les opérations ne
    /// figurent alors que dans le journal, en lignes AUDIT.
    /// </summary>
    public class GestionnaireAuditNF525ParDefaut : IGestionnaireAuditNF525
    {
        public void EnregistrementPiste(OperationAuditNF525 operation, string descriptif, string utilisateur, string terminal, string informations, string notes)
        {
        }

        public void Extraction(Action<Stream> traitement, bool verrouiller, int nur, DateTime? debut, DateTime? fin)
        {
            throw new FileNotFoundException("Aucune piste d'audit NF525 n'est ouverte");
        }

        public void Close()
        {
        }
    }
}
