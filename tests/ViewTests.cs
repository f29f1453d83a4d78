/*
 * Drives the update window end to end on one shared STA thread that pumps messages. Each test
 * posts its work to that thread through RunWindow. RunWindow builds a presenter over proxy doubles
 * that answer five catalog updates, shows the window, awaits the check, and then hands window and
 * presenter to the test's assertions. The doubles are RealProxy transparent proxies that share one
 * dictionary keyed by "Interface.Member", so a setter on one feeds later getters on any of them.
 * Field and Grid reach private controls by reflection, and Outline flattens the visible grid into
 * indented text for comparison.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using DevExpress.XtraGrid.Views.Grid;
using TELRAVIK.UpdateService.Common;
using TELRAVIK.UpdateService.Plugins.Base;
using TELRAVIK.UpdateService.UpdatePresentation;
using TELRAVIK.UpdateService.UpdateView;
using TELRAVIK.UpdateService.UpdateView.ListOfUpdatesViews.GridControl;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The update program's main window (004) on its presenters (003): a check shows its updates in the list,
    /// grouped and pre-selected, the selection commands, the description panel and the export. The engine is a
    /// double that answers the updates of a catalog parsed by the common library.
    /// </summary>
    public class ViewTests : IDisposable, IClassFixture<ViewTests.UiThread>
    {
        /// <summary>
        /// xUnit creates a new class instance for every test, so each test gets its own folder for
        /// config.ini and exported files.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "views-" + Guid.NewGuid().ToString("N"));
        private readonly UiThread ui;

        /// <summary>
        /// xUnit injects the single UiThread instance shared by every test of the class through
        /// IClassFixture.
        /// </summary>
        public ViewTests(UiThread ui)
        {
            this.ui = ui;
            Directory.CreateDirectory(dir);
        }

        /// <summary>
        /// One STA thread with a message loop for every window of these tests (Mono's WinForms keeps to one UI thread),
        /// ended after the last test.
        /// </summary>
        public sealed class UiThread : IDisposable
        {
            private readonly Thread thread;
            private volatile bool stopping;

            public UiThread()
            {
                // The constructor blocks on this event until Marshal exists, so no caller can see
                // it null.
                var ready = new ManualResetEventSlim();
                thread = new Thread(() =>
                {
                    // The control is created on the loop thread, so its handle belongs to that
                    // thread and BeginInvoke on it runs delegates there.
                    Marshal = new Control();
                    Marshal.CreateControl();
                    ready.Set();
                    // Mono's loop also ends when the window of a test closes: start it again for the next one.
                    while (!stopping)
                    {
                        Application.Run();
                    }
                    Marshal.Dispose();
                });
                // The apartment state must be set before Start; WinForms expects STA for dialogs
                // such as the export's save dialog.
                thread.SetApartmentState(ApartmentState.STA);
                // As a background thread, a loop that never ends cannot keep the test process
                // alive.
                thread.IsBackground = true;
                thread.Start();
                ready.Wait();
            }

            public Control Marshal { get; private set; }

            public void Dispose()
            {
                // The flag is set before ExitThread is posted, so the while loop does not start
                // Application.Run again.
                stopping = true;
                Marshal.BeginInvoke(new Action(Application.ExitThread));
                // The join is bounded; because the thread is a background thread, the process can
                // still exit if the loop hangs.
                thread.Join(TimeSpan.FromSeconds(10));
            }
        }

        public void Dispose()
        {
            // The recursive delete also removes config.ini and any exported list in the folder.
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Answers each interface member from preset values (by "Interface.Member"), values set earlier, or an empty
        /// value; interfaces are answered with another double.
        /// </summary>
        private class Double : RealProxy
        {
            private readonly Dictionary<string, object> values;

            private Double(Type type, Dictionary<string, object> values)
                : base(type)
            {
                this.values = values;
            }

            /// <summary>
            /// Every call made on the returned transparent proxy arrives at Invoke below.
            /// </summary>
            public static T Of<T>(Dictionary<string, object> values) => (T)new Double(typeof(T), values).GetTransparentProxy();

            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                var method = (MethodInfo)call.MethodBase;
                // Property accessors lose their "get_" or "set_" prefix, so a property's getter
                // and setter share a key: get_Updates on IUpdateEngine becomes
                // "IUpdateEngine.Updates". Members inherited from a base interface are keyed by
                // that base's name.
                bool accessor = method.Name.StartsWith("get_") || method.Name.StartsWith("set_");
                string key = method.DeclaringType.Name + "." + (accessor ? method.Name.Substring(4) : method.Name);
                // One dictionary is shared by every double of a test, and calls can come from any
                // thread, so all reads and writes happen under this lock.
                lock (values)
                {
                    if (method.Name.StartsWith("set_"))
                    {
                        // The stored argument is what any later getter of the same key returns,
                        // including on other doubles over this dictionary.
                        values[key] = call.Args[0];
                    }
                    else if (!values.TryGetValue(key, out object result))
                    {
                        // An unknown member gets a default: null for void, a new double over the
                        // same dictionary for an interface that is not enumerable, and a default
                        // instance for a value type. Anything else, including strings, arrays and
                        // enumerable interfaces, gets null.
                        Type type = method.ReturnType;
                        result = type == typeof(void) ? null
                            : type.IsInterface && !typeof(IEnumerable).IsAssignableFrom(type) ? new Double(type, values).GetTransparentProxy()
                            : type.IsValueType ? Activator.CreateInstance(type) : null;
                        // Caching the default means repeated calls return the same nested double
                        // instead of a new one each time.
                        values[key] = result;
                    }
                    // Arguments go back unchanged, so out and ref parameters keep whatever the
                    // caller passed.
                    return new ReturnMessage(values.TryGetValue(key, out object value) ? value : null, call.Args, call.ArgCount, call.LogicalCallContext, call);
                }
            }
        }

        /// <summary>
        /// An update parsed from inline catalog XML, where the id doubles as product name. The
        /// download size of 2621440 bytes is 2.5 MiB, which the first test expects shown as 3 MB
        /// for one selected update.
        /// </summary>
        private class CatalogUpdate : BasePipelineUpdate
        {
            public CatalogUpdate(IContext context, string severity, string id, string softwareType)
                : base(context, null, null)
            {
                ParseXml(XmlReader.Create(new StringReader(
                    $"<update><productName>{id}</productName><ID>{id}</ID><displayVersion>1.0</displayVersion><severity>{severity}</severity>" +
                    $"<critical>false</critical><softwareType code=\"{softwareType}\"/><requiresSSP>false</requiresSSP>" +
                    $"<description>What {id} brings.</description><downloadSize>2621440</downloadSize><plugin/></update>")));
            }

            /// <summary>
            /// The plugin element is not read; the reader is closed instead.
            /// </summary>
            protected override void ParsePluginXml(XmlReader node)
            {
                node.Close();
            }
        }

        /// <summary>
        /// The field is looked up only among non-public instance fields of the owner's runtime
        /// type; if the name is absent, GetField returns null and GetValue throws a
        /// NullReferenceException.
        /// </summary>
        internal static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Opens the main window on the UI thread, checks for updates through the presenter and runs the job on the
        /// window with the list shown.
        /// </summary>
        private void RunWindow(Action<UpdateServiceWindow, UpdateServicePresenter> job)
        {
            Exception failure = null;
            var done = new ManualResetEventSlim();
            // The async lambda runs as an Action, so BeginInvoke returns at its first await. The
            // failure and done variables carry the result back to the test thread.
            ui.Marshal.BeginInvoke(new Action(async () =>
            {
                // The config file lives in the test's own temp folder, so settings written by the
                // presenter do not leak between tests.
                var context = new Context(null) { Logger = new Logger(), Config = new AstIniFile(Path.Combine(dir, "config.ini"), null) };
                var values = new Dictionary<string, object>
                {
                    ["IUpdateEngine.Context"] = context,
                    ["IUpdateEngine.Updates"] = new Update[]
                    {
                        new CatalogUpdate(context, "upgrade", "Toolkit Two", "addon"),
                        new CatalogUpdate(context, "critical", "Driver Fix", "hardwareDriver"),
                        new CatalogUpdate(context, "patch", "Module Patch", "module"),
                        new CatalogUpdate(context, "urgent", "Driver Urgent", "hardwareDriver"),
                        new CatalogUpdate(context, "critical", "Runtime Fix", "runtime"),
                    },
                    ["IUpdateServiceAccessMode.AccessMode"] = AccessMode.Admin,
                    ["IUpdateServiceAccessMode.IsEnabled"] = true,
                    ["IUpdateOptions.DownloadMode"] = OptionsDownloadMode.DownloadAndInstall,
                    ["IUpdateEngine.LastSuccessfulCheckType"] = OptionsUpdateSearchType.Critical,
                };
                // The engine and the background checker doubles share one dictionary, so any value
                // set through either is seen by both.
                var presenter = new UpdateServicePresenter(Double.Of<IUpdateEngine>(values), new TELRAVIK.UpdateService.UpdatePresentation.CommandLine(), Double.Of<IBackgroundChecker>(values), null);
                var form = new Form { Width = 800, Height = 600 };
                try
                {
                    var window = new UpdateServiceWindow(presenter) { Dock = DockStyle.Fill };
                    form.Controls.Add(window);
                    form.Show();
                    // The continuation resumes on the UI thread through the WinForms
                    // synchronization context, so the job can touch controls directly.
                    await presenter.CheckForUpdates(CancellationToken.None);
                    job(window, presenter);
                }
                catch (Exception ex)
                {
                    failure = ex;
                }
                // The form is closed whether the job passed or threw, so every test leaves no
                // window open.
                form.Close();
                done.Set();
            }));
            // The wait is bounded at 60 seconds, so a window that never finishes fails the test
            // instead of hanging the run.
            Assert.True(done.Wait(TimeSpan.FromSeconds(60)), "the window did not close");
            if (failure != null)
            {
                // Rethrowing a new exception keeps the UI-thread stack trace as the inner
                // exception.
                throw new Exception(failure.Message, failure);
            }
        }

        internal static GridView Grid(UpdateServiceWindow window)
        {
            // The path runs from the window's grid page to its grid control and then to that
            // control's DevExpress GridView.
            return Field<GridView>(Field<UsXtraGridView>(Field<UsXtraGridPage>(window, "usXtraGridPage"), "usXtraGridView1"), "gridView");
        }

        /// <summary>
        /// The list as shown: group rows indented by level, update rows with their check box.
        /// </summary>
        private static string Outline(GridView grid)
        {
            var lines = new List<string>();
            // RowCount counts visible rows, group rows included. GetVisibleRowHandle maps a
            // position to a handle, and group rows have negative handles, so they return no
            // DisplayUpdate.
            for (int index = 0; index < grid.RowCount; index++)
            {
                int handle = grid.GetVisibleRowHandle(index);
                var row = grid.GetRow(handle) as DisplayUpdate;
                // Each row is indented by one space per level. Group rows show their display text,
                // placeholder rows show only their title, and other rows show [x] or [ ] before
                // the title.
                lines.Add(new string(' ', grid.GetRowLevel(handle)) + (grid.IsGroupRow(handle) ? grid.GetGroupRowDisplayText(handle)
                    : (row.IsPlaceholder ? "" : row.Checked ? "[x] " : "[ ] ") + row.DisplayTitle));
            }
            return string.Join("\n", lines);
        }

        [Fact]
        public void CheckShowsTheUpdatesGroupedBySeverityAndKindWithUrgentOnesSelected()
        {
            RunWindow((window, presenter) =>
            {
                // The list is grouped by severity and then by kind. Critical and urgent updates
                // land together under Critical Updates (3), and only the urgent driver starts
                // checked.
                Assert.Equal(
                    "Critical Updates (3)\n Drivers\n  [ ] Driver Fix 1.0\n  [x] Driver Urgent 1.0\n Run-Time Engines\n  [ ] Runtime Fix 1.0\n" +
                    "Patches (1)\n Modules\n  [ ] Module Patch 1.0\n" +
                    "Other Updates (1)\n Toolkits\n  [ ] Toolkit Two 1.0\nOther Updates",
                    Outline(Grid(window)));
                // The expected text uses \r\n and is converted, so the comparison holds on
                // platforms with either newline.
                Assert.Equal("1 item selected, 3 MB\r\nA restart may be required.".Replace("\r\n", Environment.NewLine),
                    Field<Control>(window, "selectedItemStatusLabel").Text);
            });
        }

        [Fact]
        public void SelectNoneAndSelectAllCriticalChangeTheChecks()
        {
            RunWindow((window, presenter) =>
            {
                presenter.SelectNonePressed();
                Assert.DoesNotContain("[x]", Outline(Grid(window)));
                Assert.Equal("No items selected", Field<Control>(window, "selectedItemStatusLabel").Text);

                presenter.SelectAllCriticalPressed();
                string outline = Outline(Grid(window));
                Assert.Contains("[x] Driver Fix", outline);
                Assert.Contains("[x] Driver Urgent", outline);
                Assert.Contains("[x] Runtime Fix", outline);
                Assert.Contains("[ ] Module Patch", outline);
                Assert.Contains("[ ] Toolkit Two", outline);

                // With the groups collapsed, fewer rows show than the grid holds: select none still clears them all.
                GridView grid = Grid(window);
                // Data row handles run from 0 to DataRowCount - 1 whatever the grouping, so this
                // searches every update, not only the visible rows.
                int toolkit = Enumerable.Range(0, grid.DataRowCount).First(handle => ((DisplayUpdate)grid.GetRow(handle)).DisplayTitle.StartsWith("Toolkit Two"));
                // Setting the Checked cell goes through the grid, as a click on the check box
                // would.
                grid.SetRowCellValue(toolkit, grid.Columns.First(column => column.FieldName == "Checked"), true);
                // CollapseGroupRow is not public, so it is reached by reflection.
                MethodInfo collapse = typeof(GridView).GetMethod("CollapseGroupRow", BindingFlags.NonPublic | BindingFlags.Instance);
                // Walking from the bottom up means collapsing a group cannot shift the positions
                // of rows not yet visited.
                for (int index = grid.RowCount - 1; index >= 0; index--)
                {
                    collapse.Invoke(grid, new object[] { grid.GetVisibleRowHandle(index) });
                }
                // Toolkit Two is checked but hidden, so a label reading "No items selected" shows
                // that hidden rows were cleared too.
                presenter.SelectNonePressed();
                Assert.Equal("No items selected", Field<Control>(window, "selectedItemStatusLabel").Text);
            });
        }

        [Fact]
        public void DescriptionPanelShowsTheFocusedUpdate()
        {
            RunWindow((window, presenter) =>
            {
                var grid = Grid(window);
                var description = Field<UsXtraUpdateDescription>(Field<UsXtraGridPage>(window, "usXtraGridPage"), "usXtraUpdateDescription1");
                // The handle comes from visible rows, so it is the one a user could focus,
                // skipping group rows.
                int handle = Enumerable.Range(0, grid.RowCount).Select(grid.GetVisibleRowHandle)
                    .First(h => grid.IsDataRow(h) && ((DisplayUpdate)grid.GetRow(h)).DisplayTitle == "Module Patch 1.0");
                grid.FocusedRowHandle = handle;
                Assert.Equal("Module Patch 1.0", Field<Control>(description, "titleLabelControl").Text);
                Assert.Equal("What Module Patch brings.", Field<Control>(description, "descriptionLabelControl").Text);

                // The first visible row is the top-level Critical Updates group, and the panel
                // shows the group's name without its count.
                grid.FocusedRowHandle = Enumerable.Range(0, grid.RowCount).Select(grid.GetVisibleRowHandle).First(grid.IsGroupRow);
                Assert.Equal("Critical Updates", Field<Control>(description, "titleLabelControl").Text);
            });
        }

        /// <summary>
        /// Edit > Export list asks for the file and writes what the list shows with the writer its file type picks.
        /// </summary>
        [Theory]
        [InlineData("list.txt", "Driver Urgent 1.0")]
        [InlineData("list.pdf", "%PDF")]
        public void ExportWritesTheShownListToTheChosenFile(string name, string expected)
        {
            // The path is built outside RunWindow because the file is read only after the window
            // has closed.
            string path = Path.Combine(dir, name);
            RunWindow((window, presenter) =>
            {
                // The user names the file in the dialog and presses Save (a press before the dialog's loop runs is lost).
                Field<SaveFileDialog>(Field<UsXtraGridPage>(window, "usXtraGridPage"), "saveFileDialog1").FileName = path;
                // A pool thread clicks the modal dialog's accept button every 200 ms, for up to
                // 300 tries (60 seconds), until the file exists.
                ThreadPool.QueueUserWorkItem(state =>
                {
                    for (int i = 0; i < 300 && !File.Exists(path); i++)
                    {
                        try
                        {
                            Form dialog = Application.OpenForms.OfType<Form>().FirstOrDefault(f => f.Modal);
                            // Invoke moves the click onto the thread that owns the dialog.
                            dialog?.Invoke(new Action(() => ((Button)dialog.AcceptButton).PerformClick()));
                        }
                        catch (InvalidOperationException)
                        {
                            // The dialog closed meanwhile.
                        }

                        Thread.Sleep(200);
                    }
                });
                // The call blocks in the save dialog's modal loop on the UI thread until the pool
                // thread's click is accepted.
                presenter.SaveUpdatesPressed();
            });
            string text = File.ReadAllText(path);
            // The text export contains the update titles. The PDF export begins with the standard
            // %PDF header.
            Assert.Contains(expected, text);
        }
    }
}
