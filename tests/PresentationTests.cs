/*
 * Tests the update program's presentation layer: command-line parsing, how the starter dispatches
 * each mode, pre-selection of urgent updates, and worker sequences. Views, the background checker,
 * the presenter and the logger are replaced by Recorder proxies. All recorders built from one call
 * list and value dictionary append to the same ordered log, so a test can compare the order in
 * which different interfaces were called. The dispatch and pre-selection tests use a composed
 * engine over a temporary folder and a served catalog. The sequence tests run real background
 * workers and wait on an event for the end of the sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using TELRAVIK.UpdateService.Common;
using TELRAVIK.UpdateService.UpdatePresentation;
using Xunit;
using static Tests.UpdateTestHelpers;
using Line = TELRAVIK.UpdateService.UpdatePresentation.CommandLine;

namespace Tests
{
    /// <summary>
    /// The rules the update program's user-interface jobs rest on (003): the command line, the starter's
    /// dispatch of each mode, the pre-selection of urgent updates and the worker sequences.
    /// </summary>
    [Collection("UpdateService registry")]
    public class PresentationTests : IDisposable
    {
        /// <summary>
        /// A new folder name per test instance, because xUnit builds one instance per test case, so
        /// cached checks and config from one case cannot leak into the next.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "presentation-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Removes the AccessMode value written by the pre-selection theory, because the registry
        /// outlives the instance. Then it deletes the folder and everything in it, if the folder
        /// was created.
        /// </summary>
        public void Dispose()
        {
            new RegistryUtils().DeleteRegistryValue(true, RegistryUtils.USRegKey.UpdateServiceRootKey, "AccessMode");
            if (Directory.Exists(dir))
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Records every call made on an interface as "Name(arg,arg)" and answers from preset values (by member name),
        /// from values set earlier, or with an empty value; interfaces are answered with another recorder.
        /// </summary>
        private class Recorder : RealProxy
        {
            /// <summary>
            /// Shared with nested recorders and with other recorders made from the same list, and
            /// locked because sequence workers call in from other threads.
            /// </summary>
            private readonly List<string> calls;
            /// <summary>
            /// Keyed by "Interface.Member" for set or cached values. Presets may also use the bare
            /// member name, which then answers for that member on every interface.
            /// </summary>
            private readonly Dictionary<string, object> values;

            private Recorder(Type type, List<string> calls, Dictionary<string, object> values)
                : base(type)
            {
                this.calls = calls;
                this.values = values;
            }

            public static T Of<T>(List<string> calls, Dictionary<string, object> values)
            {
                return (T)new Recorder(typeof(T), calls, values).GetTransparentProxy();
            }

            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                var method = (MethodInfo)call.MethodBase;
                // Property accessors record under their own names (for example
                // "set_Exception(...)"), but they store and look up values under the property
                // name, so a get finds the value that a set stored.
                string name = method.Name.StartsWith("get_") || method.Name.StartsWith("set_") ? method.Name.Substring(4) : method.Name;
                string key = method.DeclaringType.Name + "." + name;
                lock (calls)
                {
                    // The call is logged before its result is worked out. String-sequence
                    // arguments print joined by '|', so ids {a,b} log as "a|b". Other arguments
                    // print with invariant culture. A plain string is not an IEnumerable<string>,
                    // so it prints unchanged.
                    calls.Add(method.Name + "(" + string.Join(",", call.Args.Select(a => a is IEnumerable<string> s ? string.Join("|", s) : Convert.ToString(a, CultureInfo.InvariantCulture))) + ")");
                    object result = null;
                    if (method.Name.StartsWith("set_"))
                    {
                        // A setter returns null and only remembers its argument for later gets of
                        // the same interface's property.
                        values[key] = call.Args[0];
                    }
                    else if (!values.TryGetValue(key, out result) && !values.TryGetValue(name, out result))
                    {
                        Type type = method.ReturnType;
                        // The fallbacks are tried in order. A return type that can hold a string[]
                        // (including object and IEnumerable<string>) gets an empty array. A
                        // non-enumerable interface gets a fresh recorder on the same log and
                        // values. A struct gets its default value. Anything else gets null.
                        result = type == typeof(void) ? null
                            : type.IsAssignableFrom(typeof(string[])) ? new string[0]
                            : type.IsInterface && !typeof(IEnumerable).IsAssignableFrom(type) ? new Recorder(type, calls, values).GetTransparentProxy()
                            : type.IsValueType ? Activator.CreateInstance(type) : null;
                        // Getter defaults are cached, so repeated reads of an interface-typed
                        // property return the same nested recorder rather than a new one each
                        // time.
                        if (method.Name.StartsWith("get_"))
                        {
                            values[key] = result;
                        }
                    }
                    // The original arguments go back as the out arguments, so ref and out
                    // parameters come back unchanged.
                    return new ReturnMessage(result, call.Args, call.ArgCount, call.LogicalCallContext, call);
                }
            }
        }

        /// <summary>
        /// Exists only to set Severity on an update with no other data, for the pre-selection
        /// checks.
        /// </summary>
        private class TestUpdate : Update
        {
            public TestUpdate(IContext context, UpdateSeverity severity)
                : base(context, null, null)
            {
                Severity = severity;
            }
        }

        /// <summary>
        /// Splits only on spaces and drops empty pieces. Quotes stay inside the tokens, so "'a,,b'"
        /// reaches the parser as one quoted token.
        /// </summary>
        private static Line Parse(string args)
        {
            var line = new Line();
            line.Parse(args.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            return line;
        }

        /// <summary>
        /// Each case reads one property by name after parsing. For "-autoCheckIds a,b -autoInstall
        /// b,c", the checked ids are the union a|b|c with b only once. -autoSelfUpdate X leaves
        /// only X. An unknown option is skipped without stopping parsing, and an unparsable number
        /// reads as 0. -recheck is not passed through, while -savework comes out as -saveWork.
        /// </summary>
        [Theory]
        [InlineData("/autoInstall 'a,,b'", "AutoInstall", "a|b")]
        [InlineData("-autoCheckIds a,b -autoInstall b,c", "InitiallyCheckedIds", "a|b|c")]
        [InlineData("-autoCheckIds a -autoSelfUpdate X", "InitiallyCheckedIds", "X")]
        [InlineData("-alreadyPresent yes", "IsUpdateServiceDetected", "False")]
        [InlineData("-updateServiceRequested 0", "IsUpdateServiceRequested", "False")]
        [InlineData("-CHECKFORUPDATES -c", "IsCheckForUpdates", "True")]
        [InlineData("-unknown x -task", "IsScheduledTask", "True")]
        [InlineData("-versionNumeric x", "UpdateServiceVersionNumeric", "0")]
        [InlineData("-goto nowhere", "RelaunchLocation", "")]
        [InlineData("-log us.log -lang 1031 -savework -recheck", "PassThroughArgs", " -log \"us.log\" -lang 1031 -saveWork")]
        public void CommandLineOptionsMeanWhatTheStartReads(string args, string property, string expected)
        {
            object value = typeof(Line).GetProperty(property).GetValue(Parse(args));
            // Sequences are joined with '|' so they compare as one string, like the InlineData
            // expectations.
            Assert.Equal(expected, value is IEnumerable<string> ids ? string.Join("|", ids) : Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Each mode of the starter leaves its own marks on the view and the background checker, and on the engine
        /// composed as the program composes it (the startup items it saves, the saved packages it activates, the
        /// updates it selects); the first option in the starter's order wins. With <paramref name="cached"/>, a check
        /// against the update server (updates X, a and b) is saved first, as the run before an auto-install leaves it;
        /// otherwise the server is down.
        /// </summary>
        [Theory]
        [InlineData("", "RunMainWindow(,True,Critical,CheckForUpdates)")]
        [InlineData("-checkForAll -uacRelaunch", "RunMainWindow(,True,All,CheckForUpdates)")]
        [InlineData("-goto OptionsDialog", "RunMainWindow(OptionsDialog,False")]
        [InlineData("-newInstallAsk -silent 1 -newInstall -recheck", "ScheduleBackgroundChecking(True")]
        [InlineData("-newInstallAsk -alreadyPresent YES", "")]
        [InlineData("-newInstallAsk", "DisplayNewInstallMessage()")]
        [InlineData("-newInstall -rebootRequired 1 -startupTask", "Startup:newInstall")]
        [InlineData("-autoSelfUpdate X -autoInstall a", "Selected:X RunMainWindow(,False", true)]
        [InlineData("-autoInstall a,,b -recheck", "Selected:a|b RunMainWindow(,False", true)]
        [InlineData("-recheck -c", "RunMainWindow(,False,Critical,CheckForUpdates)")]
        [InlineData("-c -startupTask", "Startup:FirstPeriodicFailure Startup:NextPeriodicFailureWarning")]
        [InlineData("-startupTask", "ActivateSavedPackages")]
        public void StarterDispatchesEachMode(string args, string expected, bool cached = false)
        {
            var calls = new List<string>();
            var values = new Dictionary<string, object>();
            // The checker, the main view and the starter view all log to one list, so the order
            // between the presenter's and the checker's calls is kept.
            var checker = Recorder.Of<IBackgroundChecker>(calls, values);
            Line line = Parse(args);
            var seen = new List<string>();
            if (cached)
            {
                // The server lists X, a and b, and the saved state is what the later engine can
                // load. The later engine itself points at an unreachable port, so any result for
                // these ids must come from this save.
                using (var updates = Serve(dir, ServedMsi("X"), ServedMsi("a"), ServedMsi("b")))
                using (IUpdateEngine earlier = ComposedEngine(dir, updates.Url))
                {
                    earlier.CheckForUpdates(UpdateCheckCacheLoadMethod.DoNotLoad, UpdateCheckInvokerType.UI, OptionsUpdateSearchType.All, null, CancellationToken.None);
                    earlier.SaveUpdateServiceState();
                }
            }

            // Port 1 on the loopback address refuses connections, so a live check in this engine
            // fails instead of finding updates.
            using (IUpdateEngine engine = ComposedEngine(dir, "http://127.0.0.1:1/"))
            using (var single = new SingleInstance("presentation-tests-" + Guid.NewGuid().ToString("N")))
            {
                // A sentinel item. If the starter activates saved packages, this item is gone
                // afterwards, and that absence is what the test reports as ActivateSavedPackages.
                engine.Config.SetObject("Startup", "activate", "none");
                var presenter = new UpdateServicePresenter(engine, line, checker, Recorder.Of<IUpdateServiceView>(calls, values), single);
                new UpdateServiceStarterPresenter(engine, Recorder.Of<IUpdateServiceStarterView>(calls, values), presenter, checker).StartUpdateService(line, single);

                // Startup items other than the sentinel are reported first, as "Startup:<item>",
                // in config order.
                seen.AddRange(engine.Config.GetItems("Startup").Where(item => item != "activate").Select(item => "Startup:" + item));
                // Ids are sorted so that "-autoInstall a,,b" reports "Selected:a|b" whatever order
                // the engine lists them in.
                string selected = string.Join("|", engine.Updates.Where(u => u.State != UpdateState.Unselected).Select(u => u.Id).OrderBy(id => id));
                seen.AddRange(new[] { engine.Config.ContainsItem("Startup", "activate") ? null : "ActivateSavedPackages", selected == "" ? null : "Selected:" + selected }.Where(m => m != null));
            }

            // Only these three calls count as marks. Other recorded calls, such as getters, are
            // ignored.
            string[] marks = { "ScheduleBackgroundChecking", "DisplayNewInstallMessage", "RunMainWindow" };
            seen.AddRange(calls.Where(c => marks.Any(m => c.StartsWith(m + "("))));
            // The search types have aliases, and a value prints as any one of its names: the expected ones as they print.
            expected = expected.Replace(",Critical,", $",{OptionsUpdateSearchType.Critical},").Replace(",All,", $",{OptionsUpdateSearchType.All},");
            string[] wanted = expected.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // The counts must match exactly, so an empty expectation (for example "-newInstallAsk
            // -alreadyPresent YES") means no marks at all. The message lists what was seen.
            Assert.True(wanted.Length == seen.Count, string.Join(" ", seen));
            for (int i = 0; i < wanted.Length; i++)
            {
                // A prefix match: "RunMainWindow(,False" accepts any search type and invoker after
                // the second argument.
                Assert.StartsWith(wanted[i], seen[i]);
            }
        }

        /// <summary>
        /// Pre-selection on the composed engine: the access mode comes from the registry and the elevation check,
        /// pending work from an update selected after a check.
        /// </summary>
        [Theory]
        [InlineData("Urgent", "FullyEnabled", true, false, true)]
        [InlineData("Urgent", "CriticalEnabled", true, false, false)]
        [InlineData("Urgent", "FullyEnabled", false, false, false)]
        [InlineData("Urgent", "FullyEnabled", true, true, false)]
        [InlineData("Critical", "FullyEnabled", true, false, false)]
        public void UrgentUpdatesArePreselectedOnlyWithFullAccess(string severity, string mode, bool elevated, bool incomplete, bool expected)
        {
            // The access mode is read from the registry. Dispose removes this value again after
            // each case.
            new RegistryUtils().SetRegistryKey(true, RegistryUtils.USRegKey.UpdateServiceRootKey, "AccessMode", mode);
            // Elevation is answered by the test's flag for the life of this scope.
            using (new OSUtils.OverrideOS(() => elevated, null, null))
            using (var server = Serve(dir, ServedMsi("u")))
            using (IUpdateEngine engine = ComposedEngine(dir, server.Url))
            {
                if (incomplete)
                {
                    // Selecting the served update after a real check leaves install work pending,
                    // which is the case in which nothing is pre-selected.
                    engine.CheckForUpdates(UpdateCheckCacheLoadMethod.DoNotLoad, UpdateCheckInvokerType.UI, OptionsUpdateSearchType.All, null, CancellationToken.None);
                    engine.SetInstall("u");
                }

                // The severity is looked up by field name, so the InlineData can name it as text.
                var update = new TestUpdate(engine.Context, (UpdateSeverity)typeof(UpdateSeverity).GetField(severity).GetValue(null));
                Assert.Equal(expected, UpdateSeverityBehavior.CheckedByDefault(update, engine));
                // Without an engine, severity alone decides, so Urgent is checked and Critical is
                // not.
                Assert.Equal(severity == "Urgent", UpdateSeverityBehavior.CheckedByDefault(update, null));
            }
        }

        /// <summary>
        /// Runs a sequence of three workers; "stop" makes the first wait for cancellation and stops the sequence,
        /// "restart" stops it while the first, which does not look for cancellation, still works, and runs it again,
        /// "fail" makes the first fail fatally with one retry allowed, "throw" makes it throw. Returns the workers run, the progress shown
        /// and whether the sequence reported its end (both ends, after a restart).
        /// </summary>
        private static string RunSequence(string how, bool expectedCancellation = false)
        {
            var calls = new List<string>();
            var ran = new List<string>();
            // Progress texts, errors and the Exception property set by the first worker are all
            // recorded on this proxy's log and values.
            var presenter = Recorder.Of<IUpdateServicePresenter>(calls, new Dictionary<string, object>());
            // The end handler sets this after the first reported end, or after the second for
            // "restart", which ends once when stopped and once when run again.
            var done = new ManualResetEventSlim();
            int ends = 0;
            var firstEnded = new ManualResetEventSlim();
            // Interlocked because end notifications can arrive on worker threads.
            using (var sequence = new WorkerSequence(presenter, (s, e) => { if (Interlocked.Increment(ref ends) == (how == "restart" ? 2 : 1)) done.Set(); }, Recorder.Of<ILogger>(new List<string>(), new Dictionary<string, object>()), null))
            {
                // The retry rule allows a retry while the count is below 2. In "fail" and "throw",
                // the first worker therefore runs twice before the sequence gives up with
                // DisplayError.
                sequence.SetupWorker("first", ProgressStatus.DownloadingUpdatePackages, ErrorCode.DownloadFailed, (s, e) =>
                {
                    lock (ran) { ran.Add("first"); }
                    // Only "stop" polls for cancellation. The loop keeps the first worker running
                    // until StopWorkers requests it.
                    while (how == "stop" && !((BackgroundWorker)s).CancellationPending)
                    {
                        Thread.Sleep(10);
                    }
                    if (how == "restart")
                    {
                        // In "restart", the worker ignores cancellation, so the second RunSequence
                        // starts while the first run is still busy.
                        Thread.Sleep(300);
                    }
                    e.Cancel = how == "stop";
                    if (how == "fail")
                    {
                        // Goes through the recorder's setter, so later reads of Exception on this
                        // presenter return this error.
                        presenter.Exception = new UpdateServiceException(ErrorType.DownloadFailed, "failed");
                    }
                    if (how == "throw")
                    {
                        throw new IOException("failed");
                    }
                }, (s, e) => firstEnded.Set(), null, (exception, count) => count < 2);
                foreach (string name in new[] { "second", "third" })
                {
                    // Each pass gets its own loop variable, so every worker adds its own name.
                    sequence.SetupWorker(name, ProgressStatus.InstallingUpdates, ErrorCode.InstallFailed, (s, e) => { lock (ran) { ran.Add(name); } });
                }

                sequence.RunSequence(ProgressStatus.Downloading_Initializing);
                if (how == "stop" || how == "restart")
                {
                    // Stopping before the first worker has started would leave nothing running to
                    // cancel.
                    while (ran.Count == 0)
                    {
                        Thread.Sleep(10);
                    }
                    sequence.StopWorkers(expectedCancellation);
                }
                if (how == "restart")
                {
                    sequence.RunSequence(ProgressStatus.Downloading_Initializing);
                }
                // When the expected result is False, the wait is cut to one second, since the test
                // only has to confirm that no end arrives.
                bool ended = done.Wait(how == "stop" && expectedCancellation ? 1000 : 10000);
                // The result has three parts: worker names, progress statuses with the method name
                // removed plus any DisplayError(), and whether the end was reported. For example:
                // "first / (Downloading_Initializing),(DownloadingUpdatePackages),(Shutdown) /
                // True".
                return string.Join(",", ran) + " / " + string.Join(",", calls.Where(c => c.StartsWith("UpdateProgressText") || c == "DisplayError()").Select(c => c.Replace("UpdateProgressText", ""))) + " / " + ended;
            }
        }

        [Fact]
        public void WorkerSequenceRunsWorkersInOrder()
        {
            // Each worker shows its own status when it starts, after the status passed to
            // RunSequence.
            Assert.Equal("first,second,third / (Downloading_Initializing),(DownloadingUpdatePackages),(InstallingUpdates),(InstallingUpdates) / True", RunSequence("run"));
        }

        [Theory]
        [InlineData("stop", false, "first / (Downloading_Initializing),(DownloadingUpdatePackages),(Shutdown) / True")]
        [InlineData("stop", true, "first / (Downloading_Initializing),(DownloadingUpdatePackages),(Shutdown) / False")]
        [InlineData("restart", false, "first,first,second,third / (Downloading_Initializing),(DownloadingUpdatePackages),(Shutdown)," +
            "(Downloading_Initializing),(DownloadingUpdatePackages),(InstallingUpdates),(InstallingUpdates) / True")]
        [InlineData("fail", false, "first,first / (Downloading_Initializing),(DownloadingUpdatePackages),DisplayError() / True")]
        [InlineData("throw", false, "first,first / (Downloading_Initializing),(DownloadingUpdatePackages),DisplayError() / True")]
        public void WorkerSequenceStopsOnCancellationAndFatalErrors(string how, bool expectedCancellation, string expected)
        {
            // A stop shows Shutdown and runs no later worker. With expected cancellation, the end
            // is not reported.
            Assert.Equal(expected, RunSequence(how, expectedCancellation));
        }
    }
}
