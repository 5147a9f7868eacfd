/*
 * On TLR databases only, creates two new reglement records through MetierReglement, with type
 * codes EPA and ERA. Each gets its own label, short label and set of ComportementReglement flags,
 * and each is saved with Sauvegarde(ctx, false).
 */
using RepCommon;
using RepGestionBase;
using norteRo.Metier.BaseSetup;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    /// <summary>Conversion de la version 6.6 pour la table reglement</summary>
    internal class Reglement_6_06 : ConversionTable
    {
        #region Méthodes surchargées

        #region Abstraites
        protected override string Table { get => "reglement"; }

        protected override decimal Version { get => 6.06m; }

        public override bool DoDelayed()
        {
            return false;
        }

        protected override bool DoTransaction()
        {
            return false;
        }

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            Progress.Todo = 1;
            ContexteReplicateur ctx = GetContexteMetier(ConversionTraitment);
            if (!ctx.IsTLR)
            {
                return;
            }
            
            MetierReglement reglement = new MetierReglement();
            // Flags are combined with bitwise OR; this record carries _IsDebRg where the second
            // carries _IsArrhes, and the other three flags are shared.
            reglement.SetReglementComportementReglement(ComportementReglement._IsDebit | ComportementReglement._IsAcompteArrhes | ComportementReglement._IsDebRg | ComportementReglement._IsAuto);            
            reglement.SetReglementLibelle("émission acompte auto");
            reglement.SetReglementLibelleCourt("émis. acompte A.");
            reglement.SetReglementTypeReg("EPA");
            // Each run builds fresh objects; nothing here looks up an existing EPA or ERA record
            // first.
            reglement.Sauvegarde(ctx, false);


            MetierReglement reglement2 = new MetierReglement();
            reglement2.SetReglementComportementReglement(ComportementReglement._IsDebit | ComportementReglement._IsAcompteArrhes | ComportementReglement._IsArrhes | ComportementReglement._IsAuto);
            reglement2.SetReglementLibelle("émission arrhes auto");
            reglement2.SetReglementLibelleCourt("émis. arrhes A.");
            reglement2.SetReglementTypeReg("ERA");
            // Saved after the first record, so if the first Sauvegarde throws, ERA is never
            // created.
            reglement2.Sauvegarde(ctx, false);
        }

        #endregion

        #region Virtuelles

        #endregion
        #endregion
    }
}
