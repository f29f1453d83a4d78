// Stand-in for the System API value types that 008 SystemApiHardwareProvider uses (see
// SysFramework.cs for the device host itself).
using System;
using System.Collections.Generic;

namespace NationalInstruments.Internal.SystemApi
{
    /// <summary>
    /// The attributes a device is described by.
    /// </summary>
    public enum AttributeTag
    {
        ItemURI = 1,
        IsProductNI,
        SimulatedVirtual,
        IsPresentStatus,
        FirmwareSupportUpdate,
        FirmwareRevision,
        HardwareRevision,
        ModelName,
        ModelNumber,
        ProvidesBusType,
        ConnectsToBusType,
    }

    /// <summary>
    /// How search criteria select items: MatchLimitedToSpecified matches the items whose values
    /// equal every given criterion, and returns only those properties (and ItemURI).
    /// </summary>
    public enum FilterMode
    {
        MatchLimitedToSpecified = 1,
    }

    /// <summary>
    /// A bus a device connects to or provides.
    /// </summary>
    public enum AttrBusType
    {
        None = 0,
        PCI,
        PCIe,
        PXI,
        PXIe,
        USB,
        Ethernet,
        Serial,
        GPIB,
    }

    /// <summary>
    /// The state of a firmware query or update on a device.
    /// </summary>
    public enum FirmwareStatus
    {
        ReadyToUpdate = 1,
        QueryInProgress,
        QueryCompleted,
        UpdateInProgress,
        UpdateSuccessful,
        UpdateFailed,
        AllUpdatesFailed,
        RebootRequired,
        RebootingToApplyUpdate,
        RebootingOnFailure,
    }

    /// <summary>
    /// A System API error with its HRESULT-style code.
    /// </summary>
    public class SysApiException : Exception
    {
        public SysApiException(string message, int errorCode)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; }
    }

    /// <summary>
    /// Attribute values of one item.
    /// </summary>
    public class PropertyBag
    {
        internal Dictionary<AttributeTag, object> Values { get; } = new Dictionary<AttributeTag, object>();

        public void SetProperty(AttributeTag tag, object value, bool overwrite)
        {
            if (overwrite || !Values.ContainsKey(tag))
            {
                Values[tag] = value;
            }
        }

        public object GetPropertyOrDefault(AttributeTag tag, object defaultValue)
        {
            return Values.TryGetValue(tag, out object value) ? value : defaultValue;
        }
    }
}
