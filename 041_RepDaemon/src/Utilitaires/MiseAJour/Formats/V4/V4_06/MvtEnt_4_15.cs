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
    public class MvtEnt_4_15 : ConversionTable
    {
        /// <summary>
        /// Var table.
        /// </summary>
        /// <value></value>
        protected override string Table
        {
            get
            {
                return "MvtEnt";
            }
        }
        
        /// <summary>
        /// Spécifie la version à joindre
        /// </summary>
        /// <value></value>
        protected override decimal Version { get { return 4.1502M; } }
        
        /// <summary>
        /// Utilisation d'une transaction.
        /// </summary>
        /// <returns>true si utilisation d'une transaction.</returns>
        protected override bool DoTransaction()
        {
            return false;
        }
        

        /// <summary>
        /// Ajout des coefficients d'achat et mise à jour des sous-types de mouvements.
        /// </summary>
        /// <param name="ConversionTraitment">Traitement de la conversion</param>
        /// <param name="Progress">Etat de la conversion</param>
        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            
            // The last two arguments differ from other steps (true, true); their meaning is set in
            // ConversionTable.
            SQLCreateColumn("mvtent", "autocoef", "boolean", "false", true, true);
            // The column default is 1, but the update below overwrites it from mvtent. This is
            // NULL when no mvtent matches no_mvtmagasin's no_mvtent.
            SQLCreateColumn("mvtmagasin", "coef_pa", "numeric(10,6)", "1", true, true);
            SQLExecute("UPDATE mvtmagasin SET coef_pa = (SELECT coef_pa FROM mvtent WHERE mvtent.no_mvtent = mvtmagasin.no_mvtent)");
            // The subtype is remapped with hex bit patterns: 0x400002 becomes 0x402000 and
            // 0x800002 becomes 0x802000. Other values are left as they are.
            SQLExecute("UPDATE mvtmagasin SET soustype = x'402000'::integer WHERE soustype = x'400002'::integer;");
            SQLExecute("UPDATE mvtmagasin SET soustype = x'802000'::integer WHERE soustype = x'800002'::integer;");
            Progress.Done++;
        }
    }
}
