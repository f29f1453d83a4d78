/*
 * Constructing a TdmsLicenser validates a license through the attribute's provider; TdmsFile's
 * constructor does this before checking its path.
 */
using System.ComponentModel;
using NationalInstruments.Tdms.Internal;

namespace NationalInstruments.Tdms
{
    [LicenseProviderAttribute(typeof (TdmsLicenseProvider))]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class TdmsLicenser
    {
        public TdmsLicenser()
        {
            // Validate throws when no valid license is granted; otherwise the returned license is
            // disposed at once.
            LicenseManager.Validate(typeof (TdmsLicenser), this).Dispose();
        }
    }
}
