using System;
using System.Collections.Generic;

namespace IOLicence
{
    /// <summary>
    /// A customer's licence: the options it grants, the client specifics it enables and the
    /// number of stores. A new licence grants nothing; no licence file can be loaded here.
    /// </summary>
    public class IOLicence
    {
        readonly Dictionary<IOLicenceOptions, string> _Options = new Dictionary<IOLicenceOptions, string>();
        readonly HashSet<string> _Specifics = new HashSet<string>();
        readonly List<OriginalToken> _OriginalTokens = new List<OriginalToken>();

        /// <summary>
        /// Seat tokens the licence grants; none while no licence is loaded.
        /// </summary>
        public IEnumerable<OriginalToken> OriginalTokens
        {
            get { return _OriginalTokens; }
        }

        /// <summary>
        /// Number of tokens the licence grants, for every kind (0 for the kinds it does not grant).
        /// </summary>
        public Dictionary<TokenKind, int> NbOriginalTokens()
        {
            var result = new Dictionary<TokenKind, int>();
            foreach (TokenKind kind in Enum.GetValues(typeof(TokenKind)))
                result[kind] = 0;
            foreach (var token in _OriginalTokens)
                result[token.Kind]++;
            return result;
        }

        /// <summary>
        /// Identifier (root name) of the licence; empty while none is loaded.
        /// </summary>
        public string LicenceID { get; private set; } = "";

        /// <summary>
        /// Name of the customer the licence is granted to; empty while none is loaded.
        /// </summary>
        public string Name { get; private set; } = "";

        /// <summary>
        /// Number of stores the licence covers.
        /// </summary>
        public int Magasins { get; private set; }

        public bool ContainsAll(params IOLicenceOptions[] options)
        {
            return Array.TrueForAll(options, _Options.ContainsKey);
        }

        /// <summary>
        /// Specifics are compared in lower case.
        /// </summary>
        public bool ContainsAllSpecifics(params string[] specifics)
        {
            return Array.TrueForAll(specifics, s => _Specifics.Contains(s.ToLower()));
        }
    }
}
