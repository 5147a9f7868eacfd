/*
 * Scheduled task that creates a database backup in a temporary file, then moves it to a local
 * folder or uploads it over FTP under the configured file name, replacing any existing copy. Two
 * progress steps, creation then transfer, track the run. The temporary file is removed at the end
 * whether or not the transfer succeeded.
 */
using System;
using System.IO;
using System.Threading;
using Filters;
using norroZo.Utilitaire;
using RepCommon.Constantes;
using RepGestionBase;
using RepGestionBase.Utilitaire.TacheCron;
using RepGestionSQL;
using NetworkLayer.Utilitaires;
using RepClient.Constantes;
using LoadResources;
using RepDaemon.Utilitaires;
using TemplateObjet;

namespace RepDaemon.TachesCron
{
	/// <summary>
	/// Tache sauvegardant la base de données
	/// </summary>
	public class SaveBDD : CronTacheWithArgs<CronArgsSaveBDD>
	{
		public override string LogName => "bdd-save";

		protected override void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs)
		{
			OutArgs.IsError = false;

			ctx.ProgressTraitment.Stats.AddStep(new ProgressStep("création", "", true));
			ctx.ProgressTraitment.Stats.AddStep(new ProgressStep("transfert", "", true));

			ctx.ProgressTraitment.Stats.ChangeToStep(0, 1000);

			// A portable backup also gets PasDeBalance and PasDeCaisseSync, and these flags are
			// OR-ed into the configuration object itself.
			if ((_Configuration.SaveCfg & SauvegardeConfig.SauvegardePortable) == SauvegardeConfig.SauvegardePortable)
			{
				_Configuration.SaveCfg |= SauvegardeConfig.PasDeBalance | SauvegardeConfig.PasDeCaisseSync;
			}
			var tmpfilename = SauvegardeBdd.PourSauvegarde(_Configuration.SaveCfg).CreerSauvegarde(ctx, ((NetworkLayer.Comm.VNWDaemon)ctx.Daemon).GetNewTmpFilename());
			
			ctx.ProgressTraitment.Stats.ChangeToStep(1, 1);
			// An empty name from the backup step ends the task as an error without throwing.
			if (tmpfilename == "")
			{
				OutArgs.IsError = true;
				OutArgs.Message = LoadPack.Translate("La sauvegarde a rencontré une erreur inconnue, le fichier temporaire n'a pas pu être créé !");
				return;
			}

			try
			{
				if (_Configuration.FTP_URL.Protocol == "file")
				{
					// For the "file" protocol, alternate separators become the platform separator
					// and a trailing one is appended when missing, e.g. "D:/save" gives
					// "D:\save\".
					string folderpath = _Configuration.FTP_URL.Path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
					if (folderpath.Length > 0 && folderpath[folderpath.Length - 1] != Path.AltDirectorySeparatorChar && folderpath[folderpath.Length - 1] != Path.DirectorySeparatorChar)
					{
						folderpath += Path.DirectorySeparatorChar;
					}

					// File.Move fails when the destination exists, so the old backup is deleted
					// first.
					File.Delete(folderpath + _Configuration.FileName);

					File.Move(tmpfilename, folderpath + _Configuration.FileName);
				}
				else
				{
					var f = new FtpClient(ctx.Daemon.Config.Proxy);
					f.URL = _Configuration.FTP_URL;
					f.Login(ctx.ProgressTraitment);
					try
					{
						try
						{
							// A failure to delete the remote file, for instance when none exists
							// yet, is ignored before the upload.
							f.DeleteRemoteFile(ctx.ProgressTraitment, _Configuration.FileName);
						}
						catch
						{
						}
						f.Upload(ctx.ProgressTraitment, tmpfilename, _Configuration.FileName);
					}
					finally
					{
						f.Close();
					}
				}
			}
			catch (Exception e)
			{
				throw new Exception(LoadPack.Translate("Erreur pendant l'envoi du fichier sur le support sélectionné"), e);
			}
			finally
			{
				try
				{
					Thread.Sleep(1000);
					File.Delete(tmpfilename);
				}
				catch
				{
				}
			}
			
			OutArgs.Message = LoadPack.Translate("La sauvegarde s'est déroulée sans erreur");
		}
	}
}
