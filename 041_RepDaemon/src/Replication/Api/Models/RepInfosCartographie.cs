/*
 * Plain data models returned by the replication API, describing queued operations, per-service map
 * state, throughput statistics and the overall replication status. They use public fields tagged
 * with Description attributes for API documentation, and nested objects and lists start
 * pre-allocated so a fresh instance serializes without nulls.
 */
using RepGestionBase.Replication;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace RepDaemon.Replication.Api.Models
{
    /// <summary>
    /// Common fields shared by the detailed InfoOperations.
    /// </summary>
    [Description("Information sur la cartographie de la réplication")]
    public class InfoOperationBase
    {
        [Description("Identifiant de l'opération")]
        public ulong Id;
        [Description("Priorité de l'opération")]
        public int Priority;
        [Description("Nom normalisé de l'opération")]
        public string Name;
    }
    [Description("Information sur la cartographie de la réplication")]
    public class InfoOperations : InfoOperationBase
    {
        [Description("Date de réception de l'opération")]
        public DateTime Date;
        /// <summary>
        /// Kept as a signed 64-bit number, unlike the unsigned Id above.
        /// </summary>
        [Description("Numéro de traitement (OA)")]
        public Int64 LOA;
        /// <summary>
        /// Raw numeric type; TypeName carries the readable form of the same value.
        /// </summary>
        [Description("Type de l'opération")]
        public int Type;
        [Description("Type de l'opération en représentation humaine")]
        public string TypeName;
        /// <summary>
        /// An array that may be null if never assigned, unlike the lists in RepInfosMap.
        /// </summary>
        [Description("Magasisn concernés")]
        public string[] Magasins;
        [Description("Erreur")]
        public string ErrorMsg;
        [Description("Description XML de l'opération")]
        public string XML;
    }
    /// <summary>
    /// One entry per service; the four counters split its pending operations by priority queue,
    /// counted from DateMap onward.
    /// </summary>
    [Description("Information sur un élément cartographique de la réplication")]
    public class RepInfosMapItem
    {
        [Description("Nom/url du service")]
        public string Service;
        [Description("Date de la carte")]
        public DateTime DateMap;
        /// <summary>
        /// The counters are unsigned and cannot carry a sentinel value, unlike the signed totals in
        /// RepInfos.
        /// </summary>
        [Description("Nombre d'opération dans la file Urgente depuis la date de la carte")]
        public ulong Urgent;
        [Description("Nombre d'opération dans la file Haute depuis la date de la carte")]
        public ulong High;
        [Description("Nombre d'opération dans la file Moyenne depuis la date de la carte")]
        public ulong Medium;
        [Description("Nombre d'opération dans la file Basse depuis la date de la carte")]
        public ulong Low;
    }
    /// <summary>Informations sur la cartographie</summary>
    [Description("Information sur la cartographie de la réplication")]
    public class RepInfosMap
    {
        [Description("Plus ancienne opération")]
        public string OldestOp;
        /// <summary>
        /// Initialized to empty lists, so a RepInfosMap that is never filled still serializes as
        /// empty collections.
        /// </summary>
        [Description("Etat des services")]
        public List<RepInfosMapItem> MapStates = new List<RepInfosMapItem>();
        [Description("Liste des services de réplication bloquant la purge; i.e. n'ayant pas rappatrié les opérations")]
        public List<string> BarriersRep = new List<string>();
    }
    /// <summary>
    /// Both rates are whole numbers per second.
    /// </summary>
    [Description("Éléméent de statistiques de réplication")]
    public class RepInfosStatItem
    {
        [Description("Taille par seconde")]
        public long SizePerSecond;
        [Description("Nombre par seconde")]
        public long NbPerSecond;
    }
    /// <summary>Informations sur la cartographie</summary>
    [Description("Statistiques de réplication")]
    public class RepInfosStat
    {
        /// <summary>
        /// Every direction starts with its own zeroed item, so unfilled statistics read as zero
        /// rather than null.
        /// </summary>
        [Description("Vitesse totale des opérations")]
        public RepInfosStatItem OperationStatsAll = new RepInfosStatItem();
        [Description("Vitesse des opérations en entrée")]
        public RepInfosStatItem OperationStatsAllIn = new RepInfosStatItem();
        [Description("Vitesse des opérations en sortie")]
        public RepInfosStatItem OperationStatsAllOut = new RepInfosStatItem();
        [Description("Vitesse des opérations provenant des terminaux d'accès")]
        public RepInfosStatItem OperationStatsInFromBO = new RepInfosStatItem();
        [Description("Vitesse des opérations provenant des enfants")]
        public RepInfosStatItem OperationStatsInFromChilds = new RepInfosStatItem();
        [Description("Vitesse de distribution des opérations vers les enfants")]
        public RepInfosStatItem OperationStatsOutToChild = new RepInfosStatItem();
        [Description("Vitesse d'envoi des opérations aux parents")]
        public RepInfosStatItem OperationStatsOutToParent = new RepInfosStatItem();
        [Description("Vitesse de réception des opérations du parent")]
        public RepInfosStatItem OperationStatsInFromParent = new RepInfosStatItem();
    }
    /// <summary>
    /// Top-level status of the local replication service, holding connection, backlog and progress
    /// figures plus nested map and statistics objects.
    /// </summary>
    [Description("Information sur la réplication")]
    public class RepInfos
    {
        [Description("Nom du service de réplication")]
        public string LocalName;
        [Description("Numéro Unique de Réplication du site local")]
        public int LocalNUR;
        [Description("Nom du service de réplication distant")]
        public string RemoteName;
        /// <summary>
        /// Signed so it can carry the special values listed in its description; readers must check
        /// for them before treating it as an identifier.
        /// </summary>
        [Description("Numéro Unique de Réplication du site distant, -1 si réplicateur superviseur, 0 si non connecté")]
        public int RemoteNUR;
        [Description("Envoyer les données au service superviseur")]
        public bool PropagateUpload;
        [Description("Recevoir les données du service superviseur")]
        public bool PropagateDownload;
        [Description("Temps en secondes avant prochaine tentative de reconnexion au service superviseur")]
        public int ReconnectDelay;
        [Description("Ancien mode de revisite des opérations")]
        public bool ModeRevue;
        [Description("Ancien mode de revisite des opérations : progression : nombre d'éléments traités")]
        public int ModeRevueProgressDone;
        /// <summary>
        /// A value of 0 can mean initialization is still in progress, so any progress ratio must
        /// guard against dividing by zero.
        /// </summary>
        [Description("Ancien mode de revisite des opérations : progression : nombre d'éléments à traiter au total, 0 pour initialisation en cours")]
        public int ModeRevueProgressToDo;
        [Description("Nombre d'opération traitées par secondes au total")]
        public double OperationsPerSecond;
        [Description("Dernier numéro d'opération distribué")]
        public ulong LastOPID;
        [Description("Nombre d'Ordres d'Arrivées bloqués")]
        public int LockedOA;
        /// <summary>
        /// This field and the two below use -1 while the figure is still being computed, so readers
        /// must exclude negative values before summing or displaying them.
        /// </summary>
        [Description("Nombre d'opérations dans la queue de réplication, -1 pour calcul en cours")]
        public int NbOperationsInQueue;
        [Description("Taille de la queue d'opérations, -1 pour calcul en cours")]
        public double OperationsQueueSize;
        [Description("Nombre d'opérations en erreur, -1 pour calcul en cours")]
        public int NbOperationsInError;
        /// <summary>
        /// Pre-allocated so a fresh RepInfos always carries map and statistics objects.
        /// </summary>
        [Description("Information sur l'état de la carte de réplication")]
        public RepInfosMap MapInfos = new RepInfosMap();
        [Description("Statistiques de réplication")]
        public RepInfosStat Stats = new RepInfosStat();
    }
}
