using TELRAVIK.UpdateService.Common;

namespace TELRAVIK.UpdateService.Common
{
   /// <summary>
   /// Success is value 0 here and in WsSingleActivationResult, so an unassigned result reads as
   /// success.
   /// </summary>
   public enum WsMultipleActivationResult
   {
      WsMultipleActivationSuccess,
      WsMultipleActivationFailures,
      WsMultipleActivationFailureNetwork,
      WsMultipleActivationFailureAborted,
      WsMultipleActivationFailureDllLoad
   }

   public enum WsSingleActivationResult
   {
      WsSingleActivationSuccess,
      WsSingleActivationFailure,
      WsSingleActivationLicenseFileNotPresent,
   }
}
