namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Install Statistics POD class.
    /// </summary>
    public class InstallStatistics
    {
        /// <summary>
        /// Plain holder with no validation; the name may be null.
        /// </summary>
        private string name;
        private bool success;
        private int returnCode;

        /// <summary>
        /// Initializes a new instance of the <see cref="InstallStatistics"/> class.
        /// </summary>
        /// <param name="name">The name of the product.</param>
        /// <param name="success">The install phase result.</param>
        /// <param name="returnCode">Wrapper exit code.</param>
        public InstallStatistics(string name, bool success, int returnCode)
        {
            this.name = name;
            this.success = success;
            this.returnCode = returnCode;
        }

        /// <summary>
        /// Gets or sets the name of the product.
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the installation was a success.
        /// </summary>
        public bool Success
        {
            get { return success; }
            set { success = value; }
        }

        /// <summary>
        /// Gets or sets the wrapper exit code.
        /// </summary>
        public int ReturnCode
        {
            get { return returnCode; }
            set { returnCode = value; }
        }
    }
}
