using System;
using TemplateObjet;

namespace IOLicence
{
    /// <summary>
    /// A seat token as the licence grants it: its kind, its unique identifier and the licence it
    /// belongs to. Stored as XML in rep_token.xml_def.
    /// </summary>
    [Serializable]
    public class OriginalToken : SerializableXml<OriginalToken>
    {
        public TokenKind Kind = TokenKind.Nothing;

        /// <summary>
        /// Unique identifier of the token within its licence.
        /// </summary>
        public string Uid = "";

        public string LicenceID = "";

        /// <summary>
        /// Time (UTC) after which the token no longer counts; null: never.
        /// </summary>
        public DateTime? Expiration;

        public bool IsExpired
        {
            get { return Expiration.HasValue && Expiration.Value < DateTime.UtcNow; }
        }

        /// <summary>
        /// Reads a token written by ToString.
        /// </summary>
        public static OriginalToken LoadFromXml(string xml)
        {
            return LoadFromXMLWithError(xml);
        }

        /// <summary>
        /// The XML form of the token.
        /// </summary>
        public override string ToString()
        {
            return ToXml();
        }
    }
}
