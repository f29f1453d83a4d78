using TELRAVIK.UpdateService.Common;

namespace TELRAVIK.UpdateService.UpdatePresentation
{
    /// <summary>
    /// Rules for preselecting, hiding, sorting and grouping updates by severity.
    /// </summary>
    public static class UpdateSeverityBehavior
    {
        /// <summary>
        /// Determines if a given update should be checked by default based on its severity and the current access mode.
        /// If the engine parameter is null, we always will check all urgent updates; we only want to consider whether to display urgent updates
        /// as checked after we have done checks based on access mode, user privileges, roll-up to keep to a smaller set of updates at the start.
        /// </summary>
        public static bool CheckedByDefault(Update update, IUpdateEngine engine)
        {
            // Only urgent updates can be checked by default. Every other severity, critical
            // included, returns false.
            if (update != null && update.Severity == UpdateSeverity.Urgent)
            {
                // null engine always checks urgents
                if (engine == null)
                {
                    return true;
                }
                else
                {
                    // Urgents are not implicitly selected if there are any pending urgents or there are any critical implicit selections that failed. Critical selections that were attempted but 
                    // failed (due to required updates) should no longer be prompted for.
                    if (engine.HasIncompleteUpdates())
                    {
                        // Pending incomplete updates keep urgents unchecked, so failed selections
                        // are not offered again.
                        return false;
                    }

                    // Only these four admin modes preselect an urgent update. Any other mode
                    // leaves it unchecked.
                    var accessMode = engine.AccessMode.AccessMode;
                    return (accessMode == AccessMode.Admin 
                        || accessMode == AccessMode.AdminThroughAst
                        || accessMode == AccessMode.AdminThroughUac
                        || accessMode == AccessMode.AdminAvailable) ? true : false;
                }
            }
            
            return false;
        }

        /// <summary>
        /// Urgent updates cannot be hidden.
        /// </summary>
        public static bool CanHide(Update update) => update == null || update.Severity != UpdateSeverity.Urgent;

        /// <summary>
        ///  update ranking for sorting of list of updates in grouped view:
        ///     Critical, Urgent = 1, Patch = 2, Upgrade = 3, ServicePack = 4, Unknown/NA/null = 5
        /// </summary>
        public static int GetSeverityRank(Update update)
        {
            // A lower rank sorts first. For example, a patch (2) sorts before a service pack (4).
            const int criticalOrUrgent = 1, patch = 2, upgrade = 3, sp = 4, other = 5;

            if (update == null)
            {
                return other; // return others for null cases
            }
            else if (update.Severity == UpdateSeverity.Urgent || update.Severity == UpdateSeverity.Critical)
            {
                return criticalOrUrgent;
            }
            else if (update.Severity == UpdateSeverity.Patch)
            {
                return patch;
            }
            else if (update.Severity == UpdateSeverity.Upgrade)
            {
                return upgrade;
            }
            else if (update.Severity == UpdateSeverity.ServicePack)
            {
                return sp;
            }

            return other; // return others for NA cases
        }

        public static bool IsCritical(Update update)
        {
            // A null update counts as not critical.
            return (null == update)? false : update.Severity.IsCritical;
        }
        
        /// <summary>
        /// Urgents are critical updates so they are grouped as Critical.
        /// </summary>
        public static UpdateSeverity GetSeverityForGrouping(UpdateSeverity severity)
        {
            // A null severity and non-urgent severities are returned unchanged.
            return (null != severity && severity.IsUrgent) ? UpdateSeverity.Critical : severity;
        }

    }
}
