using System.Collections.Generic;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// A helper class that manages obtained updates
    /// </summary>
    public class UpdateManager
    {
        /// <summary>
        /// Committed and working sets are both keyed by Update.Id, so each set holds at most one
        /// update per id.
        /// </summary>
        private Dictionary<string, Update> committedUpdates;
        private Dictionary<string, Update> workingUpdates;

        /// <summary>
        /// Constructs a new instance of the <c>UpdateManager</c> class
        /// </summary>
        public UpdateManager()
        {
            committedUpdates = new Dictionary<string, Update>();
            workingUpdates = new Dictionary<string, Update>();
        }

        /// <summary>
        /// Returns the collection of committed updates
        /// </summary>
        public ICollection<Update> CommittedUpdates
        {
            get
            {
                // Returns the live dictionary value view, not a copy; it reflects later adds and
                // clears and must not be enumerated while the manager is modified.
                return committedUpdates.Values;
            }
        }

        /// <summary>
        /// Gets a committed update for the given update id if it exists
        /// </summary>
        /// <param name="updateId">The id of the update to fetch</param>
        /// <returns>The requested update if it exists, else <c>null</c></returns>
        public Update GetCommittedUpdate(string updateId)
        {
            // A null updateId makes ContainsKey throw ArgumentNullException rather than return
            // null.
            if (!committedUpdates.ContainsKey(updateId))
            {
                return null;
            }

            return committedUpdates[updateId];
        }

        /// <summary>
        /// Adds the given update to the collection of committed updates
        /// </summary>
        /// <param name="update">The <see cref="Update"/>the commit</param>
        public void AddCommittedUpdate(Update update)
        {
            if (update != null)
            {
                // Dictionary.Add throws ArgumentException when an update with the same Id is
                // already committed; a null update is ignored silently.
                committedUpdates.Add(update.Id, update);
            }
        }

        /// <summary>
        /// Clears the collection of committed updates
        /// </summary>
        public void ClearCommittedUpdates()
        {
            committedUpdates.Clear();
        }

        /// <summary>
        /// Applies the ForCommittedUpdateAction to committed update with the given update id if it is in the committed update collection.
        /// </summary>
        /// <param name="updateId">The full update id for the committed update that the action should be applied to</param>
        /// <param name="doAction">The ForCommittedUpdateAction to apply toeh committed update</param>
        public void ForCommittedUpdate(string updateId, ForCommittedUpdateAction doAction)
        {
            Update update;

            // Nothing happens when the delegate is null or the id is not committed.
            if (doAction != null && committedUpdates.TryGetValue(updateId, out update))
            {
                doAction(update);
            }
        }

        /// <summary>
        /// Returns the collection of working updates
        /// </summary>
        public ICollection<Update> WorkingUpdates
        {
            get
            {
                return workingUpdates.Values;
            }
        }

        /// <summary>
        /// Adds the given update to the collection of working updates
        /// </summary>
        /// <param name="update">The <see cref="Update"/> to add</param>
        public void AddWorkingUpdate(Update update)
        {
            if (update != null)
            {
                // Adding a second update with an Id already in the working set throws
                // ArgumentException.
                workingUpdates.Add(update.Id, update);
            }
        }

        /// <summary>
        /// Removes the given update from the collection of working updates, and optionally removes any of the update's chained updates and adds them to the provided collection
        /// </summary>
        /// <param name="update">The <see cref="Update"/> to remove</param>
        /// <param name="chainedUpdatesRemoved">An optional collection to which chained updates that were removed will be added</param>
        public void RemoveWorkingUpdate(Update update, ICollection<Update> chainedUpdatesRemoved = null)
        {
            if (update != null)
            {
                // Chained updates are detached only when a collection is supplied to receive them;
                // without one they stay attached to the update.
                if (chainedUpdatesRemoved != null)
                    update.RemoveAllChainedUpdates(chainedUpdatesRemoved);

                // Removing an id that is not in the working set is a no-op.
                workingUpdates.Remove(update.Id);
            }
        }

        /// <summary>
        /// Removes the given updates from the collection of working updates, and optionally removes any of updates' chained updates and adds them to the provided collection
        /// </summary>
        /// <param name="updatesToRemove">A collection of <see cref="Update"/>s to remove</param>
        /// <param name="chainedUpdatesRemoved">An optional collection to which chained updates that were removed will be added</param>
        public void RemoveWorkingUpdates(IEnumerable<Update> updatesToRemove, ICollection<Update> chainedUpdatesRemoved = null)
        {
            if (updatesToRemove != null)
            {
                foreach (Update update in updatesToRemove)
                {
                    RemoveWorkingUpdate(update, chainedUpdatesRemoved);
                }
            }
        }

        /// <summary>
        /// Clears the collection of working updates
        /// </summary>
        public void ClearWorkingUpdates()
        {
            workingUpdates.Clear();
        }

        /// <summary>
        /// Clears the current committed updates and replaces them with the current working updates list, clearing it in the process
        /// </summary>
        public void CommitWorkingUpdates()
        {
            // Committed updates are cleared before copying, so after a commit the committed set
            // holds exactly the former working set, and an empty working set leaves it empty.
            ClearCommittedUpdates();

            // Enumerates the working view while only the committed dictionary changes, which is
            // why the working set is cleared after the loop and not inside it.
            foreach (Update update in this.WorkingUpdates)
            {
                AddCommittedUpdate(update);
            }

            ClearWorkingUpdates();
        }

        /// <summary>
        /// A delegate function that performs an action for a given update.
        /// </summary>
        /// <param name="update">The <see cref="Update"/> to which the action should be applied.</param>
        public delegate void ForCommittedUpdateAction(Update update);
    }
}
