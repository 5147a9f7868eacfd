using System;
using RepClient.Utilitaires;
using LoadResources;
using RepCommon;
using System.ComponentModel;
using NetworkLayer.Comm;

namespace RepDaemon.Utilitaires
{
    /// <summary>
    /// Implémentation des verrous sur les fichiers pour les transferts de fichiers entre client et serveurs
    /// </summary>
    public class RepFileLockups : RepLockups
    {
        /// <summary>
        /// Retourne la liste des téléchargements effectués sur le serveur
        /// (à utiliser dans un logger GUI par exemple)
        /// </summary>
        /// <returns>informations sur les transferts</returns>
        public RepFileLock[] GetTransferts()
        {
            RepLock[] CurrentLocks = GetCurrentLocks();
            RepFileLock[] SubLocks = new RepFileLock[CurrentLocks.Length];
            for (int i = 0; i < CurrentLocks.Length; i++)
                SubLocks[i] = (RepFileLock)CurrentLocks[i];

            return SubLocks;
        }

        protected override void OnDeleteLockup(RepLock Lock)
        {
            base.OnDeleteLockup(Lock);
            RepFileLock FLock = Lock as RepFileLock;
            if (FLock != null && FLock.DeleteAfterDelock)
                RequestFileDelete((RepDaemon)FLock.Slot.ParentDaemon, FLock.Filename);
        }

        /// <summary>
        /// Refuses a transfer only for endpoints outside the LAN when the current count has reached
        /// MaxConcurrentTransfert. LAN transfers are never refused here.
        /// </summary>
        protected override bool OnEvaluateToDecline(RepLock Lock, int NbCurrentLocks)
        {
            RepFileLock FLock = (RepFileLock)Lock;
            RepDaemon ParentDaemon = (RepDaemon)FLock.Slot.ParentDaemon;

            //Refuse le téléchargement s'il vient d'une machine distante (hors LAN)
            //et qu'il y a déjà trop de transferts fichiers en cours
            if (FLock.Slot.EndPointCaps.IsOutsideLAN && NbCurrentLocks >= ParentDaemon.Config.RemoteConfiguration.MaxConcurrentTransfert)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Fonction appelées par les threads utilisant un fichier (Télécharger ou en train d'envoyer avec TelechargerFichier)
        /// </summary>
        /// <param name="Slot">endpoint VNW qui demande le verrou</param>
        /// <param name="Lock">verrou demandé</param>
        /// <returns>verrou retourné par le gestionnaire de verrous</returns>
        public RepFileLock RequestLock(VNWSlot Slot, RepFileLock Lock)
        {
            Lock.Slot = Slot;
            RepFileLock Ret = (RepFileLock)RequestLock(Lock);
            return Ret;
        }

        protected override void OnUpdateLockup(RepLock SearchedLock, RepLock FoundedLock)
        {
            RepFileLock Search = (RepFileLock)SearchedLock;
            RepFileLock Found = (RepFileLock)FoundedLock;

            // The speed is computed from the previous packet size over the elapsed time, before
            // BytesToDo is overwritten. A zero elapsed time gives 0 instead of infinity.
            double d = Found.EllapsedTime.TotalSeconds;
            if (d == 0)
                Found.Speed = 0.0;
            else
                Found.Speed = Found.BytesToDo / d;

            Found.BytesToDo = Search.BytesToDo;
            Found.Position = Search.Position;
            // A zero or negative size in the update keeps the size already known.
            if (Search.TotalSize > 0)
                Found.TotalSize = Search.TotalSize;

        }

        public bool TestLock(VNWSlot Slot)
        {
            RepFileLock Lock = new RepFileLock();
            Lock.Slot = Slot;
            return TestLock(Lock);
        }

        /// <summary>
        /// Fonction appelées par les threads utilisant un fichier (Télécharger ou en train d'envoyer avec TelechargerFichier)
        /// </summary>
        /// <param name="Slot">endpoint VNW qui utilise le fichier</param>
        /// <param name="Filename">Filename du téléchargement</param>
        /// <param name="Mode">mode utilisé (PUT ou GET)</param>
        public void SignalDelock(VNWSlot Slot, string Filename, ModeTelechargement Mode)
        {

            RepFileLock Lock = new RepFileLock();
            Lock.Filename = Filename;
            Lock.Slot = Slot;
            Lock.Mode = Mode;
            SignalDelock(Lock);
        }

        /// <summary>
        /// When a lock still uses the file, the deletion is deferred: DeleteAfterDelock is set and
        /// OnDeleteLockup deletes the file on release. Otherwise it is deleted now, and a failure
        /// is only logged.
        /// </summary>
        public void RequestFileDelete(RepDaemon Daemon, String Filename)
        {
            lock (_registeredLocks)
            {
                bool DoDelete = true;
                foreach (RepLock LockItem in _registeredLocks)
                {
                    RepFileLock FLockItem = LockItem as RepFileLock;
                    if (FLockItem != null)
                    {
                        if (FLockItem.Filename == Filename)
                        {
                            DoDelete = false;
                            FLockItem.DeleteAfterDelock = true;
                        }
                    }
                }

                if (DoDelete)
                {
                    try
                    {
                        System.IO.File.Delete(Filename);
                        RepFileProperties.Clean(Filename);
                    }
                    catch (Exception ex)
                    {
                        Daemon.AddLogError(new Exception(LoadPack.StringFormat("Impossible d'effacer le fichier «{0}» !", Filename), ex));
                    }

                }
                else
                    Daemon.AddLogDebug(LoadPack.StringFormat("Demande d'effacement du fichier «{0}» mais celui-ci est occupé par une opération de téléchargement, effacement programmé !", Filename));
            }
        }


        /// <summary>
        /// Structure de la classe représentant un téléchargement de fichier sur le serveur
        /// </summary>
        public class RepFileLock : RepLock
        {
            /// <summary>
            /// Mode du téléchargement
            /// </summary>
            public ModeTelechargement Mode;
            /// <summary>
            /// NAme du fichier sur lequel tourne l'upload / download
            /// </summary>
            public string Filename = "";
            /// <summary>
            /// Position actuelle du téléchargement EN COURS sur le fichier
            /// </summary>
            public long Position;
            /// <summary>
            /// Taille totale du fichier visé (peut être donné par défaut en argument de la commande, sinon sera évalué)
            /// </summary>
            public long TotalSize;
            /// <summary>
            /// Nombre d'octets envoyé en cours en "paquet" EN COURS sur le fichier
            /// </summary>
            public int BytesToDo;
            /// <summary>
            /// Nombre d'octets par seconde que l'on arrive à envoyer en moyenne
            /// </summary>
            public double Speed;
            /// <summary>
            /// VNW endpoint qui utilise le fichier
            /// </summary>
            public VNWSlot Slot;
            /// <summary>
            /// TRUE si le fichier doit etre supprimé quand l'opération est terminée
            /// </summary>
            public bool DeleteAfterDelock;

            public RepFileLock()
            {
            }

            public RepFileLock(ModeTelechargement Mode, string Filename, long Position, long TotalSize, int BytesToDo) : base()
            {
                this.Mode = Mode;
                this.Filename = Filename;
                this.Position = Position;
                this.TotalSize = TotalSize;
                this.BytesToDo = BytesToDo;
            }

            /// <summary>
            /// Two locks are the same when slot ID, file name and mode match; position and sizes
            /// are ignored.
            /// </summary>
            public override bool IsSame(RepLock repLock)
            {
                RepFileLock FLock = repLock as RepFileLock;
                if (FLock == null) return false;
                if (this.Slot.Id != FLock.Slot.Id || this.Filename != FLock.Filename || this.Mode != FLock.Mode)
                    return false;
                return true;
            }
        }

        public enum ModeTelechargement
        {
            /// <summary>
            /// Mode Downloads
            /// </summary>
            [Description("GET")]
            Download,
            /// <summary>
            /// Mode Uploads
            /// </summary>
            [Description("PUT")]
            Upload,
            [Description("GET/HTTP")]
            HttpDownload
        }

    }
}
