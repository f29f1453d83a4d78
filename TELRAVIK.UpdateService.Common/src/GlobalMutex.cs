using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using static System.FormattableString;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Provides a disposeable named global mutex.
    /// </summary>
    /// <remarks>
    /// Call Acquire or Wait to acquire the mutex.
    /// If the mutex was not acquired, then either call Wait or keep calling Acquired until it returns true.
    /// </remarks>
    public class GlobalMutex : AstDisposable
    {
        /// <summary>
        /// The mutex is owned by this dedicated thread, not the caller, because a Win32 mutex must
        /// be released by the thread that acquired it; callers on any thread can then release
        /// through cancellation.
        /// </summary>
        private Thread mutexThread;

        // acquired is "signaled" when the mutex has been acquired.
        private ManualResetEventSlim acquiredMutex;

        // cancellation is "signaled" when the global mutex is disposed
        // thread will wait on cancellation to tell it that it's time to release the mutex and go away.
        private CancellationTokenSource mutexCancellation;

        /// <summary>
        /// Initializes a new instance of the <see cref="GlobalMutex"/> class with the specified name.
        /// </summary>
        /// <param name="name">The unique name of the global mutex.</param>
        /// <param name="logger">Log file.</param>
        /// <param name="report">Error report to send.</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Do not want an exception here to prevent Update Service from running.")]
        public GlobalMutex(string name, ILogger logger, IReport report)
        {
            Name = name;
            Logger = logger;
            Report = report;
        }

        /// <summary>
        /// Gets or sets the name of this global mutex
        /// </summary>
        protected string Name { get; set; }

        /// <summary>
        /// Gets or sets the logger.
        /// </summary>
        public ILogger Logger { get; set; }

        /// <summary>
        /// Gets or sets the report.
        /// </summary>
        public IReport Report { get; set; }

        /// <summary>
        /// Gets a value indicating whether this mutex has been acquired.
        /// </summary>
        public bool Acquired
        {
            // False before the first Acquire or Wait and after Release, because acquiredMutex is
            // null in both states.
            get { return acquiredMutex != null && acquiredMutex.IsSet; }
            protected set
            {
                // Setting has no effect while no mutex thread is running, so OnMutexAcquired can
                // only fire between RunMutexThread and CancelMutexThread.
                if (acquiredMutex != null)
                {
                    if (value)
                    {
                        acquiredMutex.Set();
                        // Runs on the mutex thread, not on the caller's thread, so overrides must
                        // not assume the caller's context.
                        OnMutexAcquired();
                    }
                    else
                    {
                        acquiredMutex.Reset();
                    }
                }
            }
        }

        /// <summary>
        /// Attempts to acquire the global mutex.
        /// It is not safe to make this a property, because acquiring a mutex requires some work (running a thread asynchronously) so makes it unsuitable for a property.
        /// </summary>
        /// <returns>A value indicating whether the mutex has been acquired.</returns>
        public bool Acquire()
        {
            // Only the first call starts the thread; later calls just poll the event until the
            // thread signals it.
            if (acquiredMutex == null)
            {
                Record.Log(Logger, $"{nameof(GlobalMutex)}.{nameof(Acquire)}", Invariant($"Mutex '{Name}' is being acquired."));
                RunMutexThread();
            }

            return Acquired;
        }

        /// <summary>
        /// Blocks the current thread until it acquires the mutex or the optional timeout occurs.
        /// </summary>
        /// <param name="millisecondsTimeout">The number of milliseconds to wait, or Timeout.Infinite (-1) to wait indefinitely.</param>
        /// <returns>true if the current thread acquires the mutex; otherwise, false.</returns>
        public bool Wait(int millisecondsTimeout)
        {
            if (acquiredMutex == null)
            {
                RunMutexThread();
            }

            // Timeout.Infinite blocks until the mutex thread acquires; any other value returns
            // false on timeout, and the thread keeps waiting in the background.
            return acquiredMutex.Wait(millisecondsTimeout);
        }

        /// <summary>
        /// Releases the mutex if it has been acquired.
        /// </summary>
        public virtual void Release()
        {
            Record.Log(Logger, $"{nameof(GlobalMutex)}.{nameof(Release)}", "Mutex '{0}' is being released.", Name);
            CancelMutexThread();
        }

        /// <summary>
        /// Perform post mutex acquire actions.
        /// </summary>
        protected virtual void OnMutexAcquired()
        {
        }

        /// <summary>
        /// Releases all native resources and disposes this instance.
        /// </summary>
        protected override void DisposeMembers()
        {
            // Release cancels and joins the mutex thread, so disposing also gives up the
            // machine-wide lock.
            Release();

            base.DisposeMembers();
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Mutex errors should not prevent Update Service from running. The exception will be logged and reported.")]
        private void RunMutexThread()
        {
            // Fresh events on each start, because CancelMutexThread nulls them and Acquire uses
            // null to mean "not started".
            acquiredMutex = new ManualResetEventSlim();
            mutexCancellation = new CancellationTokenSource();

            // This event is used to signal the function calling RunMutexThread it is safe to assume the mutex thread is "Ready".
            using (var mutexThreadReady = new ManualResetEventSlim())
            {
                Exception mutexException = null;

                mutexThread = new Thread(() =>
                {
                    try
                    {
                        Mutex mutex = null;
                        bool createdNewMutex = false;

                        try
                        {
                            // Authenticated users get full control, so processes running under
                            // other accounts can open and wait on the same named mutex.
                            var mutexSecurity = new MutexSecurity();
                            var allUsersAccessRule = new MutexAccessRule(
                                        new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null),
                                        MutexRights.FullControl,
                                        AccessControlType.Allow);
                            mutexSecurity.AddAccessRule(allUsersAccessRule);

#pragma warning disable CA1416
                            // initiallyOwned true: if the mutex is newly created, this thread
                            // already owns it. If it already existed, ownership is not granted and
                            // it must be waited for.
                            mutex = new Mutex(true, Name, out createdNewMutex, mutexSecurity);
#pragma warning restore CA1416                        
                        }
                        #pragma warning disable CA1031 // Do not catch general exception types
                        catch (Exception exception)
                        {
                            Record.ReportError(Report, ErrorCode.GlobalMutex_Error, $"{nameof(GlobalMutex)}.{nameof(RunMutexThread)}", 
                                false, exception, "Exception was caught while waiting for mutex '{0}'. Assuming the mutex is available...", Name);
                            // Failing open: if the mutex cannot be created, the thread behaves as
                            // if it holds the lock so the service still runs, and mutex stays
                            // null.
                            Acquired = true;
                            createdNewMutex = false;
                        }
                        #pragma warning restore CA1031 // Do not catch general exception types

                        using (mutex)
                        {
                            if (createdNewMutex)
                            {
                                Acquired = true;
                            }
                            else if (mutex != null)
                            {
                                Record.Log(Logger, "GlobalMutex.RunMutexThread", "Could not create mutex '{0}'. Calling WaitForMutex to attempt to acquire it.", Name);
                                // A 1 ms wait picks up a mutex that is free but already exists, so
                                // the caller of RunMutexThread sees Acquired true right away.
                                WaitForMutex(mutex, 1);
                            }

                            // Unblocks RunMutexThread only after the quick attempt, so Acquire's
                            // return value reflects it.
                            mutexThreadReady.Set();

                            if (!Acquired)
                            {
                                // Blocks until the mutex is owned or Release cancels; cancellation
                                // leaves Acquired false.
                                WaitForMutex(mutex, Timeout.Infinite);
                            }

                            Record.Log(Logger, $"{nameof(GlobalMutex)}.{nameof(RunMutexThread)}", Invariant($"Mutex thread is now holding mutex '{Name}'"));

                            // Holds the mutex until Release or Dispose cancels the token.
                            mutexCancellation.Token.WaitHandle.WaitOne();
                            Record.Log(Logger, $"{nameof(GlobalMutex)}.{nameof(RunMutexThread)}", "Mutex thread is now releasing mutex '{0}'.", Name);

                            // ReleaseMutex is only valid for the owning thread; skipped when
                            // ownership was never gained or the mutex could not be created.
                            if (mutex != null && Acquired)
                            {
                                mutex.ReleaseMutex();
                            }

                            acquiredMutex.Reset();
                        }
                    }
                    #pragma warning disable CA1031 // Do not catch general exception types
                    catch (Exception e)
                    {
                        // Once ready is set, the caller has already returned, so the error can
                        // only be reported. Before that, it is handed back and rethrown on the
                        // caller's thread.
                        if (mutexThreadReady.IsSet)
                        {
                            Record.ReportError(Report, ErrorCode.GlobalMutex_Error, $"{nameof(GlobalMutex)}.{nameof(RunMutexThread)}", 
                                false, e, "Exception thrown in mutex thread");
                        }
                        else
                        {
                            mutexException = e;
                            mutexThreadReady.Set();
                        }
                    }
                    #pragma warning restore CA1031 // Do not catch general exception types
                });

                mutexThread.Start();

                // Wait for the mutex thread to set itself up.
                mutexThreadReady.Wait();

                if (mutexException != null)
                {
                    throw new UpdateServiceException(mutexException, ErrorType.Unknown, "Mutex thread caught an exception");
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Mutex errors should not prevent Update Service from running. The exception will be logged and reported.")]
        private void WaitForMutex(Mutex mutex, int millisecondsTimeout)
        {
            // Index 0 is the mutex and index 1 is cancellation; the switch below depends on this
            // order.
            var waitHandles = new[] { mutex, mutexCancellation.Token.WaitHandle };
            try
            {
                bool isAbandoned = false;
                int result = WaitHandle.WaitTimeout;
                try
                {
                    result = WaitHandle.WaitAny(waitHandles, millisecondsTimeout);
                }
                catch (AbandonedMutexException exc)
                {
                    Record.ReportError(Report, ErrorCode.GlobalMutex_Error, $"{nameof(GlobalMutex)}.{nameof(WaitForMutex)}", 
                        false, exc, "Mutex '{0}' was abandoned.", Name);
                    // WaitAny throws when the mutex was abandoned by a process that exited without
                    // releasing it; the wait is repeated to settle the result.
                    isAbandoned = true;
                }

                if (isAbandoned)
                {
                    // If abandoned, call the wait again to see if our mutex was taken.
                    result = WaitHandle.WaitAny(waitHandles, millisecondsTimeout);
                }

                Record.Log(Logger, $"{nameof(GlobalMutex)}.{nameof(WaitForMutex)}",
                    "WaitHandle.WaitAny(millisecondsTimeout: {0}) returned {1} for mutex '{2}'.", millisecondsTimeout, result, Name);
                switch (result)
                {
                    case 0:
                        Record.LogInfo(Logger, "    Got mutex.");
                        Acquired = true;
                        break;
                    case 1:
                        Record.LogInfo(Logger, "    Released.");
                        break;
                    case WaitHandle.WaitTimeout:
                    default:
                        Record.LogInfo(Logger, "    Wait timed out.");
                        break;
                }
            }
            catch (Exception e)
            {
                Record.ReportError(Report, ErrorCode.GlobalMutex_Error, $"{nameof(GlobalMutex)}.{nameof(WaitForMutex)}", 
                    false, e, "Exception was caught while waiting for mutex '{0}'. Assuming this mutex is available.", Name);
                // Any other wait error also fails open and counts as acquired.
                Acquired = true;
            }
        }

        private void CancelMutexThread()
        {
            RefUtils.DoIfValid(mutexCancellation, () => 
            {
                mutexCancellation.Cancel();
            });

            RefUtils.DoIfValid(mutexThread, () => 
            {
                // Waits up to 1 s. If the thread has not ended, the events are left undisposed
                // because it may still use them.
                if (mutexThread.Join(1000))
                {
                    Dispose(mutexCancellation);
                    Dispose(acquiredMutex);
                }
            });

            // Make this object aware that its no longer acquired and hence acquire must re-initialize the mutex thread.
            mutexThread = null;
            mutexCancellation = null;
            acquiredMutex = null;
        }
    }
}
