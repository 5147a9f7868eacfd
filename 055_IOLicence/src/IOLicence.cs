using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using LoadResources;

namespace IOLicence
{
    /// <summary>
    /// A customer's licence: the options it grants, the client specifics it enables and the
    /// number of stores. A new licence grants nothing; no licence file can be loaded here.
    /// <para>A licence is sealed by the publisher: reading one needs the publisher's key, which is
    /// not present, so every load refuses (LException) and the licence stays empty.</para>
    /// </summary>
    public class IOLicence
    {
        /// <summary>
        /// Public key of the publisher, that checks what it signs (licences, update archives,
        /// maintenance access grants). Not present here: null.
        /// </summary>
        public static RSACryptoServiceProvider ZALVARENPublicKey { get; } = null;

        /// <summary>
        /// Private key of the publisher, present only on its own machines. Not present here: null.
        /// </summary>
        public static RSACryptoServiceProvider ZALVARENPrivateKey { get; } = null;

        /// <summary>
        /// Reads the licence file. Its seal can only be checked with the publisher's key, which
        /// is not present: every licence file is refused.
        /// </summary>
        public void LoadLicenceFromDisk(string fileName)
        {
            throw new LException("La licence «{0}» ne peut être chargée : la clé de l'éditeur n'est pas présente pour en vérifier le sceau", fileName);
        }

        /// <summary>
        /// Reads a licence given as text (install command, licence server). Refused, as
        /// LoadLicenceFromDisk.
        /// </summary>
        public void LoadLicenceFromString(string licenceXml)
        {
            throw new LException("La licence reçue ne peut être chargée : la clé de l'éditeur n'est pas présente pour en vérifier le sceau");
        }

        /// <summary>
        /// Text of the loaded licence, as stored in licence.xml; "" while none is loaded.
        /// </summary>
        public string LicenceXML { get; private set; } = "";

        /// <summary>
        /// Part of the licence that a service shares with the services it serves; "" while none
        /// is loaded.
        /// </summary>
        public string LicencePartialShareXML { get; private set; } = "";

        /// <summary>
        /// Digest of the licence text, that two services compare to tell whether they run the same
        /// licence; "" while none is loaded.
        /// </summary>
        public string LicenceMD5
        {
            get { return LicenceXML == "" ? "" : Md5Hash.HexaHash(System.Text.Encoding.UTF8.GetBytes(LicenceXML)); }
        }

        /// <summary>
        /// Secret the licence shares with the licence server; "" while none is loaded.
        /// </summary>
        public string Passphrase { get; private set; } = "";

        /// <summary>
        /// Software release the licence is for ("vN"); "" while none is loaded.
        /// </summary>
        public string Release { get; private set; } = "";

        /// <summary>
        /// Major version of the release the licence is for; 0 while none is loaded.
        /// </summary>
        public int ReleaseInt
        {
            get
            {
                int release;
                return Release.StartsWith("v") && int.TryParse(Release.Substring(1), out release) ? release : 0;
            }
        }

        /// <summary>
        /// Highest software version the licence allows; 0.0 while none is loaded, so that no
        /// version is allowed.
        /// </summary>
        public Version VersionMax { get; private set; } = new Version(0, 0);

        DateTime _ExpirationDate = DateTime.MinValue;

        /// <summary>
        /// Date the licence ends; DateTime.MinValue when it has none (as the empty licence).
        /// </summary>
        public DateTime GetExpirationDate()
        {
            return _ExpirationDate;
        }

        /// <summary>
        /// The licence allows nothing any more: it has ended, or none is loaded.
        /// </summary>
        public bool IsDisallowed()
        {
            if (LicenceXML == "")
                return true;
            return _ExpirationDate != DateTime.MinValue && _ExpirationDate < DateTime.Now;
        }

        /// <summary>
        /// The licence grants this option.
        /// </summary>
        public bool HaveOption(IOLicenceOptions option)
        {
            return _Options.ContainsKey(option);
        }

        /// <summary>
        /// Value of an option as the licence writes it; null when it does not grant it.
        /// </summary>
        public string GetOption(IOLicenceOptions option)
        {
            string value;
            return _Options.TryGetValue(option, out value) ? value : null;
        }

        /// <summary>
        /// Value of a counted option (a number of seats...); defaultValue when the licence does
        /// not grant it or its value is not a number.
        /// </summary>
        public int GetValueInt32(IOLicenceOptions option, int defaultValue)
        {
            int value;
            return int.TryParse(GetOption(option), out value) ? value : defaultValue;
        }

        /// <summary>
        /// Date from which the option is granted; DateTime.MinValue when the licence gives none.
        /// </summary>
        public DateTime GetOptionActivationDate(IOLicenceOptions option)
        {
            return DateTime.MinValue;
        }

        /// <summary>
        /// Date until which the option is granted; DateTime.MinValue when the licence gives none.
        /// </summary>
        public DateTime GetOptionExpirationDate(IOLicenceOptions option)
        {
            return DateTime.MinValue;
        }

        /// <summary>
        /// The option is no longer used by this version of the software. None of the options
        /// this version knows is.
        /// </summary>
        public static bool IsObsolete(IOLicenceOptions option)
        {
            return false;
        }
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
