/*
 * Cron task that, only on the master daemon with automatic updates enabled in the remote
 * configuration, searches for updates, builds a report of what was found and then calls
 * InstallUpdates with a 30-second delay whether or not anything was found. On a non-master daemon
 * the run is marked as an error, and with auto-update off it only returns a message explaining how
 * to enable it.
 */
using System;
using RepGestionBase.Utilitaire.TacheCron;
using norroZo.Utilitaire;
using RepGestionBase;

namespace RepDaemon.TachesCron
{
    public class SearchUpdate : CronTache
    {
        public override bool NeedUserParams
        {
            get
            {
                return false;
            }
        }

        protected override void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs)
        {
            // Starts as success; only the non-master branch turns it into an error.
            OutArgs.IsError = false;
            RepDaemon rep = (RepDaemon)ctx.Daemon;

            if (rep.Config.IsMasterRep)
            {
                if (rep.Config.RemoteConfiguration.AutoUpdate)
                {
                    string ResultMessage;
                    // A non-null result is turned into a report; null gives the "no update found"
                    // message.
                    var updates = rep.SearchUpdates(ctx.ProgressTraitment,true);
                    if (updates != null)
                    {
                        //Construction du message de compte-rendu
                        System.Text.StringBuilder txt = new System.Text.StringBuilder();
                        txt.AppendLine(LoadResources.LoadPack.Translate("Les mises à jour qui suivent ont été trouvées et leur installation a été déclenchée..."));
                        txt.AppendLine();
                        // Each update contributes its version and title on one line, then its
                        // description, then the resolved-problems heading, which is written even
                        // when upd.Fix is null or empty.
                        foreach (var upd in updates.Updates)
                        {
                            txt.Append(upd.Version);
                            txt.Append(" - ");
                            txt.AppendLine(upd.Title);
                            txt.AppendLine();
                            txt.AppendLine(upd.Description);
                            txt.AppendLine();
                            txt.AppendLine(LoadResources.LoadPack.Translate("Cette mise à jour prend également en charge la résolution des problèmes constatés suivants :"));
                            txt.AppendLine();
                            if (upd.Fix != null && upd.Fix.Length>0)
                            {
                                // Each entry of upd.Fix becomes a line shaped like "    - <NoFix>
                                // : [<Category>] <Title>".
                                foreach (var fix in upd.Fix) 
                                {
                                    txt.Append("    - ");
                                    txt.Append(fix.NoFix);
                                    txt.Append(" : ");
                                    txt.Append("[");
                                    txt.Append(fix.Category);
                                    txt.Append("]");
                                    txt.Append(" ");
                                    txt.Append(fix.Title);
                                    txt.AppendLine();
                                }
                            }
                        }
                        txt.AppendLine();
                        ResultMessage = txt.ToString();
                        //Évite la remise à 0 des traitements cron après cette phase de recherche
                        Flags |= CronTabOptions.CRON_NO_FORCE_CHANGED;
                        // Clears the flag named for not storing the result after an unexpected
                        // server crash; this line and the one above change Flags only when updates
                        // were found.
                        Flags = Flags & ~CronTabOptions.CRON_DONT_STORE_RESULT_AFTER_UNEXPECTED_SSERVER_CRASH;
                    }
                    else
                    {
                        ResultMessage = LoadResources.LoadPack.Translate("Aucune mise à jour n'a été trouvée.");
                    }
                    //Dans tous les cas, installation
                    rep.InstallUpdates(ctx.ProgressTraitment, 30000,true);
                    OutArgs.Message = ResultMessage;
                }
                else
                {
                    OutArgs.Message = LoadResources.LoadPack.Translate("La recherche et l'installation de mise à jour sont désactivées, vous devez activer "+
                        "l'option de recherche dans la configuration du service superviseur si vous désirez en profiter.");
                }
            }
            else
            {
                OutArgs.IsError = true;
                OutArgs.Message = LoadResources.LoadPack.Translate("La recherche et l'installation de mise à jour ne peut se configurer que sur le service superviseur !");
            }
        }
    }
}
