/*
 * Decides at process start what one launch of the update service does, based on the parsed command
 * line and a cross-process single-instance object. StartUpdateService first registers named
 * request handlers so other instances can query, cancel or raise this one, records a run mode, and
 * then routes to one of these: the new-install handlers, a negotiation with an existing primary
 * instance, an automatic install, a recheck, a silent check, the startup tasks or the main window.
 * Silent checks ask the engine for updates, clear or schedule retry state, and may show a toast
 * that leads on into LaunchUI. The run mode, the cancellation source and the single-instance
 * object are shared between the startup path and the handlers that answer other instances.
 */
using TELRAVIK.UpdateService.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace TELRAVIK.UpdateService.UpdatePresentation
{
    /// <summary>Controls the primary instance/UI creation logic.</summary>
    /// <devdoc>UI Logic Component: This presenter does not use any UI components but rather
    /// controls the startup logic.</devdoc>
    public class UpdateServiceStarterPresenter : IUpdateServiceStarterPresenter
    {
        /// <summary>
        /// Engine that supplies configuration, options, logging, error reporting, access mode and
        /// the update check itself; it is assigned only in Construct.
        /// </summary>
        IUpdateEngine engine;
        /// <summary>
        /// Main presenter; this class uses it only in InstallUpdates, to start downloading the
        /// requested update ids.
        /// </summary>
        IUpdateServicePresenter presenter;
        /// <summary>
        /// Schedules the recurring weekly check, the one-time check and the retry check used after
        /// failures.
        /// </summary>
        IBackgroundChecker backgroundChecker;
        /// <summary>
        /// Set from StartUpdateService's argument before the null test, so it may hold null.
        /// CheckPrimaryInstance, CommandLineNewInstall, GetPrimaryRunMode and the request helpers
        /// dereference it without a test, so those paths rely on a non-null instance having been
        /// passed.
        /// </summary>
        SingleInstance singleInstanceMutex;

        /// <summary>
        /// Delegates to Construct, so this constructor and a derived class that uses the protected
        /// constructor go through the same initialization.
        /// </summary>
        public UpdateServiceStarterPresenter(IUpdateEngine engine, IUpdateServiceStarterView view, IUpdateServicePresenter presenter, IBackgroundChecker backgroundChecker)
        {
            Construct(engine, view, presenter, backgroundChecker);
        }

        /// <summary>Gets/sets the view for this presenter.</summary>
        public IUpdateServiceStarterView View { get; set; }

        /// <summary>
        /// Shared between the silent check and the Cancel request handler. Cancelling it in
        /// PerformCancellation makes an in-flight CheckForUpdates stop, and CheckSilently tests it
        /// again before showing a toast.
        /// </summary>
        private System.Threading.CancellationTokenSource Cancellation { get; set; }

        /// <summary>
        /// Reported to other instances through the GetRunState request and used by
        /// PerformCancellation to decide whether to agree to cancel. It changes to ToastMode once a
        /// toast is shown.
        /// </summary>
        private UpdateServiceRunMode InstanceRunMode { get; set; }

        // Default constructor is for derived classes; initialize via Construct().
        protected UpdateServiceStarterPresenter() { }
        /// <summary>
        /// Initializes the presenter. Must be callable after derived classes have
        /// created their own view to allow the derived presenter to set its view until
        /// constructing the base class.
        /// </summary>
        /// <param name="engineArg"></param>
        /// <param name="view"></param>
        /// <param name="presenterArg"></param>
        /// <param name="backgroundCheckerArg"></param>
        protected void Construct(IUpdateEngine engineArg, IUpdateServiceStarterView view, IUpdateServicePresenter presenterArg, IBackgroundChecker backgroundCheckerArg)
        {
            // Fields are plain assignments with no validation; a derived class may call this after
            // building its own view and pass that view in.
            this.engine = engineArg;
            this.presenter = presenterArg;
            this.View = view;
            this.backgroundChecker = backgroundCheckerArg;
            // Unknown is what GetRunState reports before the command line has been read, and
            // PerformCancellation treats Unknown like a UI mode, so an instance at that stage
            // refuses to be cancelled.
            InstanceRunMode = UpdateServiceRunMode.Unknown;
            // A fresh source on each Construct call, so any token handed out earlier belongs to
            // the previous source.
            Cancellation = new System.Threading.CancellationTokenSource();
        }

        /// <summary>
        /// Starts the Update Service application. 
        /// </summary>
        /// <param name="line"></param>
        /// <param name="singleInstance"></param>
        /// <devdoc>Thread lock: Must be called on the main application thread.</devdoc>
        public void StartUpdateService(ICommandLine line, SingleInstance singleInstance)
        {
            // Stored before the null test so every later step uses the same reference, including
            // null when the caller passes none.
            singleInstanceMutex = singleInstance;
            if (singleInstance != null)
            {
                // The five handlers are registered before Acquire is called, so they exist by the
                // time this process may act as primary. Each returns a plain string that the
                // requesting side compares with fixed literals such as Cancelling or Done.
                singleInstance.AddPrimaryInstanceResponse("GetRunState", this.GetRunStateResponse);
                singleInstance.AddPrimaryInstanceResponse("GetUserName", this.GetUserNameResponse);
                singleInstance.AddPrimaryInstanceResponse("GetUserSessionId", this.GetUserSessionIdResponse);
                singleInstance.AddPrimaryInstanceResponse("Cancel", this.PerformCancellation);
                singleInstance.AddPrimaryInstanceResponse("BringToFront", this.PerformBringToFront);
                singleInstance.Acquire();
            }

            // Get the front-end's initial action from commandLineState
            // (default is critical and informational)
            OptionsUpdateSearchType initialSearchType = OptionsUpdateSearchType.CheckForCriticalAndInformational;

            if (line != null) // the command line is expected to be null when the -t flag is passed to indicate that the primary instance should display the UI
            {
                // The run mode is set before the remaining steps, so a GetRunState request
                // arriving meanwhile already reflects the requested operation.
                GetRunModeFromCommandLine(line);
                SetLocale(line);
                // These two context flags are copied before any check or window can run, so every
                // later path sees them.
                engine.Context.SaveWork = line.SaveWork;
                engine.Context.ShowHiddenUpdates = line.ShowHiddenUpdates;
                if (line.IsCheckForAll)
                {
                    initialSearchType = OptionsUpdateSearchType.CheckForAll;
                }
            }

            // Evaluation order matters: newInstallAsk is handled first, then newInstall, and only
            // when neither flag is present does CheckPrimaryInstance negotiate with another
            // instance. Any of the three returning true ends startup here.
            if (line != null &&
                (CommandLineNewInstallAsk(line)
                || CommandLineNewInstall(line)
                || CheckPrimaryInstance(line)))
            {
                return;
            }

            if (line == null)
            {
                // With no command line, the window opens with the access-mode message, splash
                // screen and resume prompt, not as a toast launch, and with critical and
                // informational updates as the initial selection.
                LaunchUI(true, null, true, true, false, initialSearchType);
            }
            else
            {
                // Self-update takes precedence over auto-install, recheck, check and startup
                // routes. It installs the single given id, and when access is disabled the process
                // simply ends without a window.
                if (line.IsAutoSelfUpdate && !string.IsNullOrEmpty(line.AutoSelfUpdateId))
                {
                    if (engine.AccessMode.IsEnabled())
                    {
                        // The one id is wrapped in an array so the self-update and the
                        // auto-install list share InstallUpdates.
                        InstallUpdates(new string[] { line.AutoSelfUpdateId }, line.IsCheckForAll);
                    }
                    return;
                }
                else if (line.IsAutoInstall && line.AutoInstall.Any())
                {
                    // An empty AutoInstall list falls through to the later branches instead of
                    // being treated as an install request.
                    if (engine.AccessMode.IsEnabled())
                    {
                        InstallUpdates(line.AutoInstall, line.IsCheckForAll);
                    }
                    return;
                }
                else if (line.IsRecheck)
                {
                    // IsRecheck is already known to be true here, so CommandLineRecheck always
                    // takes its recheck branch.
                    CommandLineRecheck(line);
                    return;
                }
                else if (line.IsCheckForUpdates)
                {
                    // A command-line check needs both an enabled access mode and enabled
                    // triggering; if either fails, the process ends without checking.
                    if (engine.AccessMode.IsEnabled() && engine.AccessMode.IsTriggerEnabled)
                    {
                        // The scheduled-task flag is the only thing that tells a scheduled run
                        // from a command-line run for statistics and for saving the next scheduled
                        // time.
                        var invokerType = line.IsScheduledTask
                            ? UpdateCheckInvokerType.ScheduledCheckForUpdates
                            : UpdateCheckInvokerType.CommandLineForNewInstall;

                        // Passing null instead of a default lets CheckSilently fall back to the
                        // saved UpdateSelection option; only IsCheckForAll overrides it.
                        CheckSilently(invokerType, line.IsCheckForAll ? OptionsUpdateSearchType.CheckForAll : (OptionsUpdateSearchType?)null);
                    }
                    return;
                }
                else if (line.IsStartupTask)
                {
                    // Startup tasks run whatever the access mode is; the trigger flag decides
                    // whether anything beyond activating saved packages happens.
                    RunStartupTasks(engine.AccessMode.IsTriggerEnabled);
                    return;
                }
                else
                {
                    // Default route. For a plain launch with no relaunch location, the message,
                    // splash screen and resume prompt are all on. For a UAC relaunch with a
                    // location, the message and resume prompt are skipped, no splash is shown, and
                    // the window opens at that location.
                    LaunchUI(!line.IsUacRelaunch, line.RelaunchLocation, !line.RelaunchLocation.HasValue, !line.IsUacRelaunch, initialSearchType: initialSearchType);
                    return;
                }
            }
        }

        /// <summary>
        /// Answers GetRunState with the enum name, which RequestPrimaryRunMode in the asking
        /// process parses back with Enum.TryParse.
        /// </summary>
        string GetRunStateResponse()
        {
            return this.InstanceRunMode.ToString();
        }

        string GetUserNameResponse()
        {
            return System.Environment.UserName;
        }

        /// <summary>
        /// Formatted with ToStringInvariant, the same way BringPrimaryInstanceToFront formats its
        /// own session id, so the two strings can be compared directly.
        /// </summary>
        string GetUserSessionIdResponse()
        {
            return Process.GetCurrentProcess().SessionId.ToStringInvariant();
        }

        /// <summary>
        /// Handler for the Cancel request; its two possible answers, Cancelling and NotCancelling,
        /// are what CancelPrimaryInstance in the requesting process tests.
        /// </summary>
        string PerformCancellation()
        {
            Record.Log(this.engine.Logger, "UpdateServiceStarterPresenter.PerformCancellation", "Another Update Service instance has requested cancellation.");

            // Unknown and the three UI modes refuse. Every other value, such as NewInstall,
            // ScheduledCheckForUpdates or RunStartupTasks, cancels the shared token and gives up
            // the mutex.
            switch (this.InstanceRunMode)
            {
                case UpdateServiceRunMode.Unknown:
                case UpdateServiceRunMode.GuiCheckForAll:
                case UpdateServiceRunMode.ToastMode:
                case UpdateServiceRunMode.InstallAsk:
                    {
                        Record.LogInfo(this.engine.Logger, "    Not cancelling because a UI task is running.");
                        return "NotCancelling";
                    }
                default:
                    {
                        Record.LogInfo(this.engine.Logger, "    Canceling execution and releasing the Update Service mutex.");
                        this.Cancellation.Cancel();
                        // Released after cancelling so the requester, which calls
                        // IsPrimaryInstance(true) right after getting Cancelling, can become
                        // primary while this process winds down its cancelled work.
                        this.singleInstanceMutex.Release();
                        return "Cancelling";
                    }
            }
        }

        string PerformBringToFront()
        {
            // Raises this process's main window; the reply is Done in every case, and
            // BringPrimaryInstanceToFront counts Done as success.
            UIUtils.BringToFront(Process.GetCurrentProcess().MainWindowHandle);
            return "Done";
        }

        /// <summary>
        /// Maps flags to a run mode in a fixed order: NewInstall, then NewInstallAsk, then
        /// CheckForUpdates, then StartupTask. Anything else, including auto-install, recheck and
        /// relaunches, becomes GuiCheckForAll, which refuses cancellation.
        /// </summary>
        void GetRunModeFromCommandLine(ICommandLine cmdLine)
        {
            if (cmdLine.IsNewInstall)
            {
                InstanceRunMode = UpdateServiceRunMode.NewInstall;
            }
            else if (cmdLine.IsNewInstallAsk)
            {
                InstanceRunMode = UpdateServiceRunMode.InstallAsk;
            }
            else if (cmdLine.IsCheckForUpdates)
            {
                InstanceRunMode = UpdateServiceRunMode.ScheduledCheckForUpdates;
            }
            else if (cmdLine.IsStartupTask)
            {
                InstanceRunMode = UpdateServiceRunMode.RunStartupTasks;
            }
            else
            {
                InstanceRunMode = UpdateServiceRunMode.GuiCheckForAll;
            }
        }

        /// <summary>
        /// Removes both saved startup command lines so that RunStartupTasks does not replay a
        /// recheck or newInstall request that has already been handled.
        /// </summary>
        private void ClearCmdLineConfigs()
        {
            this.engine.Config.RemoveObject("Startup", "recheck");
            this.engine.Config.RemoveObject("Startup", "newInstall");
        }

        /// <summary>
        /// Performs UpdateService startup tasks.
        /// </summary>
        /// <param name="triggerEnabled">Whether or not checking for updates is enabled.</param>
        private void RunStartupTasks(bool triggerEnabled)
        {
            // The outer handler reports any failure without submitting or rethrowing, so a failing
            // startup task ends the process quietly.
            try
            {
                // Saved packages are activated before the trigger test, so this happens even when
                // triggering is disabled.
                engine.ActivateSavedPackages();

                if (triggerEnabled)
                {
                    // Stays empty when nothing applies. Otherwise the first source found wins: a
                    // saved recheck command line, then a saved newInstall command line, then the
                    // derived -newInstall below.
                    string commandLine = String.Empty;

                    // Get the command line options that we saved
                    if (engine.Config.ContainsItem("Startup", "recheck"))
                    {
                        commandLine = engine.Config.GetString("Startup", "recheck", String.Empty, false);
                    }
                    else if (engine.Config.ContainsItem("Startup", "newInstall"))
                    {
                        commandLine = engine.Config.GetString("Startup", "newInstall", String.Empty, false);
                    }
                    else // Still wasn't set, do a check to see if it needs to
                    {
                        // Own handler so a failure while inspecting the summary log only skips
                        // this detection; the code then goes on to the silent-check branch with an
                        // empty command line.
                        try
                        {
                            if (!engine.Context.DisableUS20CustomExecuteFix)
                            {
                                string niPubAppDataDir = engine.Context.NIPubAppDataDir;
                                if (!String.IsNullOrEmpty(niPubAppDataDir))
                                {
                                    string summaryLogPath = Path.Combine(niPubAppDataDir, @"Installation Logs\InstallationSummaryLog.xml");
                                    if (File.Exists(summaryLogPath))
                                    {
                                        DateTime lastWriteTime = File.GetLastWriteTime(summaryLogPath);

                                        // Example: log written at 10:00, last silent check and
                                        // last check both at 09:00, so both are earlier and a
                                        // new-install run is requested. If either check happened
                                        // after 10:00, nothing is requested.
                                        if ((engine.LastSilentCheckDate < lastWriteTime) && (engine.LastCheckDate < lastWriteTime))
                                        {
                                            commandLine = "-newInstall";
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Record.ReportError(engine.Report, (ErrorCode)ErrorCodes.EXECUTE_EXCEPTION, "UpdateServiceStarterPresenter.RunStartupTasks", false, ex, "Exception thrown while trying to detect whether to perform the U.S. 2.0 fix.");
                        }
                    }

                    if (!String.IsNullOrEmpty(commandLine))
                    {
                        // A separate process is launched with the saved or derived arguments, so
                        // the new-install or recheck logic runs in a fresh instance rather than
                        // here.
                        ILaunchProcess process = new LaunchProcess();
                        string pathName = this.engine.Context.CurrentUpdateServiceExe;
                        this.engine.Logger.Log("UpdateServicePresenter.RunStartupTasks", "Calling new instance of Update Service to check for updates after installing or rebooting. Command-line:");
                        this.engine.Logger.LogInfo("        " + pathName + " " + commandLine);

                        // The mutex is released before the launch so the new process can become
                        // primary instead of finding this one still holding it.
                        this.singleInstanceMutex.Release();
                        process.Launch(pathName, commandLine, false, false, true, true);
                    }
                    else // No commandline options so run a silent recheck since we are starting up and triggering is enabled
                    {
                        // No saved arguments: the task scheduler is queried for the recurring
                        // check task's next run time, and the stored NextScheduledCheck decides
                        // whether a check is overdue.
                        using (ITaskScheduler taskScheduler = new TaskScheduler(this.engine.Context))
                        {
                            DateTime? nextTaskTime = taskScheduler.GetNextTimeTaskIsScheduled("NIUpdateServiceCheckTask");
                            DateTime? omitNextScheduledCheck = this.engine.Options.NextScheduledCheck;

                            // A stored NextScheduledCheck at or before now means the expected
                            // scheduled check has not run, so one runs now. With no stored value,
                            // or one in the future, only the stored value is refreshed.
                            if (omitNextScheduledCheck.HasValue &&
                                omitNextScheduledCheck.Value <= DateTime.Now)
                            {
                                // While an installer holds its mutex no check is made; the retry
                                // path records the failure times and schedules a later attempt.
                                if (engine.CanAcquireNIInstallerMutex() == false)
                                {
                                    this.engine.Logger.Log("UpdateServiceStarterPresenter.RunStartupTasks", "An installer is running. Reschedule.");
                                    this.ScheduleSilentRecheck();
                                    return;
                                }
                                CheckSilently(UpdateCheckInvokerType.ScheduledCheckForUpdates);
                            }
                            else if (nextTaskTime.HasValue)
                            {
                                // Saves the task's next time for a later startup to compare
                                // against; when the task reports no time, the stored value is left
                                // as it was.
                                this.engine.Options.NextScheduledCheck = nextTaskTime;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Record.ReportError(engine.Report, (ErrorCode)ErrorCodes.EXECUTE_EXCEPTION, "UpdateServiceStarterPresenter::RunStartupTasks", false, ex, "Run startup tasks failed");
            }
        }

        /// <summary>
        /// Forces a fresh cache load, then hands the ids to the main presenter for download. The
        /// main window opens afterwards whether or not the check succeeded, with no access-mode
        /// message, splash screen or resume prompt, and with the selection taken from checkForAll.
        /// </summary>
        private void InstallUpdates(IEnumerable<string> updateIds, bool checkForAll)
        {
            OptionsUpdateSearchType updateSelection = checkForAll ? OptionsUpdateSearchType.CheckForAll : OptionsUpdateSearchType.CheckForCriticalAndInformational;

            // Uses CancellationToken.None, so this check is not tied to the shared cancellation
            // source; these launches also report GuiCheckForAll, which refuses Cancel requests.
            if (engine.CheckForUpdates(UpdateCheckCacheLoadMethod.ForceLoad, UpdateCheckInvokerType.CommandLineForUpdates, updateSelection, null, CancellationToken.None) == CheckForUpdatesResult.Success)
            {
                engine.ReportAvailableUpdates(true);
                this.presenter.AutoDownloadUpdates(updateIds);
            }
            else
            {
                this.engine.Report.LogError(ErrorCodes.LOAD_CACHE_ERROR, "UpdateServiceStarterPresenter::UpdateUpdateService", false, null, "Failed to load the update cache.");
            }
            LaunchUI(false, null, false, false, initialSearchType: updateSelection);
        }

        /// <summary>
        /// FullAccess shows nothing, and so does any value not listed in the switch.
        /// </summary>
        private void DisplayAccessModeMessage(AccessMode accessMode)
        {
            switch (accessMode)
            {
                case AccessMode.FullAccess:
                    {
                        return;
                    }
                case AccessMode.Disabled:
                    {
                        this.View.DisplayUpdateServiceDisabledMessage();
                        return;
                    }
                case AccessMode.CriticalOnly:
                    {
                        this.View.DisplayCriticalOnlyMessage();
                        return;
                    }
                case AccessMode.InformationalOnly:
                    {
                        this.View.DisplayInformationalOnlyMessage();
                        return;
                    }
                case AccessMode.UacPrivilegesNotInstalled:
                    {
                        this.View.DisplayUacDisabledMessage();
                        return;
                    }
                case AccessMode.MD5NotAllowed:
                    {
                        this.View.DisplayMD5NotAllowedMessage();
                        return;
                    }
            }
        }

        /// <summary>
        /// Launches the UI.
        /// </summary>
        /// <param name="showSplashScreen">Whether or not the splash screen should be shown.</param>
        /// <param name="location">Where to start the front-end after loading.</param>
        private void LaunchUI(bool promptAccessModeMessage, RelaunchLocation? location, bool showSplashScreen = true, bool promptForResume = true, bool launchingFromToast = false, OptionsUpdateSearchType initialSearchType = OptionsUpdateSearchType.CheckForCriticalAndInformational)
        {
            // Any exception while preparing or running the window is logged as user-visible,
            // submitted at once, and followed by a generic error dialog.
            try
            {
                if (promptAccessModeMessage)
                {
                    DisplayAccessModeMessage(this.engine.AccessMode.AccessMode);
                }

                // Defaults to a fresh check; an accepted resume prompt or a recent silent check
                // before a toast launch changes it.
                var startupCheckType = StartupCheckType.CheckForUpdates;
                if (promptForResume)
                {
                    var openSession = false;
                    var failBehindLicensing = false;

                    // Scans every saved per-update state. Unparsable values are skipped, Unknown
                    // is ignored, FailedLicensing only sets failBehindLicensing, and any other
                    // parsed state makes the session worth resuming.
                    foreach (var updateId in this.engine.Config.GetItems("UpdateStates", false))
                    {
                        if (Enum.TryParse<UpdateState>(this.engine.Config.GetString("UpdateStates", updateId, string.Empty, false), out var updateState))
                        {
                            if (!(updateState == UpdateState.Unknown || updateState == UpdateState.FailedLicensing))
                            {
                                // Other failures besides licensing are cause enough to resume the session
                                openSession = true;
                                continue;
                            }

                            if (updateState == UpdateState.FailedLicensing)
                            {
                                failBehindLicensing = true;
                            }
                        }
                    }

                    // Example: states A=FailedLicensing and B=Unknown give openSession false, so
                    // only the saved selections are loaded. Adding C in any other state gives
                    // openSession true and the resume dialog.
                    if (openSession)
                    {
                        var result = this.View.DisplayResumeSessionMessage(this.engine.Context.SessionSaved, this.engine.Context.SessionSavedTimeStamp.Value);

                        if (result == DialogResult.Yes)
                        {
                            startupCheckType = StartupCheckType.LoadCacheOfResumedSession;
                        }
                        else
                        {
                            // Declining discards the saved session and the saved updates; the
                            // argument is false when at least one FailedLicensing entry was seen.
                            this.engine.DiscardSavedSession();
                            this.engine.DiscardSavedUpdates(!failBehindLicensing);
                        }
                    }
                    else
                    {
                        // The update selection is part of the session, but since we may be launching 
                        // the UI without a session we should manually load the selections
                        //
                        SessionData.LoadSelectedUpdates(this.engine.Config);
                    }
                }

                if (launchingFromToast)
                {
                    // Example: a silent check 2 hours ago is under 6, so the toast launch shows
                    // the cached results. At 7 hours the default fresh check stays.
                    const double hoursUntilRecheck = 6;
                    TimeSpan sinceSilentCheck = DateTime.Now - this.engine.LastSilentCheckDate;
                    bool isSilentCheckRecent = sinceSilentCheck.TotalHours < hoursUntilRecheck;
                    // If the last silent check was recent enough that we aren't doing the forced exhaustive
                    // silent check, display the cache that we already have
                    if (isSilentCheckRecent)
                    {
                        startupCheckType = StartupCheckType.LoadCache;
                    }

                    if (initialSearchType != OptionsUpdateSearchType.CheckForAll)
                    {
                        // When the UI is launched from a toast (where initialSearchType is
                        // not defined), always restore the setting for update selection
                        // to its previous value
                        //
                        initialSearchType = this.engine.Options.UpdateSelection;
                    }
                }

                // The window opens only when access is enabled; in disabled mode the launch stops
                // after any access-mode message.
                if (engine.AccessMode.IsEnabled())
                {
                    this.View.RunMainWindow(location, showSplashScreen, initialSearchType, startupCheckType);
                }
            }
            catch (Exception ex)
            {
                RecordException(ErrorCodes.UNKNOWN_ERROR, "UpdateUIMain:LaunchUI", true, ex, true);
                View.DisplayUnknownErrorMessage();
            }
        }

        private void SetLocale(ICommandLine commandLine)
        {
            // Lang is parsed as an integer culture identifier using the invariant culture. Any
            // exception from parsing or applying it is logged without submitting, and startup
            // continues.
            if (!String.IsNullOrEmpty(commandLine.Lang))
            {
                try
                {
                    LocaleUtils.SetUpdateServiceCulture(int.Parse(commandLine.Lang, CultureInfo.InvariantCulture));
                }
                catch (Exception ex)
                {
                    RecordException(ErrorCodes.SET_LOCALE_ERROR, "UpdateUIMain:SetLocale", false, ex, false);
                }
            }
        }

        /// <summary>
        /// Returns true when this process should stop, and false when it should go on with its
        /// command line.
        /// </summary>
        private bool CheckPrimaryInstance(ICommandLine commandLine)
        {
            // These operations always continue in this process. The primacy call here only decides
            // whether to open the log, and its answer never ends startup.
            if (commandLine.IsAutoInstall || commandLine.IsAutoSelfUpdate ||
                commandLine.RelaunchLocation.HasValue || commandLine.IsRecheck) // These operations require the primary instance
            {
                if (this.singleInstanceMutex.IsPrimaryInstance(true))
                {
                    OpenLogIfUnopened(commandLine);
                }
                return false;
            }
            // The primary instance continues with its command line and asks no other process
            // anything.
            if (this.singleInstanceMutex.IsPrimaryInstance(false))
            {
                Record.Log(this.engine.Logger, "UpdateServiceStarterPresenter.CheckPrimaryInstance", "This is the primary instance.");
                return false;
            }
            // A secondary instance started for a silent or automatic run ends without showing
            // anything, leaving the work to the primary.
            if (commandLine.IsCheckForUpdates ||
                commandLine.IsScheduledTask || commandLine.IsStartupTask) // These operations are automatic and don't need the UI to be displayed/exit silently
            {
                Record.Log(this.engine.Logger, "UpdateServiceStarterPresenter.CheckPrimaryInstance", "Not the primary instance. Exit silently.");
                return true;
            }

            Record.Log(this.engine.Logger, "UpdateServiceStarterPresenter.CheckPrimaryInstance", "Not the primary instance. Getting run mode of primary instance.");
            // Waits up to three seconds for an answer, since the other process may still be
            // starting or already closing.
            UpdateServiceRunMode primaryRunState = GetPrimaryRunMode(true);
            switch (primaryRunState)
            {
                case UpdateServiceRunMode.RunStartupTasks:
                case UpdateServiceRunMode.NewInstall:
                case UpdateServiceRunMode.ScheduledCheckForUpdates:
                    {
                        Record.Log(this.engine.Logger, "UpdateServiceStarterPresenter.CheckPrimaryInstance", "Primary instance is silent. Canceling primary instance.");
                        // Succeeds only if the primary answered Cancelling and this process then
                        // becomes primary; this instance then carries on with its own request.
                        if (CancelPrimaryInstance())
                        {
                            OpenLogIfUnopened(commandLine);
                            return false;
                        }

                        // It was busy. It must have gotten to executing before we got a chance to ask it to be silent.

                        primaryRunState = GetPrimaryRunMode(false);
                        // A primary that refused may have moved on to showing a toast, and raising
                        // its window is then enough. Otherwise the user is told another instance
                        // is running.
                        if (primaryRunState == UpdateServiceRunMode.ToastMode && BringPrimaryInstanceToFront())
                        {
                            return true;
                        }
                        View.DisplayAnotherInstanceRunningMessage();
                        return true;
                    }
                case UpdateServiceRunMode.InstallAsk:
                case UpdateServiceRunMode.GuiCheckForAll:
                case UpdateServiceRunMode.ToastMode:
                    {
                        Record.Log(this.engine.Logger, "UpdateServiceStarterPresenter.CheckPrimaryInstance", "Primary instance has a UI. Bringing to front.");
                        // Raising the primary's window counts as handling the launch, so this
                        // process stops either way.
                        if (BringPrimaryInstanceToFront())
                        {
                            return true;
                        }

                        View.DisplayAnotherInstanceRunningMessage();
                        return true;
                    }
                default:
                    {
                        // Reached with Unknown after the wait times out, or with any run mode not
                        // listed above.
                        Record.Log(this.engine.Logger, "UpdateServiceStarterPresenter.CheckPrimaryInstance", "Unable to determine primary run mode. Displaying dialog that another instance is running.");
                        View.DisplayAnotherInstanceRunningMessage();
                        return true;
                    }
            }
        }

        /// <summary>
        /// Gets the run mode of the primary instance.
        /// </summary>
        /// <param name="waitIfNecessary">
        /// Whether or not this method should wait for a couple seconds to make sure that another instance isn't starting up.
        /// </param>
        /// <returns></returns>
        private UpdateServiceRunMode GetPrimaryRunMode(bool waitIfNecessary = false)
        {
            // A primary answers from its own state without sending a request to itself.
            if (this.singleInstanceMutex.IsPrimaryInstance(false))
            {
                return this.InstanceRunMode;
            }

            UpdateServiceRunMode state = RequestPrimaryRunMode();
            // Example of the polling: a request every 100 ms for up to 3000 ms, about 30 extra
            // attempts, ending at the first answer that parses to a mode other than Unknown.
            if (waitIfNecessary && state == UpdateServiceRunMode.Unknown)
            {
                // No response, the other app could already be closing, or the other application could still be starting up, 
                // so wait 3 seconds and try again.
                //
                for (int timeElapsed = 0; timeElapsed < 3000 && state == UpdateServiceRunMode.Unknown; timeElapsed += 100)
                {
                    UIUtils.ThreadSleep(100);
                    state = RequestPrimaryRunMode();
                }
            }
            return state;
        }

        private UpdateServiceRunMode RequestPrimaryRunMode()
        {
            // Any reply that Enum.TryParse cannot read, including a null or empty string when no
            // primary answers, becomes Unknown.
            string responseString = this.singleInstanceMutex.SendRequestToPrimary("GetRunState");
            UpdateServiceRunMode state;

            bool parsed = Enum.TryParse(responseString, out state);

            if (parsed)
            {
                return state;
            }

            return UpdateServiceRunMode.Unknown;
        }

        private bool CancelPrimaryInstance()
        {
            Record.Log(this.engine.Logger, "UpdateServiceStarterPresenter.CancelPrimaryInstance", "Sending request to the other instance to cancel.");
            // Sends Cancel to the primary's PerformCancellation handler.
            string result = this.singleInstanceMutex.SendRequestToPrimary("Cancel");

            // The reply must match Cancelling exactly; NotCancelling, an empty reply or anything
            // else counts as failure, with no check of primacy.
            if (result != @"Cancelling")
            {
                return false;
            }

            // Did it release the mutex?
            return this.singleInstanceMutex.IsPrimaryInstance(true);
        }

        /// <summary>
        /// Brings the primary instance to the front via an IPC cross-process request.
        /// </summary>
        public bool BringPrimaryInstanceToFront()
        {
            // Get the user session of the primary instance if possible
            string response = this.singleInstanceMutex.SendRequestToPrimary("GetUserSessionId");

            // Formatted the same way as GetUserSessionIdResponse so the reply and this value
            // compare as strings.
            var currentProcessSessionId = Process.GetCurrentProcess().SessionId.ToStringInvariant();

            // We are in the same user session as the primary instance
            if (response == currentProcessSessionId ||
                // Just in case we don't have permission to communicate with the UpdateService Primary Instance keep going
                String.IsNullOrEmpty(response))
            {
                // Reached for the same session or for an empty or null reply, so the attempt still
                // goes ahead when the session query gets no answer. Only the literal Done counts
                // as success.
                response = this.singleInstanceMutex.SendRequestToPrimary("BringToFront");

                Record.Log(this.engine.Logger, "UpdateServiceStarterPresenter.BringPrimaryInstanceToFront", "Sent request. Response was: " + response);

                return response == @"Done";
            }
            else
            {
                // A primary in another session is not raised, and the caller then shows the
                // another-instance-running message.
                Record.Log(this.engine.Logger, "UpdateServiceStarterPresenter.BringPrimaryInstanceToFront", "Primary instance running as a different user. Not bringing to front.");

                return false;
            }
        }

        // Open a log file if specified and the log isn't already open
        private void OpenLogIfUnopened(ICommandLine commandLine)
        {
            // Opens the log only when logging was requested and the logger has no open log, so a
            // log opened earlier is kept.
            if (commandLine.IsLogging && !this.engine.Logger.IsLogOpen)
            {
                this.engine.Logger.Open(commandLine.LogFilePath);
            }
        }

        /// <summary>
        /// Sets up the settings to schedule the service to check for updates every week.
        /// </summary>
        private void SetupPeriodicChecking()
        {
            // The weekly schedule is anchored to the current moment: for example, a run on a
            // Tuesday at 14:35 schedules checks for Tuesdays at hour 14. The day is cast from
            // DayOfWeek's numeric value.
            this.engine.Options.ScheduleDay = (OptionsScheduleDay)DateTime.Now.DayOfWeek;
            this.engine.Options.ScheduleHour = DateTime.Now.Hour;

            this.engine.Options.ScheduledChecking = true;
            // The selection is reset to critical and informational, whatever was stored before.
            this.engine.Options.UpdateSelection = OptionsUpdateSearchType.CheckForCriticalAndInformational;

            // Registers the recurring task with the day and hour just stored, so options and task
            // agree.
            this.backgroundChecker.ScheduleBackgroundChecking(true, this.engine.Options.ScheduleDay, this.engine.Options.ScheduleHour);
        }

        /// <summary>
        /// Schedules a one-time silent check to occur immediately
        /// </summary>
        private void SetupSingleSilentCheck()
        {
            // A one-time check for the current day and hour, used by ToastUpdates when the
            // recurring task has no future run.
            this.backgroundChecker.ScheduleSingleBackgroundCheck((OptionsScheduleDay)DateTime.Now.DayOfWeek, DateTime.Now.Hour);
        }

        /// <summary>
        /// Logs with an empty message; when submit is true the report is also sent at once instead
        /// of waiting for a later SubmitReport.
        /// </summary>
        private void RecordException(ErrorCode errorCode, string location, bool userVisible, Exception ex, bool submit)
        {
            this.engine.Report.LogError(errorCode, location, userVisible, ex, String.Empty);
            if (submit)
            {
                this.engine.Report.Submit();
            }
        }

        /// <summary>
        /// Perform upgrade tasks related to changes in the commandLine configs.
        /// </summary>
        private void PerformUpgradeTasks(ICommandLine commandLine)
        {
            // Uses the numeric version from the command line. Values 1 to 199 take the config-file
            // migration, values below 1700 (including zero and negatives) take the cache-directory
            // lock-down, and a value can take both.
            int cmdLineUpdateService = commandLine.UpdateServiceVersionNumeric;
            if (cmdLineUpdateService > 0 && cmdLineUpdateService < 200)
            {
                // Steps in order: read the registry path, delete the registry value, copy the file
                // over ConfigFile with overwrite, delete the old file, reload the config. An
                // exception skips the remaining steps, and the task is still re-created below.
                try
                {
                    //Retrieve existing registry value
                    string oldConfigFilePath = this.engine.RegistryUtils.GetRegistryKey(false, RegistryUtils.USRegKey.PersistedSettings,
                                                                                        "ConfigFile", null);

                    //Delete existing registry value
                    this.engine.RegistryUtils.DeleteRegistryValue(false, RegistryUtils.USRegKey.PersistedSettings,
                                                                  "ConfigFile");

                    //Move existing config file to AppData
                    File.Copy(oldConfigFilePath, this.engine.Context.ConfigFile, true);
                    File.Delete(oldConfigFilePath);

                    //Reload the configuration
                    this.engine.Config.NewConfig();
                }
                catch (Exception ex)
                {
                    RecordException(ErrorCodes.UpgradeFailure, "PerformUpgradeTasks", false, ex, false);
                }

                // Re-create the scheduled task for the upgraded application
                this.backgroundChecker.ScheduleBackgroundChecking(this.engine.Options.ScheduledChecking,
                                                                  this.engine.Options.ScheduleDay, this.engine.Options.ScheduleHour);
            }

            // If InstallerCacheDir exists, lock it down.
            if (cmdLineUpdateService < 1700)
            {
                // Locks the directory down only if it already exists; CommandLineNewInstall
                // creates and locks it when missing.
                if (Directory.Exists(this.engine.Context.DefaultInstallerCacheDir))
                    FileUtils.LockDownDirectory(this.engine.Context.DefaultInstallerCacheDir);
            }

            // Update the version in the config files
            this.engine.Options.Version = this.engine.Context.UpdateServiceVersionLong;

            // Perform upgrade tasks on scheduled check
            try
            {
                // Re-registers an existing check task from its own name, executable, arguments,
                // next date and frequency. A missing task or one with no next date is left alone,
                // and any failure is logged without submitting.
                using (ITaskScheduler taskScheduler = new TaskScheduler(this.engine.Context))
                {
                    SchedulableTask scheduledTask = taskScheduler.GetScheduledTaskInfo("NIUpdateServiceCheckTask");
                    if (scheduledTask != null)
                    {
                        if (scheduledTask.NextExecutionDate != null)
                        {
                            taskScheduler.ScheduleTask(scheduledTask.TaskName, scheduledTask.Executable, scheduledTask.Arguments,
                                                       scheduledTask.NextExecutionDate.Value, scheduledTask.Frequency);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                RecordException(ErrorCodes.UpgradeFailure, "PerformUpgradeTasks", false, ex, false);
            }
        }

        /// <summary>
        /// Checks commandline for newinstallask command and perform appropriate action.
        /// </summary>
        /// <param name="commandLine"></param>
        /// <returns>Whether or not a newinstallask command was given in the command line and should be handled.</returns>
        private bool CommandLineNewInstallAsk(ICommandLine commandLine)
        {
            // Returns true whenever the flag is present, even when nothing was set up, so startup
            // always ends after newInstallAsk.
            if (commandLine.IsNewInstallAsk)
            {
                if (!commandLine.IsUpdateServiceDetected && // Only set things up for the current user if the update service hasn't already been installed
                    commandLine.IsUpdateServiceRequested &&
                    engine.AccessMode.IsEnabled())
                {
                    // Silent runs skip the dialog; otherwise the weekly schedule is set up only if
                    // the view's new-install message returns true.
                    if (commandLine.IsSilent || View.DisplayNewInstallMessage())
                    {
                        SetupPeriodicChecking();
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks commandline for newinstall command and perform appropriate action.
        /// </summary>
        /// <param name="commandLine"></param>
        /// <returns>Whether or not a newinstall command was given in the command line and should be handled.</returns>
        private bool CommandLineNewInstall(ICommandLine commandLine)
        {
            // Returns true whenever the flag is present, so startup ends here in every newInstall
            // case.
            if (commandLine.IsNewInstall)
            {
                // A secondary instance stops without negotiating, leaving the primary to continue.
                if (!this.singleInstanceMutex.IsPrimaryInstance(false))
                {
                    return true;
                }

                // Saved startup command lines are cleared first, so a pending recheck or
                // newInstall from an earlier run is not replayed on the next startup.
                ClearCmdLineConfigs();
                if (commandLine.IsUpdateServiceDetected)
                {
                    PerformUpgradeTasks(commandLine);
                }
                // The installer cache directory is created and locked down only when missing; an
                // existing one is handled by PerformUpgradeTasks.
                if (!Directory.Exists(this.engine.Context.DefaultInstallerCacheDir))
                {
                    Directory.CreateDirectory(this.engine.Context.DefaultInstallerCacheDir);
                    FileUtils.LockDownDirectory(this.engine.Context.DefaultInstallerCacheDir);
                }

                if (commandLine.IsUpdateServiceRequested && engine.AccessMode.IsEnabled())
                {
                    // When a reboot is required the check is postponed: the stored arguments are
                    // picked up by RunStartupTasks at the next startup and launched in a new
                    // instance.
                    if (commandLine.IsRebootRequired)
                    {
                        engine.Config.SetObject("Startup", "newInstall", "-newInstall -updateServiceRequested 1");
                    }
                    else
                    {
                        CheckSilently(UpdateCheckInvokerType.CommandLineForNewInstall);
                    }
                }
                // The new-install date is recorded even when no check ran, for example when access
                // is disabled.
                engine.LastNewInstallDate = DateTime.Now;

                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks commandline for recheck command and perform appropriate action.
        /// </summary>
        /// <param name="commandLine"></param>
        /// <returns>Whether or not a recheck command was given in the command line and should be handled.</returns>
        private bool CommandLineRecheck(ICommandLine commandLine)
        {
            // Clears the saved startup command lines before opening the window, so the recheck is
            // not repeated at the next startup.
            if (commandLine.IsRecheck)
            {
                ClearCmdLineConfigs();
                // Opens without an access-mode message and without a splash screen, but still
                // offers to resume a saved session.
                LaunchUI(false, null, false, true);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks the server for updates.
        /// </summary>
        /// <remarks>Blocking operation.</remarks>
        private void CheckSilently(UpdateCheckInvokerType checkInvokerType, OptionsUpdateSearchType? overrideSearchType = null)
        {
            engine.Logger.Log("UpdateServiceStarterPresenter.CheckSilently", "Beginning check for updates");

            // An explicit override wins; otherwise the stored UpdateSelection option decides which
            // updates count.
            OptionsUpdateSearchType updateSelection = overrideSearchType ?? this.engine.Options.UpdateSelection;

            // Save the next check date in our options to fetch later on app launch
            if (checkInvokerType == UpdateCheckInvokerType.ScheduledCheckForUpdates)
            {
                // Only scheduled runs store the recurring task's next time, which RunStartupTasks
                // later compares with the current time.
                using (ITaskScheduler taskScheduler = new TaskScheduler(this.engine.Context))
                {
                    this.engine.Options.NextScheduledCheck = taskScheduler.GetNextTimeTaskIsScheduled("NIUpdateServiceCheckTask");
                }
            }

            try
            {
                // The statistics entry is written before the check, so it is recorded even when
                // the check then fails.
                this.engine.Context.Statistics.LogInitialCheckForUpdates(checkInvokerType);

                // Uses the cache first and the shared token, so a Cancel request can stop it. A
                // non-Success result is turned into an exception so the general handler below
                // reschedules and reports it.
                if (engine.CheckForUpdates(UpdateCheckCacheLoadMethod.CheckCacheFirst, checkInvokerType, updateSelection, null, this.Cancellation.Token) != CheckForUpdatesResult.Success)
                {
                    throw new UpdateServiceException(ErrorType.GenericNetwork, "Error performing silent check for updates");
                }

                // Stamped only after a successful check; the toast launch and RunStartupTasks
                // compare against this time.
                this.engine.LastSilentCheckDate = DateTime.Now;
            }
            catch (OperationCanceledException)
            {
                // A cancelled check ends without rescheduling or reporting, since
                // PerformCancellation has already handed the mutex to the requesting instance.
                this.engine.Logger.Log("UpdateServiceStarterPresenter.CheckSilently", "Canceled by another instance. Exiting now.");
                return;
            }
            catch (UpdateServiceException e) when (e.GetErrorType == ErrorType.CheckForUpdatesOffline)
            {
                // The offline error type ends the run quietly, with no retry scheduled and no
                // report.
                this.engine.Logger.Log("UpdateServiceStarterPresenter.CheckSilently", "User selected not to authenticate their connection.");
                return;
            }
            catch (Exception ex)
            {
                // Every other failure schedules a retry first. A failure to schedule is recorded
                // on its own, so the original error is still logged and submitted afterwards.
                try
                {
                    ScheduleSilentRecheck();
                }
                catch (Exception e)
                {
                    RecordException(ErrorCodes.FailedToReregisterUpdateServiceTask, "UpdateServiceStarterPresenter.CheckSilently", false, e, false);
                }
                RecordException(ErrorCodes.NETWORK_ERROR, "UpdateServiceStarterPresenter.CheckSilently", false, ex, true);
                return;
            }

            engine.ReportAvailableUpdates(false);

            engine.Logger.Log("UpdateServiceStarterPresenter.CheckSilently", "Check for updates complete. Looking for new updates to toast.");
            int totalUpdatesCount;
            int newUpdatesCount;
            // Counts every update and every undisplayed one while looking for one that justifies a
            // toast.
            bool foundMatchingUpdate = FindAtLeastOneUpdateWorthToasting(out totalUpdatesCount, out newUpdatesCount, updateSelection);

            // Clean up any configurations related to prior failures
            // The fact that we've gotten this far means everything is healthy on service and connection sides.
            ClearRetryConfig();

            // When the engine defines a forced toast, its version is stored under Options.
            if (engine.ForceToastInfo.Defined)
            {
                engine.Config.SetObject("Options", "ForceToastVersion", engine.ForceToastInfo.Version);
            }

            if (foundMatchingUpdate)
            {
                engine.Logger.Log("UpdateServiceStarterPresenter.CheckSilently", "Found at least one new update. Displaying toast dialog. New updates={0}; total updates={1}", newUpdatesCount, totalUpdatesCount);

                // Tested again because a Cancel request may arrive after the check finished but
                // before the toast, and a toast would block this process.
                if (Cancellation.IsCancellationRequested)
                {
                    this.engine.Logger.Log("UpdateServiceStarterPresenter.CheckSilently", "Canceled by another instance. Exiting now.");
                    return;
                }

                // A running installer postpones the toast through the retry path instead of
                // interrupting it.
                if (engine.CanAcquireNIInstallerMutex() == false)
                {
                    this.engine.Logger.Log("UpdateServiceStarterPresenter.CheckSilently", "An installer is running. Reschedule.");
                    this.ScheduleSilentRecheck();
                }
                else
                {
                    // Blocks while the toast is shown, then acts on the user's choice.
                    ToastUpdates(newUpdatesCount, totalUpdatesCount, engine.ForceToastInfo.CustomDescription, updateSelection);
                }
            }
            else
            {
                engine.Logger.Log("UpdateServiceStarterPresenter.CheckSilently", "No new updates. Silent check done.");
                // With nothing to toast the run ends by submitting the report.
                this.engine.SubmitReport();
            }
        }

        private void ClearRetryConfig()
        {
            // Clearing both times means the next failure in ScheduleSilentRecheck starts a new
            // cycle with a fresh seven-day warning.
            engine.Options.FirstPeriodicFailure = null;
            engine.Options.NextPeriodicFailureWarning = null;

            using (ITaskScheduler taskScheduler = new TaskScheduler(this.engine.Context))
            {
                if (taskScheduler.IsTaskScheduled("NIUpdateServiceRetryCheckTask"))
                {
                    try
                    {
                        // The retry task is deleted only if present; a failure to delete is logged
                        // without submitting and does not stop the run.
                        taskScheduler.DeleteScheduledTask("NIUpdateServiceRetryCheckTask");
                    }
                    catch (Exception e)
                    {
                        RecordException(ErrorCodes.UpgradeFailure, "UpdateServiceStarterPresenter.ClearRetryConfig", false, e, false);
                    }
                }
            }
        }

        private bool FindAtLeastOneUpdateWorthToasting(out int totalUpdatesCount, out int newUpdatesCount, OptionsUpdateSearchType searchType)
        {
            // Counts continue over all updates, but once a match is found later updates are not
            // tested. A match needs an undisplayed update, a selection that includes it
            // (CheckForAll, or a critical update under CheckForCriticalAndInformational) and an
            // SSP status of ReachableSasEligible or NotReachableReserveLocked. Example: 5 updates,
            // 3 undisplayed, one critical and eligible gives total 5, new 3, true.
            totalUpdatesCount = 0;
            newUpdatesCount = 0;
            bool foundMatching = false;

            foreach (Update update in engine.Updates)
            {
                totalUpdatesCount++;

                if (!update.Displayed)
                {
                    newUpdatesCount++;

                    if (!foundMatching)
                    {
                        if (searchType == OptionsUpdateSearchType.CheckForAll ||
                            (searchType == OptionsUpdateSearchType.CheckForCriticalAndInformational && UpdateSeverityBehavior.IsCritical(update))
                            )
                        {
                            var sspStatus = engine.SerialNumberManager.GetSspStatusForUpdate(update);
                            if (sspStatus == SerialNumberSspStatus.ReachableSasEligible || sspStatus == SerialNumberSspStatus.NotReachableReserveLocked)
                            {
                                foundMatching = true;
                            }
                        }
                    }
                }
            }

            return foundMatching;
        }

        /// <summary>
        /// Mark retry configuration appropriately, and marks component with FirstPeriodicFailure and NextPeriodicFailureWarning
        /// because we are in the process of checking for updates.
        /// </summary>
        /// <remarks>Blocking operation if user selects OK in the message box that is seen after 7 days of unsuccesful retries.</remarks>
        private void ScheduleSilentRecheck()
        {
            // The first failure time is kept across failures; a missing value or MinValue starts a
            // new cycle now.
            var firstFailure = engine.Options.FirstPeriodicFailure ?? DateTime.Now;
            if (firstFailure == DateTime.MinValue)
            {
                firstFailure = DateTime.Now;
            }
            // A stored warning time is reused; otherwise the first warning falls seven days after
            // the first failure, for example failure on day 0 and warning on day 7.
            var nextWarning = engine.Options.NextPeriodicFailureWarning ?? firstFailure.AddDays(7);

            // Reschedule
            this.backgroundChecker.ScheduleBackgroundRecheck(firstFailure);

            // And record the failure times
            engine.Config.SetObject("Startup", "FirstPeriodicFailure", firstFailure.Ticks.ToStringInvariant());
            // Both times are stored as tick strings, and a stored MinValue warning means alerting
            // was turned off.
            engine.Config.SetObject("Startup", "NextPeriodicFailureWarning", nextWarning.Ticks.ToStringInvariant());

            // If this is the first time that we've run into it, or if we've run into it with greater than 7 days since our last message..
            if ((nextWarning != DateTime.MinValue) && (DateTime.Now >= nextWarning))
            {
                // Reached only when the warning is due and not set to MinValue. The toast is given
                // the whole days since the first failure, for example 9 after a failure nine and a
                // half days ago.
                bool continueAlerting;
                // Toast a message and check if the user wants us to launch the UI
                UpdatesAvailableAction result = ToastError((DateTime.Now - firstFailure).Days, out continueAlerting);

                // Bump up nextWarning to avoid spamming the user
                while (DateTime.Now >= nextWarning)
                {
                    // Steps forward in seven-day jumps until the warning is in the future: due on
                    // day 7 with now at day 16 gives day 14, still past, then day 21.
                    nextWarning = nextWarning.AddDays(7);
                }
                // If the user opts out, MinValue is stored, and that turns off further failure
                // toasts until ClearRetryConfig resets the cycle.
                engine.Options.NextPeriodicFailureWarning = continueAlerting ? nextWarning : DateTime.MinValue;

                // The user selected open -> take them to the UI
                if (result == UpdatesAvailableAction.OpenUI)
                {
                    // Opens the window with the access-mode message, splash screen and resume
                    // prompt.
                    LaunchUI(true, null);
                }
            }
        }

        /// <summary>
        /// Displays the updates available toast.
        /// </summary>
        /// <remarks>Blocking operation.</remarks>
        private void ToastUpdates(int newUpdates, int totalUpdates, string customMessage, OptionsUpdateSearchType searchType)
        {
            // Set before the blocking toast so other instances see a UI and PerformCancellation
            // refuses to cancel this process.
            InstanceRunMode = UpdateServiceRunMode.ToastMode;
            var initialAction = View.DisplayToast(newUpdates, totalUpdates, customMessage);
            if (initialAction == UpdatesAvailableAction.OpenUI)
            {
                // Only the OpenUI choice calls SetDisplayed, before the window opens.
                engine.SetDisplayed(false);
            }

            engine.Logger.Log("UpdateServiceStarterPresenter.ToastUpdates", "Selected action is: {0}", initialAction.ToString());
            if (initialAction == UpdatesAvailableAction.OpenUI)
            {
                // Marked as launched from a toast, so LaunchUI may show the cached results and
                // restore the stored selection.
                LaunchUI(true, null, true, true, true, searchType);
            }
            else if (initialAction == UpdatesAvailableAction.DontRemind)
            {
                // After DontRemind, a one-time check is scheduled unless the recurring task
                // reports a next run at or after now.
                bool needsToResetScheduleTask = true;
                using (ITaskScheduler taskScheduler = new TaskScheduler(this.engine.Context))
                {
                    // This does happen when the app closes silently and then the user is looking at the toast but not 
                    // interacting with it.  Make sure we schedule a silent check if the recurring task isn't registered for any reason.
                    DateTime? earliestTime = taskScheduler.GetNextTimeTaskIsScheduled("NIUpdateServiceCheckTask");
                    // A missing task and a next time already in the past both leave the flag true.
                    if (earliestTime != null && earliestTime >= DateTime.Now)
                    {
                        needsToResetScheduleTask = false;
                    }

                    if (needsToResetScheduleTask)
                    {
                        SetupSingleSilentCheck();
                    }
                }
            }

            // The report is submitted whatever the user chose.
            engine.SubmitReport();
        }

        private UpdatesAvailableAction ToastError(int daysSinceSuccess, out bool continueAlerting)
        {
            // Returns the user's choice from the error toast and passes out whether further
            // failure warnings should be shown.
            return View.DisplayToastError(daysSinceSuccess, out continueAlerting);
        }
    }
}
