/*
 * Declares the resync and emergency database sync step enumerations and two delegate types, and
 * repairs missing photo files in the background. RepairPhotos reads photo-mirroring parameters
 * stored under "mirroring-photo" and queues every photo number whose local file at the chosen size
 * is missing. It then drains that queue one photo at a time, held back by an hour window and, off
 * the TLR, by the TLR connection. On the TLR with a backup URL, each photo still absent is fetched
 * over HTTP and written to disk. A lock on RepairingPhotoTraitment lets only one run proceed at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection.Emit;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.XPath;
using EmbeddedHttpServer;
using ICSharpCode.SharpZipLib.Zip;
using IDaemon;
using logger;
using LoadResources;
using NetworkLayer.Comm;
using norroZo.Utilitaire;
using RepClient;
using RepClient.Utilitaires;
using RepCommon;
using RepClient.Api;
using RepDaemon.Utilitaires;
using RepGestionBase;
using System.Threading;
using TemplateObjet;

namespace RepDaemon
{
    public sealed partial class RepDaemon : ReplicationDaemon,
        IServiceDaemon
    {
        /// <summary>
        /// Représente la phase du resync des données
        /// </summary>
        private enum ResyncSteps
        {
            /// <summary>
            /// Pas de resync en cours/prévu
            /// </summary>
            None,

            /// <summary>
            /// Resync planifié mais pas encore démarré
            /// </summary>
            Started,

            /// <summary>
            /// Resync en cours
            /// </summary>
            Running,
        }

        /// <summary>
        /// Etape du traitement de synchronisation BDD d'urgence TLR
        /// </summary>
        public enum SyncBddStep
        {
            /// <summary>
            /// The Description attribute holds the readable label of each step; None is the first
            /// member and therefore the default value 0.
            /// </summary>
            [Description("Pas de synchronisation en cours")]
            None,
            [Description("Envoi op. au TLR")]
            SendReliquatRetard,
            [Description("Attente fermeture TA")]
            WaitTAClose,
            [Description("Envoi dernières op.")]
            SendReliquatFinal,
            [Description("Remplacement de la BDD")]
            PurgeOK,
            [Description("Récupération dernières opérations")]
            Finishing,
            [Description("Réimportation des données cruciales")]
            ReImporting,
            // Étapes de la synchronisation poussée par le TLR (autre version), lues par SyncInProgress
            [Description("Connecté au TLR")]
            Connected,
            [Description("Extraction des données poussées")]
            PushExtracted,
            [Description("Récupération des données poussées")]
            PushFetch,
            [Description("Échange des données poussées")]
            PushTradeFetched,
        }

        /// <summary>
        /// Délégué pour appel de méthode nécessitant un contexte métier replicateur créé / détruit par l'appelant
        /// </summary>
        /// <param name="ctx"></param>
        public delegate void ContextMetierEventHandler(ContexteReplicateur ctx);

        /// <summary>
        /// Délégué pour appel de méthode de traitement en tache de fond
        /// </summary>
        /// <param name="pgt"></param>
        public delegate void DoThreadWorkHandler(ProgressTraitment pgt);

        /// <summary>
        /// Runs one full repair pass under the given ProgressTraitment, whose CancellationToken
        /// stops the pass and whose Doing scopes report progress. When the pass ends, normally or
        /// through a caught error, the stored request is cleared only if no exception escaped the
        /// download loop.
        /// </summary>
        public async Task RepairPhotos(ProgressTraitment tt)
        {
            // Claims the single repair slot: if another pass already holds
            // RepairingPhotoTraitment, this call returns at once without waiting and without
            // touching the slot.
            lock (_RepairPhotoMutex)
            {
                // This return sits outside the try, so the finally block below does not clear the
                // slot owned by the running pass.
                if (RepairingPhotoTraitment != null)
                {
                    return;
                }
                // The slot is taken here and released only in the finally block, so even an early
                // return or an error frees it for the next call.
                RepairingPhotoTraitment = tt;
            }
            try
            {
                using(tt.Doing("Réparation des photos"))
                {
                    try
                    {
                        var data = new PersistentData<string>(this, "mirroring-photo", null);
                        // A null or empty stored value means no repair has been requested, so the
                        // pass ends without clearing anything.
                        if (data.Data == null || data.Data == "") return;
                        var ps = SerializableXml<PhotoMirroringParams>.LoadFromXMLWithError(data.Data);
                        // A null backup URL is turned into "", which later means no backup
                        // download.
                        string backupURL = ps.BackupServiceUrl ?? "";
                        var listToDo = new Queue<long>();

                        // The size comes from the parameters, or else from the global setting
                        // ParamsDiversLocalPhotoSize cast to PhotoSize.
                        PhotoSize photo_sz = ps.size ?? (PhotoSize)CurrentGlobalParams.GetInt32("ParamsDiversLocalPhotoSize");
                        // The queue is filled on any non-TLR daemon, but on the TLR only when a
                        // backup URL exists; otherwise it stays empty and the download stage is
                        // skipped.
                        if (!IsTLR || backupURL != "")
                        {
                            using (var doingCalculList = tt.Doing("Calcul des photos à télécharger")) 
                            using (var ctx = await CreateContextAsync(tt))
                            {
                                // Most recently modified photos come first, so they are repaired
                                // first.
                                foreach (var no in await ctx.SqlListAsync<long>("SELECT no_photo FROM photo ORDER BY t_lastmodif DESC").ConfigureAwait(false))
                                {
                                    // Yielding on each row keeps a long scan from holding the
                                    // thread, and the cancellation check stops it between photos.
                                    await Task.Yield();
                                    tt.CancellationToken.ThrowIfCancellationRequested();
                                    // A null result is read as no local file for this number at
                                    // the chosen size.
                                    if (MetierSequencePhoto.CheckPhotoFileExists(this, no, photo_sz) == null)
                                    {
                                        listToDo.Enqueue(no);
                                    }
                                }
                                if (listToDo.Count > 0)
                                {
                                    ctx.Logs.Info(IsTLR ? "Tentative de réparation de {0} photos manquantes en taille {1} depuis le service de sauvegarde (si contrat)" : "Téléchargement de {0} photos manquantes en taille {1} depuis le service superviseur dès que possible", listToDo.Count, photo_sz.ToString());
                                }
                            }
                        }

                        using(var doingDownload = tt.Doing("Téléchargement des photos"))
                        {
                            // Progress is shown as done/total; with total 10 and 7 still queued it
                            // shows "3/10".
                            int total = listToDo.Count;
                            while (listToDo.Count > 0)
                            {
                                doingDownload.SetProgress("{0}/{1}", total - listToDo.Count, total);

                                DateTime now = DateTime.Now;
                                // Accepts the current hour when both bounds are 0 (no limit), when
                                // Start <= End and the hour lies between them inclusive (8 to 18
                                // allows 8:00 through 18:59), or when Start > End and the window
                                // wraps midnight (22 to 5 allows hours >= 22 or <= 5).
                                if(!((ps.StartHour == 0 && ps.EndHour == 0) || (ps.StartHour <= ps.EndHour && now.Hour >= ps.StartHour && now.Hour <= ps.EndHour) || (ps.StartHour > ps.EndHour && (now.Hour <= ps.EndHour || now.Hour >= ps.StartHour))))
                                {
                                    using (var doingWaitHours = tt.Doing("Attente heures de propagation ({0}h - {1}h)", ps.StartHour, ps.EndHour))
                                    {
                                        // Outside the window the loop sleeps one hour, then checks
                                        // the hour again without dequeuing anything.
                                        await Task.Delay(3600000, tt.CancellationToken);
                                    }
                                } else if (!IsTLR && !Connected)
                                {
                                    using(var dw = tt.Doing("Attente connexion TLR"))
                                    {
                                        // A non-TLR daemon waits 30 seconds at a time until it is
                                        // connected; the photo stays queued.
                                        await Task.Delay(30000, tt.CancellationToken).ConfigureAwait(false);
                                    }
                                }
                                else
                                {
                                    long no = 0;
                                    // The number is dequeued inside the argument and kept in no,
                                    // declared outside the try, so the warning below can name the
                                    // failed photo.
                                    using (var doing = tt.Doing("Réparation photo n°{0}", no = listToDo.Dequeue()))
                                    {
                                        try
                                        {
                                            // Each photo gets its own context, disposed before the
                                            // next dequeue.
                                            using (var ctx = await CreateContextAsync(tt))
                                            {
                                                string file = await MetierSequencePhoto.GetPhotoFileAsync(ctx, no, photo_sz).ConfigureAwait(false);
                                                // The backup download is tried only on the TLR with
                                                // a backup URL and when GetPhotoFileAsync returned
                                                // no file; in every other case continue moves on,
                                                // and the photo leaves the queue for good.
                                                if (file != null && file != "" || !IsTLR || backupURL == "")
                                                {
                                                    continue;
                                                }
                                                else
                                                {
                                                    try
                                                    {
                                                        // pour source: lancement connext http
                                                        using (var ls = await ApiClientsManager.HttpClient.GetAsync(string.Format("{0}/photos/{1}", backupURL, no)).ConfigureAwait(false))
                                                        {
                                                            // A 404 becomes a clear "missing from backup" error;
                                                            // any other failure status throws with the response
                                                            // body as message.
                                                            if (ls.StatusCode == HttpStatusCode.NotFound)
                                                            {
                                                                throw new LException("La photo {0} est absente de la sauvegarde sécurisée !", no);
                                                            }
                                                            if (!ls.IsSuccessStatusCode)
                                                            {
                                                                throw new Exception(await ls.Content.ReadAsStringAsync().ConfigureAwait(false));
                                                            }
                                                            // Existing files for this number are deleted only
                                                            // after the response has proved successful.
                                                            MetierSequencePhoto.DeletePhotoFiles(this, no);
                                                            using (var m = await ls.Content.ReadAsStreamAsync().ConfigureAwait(false))
                                                            {
                                                                string ext = ".jpg";
                                                                if (ls.Content.Headers.Contains("Content-Disposition"))
                                                                {
                                                                    foreach (var hd in ls.Content.Headers.GetValues("Content-Disposition"))
                                                                    {
                                                                        // Takes the extension from the Content-Disposition
                                                                        // file name with quotes trimmed; ".jpg" is kept when
                                                                        // no usable name is found, and with several headers
                                                                        // the last non-empty extension wins.
                                                                        var fileExt = Path.GetExtension((System.Net.Http.Headers.ContentDispositionHeaderValue.Parse(hd).FileName ?? "").Trim('"'));
                                                                        if (!string.IsNullOrEmpty(fileExt)) ext = fileExt;
                                                                    }
                                                                }
                                                                await MetierSequencePhoto.SavePhotoFileFromStream(this, no, m, ext).ConfigureAwait(false);
                                                            }
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        var url = backupURL;
                                                        try
                                                        {
                                                            var segs = new Uri(backupURL).Segments;
                                                            if (segs.Length > 2)
                                                            {
                                                                url = backupURL.Replace(segs[1], "****/");
                                                            }
                                                        }
                                                        catch { }
                                                        throw new LException(ex, "Erreur lors du téléchargement de la photo {0} depuis le service de Backup {1}", no, url);
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception b)
                                        {
                                            // A failure on one photo is only a warning; the photo
                                            // is not queued again and the loop goes on with the
                                            // next one.
                                            tt.Logs.Warning(b, "erreur à la récupération de la photo n°{0} en taille {1}", no, ps.size);
                                        }
                                    }
                                }
                            }
                        }

                        (new PersistentData<string>(this, "mirroring-photo", null) { Data = null }).Flush();
                    }
                    catch (Exception pp)
                    {
                        // Errors outside the per-photo handler, including cancellation during the
                        // scan or the waits, land here, skip the clearing of the stored request
                        // and end the pass.
                        tt.Logs.Error(pp, "erreur générale de récupération des photos");
                    }
                }
            }
            finally
            {
                // Frees the repair slot so a later call can start a new pass.
                lock (_RepairPhotoMutex)
                {
                    RepairingPhotoTraitment = null;
                }
            }
        }
    }
}
