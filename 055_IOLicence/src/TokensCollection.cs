using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace IOLicence
{
    /// <summary>
    /// The seat tokens of a licence that a replication service knows, one per Uid.
    /// </summary>
    public class TokensCollection : IEnumerable<Token>
    {
        readonly IOLicence _Licence;
        readonly List<Token> _Tokens = new List<Token>();

        public TokensCollection() : this(null)
        {
        }

        /// <param name="licence">The licence whose tokens CreateFromOriginals takes.</param>
        public TokensCollection(IOLicence licence)
        {
            _Licence = licence;
        }

        public int Count
        {
            get { lock (_Tokens) return _Tokens.Count; }
        }

        /// <summary>
        /// The token of the collection that is the same as this one, or null.
        /// </summary>
        public Token this[Token token]
        {
            get { lock (_Tokens) return _Tokens.FirstOrDefault(t => t.Equals(token)); }
        }

        /// <summary>
        /// Adds the token unless the collection already has it.
        /// </summary>
        public void Add(Token token)
        {
            lock (_Tokens)
                if (!_Tokens.Contains(token))
                    _Tokens.Add(token);
        }

        public bool Remove(Token token)
        {
            lock (_Tokens)
                return _Tokens.Remove(token);
        }

        public bool Contains(Token token)
        {
            lock (_Tokens)
                return _Tokens.Contains(token);
        }

        /// <summary>
        /// Adds, free, every token the licence grants.
        /// </summary>
        public void CreateFromOriginals()
        {
            if (_Licence == null)
                return;
            foreach (var original in _Licence.OriginalTokens)
                Add(new Token(original));
        }

        /// <summary>
        /// Takes the expired tokens out of the collection and returns them.
        /// </summary>
        public Token[] PurgeExpiredTokens()
        {
            lock (_Tokens)
            {
                var expired = _Tokens.Where(t => t.OriginalToken.IsExpired).ToArray();
                foreach (var token in expired)
                    _Tokens.Remove(token);
                return expired;
            }
        }

        /// <summary>
        /// Number of tokens of each kind whose state has one of the flags asked; every kind is
        /// listed, with 0 when it has none.
        /// </summary>
        public Dictionary<TokenKind, int> NbTokens(TokenState states)
        {
            var result = new Dictionary<TokenKind, int>();
            foreach (TokenKind kind in Enum.GetValues(typeof(TokenKind)))
                result[kind] = 0;
            lock (_Tokens)
                foreach (var token in _Tokens)
                    if ((token.State & states) != 0)
                        result[token.OriginalToken.Kind]++;
            return result;
        }

        /// <summary>
        /// The counts that are not 0, as "Kind: n" joined by commas; "aucun" when all are 0.
        /// </summary>
        public static string ShowTokens(Dictionary<TokenKind, int> counts)
        {
            var shown = counts.Where(c => c.Value != 0).Select(c => c.Key + ": " + c.Value).ToArray();
            return shown.Length == 0 ? "aucun" : string.Join(", ", shown);
        }

        /// <summary>
        /// Enumerates a copy, so the collection may change meanwhile.
        /// </summary>
        public IEnumerator<Token> GetEnumerator()
        {
            lock (_Tokens)
                return _Tokens.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
