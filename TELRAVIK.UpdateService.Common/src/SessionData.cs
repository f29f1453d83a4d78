using System;
using System.Collections.Generic;
using System.Linq;

namespace TELRAVIK.UpdateService.Common
{
	/// <summary>
	/// This class saves user selections made in the applicaiton's MVP flow to the registry. Since we used to
    /// keep persistent data in this class, I am preserving it as static, but also adding the IUpdateConfig
    /// parameter to enable clients to specify where this registry data should live.
	/// </summary>
	public static class SessionData
	{
        /// <summary>
        /// Null until a non-empty value has been loaded; callers must allow for that.
        /// </summary>
        static SortedSet<string> selectedupdates;

        public static bool RemoveIdFromSelectedUpdates(string id)
        {
            if (selectedupdates == null)
            {
                return false;
            }

            return selectedupdates.Remove(id);
        }

		/// <summary>
		/// Loads values from a previous session, all retained in this static class.
		/// </summary>
		/// <param name="config">IUpdateConfig interface</param>
		public static void LoadSelectedUpdates(IUpdateConfig config)
		{
			if (config == null)
			{
				return;
			}

            // The stored value is read before it is removed, so the selections live only until the
            // next load.
            string userchoice = config.GetString("Startup", "SelectedUpdates", string.Empty, false);
            // Clearing happens even when nothing was stored, and the earlier in-memory set is kept
            // when the stored value is empty.
            ClearSelectedUpdates(config);

            if (!string.IsNullOrEmpty(userchoice))
            {
                // A SortedSet drops duplicates and empty pieces. Example: "b||a|b" gives {a, b}.
                selectedupdates = new SortedSet<string>(userchoice.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries));
            }
		}

		/// <summary>
		/// Saves the current user's selections to the registry.
		/// </summary>
		/// <param name="config">IUpdateConfig interface</param>
        /// <param name="selectedUpdates">user selections that must be saved for the next subsequent session</param>
		public static void SetSelectedUpdates(IUpdateConfig config, IEnumerable<string> selectedUpdates)
		{
			if (config == null)
			{
				return;
			}

            // Ids that themselves contain '|' would be split apart on the next load; a null
            // sequence makes String.Join throw.
            config.SetObject("Startup", "SelectedUpdates", String.Join("|", selectedUpdates));
		}

		/// <summary>
		/// Clears the update selections from the registry, if they exist.
		/// </summary>
		/// <param name="config">IUpdateConfig interface</param>
		public static void ClearSelectedUpdates(IUpdateConfig config)
		{
			if (config == null)
			{
				return;
			}

            config.RemoveObject("Startup", "SelectedUpdates");
		}
	}
}
