/*
 * Implements the commands a client sends to the replication daemon: listing login profiles,
 * closing the connection, reporting server information, starting a password login and completing a
 * replication login. Each command class gives its keyword through GetQueryCmd and checks the
 * received packet in ValidateQuery. ValidateQuery returns an error packet to answer at once, or
 * null with the parsed values in args. ExecuteQuery then receives those args, may send
 * intermediate InBounding packets on the slot, and returns the final response packet. Login state
 * carries over between commands in RepSessionData: "user" stores a fresh challenge in
 * SessionData.Password, and "reppass" compares against that password part and then clears it.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using IOLicence;
using LoadResources;
using logger;
using NetworkLayer.Comm;
using RepClient;
using RepClient.Constantes;
using RepClient.RepMessaging;
using RepClient.Utilitaires;
using RepCommon;
using RepGestionBase;
using RepGestionSQL;
using RepGestionBase.Replication.Utilities;
using RepDaemon.Utilitaires;
using RepCommon.Utilitaires;
using EmbeddedHttpServer.Utils;
using TemplateObjet;
using ProgressTraitment = TemplateObjet.ProgressTraitment;
using System.Timers;
using RepDaemon.WebService2;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;

#endregion

namespace RepDaemon.Cmds
{
    /// <summary>
    ///     Demande des profils
    /// </summary>
    internal class CmdPROFILES : CmdGeneric
    {
        /// <summary>
        /// Listing can be interrupted: the row loop below calls CancelCheck once per profile read.
        /// </summary>
        public override bool Cancelable => true;

        /// <summary>
        /// Checks that profile listing is allowed, then takes a pooled connection and makes sure
        /// token counts are loaded. It sends one InBounding packet per visible profile, then
        /// returns CmdOK. If nothing at all is in the profile table it returns
        /// InBoundingNeverLogFound instead, and database or internal failures are turned into error
        /// packets.
        /// </summary>
        public override VNWPacket ExecuteQuery(VNWSlot slot, ProgressTraitment OperationTraitment,
            RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
        {
            string CurrentMag;
            int nbt;
            Dictionary<TokenKind, int> alls, used;
            var RepDaemon = (RepDaemon) slot.ParentDaemon;

            // A non-null refusal code is answered before any database connection is taken, so
            // nothing needs releasing on this path.
            var refusal = RepDaemon.CanLogIn(SessionType.ListingProfile);
            if (refusal != null)
                return GetResponsePacket(slot, ReceivedPacket, refusal);

            VNWPacket ReportedResponse = null;
            // nbp stays -1 if the reader callback never runs, so the "no profiles" check below
            // fires only when the query actually ran and returned zero rows.
            var nbp = -1;
            DbConnection SQLConnection;
            try
            {
                // The connection is taken outside the try/finally that releases it. A failure here
                // answers SGBDNotReady without calling Delock on a connection that was never
                // obtained.
                SQLConnection = RepDaemon.SqlPool.GetConnection(OperationTraitment);
            }
            catch
            {
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.SGBDNotReady);
            }

            try
            {
                #region Chargement des infos des jetons

                // Tokens are loaded on first use. A load failure is only logged and then reaches
                // the null check below, which answers TokenNotFound.
                if (RepDaemon.LTokens == null)
                    try
                    {
                        RepDaemon.LoadTokens(OperationTraitment, SQLConnection);
                    }
                    catch (Exception PreException)
                    {
                        OperationTraitment.Logs.Error(PreException, "Erreur au chargement des jetons utilisateurs");
                    }

                var atl = RepDaemon.LTokens;
                if (atl == null)
                    return GetResponsePacket(slot, ReceivedPacket, RepProtocol.TokenNotFound);

                // nbt is the total of free tokens across all kinds. For example, Available
                // {User:5, Void:2} and Used {User:3, Void:2} give nbt = (5-3)+(2-2) = 2.
                alls = atl.NbTokens(IOLicence.TokenState.Available);
                used = atl.NbTokens(IOLicence.TokenState.Used);
                nbt = 0;
                foreach (var pair in alls)
                    nbt += pair.Value - used[pair.Key];

                #endregion

                var WHERE = "";
                // CurrentMag is used both for the optional store filter and, per row, to compute
                // the profile's attributes.
                CurrentMag = ((RepDaemon) slot.ParentDaemon).Config.RemoteConfiguration.NoMagasin;
                // Unless args[0] is true, only profiles of this service's own store number are
                // listed.
                if (!(bool) args[0])
                    WHERE = $" AND p.no_magasin = '{CurrentMag}'";

                #region Récupération des profils visibles pour le client

                // Column positions 0 to 7 of this SELECT are read by index in the callback below.
                // Because the store quarantine test sits in WHERE after a LEFT JOIN, a profile
                // with no matching store row has a null m.quarantaine and is not returned.
                var sqlquery =
                    $@"SELECT p.no_profil, m.nom, p.utilisateur, p.type_prog, p.no_magasin, p.StartProg, p.flag, p.icon FROM profil AS p LEFT JOIN magasin AS m ON (m.no_magasin = p.no_magasin) WHERE {GetWHEREForValidProfil(slot, "p")}{WHERE} AND p.quarantaine = 0 AND m.quarantaine = 0 ORDER BY m.nom, p.utilisateur";

                // Packets are buffered and sent only after Execute returns. A cancel or read error
                // in the middle of the list therefore sends none of them.
                var toSend = new List<VNWPacket>();

                var lc_profile = new SQLDirectReader(SQLConnection, sqlquery);
                lc_profile.DatasTraitment += delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                {
                    // Resetting to 0 marks that the query ran. Each row read then adds one.
                    nbp = 0;
                    while (SqlDataResult.DataReader.Read())
                    {
                        OperationTraitment.CancelCheck();
                        nbp++;

                        // Column 4 (profile store) and column 6 (flag) go to GetAttributes
                        // together with the service's own store. Column 3 (type_prog) is cast
                        // directly to TokenKind.
                        var ReceivedProfile = new RepProfil
                        {
                            Properties = RepConnectedUser.GetAttributes(CurrentMag, SqlDataResult.DataReader.GetString(4), SqlDataResult.DataReader.GetInt32(6)),
                            No_Profil = SqlDataResult.DataReader.GetString(0),
                            SiteName = SecureGetString(SqlDataResult.DataReader, 1),
                            TokenKind = (TokenKind) SqlDataResult.DataReader.GetInt32(3)
                        };

                        // The profile numbered 16384 is always given the User token kind, whatever
                        // its type_prog column holds.
                        if (ReceivedProfile.No_Profil == 16384.ToString())
                            ReceivedProfile.TokenKind = TokenKind.User;

                        ReceivedProfile.CompleteName = SecureGetString(SqlDataResult.DataReader, 2);
                        ReceivedProfile.ProfilIcon = SecureGetString(SqlDataResult.DataReader, 7);

                        // A Void-kind profile has a token when any kind has a free one (nbt > 0).
                        // Any other kind needs a free token of its own kind. For example, User
                        // with 5 available and 5 used gives 0 and HaveToken false.
                        if (ReceivedProfile.TokenKind == TokenKind.Void && nbt > 0)
                            ReceivedProfile.HaveToken = true;
                        else if (alls[ReceivedProfile.TokenKind] - used[ReceivedProfile.TokenKind] > 0)
                            ReceivedProfile.HaveToken = true;
                        else
                            ReceivedProfile.HaveToken = false;

                        // Each profile travels as its own InBounding packet carrying the profile's
                        // XML.
                        toSend.Add(VNWPacket.BuildResponse(ReceivedPacket, (int) RepProtocol.InBounding,
                            ReceivedProfile.ToXml()));
                    }
                };
                lc_profile.Execute(OperationTraitment);

                foreach (var packet in toSend)
                    slot.SendPacket(OperationTraitment, packet);

                #endregion

                // CmdOK is the default final answer, replaced below only when the profile table
                // turns out to be empty.
                ReportedResponse = GetResponsePacket(slot, ReceivedPacket, RepProtocol.CmdOK);

                // Zero visible rows may only mean that no profile is valid right now. Counting the
                // whole table separates that case (CmdOK with an empty list) from a server that
                // has no profiles at all.
                if (nbp == 0)
                {
                    #region Détection d'une absence de profile sur le serveur

                    // A failing count is ignored, so nbp stays 0 and the reply becomes
                    // InBoundingNeverLogFound.
                    try
                    {
                        var countit = new SQLDirectReader(SQLConnection, TypeQuery.EasyScalar,
                            "SELECT count(no_profil) FROM profil");
                        // The handler copies the scalar into ContextReturnData, which is read once
                        // Execute returns.
                        countit.DatasTraitment += profil_counter_DatasTraitment;
                        countit.Execute(OperationTraitment);

                        nbp = Convert.ToInt32(countit.ContextReturnData);
                    }
                    catch
                    {
                    }

                    if (nbp == 0)
                        ReportedResponse = GetResponsePacket(slot, ReceivedPacket,
                            RepProtocol.InBoundingNeverLogFound);

                    #endregion
                }
            }
            catch (Exception FatalException)
            {
                // Only a missing table or column gets a specific translated message. Clearing
                // SQLReason in the default case sends every other database error, like any
                // non-database exception, to the logged generic CmdInternalError branch.
                var SQLReason = UEG_Exception.ContainsDbError(FatalException);
                if (SQLReason != null)
                {
                    var prot = SQLReason.GetSqlCommonError();
                    switch (prot)
                    {
                        case StringSQL.SqlCommonError.ReaderCrashByMissingTableOrColumn:
                            ReportedResponse = VNWPacket.BuildResponse(ReceivedPacket,
                                (int) RepProtocol.CmdInternalError,
                                LoadPack.Translate(slot.SlotCulture,
                                    @"Les profils sont inaccessibles, la base de données n'est pas ou mal déployée sur ce service"));
                            break;
                        default:
                            SQLReason = null;
                            break;
                    }
                }

                if (SQLReason == null)
                {
                    OperationTraitment.Logs.Error(new UEG_Exception(FatalException, (uint) DevLogicalCode.InternalLogic));
                    ReportedResponse = GetResponsePacket(slot, ReceivedPacket, RepProtocol.CmdInternalError);
                }
            }
            finally
            {
                // Runs on every path after the connection was obtained, including the early
                // TokenNotFound return inside the try.
                RepDaemon.SqlPool.Delock(SQLConnection);
            }

            return ReportedResponse;
        }

        /// <summary>
        /// Callback for the count query: it stores the scalar result so ExecuteQuery can read it
        /// from the reader after Execute.
        /// </summary>
        private void profil_counter_DatasTraitment(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
        {
            Reader.ContextReturnData = SqlDataResult.ScalarResult;
        }

        public override string GetQueryCmd()
        {
            return "profiles";
        }

        /// <summary>
        /// Checks run in order: a daemon requirement error, then the hello handshake, then the
        /// parameter. Returning null lets ExecuteQuery run with args.
        /// </summary>
        public override VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket,
            out object[] args)
        {
            // args[0] is true only for the parameter "all" in any case, which lists every store. An
            // empty parameter lists the service's own store, and any other text is a syntax error.
            args = new object[] {false};

            if ((slot.ParentDaemon as RepDaemon).RequirementError != null)
                return VNWPacket.BuildResponse(ReceivedPacket, (int) RepProtocol.CmdInternalError,
                    (slot.ParentDaemon as RepDaemon).RequirementError);

            if (!SessionData.bHaveHellowed)
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.NeedHello);

            if (string.Equals(ReceivedPacket.Data, "all", StringComparison.CurrentCultureIgnoreCase))
                args[0] = true;
            else if (string.Compare(ReceivedPacket.Data, "", StringComparison.CurrentCultureIgnoreCase) != 0)
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.CmdParamSyntaxError);

            return null;
        }

        /// <summary>
        /// Builds a SQL condition for profiles usable at the current server local time. A profile
        /// qualifies when it is not quarantined and Work is '1'. The time must also fall in its
        /// WorkHourStart to WorkHourEnd period, tested with OVERLAPS using the instant as both ends
        /// of a period. Its comma-delimited day and month lists must contain today. When
        /// checkOutside is true and the client is outside the LAN, Outside_Allowed must also be
        /// '1'.
        /// </summary>
        public static string GetWHEREForValidProfil(VNWSlot slot, string alias, bool checkOutside = true)
        {
            var now = DateTime.Now;

            var checkPlace = "";
            if (checkOutside)
                if (slot.EndPointCaps.IsOutsideLAN)
                    checkPlace = $"AND ({alias}.Outside_Allowed = '1')";

            // DayOfWeek counts from Sunday = 0, so on a Tuesday in March the tests are LIKE
            // '%,2,%' and LIKE '%,3,%'. The stored lists therefore need commas at both ends, as in
            // ",1,2,3,4,5,". The invariant "T" format gives the time as HH:mm:ss, for example
            // 14:05:09.
            var res = $@"({alias}.quarantaine = '0' {checkPlace} AND {alias}.Work = '1' AND ((TIME '{now.ToString("T",CultureInfo.InvariantCulture)}', TIME '{now.ToString("T",CultureInfo.InvariantCulture)}') OVERLAPS ({alias}.WorkHourStart, {alias}.WorkHourEnd)) AND {alias}.WorkStrDays LIKE '%,{(int)now.DayOfWeek},%' AND {alias}.WorkStrMonths LIKE '%,{now.Month},%')";
            return res;
        }
    }

    /// <summary>
    ///     Demande une déconnexion, courteoisement ...
    /// </summary>
    internal class CmdQUIT : CmdGeneric
    {
        public override bool Cancelable => false;

        public override VNWPacket ExecuteQuery(VNWSlot slot, ProgressTraitment OperationTraitment,
            RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
        {
            // The slot is closed, and null is returned instead of a response packet.
            slot.Close();
            return null;
        }

        public override string GetQueryCmd()
        {
            return "quit";
        }

        /// <summary>
        /// Accepts any parameter and needs no prior hello, so a client can always leave.
        /// </summary>
        public override VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket,
            out object[] args)
        {
            args = null;

            return null;
        }
    }

    /// <summary>
    ///     Demande une déconnexion, courteoisement ...
    /// </summary>
    internal class CmdEXIT : CmdQUIT
    {
        /// <summary>
        /// Behaves exactly like quit and only answers to another keyword.
        /// </summary>
        public override string GetQueryCmd()
        {
            return "exit";
        }
    }

    /// <summary>
    ///     Demande une déconnexion, courteoisement ... cas anglais !
    /// </summary>
    internal class CmdBYE : CmdQUIT
    {
        /// <summary>
        /// Same behaviour as quit under the keyword "bye".
        /// </summary>
        public override string GetQueryCmd()
        {
            return "bye";
        }
    }

    /// <summary>
    ///     Demande des information sur le serveur
    /// </summary>
    internal class CmdSERVERINFOS : CmdGeneric
    {
        public override bool Cancelable => false;

        /// <summary>
        /// args[0] is true for the "ignorebdd" parameter. That mode skips the connection probe and
        /// the guest login check and goes straight to building the information.
        /// </summary>
        public override VNWPacket ExecuteQuery(VNWSlot slot, ProgressTraitment OperationTraitment,
            RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
        {
            bool extended = (bool) args[0];

            var RepDaemon = (RepDaemon) slot.ParentDaemon;
            var config = RepDaemon.Config;

            var res = new RepServerInfos();

            if (!extended)
            {
                #region Demande la connexion

                try
                {
                    // A connection is taken and released at once, and any failure is ignored. The
                    // CanLogIn check that follows decides whether to answer.
                    RepDaemon.SqlPool.Delock(RepDaemon.SqlPool.GetConnection(OperationTraitment, 1000));
                }
                catch
                {
                }

                var PreventCheck = RepDaemon.CanLogIn(SessionType.GuestConnexion);
                if (PreventCheck != null)
                    return GetResponsePacket(slot, ReceivedPacket, PreventCheck);

                #endregion
            }

            #region Prépare les informations à transmettre

            res.IsolatedMode = RepDaemon.IsIsolated;
            res.ModeEcoleCaisse = RepDaemon.ModeEcoleCaisse;
            res.NoReplicateur = RepDaemon.Env.NoReplicateur;
            // This tag is made from the time of the request, formatted down to hundredths of a
            // second.
            res.CompilationTag = DateTime.Now.ToString("yyyyMMddHHmmssff");
            res.SGBDMVersion = RepDaemon.SqlPool.VersionSGBDM.ToString();
            res.ProductRevision = LoadPack.ProductVersion.ToString(4);
            res.ProductRevisionToString = LoadPack.ProductVersionToString();
            res.ReleaseTag = "r" + LoadPack.ProductVersion.ToString(4).Split(new[] {'.'}, 2)[0];
            res.FileProtocolHandled = 1;
            res.AliasName = config.RemoteConfiguration.RepAlias;
            res.NoMagasin = config.RemoteConfiguration.NoMagasin;
            res.RepFiltreMagasin = config.RemoteConfiguration.RepFiltreMagasin;
            res.IsMasterRep = config.IsMasterRep;
            // True only when the client is inside the LAN and its path is marked sure. The
            // non-short-circuit & gives the same result as && for these bools.
            res.IsSureNetwork = !slot.EndPointCaps.IsOutsideLAN & slot.EndPointCaps.IsNetworkSure;
            res.TestingMode = RepDaemon.TestingMode;

            // With zipping enabled, gzip is advertised along with the 2048 threshold.
            if (RepDaemon.Config.RemoteConfiguration.EnableZipping)
            {
                res.CompressionLayer = "gzip";
                res.ZipPoint = 2048; // taille minimum avant compression
            }

            res.LicenceString = RepDaemon.Licence.LicencePartialShareXML;
            res.NUR = RepDaemon.Environment.NUR;
            // If the stored value does not parse, TryParse leaves BaseNUR at 0.
            int.TryParse(RepDaemon.GetInternalValue(InternalDataTypes.LastNUR), out res.BaseNUR);

            res.HostName = config.HostName;
            res.ListenPort = config.StdListenPort;
            res.StartDate = RepDaemon.OnlineSince.ToUniversalTime(); // on retourne l'heure au format GMT +0 pour les clients des WS.

            // develloppe les infos de certification
            var webcert = RepDaemon.WebService.SSLCertificate;
            // Certificate fields are filled only when a certificate exists. The web certificate is
            // sent as base64 of its raw data plus its hash string, and the service certificate as
            // base64 of its Cert export.
            if (webcert != null)
            {
                res.WebCertificate = Convert.ToBase64String(webcert.RawData);
                res.CertificateFingerPrint = webcert.GetCertHashString();
            }

            var cert = RepDaemon.ServiceCertificate;
            if (cert != null)
                res.PEMCertificate = Convert.ToBase64String(cert.Export(X509ContentType.Cert));

            // The remote NUR and host name are reported only when a synchronisation object exists.
            if (RepDaemon.Synchronoton != null)
            {
                res.RemoteNUR = RepDaemon.Synchronoton.RemoteNUR;
                res.RemoteHostName = RepDaemon.Synchronoton.RemoteNURName;
            }

            if (!config.RemoteConfiguration.EnableZipping) res.CompressionLayer = "GZip";
            #endregion

            try
            {
                // ZonePath is joined to "next-update" with no separator added, so it has to end
                // with one. Candidate packages match polaris_*.zip and are sorted naturally, so
                // the last entry is the highest.
                var toInstallFiles = new List<string>(Directory.GetFiles(RepDaemon.Config.ZonePath + "next-update", "polaris_*.zip"));
                if (toInstallFiles.Count > 0)
                {
                    toInstallFiles.Sort(NaturalComparer.Comp);
                    bool used = false;
                    if (RepDaemon.TestingMode)
                    {
                        foreach (var file in toInstallFiles)
                        {
                            var fileName = Path.GetFileName(file);
                            var version = GestionMiseAJour.GetVersion(fileName);
                            if (version.Major == LoadPack.ProductVersion.Major)
                                if (version.Minor == LoadPack.ProductVersion.Minor)
                                    if (version > LoadPack.ProductVersion)
                                    {
                                        res.ReleaseToInstall = fileName;
                                        used = true;
                                    }
                        }
                    }

                    // Otherwise, or when testing mode found no match, only the highest sorted file
                    // is offered, and only if it is newer than the running version.
                    if (!used)
                    {
                        var fileName = Path.GetFileName(toInstallFiles[toInstallFiles.Count - 1]);
                        if (GestionMiseAJour.GetVersion(fileName) > LoadPack.ProductVersion)
                            res.ReleaseToInstall = fileName;
                    }

                }
            }
            catch (Exception SiouxException)
            {
                // Any failure, such as a missing next-update folder, is only logged as a warning.
                // The reply is still sent, without ReleaseToInstall.
                RepDaemon.Logs.Warning(SiouxException);
            }

            // All the information goes out as one XML InBounding packet, followed by CmdOK.
            var SWriter = new StringWriter();
            res.SaveAsXML(SWriter);

            slot.SendPacket(OperationTraitment,
                VNWPacket.BuildResponse(ReceivedPacket, (int) RepProtocol.InBounding, SWriter.ToString()));

            return GetResponsePacket(slot, ReceivedPacket, RepProtocol.CmdOK);
        }

        public override string GetQueryCmd()
        {
            return "serverinfos";
        }

        /// <summary>
        /// Same requirement and hello checks as profiles. Here every parameter other than
        /// "ignorebdd", in any case and including empty text, simply means false and is never a
        /// syntax error.
        /// </summary>
        public override VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket,
            out object[] args)
        {
            args = null;

            if ((slot.ParentDaemon as RepDaemon).RequirementError != null)
                return VNWPacket.BuildResponse(ReceivedPacket, (int) RepProtocol.CmdInternalError,
                    (slot.ParentDaemon as RepDaemon).RequirementError);

            if (!SessionData.bHaveHellowed)
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.NeedHello);


            if (string.Equals(ReceivedPacket.Data, "ignorebdd", StringComparison.CurrentCultureIgnoreCase))
                args = new object[] {true};
            else
                args = new object[] {false};
            return null;
        }
    }

    /// <summary>
    ///     Demande une validation d'identité
    /// </summary>
    internal class CmdUSER : CmdGeneric
    {
        public override bool Cancelable => false;

        /// <summary>
        /// Starts a password login. Any previous service and password state is dropped, the user
        /// name is recorded, and a fresh challenge is stored in the session. The challenge is sent
        /// as "Challenge : &lt;...&gt;" in an InBounding packet before the CmdOK answer.
        /// </summary>
        public override VNWPacket ExecuteQuery(VNWSlot slot, ProgressTraitment OperationTraitment,
            RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
        {
            SessionData.Service = null;
            SessionData.Password = null;

            SessionData.TA = new RepSessionData.TAPart {Username = args[0] as string};
            try
            {
                // When the client gave no hash, the MD5 hex of its remote IP address bytes is used
                // instead. IPAddress.Parse failing on the address lands in the catch below.
                if (args[1] as string == "")
                    args[1] = Md5Hash.HexaHash(IPAddress.Parse(slot.RemoteHostIP).GetAddressBytes());

                SessionData.macHash = args[1] as string;

                // password connexion
                var NewAuth = new RepSessionData.PasswordPart {mdpChallenge = GenerateChallenge()};
                SessionData.Password = NewAuth;
            }
            catch (Exception PreException)
            {
                // Any failure up to here, including building the challenge, answers
                // CmdInternalError and sends no challenge.
                OperationTraitment.Logs.Error(new UEG_Exception(PreException, (uint) DevLogicalCode.ChallengeGeneration));
                return VNWPacket.BuildResponse(ReceivedPacket, (int) RepProtocol.CmdInternalError,
                    LoadPack.Translate(slot.SlotCulture,
                        "La construction du challenge pour l'identification par mot de passe a échouée !"));
            }

            slot.SendPacket(OperationTraitment,
                VNWPacket.BuildResponse(ReceivedPacket, (int) RepProtocol.InBounding,
                    $"Challenge : <{SessionData.Password.mdpChallenge}>"));

            return VNWPacket.BuildResponse(ReceivedPacket, (int) RepProtocol.CmdOK,
                LoadPack.Translate(slot.SlotCulture, "User ok, now waiting challenge answer..."));
        }

        public override string GetQueryCmd()
        {
            return "user";
        }

        /// <summary>
        /// Matches "name *hash*", where the hash uses letters, digits, '-' and ':'. For example
        /// "caisse1 *AB:CD*" gives user "caisse1" and hash "AB:CD".
        /// </summary>
        private readonly Regex _HashExtractor = new Regex(@"^(?<user>.+) \*(?<hash>[a-zA-Z0-9-\:]+)\*$");

        /// <summary>
        ///     <para>Interprète la commande transmise pour extraire les données</para>
        /// </summary>
        /// <param name="slot">Support de connexion de l'interlocuteur</param>
        /// <param name="SessionData">Contexte de traitement de la commande</param>
        /// <param name="ReceivedPacket">Paquet contenant la commande</param>
        /// <param name="args">Données transmises par le parseur</param>
        /// <returns>Retourne NULL s'il n'y a pas d'erreurs, la réponse à chaud sinon </returns>
        public override VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket,
            out object[] args)
        {
            VNWPacket reported = null;
            args = null;

            if (!SessionData.bHaveHellowed)
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.NeedHello);

            // A session that is already logged in cannot start another identification.
            if (SessionData.bIsLoggued)
                return VNWPacket.BuildResponse(ReceivedPacket, (int) RepProtocol.CmdInternalError,
                    LoadPack.Translate(slot.SlotCulture, "Utilisateur déjà connecté !"));
            if (ReceivedPacket.Data.Length > 0)
            {
                // Without a match the whole data becomes the user name with an empty hash. The
                // anchored pattern yields at most one match, which replaces these args.
                args = new object[] {ReceivedPacket.Data, ""};
                foreach (Match oMatch in _HashExtractor.Matches(ReceivedPacket.Data))
                    args = new object[] {oMatch.Groups["user"].Value, oMatch.Groups["hash"].Value};
            }
            else
            {
                reported = VNWPacket.BuildResponse(ReceivedPacket, (int) RepProtocol.CmdParamSyntaxError,
                    LoadPack.Translate(slot.SlotCulture, "Vous n'avez pas précisé le nom de l'utilisateur !"));
            }

            return reported;
        }

        /// <summary>
        ///     <para>Génère le défi d'authentification</para>
        /// </summary>
        /// <returns></returns>
        public string GenerateChallenge()
        {
            var oR = new System.Security.Cryptography.RNGCryptoServiceProvider();
            var iScramble = new byte[32];

            oR.GetBytes(iScramble);

            return Convert.ToBase64String(iScramble);
        }
    }

    /// <summary>
    ///     <para>Demande la réplication avec le serveur</para>
    /// </summary>
    internal class CmdREPPASS : CmdGeneric
    {
        /// <summary>
        /// Completes a replication login in this order: check the challenge answer, drop an older
        /// connection of the same NUR, check the licence, mark the session, run CanLogIn, then send
        /// this server's NUR. It then loads the client's configuration and filters, registers a web
        /// session and returns the exchange information. Exceptions are not caught here; only the
        /// finally runs, and it clears the password part whatever happens.
        /// </summary>
        public override VNWPacket ExecuteQuery(VNWSlot slot, ProgressTraitment OperationTraitment,
            RepSessionData SessionData, VNWPacket ReceivedPacket, object[] args)
        {
            try
            {
                var RepDaemon = (RepDaemon) slot.ParentDaemon;
                // The remote number is read now, while the password part still exists, because the
                // finally clears it. It is used later to load the replication filters.
                var remoteNoReplicateur = SessionData.Password.No;

                // 2. Controle la validité du défi
                if ((string) args[0] != SessionData.Password.mdpChallengeResponse)
                {
                    OperationTraitment.Logs.Info($"Connexion refusée : défi perdu / clé non associée !");
                    // controle les erreurs de défi
                    return VNWPacket.BuildResponse(ReceivedPacket, (int) RepProtocol.CmdAuthError,
                        LoadPack.Translate(slot.SlotCulture,
                            "Défi perdu, êtes-vous sûr d'être le possesseur de ce certificat ?!"));
                }

                #region si déjà connecté coupe la connexion précédente

                // An existing connection with the same remote NUR is kicked before the licence
                // check, so it is dropped even if this login fails afterwards.
                var kickable = RepDaemon.IsNURConnected(SessionData.Service.RemoteNUR);
                if (kickable != null)
                {
                    OperationTraitment.Logs.Info(
                        $"reconnexion détectée: déjà connecté, abandon de l'ancienne connexion !");
                    RepDaemon.KickSlots(OperationTraitment, RepBrokeReason.NURHasBeenReconnected, kickable);
                }

                #endregion

                // 3. Log l'utilisateur car tout est OK

                #region vérifie que l'on a la licence dite valable

                if (!RepDaemon.LicenceAuthorized)
                {
                    OperationTraitment.Logs.Info("Connexion interrompue : Votre licence ne vous autorise pas à utiliser cette version du logiciel !");
                    return VNWPacket.BuildResponse(ReceivedPacket, (int) RepProtocol.CmdInternalError,
                        LoadPack.Translate(slot.SlotCulture,
                            "Votre licence ne vous autorise pas à utiliser cette version du logiciel !"));
                }

                #endregion

                // spécialise le slot de connexion TCP
                slot.SlotName = "REP " + SessionData.Service.ServiceName;

                // prépare la réponse au switcher
                SessionData.bIsLoggued = true;
                // The session is marked logged in for replication before CanLogIn, which is then
                // checked with the replication session type.
                SessionData.SessionMode |= SessionType.Replication;

                // The replication connection count is changed only while holding
                // _NbConnexionsTAMutex, here and on the connection failure path below.
                lock (RepDaemon._NbConnexionsTAMutex)
                {
                    RepDaemon._NbConnexionsREP++;
                }

                #region si tout le reste est ok avant de logguer, test !

                var result = RepDaemon.CanLogIn(SessionType.Replication);
                if (result != null)
                {
                    // On refusal the session goes back to a guest connection and the refusal code
                    // is returned.
                    SessionData.bIsLoggued = false;
                    SessionData.SessionMode = SessionType.GuestConnexion;
                    return GetResponsePacket(slot, ReceivedPacket, result);
                }

                #endregion

                // envoi le NUR du serveur
                slot.SendPacket(OperationTraitment,
                    VNWPacket.BuildResponse(ReceivedPacket, (int) RepProtocol.InBounding,
                        "NUR: " + RepDaemon.Environment.NUR));

                #region charge la configuration du client depuis la base de donnée

                RepRemoteConfig configDisk = null;

                using (var tbox = OperationTraitment.Doing("Chargement de la configuration du service via la base"))
                {
                    DbConnection cnx;
                    try
                    {
                        cnx = RepDaemon.SqlPool.GetConnection(OperationTraitment);
                    }
                    catch
                    {
                        // The login state and the count set above are undone before answering.
                        SessionData.bIsLoggued = false;
                        SessionData.SessionMode = SessionType.GuestConnexion;
                        lock (RepDaemon._NbConnexionsTAMutex)
                        {
                            RepDaemon._NbConnexionsREP--;
                        }
                        return GetResponsePacket(slot, ReceivedPacket, RepProtocol.SGBDNotReady);
                    }

                    try
                    {
                        // Reads the client's stored configuration XML by its NoInterne. It then
                        // loads the replication filters for the remote number and attaches them to
                        // the service's send supplier.
                        configDisk =
                            SerializableXml<RepRemoteConfig>.LoadFromXML(Convert.ToString(SQLDirectReader.Scalar(
                                OperationTraitment, cnx,
                                $"SELECT repconf FROM rep_replicateur WHERE no_rep_replicateur = {SessionData.Service.NoInterne}")));

                        var filter = new ReplicationFiltersConfig();
                        var context =
                            new ContexteReplicateur(OperationTraitment, RepDaemon.CreateEnvironment(), cnx);

                        filter.Load(context, remoteNoReplicateur);

                        SessionData.Service.SendSupplier.RepPartArgs = filter;

                    }
                    finally
                    {
                        // The pooled connection is returned whether loading succeeds or throws.
                        RepDaemon.SqlPool.Delock(cnx);
                    }
                }

                #endregion

                // envoi la configuration de l'interlocuteur voulu
                var rsp = new RepExchangeInfos
                {
                    RemoteNUR = RepDaemon.Environment.NUR,
                    ServiceName = RepDaemon.Config.HostName,
                    ReplicationMap = RepDaemon.LocalReplicationMap.SaveToString()
                };

                var ws_session_service =
                    new WebServiceSessionService(SessionData.Service.NoInterne, SessionData.Service.NoInterne,
                        rsp.ServiceName, SessionData.Service.RemoteNUR);

                #region test de doit utiliser le proxy GED pour contourner le VPN en cas de fonctionnement conjoint GED + REP

                // Proxy sync starts enabled for any non-default network path type. It is switched
                // off when the licence lacks ProxyPass, when the stored configuration does not
                // want it, or when the configuration disables it on the LAN and the path is LAN.
                rsp.UseProxySync = slot.EndPointCaps.TypeNetwork != default(VNWTypeNetPath);

                if (!RepDaemon.Licence.HaveOption(IOLicenceOptions.ProxyPass) ||
                    !configDisk.UseProxyForSyncIfAvailable ||
                    configDisk.DisableProxyForSyncOnLAN && slot.EndPointCaps.TypeNetwork == VNWTypeNetPath.LAN)
                    rsp.UseProxySync = false;

                #endregion

                // The web session is stored in the session data and registered with the manager,
                // and its ID goes back to the client.
                SessionData.WebSession = ws_session_service;
                RepDaemon._SessionsManager.RegisterSession(ws_session_service);
                rsp.WebAccessSessionID = SessionData.WebSession.ID;

                rsp.Actions = SessionData.Service.Actions;
                // The server's full licence XML is sent only when the login notes carry the
                // BadLicence flag.
                if ((SessionData.LoginNotes & RepSessionData.LoginObservations.BadLicence) ==
                    RepSessionData.LoginObservations.BadLicence)
                    rsp.UseThisLicence = RepDaemon.Licence.LicenceXML;

                slot.Logs.SetInformation(null, 0, SessionData.Service.NoInterne, 0, null);
                OperationTraitment.Logs.Audit("Connexion autorisée du NUR {0} ({1}) pour réplication...",
                    SessionData.Service.RemoteNUR, SessionData.Service.ServiceName);

                // The REPSTAT notice with the current service state is sent before the final CmdOK
                // carrying the exchange information XML.
                slot.LogDisconnect = true;

                slot.SendPacket(OperationTraitment, VNWPacket.BuildNotice("REPSTAT",
                    RepDaemon._CurrentServiceState.ToXml()));

                return VNWPacket.BuildResponse(ReceivedPacket, (int) RepProtocol.CmdOK, rsp.ToXml());
            }
            finally
            {
                // on efface toujours la case challenge pour éviter les attaques (comme le hashcash)
                SessionData.Password = null;
            }
        }

        public override string GetQueryCmd()
        {
            return "reppass";
        }

        /// <summary>
        /// Needs a password part and a named service already in the session, as set by the earlier
        /// login steps. Any non-empty data becomes args[0], the challenge answer. Empty data is a
        /// syntax error, and a null Data throws into the catch, which answers CmdProtocolError.
        /// </summary>
        public override VNWPacket ValidateQuery(VNWSlot slot, RepSessionData SessionData, VNWPacket ReceivedPacket,
            out object[] args)
        {
            args = null;

            if (SessionData.Password == null || SessionData.Service == null || SessionData.Service.ServiceName == "")
                return VNWPacket.BuildResponse(ReceivedPacket, (int) RepProtocol.CmdInternalError,
                    LoadPack.Translate(slot.SlotCulture, @"Merci de vous identifier !"));
            try
            {
                if (ReceivedPacket.Data.Length > 0)
                {
                    args = new object[] {ReceivedPacket.Data};
                }
                else
                {
                    return GetResponsePacket(slot, ReceivedPacket, RepProtocol.CmdParamSyntaxError);
                }
            }
            catch
            {
                return GetResponsePacket(slot, ReceivedPacket, RepProtocol.CmdProtocolError);
            }

            return null;
        }
    }
}
