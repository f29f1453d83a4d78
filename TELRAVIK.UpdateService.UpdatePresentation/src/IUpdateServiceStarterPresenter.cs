/*
 * Declares the presenter that starts the update service from a parsed command line and a
 * SingleInstance.
 */
namespace TELRAVIK.UpdateService.UpdatePresentation
{
    public interface IUpdateServiceStarterPresenter
    {
        IUpdateServiceStarterView View { get; set; }
        void StartUpdateService(ICommandLine line, Common.SingleInstance singleInstance);
    }
}
