using System;
using System.IO;
using System.Xml.Serialization;

namespace RepClient.RepMessaging
{
    /// <summary>
    /// Connexions en cours sur le service (commande who)
    /// </summary>
    [Serializable]
    public class RepConnectedUsers
    {
        public RepConnectedUser[] Users = new RepConnectedUser[0];

        public void SaveAsXML(TextWriter writer)
        {
            new XmlSerializer(typeof(RepConnectedUsers)).Serialize(writer, this);
        }
    }
}
