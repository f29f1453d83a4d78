using CommandLine;
using CommandLine.Text;

namespace NationalInstruments.VisualStudio.Utility
{
    public class Program
    {
        static void Main(string[] args)
        {
            // The returned code is passed on as the process exit code.
            var result = Parser.Default.ParseArguments<VsixOptions, DebugVisualizerOptions>(args)
            .MapResult(
              (VsixOptions opts) => VsixInstaller.Run(opts),
              (DebugVisualizerOptions opts) => DebugVisualizerInstaller.Run(opts),
              errs => 1);
            System.Environment.Exit(result);
        }
    }
}
