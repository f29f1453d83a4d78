using System.Collections.Generic;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// POD class to define a report group.
    /// </summary>
    public class ReportGroup
    {
        private List<ReportEntry> entries;
        private string name = string.Empty;

        /// <summary>
        /// Creates a new instance of the ReportGroup POD class.
        /// </summary>
        /// <param name="name">The name of the report group.</param>
        public ReportGroup(string name)
        {
            entries = new List<ReportEntry>();
            this.name = name;
        }

        /// <summary>
        /// Gets or sets Name.
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Gets Entries.
        /// </summary>
        public IEnumerable<ReportEntry> Entries
        {
            // Hands out the live list; a caller that casts back to List can change it.
            get { return entries; }
        }

        /// <summary>
        /// Adds a new entry to this report.
        /// </summary>
        /// <param name="entry">The entry to add to the report.</param>
        public void AddEntry(ReportEntry entry)
        {
            // Null and duplicate entries are accepted as-is.
            entries.Add(entry);
        }

        /// <summary>
        /// Adds a new entry to this report.
        /// </summary>
        /// <param name="entryName">Name of the key-value pair.</param>
        /// <param name="entryValue">Value of the key-value pair.</param>
        public void AddEntry(string entryName, string entryValue)
        {
            ReportEntry tmpEntry = new ReportEntry(entryName, entryValue);
            entries.Add(tmpEntry);
        }
    }
}
