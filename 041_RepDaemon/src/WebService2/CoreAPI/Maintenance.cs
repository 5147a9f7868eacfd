/*
 * Exposes maintenance web-service endpoints. Three of them return system metadata: enumerations
 * from selected loaded assemblies, the database schema, and the rights and parameters, each of the
 * last two stamped with the program version. The fourth, SQL, builds one SQLScript per call. It
 * scans the input text character by character to split it into statements and hands each statement
 * to ExecuteSQL, which either reads rows into an SQLResult or audits and applies a modification.
 * Modifications are batched into instruction sets for replication or run directly, and any pending
 * batch is flushed when the input ends.
 */
using RepCommon;
using RepCommon.Constantes;
using RepGestionBase.Replication;
using RepGestionSQL;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Text;
using TemplateObjet;
using WebServiceCore;
using WebServiceCore.API;

namespace RepDaemon.WebService2.CoreAPI
{
    public class Maintenance : IPHCAPI
    {
        [Description("Valeur d'un énumérateur")]
        public class EnumComposition
        {
            [Description("Litéral")]
            public string Libelle;
            [Description("Valeur")]
            public string Valeur;
            [Description("Description")]
            public string Description;
        }

        [Description("Enumérateur")]
        public class EnumDesc
        {
            [Description("Nom")]
            public string Nom;
            [Description("Valeurs")]
            public List<EnumComposition> Valeurs = new List<EnumComposition>();
        }

        [PHCAPIMethodDoc("Obtient les énumérateurs du système et leurs valeurs", null, "Liste des énumérateurs")]
        [PHCAPI(isServiceOnly: true)]
        public static List<EnumDesc> DumpEnums(WebServiceSession webSession)
        {
            List<EnumDesc> results = new List<EnumDesc>();
            // Only assemblies whose AssemblyCompanyAttribute matches a fixed company name,
            // compared after lower-casing and trimming, are scanned; assemblies without the
            // attribute or with a null company are skipped.
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                AssemblyCompanyAttribute aca = assembly.GetCustomAttribute(typeof(AssemblyCompanyAttribute)) as AssemblyCompanyAttribute;
                if (aca == null || aca.Company == null || aca.Company.ToLower().Trim() != "zalvaren informatique")
                    continue;
                foreach (Type t in assembly.GetTypes())
                {
                    if (!t.IsEnum)
                        continue;
                    EnumDesc desc = new EnumDesc();
                    results.Add(desc);
                    desc.Nom = t.FullName;
                    // Each enum yields one EnumDesc whose values carry the symbolic name, the
                    // numeric value and the description text.
                    foreach (object val in t.GetEnumValues())
                    {
                        EnumComposition comp = new EnumComposition();
                        comp.Libelle = t.GetEnumName(val);
                        // Converting through Int64 gives a plain decimal string whatever the
                        // enum's underlying integer type, so a byte-based value 3 is reported as
                        // "3".
                        comp.Valeur = Convert.ToInt64(val).ToString();
                        comp.Description = EnumDescription.ReturnDescription(val);
                        desc.Valeurs.Add(comp);
                    }
                }
            }
            return results;
        }

        [Description("Schéma de la base de données")]
        public class BaseSchema
        {
            [Description("Version du programme")]
            public string Version;
            [Description("Informations sur les tables")]
            public List<RepCommon.InfoTable> Tables = new List<RepCommon.InfoTable>();
        }

        [PHCAPIMethodDoc("Obtient le schéma de la base de données pour ce système", null, "Schéma de la base de données")]
        [PHCAPI(isServiceOnly: true)]
        public static BaseSchema DumpBddSchema(WebServiceSession webSession, RepDaemon daemon)
        {
            BaseSchema res = new BaseSchema();
            res.Version = LoadResources.LoadPack.ProductVersion.ToString();
            // The pool's schema entries are added one by one into the response's own list, so the
            // returned object does not share the pool's collection.
            foreach (RepCommon.InfoTable it in daemon.SqlPool.BaseSchema)
            {
                res.Tables.Add(it);
            }
            return res;
        }

        [Description("Description d'un droit géré par le système")]
        public class Droit
        {
            [Description("ID du droit")]
            public string ID;
            [Description("Nom du droit")]
            public string Titre;
        }

        [Description("Description d'un paramètre géré par le système")]
        public class Parametre
        {
            [Description("ID du paramètre")]
            public string ID;
            [Description("Nom du paramètre")]
            public string Nom;
            [Description("Description")]
            public string Description;
            [Description("Scope d'application du paramètre")]
            public string Type;
            [Description("Type de paramètre")]
            public string DataType;
            [Description("Valeur par défaut")]
            public string DefaultValue;
            [Description("Overridable")]
            public bool Overridable;
            
        }

        [Description("Liste des droits et paramètres gérés par le système")]
        public class ListDroitEtParametre
        {
            [Description("Version du programme")]
            public string Version;
            [Description("Droits")]
            public List<Droit> Droits = new List<Droit>();
            [Description("Paramètres")]
            public List<Parametre> Parametres = new List<Parametre>();
        }

        [PHCAPIMethodDoc("Obtient la liste des droits et paramètres gérés par ce système", null, "Liste des droits et paramètres")]
        [PHCAPI(isServiceOnly: true)]
        public static ListDroitEtParametre DumpParameters(WebServiceSession webSession, RepDaemon daemon)
        {
            ListDroitEtParametre result = new ListDroitEtParametre();
            result.Version = LoadResources.LoadPack.ProductVersion.ToString();
            // Every name of the rights enumeration becomes a Droit whose title comes from the
            // value's description attribute.
            foreach (string str in Enum.GetNames(typeof(IOLicence.CSTRights)))
            {
                Droit d = new Droit();
                d.ID = str;
                d.Titre = EnumDescription.ReturnDescription(Enum.Parse(typeof(IOLicence.CSTRights), str));
                // The "Connected" right gets a hard-coded title instead of the one from its
                // description.
                if (d.ID == "Connected") d.Titre = "Connecté";
                result.Droits.Add(d);
            }
            foreach (TemplateObjet.ParamsControl.Param param in daemon.ParamsSet)
            {
                Parametre p = new Parametre();
                result.Parametres.Add(p);
                p.ID = param.Name;
                p.Nom = param.Title;
                p.Description = param.Description;
                p.Type = param.SaveMethod.ToString();
                p.DataType = param.Type.ToString();
                // A null default value is reported as an empty string rather than omitted.
                p.DefaultValue = param.DefaultValue == null ? "" : param.DefaultValue.ToString();
            }
            return result;
        }

        public class SQLColumn
        {
            [Description("Nom de la colonne")]
            public string name;
            [Description("Type de la colonne (si disponible)")]
            public string type;
        }

        public class SQLResult
        {
            [Description("Requête")]
            public string query;
            [Description("Erreur, si existante")]
            public string error;
            [Description("Colonnes")]
            public List<SQLColumn> columns = new List<SQLColumn>();
            [Description("Lignes de résultats")]
            public List<object[]> rows = new List<object[]>();
        }


        /// <summary>
        /// Holds the state of one script run: the collected SELECT results, the pending batch of
        /// replicated instructions, and whether the modification reason has already been audited.
        /// Execute must be given a seekable stream because it reads the input twice.
        /// </summary>
        class SQLScript
        {
            public bool CanExecuteUpdate;
            public RepPriorities Priority = RepPriorities.Streams;
            public int NbOpsMax = 50;
            public List<SQLResult> Results = new List<SQLResult>();

            RepGestionBase.ContexteMetier Ctx;
            Instructions Cache = new Instructions();
            bool Replicate = true;
            private string Reason;
            private bool ReasonDone;

            public SQLScript(RepGestionBase.ContexteMetier ctx, bool canExecuteUpdate, string reason, bool replicate)
            {
                Ctx = ctx;
                CanExecuteUpdate = canExecuteUpdate;
                Reason = reason;
                Replicate = replicate;
            }

            /// <summary>
            /// Sends the accumulated instructions to the replicator only when there are any, then
            /// always starts a fresh batch, so calling it on an empty cache is harmless.
            /// </summary>
            void ExecutePendingOperations()
            {
                if (Cache.Count > 0)
                    Ctx.SendToReplicateur(Cache, Priority, JobTypes.Traitment);
                Cache = new Instructions();
            }

            void ExecuteSQL(string query)
            {
                query = query.Trim();
                // Only statements beginning with "select", ignoring case after trimming, take the
                // read path. Any other statement, including one starting with WITH or a comment,
                // is treated as a modification.
                if(query.ToLower().StartsWith("select"))
                {
                    using (Ctx.LogDoing("Execution requête SQL brute : {0}", query))
                    {
                        SQLResult result = new SQLResult();
                        result.query = query;
                        Results.Add(result);
                        try
                        {
                            // Without update access the read runs in a transaction marked read
                            // only and rolled back in the finally block, so even a SELECT with
                            // side effects leaves the base unchanged.
                            if (!CanExecuteUpdate)
                            {
                                Ctx.Transaction(false);
                                Ctx.SQLReader("SET TRANSACTION READ ONLY");
                            }
                            // Column names and types are captured first, then every row is copied
                            // into a fresh array with DBNull replaced by null so the values
                            // serialise as plain nulls.
                            Ctx.SQLReader(query, (t, r) =>
                            {
                                for (int i = 0; i < r.DataReader.FieldCount; i++)
                                {
                                    SQLColumn col = new SQLColumn();
                                    col.name = r.DataReader.GetName(i);
                                    col.type = r.DataReader.GetDataTypeName(i);
                                    result.columns.Add(col);
                                }
                                while (r.DataReader.Read())
                                {
                                    object[] o = new object[r.DataReader.FieldCount];
                                    r.DataReader.GetValues(o);
                                    for (int i = 0; i < o.Length; i++)
                                    {
                                        if (o[i] is DBNull)
                                            o[i] = null;
                                    }
                                    result.rows.Add(o);
                                }
                            });
                        } catch (Exception ex)
                        {
                            // A failing read does not stop the script: its message is stored on
                            // that statement's result and scanning continues with the next
                            // statement.
                            result.error = ex.Message;
                        }
                        finally
                        {
                            if (!CanExecuteUpdate)
                                Ctx.RollBack();
                        }
                    }
                }
                else
                {
                    // Unlike a read error, this throws out of Execute and aborts the rest of the
                    // script, and the results gathered so far are not returned.
                    if (!CanExecuteUpdate)
                        throw new UnauthorizedAccessException();

                    // The reason is checked and written to the NF525 editor audit only on the
                    // first modification of a run; later modifications in the same script reuse
                    // it.
                    if(ReasonDone == false)
                    {
                        if (string.IsNullOrEmpty(Reason))
                            throw new Exception("Vous n'avez pas précisé de raison à votre modification de base !");
                        Ctx.Logs.NF525.AuditFonctionEditeur(logger.FonctionEditeurAuditNF525.MaintenanceBDD, Reason);
                        ReasonDone = true;
                    }
                    
                    Ctx.Logs.Audit("Injection modification base de données : {0}", query);
                    // Replicated statements are queued as instructions for the replicator, while
                    // non-replicated ones run at once on this service's own base.
                    if (Replicate)
                        Cache.Add(new InstSQL(query));
                    else
                        Ctx.SQLReader(query);
                    // Batches are flushed at NbOpsMax. For example, with 50 per batch, 120
                    // modifications go out as 50 and 50 while scanning, and the last 20 at the
                    // final flush in Execute.
                    if (Cache.Count >= NbOpsMax)
                        ExecutePendingOperations();
                }
            }

            public void Execute(Stream stream)
            {
                // These characters end a token. Every token is checked for $BODY$ and comment
                // markers before it is copied into the statement buffer sb.
                List<char> SeparatorChars = new List<char>();
                SeparatorChars.AddRange(new char[] { ' ', '\r', '\n', '-', ';', '!', ',', ':', '"', '\'', '(', ')', '\t' });
                StringBuilder sb = new StringBuilder();
                StringBuilder sc = new StringBuilder();
                bool dollar_quote = false;
                bool comment = false;
                bool quote = false;
                int nb = 0;
                using (var doing = Ctx.Doing("Execution d'un script de maintenance"))
                {
                    doing.SetProgress("Init. script");
                    long linesize = 0;
                    using (StreamReader file = new StreamReader(stream))
                    {
                        // The first pass only sums line lengths, excluding line endings, to serve
                        // as the denominator of the progress ratio.
                        while (!file.EndOfStream)
                            linesize += (long)file.ReadLine().Length;

                        long count = 0;
                        // The stream is rewound so the second reader scans the same content from
                        // the start.
                        stream.Seek(0, SeekOrigin.Begin);
                        using (StreamReader sr = new StreamReader(stream))
                        {
                            while (!sr.EndOfStream)
                            {
                                doing.SetProgress("{0:p} - {1} requêtes)", (float)count / linesize, nb);
                                int l = 0;
                                bool inline_comment = false;
                                string line = sr.ReadLine();
                                if (line == null)
                                    break;
                                count += (long)line.Length;
                                // The newline is put back so that the last token of each line ends
                                // on a separator and is flushed.
                                line += "\n";
                                // Whole lines starting with "--" or "//" are dropped before
                                // scanning.
                                if (line.StartsWith("--") || line.StartsWith("//") || line == "")
                                    continue;

                                for (int i = l; i < line.Length; i++)
                                {
                                    // Outside quotes, a backslash is copied together with the
                                    // following character, and the index skips past that character
                                    // so it is never tested as a separator.
                                    if (line[i] == '\\' && !quote && !dollar_quote && line.Length > i + 1)
                                    {
                                        sb.Append('\\');
                                        i++;
                                        sb.Append(line[i]);
                                    }
                                    else if (SeparatorChars.Contains(line[i]))
                                    {
                                        // The chunk is the text between the previous separator and
                                        // this one, and it may be empty when two separators are
                                        // adjacent.
                                        string chunk = line.Substring(l, i - l);
                                        if (chunk == "$BODY$")
                                        {
                                            // $BODY$ markers are turned into a single quote, so
                                            // the body becomes an ordinary string literal. The
                                            // separator after the marker is not copied.
                                            dollar_quote = !dollar_quote;
                                            sb.Append("'");

                                        }
                                        else if (chunk.StartsWith("/*") && !chunk.EndsWith("*/"))
                                        {
                                            comment = true;
                                            sc = new StringBuilder();
                                        }
                                        else if (chunk == "//")
                                        {
                                            inline_comment = true;
                                        }
                                        else if (chunk.EndsWith("*/"))
                                        {
                                            comment = false;
                                        }
                                        else if (comment == false && inline_comment == false)
                                        {
                                            sb.Append(chunk);

                                            // Inside a $BODY$ section every single quote is
                                            // doubled: the extra quote is added here and the
                                            // original is added in the else branch below. A body
                                            // such as 'x' therefore becomes ''x''.
                                            if (dollar_quote && line[i] == '\'')
                                            {
                                                sb.Append("'");
                                            }
                                            else if (line[i] == '\'')
                                                quote = !quote;

                                            // The terminating semicolon itself is not kept in the
                                            // submitted statement, and an empty statement, such as
                                            // one produced by ";;", is skipped without counting.
                                            if (line[i] == ';' && quote == false && dollar_quote == false)
                                            {
                                                string sql = sb.ToString().Trim();
                                                if (sql != "")
                                                {
                                                    ExecuteSQL(sql);
                                                    nb++;
                                                }
                                                sb = new StringBuilder();
                                            }
                                            else
                                            {
                                                sb.Append(line[i]);
                                            }
                                        }

                                        else if (comment == true)
                                        {
                                            // Text inside a block comment goes to sc and never
                                            // reaches the statement buffer.
                                            sc.Append(chunk);
                                            sc.Append(line[i]);
                                        }
                                        // The next chunk starts just after this separator.
                                        l = i + 1;
                                    }
                                }
                            }

                            // Text left after the last semicolon is run as a final statement, so a
                            // script that does not end with ";" still executes its last query.
                            string query = sb.ToString().Trim();
                            if (query != "")
                            {
                                ExecuteSQL(query);
                                nb++;
                            }

                            // The last partial batch of replicated modifications is flushed only
                            // here, after the whole input has been scanned.
                            ExecutePendingOperations();
                        }
                    }
                }
            }
        }

        [PHCAPI(AccessRights = "Droit:Admin_SaveBDD")]
        [PHCAPIMethodDoc("Execute une requête SQL", null, "Résultat de la requête")]
        public static IEnumerable<SQLResult> SQL(
            WebServiceSession webSession,
            RepGestionBase.ContexteMetier ctx,
            EmbeddedHttpServer.Core.HttpResponse response,
            [PHCAPIParamDoc("Requêtes SQL à exécuter")] string queries = null,
            [PHCAPIParamDoc("En cas de modification de la base, raison")] string reason = null,
            [PHCAPIParamDoc("En cas de modification de la base, spécifier vrai pour la répliquer, faux pour opérer que sur la base du service")] bool replicate = true,
            [PHCAPIParamDoc("En cas de modification de la base, priorité des opérations générées")] RepPriorities priority = RepPriorities.Streams,
            [PHCAPIParamDoc("En cas de modification de la base, nombre d'instructions maximum par opération")] int nb_ops = 50
            )
        {
            WebServiceSessionProfil s = webSession as WebServiceSessionProfil;
            // Modifications are allowed only for sessions with a maintenance access level of 3 or
            // more; lower levels can still run SELECT statements in read-only mode.
            SQLScript script = new SQLScript(ctx, s.MaintenanceLevelAccess >= 3, reason, replicate);
            // These settings are applied before Execute because they govern the batching and
            // priority of every replicated instruction the script produces.
            script.NbOpsMax = nb_ops;
            script.Priority = priority;
            // Non-empty queries text takes precedence, and the request body is used only when the
            // text is null or empty.
            if (queries != null && queries != "")
            {
                using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(queries)))
                {
                    script.Execute(ms);
                }
            }
            else
            {
                if (response.Request.RequestBodyStream == null)
                    throw new Exception("Vous n'avez fourni aucune requête ni aucun script à exécuter !");
                // The body is copied into a temporary stream and rewound first, because Execute
                // needs a seekable stream for its two passes over the input.
                using (TemplateObjet.TmpStream st = TemplateObjet.TmpStream.CreateWithMb(10))
                {
                    response.Request.RequestBodyStream.CopyTo(st);
                    st.Seek(0, SeekOrigin.Begin);
                    script.Execute(st);
                }
            }
            // Only the results of read statements are returned; modifications leave no entry in
            // this list.
            return script.Results;
        }

    }
}
