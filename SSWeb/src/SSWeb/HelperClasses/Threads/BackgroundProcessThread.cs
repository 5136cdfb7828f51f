using System;
using System.Threading;
using System.Web;
using SmarterStats.Config;

namespace SSWeb.HelperClasses.Threads {
    /// <summary>
    /// Base for long-running work on a single worker thread; subclasses supply the work through TS
    /// and must poll shouldAbort themselves to honour Stop.
    /// </summary>
    public class BackgroundProcessThread {
        protected Thread thd = null;
        protected bool shouldAbort = false;

        #region Thread locking
        /// <summary>
        /// Static, so Start on every instance of every subclass takes this one lock.
        /// </summary>
        protected static object threadlocker = new Object();
        #endregion

        public string Status = "";

        protected string Name = "BackgroundThread";

        protected int _percentageDone = 0;
        public virtual int PercentageDone {
            get { return _percentageDone; }
            set { Interlocked.Exchange(ref _percentageDone, value); } // thread safe integer operations
        }

        public bool Running {
            get {
                if (thd == null)
                    return false;
                else
                    return thd.IsAlive;
            }
        }

        protected BackgroundProcessThread() { }

        /// <summary>
        /// Overridden by subclasses to supply the work; the default thread exits at once.
        /// </summary>
        protected virtual ThreadStart TS {
            get { return new ThreadStart(DoNothing); }
        }

        protected void DoNothing() { }

        /// <summary>
        /// Starts the thread if it has not already been started
        /// </summary>
        public void Start() {
            // The lock makes the Running check and thread creation atomic, so two concurrent Start
            // calls cannot launch two threads for one instance.
            lock (threadlocker) {
                if (Running)
                    return;

                // Reset before the new thread starts so a restart does not see the previous run's
                // status, progress or cancel flag.
                Status = "";
                PercentageDone = 0;
                shouldAbort = false;

                thd = new Thread(TS);
                // A background thread does not keep the process alive at shutdown.
                thd.IsBackground = true;
                thd.Name = Name;
                thd.Start();
            }
        }

        /// <summary>
        /// Flags the process to be cancelled.  Must be manually checked in the process
        /// </summary>
        public void Stop() {
            shouldAbort = true;
        }

        /// <summary>
        /// Flags the process to be cancelled, waits a second, then aborts the thread
        /// </summary>
        public void Abort() {
            shouldAbort = true;
            Thread.Sleep(1000);
            thd.Abort();
        }
    }
}
