/*
 * Represents a cancelable unit of work with a unique ID. Each instance is registered by weak
 * reference in a static dictionary, so Search, ProcessesDump and the child scans can find live
 * instances without keeping them alive. A stack of LogProcessItem steps records the current
 * activity: Doing and LogDoing push a step and return a DoLogToken, and disposing the token pops
 * the stack and stamps the step underneath. Cancellation combines a flag with a lazily created
 * CancellationTokenSource. UserCancel and SystemCancel set the flag, pass it down to every
 * descendant and then signal the token. The copy, file-open, wait and sleep helpers poll
 * CancelCheck in short slices, so a cancel surfaces as a CancelException.
 */
using System;
using System.IO;
using System.Collections.Generic;

using System.Threading;
using System.Threading.Tasks;

using System.Runtime;
using System.Collections.Concurrent;
using TemplateObjet.Progression;
using System.Collections;
using LoadResources;

namespace TemplateObjet
{
    /// <summary>Exception useful for provoke an end in a traitment if the user cancel it</summary>
    public class CancelException : Exception
    {
        /// <summary>
        /// This form leaves SystemAbort false.
        /// </summary>
        public CancelException() : base(LoadPack.Translate("Annulation demandée par l'utilisateur")) { }
        public CancelException(bool SystemAbort)
            : base(SystemAbort ? LoadPack.Translate("Annulation demandée par le système") : LoadPack.Translate("Annulation demandée par l'utilisateur"))
        { this.SystemAbort = SystemAbort; }
        /// <summary>
        /// Set to true when CancelCheck throws because of SystemCancel, and false for a user
        /// cancel.
        /// </summary>
        readonly public bool SystemAbort;
    }

    /// <summary>Liste les traitements actives (un tranfert, une connexion... en cours)</summary>
    public class ProgressTraitment: ICancelable, IDisposable
    {
        /// <summary>
        /// Lock object guarding the increment of ID_Pool. The counter starts at 0, so the first
        /// instance gets ID 1.
        /// </summary>
        private static object _ID_PoolSem = new Object();
        private static ulong ID_Pool = 0;
        /// <summary>
        /// Keyed by ID. Weak references let the garbage collector reclaim instances while they are
        /// still listed. Dispose, which the finalizer also calls, removes the entry.
        /// </summary>
        private static ConcurrentDictionary<ulong, WeakReference<ProgressTraitment>> _AllTraitments = new ConcurrentDictionary<ulong, WeakReference<ProgressTraitment>>();

        /// <summary>
        /// Length in milliseconds of each wait slice in the cancelable waits, so a cancel is
        /// noticed within about one second.
        /// </summary>
        const int _CancelableThreesold = 1000;

        public object ContextData;
        public object ContextReturnData;
        public logger.ULog Logs { get; internal set; }

        /// <summary>Possiblity to make a back change - to reset to the original - Auto call in dispose</summary>
        public class LogSwitch : IDisposable
        {
            /// <summary>
            /// The log that was in place before the switch, written back to the traitment on
            /// Dispose.
            /// </summary>
            public logger.ULog ParentLog { get; private set; }
            /// <summary>
            /// Null when the switch was made permanent, in which case Dispose restores nothing.
            /// </summary>
            internal ProgressTraitment _ParentTraitment;

            internal LogSwitch(logger.ULog parentLog, ProgressTraitment traitment) { ParentLog = parentLog; _ParentTraitment = traitment; }

            /// <summary>
            /// Restores only once; clearing the reference turns a second Dispose into a no-op.
            /// </summary>
            public void Dispose()
            {
                if (_ParentTraitment != null)
                {
                    _ParentTraitment.Logs = ParentLog;
                    _ParentTraitment = null;
                }
            }
        }

        /// <summary>Step pushed on the process stack, popped back on dispose</summary>
        public class DoLogToken : IDisposable
        {
            internal ProgressTraitment _Process;
            internal LogProcessItem _LogItem;

            /// <summary>
            /// Updates the step this token was created for, even if other steps were pushed on top
            /// of it since then.
            /// </summary>
            public void SetProgress(string stepName, params object[] stepArgs)
            {
                _LogItem.ChangeProgress(stepName, stepArgs);
            }
            public void SetProgress(long done, long todo, string prefix = null)
            {
                _LogItem.ChangeProgress(done, todo, prefix);
            }
            /// <summary>
            /// Delegates to the owning traitment, so the new step is pushed on the same stack as a
            /// nested step.
            /// </summary>
            public DoLogToken LogDoing(string logInformation, params object[] args)
            {
                return _Process.LogDoing(logInformation, args);
            }
            public DoLogToken Doing(LString logInformation)
            {
                return _Process.Doing(logInformation);
            }
            public DoLogToken Doing(string logInformation, params object[] args)
            {
                return _Process.Doing(logInformation, args);
            }
            /// <summary>
            /// Measured in UTC from the moment the step was created.
            /// </summary>
            public TimeSpan EllapsedTime()
            {
                return DateTime.UtcNow - _LogItem.StartedDate;
            }
            /// <summary>
            /// Pops whatever is on top of the stack, so tokens must be disposed in the reverse
            /// order of their creation, as nested using blocks do. If a step remains underneath,
            /// its RejoinDate records when work came back to it.
            /// </summary>
            public void Dispose()
            {
                if (_Process._ProcessStack.TryPop(out LogProcessItem done) && _Process._ProcessStack.TryPeek(out LogProcessItem current))
                    current.RejoinDate = DateTime.UtcNow;
            }
        }
        /// <summary>
        /// Only UserCancel checks this flag; SystemCancel cancels regardless.
        /// </summary>
        public bool CanUserCancel { set { _CanUserCancel = value; } get { return _CanUserCancel; } }
        /// <summary>
        /// Root step pushed by the constructor and disposed by Dispose.
        /// </summary>
        public DoLogToken Step { get; private set; }
        public virtual string Title
        {
            // Shows the translated name of the root step.
            get { return Step._LogItem.Name.Translate(); }
            set { }
        }

        /// <summary>Return an element in the windows collection based on ID</summary>
        public static ProgressTraitment Search(ulong id)
        {
            // Returns null both for an unknown ID and for an instance that has already been
            // collected.
            if (_AllTraitments.TryGetValue(id, out WeakReference<ProgressTraitment> reference))
                if (reference.TryGetTarget(out ProgressTraitment traitment))
                    return traitment;
            return null;
        }
        public static List<ProgressTraitment> ProcessesDump()
        {
            // Snapshot of the live instances at the time of the call; entries whose target was
            // collected are skipped.
            var result = new List<ProgressTraitment>();
            foreach (var item in _AllTraitments.Values)
                if (item.TryGetTarget(out ProgressTraitment singleton))
                    result.Add(singleton);
            return result;
        }
        public IList<ProgressTraitment> GetChilds()
        {
            // Scans the whole registry and keeps only direct children whose Parent is this
            // instance, not grandchildren.
            var result = new List<ProgressTraitment>();
            foreach (var item in _AllTraitments.Values)
                if (item.TryGetTarget(out ProgressTraitment singleton) && singleton != null && singleton.Parent == this)
                    result.Add(singleton);
            return result;
        }
        public void ForEachChildDo(Action<ProgressTraitment> action)
        {
            // ConcurrentDictionary enumeration tolerates concurrent adds and removes. Cancel calls
            // this recursively, so each child in turn cancels its own children.
            foreach (var item in _AllTraitments.Values)
                if (item.TryGetTarget(out ProgressTraitment singleton) && singleton != null && singleton.Parent == this)
                    action(singleton);
        }
        public async Task ForEachChildDoAsync(Func<ProgressTraitment, Task> actionAsync)
        {
            // Children are handled one after another; each task is awaited before the next child
            // is visited.
            foreach (var item in _AllTraitments.Values)
                if (item.TryGetTarget(out ProgressTraitment singleton) && singleton != null && singleton.Parent == this)
                    await actionAsync(singleton);
        }

        //pour debugger le log...
        public LogProcessItem CurrentProcess { get { if (_ProcessStack.TryPeek(out LogProcessItem result)) return result; else return null; } }
        /// <summary>
        /// ConcurrentStack.ToArray lists the most recently pushed step first.
        /// </summary>
        public LogProcessItem[] DumpProcessLog() { return _ProcessStack.ToArray(); }


        /// <summary>
        /// The constructor pushes the root step. The concurrent stack allows steps to be pushed and
        /// popped from several threads.
        /// </summary>
        readonly ConcurrentStack<LogProcessItem> _ProcessStack = new ConcurrentStack<LogProcessItem>();

        private bool _CanUserCancel = true;

        /// <summary>
        /// Set once at construction, in UTC.
        /// </summary>
        public DateTime StartTime { get; private set; } = DateTime.UtcNow;

        /// <summary>
        /// Unlike Doing, also writes the information to Logs at Info level when a log is set.
        /// </summary>
        public DoLogToken LogDoing(string logInformation, params object[] args)
        {
            var logitem = new LogProcessItem(logInformation, args);
            _ProcessStack.Push(logitem);
            if (Logs != null) Logs.Info(logInformation, args);
            return new DoLogToken() { _Process = this, _LogItem = logitem };
        }
        /// <summary>
        /// Pushes the step without writing anything to the log.
        /// </summary>
        public DoLogToken Doing(LString logInformation)
        {
            var logitem = new LogProcessItem(logInformation);
            _ProcessStack.Push(logitem);
            return new DoLogToken() { _Process = this, _LogItem = logitem };
        }
        public DoLogToken Doing(string logInformation, params object[] args)
        {
            var logitem = new LogProcessItem(logInformation, args);
            _ProcessStack.Push(logitem);
            return new DoLogToken() { _Process = this, _LogItem = logitem };
        }

        /// <summary>
        /// The source is created on first access. The CancelCheck right after creation throws at
        /// once if a cancel flag was set earlier, because a fresh source is not cancelled. After
        /// ResetCancel or Dispose, the next access creates a new source.
        /// </summary>
        public CancellationToken CancellationToken
        {
            get
            {
                if (_CTS == null)
                {
                    _CTS = new CancellationTokenSource();
                    CancelCheck();
                }
                return _CTS.Token;
            }
        }
        public string Initiator { get; private set; }
        /// <summary>
        /// Copy reports its percentage here when progression is enabled.
        /// </summary>
        public readonly ProgressStats Stats = new ProgressStats();

        /// <summary>the process ID in the list</summary>
        private readonly ulong _ID;
        public ulong ID { get { return _ID; } }
        /// <summary>
        /// Set by the constructor or by subclasses. Child lookups compare this reference with the
        /// candidate parent.
        /// </summary>
        public ProgressTraitment Parent { get; protected set; }

        /// <summary>
        /// Fluent form: disables user cancellation and returns the same instance for chaining.
        /// </summary>
        public ProgressTraitment NoUserCancel()
        {
            CanUserCancel = false;
            return this;
        }

        /// <summary>
        /// Protected so subclasses can poll it; ProcessCaller.WaitForExit kills its process when it
        /// leaves NoAbort.
        /// </summary>
        protected CancelExecutionFlag _CancelFlag = CancelExecutionFlag.NoAbort;

        /// <summary>
        /// Created lazily by CancellationToken, signalled by OnCancel, and disposed and cleared by
        /// ResetCancel and Dispose.
        /// </summary>
        private CancellationTokenSource _CTS;
        /// <summary>Indicate that a process can be initialize to cancel (or not managed cancel)</summary>
        public ProgressTraitment(LString name = null, ProgressTraitment parentTraitment = null, logger.ULog log = null)
        {

            // The lock keeps IDs unique across threads; the pre-increment makes them start at 1.
            lock (_ID_PoolSem)
                _ID = ++ID_Pool;

            // The root step uses the given name, or "Process anonyme" when none is given.
            if (name != null)
                Step = this.Doing(name);
            else
                Step = this.Doing("Process anonyme");

            _AllTraitments.TryAdd(_ID, new WeakReference<ProgressTraitment>(this));
            // Log choice: an explicit log wins, then the parent's log, then ULog.AppLog.
            if (parentTraitment != null)
            {
                Parent = parentTraitment;
                if (log == null) log = parentTraitment.Logs;
            }
            Logs = log ?? logger.ULog.AppLog;
        }
        ~ProgressTraitment() { Dispose(); }

        /// <summary>
        /// Removes the registry entry, disposes the token source and pops the root step through its
        /// token.
        /// </summary>
        public virtual void Dispose()
        {
            _AllTraitments?.TryRemove(_ID, out WeakReference<ProgressTraitment> self);
            _CTS?.Dispose(); _CTS = null;
            Step?.Dispose();
        }
        public LogSwitch UseLog(string logName = null, bool? sendLog = null, bool changeCtx = false, bool changeProcess = false, bool permanent = false, string logTxt = null, params object[] args)
        {
            // Opens a derived log from the current one with Logs.OpenLog and switches to it.
            return UseLog(Logs.OpenLog(logName, sendLog, changeCtx, changeProcess, logTxt, args), permanent);
        }
        public LogSwitch UseLog(logger.ULog log, bool permanent = false)
        {
            // With permanent set, the returned switch holds no traitment, so disposing it leaves
            // the new log in place.
            var changeLogBack = new LogSwitch(Logs, permanent ? null : this);
            Logs = log;
            return changeLogBack;
        }
        public override string ToString()
        {
            return ID.ToString();
        }

        /// <summary>Occur when the cancelation is initialize by the user</summary>
        public delegate void CancellingHandler(CancellingEventArgs args);
        public class CancellingEventArgs
        {
            private ProgressTraitment _FakeTraitment;

            public ProgressTraitment Traitment { get { return _FakeTraitment; } }
            /// <summary>
            /// OnCancel passes a new traitment named "Annulation" here, not the instance being
            /// cancelled.
            /// </summary>
            internal CancellingEventArgs(ProgressTraitment fakeTraitment)
            {
                _FakeTraitment = fakeTraitment;
            }
        }
        public event CancellingHandler Canceling;

        /// <summary>Cancel Check helper, after a cancel action, the CheckCancel raise an exception</summary>
        /// <exception cref="CancelException"/>
        public void CancelCheck()
        {
            if (CancellationToken.IsCancellationRequested)
                throw new CancelException(_CancelFlag == CancelExecutionFlag.SystemAbort);
            if (_CancelFlag != CancelExecutionFlag.NoAbort)
                throw new CancelException(_CancelFlag == CancelExecutionFlag.SystemAbort);
        }
        /// <summary>Sender ask by user to cancel</summary>
        public void UserCancel()
        {
            // Throws an LException when NoUserCancel was called or CanUserCancel was set to false.
            if (!_CanUserCancel)
                throw new LException("Cette tâche n'est pas annulable par l'utilisateur");
            Cancel(CancelExecutionFlag.UserAbort);
        }
        /// <summary>Sender ask to cancel this execution</summary>
        public void SystemCancel()
        {
            Cancel(CancelExecutionFlag.SystemAbort);
        }
        /// <summary>Reset the flag to not abort</summary>
        public void ResetCancel()
        {
            _CTS?.Dispose(); _CTS = null;
            _CancelFlag = CancelExecutionFlag.NoAbort;
        }
        /// <summary>
        /// NoAbort is handled as a reset. Otherwise the flag is set, every descendant is cancelled
        /// with the same kind, and only then are this instance's token and Canceling handlers
        /// triggered.
        /// </summary>
        private void Cancel(CancelExecutionFlag cancelType)
        {
            if (cancelType == CancelExecutionFlag.NoAbort)
            {
                ResetCancel();
                return;
            }
            _CancelFlag = cancelType;

            ForEachChildDo(tt => tt.Cancel(cancelType));
            OnCancel();
        }

        /// <summary>Permit a "Monitor.Enter" cancelable</summary>
        public void CancelableEnterMonitor(object SyncObject)
        {
            // Tries in slices of one second and checks for cancel between slices. On success the
            // caller holds the monitor and must release it with Monitor.Exit; on cancel it throws
            // without holding the monitor.
            while (!Monitor.TryEnter(SyncObject, _CancelableThreesold))
                CancelCheck();
        }
        public async Task CopyAsync(string title, Stream source, Stream destination, long length = -1, long infoResumeAt = 0, long infoResumeTotalLength = 0, int bufferSize = 131072)
        {
            var buffer = new byte[bufferSize];
            int read = 0;
            // A length of -1 with a non-seekable source means copying until the source returns 0
            // bytes.
            if (length == -1 && source.CanSeek) length = source.Length;
            // infoResumeAt and infoResumeTotalLength let a resumed copy report overall progress;
            // by default the total is the copy length.
            if (infoResumeTotalLength <= 0) infoResumeTotalLength = length;
            long totalDone = 0;
            int lastPerc = -1;
            int perc = 0;

            // Progress is reported on a new step named after title, popped when the copy ends.
            using (var step = Doing(title))
                do
                {
                    CancelCheck();
                    if (length >= 0)
                    {
                        // Each chunk is the smaller of the buffer size and the remaining length.
                        // For example, a length of 300000 with the default 131072 buffer reads
                        // 131072, 131072, then 37856 bytes.
                        if (bufferSize < length)
                            read = bufferSize;
                        else
                            read = (int)length;
                    }
                    else
                        read = bufferSize;
                    // Once the remaining length reaches 0, no read is issued; read stays 0 and the
                    // loop ends.
                    if (read > 0)
                        read = await source.ReadAsync(buffer, 0, read).ConfigureAwait(false);
                    if (read > 0)
                    {
                        await destination.WriteAsync(buffer, 0, read).ConfigureAwait(false);
                        totalDone += read;
                        length -= read;
                        long totalProgressDone = totalDone + infoResumeAt;
                        // For example, resuming at 500000 of 1000000 bytes with 250000 copied so
                        // far gives 750000 * 100 / 1000000 = 75%.
                        perc = (int)((totalProgressDone * 100) / infoResumeTotalLength);
                        // The step text is only rewritten when the whole percentage changes.
                        if (perc != lastPerc)
                        {
                            step.SetProgress("{0:F2} mio. - {1}%", totalProgressDone / 1e6, perc);
                            lastPerc = perc;
                        }
                    }
                } while (read > 0);
        }

        /// <summary>
        /// Synchronous copy that reports on whichever step is on top of the stack instead of
        /// pushing its own. With progression set, it also writes the percentage into Stats.
        /// </summary>
        public void Copy(Stream source, Stream destination, long length = -1, int bufferSize = 131072, long infoResumeAt = 0, long infoResumeTotalLength = 0, bool progression = true)
        {
            var buffer = new byte[bufferSize];
            int read = 0;
            if (length == -1 && source.CanSeek) length = source.Length;
            if (infoResumeTotalLength <= 0) infoResumeTotalLength = length;
            // This local shadows the Stats field; setting it to null turns off the stats updates
            // below.
            ProgressStats Stats = this.Stats; if (!progression) Stats = null;
            // Re-enters the current stats step with 100 as its count, matching the percentages
            // written to CurrentNbMade.
            if (Stats != null) { Stats.ChangeToStep(Stats.CurrentStepIndex, 100); }
            long totalDone = 0;
            int lastPerc = -1;
            int perc = 0;
            do
            {
                CancelCheck();
                if (length >= 0)
                {
                    if (bufferSize < length)
                        read = bufferSize;
                    else
                        read = (int)length;
                }
                else
                    read = bufferSize;
                if (read > 0)
                    read = source.Read(buffer, 0, read);
                if (read > 0)
                {
                    destination.Write(buffer, 0, read);
                    totalDone += read;
                    length -= read;
                    // The top step is read after each chunk, so progress goes to the step that is
                    // current at that moment.
                    if (_ProcessStack.TryPeek(out LogProcessItem info))
                    {
                        if (info != null && infoResumeTotalLength > 0)
                        {
                            long totalProgressDone = totalDone + infoResumeAt;
                            perc = (int)((totalProgressDone * 100) / infoResumeTotalLength);
                            if (perc != lastPerc && Stats != null)
                            {
                                lastPerc = perc;
                                if (Stats != null) { Stats.CurrentNbMade = perc; }
                            }
                            info.ChangeProgress("{0:F2} mio. - {1}%", totalProgressDone / 1e6, perc);
                        }
                        else
                            info.ChangeProgress("{0:F2} mio.", totalDone / 1e6);
                    }
                }
            } while (read > 0);
        }

        /// <summary>Attempt to open a stream works in this process, return a exception after a certain amount of trying</summary>
        ///System.IO.IOException
        public Stream OpenFile(string filename, FileMode fileMode, FileAccess fileAccess, FileShare fileShare = FileShare.Read, int timeOut = -1)
        {
            // Retries only on sharing or lock violations, every 500 ms, checking for cancel
            // between attempts; other IOExceptions are rethrown. A timeOut of -1 retries forever.
            // For example, 1200 ms gives pauses of 500, 500 and 200 ms, then a fourth failed
            // attempt stops the loop and a TimeoutException is thrown.
            bool test = true;
            do
            {
                try { return File.Open(filename, fileMode, fileAccess, fileShare); }
                catch (IOException ex)
                {
                    // The low 16 bits of the HRESULT carry the Win32 error code, which is compared
                    // with the two constants below.
                    var hr = System.Runtime.InteropServices.Marshal.GetHRForException(ex) & ((1 << 16) - 1);
                    if (hr != ERROR_SHARING_VIOLATION && hr != ERROR_LOCK_VIOLATION)
                        throw;
                }
                int now = 500;
                CancelCheck();
                if (timeOut != -1)
                {
                    if (timeOut > now) timeOut -= now;
                    else if (timeOut == 0) test = false;
                    else
                    {
                        now = timeOut;
                        timeOut = 0;
                    }
                }
                Thread.Sleep(now);
            } while (test);
            throw new TimeoutException();
        }

        /// <summary>Attempt to open a stream works in this process, return a exception after a certain amount of trying</summary>
        ///System.IO.IOException
        public async Task<Stream> OpenFileAsync(string filename, FileMode fileMode, FileAccess fileAccess, FileShare fileShare = FileShare.Read, int timeOut = -1)
        {
            // Same retry rule as OpenFile, but it breaks out as soon as the remaining timeout is
            // 0, without a last pause. File.Open itself still runs synchronously.
            while (true)
            {
                try { return File.Open(filename, fileMode, fileAccess, fileShare); }
                catch (IOException ex)
                {
                    var hr = System.Runtime.InteropServices.Marshal.GetHRForException(ex) & ((1 << 16) - 1);
                    if (hr != ERROR_SHARING_VIOLATION && hr != ERROR_LOCK_VIOLATION)
                        throw;
                }
                int now = 500;
                CancelCheck();
                if (timeOut != -1)
                {
                    if (timeOut > now) timeOut -= now;
                    else
                    {
                        if (timeOut == 0) break;
                        now = timeOut;
                        timeOut = 0;
                    }
                }

                // Passing the token means a cancel during the pause ends the delay with an
                // OperationCanceledException instead of a CancelException.
                await Task.Delay(now, CancellationToken).ConfigureAwait(false);
            }
            throw new TimeoutException();
        }

        /// <summary>Permit a "Monitor.Enter" cancelable and times out</summary>
        /// <returns>true in case of outing, false if time out occur</returns>
        public bool CancelableEnterMonitor(object SyncObject, int TimeOut)
        {
            // Time is counted in whole slices, so the wait rounds up. For example, TimeOut 2500
            // allows three one-second tries, and TimeOut 0 still allows one try of one second.
            // Timeout.Infinite waits until the monitor is entered or a cancel is requested.
            int totalTimeOut = 0;
            do
            {
                if (Monitor.TryEnter(SyncObject, _CancelableThreesold)) return true;
                CancelCheck();
                totalTimeOut += _CancelableThreesold;
            } while (TimeOut == Timeout.Infinite || totalTimeOut < TimeOut);
            return false;
        }

        public void CancelableWaitOne(WaitHandle MutexToWaitFrom)
        {
            while (!MutexToWaitFrom.WaitOne(_CancelableThreesold, false))
                CancelCheck();
        }
        /// <summary>
        /// Same slicing rule as the timed CancelableEnterMonitor; the result is true when the
        /// handle was signalled and false on timeout.
        /// </summary>
        public bool CancelableWaitOne(WaitHandle MutexToWaitFrom, int TimeOut)
        {
            int totalTimeOut = 0;
            do
            {
                if (MutexToWaitFrom.WaitOne(_CancelableThreesold, false)) return true;    //le test se fait avant le tiemout pour avoir la possiblité de ne pas attendre si dèjà entrant !
                CancelCheck();
                totalTimeOut += _CancelableThreesold;
            } while (TimeOut == Timeout.Infinite || totalTimeOut < TimeOut);
            return false;
        }
        /// <summary>
        /// Sleeps in slices of 250 ms, checking for cancel after each one, and rounds up to whole
        /// slices. For example, 600 ms sleeps 750 ms; a value below 250 is one slice of that
        /// length, and 0 or less does not sleep.
        /// </summary>
        public void CancelableSleep(int TimeToSleep)
        {
            int totalTimeOut = 0;
            int intervalTimeOut = 250;
            if (TimeToSleep < intervalTimeOut) intervalTimeOut = TimeToSleep;
            while (totalTimeOut < TimeToSleep)
            {
                Thread.Sleep(intervalTimeOut);
                CancelCheck();
                totalTimeOut += intervalTimeOut;
            }
        }
        /// <summary>
        /// NoAbort is the default; the difference between the other two values sets
        /// CancelException.SystemAbort.
        /// </summary>
        protected enum CancelExecutionFlag { NoAbort = 0, UserAbort = 1, SystemAbort = 2 }

        /// <summary>
        /// Win32 error codes for a sharing violation and a lock violation, the only IO errors
        /// OpenFile and OpenFileAsync retry.
        /// </summary>
        private const int ERROR_SHARING_VIOLATION = 32;
        private const int ERROR_LOCK_VIOLATION = 33;

        /// <summary>Occur when the traitment is aborted, before purging the data (in a async traitment mode)</summary>
        protected virtual void OnCancel()
        {
            _CTS?.Cancel();

            if (Canceling != null)
                try { Canceling(new CancellingEventArgs(new ProgressTraitment(LString.From("Annulation")))); }
                catch { }
        }
    }
}
