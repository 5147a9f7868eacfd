/*
 * Runs the psql command-line tool as a child process and drives it over standard input. Each
 * command is made synchronous by writing a NOTIFY marker after it and waiting until psql echoes
 * that marker back on standard output. Open must be called first: it starts the process with
 * connection settings from the daemon configuration and credentials in PGUSER and PGPASSWORD, then
 * sets the client encoding. Dump routes result lines to a stream and wraps them so the stream can
 * be loaded back into a table.
 */
using LoadResources;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using TemplateObjet;
using TemplateObjet.Progression;

namespace RepDaemon.Utilitaires.MiseAJour
{
    /// <summary>
    /// Appel à l'utilitaire psql, pour les commandes SQL gourmandes en données
    /// </summary>
    public class PsqlCaller
    {
        /// <summary>
        /// Written after every command. Because of -e, psql echoes it only once the preceding
        /// command has finished, and that echo ends the wait.
        /// </summary>
        private const string EndTag = "NOTIFY fin;";

        private ProcessCaller _Process;
        /// <summary>
        /// AutoReset, so each Set releases one wait and the next command waits afresh.
        /// </summary>
        private EventWaitHandle _WaitForCmdEnd = new EventWaitHandle(false, EventResetMode.AutoReset);
        private Stream _OutputStream;
        private StringBuilder _TextOutput;
        /// <summary>
        /// Last command written; used to drop psql's echo of it from captured output.
        /// </summary>
        private string _CurrentQuery = ""; 

        public PsqlCaller()
        {
        }

        public void Open(ProgressTraitment Traitment, RepDaemon ParentDaemon)
        {
            var bddAdress = ParentDaemon.Config.SQLServerURL;
            string tool = "psql";
            string pg_port = "";
            if (bddAdress.Port > 0)
            {
                pg_port = " -p " + bddAdress.Port.ToString(); 
            }
            // -e echoes commands, while -q and -t suppress messages and table headers and footers,
            // so stdout carries only rows. The port is added only when positive; otherwise psql
            // uses its default.
            string args = " -e -d " + bddAdress.Path + " -q -t -h " + bddAdress.Host + pg_port;
            _Process = new ProcessCaller(ParentDaemon.Config.BddSaveUtilities + tool, args, ".", null);
            // UTF-8 output matches the client encoding set at the end of Open.
            _Process.OutputEncoding = Encoding.UTF8;
            _Process.OutputErrorEncoding = Encoding.Default;
            _Process.StdOutReceived += delegate(ProcessCaller Caller, string Text)
            {
                if (Text == EndTag)
                {
                    _WaitForCmdEnd.Set();
                }
                else if (Text != _CurrentQuery)
                {
                    // During Dump, each result line is written to the stream with its newline
                    // restored.
                    if (_OutputStream != null)
                    {
                        if (Text != _CurrentQuery)
                        {
                            // pour stocker les résultat des requètes
                            byte[] bytes = Encoding.UTF8.GetBytes(Text + "\n");
                            _OutputStream.Write(bytes, 0, bytes.Length);
                        }
                    }
                    else if (_TextOutput != null && Text != string.Empty) // pas besoin de _CurrentQuery ici, elle n'est jamais renvoyée par le serveur quand on a pas un fichier en sortie ... 
                    {
                        _TextOutput.Append(Text + "\n" );
                    }
                }
            };
            _Process.StdErrReceived += delegate(ProcessCaller Caller, string Text)
            {
                // psql's error output is only printed to the console and does not release the
                // wait.
                Console.WriteLine(Text);
            };
            
            // The credentials are placed in the standard libpq environment variables on this
            // process before Run, so the child process can read them.
            System.Environment.SetEnvironmentVariable("PGUSER", bddAdress.User);
            System.Environment.SetEnvironmentVariable("PGPASSWORD", bddAdress.Password);
            _Process.Run();

            // Sent through WriteLine, so Open returns only after psql has processed this first
            // command.
            WriteLine(Traitment, @"SET NAMES 'UTF-8';");
        }

        public void Begin(ProgressTraitment Traitment)
        {
            WriteLine(Traitment, "BEGIN ISOLATION LEVEL READ COMMITTED;");
        }

        public void Commit(ProgressTraitment Traitment)
        {
            WriteLine(Traitment, "COMMIT;");
        }

        public void RollBack(ProgressTraitment Traitment)
        {
            WriteLine(Traitment, "ROLLBACK;");
        }

        public void Close(ProgressTraitment Traitment)
        {
            // \q is written without the end marker because psql exits instead of acknowledging;
            // WaitForExit blocks until it does.
            _Process.WriteLine(@"\q");
            _Process.WaitForExit();
        }

        protected void _WriteLine(string Line)
        {
            
            if (_Process == null)
            {
                // Any command issued before Open fails here.
                throw new InvalidOperationException(LoadPack.Translate("Il faut d'abord lancer Psql à l'aide d'open avant d'executer des commandes !"));
            }
            _CurrentQuery = Line;
            _Process.WriteLine(Line);
        }

        /// <summary>
        /// Envoyer une commande à psql et attendre l'aquittement.
        /// </summary>
        /// <param name="WriteTraitment">Traitement de progression</param>
        /// <param name="Line">Commande à envoyer</param>
        public void WriteLine(ProgressTraitment WriteTraitment, string Line)
        {
            _WriteLine(Line);
            // The marker follows the command; CancelableWaitOne blocks until its echo arrives or
            // the work is cancelled.
            _Process.WriteLine(EndTag);
            WriteTraitment.CancelableWaitOne(_WaitForCmdEnd);
        }

        /// <summary>
        /// Utiliser psql pour récupérer les informations de la table en sortie dans un fichier.
        /// </summary>
        /// <param name="WriteTraitment">Traitement de progression</param>
        /// <param name="Table">Table</param>
        /// <param name="Query">Table, et/ou complément de requête (clause WHERE)</param>
        /// <param name="Output">Flux de sortie</param>
        public void Dump(ProgressTraitment WriteTraitment, string Table, string Query, Stream Output)
        {
            // Output goes to the stream only for this command. Example: Dump(tt, "photo", "SELECT
            // * FROM photo", s) writes "COPY photo FROM stdin;", then the rows, then "\.", the
            // layout psql reads to load rows back into a table.
            _OutputStream = Output;
            byte[] bytes = Encoding.UTF8.GetBytes("COPY " + Table + " FROM stdin;\n");
            Output.Write(bytes, 0, bytes.Length);

            WriteLine(WriteTraitment, "COPY (" + Query + ") TO stdout;");
            bytes = Encoding.UTF8.GetBytes("\\.\n"); 
            Output.Write(bytes, 0, bytes.Length);
            _OutputStream = null;
        }
    }
}
