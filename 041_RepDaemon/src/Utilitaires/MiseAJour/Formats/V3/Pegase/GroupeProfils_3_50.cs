/*
 * Adds an actif flag to profile-group memberships and, on TLR installations, creates one profile
 * group for each of three mail event types. Conversion creates the boolean column first, then
 * builds a replicator context and saves the groups through MetierGroupeProfils; CleanUp undoes
 * both by dropping the column and deleting every group whose rights are '*' along with its
 * composition rows.
 */
using IOLicence;
using norteRo.Metier.BaseSetup;
using norroZo;
using IMail = norroZo.IMail;
using RepCommon;
using RepDaemon;
using System;
using System.Collections.Generic;
using System.Linq;
using TemplateObjet;

namespace RepDaemon.Utilitaires.MiseAJour.Formats.V3.Pegase
{
    class GroupeProfils_3_50:ConversionTable
    {

        protected override string Table => "groupe_profils";

        protected override decimal Version => (decimal)3.5001;

        protected override void CleanUp(ProgressTraitment CleanUpTraitment)
        {
            SQLExecuteCleanUp(CleanUpTraitment, "ALTER TABLE groupe_profils_composition DROP COLUMN actif");
            // Composition rows go before their groups, since the subquery finds them through
            // groupe_profils rows that the next statement deletes.
            SQLExecuteCleanUp(CleanUpTraitment, "DELETE FROM groupe_profils_composition WHERE no_groupe_profils IN (SELECT no_groupe_profils FROM groupe_profils WHERE rights = '*')");
            SQLExecuteCleanUp(CleanUpTraitment, "DELETE FROM groupe_profils WHERE rights = '*'");
        }

        protected override void Conversion(ProgressTraitment ConversionTraitment, ProgressConversion Progress)
        {
            SQLCreateColumn("groupe_profils_composition", "actif", "boolean", "true", true, false);
            if (_RepDaemon.IsTLR)
            {
                // Reloaded after SQLCreateColumn so the schema held by the pool includes the new
                // actif column before the context is built.
                _RepDaemon.SqlPool.ReloadSchema(_SqlConnection);
                var ctx = new RepGestionBase.ContexteReplicateur(ConversionTraitment, _RepDaemon.CreateEnvironment(), _SqlConnection);

                var rights = new List<CSTRights> { CSTRights.Reglement_modifier };
                List<string> LesProfils = ConversionTable.GetProfilesWhoHaveRight(ConversionTraitment, _SqlConnection, rights.ToArray());
                // Walks every TypeInfoSyst value but keeps only EvAchatAchatVente, EvAchatRepVente
                // and EvVenteReap, so three groups are saved, each named after its event type and
                // holding profile 16384.
                foreach (IMail.TypeInfoSyst eventtype in Enum.GetValues(typeof(IMail.TypeInfoSyst)))
                {
                    if(eventtype != IMail.TypeInfoSyst.EvAchatAchatVente && 
                        eventtype != IMail.TypeInfoSyst.EvAchatRepVente && 
                        eventtype != IMail.TypeInfoSyst.EvVenteReap)
                    {
                        continue;
                    }
                    MetierGroupeProfils profil = new MetierGroupeProfils();
                    profil.SetGroupeProfilsGroupName(eventtype.ToString());
                    profil.SetGroupeProfilsRights("*");
                    profil.AddProfil(16384L);
                    if (eventtype == IMail.TypeInfoSyst.EvAchatAchatVente)
                    {
                        foreach (var no in LesProfils)
                        {
                            // Profile numbers come back as strings; long.Parse throws on any that
                            // is not a whole number, and the exception leaves the conversion.
                            profil.AddProfil(long.Parse(no));
                        }
                        profil.Sauvegarde(ctx, true);
                    }
                    else
                    {
                        profil.Sauvegarde(ctx, false);
                    }
                }
            }
        }
    }
}
