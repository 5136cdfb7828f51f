using System;
using System.Collections;
using System.Threading;

namespace SSWeb.HelperClasses.Utility
{
	/// <summary>
    /// Starts a thread based on the max concurrent queries and kills a thread after a certain amount of time
	/// </summary>
	public class LimitedThread
	{
		/// <summary>
		/// gets or sets the maximum amount of threads to allow concurrently.  Default is 100.
		/// </summary>
		public static int MaxThreads = 100;
		/// <summary>
		/// The number of threads currently running
		/// </summary>
		private static int RunningThreads = 0;
        /// <summary>
        /// Holds the thread objects that should terminate after a certain time
        /// </summary>
        private static ArrayList TimedThreadList = new ArrayList(MaxThreads);
        /// <summary>
        /// The thread that aborts timed threads which ran too long
        /// </summary>
        private static Thread ControllerThread = null;

		/// <summary>
		/// This is the thread stored by the object
		/// </summary>
		public Thread InnerThread;
		/// <summary>
		/// This is the internal start method set by the constructor.
		/// </summary>
		private ThreadStart internalStart;
		/// <summary>
		/// this is the time that the thread has started and a check is used to compare
		/// with the current time to determin if the thread should be killed
		/// </summary>
		private DateTime threadStartTime;
        private ThreadStart onaborted;
		/// <summary>
		/// This is the internal method that stores the time before a thread should be aborted
		/// </summary>
		private int internalAbortTime = -1;
		
		/// <summary>
		/// initializes a new instance of the LimitedThread class
		/// </summary>
		private LimitedThread()
		{
		
		}

        /// <summary>
        /// Initializes a new instance of the LimitedThread class
        /// </summary>
        /// <param name="start"></param>
		public LimitedThread(ThreadStart start)
		{
			internalStart = start;
            InnerThread = new Thread(new ThreadStart(DoWork));
			InnerThread.Name = "LimitedThread";
		}

        /// <summary>
        /// Initializes a new instance of the LimitedThread class
        /// </summary>
        /// <param name="start"></param>
        /// <param name="MSBeforeAbort"></param>
        /// <param name="aborted"></param>
		public LimitedThread(ThreadStart start,int MSBeforeAbort, ThreadStart aborted)
		{
			internalStart = start;
            onaborted = aborted;
			internalAbortTime = MSBeforeAbort;

            InnerThread = new Thread(new ThreadStart(DoWork));
			InnerThread.Name = "LimitedThread";
		}

        private static void ControlLoop()
        {
            while (true)
            {
                lock (TimedThreadList.SyncRoot)
                {
                    if (RunningThreads <= 0)
                    {
                        ControllerThread = null;
                        return;
                    }
                }
                Thread.Sleep(15);
                CleanThreads();
            }
        }

		/// <summary>
		/// Cleans out the threads that are over the amount of seconds allowed
		/// </summary>
		private static void CleanThreads()
		{
			DateTime now = DateTime.Now;
			ArrayList removelist = new ArrayList();
			
			lock (TimedThreadList.SyncRoot)
			{
                foreach (LimitedThread thread in TimedThreadList)
				{
					// internalAbortTime is in milliseconds, measured from when Start added the
					// thread to the list.
					if (now.Subtract(thread.threadStartTime).TotalMilliseconds > thread.internalAbortTime)
					{
						thread.InnerThread.Abort();
						removelist.Add(thread);
					}
					// We want to let threads a chance to do the onaborted function
					Thread.Sleep(1);
				}
				// Removal happens after the loop because an ArrayList cannot change while it is
				// being enumerated.
				foreach (LimitedThread thread in removelist)
                    TimedThreadList.Remove(thread);
			}
		}
		
        /// <summary>
        /// Starts the thread
        /// </summary>
		public void Start()
		{
			// If we have too many threads sleep until they are done.  We do this
			// here instead of at the end of the thread to hopefully drop our
			// connections when the thread is being created.
			while (RunningThreads >= MaxThreads)
            {
				Thread.Sleep(1);
            }

			// start the actual thread
            InnerThread.Start();
            Interlocked.Increment(ref RunningThreads);
			
			// if the thread is abortable add it to the controller threadlist
			if (internalAbortTime > 0)
            {
				threadStartTime = DateTime.Now;

				lock (TimedThreadList.SyncRoot)
				{
					TimedThreadList.Add(this);
				}
            }

			// start our controller thread if it is not running
			lock (TimedThreadList.SyncRoot)
			{
				if (ControllerThread == null)
				{
					ControllerThread = new Thread(new ThreadStart(ControlLoop));
					ControllerThread.Name = "LimitedThread Controller";
					ControllerThread.Start();
				}
			}
		}

		/// <summary>
        /// Calls the callback delegate to allow for thread cleanup when it is aborted
		/// </summary>
		private void DoWork()
		{
			try
			{
				try
				{
					internalStart.Invoke();
				}
				catch(ThreadAbortException)
				{
	                if (onaborted != null)
	                    onaborted.Invoke();
				}
			}
			finally
			{
	            // This is in finally so the count drops however the work ends, which frees a slot
	            // for Start and lets the controller exit.
	            Interlocked.Decrement(ref RunningThreads);
			}
		}
		
    }
}
