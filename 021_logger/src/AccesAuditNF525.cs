using System;
using System.Globalization;
using System.IO;

namespace logger
{
    /// <summary>
    /// Audit NF525 d'un journal : chaque opération est écrite en ligne AUDIT (signée) dans le
    /// journal et passée au gestionnaire de piste d'audit du système de journalisation, avec
    /// l'utilisateur et le terminal du journal.
    /// </summary>
    public class AccesAuditNF525
    {
        readonly ULog _Log;

        public AccesAuditNF525(ULog log)
        {
            _Log = log;
        }

        /// <summary>
        /// Utilisateur, service ou application du journal ("user:…", "rep:…", "app:…"), "-" si aucun
        /// </summary>
        public string ObtientUtilisateurEnCours()
        {
            return _Log.User ?? "-";
        }

        /// <summary>
        /// Adresse du poste client du journal, ou le nom de cette machine pour une opération locale
        /// </summary>
        public string ObtientTerminalEnCours()
        {
            return _Log.RemoteEndPoint ?? Environment.MachineName;
        }

        public void Audit40_ArretApplicatif(string descriptif)
        {
            Enregistre(OperationAuditNF525.ArretApplicatif, descriptif, null);
        }

        public void Audit80_DemarrageApplicatif(string descriptif)
        {
            Enregistre(OperationAuditNF525.DemarrageApplicatif, descriptif, null);
        }

        public void Audit90_DefautIntegrite(string descriptif)
        {
            Enregistre(OperationAuditNF525.DefautIntegrite, descriptif, null);
        }

        public void Audit100_FonctionSpeciale(string descriptif)
        {
            Enregistre(OperationAuditNF525.FonctionSpeciale, descriptif, null);
        }

        public void Audit105_FinFonctionSpeciale(string descriptif)
        {
            Enregistre(OperationAuditNF525.FinFonctionSpeciale, descriptif, null);
        }

        public void Audit110_ExportationDonnees(string descriptif)
        {
            Enregistre(OperationAuditNF525.ExportationDonnees, descriptif, null);
        }

        public void Audit126_AjoutPointDeVente(string descriptif)
        {
            Enregistre(OperationAuditNF525.AjoutPointDeVente, descriptif, null);
        }

        public void Audit127_SuppressionPointDeVente(string descriptif)
        {
            Enregistre(OperationAuditNF525.SuppressionPointDeVente, descriptif, null);
        }

        public void Audit140_ImportationDonnees(string descriptif, string informations)
        {
            Enregistre(OperationAuditNF525.ImportationDonnees, descriptif, informations);
        }

        /// <summary>
        /// Restauration d'une sauvegarde ; la date de la sauvegarde va dans les informations.
        /// </summary>
        public void Audit220_Restauration(DateTime dateSauvegarde, string descriptif)
        {
            Enregistre(OperationAuditNF525.Restauration, descriptif, "sauvegarde du " + dateSauvegarde.ToString("yyyy-MM-ddTHH:mm:ssK", CultureInfo.InvariantCulture));
        }

        public void Audit230_Sauvegarde(string descriptif)
        {
            Enregistre(OperationAuditNF525.Sauvegarde, descriptif, null);
        }

        public void Audit240_OperationMaintenance(string descriptif, string informations = null)
        {
            Enregistre(OperationAuditNF525.OperationMaintenance, descriptif, informations);
        }

        public void Audit250_InstallationNouvelleVersionMajeurDuLogiciel(Version version)
        {
            Enregistre(OperationAuditNF525.InstallationNouvelleVersionMajeurDuLogiciel, "Installation de la version " + version, null);
        }

        public void Audit255_InstallationNouvelleVersionMineurDuLogiciel(Version version)
        {
            Enregistre(OperationAuditNF525.InstallationNouvelleVersionMineurDuLogiciel, "Installation de la version " + version, null);
        }

        public void Audit260_InitialisationDonnees(string descriptif = null)
        {
            Enregistre(OperationAuditNF525.InitialisationDonnees, descriptif ?? "Initialisation des données", null);
        }

        /// <summary>
        /// Fonction propre à l'éditeur ; son nom va dans les informations.
        /// </summary>
        public void AuditFonctionEditeur(FonctionEditeurAuditNF525 fonction, string descriptif)
        {
            Enregistre(OperationAuditNF525.FonctionEditeur, descriptif, fonction.ToString());
        }

        /// <summary>
        /// Passe au traitement la piste d'audit du NUR (-1 : NUR local) pour les jours de debut à
        /// fin ; voir IGestionnaireAuditNF525.Extraction.
        /// </summary>
        public void Extraction(Action<Stream> traitement, bool verrouiller, int nur, DateTime? debut, DateTime? fin)
        {
            _Log.LogSystem.NF525Manager.Extraction(traitement, verrouiller, nur, debut, fin);
        }

        /// <summary>
        /// Comme toute journalisation, un échec d'écriture sur la piste n'interrompt pas
        /// l'appelant : il est journalisé en erreur.
        /// </summary>
        void Enregistre(OperationAuditNF525 operation, string descriptif, string informations)
        {
            _Log.Audit("NF525 {0} {1} : {2}", (int)operation, operation, descriptif);
            try
            {
                _Log.LogSystem.NF525Manager.EnregistrementPiste(operation, descriptif, ObtientUtilisateurEnCours(), ObtientTerminalEnCours(), informations, null);
            }
            catch (Exception ex)
            {
                _Log.Error(ex, "Impossible d'enregistrer l'opération {0} sur la piste d'audit NF525", operation);
            }
        }
    }
}
