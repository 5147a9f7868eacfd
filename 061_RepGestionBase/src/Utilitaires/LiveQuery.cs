using System;
using System.Collections.Generic;
using LoadResources;
using NetworkLayer.Comm;
using RepClient;
using RepClient.RepMessaging;
using TemplateObjet;

namespace RepGestionBase.Utilitaires
{
    /// <summary>
    /// A read query run on the base of the master service (TLR), as it is now, instead of on the
    /// replicated copy: a service sends it to its parent (command LIVEQUERY), which runs it if it
    /// is the master and hands it on to its own parent otherwise. The query runs in a read-only
    /// transaction.
    /// </summary>
    [Serializable]
    public class LiveQuery : SerializableXml<LiveQuery>
    {
        /// <summary>
        /// The query, a SELECT.
        /// </summary>
        public string Sql = "";

        /// <summary>
        /// Rows of a live query, each value as text (null for NULL).
        /// </summary>
        [Serializable]
        public class LiveResults : SerializableXml<LiveResults>
        {
            public List<string> Columns = new List<string>();
            public List<string[]> Rows = new List<string[]>();
        }

        public LiveQuery()
        {
        }

        public LiveQuery(string Sql)
        {
            this.Sql = Sql;
        }

        /// <summary>
        /// Asks the service at the other end of the link; throws its refusal.
        /// </summary>
        public LiveResults Query(ProgressTraitment QueryTraitment, RepStream Link)
        {
            RepMessage answer = Link.Send(QueryTraitment, VNWPacket.BuildQuery("LIVEQUERY", ToXml()));
            if (answer.AnswerCode != RepProtocol.CommandOk || answer.StringDatas.Count == 0)
                throw new LException("Requête refusée par le service parent : {0}", answer.ToString());
            return LiveResults.LoadFromXMLWithError(answer.StringDatas[0]);
        }
    }
}
