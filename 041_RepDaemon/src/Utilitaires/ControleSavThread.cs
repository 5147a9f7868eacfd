/*
 * Computes SHA-256 hashes of the files in a folder, with one worker thread per processor. It then
 * either writes them with a signature to signe.txt or checks them against an existing signe.txt.
 * Workers share dicFiles under lock(this), each claiming one unlisted file at a time, hashing it
 * and storing the result until arret is set. To sign, call RunHash and then StopHashWait;
 * ControlHash starts its own workers. Both wait loops set attente, which limits retries on locked
 * files, and set arret once every file is done.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using EmbeddedHttpServer.Utils;
using logger;

namespace RepDaemon.Utilitaires
{
    internal class ControleSavThread
    {
        /// <summary>
        /// Keyed by file name without its directory. An empty array means claimed and in progress,
        /// null means given up, and anything else is the finished hash.
        /// </summary>
        private Dictionary<string, byte[]> dicFiles = new Dictionary<string, byte[]>();

        private List<Thread> Threads = new List<Thread>();

        private string dossier = "";

        /// <summary>
        /// Stops the worker loops. Only the wait loops set it and nothing clears it, so an instance
        /// runs a single hashing pass.
        /// </summary>
        private bool arret = false;

        /// <summary>
        /// Set once a wait for the hashes has begun: from then on a file that stays unreadable is
        /// given up after its retries.
        /// </summary>
        private bool attente = false;

        /// <summary>
        /// Starts the workers and returns at once. They hash files already in the folder and keep
        /// picking up new ones until StopHashWait ends the pass.
        /// </summary>
        public void RunHash(string dossier)
        {
            this.dossier = dossier;
            for (int i = 0; i < System.Environment.ProcessorCount; i++)
            {
                Thread thread = new Thread(this.MyMethod) { Name = "Thread" + i.ToString()};
                thread.Start();
                this.Threads.Add(thread);
            }
        }

        /// <summary>
        /// Attend la fin du calcul des empreintes puis écrit le fichier de signature
        /// </summary>
        public  void StopHashWait()
        {
            int nbFile = 0;
            if(Directory.Exists(this.dossier))
            {
                nbFile = Directory.GetFiles(this.dossier).Length;
            }

            attente = true;
            while (true)
            {
                lock (this)
                {
                    // Done only once every file present at the start has an entry and every entry
                    // has a non-empty hash or was given up (null). Files added later are still
                    // picked up before arret is set.
                    bool done = dicFiles.Count >= nbFile;

                    foreach(var t in dicFiles)
                    {
                        done &= t.Value == null || t.Value.Length != 0;
                    }
                    arret = done;
                }
                // The check runs once a second. Example: with 3 files at the start and entries
                // a=hash, b=empty, c=hash, done stays false until b's hash is stored. An empty
                // folder is done at the first check.
                Thread.Sleep(1000);
                if (arret)
                {
                    break;
                }

            }

            // CreateNew makes this throw if signe.txt already exists. Each body line is
            // "name;signed hash", and every one passes through a SHA-256 CryptoStream on its way
            // to the file.
            using (var signe =  File.Open(Path.Combine(dossier, "signe.txt"), FileMode.CreateNew , FileAccess.ReadWrite, FileShare.None))
            {
                HashAlgorithm sha = new SHA256Managed();
                sha.Initialize();

                // These blocks are disposed before sha.Hash is read below. Disposing the
                // CryptoStream finalizes the hash over all body lines.
                using (var hashStream = new CryptoStream( new NonClosingStream(signe), sha, CryptoStreamMode.Write))
                {
                    using (StreamWriter writer = new StreamWriter(new NonClosingStream(hashStream), Encoding.UTF8))
                    {
                        foreach (var t in dicFiles)
                        {
                            writer.WriteLine(t.Key + ";" + Crypte.SignerHash(t.Value));
                        }
                    }
                }

                signe.Flush();

                // The final line signs the hash of every line above it. ControlHash recomputes
                // that hash and checks it against this line.
                using (StreamWriter writer = new StreamWriter(signe, Encoding.UTF8))
                {
                    writer.WriteLine(Crypte.SignerHash(sha.Hash));
                }
            }
        }

        /// <summary>
        /// Each pass lists the folder, claims at most one new file, hashes it, then sleeps 100 ms.
        /// The loop exits after the pass in which arret is seen.
        /// </summary>
        public void MyMethod(object obj)
        {
            while (!arret)
            {
                if (Directory.Exists(dossier))
                {
                    String[] files = Directory.GetFiles(dossier);
                    string thisfile = "";
                    // Claims the file under the lock with an empty hash. An empty array means "in
                    // progress", so no other worker hashes it too; null means given up.
                    lock (this)
                    {
                        foreach (var pathFile in files)
                        {
                            if (!dicFiles.ContainsKey(new FileInfo(pathFile).Name))
                            {
                                dicFiles.Add(new FileInfo(pathFile).Name, new byte[] { });
                                thisfile = pathFile;
                                break;
                            }

                            if (arret)
                            {
                                break;
                            }
                        }
                    }

                    if (thisfile != "" && !arret)
                    {

                        bool ok = false;

                        int nbtry = 10;
                        do
                        {
                            try
                            {
                                // FileShare.None makes the open fail while any other handle has
                                // the file open, and such failures go to the retry path below.
                                using (var inputFile = File.Open(thisfile, FileMode.Open, FileAccess.Read, FileShare.None))
                                {
                                    HashAlgorithm sha = new SHA256Managed();
                                    sha.Initialize();

                                    using (var hashStream = new CryptoStream(new NonClosingStream(inputFile), sha, CryptoStreamMode.Read))
                                    {
                                        using (StreamReader reader = new StreamReader(new NonClosingStream(hashStream), Encoding.UTF8))
                                        {
                                            // ReadToEnd pulls every byte of the file through the
                                            // CryptoStream, so the hash covers the raw bytes; the
                                            // decoded text is discarded.
                                            reader.ReadToEnd();
                                        }
                                    }

                                    // Written under the lock, like every other access made while
                                    // the workers run.
                                    lock (this)
                                    {
                                        dicFiles[new FileInfo(thisfile).Name] = sha.Hash;
                                    }
                                    ok = true;
                                }
                            }
                            catch
                            {

                                Thread.Sleep(1000);
                                // Retries are only counted down once a wait for the hashes has
                                // begun. Before that, a locked file is retried every second with
                                // no limit.
                                if (attente)
                                {
                                    // Example: once attente is set, nbtry goes 10, 9, … down to
                                    // -1, so a file is given up after its eleventh failed attempt.
                                    nbtry--;
                                }

                                // A file given up has no hash: signing or checking it then fails.
                                if (nbtry < 0)
                                {
                                    lock (this)
                                    {
                                        dicFiles[new FileInfo(thisfile).Name] = null;
                                    }
                                    ok = true;
                                }
                            }
                        }
                        while (!ok);
                    }

                }


                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Returns false when the signature line does not match the other lines, or when a listed
        /// file has no entry or its hash does not verify. Throws when signe.txt has no lines.
        /// </summary>
        public bool ControlHash(string dossier)
        {
            this.dossier =  dossier;
            string line = null;
            HashAlgorithm sha = new SHA256Managed();
            sha.Initialize();
            // The hashed text goes to Stream.Null, because only the digest is needed.
            using (var hashStream = new CryptoStream(Stream.Null, sha, CryptoStreamMode.Write))
            {
                using (StreamWriter writer = new StreamWriter(new NonClosingStream(hashStream), Encoding.UTF8))
                {
                    using (var signe = File.Open(Path.Combine(dossier, "signe.txt"), FileMode.Open, FileAccess.Read, FileShare.None))
                    {
                        using (StreamReader reader = new StreamReader(new NonClosingStream(signe), Encoding.UTF8))
                        {
                            // line trails one read behind, so every line except the last is fed to
                            // the hash and the last one is left in line as the signature.
                            while(!reader.EndOfStream)
                            {
                                if (line != null)
                                {
                                    writer.WriteLine(line);
                                }
                                line = reader.ReadLine();
                            }
                        }
                    }
                }
            }

            if (line == null)
            {
                throw new System.Exception("Aucune signature détectée dans l'archive");
            }

            if (!logger.Crypte.VerifierHash(sha.Hash, line))
            {
                return false;
            }

            // Hashing starts only after the signature line checks out. signe.txt is itself in the
            // folder, so it is hashed and counted too, but no line refers to it.
            for (int i = 0; i < System.Environment.ProcessorCount; i++)
            {
                Thread thread = new Thread(this.MyMethod) { Name = "Thread" + i.ToString() };
                thread.Start();
                this.Threads.Add(thread);
            }

            int nbFile = 0;

            if (Directory.Exists(dossier))
            {
                nbFile = Directory.GetFiles(dossier).Length;
            }
            // This is the same wait as in StopHashWait; attente is set so locked files are given
            // up after their retries.
            attente = true;
            while (true)
            {
                lock (this)
                {
                    bool done = dicFiles.Count >= nbFile;

                    foreach (var t in dicFiles)
                    {
                        done &= t.Value == null || t.Value.Length != 0;
                    }
                    arret = done;
                }
                Thread.Sleep(1000);
                if (arret)
                {
                    break;
                }

            }

            line = null;


            // Read again from the start. The same one-line lag leaves the final signature line out
            // of the per-file checks.
            using (var signe = File.Open(Path.Combine(dossier, "signe.txt"), FileMode.Open, FileAccess.Read, FileShare.None))
            {
                using (StreamReader reader = new StreamReader(new NonClosingStream(signe), Encoding.UTF8))
                {
                    while (!reader.EndOfStream)
                    {
                        if (line != null)
                        {
                            string[] value = line.Split(new char[] {';'});

                            // Each body line must name a hashed file whose hash verifies against
                            // the stored value, and the first failure returns false.
                            if (dicFiles.ContainsKey(value[0]))
                            {
                                if (!Crypte.VerifierHash(dicFiles[value[0]], value[1]))
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }

                        line = reader.ReadLine();
                    }
                }
            }
            return true;
        }
    }
}
