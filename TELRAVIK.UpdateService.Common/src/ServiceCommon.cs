using System;

namespace TELRAVIK.UpdateService.Common
{
   /// <summary>
   /// This file contains common data structures used by WebServiceClient API.
   /// </summary>
   [Flags]
   public enum WsPhoneHomeSessionOptions
   {
      /// <summary>
      /// Options combine with bitwise OR, and None means no bit set, so test members with a mask or
      /// HasFlag rather than equality.
      /// </summary>
      None = 0,
      /// <summary>
      /// Disable the PhoneHome service's data collection functionality.
      /// </summary>
      DisableReporting = 1,

      /// <summary>
      /// Indicate if the PhoneHome service should connect to the Update Service Server.At most the following
      /// operation happens(when internet assessment is appropriate) 
      /// 1. Query server for driver plugins
      /// 2. Query server for system specific update details
      /// 3. Query server for updated criteria rules, selection rule, ui descriptors
      /// If TRUE, server phone home requests are skipped.
      /// </summary>
      DoNotQueryServer = 2,

      /// <summary>
      /// Disable all UI interactions. Background execution only.
      /// </summary>
      Silent = 4,

      /// <summary>
      /// By default rules engine evaluates available updates as TELRAVIK Package Manager sees them. This option
      /// changes rules engine to ignore what TELRAVIK Package Manager thinks about available updates. Available updates
      /// will be evaluated as true.
      /// </summary>
      EvaluateAvailableUpdatesAsTrue = 0x000008,
      ResetNotification = 0x10,
   }

   /// <summary>
   /// With no explicit values, Equals is 0, so a default-initialized compare type means Equals.
   /// </summary>
   public enum WsCompareType
   {
      Equals,
      NotEquals,
      Contains,
      GreaterThan,
      GreaterThanOrEqual,
      LessThan,
      LessThanOrEqual,
      Equal = Equals,
      GreaterThanOrEqualTo = GreaterThanOrEqual,
   }

   /// <summary>
   /// And is 0, so an unset query type combines conditions with And.
   /// </summary>
   public enum WsContentQueryType
   {
      And,
      Or,
      Array = 2,
   }

   /// <summary>
   /// Its one option has the same value, 8, as in WsPhoneHomeSessionOptions, so a numeric cast
   /// between the two enums keeps that bit.
   /// </summary>
   [Flags]
   public enum WsRulesEngineOptions
   {
      None = 0,

      /// <summary>
      /// By default rules engine evaluates available updates as TELRAVIK Package Manager sees them. This option
      /// changes rules engine to ignore what TELRAVIK Package Manager thinks about available updates. Available updates
      /// will be evaluated as true.
      /// </summary>
      EvaluateAvailableUpdatesAsTrue = 0x00000008,
      EvaluateAvailableNotInstalled = 0x10,
      WOW64 = 0x20,
   }
}
