using System;
using TemplateObjet;
using RepGestionBase;
using RepCommon;
using RepCommon.Constantes;
using RepGestionSQL;
using RepGestionBase.Replication;
using IOLicence;


namespace RepDaemon.Utilitaires.MiseAJour.Formats.V4.V4_06
{
    public class SoldeEntete_4_15 : ConversionTable
    {
        /// <summary>
        /// Var table.
        /// </summary>
        /// <value></value>
        protected override string Table
        {
            get
            {
                return "SoldeEntete";
            }
        }
        
        /// <summary>
        /// Spécifie la version à joindre
        /// </summary>
        /// <value></value>
        protected override decimal Version { get { return 4.1500M; } }
        
        /// <summary>
        /// Utilisation d'une transaction.
        /// </summary>
        /// <returns>true si utilisation d'une transaction.</returns>
        protected override bool DoTransaction()
        {
            return false;
        }
        

        /// <summary>
        /// Mise à jour des dates de début et de fin des soldes.
        /// </summary>
        /// <param name="ConversionTraitment">Traitement de la conversion</param>
        /// <param name="Progress">Etat de la conversion</param>
        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            
            // Only rows with alldate set are changed. A header with no soldemagasin rows gets NULL
            // for both dates, since min and max of no rows are NULL.
            SQLExecute("UPDATE soldeentete SET date_debut = (SELECT min(date1) FROM soldemagasin WHERE soldemagasin.no_soldeentete = soldeentete.no_soldeentete), date_fin = (SELECT max(date_fin) FROM soldemagasin WHERE soldemagasin.no_soldeentete = soldeentete.no_soldeentete) WHERE alldate;");
            Progress.Done++;
        }
    }
}
