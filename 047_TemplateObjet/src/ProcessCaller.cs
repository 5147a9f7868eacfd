using System;
using System.Text;

using System.Diagnostics;
using System.Threading;
using System.ComponentModel;
using System.IO;

using TemplateObjet;
using LoadResources;


	namespace TemplateObjet
	{
    /// <summary>Allow the execution and watching of an external process
    /// <para>Permit as well asynchonous watched of StandardOutput and StandardErrors</para></summary>
    public class ProcessCaller : ProgressTraitment
	{
        #region Files and directories
        /// <summary>the executable's name</summary>
        public readonly string FileName;
        /// <summary>Arguments for the executables</summary>
        public readonly string Arguments;
        /// <summary>The working directory for the executable referenced by FileName</summary>
        public readonly string WorkingDirectory;
        #endregion
        /// <summary>
        /// Thrown by Run when the same instance is started again before the previous run has
        /// finished.
        /// </summary>
        public class AlreadyInRunException : Exception
        {
            public AlreadyInRunException() : base("Traitement déjà en cours !")
            { }
        }
        /// <summary>
        /// Only stores the launch parameters; no process is created until Run is called.
        /// </summary>
        public ProcessCaller(string ApplicationFileName, string Args, string WorkingDir, logger.ULog log = null)
            : base(LString.From("Lanceur d'applications externes"), null, log)
        {
            FileName = ApplicationFileName;
            Arguments = Args;
            WorkingDirectory = WorkingDir;
        }

        #region StdOutput/Errors / Exception Event(throwed in Run) management (async or not)

        /// <summary> Occur to indicate the Read (Err or Out) of a string </summary>
        public delegate void DataReceivedEventHandler(ProcessCaller Caller, string Text);
        /// <summary> Raise when a event is send by the running process, in the other thread</summary>
        /// <remarks>Only the StandardOut</remarks>
        public event DataReceivedEventHandler StdOutReceived;
        /// <summary> Raise when a event is send by the running process, in the other thread</summary>
        /// <remarks>Only the StandardErr</remarks>
        public event DataReceivedEventHandler StdErrReceived;

        /// <summary>Occur when an exception is raise in "Run" method (Other thread than the caller)</summary>
        public delegate void ExceptionOnReceiveReceivedEventHandler(ProcessCaller Caller, Exception ex);
        /// <summary>Occur when an exception is raise in "Run" method (Other thread than the caller)</summary>
        public event ExceptionOnReceiveReceivedEventHandler ExceptionOnReceived;

        /// <summary> For synchornize the event StdOut/StdErr (with the thread of the invoked form)</summary>
        public System.ComponentModel.ISynchronizeInvoke PostEventSynchronizeObject = null;

        /// <summary>Associate the stdout with the specifid encoding</summary>
        public Encoding OutputEncoding;
        /// <summary>
        /// When set, stdout is read as raw bytes into this buffer and StdOutReceived gets a null
        /// text; the handler reads BinaryReadBufferLen bytes from it.
        /// </summary>
        public byte[] BinaryReadBuffer;
        public int BinaryReadBufferLen;
        public Encoding OutputErrorEncoding = Encoding.Default;

        #endregion
        /// <summary>Child instance indicator</summary>
        private Process _process = null;
        /// <summary>
        /// Returns 0 when no process was ever started, so 0 does not prove that a process ran and
        /// succeeded.
        /// </summary>
        public int ExitCode {
            get {
                if (_process != null)
                    return _process.ExitCode;
                else
                    return 0;
                }
            }
        /// <summary>
        /// A null Traitment keeps the current Parent unchanged; otherwise it becomes the parent
        /// before the run.
        /// </summary>
        public void Execute(ProgressTraitment Traitment, params object[] Donnees)
        {
            if (Traitment == null)
            {
                Execute(Donnees);
                return;
            }
            Parent = Traitment;
            Execute(Donnees);
        }
        /// <summary>
        /// The step pushed by Doing stays on the stack for the whole run and is popped when
        /// WaitForExit returns or throws.
        /// </summary>
        public void Execute(params object[] Donnees)
        {
            using (Doing(FileName))
            {
                Run();
                WaitForExit();
            }
        }

        private bool _running = false;
        /// <summary>
        /// Number of reader threads (stdout, stderr) still draining their pipe.
        /// </summary>
        private int _reading = 0;
        /// <summary>
        /// Starts the process and two reader threads without waiting; call WaitForExit to block
        /// until it ends.
        /// </summary>
        public virtual void Run()
        {
            // A second call before WaitForExit resets _running is rejected.
            if (_running)
                throw new AlreadyInRunException();
            _running = true;

            _process = new Process();
            // UseShellExecute must be false for any of the standard streams to be redirected.
            _process.StartInfo.UseShellExecute = false;
            _process.StartInfo.RedirectStandardOutput = true;
            _process.StartInfo.RedirectStandardError = true;
            _process.StartInfo.RedirectStandardInput = true;
            _process.StartInfo.CreateNoWindow = true;
            _process.StartInfo.FileName = FileName;
            _process.StartInfo.Arguments = Arguments;
            _process.StartInfo.WorkingDirectory = WorkingDirectory;
            // A null OutputEncoding leaves the framework default in place for stdout.
            if (OutputEncoding != null) _process.StartInfo.StandardOutputEncoding = OutputEncoding;
            if (OutputErrorEncoding != null) _process.StartInfo.StandardErrorEncoding = OutputErrorEncoding;

            // If Start returns false, no reader threads run and the instance can be started again.
            if (_process.Start())
            {
                // Stdout and stderr are drained on separate threads so that a child that fills one
                // pipe does not block while the other is read. Both count as reading from now on,
                // so WaitForExit cannot return before either has started.
                _reading = 2;
                Thread thread1 = new Thread(new ThreadStart(ReadStdOut));
                thread1.Start();
                Thread thread2 = new Thread(new ThreadStart(ReadStdErr));
                thread2.Start();
            }
            else
                _running = false;
        }
        /// <summary>
        /// Polls every 500 ms, so exit and cancellation are seen up to half a second late.
        /// </summary>
        public virtual void WaitForExit()
        {
            if (_process == null) return;
            // Also waits while a reader is still running, so output still buffered after the exit
            // is delivered before returning.
            while (!_process.HasExited || _reading > 0)
            {
                Thread.Sleep(500);
                // On cancellation the child is killed and CancelCheck throws CancelException out
                // of this method.
                if (_CancelFlag!=CancelExecutionFlag.NoAbort)
                {
                    _process.Kill();
                    _running = false;
                    CancelCheck();
                }
            }
            _running = false;
        }
        /// <summary>
        /// Runs on its own thread; event handlers are called on it unless
        /// PostEventSynchronizeObject marshals them to another thread.
        /// </summary>
        protected virtual void ReadStdOut()
        {
            string Buffer;
            try {
                // In binary mode each event reports one block of at most BinaryReadBuffer.Length
                // bytes, not one line.
                if (BinaryReadBuffer != null)
                {
                    int readed = 0;
                    do
                    {
                        readed = _process.StandardOutput.BaseStream.Read(BinaryReadBuffer, 0, BinaryReadBuffer.Length);
                        BinaryReadBufferLen = readed;
                        if (readed > 0 && StdOutReceived != null)
                        {
                            if (PostEventSynchronizeObject == null)
                                StdOutReceived(this, null);
                            else
                                PostEventSynchronizeObject.Invoke(StdOutReceived, new object[] { this, null });
                        };

                    } while (readed > 0);
                }
                else
                    while ((Buffer = _process.StandardOutput.ReadLine()) != null)
                    {
                        if (StdOutReceived != null) {
                            if (PostEventSynchronizeObject == null)
                                StdOutReceived(this, Buffer);
                            else
                                PostEventSynchronizeObject.Invoke(StdOutReceived, new object[] { this, Buffer });
                        }
                    }
            } catch (Exception ex) {
                // Read errors reach the caller only through ExceptionOnReceived; with no
                // subscriber they are dropped.
                if (ExceptionOnReceived != null) {
                    ExceptionOnReceived(this, ex);
                }
            } finally {
                Interlocked.Decrement(ref _reading);
            }
        }
        /// <summary>
        /// Unlike stdout, exceptions here are swallowed and never reach ExceptionOnReceived.
        /// </summary>
        protected virtual void ReadStdErr()
        {
            try {
                string Buffer;
                while ((Buffer = _process.StandardError.ReadLine()) != null)
                {
                    if (StdErrReceived != null) {
                        if (PostEventSynchronizeObject == null)
                            StdErrReceived(this, Buffer);
                        else
                            PostEventSynchronizeObject.Invoke(StdErrReceived, new object[] { this, Buffer });
                    }
                }
            } catch { }
            finally { Interlocked.Decrement(ref _reading); }
        }
        public void WriteLine(string Txt)
        {
            // Writing before Run or after the process is disposed is ignored when no process
            // exists.
            if (_process == null) return;
            _process.StandardInput.WriteLine(Txt);
            // Flushing sends each line at once so an interactive child does not wait on buffered
            // input.
            _process.StandardInput.Flush();
        }
        public void WriteBytes(byte[] Buffer, int Pos, int Length)
        {
            if (_process == null) return;
            _process.StandardInput.BaseStream.Write(Buffer, Pos, Length);
            _process.StandardInput.BaseStream.Flush();
        }
        /// <summary>
        /// Throws NullReferenceException if called before Run.
        /// </summary>
        public System.IO.Stream GetWriteStream()
        {
            return _process.StandardInput.BaseStream;
        }
    }
}
