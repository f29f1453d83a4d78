using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using TELRAVIK.UpdateService.Common;

namespace TELRAVIK.UpdateService.UpdatePresentation
{
    /// <summary>
    /// The WorkerSequence class encapsules a sequence of worker threads and
    /// handles starting and stopping them. The BackgrondWorker completed event
    /// is used to trigger the next worker thread or the sequence completed event.
    /// </summary>
    public class WorkerSequence : AstDisposable
    {
        /// <summary>
        /// Raised once when the sequence ends: after the last worker, when a fatal error is not
        /// retried, or when a stop or cancellation was not marked as expected.
        /// </summary>
        public delegate void SequenceCompletedEventHandler(object sender, RunWorkerCompletedEventArgs e);
        /// <summary>
        /// Return true to rerun the same worker. retryCount is incremented before the call, so the
        /// first failure passes 1.
        /// </summary>
        public delegate bool RetryAction(UpdateServiceException exception, int retryCount);

        /// <summary>
        /// Owns one BackgroundWorker and disposes it with itself.
        /// </summary>
        protected class WorkerInfo : AstDisposable
        {
            public WorkerInfo(string nameForLogging, ProgressStatus progressStatus, ErrorCode codeToUseForErrors, DoWorkEventHandler doWork, RunWorkerCompletedEventHandler completed = null, ProgressChangedEventHandler progressChanged = null, RetryAction retry = null)
            {
                // Stays non-null only if a step below throws, so finally disposes a worker that
                // was never handed to Worker.
                BackgroundWorker backgroundWorker = null;
                try
                {
                    backgroundWorker = new BackgroundWorker();
                    backgroundWorker.DoWork += (sender, e) =>
                    {
                        // ThreadCulture is read when the work starts, not when the handler is
                        // attached. The sequence overwrites it before every run, so the worker
                        // thread uses the culture captured in RunSequence.
                        System.Threading.Thread.CurrentThread.CurrentCulture = ThreadCulture;
                        doWork(sender, e);
                    };

                    if (completed != null)
                    {
                        backgroundWorker.RunWorkerCompleted += completed;
                    }

                    // Always on, because the cancellation worker calls CancelAsync on every busy
                    // worker, and BackgroundWorker rejects that unless cancellation is supported.
                    backgroundWorker.WorkerSupportsCancellation = true;
                    if (progressChanged != null)
                    {
                        // ReportProgress throws unless this is set, so it is enabled only when a
                        // handler exists.
                        backgroundWorker.WorkerReportsProgress = true;
                        backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(progressChanged);
                    }

                    // Hands ownership to Worker. Clearing the local keeps finally from disposing
                    // it.
                    Worker = backgroundWorker;
                    backgroundWorker = null;

                    NameForLogging = nameForLogging;
                    ProgressStatus = progressStatus;
                    CodeToUseForErrors = codeToUseForErrors;
                    Retry = retry;
                    // Only a default. Start and WorkerFinished replace it with the sequence
                    // culture before each run.
                    ThreadCulture = Thread.CurrentThread.CurrentCulture;

                }
                finally
                {
                    if (backgroundWorker != null)
                        backgroundWorker.Dispose();
                }
            }

            public BackgroundWorker Worker { get; set; }
            public string NameForLogging { get; set; }
            public ErrorCode CodeToUseForErrors { get; set; }
            public ProgressStatus ProgressStatus { get; set; }
            public RetryAction Retry { get; set; }
            /// <summary>
            /// Incremented on each fatal failure before Retry is consulted.
            /// </summary>
            public int RetryCount { get; set; }
            public CultureInfo ThreadCulture { get; set; }

            protected override void DisposeMembers()
            {
                base.DisposeMembers();
                Worker.Dispose();
            }
        }

        // Fields

        /// <summary>
        /// A list of all defined worker threads
        /// </summary>
        private List<WorkerInfo> workers;

        // Status - running worker thread
        private List<WorkerInfo>.Enumerator runningWorker;
        private bool isRunning;
        private IUpdateServicePresenter presenter;
        private ILogger logger;
        private IReport report;
        /// <summary>
        /// When true, a stop ends the sequence without raising the completed event.
        /// </summary>
        private bool isExpectedCancellation;
        /// <summary>
        /// Set by StopWorkers and cleared by RunSequence. It keeps a queued start and the next
        /// worker from running after a stop.
        /// </summary>
        private bool stopSequence;
        private BackgroundWorker cancellationWorker; // Cancel a sequence of background workers
        private BackgroundWorker startWorker; // Wait until cancellation is finished before starting a new sequence
        /// <summary>
        /// Captured on the calling thread in RunSequence and pushed to each worker before it runs.
        /// </summary>
        private CultureInfo workerSequenceCulture;
        private SequenceCompletedEventHandler sequenceCompletedEventHandler;

        /// <summary>
        /// Constructor
        /// </summary>
        public WorkerSequence(IUpdateServicePresenter presenter, SequenceCompletedEventHandler sequenceCompletedEventHandler, ILogger logger, IReport report)
        {
            this.presenter = presenter;
            this.sequenceCompletedEventHandler = sequenceCompletedEventHandler;
            this.logger = logger;
            this.report = report;
            this.workerSequenceCulture = System.Threading.Thread.CurrentThread.CurrentCulture;

            workers = new List<WorkerInfo>();

            // Status info
            this.runningWorker = default(List<WorkerInfo>.Enumerator);
            this.isRunning = false;

            // Setup shutdown worker
            cancellationWorker = new BackgroundWorker();
            cancellationWorker.DoWork += new DoWorkEventHandler(CancellationWorker_DoWork);
            cancellationWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(CancellationWorker_RunWorkerCompleted);

            // Setup start worker
            startWorker = new BackgroundWorker();
            startWorker.DoWork += new DoWorkEventHandler(StartWorker_DoWork);
            startWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(StartWorker_RunWorkerCompleted);
        }

        protected override void DisposeMembers()
        {
            base.DisposeMembers();
            workers.ForEach(workerInfo => workerInfo.Dispose());
        }

        /// <summary>
        /// BackgroundWorker raises this on the context that started it, so in Windows Forms Start
        /// runs on the UI thread.
        /// </summary>
        private void StartWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Only start if the stop wasn't initiated
            if (!this.stopSequence)
            {
                // StopWorkers may be called while waiting for cancellation. In that case the
                // queued start is dropped.
                this.Start();
            }
        }

        private void StartWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // A restart polls until the previous cancellation has finished, so workers from the
            // old and new runs never overlap.
            while (cancellationWorker.IsBusy)
            {
                UIUtils.ThreadSleep(100);
            }
        }

        private void CancellationWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // NOTE: don't do anything here, since if the sequence was requested to be stopped, it will end now. If the sequence is to 
            //  be restarted, RunSequence has already been called (and it queued up waiting on this). Nothing much needs to happen
            //  here. 
        }

        /// <summary>
        /// stopSequence is already set when this runs, so WorkerFinished does not start the next
        /// worker once the cancelled one completes.
        /// </summary>
        private void CancellationWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            foreach (var workerInfo in workers)
            {
                if (workerInfo.Worker.IsBusy)
                {
                    // CancelAsync only sets CancellationPending. If doWork never checks it, the
                    // loop below waits until the worker ends on its own.
                    workerInfo.Worker.CancelAsync();
                    while (workerInfo.Worker.IsBusy)
                    {
                        UIUtils.ThreadSleep(100);
                    }
                }
            }
        }

        /// <summary>
        /// Add a new worker thread to the sequence.
        /// </summary>
        /// <param name="nameForLogging">A name to use for this operation in log files</param>
        /// <param name="progressStatus">The ProgressStatus to use for UpdateProgressText - this describes what this operation does.</param>
        /// <param name="codeToUseForErrors">The code to use with error reporting for this operation</param>
        /// <param name="doWork">The DoWorkEventHandler to work with this BackgroundWorker</param>
        /// <param name="completed">(Optional) a handler for when this BackgroundWorker completes</param>
        /// <param name="progressChanged">(Optional) a handler for when progress has been reported</param>
        /// <param name="retry">(Optional) a method to control retry in case of error</param>
        public void SetupWorker(string nameForLogging, ProgressStatus progressStatus, ErrorCode codeToUseForErrors, DoWorkEventHandler doWork, RunWorkerCompletedEventHandler completed = null, ProgressChangedEventHandler progressChanged = null, RetryAction retry = null)
        {
            WorkerInfo workerInfo = null;
            try
            {
                workerInfo = new WorkerInfo(nameForLogging, progressStatus, codeToUseForErrors, doWork, completed, progressChanged, retry);
                // Attached after the caller's completed handler, so that handler runs first and
                // can set presenter.Exception before WorkerFinished inspects it.
                workerInfo.Worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerFinished);
                // Workers run in the order they are added.
                workers.Add(workerInfo);
                workerInfo = null;
            }
            finally
            {
                if (workerInfo != null)
                    workerInfo.Dispose();
            }
        }

        // Members

        public object WorkerArgument { get; protected set; }

        /// <summary>
        /// Short-circuits on isRunning, so the default enumerator is never read before Start.
        /// </summary>
        public bool IsBusy
        {
            get { return (isRunning && runningWorker.Current.Worker.IsBusy); }
        }

        /// <summary>
        /// Start the sequence.
        /// </summary>
        /// <param name="status">Required: provides meaningful feedback to the user so they know what has happened when the sequence completes.</param>
        /// <param name="argument">(Optional) an object to pass to all worker threads.</param>
        public void RunSequence(ProgressStatus status, object argument = null)
        {
            // A call made while a start is already queued is ignored, including its status and
            // argument.
            if (!startWorker.IsBusy)
            {
                stopSequence = false;
                workerSequenceCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
                presenter.UpdateProgressText(status);
                WorkerArgument = argument;
                // The start goes through startWorker so any running cancellation finishes first.
                // Start then runs from its completed handler.
                startWorker.RunWorkerAsync();
            }
        }

        private void Start()
        {
            // Start the first worker
            runningWorker = workers.GetEnumerator();
            runningWorker.MoveNext();
            isExpectedCancellation = false;

            runningWorker.Current.ThreadCulture = this.workerSequenceCulture;

            presenter.UpdateProgressText(runningWorker.Current.ProgressStatus);
            isRunning = true;
            // The same WorkerArgument is passed to every worker and to every retry.
            runningWorker.Current.Worker.RunWorkerAsync(WorkerArgument);
        }

        /// <summary>
        /// Runs after each worker's own completed handler. It decides whether to retry, advance or
        /// end the sequence.
        /// </summary>
        private void WorkerFinished(object sender, RunWorkerCompletedEventArgs e)
        {
            logger.LogInfo("Finished worker thread " + runningWorker.Current.NameForLogging + ".");

            // Cached because MoveNext below changes Current.
            var cachedCurrent = runningWorker.Current;

            isRunning = false;
            // A cancellation that does not come from StopWorkers still raises the completed event,
            // because Start resets isExpectedCancellation.
            if (stopSequence || e.Cancelled || cancellationWorker.IsBusy)
            {
                if (!isExpectedCancellation)
                {
                    sequenceCompletedEventHandler(sender, e);
                }
            }
            else
            {
                // An exception thrown out of the work method is the worker's failure too.
                if ((e.Error != null) && (presenter.Exception == null))
                {
                    presenter.Exception = e.Error as UpdateServiceException ?? new UpdateServiceException(e.Error, ErrorType.Unknown, "Exception thrown in worker thread " + cachedCurrent.NameForLogging);
                }

                // Only fatal exceptions stop or retry. A non-fatal one lets the sequence move on.
                if ((presenter.Exception != null) && (presenter.Exception.Fatal))
                {
                    cachedCurrent.RetryCount++;
                    if ((cachedCurrent.Retry != null) && (cachedCurrent.Retry(presenter.Exception, cachedCurrent.RetryCount)) )
                    {
                        logger.LogInfo("An error occurred in worker thread " + cachedCurrent.NameForLogging + ". Retrying...");
                        // Cleared so the retry does not see the previous failure as its own.
                        presenter.Exception = null;
                        isRunning = true;

                        cachedCurrent.ThreadCulture = this.workerSequenceCulture;

                        cachedCurrent.Worker.RunWorkerAsync(WorkerArgument);
                    }
                    else
                    {
                        // The completed handler runs before the error is reported and shown.
                        sequenceCompletedEventHandler(sender, e);
                        Record.ReportError(report, cachedCurrent.CodeToUseForErrors, "UpdateServicePresenter.WorkerSequence.WorkerFinished", fatal: true, exception: presenter.Exception, comment: "Exception thrown in worker thread " + cachedCurrent.NameForLogging);
                        presenter.DisplayError();
                    }
                }
                else if (runningWorker.MoveNext())
                {
                    // Start the next worker thread
                    cachedCurrent = runningWorker.Current;
                    logger.LogInfo("Starting worker thread " + cachedCurrent.NameForLogging + ".");
					presenter.UpdateProgressText(cachedCurrent.ProgressStatus);
                    isRunning = true;

                    cachedCurrent.ThreadCulture = this.workerSequenceCulture;

                    cachedCurrent.Worker.RunWorkerAsync(WorkerArgument);
                }
                else
                {
                    // The last worker has finished.
                    sequenceCompletedEventHandler(sender, e);
                    // Checked after the handler, so an exception the handler stores on
                    // presenter.Exception is reported as well.
                    if (presenter.Exception != null)
                    {
                        Record.ReportError(report, cachedCurrent.CodeToUseForErrors, "UpdateServicePresenter.WorkerSequence.WorkerFinished", fatal: true, exception: presenter.Exception, comment: "Exception thrown in sequence completed event handler.");
                        presenter.DisplayError();
                    }
                }
            }
        }

        /// <summary>
        /// Stop the sequence as soon as the current worker finishes.
        /// </summary>
        /// <param name="expectedCancellation">(Optional) - determines whether this sequence should raise the sequenceCompleted event. Defaults to
        /// false.</param>
        public void StopWorkers(bool expectedCancellation = false)
        {
            // Set even if a cancellation is already running, so a start queued by RunSequence is
            // still dropped.
            stopSequence = true;
            // A second call during cancellation changes only stopSequence. Its
            // expectedCancellation is ignored.
            if (!cancellationWorker.IsBusy)
            {
                presenter.UpdateProgressText(ProgressStatus.Shutdown);
                isExpectedCancellation = expectedCancellation;
                cancellationWorker.RunWorkerAsync();
            }
        }

    }
}
