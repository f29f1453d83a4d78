using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Security;

namespace TELRAVIK.MetaInstaller.Common.MIFSystemUtility
{
    /// <summary>
    /// The wrapper object for NIPaths interops.
    /// </summary>
    public class NIPaths : IDisposable
    {
        /// <summary>
        /// Gets the result value of opening the MSI.  A negative value means the MSI could not be opened.
        /// </summary>
        public int OpenResult { get; private set; }

        /// <summary>
        /// Initializes a new instance of the NIPaths class.
        /// </summary>
        /// <param name="pathToMsi">The path to the MSI to open using NIPaths.</param>
        public NIPaths(string pathToMsi)
        {
            // The open result is stored, not thrown on. Every member checks it before touching
            // native state, so after a failed open, failure shows up only through return values.
            OpenResult = SafeNativeMethods.NIPaths_Open(pathToMsi);
        }

        ~NIPaths()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Implements IDispose")]
        private void Dispose(bool disposing)
        {
            // Regardless of type of dispose then release the unmanaged resource.
            SafeNativeMethods.NIPaths_Close();
        }

        /// <summary>
        /// Register a property to the list to be cached when <see cref="Run()"/> is called.
        /// </summary>
        /// <param name="propName">The name of the property to cache.</param>
        /// <returns>Returns zero on success, non-zero on failure.</returns>
        /// <remarks>
        /// This will wait to actually read the properties until <see cref="Run()"/> is called.  If opening the MSI
        /// failed this returns <see cref="OpenResult"/>.
        /// </remarks>
        public int AddRequestedPath(string propName)
        {
            // A failed open returns the negative open result unchanged, without reaching the
            // native library.
            if (OpenResult < 0)
            {
                return OpenResult;
            }

            return SafeNativeMethods.NIPaths_AddRequestedPath(propName);
        }

        /// <summary>
        /// Parses the condition string extracting path properties to cache when <see cref="Run"/> is called.
        /// </summary>
        /// <param name="conditionString">The condition expression to parse and extract properties for.</param>
        /// <returns>Returns zero on success, non-zero on failure.</returns>
        public int AddRequestedPathsFromCondition(string conditionString)
        {
            // This uses the same guard as AddRequestedPath, so nothing is parsed when the MSI did
            // not open.
            if (OpenResult < 0)
            {
                return OpenResult;
            }

            return SafeNativeMethods.NIPaths_AddRequestedPathsFromCondition(conditionString);
        }

        /// <summary>
        /// Extract all properties that have been registered to be cached by <see cref="AddRequestedPath"/>.
        /// </summary>
        /// <returns>Returns zero on success, non-zero on failure.</returns>
        /// <remarks>
        /// If opening the MSI failed this returns <see cref="OpenResult"/>.
        /// </remarks>
        public int Run()
        {
            if (OpenResult < 0)
            {
                return OpenResult;
            }

            return SafeNativeMethods.NIPaths_Run();
        }

        /// <summary>
        /// Gets the cached property from the wrapped natives.
        /// </summary>
        /// <param name="propName">The name of the property to retrieve.</param>
        /// <returns>Returns the property string, or string.Empty if opening the MSI failed.</returns>
        public string GetProperty(string propName)
        {
            if (OpenResult < 0)
            {
                // A caller cannot tell this from a property whose value is empty, so check
                // OpenResult to tell the two apart.
                return string.Empty;
            }

            return MIFSysMarshal.CharPtrToString(SafeNativeMethods.NIPaths_GetProperty(propName));
        }

        /// <summary>
        /// Returns the negative open result if the MSI did not open, and otherwise the native
        /// result.
        /// </summary>
        public int SetProperty(string propName, string propValue)
        {
            if (OpenResult < 0)
            {
                return OpenResult;
            }

            return SafeNativeMethods.NIPaths_SetProperty(propName, propValue);
        }

        /// <summary>
        /// Evaluates a MSI condition string using the values currently cached.
        /// </summary>
        /// <param name="conditionString">The condition expression.</param>
        /// <returns>Returns the result of evaluating the condition, or MsiConditionResult.Error if opening the MSI
        /// failed.</returns>
        public MsiConditionResult EvaluateCondition(string conditionString)
        {
            if (OpenResult < 0)
            {
                // Returning Error means a failed open never reports a condition as true or false.
                return MsiConditionResult.Error;
            }

            return SafeNativeMethods.NIPaths_EvaluateCondition(conditionString);
        }

        /// <summary>
        /// This skips the runtime security stack walk on each call into the native library.
        /// </summary>
        [SuppressUnmanagedCodeSecurity]
        private static class SafeNativeMethods
        {
            private const CharSet charSet = CharSet.Unicode;
            private const string MIFSystemDllName = "MIFSystemUtility.dll";

            /// <summary>
            /// CharSet.Unicode marshals every string argument here as UTF-16, whatever IsUnicode
            /// reports.
            /// </summary>
            [DllImport(MIFSystemDllName, CharSet = CharSet.Unicode, EntryPoint = "NIPaths_Open", ExactSpelling = true)]
            public static extern int NIPaths_Open(string pathToMSI);

            [DllImport(MIFSystemDllName, CharSet = CharSet.Unicode, EntryPoint = "NIPaths_Close", ExactSpelling = true)]
            public static extern void NIPaths_Close();

            [DllImport(MIFSystemDllName, CharSet = CharSet.Unicode, EntryPoint = "NIPaths_AddRequestedPath", ExactSpelling = true)]
            public static extern int NIPaths_AddRequestedPath(string propName);

            [DllImport(MIFSystemDllName, CharSet = CharSet.Unicode, EntryPoint = "NIPaths_AddRequestedPathsFromCondition", ExactSpelling = true)]
            public static extern int NIPaths_AddRequestedPathsFromCondition(string conditionString);

            [DllImport(MIFSystemDllName, CharSet = CharSet.Unicode, EntryPoint = "NIPaths_Run", ExactSpelling = true)]
            public static extern int NIPaths_Run();

            /// <summary>
            /// The string comes back as an IntPtr so the marshaller neither takes ownership of the
            /// native string nor frees it.
            /// </summary>
            [DllImport(MIFSystemDllName, CharSet = CharSet.Unicode, EntryPoint = "NIPaths_GetProperty", ExactSpelling = true)]
            public static extern IntPtr NIPaths_GetProperty(string propName);

            [DllImport(MIFSystemDllName, CharSet = CharSet.Unicode, EntryPoint = "NIPaths_SetProperty", ExactSpelling = true)]
            public static extern int NIPaths_SetProperty(string propName, string propValue);

            /// <summary>
            /// The native return value is read directly as the enum, so its underlying values must
            /// match the native codes.
            /// </summary>
            [DllImport(MIFSystemDllName, CharSet = CharSet.Unicode, EntryPoint = "NIPaths_EvaluateCondition", ExactSpelling = true)]
            public static extern MsiConditionResult NIPaths_EvaluateCondition(string conditionString);
        }
    }
}
