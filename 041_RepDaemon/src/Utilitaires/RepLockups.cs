using System;
using System.Collections.Generic;
using System.Linq;

namespace RepDaemon.Utilitaires
{
    /// <summary>
    /// Mécanisme de gestion globale des loques (coach métier, comptabilités)
    /// </summary>
    public abstract class RepLockups
    {
        protected List<RepLock> _registeredLocks = new List<RepLock>();
        
        /// <summary>
        /// A lock not renewed for more than 120 s counts as expired and is removed on the next call
        /// that looks at the list.
        /// </summary>
        public int LockUpTTLInSeconds = 120;

        /// <summary>
        /// At most 2 distinct live locks are granted; renewing an existing lock is not limited by
        /// this.
        /// </summary>
        public int MaxLockUps = 2;
        
        /// <summary>
        /// Supprimer un verrou (surclassable)
        /// </summary>
        /// <param name="Lock">Le verrou à supprimer</param>
        protected virtual void OnDeleteLockup(RepLock Lock)
        {
            _registeredLocks.Remove(Lock);
        }

        /// <summary>
        /// Mettre à jour un verrou (surclassable)
        /// </summary>
        /// <param name="SearchedLock">Le verrou demandé</param>
        /// <param name="FoundedLock">Le verrou trouvé</param>
        protected virtual void OnUpdateLockup(RepLock SearchedLock, RepLock FoundedLock)
        {
        }

        /// <summary>
        /// Evaluer de l'acceptation d'un verrou (surclassable)
        /// </summary>
        /// <param name="Lock">Le verrou demandé</param>
        /// <param name="NbCurrentLocks">Nombre de verrou courant (non expiré)</param>
        /// <returns>Vrai s'il faut refuser, faux sinon</returns>
        protected virtual bool OnEvaluateToDecline(RepLock Lock, int NbCurrentLocks)
        {
            if (NbCurrentLocks >= MaxLockUps)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Signaler à la gestion que le client se délock
        /// </summary>
        /// <param name="Lock">Le verrou à supprimer</param>
        public virtual void SignalDelock(RepLock Lock)
        {
            lock (_registeredLocks)
            {
                List<RepLock> _rllockToDrop = new List<RepLock>();
                foreach (RepLock rllock in _registeredLocks)
                {
                    // Expired locks are removed here too, together with any that match the
                    // released one.
                    if ((DateTime.Now - rllock.DateLock).TotalSeconds > LockUpTTLInSeconds ||
                        rllock.IsSame(Lock))
                    {
                        _rllockToDrop.Add(rllock);
                    }
                }
                foreach (RepLock rllock in _rllockToDrop)
                {
                    OnDeleteLockup(rllock);
                }
            }
        }

        /// <summary>
        /// Simuler une demande de Lock
        /// </summary>
        /// <param name="Lock">Le verrou à demander</param>
        /// <returns>Vrai si le demandeur peut s'accaparer le lock, faux s'il faut refuser</returns>
        public bool TestLock(RepLock Lock)
        {
            return _RequestLock(Lock, true) != null;
        }

        /// <summary>
        /// Demande d'un verrou au serveur
        /// </summary>
        /// <param name="Lock">Le verrou à demander</param>
        /// <returns>Un objet verrou apportant les informations utiles au demandeur s'il peut s'accaparer le lock, Null s'il faut refuser</returns>
        public RepLock RequestLock(RepLock Lock)
        {
            return _RequestLock(Lock, false);
        }
        
        /// <summary>
        /// Obtenir les verrous réellement en cours, avec une fonction de dégagement.
        /// </summary>
        /// <returns>La liste des verrous actuellement en cours</returns>
        public RepLock[] GetCurrentLocks()
        {
            lock (_registeredLocks)
            {
                List<RepLock> _LResult = new List<RepLock>();
                
                // clean out outdated locks
                List<RepLock> _rllockToDrop = new List<RepLock>();
                foreach (RepLock rllock in _registeredLocks)
                {
                    if ((DateTime.Now - rllock.DateLock).TotalSeconds > LockUpTTLInSeconds)
                    {
                        _rllockToDrop.Add(rllock);
                        continue;
                    }
                    _LResult.Add(rllock);
                }
                foreach (RepLock rllock in _rllockToDrop)
                {
                    OnDeleteLockup(rllock);
                }

                return _LResult.ToArray();
            }
        }
        
        /// <summary>
        /// Méthode mutualisée de gestion de la demande de lock
        /// </summary>
        /// <param name="Lock">Lock à poser/tester</param>
        /// <param name="TestMode">Vrai = mode test, simulation</param>
        /// <returns>Le verrou, avec informations sur la détention ou null</returns>
        private RepLock _RequestLock(RepLock Lock, bool TestMode)
        {
            lock (_registeredLocks)
            {
                int nbCurrentLocks = 0;
                RepLock FoundedLock = null;
                List<RepLock> _rllockToDrop = new List<RepLock>();
                foreach (RepLock rllock in _registeredLocks)
                {
                    if ((DateTime.Now - rllock.DateLock).TotalSeconds > LockUpTTLInSeconds)
                    {
                        _rllockToDrop.Add(rllock);
                        continue;
                    }
                    else 
                    {
                        if (rllock.IsSame(Lock))
                        {
                            FoundedLock = rllock;
                            // A matching lock is not counted, so its owner can renew even when
                            // MaxLockUps is reached.
                            continue;
                        }
                    }
                    nbCurrentLocks++;
                }

                // Expired locks are removed even in test mode.
                foreach (RepLock rllock in _rllockToDrop)
                {
                    OnDeleteLockup(rllock);
                }

                if (FoundedLock == null)
                {
                    FoundedLock = Lock;
                    if (OnEvaluateToDecline(FoundedLock, nbCurrentLocks))
                    {
                        return null;
                    }

                    if (!TestMode)
                    {
                        // A new lock is only stored outside test mode, so TestLock never takes a
                        // slot.
                        _registeredLocks.Add(FoundedLock);
                    }
                }

                if (!TestMode)
                {
                    // For a renewal this is the time since the last request; for a new lock it is
                    // the gap since the object was created.
                    FoundedLock.EllapsedTime = DateTime.Now - FoundedLock.DateLock;
                    FoundedLock.DateLock = DateTime.Now;

                    OnUpdateLockup(Lock, FoundedLock);
                }

                return FoundedLock;
            }
        }
        
        /// <summary>
        /// Permet de repersonaliser un verrou.
        /// </summary>
        public class RepLock
        {
            public DateTime DateLock = DateTime.Now;

            public DateTime DateCreate = DateTime.Now;

            public TimeSpan EllapsedTime;

            public virtual bool IsSame(RepLock repLock)
            {
                // Returns false by default, so each request looks new and renewals never match
                // until a subclass overrides this.
                return false;
            }
        }
    }
}
