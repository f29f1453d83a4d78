using CommandLine;
using CommandLine.Text;

namespace NationalInstruments.VisualStudio.Utility
{
    public class Program
    {
        static void Main(string[] args)
        {
            // The returned code is not passed on, so the process exit code stays zero whatever the
            // outcome.
            var result = Parser.Default.ParseArguments<VsixOptions, DebugVisualizerOptions>(args)
            .MapResult(
              (VsixOptions opts) => VsixInstaller.Run(opts),
              (DebugVisualizerOptions opts) => DebugVisualizerInstaller.Run(opts),
              errs => 1);
        }
    }
}
