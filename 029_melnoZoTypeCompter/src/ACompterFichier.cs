using System.Collections.Generic;
using System.IO;
using System.Text;
using logger;
using RepGestionBase;
using RepGestionBase.Replication;

namespace melnoZo.TypeCompter
{
    /// <summary>
    /// Fichier d'un compteur de passages : each format reads its lines (Lecture) into counts and
    /// saves them (Enregistre) in compterpassage through the replication, one row per store,
    /// machine, sensor and time, so a file read again updates its rows.
    /// </summary>
    public abstract class ACompterFichier
    {
        /// <summary>
        /// Colonnes qui désignent la ligne d'un comptage
        /// </summary>
        private static readonly string[] _Cles = { "no_magasin", "idmachine", "idcapteur", "heure" };

        protected readonly OptionCompter _OptionCompter;
        protected readonly ContexteReplicateur _ContexteReplicateur;
        protected readonly ULog _ULog;

        /// <summary>
        /// Fichier en cours de lecture
        /// </summary>
        protected StreamReader _File;

        protected string _FileName;

        protected ACompterFichier(OptionCompter OptionCompter, ContexteReplicateur ContexteReplicateur)
        {
            _OptionCompter = OptionCompter;
            _ContexteReplicateur = ContexteReplicateur;
            _ULog = ContexteReplicateur.Logs;
        }

        /// <summary>
        /// Lit le fichier et enregistre ses comptages.
        /// </summary>
        public void Lecture(string FileName)
        {
            _FileName = FileName;
            using (_File = new StreamReader(FileName, Encoding.Default))
                Lecture();
            _File = null;
        }

        /// <summary>
        /// Lit les lignes de _File, then Enregistre the counts.
        /// </summary>
        protected abstract void Lecture();

        /// <summary>
        /// Enregistre les comptages, as one operation.
        /// </summary>
        protected void Enregistre(List<GestionCompter.DonneeCompter> Donnees)
        {
            var instructions = new Instructions();
            foreach (GestionCompter.DonneeCompter donnee in Donnees)
            {
                instructions.Add(new InstInsertToUpdateMagic("compterpassage", _Cles,
                    new Field("no_magasin", donnee.Mo_Magasin),
                    new Field("idmachine", donnee.IdMachine),
                    new Field("idcapteur", donnee.IdCapteur),
                    new Field("heure", donnee.Heure),
                    new Field("date", donnee.Date),
                    new Field("passage", donnee.Passage),
                    new Field("sens", donnee.Sens)));
            }
            _ContexteReplicateur.SendToReplicateur(instructions);
        }
    }
}
