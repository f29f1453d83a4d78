/*
 * Result codes for single and multiple activation attempts; in the multiple set, Error is 5 and
 * Success is 6, apart from the prefixed success value 0.
 */
using TELRAVIK.UpdateService.Common;

namespace TELRAVIK.UpdateService.Common
{
   public enum WsMultipleActivationResult
   {
      WsMultipleActivationSuccess,
      WsMultipleActivationFailures,
      WsMultipleActivationFailureNetwork,
      WsMultipleActivationFailureAborted,
      WsMultipleActivationFailureDllLoad,
      Error = 5,
      Success = 6,
   }

   public enum WsSingleActivationResult
   {
      WsSingleActivationSuccess,
      WsSingleActivationFailure,
      WsSingleActivationLicenseFileNotPresent,
      NotAttempted = 3,
   }
}
