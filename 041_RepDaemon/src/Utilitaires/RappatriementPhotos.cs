/*
 * Fetches photos whose data is empty but whose md5 is set, by calling the server's
 * Medias.FetchPhoto web API for each one in a background task. Work happens only within an hour
 * window, which by default wraps midnight from 21 to 7. A static field stops Execute from starting
 * a second run while one is active, and every path that ends a run clears it. The worker tries
 * each photo up to three times and blanks photos the server reports missing. It stops the whole
 * run on other errors, on disconnection, or when the window closes.
 */
using RepDaemon;
using RepGestionBase;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Threading;
using TemplateObjet;

namespace RepDaemon.Utilitaires
{
    internal class RappatriementPhotos
    {
        /// <summary>
        /// Static, so the guard holds across instances: Execute returns at once while it is set.
        /// </summary>
        private static RappatriementPhotos _RappatriementEnCours;
        private List<long> _NoPhotos;
        private RepSynchro _TLR;

        /// <summary>
        /// Window hours, inclusive at both ends; a start later than the end wraps past midnight.
        /// </summary>
        public int _PlageHoraireDebut = 21;
        public int _PlageHoraireFin = 7;

        public RappatriementPhotos()
        {
        }

        private bool EstDansLaPlageHoraire()
        {
            var h = DateTime.Now.Hour;
            if (_PlageHoraireDebut <= _PlageHoraireFin)
            {
                // Same-day window: for example, 8 to 17 accepts hours 8 through 17.
                return h >= _PlageHoraireDebut && h <= _PlageHoraireFin;
            }
            else
            {
                // Wrapping window: with 21 and 7, hours 23 and 3 pass and hour 12 fails.
                return h <= _PlageHoraireFin || h >= _PlageHoraireDebut;
            }
        }

        private void Programmation(RepDaemon repDaemon)
        {
            if (EstDansLaPlageHoraire())
            {
                // Outside the window nothing is started and the guard is cleared so that a later run
                // can start again.
                repDaemon.DoThreadedWork(ThreadMethod, "photos", "Rappatriement des photos manquantes");
            }
            else
            {
                _TLR = null;
                _RappatriementEnCours = null;
            }
        }

        private void ThreadMethod(ProgressTraitment tt)
        {
            try
            {
                // _NoPhotos is the list read by Execute before the task was scheduled.
                foreach (var noPhoto in _NoPhotos)
                {
                    using (var proc = tt.Logs.Do("Rappatriement de la photo n°{0}", noPhoto))
                    {
                        int attempt = 0;
                        while (attempt < 3)
                        {
                            // _TLR is re-read on each attempt, so a run cleared elsewhere stops at
                            // the next attempt.
                            var tlr = _TLR;
                            if (tlr == null)
                                return;

                            attempt++;

                            try
                            {
                                tt.Logs.DoStep("Essai n°{0}", attempt);
                                tt.CancelCheck();
                                if (!EstDansLaPlageHoraire())
                                {
                                    // If the window closes mid-run, Programmation finds it closed,
                                    // clears the fields and the run ends. Photos not yet reached
                                    // are selected again by the next Execute.
                                    Programmation(tlr.RepParent);
                                    return;
                                }
                                if (!tlr.Connected)
                                    return;

                                var vars = new NameValueCollection();
                                vars.Add("noPhoto", noPhoto.ToString());

                                using (var resp = tlr.WebApi(tt, "Medias.FetchPhoto", vars))
                                {
                                    // Any successful response ends the retry loop for this photo,
                                    // and a half-second pause follows before the next one.
                                    attempt = 99;
                                    Thread.Sleep(500);
                                }
                            }
                            catch (WebException wexc)
                            {
                                var resp = wexc.Response as HttpWebResponse;
                                if (resp == null)
                                {
                                    // Network issue
                                    tt.Logs.Warning(wexc, proc.Name, proc.Args);
                                    // No HTTP response means a network failure: wait 30 seconds,
                                    // then retry while attempts remain. Other HTTP status codes
                                    // match neither branch and simply retry.
                                    Thread.Sleep(30000);
                                }
                                else if (resp.StatusCode == HttpStatusCode.NotFound)
                                {
                                    tt.Logs.Warning("photo n°{0} non trouvée sur le serveur de média", noPhoto);
                                    using (var crep = DisposableContexteReplicateur.Init(tt, tlr.RepParent))
                                    {
                                        // Clearing md5 too takes the photo out of the selection in
                                        // Execute, so it is not requested again.
                                        crep.SQLReaderNonQuery($"UPDATE photo SET data = '', md5 = '' WHERE no_photo = {noPhoto}");
                                    }
                                    attempt = 99;
                                }
                            }
                            catch (Exception exc)
                            {
                                // Any other error stops the whole run, not just this photo.
                                tt.Logs.Error(exc, proc.Name, proc.Args);
                                return;
                            }
                        }
                    }
                }
            }
            finally
            {
                // Always releases the guard and the synchronizer reference so a later Execute can
                // start.
                _TLR = null;
                _RappatriementEnCours = null;
            }
        }

        public void Execute(ContexteReplicateur ctx)
        {
            // A run is already scheduled or active.
            if (_RappatriementEnCours != null)
                return;

            _RappatriementEnCours = this;
            try
            {
                var rd = ctx.Daemon as RepDaemon;
                if (rd == null)
                    throw new NotSupportedException();

                _TLR = rd.Synchronoton;

                // Photos whose content is missing but whose checksum is known.
                _NoPhotos = ctx.SqlQueryListInt64("SELECT no_photo FROM photo WHERE data = '' AND md5 <> ''");
                if (_NoPhotos.Count > 0)
                {
                    Programmation(rd);
                }
                else
                {
                    _TLR = null;
                    _RappatriementEnCours = null;
                }
            }
            catch
            {
                // On failure the guard is released before the exception is rethrown.
                _TLR = null;
                _RappatriementEnCours = null;
                throw;
            }
        }
    }
}
