namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// POD class for ReportEntry.
    /// </summary>
    public class ReportEntry
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <param name="value">Value.</param>
        public ReportEntry(string name, string value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// Gets or sets Name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets Value.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Allows parameterless construction, as serializers require.
        /// </summary>
        private ReportEntry()
        {
        }
    }
}
