using System;
using System.Windows.Forms;
using System.Threading;
using AvForm;
using MelnoBex;
using TemplateObjet;
using LoadResources;


namespace DesignProgress
{
    /// <summary>
    /// Traitment que un control ou une fenêtre peut lancer !
    /// </summary>
    public class Traitment : ProgressTraitment
    {
        /// <summary>
        /// Quand l'affichage est inactif, évite que le traitement ne s'affiche pas !
        /// </summary>
        private  bool _Cacher;

        /// <summary>
        /// Permet de Cacher le traitement !
        /// </summary>
        public bool Cacher
        {
            get { return _Cacher; }
            set
            {
                _Cacher = value;
                // Runs synchronously on the form's thread. Without a calling form whose handle
                // exists, only the flag is stored and is applied when the window is created.
                if (_InvokeCtrl != null && _InvokeCtrl.IsHandleCreated)
                    _InvokeCtrl.Invoke(new ThreadStart(_GestionCacheCache));
            }
        }

        /// <summary>
        /// Quand un trait.EndInvoke est appelé suite à un trait.BeginInvoke fait dans un formulaire.
        /// Il peut arriver que les formulaires soit détruit avant la fin du traitement.
        /// Dans ce cas, on ne veut pas lancer l'exception au niveau du thread principal. Il faut l'isoler et l'enregistrer dans une exception parallèle.
        /// </summary>
        protected Exception _InvokeErr;

        private static string _DefaultMainTitle = "";
        private static string _DefaultDescTitle = "";
        private static string _DefaultDescExplain = "";
        static Traitment()
        {
            ReloadTitlesCache();
        }

        /// <summary>
        /// Fenêtre de progression en cours d'affichage
        /// </summary>
        private VForm _ProgressForm;

        /// <summary>
        /// Indique s'il faut fermer la fenêtre parente en cas d'erreur
        /// </summary>
        private bool _CloseParentWindowOnError;

        /// <summary>
        /// Formulaire appelant le traitement
        /// </summary>
        protected Form _InvokeCtrl;

        /// <summary>
        /// Evenement appelé même si le formulaire a été fermé, permet de récupérer les erreurs générées côté serveur ! tout est passé dans la Stats
        /// ATTENTION à ne surtout pas manipuler des controles de type VControle ou similaires (le txteRet et le txteErr du controle sont déjà à leur nouvelle valeur) !
        /// </summary>
        public delegate void TraitmentEventHandler(Traitment Source, ProgressStats Stats);
        /// <summary>
        /// Evenement appelé lorsque le traitement est terminé. (Erreur potentiellement gérée)
        /// </summary>
        public delegate void TraitmentCompleteEventHandler(Traitment Source, System.Exception Error, ref bool ExceptionHandled);
        /// <summary>
        /// Evenement appelé lors que le traitement est terminé sans aucune erreur. 
        /// </summary>
        public delegate void TraitmentNoErrorEventHandler(Traitment Source);
        /// <summary>
        /// Objet appelé lorsqu'un UI des progression est créé
        /// </summary>
        /// <param name="Source"></param>
        /// <param name="ProgressWindow"></param>
        public delegate void TraitmentEventProgressWindowGetVisibleHandler(Traitment Source, VForm ProgressWindow);



        /// <summary>
        /// Evenement appelé pour exécuter ce traitement
        /// </summary>
        public event TraitmentEventHandler TraitmentProc;
        /// <summary>
        /// Evenement appelé dans le thread principal pour faire d'éventuels modification graphiques (barre de progression...)à l'écran
        /// </summary>
        public event TraitmentEventHandler GraphicProc;
        /// <summary>
        /// Evenement appelé lorsque le trait est terminé. (Erreur potentiellement gérée)
        /// </summary>
        public event TraitmentCompleteEventHandler TraitmentComplete;
        /// <summary>
        /// Evenement appelé lorsque le trait est terminé sans aucune erreur. 
        /// </summary>
        public event TraitmentNoErrorEventHandler CompleteNoError;
        /// <summary>
        /// Evenement appelé si une fenêtre de progression est crée
        /// </summary>
        public event TraitmentEventProgressWindowGetVisibleHandler ProgressWindowGetVisible;


        private readonly object SyncObj = new object();

        /// <summary>
        /// Timer permettant de lancer la fenêtre d'attente (après un délai donné)
        /// </summary>
        private System.Windows.Forms.Timer _Timer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Permet de déconnecter les saisies de l'itnerface (En begin...)
        /// </summary>
        public bool DeactiveLesSaisie = true;
        /// <summary>
        /// Manual Restart event
        /// </summary>
        System.Threading.ManualResetEvent _ManualResetEvent = new System.Threading.ManualResetEvent(false);

        /// <summary>
        /// Contexte d'exécution 
        /// </summary>
        public object[] ContextDatas
        {
            get { return (object[])this.ContextData; }
        }
        /// <summary>
        /// Contexte d'exécution 
        /// </summary>
        public object[] ContextReturnDatas
        {
            get { return (object[])this.ContextReturnData; }
        }

        /// <summary>
        /// Fenêtre de progression en cours (null si aucune)
        /// </summary>
        public VForm ProgressWindow
        {
            get { return _ProgressForm; }
        }

        /// <summary>
        /// Contrôle utilisé pour les appels graphiques
        /// </summary>
        public Control GraphicsInvokeControl
        {
            get { return _InvokeCtrl; }
        }

        /// <summary>
        /// Indique si le traitement est en cours d'exécution
        /// </summary>
        public bool Executing
        {
            get { return _TraitmentThread != null; }
        }

        /// <summary>
        /// Temps en millisecondes, avant l'affichage de la fenêtre de traitement. En deça de ce délai, Erc ne sOrt pas la fenêtre. Valeur &lt;0 veut dire ne pas sortir celle ci ! 
        /// </summary>
        private int _quietTime = 2000;
        /// <summary>
        /// Temps en millisecondes, avant l'affichage de la fenêtre de traitement. En deça de ce délai, Erc ne sOrt pas la fenêtre. Valeur &lt;0 veut dire ne pas sortir celle ci ! 
        /// </summary>
        public int QuietTime
        {
            get { return _quietTime; }
            set { _quietTime = value; }
        }
        protected string _Title = _DefaultMainTitle;

        public static void ReloadTitlesCache()
        {
            _DefaultMainTitle = LoadResources.LoadPack.Translate("Traitement de données");
            _DefaultDescTitle = LoadResources.LoadPack.Translate("Traitement de données");
            _DefaultDescExplain = LoadResources.LoadPack.Translate("Le programme est en train de traiter des données, cette opération peut prendre un peu de temps, merci de bien vouloir patienter...");
        }
        /// <summary>
        /// Titre par défaut de la fnêtre de progression si dans step aucun titre (main ou desc) n'a été donné !
        /// </summary>
        public override string Title
        {
            get
            {
                return _Title;
            }
            set
            {
                _Title = value;
                base.Title = value;
            }
        }

        /// <summary>
        /// Indique si une fenêtre de progression est affichée
        /// </summary>
        public bool ProgressWindowVisible
        {
            get { return _ProgressForm != null; }
        }

        protected readonly Object _Verrou = new Object();

        /// <summary>
        /// Seulement en mode debug !
        /// </summary>
        protected bool _showProgress = true;

        public Traitment() : base(LoadResources.LString.From("Traitement UI"), null, null)
        {
            this.Canceling += (args)=> { if (_InvokeCtrl!=null)
                {
                    Form fd = _InvokeCtrl.FindForm();
                    if (fd != null&&fd is ThemeForm && this.DeactiveLesSaisie)
                        (_InvokeCtrl as ThemeForm).DecInterface(this);
                }
            };
               
        }

        public Traitment(string Title) : base(LoadResources.LString.From(Title), null, null)
        {
            this._Title = Title;

            this.Canceling += (args) => {
                if (_InvokeCtrl != null)
                {
                    Form fd = _InvokeCtrl.FindForm();
                    if (fd != null && fd is ThemeForm && this.DeactiveLesSaisie)
                        (_InvokeCtrl as ThemeForm).DecInterface(this);
                }
            };
        }

        private void GraphicProcInvokation()
        {
            Exception ex = null;
            try
            {
                this.GraphicProc(this, this.Stats);
            }
            catch (Exception __ex)
            {
                ex = __ex;
            }
            this._InvokeErr = ex;
        }

        private delegate void ReturnInvokeTraitmentProc();

        private delegate void EndInvokeTraitmentProc(Exception ex);

        /// <summary>
        /// Procédure exécutée par le thread !
        /// </summary>
        private void ThreadProc()
        {
            Exception Err = null;
            // SyncObj is held for the whole job, so two ThreadProc runs on the same instance
            // cannot overlap. The event is set inside the lock so that BeginExecute only resumes
            // once this thread owns it.
            lock (SyncObj)
            {
                this._ManualResetEvent.Set();
                ResetCancel();
                this._InvokeErr = null;
                try
                {
                    Stats.Reset();
                    OnTraitment();
                    CancelCheck();
                }
                catch (Exception ex)
                {
                    Err = ex;
                }

                // An error raised by GraphicProc on the main thread is stored in _InvokeErr rather
                // than thrown there. It is picked up here, but a pending cancellation takes
                // priority, because CancelCheck throws first and that exception becomes Err.
                if (this._InvokeErr != null)
                {
                    try
                    {
                        CancelCheck();
                        Err = this._InvokeErr;
                    }
                    catch (Exception ex)
                    {
                        Err = ex;
                    }
                }
            }
            try
            {
                // Set before handing back to the UI, so a LaunchWaitWindow tick that fires late
                // will not open a progress window for a job that has finished.
                this._showProgress = false;
                if (_InvokeCtrl != null)
                {
                    // The end of the job is posted to the main window, not to _InvokeCtrl, so
                    // EndOfProc still runs when the calling form has been closed or disposed.
                    // BeginInvoke does not wait, so _TraitmentThread is cleared in the finally
                    // without waiting for EndOfProc.
                    if (!AvForm.WindowsManager.Manager.MainWindow.IsDisposed)
                        AvForm.WindowsManager.Manager.MainWindow.BeginInvoke(new EndInvokeTraitmentProc(EndOfProc), Err);
                    
                    // Logged on the worker thread rather than rethrown there, where nothing would
                    // catch it. EndOfProc was already queued with the same error.
                    if (Err != null && this.ThrowErrors)
                    {
                        logger.ULog.AppLog.Error(Err);
                    }
                }
                else
                {
                    //Lancer le traitement de fin normalement
                    EndOfProc(Err);
                }
            }
            finally
            {
                // Executing, EndExecute's polling and OnStartExecute's "already running" check all
                // depend on this field being cleared last.
                this._TraitmentThread = null;
            }
            //On retourne la main !!!

        }

        /// <summary>
        /// Fermerture de la fenêtre de progression
        /// </summary>
        public void CloseProgressWindow()
        {
            _Timer.Stop();
            _showProgress = false;
            //No lock with me ...
            VForm form = null;
            // Swaps the field out under _Verrou so that only one caller gets the form. A
            // concurrent LaunchWaitWindow then sees null and cannot reuse a form that is being
            // killed. Kill is called outside the lock.
            lock (_Verrou)
            {
                form = _ProgressForm;
                _ProgressForm = null;
            }
            if (form != null)
            {
                form.Kill();
            }
        }

        

        /// <summary>
        /// Appelé en synchronisme avec l'application principale une fois que le traitement est terminé !
        /// </summary>
        /// <param name="Err"></param>
        private void EndOfProc(Exception Err)
        {
            // Passed by ref to TraitmentComplete handlers. A handler that sets it to true stops
            // the error from being rethrown or logged below.
            bool AllreadyProc = false;

            try
            {
                try
                {
                    // Suppression de la gestion de déconnexion des événements (si la fenêtre est mofidiée dans le traitement.
                    if (_InvokeCtrl != null)
                        _InvokeCtrl.FormClosed -= new FormClosedEventHandler(Traitment_FormClosed);
                    CloseProgressWindow();
                    try
                    {
                        if (Err == null && this.CompleteNoError != null)
                        {

                            this.CompleteNoError(this);
                        }

                        if (this.TraitmentComplete != null)
                        {
                            this.TraitmentComplete(this, Err, ref AllreadyProc);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Handler failures are wrapped and then caught by the outer catch, which
                        // only logs them. An exception in CompleteNoError also skips
                        // TraitmentComplete.
                        throw new Exception(LoadResources.LoadPack.Translate("Erreur à la terminaison d'un traitement"), ex);
                    }

                    if (Err != null && this._CloseParentWindowOnError)
                    {
                        try
                        {
                            if (_InvokeCtrl != null)
                            {
                                if (_InvokeCtrl is VForm)
                                {
                                    (_InvokeCtrl as VForm).Kill();
                                }
                                else
                                {
                                    _InvokeCtrl.Close();
                                }
                            }
                        }
                        catch (Exception exWarn)
                        {
                            logger.ULog.AppLog.Warning(exWarn);
                        }
                    }
                }
                catch (Exception exo)
                {
                    logger.ULog.AppLog.Error(exo);
                }
                // Runs after the handlers, so they can mark the error as handled. Cancellations
                // are logged at the lower log level rather than as errors.
                if (Err != null && !AllreadyProc)
                {
                    if (this.ThrowErrors)
                    {
                        // With a calling form, the worker thread has already logged it, so it is
                        // not rethrown here on the main thread.
                        if (_InvokeCtrl == null)
                            throw Err;
                    }
                    else
                    {
                        logger.ULog.AppLog.Log((Err is CancelException) ? logger.LogLevel.INFO : logger.LogLevel.ERR, Err);
                    }
                }
            }
            //Dernier recours, on débloque le parent !
            finally
            {
                // Balances the IncInterface in BeginExecute. The Canceling handler, EndExecute and
                // BeginCancelUnsafe also call DecInterface, so a cancelled or awaited job can
                // decrement more than once.
                if (_InvokeCtrl != null)
                {
                    Form fd = _InvokeCtrl.FindForm();
                    if (fd != null && fd is ThemeForm && this.DeactiveLesSaisie)
                        (_InvokeCtrl as ThemeForm).DecInterface(this);
                }
            }
            //On retourne la main !!! (Plus de cycle d'exécution du thread)
        }

        private bool _ThrowErrors;

        public bool ThrowErrors
        {
            get { return _ThrowErrors; }
            set { _ThrowErrors = value; }
        }

        /// <summary>
        /// Permet de fermer la fenêtre parente si le traitement se termine en erreur
        /// </summary>
        public bool CloseParentWindowOnError
        {
            get { return _CloseParentWindowOnError; }
            set { _CloseParentWindowOnError = value; }
        }

        /// <summary>
        /// Helper de test pour sortir la boite de progression, mais ne pas bloquer !
        /// </summary>
        [Obsolete("La fonction poireautage n'est conseillée que pour des tests en mode DEBUG")]
        public void Poireautage()
        {
            int i = 100;
            while (i > 0)
            {
                Thread.Sleep(50);
                i--;
                CancelCheck();
            }
        }

        /// <summary>
        /// CODE POUR METTRE EN ATTENTE A CAUSE D'UNE EVENT LE TRAITEMENT ASYCHRONE (inutile si BeginExecute sans contrôle appelant)
        /// </summary>
        public void WaitControlInvoke()
        {
            // Only meaningful on the UI thread that owns the form. It waits for the handle, in 10
            // ms steps up to about 4 s (400 tries), unless a cancel flag is set.
            if (_InvokeCtrl != null && !_InvokeCtrl.InvokeRequired)
            {
                int c = 400;
                while (!_InvokeCtrl.IsHandleCreated && this._CancelFlag== CancelExecutionFlag.NoAbort)
                {
                    Thread.Sleep(10);
                    //Si on attend trop longtemps le formulaire actif d'appel, c'est vraiment suspect, on émet une remontée d'erreur
                    if (c-- < 0)
                    {
                        throw new System.TimeoutException(LoadResources.LoadPack.Translate("La création de fenêtre pour le traitement n'a pas aboutie dans les délais impartis !"));
                    }
                }
                CancelCheck();
            }
        }
        /// <summary>
        /// Ajout de code permettant de définir la fonction de lancement du traitement (Fluent)
        /// </summary>
        /// <param name="callBack"></param>
        /// <returns></returns>
        public Traitment OnDo(TraitmentEventHandler callBack)
        {
            this.TraitmentProc += callBack;
            return this;
        }
        /// <summary>
        /// Ajout de code permettant de définir la fonction de fin de traitement (erreur gérée ou non !) sera lancé dans le thread principal (Fluent)
        /// </summary>
        /// <param name="callBack"></param>
        /// <returns></returns>
        public Traitment OnEnd(TraitmentCompleteEventHandler callBack)
        {
            this.TraitmentComplete += callBack;
            return this;
        }

        public Traitment OnNoError(TraitmentNoErrorEventHandler callBack)
        {
            this.CompleteNoError += callBack;
            return this;
        }

        public void Execute(params Object[] Donnees)
        {
            Form c = null;
            // A first argument that is a Control is taken as the calling form and removed from the
            // data. A Control that is not a Form is replaced by the form containing it. Example: (form,
            // a, b) gives ContextData = {a, b}.
            if (Donnees != null && Donnees.Length > 0 && Donnees[0] is Control)
            {
                c = ((Control)(Donnees[0])).FindForm();
                //Transfert dans un tableau
                object[] param = new object[Donnees.Length - 1];
                if (param.Length > 0)
                {
                    Array.Copy(Donnees, 1, param, 0, param.Length);
                }
                Donnees = param;
            }
            this.Execute(c, Donnees);
        }

        /// <summary>
        /// Execution du traitement même en cas d'erreur ou de fermeture intempestive de la fenêtre fournissant les données !
        /// </summary>
        /// <param name="ParentControl"></param>
        /// <param name="Donnees"></param>
        private void Execute(System.Windows.Forms.Form ParentControl, params Object[] Donnees)
        {
            // Empty or null data leaves the previous ContextData in place rather than clearing it.
            if (Donnees != null && Donnees.Length > 0)
                this.ContextData = Donnees;
            lock (_Verrou)
            {
                OnStartExecute();
               
                _InvokeCtrl = ParentControl;

                // Marks the job as running on the caller's own thread. ThreadProc runs
                // synchronously, so no progress timer is started.
                _TraitmentThread = Thread.CurrentThread;
            }
            ThreadProc();
        }

        /// <summary>
        /// Relancement d'un traitement en cours d'exécution.
        /// </summary>
        /// <param name="TimeOut"></param>
        public void Restart(Form Window, int TimeOut)
        {
            // EndExecute pumps messages while holding this lock. Code reached through DoEvents
            // that locks the same object on this thread re-enters, because Monitor locks are
            // reentrant.
            lock (this)
            {
                EndExecute(TimeOut);
                BeginExecute(Window);
            }
        }

        public void Execute(ProgressTraitment Traitment, params Object[] Donnees)
        {
            this.Parent = (Traitment);
            this.Execute((Form)null, Donnees);
        }

        /// <summary>
        /// Thread principal de l'exécution !
        /// </summary>
        private Thread _TraitmentThread;

        public void BeginExecute(Form ParentWindow, params Object[] Donnees)
        {
            ResetCancel();

            //Fonctionnement asynchrone (à la logger !!!!)

            //Formulaire parent, certains controls ont une série de donnée éditable qui ne doivent pas être éditée pendant le traitement
            if (ParentWindow != null && ParentWindow.FindForm() is ThemeForm && this.DeactiveLesSaisie)
                (ParentWindow.FindForm() as ThemeForm).IncInterface(this);

            //Donnée à traiter
            if (Donnees != null && Donnees.Length > 0)
                this.ContextData = Donnees;

            lock (_Verrou)
            {
                _showProgress = true;
                // Throws while a job is running. In that case IncInterface above has already been
                // called and is not undone here.
                OnStartExecute();
               
                _ProgressForm = null;

                _InvokeCtrl = ParentWindow;
                if (_InvokeCtrl != null)
                {
                    // Closing the calling form cancels the job. EndOfProc removes this handler
                    // again.
                    _InvokeCtrl.FormClosed += new FormClosedEventHandler(Traitment_FormClosed);
                }
                _TraitmentThread = new Thread(new ThreadStart(ThreadProc));
            }


            _TraitmentThread.Start();
            // Blocks the caller until ThreadProc has taken SyncObj and set the event. ResetCancel
            // and Stats.Reset therefore run before the timer is armed and before the caller goes
            // on. The event is never reset, so on a later BeginExecute the wait returns at once.
            this._ManualResetEvent.WaitOne();

            // The check for -1 is covered by > 0. Zero, negative values, or no calling form mean
            // no progress window.
            if (_quietTime != -1 && _quietTime > 0 && _InvokeCtrl != null)
            {
                // A new handler is added on each BeginExecute to the same timer, so after n runs
                // one tick calls LaunchWaitWindow n times. Extra calls return because
                // _ProgressForm is already set.
                _Timer.Tick += new EventHandler(LaunchWaitWindow);
                _Timer.Interval = _quietTime;
                _Timer.Start();
            }
        }

        private void Traitment_FormClosed(object sender, FormClosedEventArgs e)
        {
            SystemCancel();
        }

        /// <summary>
        ///  On attend que le traitement soit fini (abandonnée car dépendance maximum à l'appelant)
        /// </summary>
        public void EndExecute()
        {
            EndExecute(-1);
        }

        /// <summary>
        /// Permet de forcer la déconnexion du thread et du traitement en cours (thread est tué !) pas de return en thread principal !!!
        /// Utilisation spéciale (pas de callBack pendant l'attente, Utilisé lors d'un redemarrage)
        /// </summary>
        public void EndExecute(int TimeOut)
        {
            try
            {
                if (TimeOut == -1)
                {
                    // Pumps messages while waiting, because EndOfProc is posted to the main
                    // window. A blocking Join on the UI thread would wait forever for that
                    // message.
                    while (this._TraitmentThread != null)
                    {
                        Thread.Sleep(50);
                        System.Windows.Forms.Application.DoEvents();
                    }
                }
                else
                {
                    System.DateTime D = System.DateTime.Now;
                    while (this._TraitmentThread != null && (System.DateTime.Now - D).TotalMilliseconds < TimeOut)
                    {
                        Thread.Sleep(50);
                        System.Windows.Forms.Application.DoEvents();
                    }
                    if (this._TraitmentThread != null)
                    {
                        // On timeout the thread keeps running. The finally block still unlocks the
                        // parent input.
                        throw new TimeoutException();
                    }
                }
            }
            finally
            {
                //Dernier recours, on débloque le parent !
                if (_InvokeCtrl != null)
                {
                    Form fd = _InvokeCtrl.FindForm();
                    if (fd != null && fd is ThemeForm && this.DeactiveLesSaisie)
                        (_InvokeCtrl as ThemeForm).DecInterface(this);
                }
            }
        }

        /// <summary>
        /// Attente de l'aborte du process !!!
        /// </summary>
        public void EndCancel()
        {
            EndCancel(-1);
        }

        /// <summary>
        /// Attente de l'aborte du process !!!
        /// </summary>
        public void EndCancel(int TimeOut)
        {
            EndExecute(TimeOut);
        }

        /// <summary>
        /// Fonction d'avortement d'un traitement en cours (attente que la fin)!
        /// </summary>
        public void Cancel()
        {
            {
                SystemCancel();
                EndCancel();
            }
        }

        /// <summary>
        ///  Fonction d'avortement d'un traitement en cours (sans attente possible)! 
        ///  Autorisée seulement en cas de demande de fermeture de formulaire !!!
        /// </summary>
        public void BeginCancelUnsafe()
        {
            SystemCancel();
            //Dernier recours, on débloque le parent !
            if (_InvokeCtrl != null)
            {
                Form fd = _InvokeCtrl.FindForm();
                if (fd != null && fd is ThemeForm && this.DeactiveLesSaisie)
                    (_InvokeCtrl as ThemeForm).DecInterface(this);
            }
            // Clearing this lets a new BeginExecute pass OnStartExecute while the old thread may
            // still be running and holding SyncObj. The new thread then waits on that lock.
            _TraitmentThread = null;
        }

       
      

        private void LaunchWaitWindow(object sender, EventArgs e)
        {
            ((System.Windows.Forms.Timer)(sender)).Stop();

            VTraitmentProgressWin F = null;
            lock (_Verrou)
            {
                try
                {
                    // Re-checked under _Verrou because the job may have ended, or the window may
                    // have been closed, between the timer being armed and this tick.
                    if (_TraitmentThread != null && _ProgressForm == null && _showProgress)
                    {
                        //Ajoute une etape fictive si ce n'était pas le cas
                        if (this.Stats.NbSteps < 1)
                        {
                            ProgressStep S = new ProgressStep(_DefaultDescTitle, _DefaultDescExplain, false);
                            this.Stats.AddStep(S);
                            this.Stats.ChangeToStep(0, ProgressStep.Area.PrincipalExplain | ProgressStep.Area.PrincipaTitle);
                            this.Stats.CurrentNbMade++;
                        }
                        F = new VTraitmentProgressWin();
                        if (this.ProgressWindowGetVisible != null)
                            F.Shown += new EventHandler(myProgressShow_Shown);
                        F.Text = this._Title;
                        F.vProgressBox.ProcessTitle = this._Title;

                        F.Owner = _InvokeCtrl;
                        F.Size = new System.Drawing.Size(F.Size.Width, 200);
                        F.vProgressBox.ProgressStats = this.Stats;
                        F.vProgressBox.CancelAsked += new VProgressBoxStdEventHandler(vProgressBox_CancelAsked);
                        // A window created while Cacher is true starts hidden, rather than
                        // appearing and then being hidden.
                        F.AutoVisible = !_Cacher;

                        _ProgressForm = F;
                    }
                }
                catch (Exception exa)
                {
                    logger.ULog.AppLog.Warning(exa, "Impossible de créer la fenêtre de progression");
                }
            }
            try
            {
                // Shown outside the lock, so handlers raised while showing (Shown,
                // ProgressWindowGetVisible) cannot block against CloseProgressWindow.
                if (F != null)
                   F.ShowOwned();
            }
            catch (Exception exa)
            {
                logger.ULog.AppLog.Warning(exa, "Impossible de créer la fenêtre de progression");
            }
        }

        private void myProgressShow_Shown(Object sender, EventArgs e)
        {
            
                if (this.ProgressWindowGetVisible != null)
                    ProgressWindowGetVisible(this, (VForm)sender);
            
        }

        /// <summary>
        /// Demande d'annulation par l'utilisateur depuis la fenêtre de progression
        /// </summary>
        /// <param name="Source"></param>
        private void vProgressBox_CancelAsked(VProgressControl Source)
        {
            UserCancel();
        }

        /// <summary>
        /// Appel du fenêtre de progression à l'initialisation. Ce traitement (appelé dans Execute) permet de vérifier que le déclenchement des traitement suivant peut avoir lieu (Vérification que le pdalegbox est ouvert, par exemple)
        /// </summary>
        protected virtual void OnStartExecute()
        {
            if (_TraitmentThread != null)
            {
                throw new Exception(LoadResources.LoadPack.Translate("Traitement déjà en cours!"));
            }
        }

        /// <summary>
        /// Traitement lors de l'exécution (thread principal) avec des possibles effets IHM !
        /// </summary>
        protected virtual void OnTraitment()
        {
            if (TraitmentProc != null)
            {
                TraitmentProc(this, Stats);
            }
            if (GraphicProc != null)
            {
                // GraphicProc runs synchronously on the main window. Its exception is stored in
                // _InvokeErr, so the worker continues and ThreadProc reports it.
                if (_InvokeCtrl == null || (_InvokeCtrl != null && !_InvokeCtrl.IsDisposed))
                    AvForm.WindowsManager.Manager.MainWindow.Invoke(new ReturnInvokeTraitmentProc(GraphicProcInvokation));
            }
        }

        private void _GestionCacheCache()
        {
            // Fields are read without _Verrou. This relies on being called on the UI thread,
            // through Cacher.
            if (_Cacher)
            {
                if (this._ProgressForm != null)
                    this._ProgressForm.Visible = false;
            }
            else
            {
                if (this._ProgressForm != null)
                {
                    this._ProgressForm.ForceVisible();
                    this._ProgressForm.Visible = true;
                }
            }
        }

    }

}
