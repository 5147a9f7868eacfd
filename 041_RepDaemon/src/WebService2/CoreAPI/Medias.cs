/*
 * Serves attachment files and photos over HTTP. FetchAttachment checks access, then looks for a
 * cached file under the zone's media tree through AttachmentHelper. On a miss, it either rebuilds
 * the file from base64 chunks stored in the database (when daemon.IsTLR) or downloads it from the
 * supervising service through Synchronoton's web API, saving it where the next lookup will find
 * it. FetchPhoto resolves a photo file through MetierSequencePhoto and serves it with cache
 * headers. FetchDiaporama serves the first photo returned by GetDiapoContain.
 */
using EmbeddedHttpServer.Core;
using norroZo.Utilitaire;
using RepCommon;
using RepCommon.Constantes;
using RepGestionBase;
using RepGestionSQL;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Net;
using TemplateObjet;
using WebServiceCore;
using WebServiceCore.API;
using static norroZo.Utilitaire.MetierSequencePhoto;

namespace RepDaemon.WebService2.CoreAPI
{
    [PHCAPIDoc("L'API Media permet d'obtenir ou de manipuler des médias de Polaris.")]
    public class Medias : IPHCAPI
    {
        /// <summary>
        /// Maps an attachment number to a directory with one level per decimal digit; for example,
        /// 407 gives ZonePath/medias/attachments/4/0/7, and the file inside is named 407 plus an
        /// extension. The path is computed once and cached. The filename cache stays null while no
        /// file exists, so each later read searches again.
        /// </summary>
        public class AttachmentHelper
        {
            string _NoAttachment;
            string _BasePath;
            string _AttachmentPath;
            string _AttachmentFilename;
            public string AttachmentPath
            {
                get
                {
                    // The first read creates the directory if it does not exist, so reading this
                    // property can write to disk.
                    if (_AttachmentPath == null)
                        _AttachmentPath = GetAttachmentPath();
                    return _AttachmentPath;
                }
            }
            public string BaseName { get { return _NoAttachment; } }
            public string AttachmentFilename
            {
                get
                {
                    // Looks for files named "number.*". If several match, the last one enumerated
                    // is kept.
                    if(_AttachmentFilename == null)
                    {
                        string dir = AttachmentPath;
                        foreach (string file in Directory.EnumerateFiles(dir, BaseName + ".*"))
                            _AttachmentFilename = Path.Combine(dir, file);
                    }
                    return _AttachmentFilename;
                }
            }

            public AttachmentHelper(RepDaemon daemon, ulong noAttachement)
            {
                _NoAttachment = noAttachement.ToString();
                _BasePath = daemon.Config.ZonePath;
            }

            string GetAttachmentPath()
            {
                string res = Path.Combine(_BasePath, "medias", "attachments");
                string adjusted = _NoAttachment;
                for(int i = 0; i < adjusted.Length; i++)
                {
                    char c = adjusted[i];
                    res = Path.Combine(res, c.ToString());
                }
                if (!Directory.Exists(res))
                    Directory.CreateDirectory(res);
                return res;
            }

            public void Delete()
            {
                if(AttachmentFilename != null)
                {
                    string filename = Path.Combine(AttachmentPath, AttachmentFilename);
                    if (File.Exists(filename))
                        File.Delete(filename);
                }
            }

            /// <summary>
            /// Rebuilds the file from the database. The type column is appended to the number as
            /// the extension, any existing local file is removed, and the piece_jointe_data rows
            /// are decoded from base64 and written in ordre order. Returns the file path, or null
            /// when no bytes were written.
            /// </summary>
            public string RappatriementDepuisBase(ContexteMetier ctx)
            {
                string extension = "";
                // If several rows match, the last type read is used; if none match, the extension
                // stays empty.
                ctx.SQLReader($"SELECT type FROM piece_jointe WHERE no_piece_jointe = {_NoAttachment}", (row) =>
                {
                    extension = row.DataReader.GetString(0);
                });
                int len = 0;
                Delete();
                string target = Path.Combine(AttachmentPath, _NoAttachment.ToString() + extension);
                using (FileStream attachmentFile = File.Create(target))
                    ctx.SQLReader($"SELECT data FROM piece_jointe_data WHERE no_piece_jointe = {_NoAttachment} ORDER BY ordre", (row) =>
                {
                    string txt = row.DataReader.GetString(0);
                        // Null or empty chunks are skipped and add nothing to len.
                        if (txt != null && txt != "")
                        {
                            byte[] bfs = Convert.FromBase64String(txt);
                            attachmentFile.Write(bfs, 0, bfs.Length);
                            len += bfs.Length;
                        }
                });
                // len counts decoded bytes. An empty result deletes the empty file created above.
                if (len == 0)
                {
                    File.Delete(target);
                    return null;
                }
                // The stored chunks are deleted only after the file has been written with data.
                ctx.SQLReader($"DELETE FROM piece_jointe_data WHERE no_piece_jointe = {_NoAttachment}");
                return target;
            }
        }

        [PHCAPIMethodDoc("Obtient la pièce-jointe souhaitée")]
        [PHCAPI(isServiceOnly: true, AccessRights = "REPSERVICE OR Droit:Connected")]
        public void FetchAttachment(HttpResponse response, ProgressTraitment fetchTraitment, RepDaemon daemon,
            [PHCAPIParamDoc("Numéro de la pièce jointe que vous souhaitez obtenir")] ulong noAttachment)
        {
            // Without a session, the response asks the client to authenticate.
            WebServiceSession session = response.Request.Session as WebServiceSession;
            if(session == null)
            {
                response.ConfigureResponseAuth("Une connexion est requise pour accéder à cette fonction.");
                return;
            }
            if(!session.IsService)
            {
                bool access = false;
                // A profile session gets access only if the attachment is linked to an imessage of
                // that profile; any returned row grants it. Non-service sessions that are not
                // profiles, or have no No, are always refused.
                if(session.IsProfil && session.No != null)
                {
                    using(var ctx = daemon.CreateContext(fetchTraitment))                  
                    ctx.SQLReader(string.Format(@"SELECT pji.no_piece_jointe_imessage
                                                        FROM piece_jointe_imessage AS pji
                                                        LEFT JOIN imessageprofil as m ON (m.no_imessage = pji.no_imessage)
                                                        WHERE pji.no_piece_jointe = {0} AND no_profil = {1}", noAttachment, session.No), (row) =>
                    {
                        access = true;
                    });
                }
                if(!access)
                {
                    response.ConfigureResponse(HttpStatusCode.Forbidden);
                    return;
                }
            }

            AttachmentHelper helper = new AttachmentHelper(daemon, noAttachment);
            string fileName = helper.AttachmentFilename;
            if (fileName == null)
            {
                // On this daemon the file is rebuilt from the local database. Other daemons fetch
                // it from the supervising service.
                if (daemon.IsTLR)
                {
                    using (var ctx = daemon.CreateContext(fetchTraitment))
                        fileName = helper.RappatriementDepuisBase(ctx);
                }
                else
                {
                    // When the link to the supervising service is down, the request gets 503
                    // without trying to download.
                    if (!daemon.Synchronoton.Connected)
                    {
                        response.ResponseCode = HttpStatusCode.ServiceUnavailable;
                        return;
                    }
                    try
                    {
                        // Calls the same endpoint on the remote service. The local name is the
                        // number, a dot and the extension derived from the response Content-Type,
                        // saved in the helper's directory so later calls find it.
                        using (var resp = daemon.Synchronoton.WebAPI.Get(fetchTraitment, $"Medias.FetchAttachment?noAttachment={noAttachment}"))
                        {
                            using (var remoteStream = resp.GetResponseStream())
                            {
                                fileName = Path.Combine(helper.AttachmentPath, noAttachment.ToString())
                                    + "." + HttpResource.GetExtensionFromContentType(resp.GetResponseHeader("Content-Type"));
                                try
                                {
                                    using (var localStream = File.Create(fileName))
                                    {
                                        fetchTraitment.Copy(remoteStream, localStream);
                                    }
                                }
                                catch
                                {
                                    // A partly written file is removed before rethrowing, so a
                                    // failed download is never served later from the cache.
                                    File.Delete(fileName);
                                    throw;
                                }
                            }
                        }
                    } catch(WebException ex)
                    {
                        // An HTTP error from the remote service is logged and passed on to the
                        // client. Errors that carry no HTTP response are rethrown.
                        if (ex.Response is HttpWebResponse)
                        {
                            response.Request.Logs.Warning(ex, "impossible de télécharger la pièce jointe n°{0} depuis le service superviseur", noAttachment);
                            response.ConfigureResponseError(ex);
                            return;
                        }
                        else
                            throw;
                    }
                }
            }
            // fileName is null when the database rebuild found no data, which answers 404.
            if (fileName != null && File.Exists(fileName))
            {
                response.SetContentDisposition(Path.GetFileName(fileName));
                // Clients may cache the file for one day (3600 × 24 = 86400 seconds).
                response.ConfigureResponseFile(fileName, null, HttpStatusCode.OK, 3600 * 24);
            }
            else
                response.ConfigureResponse(HttpStatusCode.NotFound);
        }

        [PHCAPIMethodDoc("Obtient la photo souhaitée")]
        [PHCAPI(isServiceOnly: true)]
        public void FetchPhoto(HttpResponse response, ContexteReplicateur ctx,
            [PHCAPIParamDoc("Numéro de la photo que vous souhaitez obtenir")] long noPhoto,
            [PHCAPIParamDoc("Taille de l'image souhaitée, si non spécifiée, renvoi la taille paramétrée sur le système")] PhotoSize? photoSize = null
            )
        {
            string fileName = MetierSequencePhoto.GetPhotoFile(ctx, noPhoto, photoSize);
            // GetPhotoFile's empty-string result is answered with 503. A null result or a missing
            // file is answered with 404 below.
            if (fileName == "")
            {
                response.ResponseCode = HttpStatusCode.ServiceUnavailable;
                return;
            }
            if (fileName == null || !File.Exists(fileName))
            {
                response.ResponseCode = HttpStatusCode.NotFound;
                return;
            }
            response.ContentType = HttpResource.GetContentTypeFromFileExtension(Path.GetExtension(fileName));
            response.AcceptRanges = true;
            // A MaxAge already set on the response is kept; otherwise it is set to one day.
            if (response.MaxAge == 0)
                response.MaxAge = 3600 * 24;
            // When this call returns true, the method returns without attaching the file.
            if (response.AssureNotModifiedOnResourceFromFilename(fileName))
                return;
            response.ConfigureResponseFile(fileName, null, HttpStatusCode.OK, 3600 * 24);
        }

        [PHCAPIMethodDoc("Obtient la photo représentative du diaporama souhaité")]
        [PHCAPI(isServiceOnly: true)]
        public void FetchDiaporama(HttpResponse response, ContexteReplicateur ctx,
            [PHCAPIParamDoc("Numéro du diaporama que vous souhaitez obtenir")] long noDiaporama,
            [PHCAPIParamDoc("Taille de l'image")] PhotoSize photoSize = default(PhotoSize))
        {
            // Only the first photo, the one with the lowest index, is served. An empty slideshow
            // answers 404.
            foreach(PhotoInfos contain in GetDiapoContain(ctx.Daemon as RepDaemon, ctx, noDiaporama))
            {
                FetchPhoto(response, ctx, Convert.ToInt64(contain.NoPhoto), photoSize);
                return;
            }
            response.ResponseCode = HttpStatusCode.NotFound;
        }

        /// <summary>
        /// One slideshow entry. NoPhoto is a string and is converted to long before being passed to
        /// FetchPhoto.
        /// </summary>
        [Description("Description d'une photo de diaporama")]
        public class PhotoInfos
        {
            [Description("Index de la photo dans son diaporama")]
            public int Index;
            [Description("Numéro interne de la photo")]
            public string NoPhoto;
            [Description("Hash de la photo")]
            public string MD5;
            [Description("Taille de la photo")]
            public int Size;
        }

        /// <summary>
        /// Lists a slideshow's photos in index order. The ph.quarantaine = 0 filter drops entries
        /// whose photo is quarantined, and also those with no matching photo row, since the joined
        /// value is then NULL. noDiaporama fills the {0} placeholder through SqlForEach's
        /// arguments.
        /// </summary>
        [PHCAPIMethodDoc("Obtient la liste des numéros de photos, dans l'ordre, d'un diaporama précis", null, "Liste des informations sur les photos qui composent le diaporama souhaité")]
        [PHCAPI(isServiceOnly: true)]
        public List<PhotoInfos> GetDiapoContain(RepDaemon daemon, ContexteReplicateur ctx,
            [PHCAPIParamDoc("Numéro du diaporama dont vous souhaitez obtenir la liste des photos")] long noDiaporama)
        {
            List<PhotoInfos> results = new List<PhotoInfos>();

            ctx.SqlForEach(@"SELECT ls.index, ls.no_photo, ph.md5, ph.size FROM listesequencephoto AS ls LEFT JOIN photo AS ph ON (ph.no_photo = ls.no_photo) WHERE ls.no_sequencephoto = {0} AND ph.quarantaine = 0 ORDER BY index", (reader) =>
            {
                PhotoInfos infos = new PhotoInfos();
                // Reader columns are read by position in the SELECT order: index, no_photo, md5,
                // size.
                infos.Index = reader.GetInt32(0);
                infos.NoPhoto = reader.GetString(1);
                infos.MD5 = reader.GetString(2);
                infos.Size = reader.GetInt32(3);
                results.Add(infos);
            }, noDiaporama);

            return results;
        }
    }
}
