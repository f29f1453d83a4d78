using TELRAVIK.UpdateService.Common;
using TELRAVIK.UpdateService.UpdateEngine;

namespace TELRAVIK.UpdateService
{
    /// <summary>
    /// The start of the update service: composes the engine over this machine's settings.
    /// </summary>
    public static class Program
    {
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
