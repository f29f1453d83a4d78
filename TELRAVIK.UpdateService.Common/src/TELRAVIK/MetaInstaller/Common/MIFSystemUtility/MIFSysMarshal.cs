namespace TELRAVIK.MetaInstaller.Common.MIFSystemUtility
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// This is the .NET-facing public interface for the MIFSystemUtility API.
    /// </summary>
    /// <remarks>
    /// This API provides the following categories of functions to .NET code, corresponding to
    /// the native functionality we require.
    ///
    /// 1) Functions to retrieve system information about TELRAVIK products installed on a machine.
    ///
    /// 2) Functions to retrieve information about failure conditions.
    /// </remarks>
    [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "MIF", Justification="Prefer to keep MIF as all-caps.")]
    public static class MIFSysMarshal
    {
        /// <summary>Converts a native string to a .NET string.</summary>
        /// <param name="charPtr">The offset in memory of the beginning of the native string.</param>
        /// <returns>The managed, copied .NET string.</returns>
        public static string CharPtrToString(IntPtr charPtr)
        {
            // The memory is read as a null-terminated UTF-16 string and copied into a managed
            // string. An IntPtr.Zero input gives null, so every property built on this can return
            // null.
            return System.Runtime.InteropServices.Marshal.PtrToStringUni(charPtr);
        }
    }
}
