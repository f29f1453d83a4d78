/*
 * Defines bit flags naming UI controls that can be enabled together.
 */
using System;

namespace TELRAVIK.UpdateService.UpdatePresentation
{
    /// <summary>
    /// Values combine with |; for example, InstallButton | CancelButton is 129 when passed to
    /// EnableUIElements.
    /// </summary>
    [Flags]
    public enum UIElements
    {
        None = 0,
        InstallButton = 1,
        CheckForUpdatesButton = 2,
        Preferences = 4,
        SelectAllCriticalLink = 8,
        SelectNoneLink = 16,
        SelectedItemStatusLabel = 32,
        ResumeButton = 64,
        CancelButton = 128,
        PauseButton = 256,
        OpenButton = 512,
        SaveLink = 1024,
        ShowHiddenUpdates = 2048,
        UpdatesAvailable = 8192
    }
}
