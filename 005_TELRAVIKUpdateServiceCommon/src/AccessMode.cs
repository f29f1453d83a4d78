namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// What the update service may do, from the licence manager, the registry and UAC
    /// (UpdateServiceAccessMode). Parsed by name from the registry value AccessMode.
    /// </summary>
    public enum AccessMode
    {
        FullyEnabled,
        FullyDisabled,
        InformationalOnly,
        CriticalEnabled,
        UacDisabled,
        AccessDenied,
        Admin,
        AdminAvailable,
        AdminThroughAst,
        AdminThroughUac,
        AutomationNotify,
        AutomationQuery,
        AutomationSettings,
        CriticalOnly,
        Denied,
        Disabled,
        DisplayListOnly,
        FullAccess,
        InsufficientAccess,
        LimitedUser,
        MD5NotAllowed,
        NoAccess,
        ReadOnly,
        RequiresElevation,
        RetrieveOnly,
        UacPrivilegesNotInstalled,
    }
}
