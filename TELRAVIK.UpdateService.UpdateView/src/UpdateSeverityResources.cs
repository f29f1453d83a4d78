using TELRAVIK.UpdateService.Common;
using System.Drawing;

namespace TELRAVIK.UpdateService.UpdateView
{
   /// <summary>
   /// Utilities and resources for determining severity icons.
   /// </summary>
   public static class UpdateSeverityResources
   {
      /// <summary>
      /// Gets the appropriate icon for an update based on its severity
      /// </summary>
      /// <param name="update">The update</param>
      /// <returns>The image for the Urgent level or null otherwise</returns>
      public static Image GetSectionIconForUpdate(Update update)
      {
         // A missing update yields no icon instead of throwing.
         if (update == null)
         {
            return null;
         }
         // Only urgent updates get an icon; every other severity falls through to null, so callers
         // must treat null as "show no icon" rather than as an error.
         if (update.Severity.IsUrgent)
         {
            return Properties.Resources.Urgent;
         }
         return null;
      }
   }
}
