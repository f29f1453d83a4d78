namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// What the update service may do, from the licence manager, the registry and UAC
    /// (UpdateServiceAccessMode). Parsed by name from the registry value AccessMode. The other
    /// parts' names for the same modes share their values.
    /// </summary>
    public enum AccessMode
    {
        FullyEnabled,
        FullyDisabled,
        InformationalOnly,
        CriticalEnabled,
        UacDisabled,
        AccessDenied,
        AdminAvailable,
        AdminThroughAst,
        AdminThroughUac,
        AutomationNotify,
        AutomationQuery,
        AutomationSettings,
        Denied,
        DisplayListOnly,
        InsufficientAccess,
        LimitedUser,
        MD5NotAllowed,
        NoAccess,
        ReadOnly,
        RequiresElevation,
        RetrieveOnly,
        Admin = FullyEnabled,
        CriticalOnly = CriticalEnabled,
        Disabled = FullyDisabled,
        FullAccess = FullyEnabled,
        UacPrivilegesNotInstalled = UacDisabled,
    }
}
