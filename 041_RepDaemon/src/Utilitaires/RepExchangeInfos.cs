/*
 * Plain data record serialized through SerializableXml; its string fields start empty rather than
 * null, while the other fields keep their type defaults until set.
 */
namespace RepDaemon.Utilitaires
{
    using TemplateObjet;

    using RepCommon.Constantes;

    public class RepExchangeInfos : SerializableXml<RepExchangeInfos>
    {
        public string UseThisLicence = "";

        public RepActions Actions;
        public string ServiceName = "";
        public string ReplicationMap = "";
        public int RemoteNUR;
        public bool UseProxySync = false;
        public string WebAccessSessionID = "";
    }
}
