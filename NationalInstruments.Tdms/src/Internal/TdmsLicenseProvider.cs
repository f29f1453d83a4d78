namespace NationalInstruments.Tdms.Internal
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// The licence provider of TdmsLicenser. This machine holds no TDMS licence and there is no
    /// licence server to ask, so no licence is granted and LicenseManager.Validate throws
    /// LicenseException.
    /// </summary>
    internal sealed class TdmsLicenseProvider : LicenseProvider
    {
        public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
        {
            return null;
        }
    }
}
