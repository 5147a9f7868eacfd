/*
 * Claims a data zone for the running process by writing the current process id into a "pidfile"
 * there and holding it open for writing, with other processes allowed only to read it. A second
 * opener in the same zone gets an IOException, which is turned into an LException. Dispose closes
 * the stream, then deletes the file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using LoadResources;

namespace RepDaemon.Utilitaires
{
    public class PidFile : IDisposable
    {
        private readonly string _PidFilename;
        private readonly Stream _PidFile;
        public readonly bool BadPidFileExisted;

        public PidFile(string zonePath)
        {
            // Pid File run directory
            _PidFilename = zonePath + Path.DirectorySeparatorChar + "pidfile";

            // Store a flag about pid file existence
            BadPidFileExisted = File.Exists(_PidFilename);

            try
            {
                // Open the file for writing, readers only (max one daemon per directory)
                this._PidFile = File.Open(this._PidFilename, FileMode.Create, FileAccess.Write, FileShare.Read);

                byte[] pidBytes = Encoding.ASCII.GetBytes(Process.GetCurrentProcess().Id.ToString());
                this._PidFile.Write(pidBytes, 0, pidBytes.Length);
                this._PidFile.Flush();
            }
            catch (IOException)
            {
                throw new LException("La zone de donnée est déjà utilisée par un service de réplication en cours d'exécution");
            }
        }

        public void Dispose()
        {
            // The handle is released before the delete is attempted; a failed delete is swallowed,
            // so disposal does not throw from that step.
            this._PidFile.Close();
            try
            {
                File.Delete(this._PidFilename);
            }
            catch
            {
                // ignored
            }
        }
    }
}
