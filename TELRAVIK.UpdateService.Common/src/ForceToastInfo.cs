using System;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Defines the text and version to use for a forced update check toast notification.
    /// </summary>
    public class ForceToastInfo
    {
        public string CustomDescription { get; }

        public AstVersion Version { get; }

        /// <summary>
        /// Defined separates real instances from None, so callers need not compare the version or
        /// description.
        /// </summary>
        public bool Defined { get; }

        public ForceToastInfo(string customDescription, AstVersion version)
        {
            CustomDescription = customDescription;
            Version = version;
            Defined = true;
        }

        /// <summary>
        /// Used only for None: an empty description and the minimum version.
        /// </summary>
        private ForceToastInfo()
        {
            CustomDescription = string.Empty;
            Version = AstVersion.MinValue;
            Defined = false;
        }

        public static ForceToastInfo None { get; } = new ForceToastInfo();
    }
}
