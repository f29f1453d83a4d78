using System.Collections.Generic;
using System.Linq;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// One dependency of an update (the dependent): any one of the antidependents satisfies it,
    /// as for the updates a rules-engine requirement bucket names.
    /// </summary>
    public class DependencyCluster
    {
        private readonly List<Update> antidependents = new List<Update>();

        public DependencyCluster(Update dependent)
        {
            Dependent = dependent;
        }

        public Update Dependent { get; private set; }

        public IEnumerable<Update> Antidependents => antidependents;

        /// <summary>
        /// The antidependent to use: the first one that can be downloaded, else the first one;
        /// null when there is none.
        /// </summary>
        public Update BestAntidependent { get; private set; }

        public void AddAntidependent(Update update)
        {
            if (update != null && !antidependents.Contains(update))
            {
                antidependents.Add(update);
                IdentifyBestAntidependent();
            }
        }

        public void AddAntidependents(IEnumerable<Update> updates)
        {
            foreach (var update in RefUtils.EmptyIfNull(updates))
            {
                AddAntidependent(update);
            }
        }

        public void ReplaceDependent(Update update)
        {
            Dependent = update;
        }

        public void ReplaceAntidependent(Update oldUpdate, Update newUpdate)
        {
            int index = antidependents.IndexOf(oldUpdate);
            if (index >= 0)
            {
                antidependents.RemoveAt(index);
                if (!antidependents.Contains(newUpdate))
                {
                    antidependents.Insert(index, newUpdate);
                }

                IdentifyBestAntidependent();
            }
        }

        public void IdentifyBestAntidependent()
        {
            BestAntidependent = antidependents.FirstOrDefault(u => u.CanBeDownloaded) ?? antidependents.FirstOrDefault();
        }
    }
}
