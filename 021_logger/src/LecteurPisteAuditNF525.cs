using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace logger
{
    /// <summary>
    /// Lit, en un seul flux, les fichiers journaliers d'une piste d'audit NF525
    /// (dossier/aaaa/audit-nf525-aaaaMMjj-NURn.log) des jours de debut à fin. Le flux commence,
    /// s'il y en a une, par la dernière ligne lisible des jours précédents : elle n'est pas de la
    /// période, mais elle permet de vérifier le chaînage de la première ligne de la période.
    /// </summary>
    public class LecteurPisteAuditNF525 : Stream
    {
        internal const string PrefixeFichier = "audit-nf525-";

        readonly Queue<string> _Fichiers = new Queue<string>();
        Stream _Courant;

        /// <param name="dossier">Dossier de la piste (celui qui contient les dossiers des années)</param>
        /// <param name="debut">Premier jour lu, null pour le début de la piste</param>
        /// <param name="fin">Dernier jour lu, null pour la fin de la piste</param>
        public LecteurPisteAuditNF525(string dossier, DateTime? debut, DateTime? fin)
        {
            if (!Directory.Exists(dossier))
                throw new FileNotFoundException("Il n'y a pas de piste d'audit NF525 dans ce dossier", dossier);
            string jourDebut = debut.HasValue ? Jour(debut.Value) : "";
            string jourFin = fin.HasValue ? Jour(fin.Value) : "99999999";
            List<string> precedents = new List<string>();
            foreach (string fichier in Fichiers(dossier))
            {
                string jour = Path.GetFileName(fichier).Substring(PrefixeFichier.Length, 8);
                if (string.CompareOrdinal(jour, jourDebut) < 0)
                    precedents.Add(fichier);
                else if (string.CompareOrdinal(jour, jourFin) <= 0)
                    _Fichiers.Enqueue(fichier);
            }
            LigneAuditNF525 ancre = DerniereLigne(precedents);
            if (ancre != null)
                _Courant = new MemoryStream(LigneAuditNF525.Encodage.GetBytes(ancre.Ligne + "\n"));
        }

        /// <summary>
        /// Fichiers de la piste, dans l'ordre : dossiers des années puis noms.
        /// </summary>
        internal static IEnumerable<string> Fichiers(string dossier)
        {
            if (!Directory.Exists(dossier))
                return new string[0];
            return Directory.GetDirectories(dossier).OrderBy(d => d, StringComparer.Ordinal)
                .SelectMany(d => Directory.GetFiles(d, PrefixeFichier + "*.log").OrderBy(f => f, StringComparer.Ordinal));
        }

        /// <summary>
        /// Dernière ligne lisible des fichiers donnés, dans leur ordre ; null s'il n'y en a pas.
        /// </summary>
        internal static LigneAuditNF525 DerniereLigne(IEnumerable<string> fichiers)
        {
            foreach (string fichier in fichiers.Reverse())
            {
                LigneAuditNF525 derniere = null;
                using (StreamReader lecteur = new StreamReader(File.Open(fichier, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), LigneAuditNF525.Encodage))
                {
                    string ligne;
                    while ((ligne = lecteur.ReadLine()) != null)
                    {
                        try
                        {
                            derniere = new LigneAuditNF525(ligne);
                        }
                        catch (Exception)
                        {
                            // Une ligne illisible est signalée à la lecture de la piste, pas ici.
                        }
                    }
                }
                if (derniere != null)
                    return derniere;
            }
            return null;
        }

        /// <summary>
        /// Jour local d'une date, au format des noms de fichiers
        /// </summary>
        static string Jour(DateTime date)
        {
            return (date.Kind == DateTimeKind.Utc ? date.ToLocalTime() : date).ToString("yyyyMMdd");
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            while (true)
            {
                if (_Courant == null)
                {
                    if (_Fichiers.Count == 0)
                        return 0;
                    _Courant = File.Open(_Fichiers.Dequeue(), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                }
                int lus = _Courant.Read(buffer, offset, count);
                if (lus > 0)
                    return lus;
                _Courant.Dispose();
                _Courant = null;
            }
        }

        public override bool CanRead { get { return true; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return false; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _Courant != null)
            {
                _Courant.Dispose();
                _Courant = null;
            }
            base.Dispose(disposing);
        }
    }
}
