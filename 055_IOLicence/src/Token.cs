using System;

namespace IOLicence
{
    /// <summary>
    /// A seat token as a replication service works with it: the token the licence granted and
    /// where it is now. Two tokens are the same when their licence token has the same Uid.
    /// </summary>
    public class Token
    {
        public OriginalToken OriginalToken { get; private set; }

        public TokenState State { get; set; } = TokenState.Free;

        /// <summary>
        /// Row of the token in rep_token ("" until it is read from there).
        /// </summary>
        public string NoInterne { get; set; } = "";

        /// <summary>
        /// Store and till of the session that holds the token ("" when none).
        /// </summary>
        public string NoMagasin { get; set; } = "";
        public string CodeCaisse { get; set; } = "";

        public Token(OriginalToken originalToken)
        {
            OriginalToken = originalToken ?? throw new ArgumentNullException(nameof(originalToken));
        }

        /// <summary>
        /// The licence token in its XML form, as rep_token.xml_def keeps it.
        /// </summary>
        public string SaveToXml()
        {
            return OriginalToken.ToString();
        }

        public override bool Equals(object obj)
        {
            return obj is Token other && other.OriginalToken.Uid == OriginalToken.Uid;
        }

        public override int GetHashCode()
        {
            return (OriginalToken.Uid ?? "").GetHashCode();
        }

        public override string ToString()
        {
            return OriginalToken.Kind + " " + OriginalToken.Uid;
        }
    }
}
