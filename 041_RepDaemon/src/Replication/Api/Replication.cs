/*
 * Exposes replication operations as REST endpoints, each receiving the caller's WebServiceSession
 * and a ContexteReplicateur alongside its documented parameters. PostBddSync is the main path: it
 * checks that the caller is a service session, asks BddSyncBuilder for the sync archive, makes
 * sure the session's UnifiedID can read that file, and returns its path relative to the configured
 * zone. GetOperation looks up one row of the operations table, and GetTest pushes a burst of
 * identical update instructions into the replicator queue.
 */
using System;
using WebServiceCore.RestApi;
using RepGestionBase;
using EmbeddedHttpServer.Core;
using EmbeddedHttpServer.Exceptions;
using System.Net;
using System.IO;
using RepCommon.Constantes;
using RepGestionBase.Replication;
using System.Threading.Tasks;
using RepDaemon.Replication.Api.Models;
using RepDaemon.Utilitaires;
using RepDaemon.WebService2;
using RepGestionBase.Utilitaire;

namespace RepDaemon.Replication.Api
{
    /// <summary>
    /// Ressource de réplication
    /// </summary>
    public class Replication : IRestAPI
    {
        /// <summary>
        /// Non-service sessions get 403, and a missing archive gets 503 so the caller can retry
        /// later.
        /// </summary>
        [RestApi, RestApiDoc("Obtient l'archive de base de données nécessaire à la synchronisation du poste connecté")]
        public async Task<RestApiResult<BddSyncResponse>> PostBddSync(HttpRequest request, RepDaemon service, ContexteReplicateur ctx, WebServiceSession session,
                                                                      [RestApiBodyParam, RestApiDoc("Configuration de la synchronisation")] BddSyncOptions options)
        {
            // The session check comes before any archive work, so unauthorised callers never start
            // archive preparation.
            if(!session.IsService)
            {
                return new RestApiResult(HttpStatusCode.Forbidden);
            }

            BddSyncBuilder builder = new BddSyncBuilder(service);
            // A null filename means the archive is still being built; the session number is
            // converted to a long to identify the requesting post.
            string archiveFileName = await builder.GetArchiveFilename(ctx, Convert.ToInt64(session.No), true).ConfigureAwait(false);
            if(archiveFileName == null)
            {
                return new RestApiResult(HttpStatusCode.ServiceUnavailable, "L'archive de synchronisation est en cours de préparation, veuillez patienter...");
            }
            var acl = ACLHandler.LoadForFile(archiveFileName);
            // The rights are masked with Read, so only the Read bit counts: a caller holding only
            // Write masks to zero, fails the test and is then granted Read.
            if ((acl.WhatCanIDo(request.RemoteEndpoint.Address, session.UnifiedID) & ACLHandler.AccessRight.Read) != ACLHandler.AccessRight.Read)
            {
                // l'utilisateur n'a pas accès, on modifie les ACL pour lui permettre de consulter l'archive et on force l'usage de l'UnifiedID
                acl.AllowFor(ACLHandler.AccessRight.Read, session.UnifiedID).ApplyForFile(archiveFileName);
            }
            // Turns the absolute path into a zone-relative URL path: with ZonePath "C:\zone" and
            // file "C:\zone\sync\a.zip" on Windows, the result is "/sync/a.zip". Replace removes
            // every occurrence of ZonePath, not just a leading one.
            archiveFileName = archiveFileName.Replace(service.Config.ZonePath, "").Replace(Path.DirectorySeparatorChar, '/').Replace(Path.AltDirectorySeparatorChar, '/');
            // on encapsule la réponse et on retourne.
            return new RestApiResult<BddSyncResponse>(new BddSyncResponse { ArchiveName = archiveFileName }, HttpStatusCode.OK);
        }

        /// <summary>Obtient la config de la session</summary>
        private ReplicationCfg GetCfg(WebServiceSession session)
        {
            // The session argument is not read; each call returns a new default ReplicationCfg.
            return new ReplicationCfg();
        }

        [RestApi, RestApiDoc("Test de rappatriement de réplication")]
        public void GetTest(WebServiceSession session, ContexteReplicateur ctx, [RestApiDoc("Priorité souhaitée")] RepPriorities priority)
        {
            // Like PostBddSync, this endpoint is limited to service sessions, but it signals
            // refusal by throwing instead of returning a result.
            if (!session.IsService)
                throw new HttpErrorException(HttpStatusCode.Forbidden);
            // One instruction object is built once and reused for every send below.
            InstructionUpdate upd = new InstructionUpdate("profil", new[] { new RepGestionBase.Replication.Field("utilisateur", "admin") }, "16384");
            // Queues the same instruction 1000 times at the requested priority, with
            // JobTypes.LocalOrChild.
            for (int i = 0; i < 1000; i++)
            {
                ctx.SendToReplicateur(upd, priority, JobTypes.LocalOrChild);
            }
        }

        /// <summary>Obtient une opération</summary>
        [RestApi, RestApiDoc("Obtient une opération spécifique")]
        public RepJob GetOperation(WebServiceSession session, ContexteReplicateur ctx, [RestApiDoc("Numéro d'opération")] long noOperation)
        {
            ReplicationCfg cfg = GetCfg(session);
            RepJob result = null;
            // The callback builds a RepJob from the current reader row; if it never runs, result
            // stays null and the caller receives 404.
            ctx.SQLReader($"SELECT * FROM operations WHERE op_id = {noOperation}", r =>
            {
                result = new RepJob(r.DataReader);
            });
            if (result != null)
                return result;
            else
                throw new HttpErrorException(HttpStatusCode.NotFound, "Opération non trouvée");
        }

        /// <summary>Obtient un stream d'opérations</summary>
        [RestApi(ContentType = "application/octet-stream; type=polaris-rep-stream"), RestApiDoc("Obtient un flux d'opérations de ce service")]
        public void GetOperationsStream(WebServiceSession session, HttpResponse response, ContexteReplicateur ctx, [RestApiDoc("Dernier numéro d'opération obtenu")] long noOperation,
                                        [RestApiDoc("Priorité souhaitée")] RepPriorities priority)
        {
            ReplicationCfg cfg = GetCfg(session);
            // Callers reaching a context whose IsTLR is false are refused with 403 and a message
            // pointing to the main replication service.
            if (!ctx.IsTLR)
            {
                throw new HttpErrorException(HttpStatusCode.Forbidden, "Cette opération n'est disponible que sur le service de réplication principal");
            }
            throw new NotSupportedException();
        }

        /// <summary>Envoi un stream d'opérations</summary>
        [RestApi, RestApiDoc("Envoi un flux d'opérations et de pièces jointes à ce service")]
        public void PostOperationsStream(WebServiceSession session, ContexteReplicateur ctx, [RestApiParam(Location = ParamLocation.Body)]Stream dataStream)
        {
            ReplicationCfg cfg = GetCfg(session);
            throw new NotSupportedException();
        }

        /// <summary>Envoi d'une opération</summary>
        [RestApi, RestApiDoc("Envoi une opération à ce service")]
        public void PostOperation(WebServiceSession session, ContexteReplicateur ctx, [RestApiDoc("Opération"), RestApiParam(Location = ParamLocation.Body)]RepJob repJob)
        {
            ReplicationCfg cfg = GetCfg(session);
            throw new NotSupportedException();
        }

        /// <summary>Envoi d'une PJ</summary>
        [RestApi, RestApiDoc("Envoi une pièce jointe à ce service")]
        public void PostAttachment(WebServiceSession session, ContexteReplicateur ctx, [RestApiDoc("Identificateur de la PJ")] long attachmentId,
                                   [RestApiDoc("Données lues"), RestApiParam(Location = ParamLocation.Body)] Stream data)
        {
            ReplicationCfg cfg = GetCfg(session);
            throw new NotSupportedException();
        }
    }
}
