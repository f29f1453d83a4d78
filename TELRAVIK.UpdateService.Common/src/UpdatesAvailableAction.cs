namespace TELRAVIK.UpdateService.Common
{
   /// <summary>
   /// This file contains enumerations and structures that are used by PhoneHome API.
   /// </summary>
   public enum UpdatesAvailableAction
   {
      /// <summary>
      /// None is the zero value, so an unassigned action reads as None.
      /// </summary>
      None,
      Activated,
      Deferred,
      Dismissed,
      TimedOut,
      Failed,
      DisabledByUser,
      Close = Dismissed,
      DontRemind = 7,
      Error = Failed,
      Open = Activated,
      OpenUI = 8,
      Timeout = TimedOut,
   }
}
