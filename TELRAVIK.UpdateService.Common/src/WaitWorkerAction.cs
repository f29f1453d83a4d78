/*
 * Two worker wait actions: Pausing takes 0 and WaitForWorkers takes 1.
 */
namespace TELRAVIK.UpdateService.Common
{
   public enum WaitWorkerAction
   {
      Pausing,
      WaitForWorkers = 1,
   }
}
