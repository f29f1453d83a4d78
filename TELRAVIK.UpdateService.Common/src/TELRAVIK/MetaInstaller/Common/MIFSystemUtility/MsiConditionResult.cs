namespace TELRAVIK.MetaInstaller.Common.MIFSystemUtility
{
    /// <summary>
    /// MsiConditionResult represents the return values from MsiEvaluateConidition.
    /// </summary>
    public enum MsiConditionResult
    {
        /// <summary>
        /// The condition evaluated to false.
        /// </summary>
        False = 0,

        /// <summary>
        /// The condition evaluated to true.
        /// </summary>
        True = 1,

        /// <summary>
        /// The condition evaluated to neither true nor false.
        /// </summary>
        None = 2,

        /// <summary>
        /// The condition evaluated to an error condition (typically illegal conditional).
        /// </summary>
        Error = 3
    }
}
