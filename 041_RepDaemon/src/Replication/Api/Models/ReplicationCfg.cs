/*
 * Per-session replication settings: the allied NUR, the accepted job types, and the store numbers
 * used when sending data, starting as an empty list.
 */
using RepCommon.Constantes;
using RepGestionBase;
using RepGestionBase.Replication;
using System.Collections.Generic;
using WebServiceCore.RestApi;
using PlugIns;
using RepGestionSQL;
using ICSharpCode.SharpZipLib.Zip;


namespace RepDaemon.Replication.Api.Models
{
    public class ReplicationCfg
    {
        /// <summary>Réplicateur allié</summary>
        public int NUR;
        /// <summary>Types d'envoi acceptés</summary>
        public JobTypes JobTypes;
        /// <summary>Liste des magasins de cette replication, pour l'envoi de données</summary>
        public List<long> NoMagasins = new List<long>();
    }
}
