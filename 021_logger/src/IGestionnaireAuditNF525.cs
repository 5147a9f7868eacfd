using System;
using System.IO;

namespace logger
{
    /// <summary>
    /// Tient la piste d'audit NF525 d'un système de journalisation.
    /// </summary>
    public interface IGestionnaireAuditNF525
    {
        /// <summary>
        /// Ajoute une opération à la piste d'audit.
        /// </summary>
        void EnregistrementPiste(OperationAuditNF525 operation, string descriptif, string utilisateur, string terminal, string informations, string notes);

        /// <summary>
        /// Passe au traitement la piste d'audit du NUR (-1 : le NUR local) pour les jours de
        /// debut à fin, sous forme d'un flux texte de lignes ; FileNotFoundException s'il n'y a
        /// pas de piste pour ce NUR.
        /// </summary>
        /// <param name="traitement">Reçoit le flux, qui est refermé après son appel</param>
        /// <param name="verrouiller">Vrai pour bloquer les écritures sur la piste pendant le traitement</param>
        /// <param name="nur">NUR dont la piste est lue, -1 pour le NUR local</param>
        /// <param name="debut">Premier jour lu, null pour le début de la piste</param>
        /// <param name="fin">Dernier jour lu, null pour la fin de la piste</param>
        void Extraction(Action<Stream> traitement, bool verrouiller, int nur, DateTime? debut, DateTime? fin);

        /// <summary>
        /// Referme les fichiers de la piste.
        /// </summary>
        void Close();
    }
}
