using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraLayout;
using DevExpress.XtraLayout.Utils;
using Program = TELRAVIK.UpdateService.Program;
using TELRAVIK.UpdateService.Common;
using TELRAVIK.UpdateService.Start;
using TELRAVIK.UpdateService.UpdatePresentation;
using TELRAVIK.UpdateService.UpdateView;
using TELRAVIK.UpdateService.UpdateView.Controls;
using TELRAVIK.UpdateService.UpdateView.Dialogs;
using TELRAVIK.UpdateService.UpdateView.ListOfUpdatesViews.GridControl;
using UpdateWebServer = UpdateServer.UpdateWebServer;
using Windows.UI.Notifications;
using Xunit;
using static Tests.UpdateTestHelpers;

namespace Tests
{
    /// <summary>
    /// The update program as Main composes it, on the settings the start script seeds, against the
    /// update-server stand-in; the window is driven through its presenter on the program's thread.
    /// </summary>
    [Collection("UpdateService registry")]
    public class StartTests : IDisposable
    {
        private const string InstalledCode = "{2C7E0A51-9B34-4F1D-8E62-7A0B3D5C9F10}";

        /// <summary>
        /// Mono posts every WinForms continuation to the thread that made the first control: one thread runs
        /// each program start in turn.
        /// </summary>
        private static readonly BlockingCollection<Action> UiWork = new BlockingCollection<Action>();

        private readonly string dir = Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N"));
        private readonly UpdateWebServer server;

        static StartTests()
        {
            var thread = new Thread(() =>
            {
                foreach (Action work in UiWork.GetConsumingEnumerable())
                {
                    work();
                }
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public StartTests()
        {
            byte[] zip = Zip("nidist.id", $"[Volume Id]\nDistributionVersion=2.0\n[Products]\n{InstalledCode}=2.0\n");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "installed.txt"), $"product\tInstalled\t{{3F0C2B77-1E5A-4C08-9D41-6B2E8A7F0C35}}\t1.0\t\t{InstalledCode}\t1.0\n");
            Environment.SetEnvironmentVariable("MIFSYSTEMUTILITY_DB", Path.Combine(dir, "installed.txt"));
            Environment.SetEnvironmentVariable("NIWSRP_LOG", Path.Combine(dir, "report.log"));
            server = Serve(dir, ServedMsi("fix", InstalledCode, "2.0").Replace("<critical>false", "<critical>true").Replace("<downloadChecksum>00", "<downloadChecksum>" + Md5(zip)));
            File.WriteAllBytes(Path.Combine(dir, "files", "fix.zip"), zip);
            using (IUpdateEngine engine = ComposedEngine(dir, server.Url))
            {
                engine.DeleteUpdateServiceSavedState();
            }
        }

        public void Dispose()
        {
            server.Dispose();
            Environment.SetEnvironmentVariable("MIFSYSTEMUTILITY_DB", null);
            Environment.SetEnvironmentVariable("NIWSRP_LOG", null);
            Directory.Delete(dir, true);
        }

        private static Task OnUiThread(Action action)
        {
            var done = new TaskCompletionSource<bool>();
            UiWork.Add(() =>
            {
                try
                {
                    action();
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }

        private static T WaitFor<T>(Func<T> find) where T : class
        {
            for (int i = 0; i < 600; i++)
            {
                T found = find();
                if (found != null)
                {
                    return found;
                }

                Thread.Sleep(100);
            }

            throw new TimeoutException();
        }

        /// <summary>
        /// Starts the program with these arguments and waits for its window to list the update <paramref name="id"/>.
        /// </summary>
        private static (Task Main, MainWindow Window, IUpdateServicePresenter Presenter) Open(string id, params string[] args)
        {
            return Listed(OnUiThread(() => Program.Main(args)), id);
        }

        private static (Task Main, MainWindow Window, IUpdateServicePresenter Presenter) Listed(Task main, string id)
        {
            MainWindow window = WaitFor(() => Application.OpenForms.OfType<MainWindow>().FirstOrDefault());
            var presenter = (IUpdateServicePresenter)window.Invoke(new Func<object>(() => window.Controls.OfType<UpdateServiceWindow>().Single().Presenter));
            WaitFor(() => (bool)window.Invoke(new Func<object>(() => presenter.ListOfUpdatesPresenter.AreUpdatesDisplayed() && presenter.Engine.GetUpdate(id) != null)) ? window : null);
            return (main, window, presenter);
        }

        /// <summary>
        /// Waits for the modal dialog, then acts on it until it has closed (an act before its loop runs is lost).
        /// </summary>
        private static void Answer<T>(Action<T> act) where T : Form
        {
            T dialog = WaitFor(() => Application.OpenForms.OfType<T>().FirstOrDefault());
            WaitFor(() =>
            {
                try
                {
                    dialog.Invoke(new Action(() => act(dialog)));
                    Thread.Sleep(200);
                }
                catch (Exception e) when (e is ObjectDisposedException || e is InvalidOperationException)
                {
                }

                return Application.OpenForms.OfType<T>().Any() ? null : dialog;
            });
        }

        /// <summary>
        /// Presses the dialog's first button that gives one of these results.
        /// </summary>
        private static void Press(MessageBoxDialog box, params DialogResult[] results)
        {
            box.Controls.Cast<Control>().SelectMany(c => c.Controls.OfType<Button>()).First(b => results.Contains(b.DialogResult)).PerformClick();
        }

        private static void Close((Task Main, MainWindow Window, IUpdateServicePresenter Presenter) program)
        {
            if (!program.Main.IsCompleted)
            {
                program.Window.BeginInvoke(new Action(program.Window.Close));
            }

            Assert.True(program.Main.Wait(30000));
        }

        /// <summary>
        /// With -log (a relative path, as a leading '/' reads as an option) the log holds the check.
        /// </summary>
        [Fact]
        public void WindowChecksListsTheUpdateLogsAndSavesItsLayoutOnClose()
        {
            string log = Path.GetFileName(dir) + ".log";
            var program = Open("fix", "-log", log);
            Close(program);
            Assert.Contains("[MainWindow]", File.ReadAllText(Path.Combine(dir, "Update Service", "config.ini")));
            Assert.Contains("UpdateEngine.CheckForUpdates: Committing", File.ReadAllText(log));
            File.Delete(log);
        }

        /// <summary>
        /// The "Expand to check for more updates" group stays collapsed; expanding it checks for the other updates and
        /// leaves no placeholder, and File > Check for Updates then lists the critical and the other updates again.
        /// </summary>
        [Fact]
        public void ExpandingThePlaceholderChecksForTheOtherUpdatesAndARecheckKeepsBoth()
        {
            string catalog = Path.Combine(dir, "catalog.xml");
            File.WriteAllText(catalog, File.ReadAllText(catalog).Replace("</catalog>", ServedMsi("more") + "</catalog>"));
            var program = Open("fix");
            var window = (UpdateServiceWindow)program.Window.Invoke(new Func<object>(() => program.Window.Controls.OfType<UpdateServiceWindow>().Single()));
            GridView grid = null;
            Func<string[]> rows = () => (string[])window.Invoke(new Func<object>(() => Enumerable.Range(0, grid.RowCount).Select(grid.GetVisibleRowHandle)
                .Select(handle => (DisplayUpdate)grid.GetRow(handle)).Select(row => row.IsPlaceholder ? row.PlaceholderStatus.ToString() : row.UpdateBase.Id).ToArray()));
            window.Invoke(new Action(() =>
            {
                grid = ViewTests.Grid(window);
                int placeholder = Enumerable.Range(0, grid.RowCount).Select(grid.GetVisibleRowHandle).Last();
                Assert.True(grid.IsGroupRow(placeholder));
                grid.ExpandGroupRow(placeholder);
            }));
            WaitFor(() => rows().Contains("more") ? dir : null);
            Assert.DoesNotContain(PlaceholderGroupStatus.ViewMore.ToString(), rows());

            window.Invoke(new Action(() => typeof(UpdateServiceWindow).GetMethod("checkForUpdatesBarButtonItem_ItemClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(window, new object[] { null, null })));
            WaitFor(() => rows().Contains("fix") && rows().Contains("more") ? dir : null);
            Close(program);
        }

        /// <summary>
        /// The install is reported in the statistics, and the next check no longer offers the update.
        /// </summary>
        [Fact]
        public void SelectedCriticalUpdateIsInstalled()
        {
            var program = Open("fix", "-recheck");
            program.Window.Invoke(new Action(() =>
            {
                program.Presenter.Engine.Context.CurrentUpdateServiceExe = "true";
                program.Presenter.SelectAllCriticalPressed();
                program.Presenter.InstallPressed();
            }));
            WaitFor(() => File.ReadAllText(Path.Combine(dir, "installed.txt")).Contains(InstalledCode + "\t2.0") ? dir : null);
            Close(program);
            Assert.Contains("installStatistic.updateId = fix\ninstallStatistic.success = True", File.ReadAllText(Path.Combine(dir, "report.log")));
            using (IUpdateEngine engine = ComposedEngine(dir, server.Url))
            {
                engine.CheckForUpdates(UpdateCheckCacheLoadMethod.DoNotLoad, UpdateCheckInvokerType.UI, OptionsUpdateSearchType.All, null, CancellationToken.None);
                Assert.Empty(engine.Updates);
            }
        }

        /// <summary>
        /// "Hide this update" in the description keeps the update out of the list from the next check on ("1 update is
        /// hidden"); -showHiddenUpdates lists it again.
        /// </summary>
        [Fact]
        public void HiddenUpdateIsLeftOutUntilHiddenUpdatesAreShown()
        {
            var program = Open("fix");
            program.Window.Invoke(new Action(() =>
            {
                var window = program.Window.Controls.OfType<UpdateServiceWindow>().Single();
                var page = ViewTests.Field<UsXtraGridPage>(window, "usXtraGridPage");
                var grid = ViewTests.Grid(window);
                grid.FocusedRowHandle = Enumerable.Range(0, grid.RowCount).Select(grid.GetVisibleRowHandle).First(grid.IsDataRow);
                var description = ViewTests.Field<UsXtraUpdateDescription>(page, "usXtraUpdateDescription1");
                ViewTests.Field<CheckEdit>(description, "doNotShowCheckEdit").Checked = true;
            }));
            Close(program);

            Task main = OnUiThread(() => Program.Main(new[] { "-recheck" }));
            MainWindow shown = WaitFor(() => Application.OpenForms.OfType<MainWindow>().FirstOrDefault());
            WaitFor(() => (bool)shown.Invoke(new Func<object>(() => ViewTests.Field<LayoutControlItem>(ViewTests.Field<UsXtraGridPage>(
                shown.Controls.OfType<UpdateServiceWindow>().Single(), "usXtraGridPage"), "layoutControlItemUpdatesHidden").Visibility == LayoutVisibility.Always)) ? shown : null);
            Close((main, shown, null));
            Close(Open("fix", "-showHiddenUpdates"));
        }

        /// <summary>
        /// An informational update (it has no download) is listed, and its description shows the information-only warning.
        /// </summary>
        [Fact]
        public void InformationalUpdateShowsTheInformationOnlyWarning()
        {
            string catalog = Path.Combine(dir, "catalog.xml");
            File.WriteAllText(catalog, File.ReadAllText(catalog).Replace("</catalog>", ServedMsi("note").Replace("<pluginType>MSI", "<pluginType>Information")
                .Replace("<critical>false", "<critical>true").Replace("<downloadUrl>note.zip</downloadUrl>", "") + "</catalog>"));
            var program = Open("note");
            program.Window.Invoke(new Action(() =>
            {
                var window = program.Window.Controls.OfType<UpdateServiceWindow>().Single();
                var page = ViewTests.Field<UsXtraGridPage>(window, "usXtraGridPage");
                var grid = ViewTests.Grid(window);
                grid.FocusedRowHandle = Enumerable.Range(0, grid.RowCount).Select(grid.GetVisibleRowHandle)
                    .First(handle => grid.IsDataRow(handle) && ((DisplayUpdate)grid.GetRow(handle)).UpdateBase.Id == "note");
                var description = ViewTests.Field<UsXtraUpdateDescription>(page, "usXtraUpdateDescription1");
                Assert.Equal(new[] { "This update is for information only and cannot be installed from here." }, ViewTests.Field<Control>(description, "notificationsGroupControl")
                    .Controls.OfType<UsXtraNotificationControl>().Select(notification => ViewTests.Field<Control>(notification, "title").Text));
            }));
            Close(program);
        }

        /// <summary>
        /// -newInstallAsk asks whether to check every week; Yes stores that and schedules the check.
        /// </summary>
        [Fact]
        public void NewInstallAskSetsUpTheWeeklyCheck()
        {
            Task main = OnUiThread(() => Program.Main(new[] { "-newInstallAsk" }));
            string question = null;
            Answer<MessageBoxDialog>(box =>
            {
                question = box.Controls.OfType<Label>().Single().Text;
                Press(box, DialogResult.Yes);
            });
            Assert.True(main.Wait(30000));
            Assert.Equal("Check for updates every week?", question);
            Assert.Contains("Scheduled=True", File.ReadAllText(Path.Combine(dir, "Update Service", "config.ini")));
        }

        /// <summary>
        /// -startupTask runs a scheduled check that was missed (its saved time has passed): silently, then the toast.
        /// </summary>
        [Fact]
        public void StartupTaskRunsTheMissedScheduledCheck()
        {
            using (IUpdateEngine engine = ComposedEngine(dir, server.Url))
            {
                engine.Options.NextScheduledCheck = DateTime.Now.AddDays(-1);
            }

            Task main = OnUiThread(() => Program.Main(new[] { "-startupTask" }));
            ToastWindow toast = WaitFor(() => Application.OpenForms.OfType<ToastWindow>().FirstOrDefault());
            toast.Invoke(new Action(toast.Close));
            Assert.True(main.Wait(30000));
        }

        /// <summary>
        /// With download only, Install downloads, checks and unpacks the update and builds the suite in the installer
        /// cache; opening its folder then closes the window (Windows' explorer is not here: the code reports that).
        /// </summary>
        [Fact]
        public void DownloadOnlyBuildsTheSuiteAndOpeningItsFolderCloses()
        {
            using (IUpdateEngine engine = ComposedEngine(dir, server.Url))
            {
                engine.Options.DownloadMode = OptionsDownloadMode.DownloadOnly;
            }

            var program = Open("fix", "-recheck");
            program.Window.Invoke(new Action(() =>
            {
                program.Presenter.SelectAllCriticalPressed();
                program.Presenter.InstallPressed();
            }));
            IUpdateEngine built = program.Presenter.Engine;
            // Open is offered once the suite is built and the install sequence has ended.
            WaitFor(() => built.AreUpdatesReadyForInstall() && File.Exists(Path.Combine(built.SuiteFolder, "nisuite.xml"))
                && !((UpdateServicePresenter)program.Presenter).IsStagingInstall() ? dir : null);
            Assert.True(File.Exists(Path.Combine(built.SuiteFolder, "Updates", "Product fix 2.0 2.0", "nidist.id")));
            program.Window.Invoke(new Action(program.Presenter.OpenInstallationFolder));
            Assert.True(program.Main.Wait(30000));
            Assert.Contains("open the suite folder", File.ReadAllText(Path.Combine(dir, "report.log")));
        }

        /// <summary>
        /// -autoInstall (what the program passes to itself when it relaunches elevated) loads the saved check and
        /// installs the named updates when the window shows. (The program then starts itself again with -recheck: here
        /// that is the test runner, which ends at once.)
        /// </summary>
        [Fact]
        public void AutoInstallInstallsTheNamedUpdatesOfTheSavedCheck()
        {
            using (IUpdateEngine engine = ComposedEngine(dir, server.Url))
            {
                engine.CheckForUpdates(UpdateCheckCacheLoadMethod.DoNotLoad, UpdateCheckInvokerType.UI, OptionsUpdateSearchType.All, null, CancellationToken.None);
                engine.SaveUpdateServiceState();
            }

            Task main = OnUiThread(() => Program.Main(new[] { "-autoInstall", "fix" }));
            WaitFor(() => File.ReadAllText(Path.Combine(dir, "installed.txt")).Contains(InstalledCode + "\t2.0") ? dir : null);
            Assert.True(main.Wait(30000));
        }

        /// <summary>
        /// A download whose checksum does not match the catalog's shows the checksum error, not a network error, and is
        /// not installed.
        /// </summary>
        [Fact]
        public void DownloadWithAnotherChecksumShowsTheChecksumError()
        {
            // An installable build, but not the one whose checksum the catalog names.
            File.WriteAllBytes(Path.Combine(dir, "files", "fix.zip"), Zip("nidist.id", $"[Volume Id]\nDistributionVersion=2.0\n[Products]\n{InstalledCode}=2.0\n; another build\n"));
            var program = Open("fix", "-recheck");
            var window = (UpdateServiceWindow)program.Window.Invoke(new Func<object>(() =>
            {
                program.Presenter.SelectAllCriticalPressed();
                program.Presenter.InstallPressed();
                return program.Window.Controls.OfType<UpdateServiceWindow>().Single();
            }));
            WaitFor(() => window.CurrentlyDisplayedUserNotification == UserNotificationType.ChecksumError ? window : null);
            program.Window.BeginInvoke(new Action(program.Window.Close));
            // Closing asks before it leaves the unfinished install (Yes or No while the download still winds down, else
            // OK or Cancel): Yes and OK close.
            Answer<MessageBoxDialog>(box => Press(box, DialogResult.OK, DialogResult.Yes));
            Close(program);
            Assert.DoesNotContain(InstalledCode + "\t2.0", File.ReadAllText(Path.Combine(dir, "installed.txt")));
        }

        /// <summary>
        /// Help says that its help file is missing (there is none beside the program); About shows today's check.
        /// </summary>
        [Fact]
        public void HelpSaysItsFileIsMissingAndAboutShowsTheLastCheck()
        {
            var program = Open("fix");
            program.Window.BeginInvoke(new Action(program.Presenter.HelpPressed));
            Answer<MessageBoxDialog>(box => box.Close());
            program.Window.BeginInvoke(new Action(program.Presenter.DisplayAboutBox));
            string dates = null;
            Answer<UpdateServiceAboutBox>(box =>
            {
                dates = ViewTests.Field<Label>(box, "dates").Text;
                box.Close();
            });
            Close(program);
            Assert.Contains(DateTime.Now.ToString("d"), dates);
        }

        /// <summary>
        /// OK stores the options, then schedules the weekly check: the Task Scheduler stand-in takes no task, and the
        /// code reports its own error.
        /// </summary>
        [Fact]
        public void PreferencesAreSavedAndTheSchedulersRefusalIsReported()
        {
            var program = Open("fix", "-recheck");
            program.Window.BeginInvoke(new Action(program.Presenter.DisplayOptionsDialog));
            Answer<UpdateOptionsDialog>(dialog =>
            {
                foreach (CheckBox option in dialog.Controls.Cast<Control>().SelectMany(c => c.Controls.OfType<CheckBox>()))
                {
                    option.Checked = true; // the weekly check and download only
                }
                ((Button)dialog.AcceptButton).PerformClick();
            });
            Close(program);
            Assert.Contains("DownloadMode=DownloadOnly", File.ReadAllText(Path.Combine(dir, "Update Service", "config.ini")));
            Assert.Contains("Error publishing scheduled task", File.ReadAllText(Path.Combine(dir, "report.log")));
        }

        /// <summary>
        /// The scheduled task's silent check finds the critical update and toasts it; clicking the toast opens the
        /// window.
        /// </summary>
        [Fact]
        public void ScheduledCheckToastsAndTheClickedToastOpensTheWindow()
        {
            Task main = OnUiThread(() => Program.Main(new[] { "-checkForUpdates", "-task" }));
            ToastWindow toast = WaitFor(() => Application.OpenForms.OfType<ToastWindow>().FirstOrDefault());
            Assert.Contains("1 new updates are available (1 in all).", (string)toast.Invoke(new Func<object>(() => string.Join("|", toast.Controls.OfType<Label>().Select(l => l.Text)))));
            toast.Invoke(new Action(toast.ClickToast));
            Close(Listed(main, "fix"));
        }
    }
}
