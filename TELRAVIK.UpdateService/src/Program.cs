using System;
using System.Globalization;
using System.Windows.Forms;
using TELRAVIK.UpdateService.Common;
using TELRAVIK.UpdateService.Start;
using TELRAVIK.UpdateService.UpdateEngine;
using TELRAVIK.UpdateService.UpdatePresentation;

namespace TELRAVIK.UpdateService
{
    /// <summary>
    /// The start of the update service: composes the engine over this machine's settings, the presenters and
    /// the views, and lets the starter pick the mode from the command line.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The name of the mutex (and pipe) that keeps one primary instance.
        /// </summary>
        private const string SingleInstanceName = "TELRAVIKUpdateService";

        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            var progress = new ProgressReport();
            using (IUpdateEngine engine = CreateEngine(new UpdateView.ResourceUtils(), progress))
            using (engine.Logger)
            using (var singleInstance = new SingleInstance(SingleInstanceName, null, engine.Logger, engine.Report))
            {
                var line = new CommandLine { Report = engine.Report };
                line.Parse(args);
                if (line.IsLogging && !engine.Logger.IsLogOpen)
                {
                    engine.Logger.Open(line.LogFilePath);
                }

                if (!string.IsNullOrEmpty(line.Locale))
                {
                    try
                    {
                        LocaleUtils.SetUpdateServiceCulture(new CultureInfo(line.Locale));
                    }
                    catch (Exception ex)
                    {
                        engine.Report.LogError(ErrorCodes.SET_LOCALE_ERROR, "Program.Main", false, ex, string.Empty);
                    }
                }

                var checker = new BackgroundChecker(engine.Context, engine.Options);
                var presenter = new UpdateServicePresenter(engine, line, checker, singleInstance);
                progress.Presenter = presenter;
                var view = new UpdateServiceStarterView(presenter);
                view.Starter = new UpdateServiceStarterPresenter(engine, view, presenter, checker);
                view.StartUpdateService(line, singleInstance);
            }
        }

        /// <summary>
        /// Creates the context (logger, report, statistics, the config at Context.ConfigFile) and
        /// the engine over it. The resource utilities and the progress report come from the views.
        /// </summary>
        public static IUpdateEngine CreateEngine(IResourceUtils resourceUtils, IProgressReport progressReport)
        {
            var registry = new RegistryUtils();
            var context = new Context(registry) { Logger = new Logger() };
            var report = new Report(context);
            context.Statistics = new UpdateStats(report);
            context.Config = new AstIniFile(context.ConfigFile, report);
            return new UpdateEngine.UpdateEngine(
                context,
                new PluginManager(report),
                new SerialNumberManager(new SerialNumberApi(context), context),
                new NotifyManager(new NotifyApi(context), context),
                new UpdateServiceAccessMode(context.Logger, new NiLmClient(context.Logger, report, registry), registry),
                new RulesEngineManager(new RulesEngineApi(context)),
                new WebPipeline(context),
                new UpdateOptions(context),
                resourceUtils,
                new InstalledSoftwareInfo(),
                new PackageSource(context),
                new DeviceManager(context),
                progressReport);
        }
    }
}
