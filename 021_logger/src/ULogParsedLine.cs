/*
 * Turns one tab-separated log line into a ULogParsedLine and can then check its RSA signature.
 * TryParse reads the ten fixed columns and an optional eleventh column of bracketed attributes,
 * and keeps the raw text in OriginalLine. ComputeSignatureStatus must run after parsing, because
 * it needs Level, Signature and OriginalLine. It sets IsValid by checking the signature against a
 * hash made by ULogFile from the cleaned line and the signature passed in by the caller.
 */
using LoadResources;
using System;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace logger
{
    /// <summary>
    /// Représente une ligne de log parsée
    /// </summary>
    public class ULogParsedLine
    {
        /// <summary>
        /// NUR
        /// </summary>
        [Description("NUR sur lequel l'évènement s'est produit")]
        public int NUR;
        /// <summary>
        /// Date-Heure où l'évènement s'est produit
        /// </summary>
        [Description("Horodatage à laquelle l'évènement s'est produit, avec TimeZone")]
        public DateTimeOffset Horodatage;
        /// <summary>
        /// Nom du journal
        /// </summary>
        [Description("Journal")]
        public string LogName;
        /// <summary>
        /// Niveau du journal
        /// </summary>
        [Description("Niveau de journalisation")]
        public LogLevel Level;
        /// <summary>
        /// Signature
        /// </summary>
        [Description("Signature, si existante")]
        public byte[] Signature;

        /// <summary>
        /// Identifient l'utilisateur, le service ou l'application à l'origine de l'évènement
        /// </summary>
        [Description("Nom de l'utilisateur - service - ou application")]
        public string UserTag;

        /// <summary>
        /// Identifient de l'opération
        /// </summary>
        [Description("Numéro d'exécution")]
        public string CtxLogId;

        /// <summary>
        /// Session de l'utilisateur
        /// </summary>
        [Description("Numéro de la session")]
        public string SessionID;
        
        /// <summary>
        /// Identifiant du contexte de l'opération
        /// </summary>
        [Description("Numéro de contexte de l'opération")]
        public string CtxId;

        /// <summary>
        /// Adresse réseau du lancement de la requete (lors d'un accès externe)
        /// </summary>
        [Description("Point d'accès qui a généré cette ligne de journalisation")]
        public string RemoteEndPointID;
        /// <summary>
        /// Entrée du corps de la ligne
        /// </summary>
        [Description("Corps de la journalisation")]
        public string LineBody;

        /// <summary>
        /// Conservation de la ligne originale
        /// </summary>
        [Description("Ligne de journalisation originale, telle qu'elle figure dans le fichier de journalisation")]
        public string OriginalLine;
        
        /// <summary>
        /// Vrai si la signature de la ligne a été vérifiée
        /// </summary>
        [Description("Vrai si la signature de la ligne a été contrôlée et est positive")]
        public bool IsValid;

        public ULogParsedLine()
        {
        }

        /// <summary>
        /// Calls TryParse with throwing enabled, so a malformed line surfaces as an
        /// ArgumentException that wraps the original parse error, rather than as a false result.
        /// </summary>
        public static ULogParsedLine Parse(string logLine, out ULogParsedLine parsedLogLine)
        {
            if (TryParse(logLine, out parsedLogLine, true))
            {
                return parsedLogLine;
            }
            return null;
        }

        public static bool TryParse(string logLine, out ULogParsedLine parsedLogLine, bool throwExceptionIfError = false)
        {
            try
            {
                parsedLogLine = new ULogParsedLine();
                parsedLogLine.OriginalLine = logLine;
                // The fields must appear in this order, with indices 0 to 9: timestamp, NUR, log
                // name, level, endpoint, session, CtxLogId, user tag, CtxId, body. A tab inside
                // the body would shift any attributes into a later field.
                var lineElements = logLine.Split('\t');
                // Fewer than ten fields, for example a line with only nine tabs-separated values,
                // is rejected as a FormatException. The catch below handles it.
                if (lineElements.Length <= 9)
                    throw new FormatException();
                if (lineElements.Length > 9)
                {
                    // DateTimeOffset.Parse, int.Parse and Enum.Parse can all throw on bad text.
                    // Enum.Parse here is case-sensitive, so a level written in the wrong case
                    // fails the whole line.
                    parsedLogLine.Horodatage = DateTimeOffset.Parse(lineElements[0]);
                    parsedLogLine.NUR = int.Parse(lineElements[1]);
                    parsedLogLine.LogName = lineElements[2].Trim();
                    parsedLogLine.Level = (LogLevel)Enum.Parse(typeof(LogLevel), lineElements[3]);
                    parsedLogLine.RemoteEndPointID = lineElements[4];
                    parsedLogLine.SessionID = lineElements[5];
                    parsedLogLine.CtxLogId = lineElements[6];
                    parsedLogLine.UserTag = lineElements[7];
                    parsedLogLine.CtxId = lineElements[8];
                    parsedLogLine.LineBody = lineElements[9];
                    if (lineElements.Length > 10)
                    {
                        // Field 10 may hold several attributes such as "[sign:...]". Only the one
                        // named "sign" is used. If it appears more than once, the last match wins.
                        var matches = _AttributesExtractor.Matches(lineElements[10]);
                        foreach (Match m in matches)
                        {
                            // A value that is not valid Base64 is ignored here, so Signature stays
                            // null and the line still parses. Such a line is later reported as
                            // invalid if it is AUDIT.
                            try
                            {
                                var aname = m.Groups["attrName"].Value;
                                if (aname == "sign")
                                {
                                    parsedLogLine.Signature = Convert.FromBase64String(m.Groups["attrValue"].Value);
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Without the flag, errors are swallowed and the caller only sees false. The out
                // value, already created above, is reset to null first.
                if (throwExceptionIfError)
                    throw new ArgumentException("Le format de la ligne est incorrect", "logLine", ex);
            }
            parsedLogLine = null;
            return false;
        }
        public void ComputeSignatureStatus(AsymmetricAlgorithm publicKey, byte[] previousSignature)
        {
            // Only AUDIT lines are checked. Any other level is marked valid without looking at a
            // signature.
            if (this.Level == LogLevel.AUDIT)
            {
                if (this.Signature == null)
                {
                    this.IsValid = false;
                    return;
                }

                // The signature attribute must be stripped before hashing, because it was not part
                // of the text that was signed.
                string cleanLine = ULogFile.RemoveSignatureFromLine(this.OriginalLine);

                RSAPKCS1SignatureDeformatter f = new RSAPKCS1SignatureDeformatter(publicKey);
                // The hash must be SHA1 to match what ULogFile.HashLogLine is expected to produce
                // for the PKCS#1 check. The hash input combines the cleaned line with the
                // previousSignature bytes, so the same line verifies only against the same
                // previous signature.
                f.SetHashAlgorithm("SHA1");
                this.IsValid = f.VerifySignature(ULogFile.HashLogLine(cleanLine, previousSignature), this.Signature);
                return;
            }
            this.IsValid = true;
        }

        /// <summary>
        /// Captures "[name:value]" pairs. Names may contain only ASCII letters and digits, and
        /// values may not contain square brackets.
        /// </summary>
        static Regex _AttributesExtractor = new Regex(@"\[(?<attrName>[a-zA-Z0-9]*):(?<attrValue>[^\]\[]*)\]", RegexOptions.Compiled | RegexOptions.Singleline);
    }
}
