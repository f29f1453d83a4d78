using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// The FileUtils class provides useful functions for manipulating file names, directories,
    /// and other OS values.
    /// </summary>
    public static class FileUtils
    {
        private const int MaxPath = 256;

        /// <summary>
        /// Convert any string to a valid file name by removing illegal file chars from the string.
        /// </summary>
        /// <param name="file">Source string</param>
        /// <returns> Input string with illegal file chars removed</returns>
        public static string RemoveIllegalFileChars(string file)
        {
            // Code-page filtering runs first, then the regex strips \ / : * ? " < > |, so the
            // result can hold no path separators or wildcards. Example: "a/b:c?.txt" becomes
            // "abc.txt".
            return Regex.Replace(RemoveNonCodePageCharacters(file), @"(\\|\/|\:|\*|\?|\""|\<|\>|\|)", String.Empty);
        }

        /// <summary>
        /// Remove any characters that are not in LabVIEW supported code pages
        /// </summary>
        /// <param name="input">Input string to remove characters from</param>
        /// <returns>Input string with non code page characters removed</returns>
        public static string RemoveNonCodePageCharacters(string input)
        {
            // Both fallbacks substitute an empty string, so a character the code page cannot
            // encode is dropped rather than replaced with a placeholder. The byte round trip below
            // is what removes it.
            Encoding encoding = Encoding.GetEncoding(LocaleUtils.GetCodepageForCulture(LocaleUtils.CurrentSupportedCulture), new EncoderReplacementFallback(String.Empty), new DecoderReplacementFallback(String.Empty));
            byte[] encBytes = encoding.GetBytes(input);
            return encoding.GetString(encBytes);
        }

        /// <summary>
        /// Delete a particular directory.
        ///
        /// This will delete the directory itself as well as all of its contents, unless only the contents are to be removed.
        /// </summary>
        /// <param name="directory">The directory to forceibly delete</param>
        public static void ReallyDeleteDirectory(string directory, bool removeContentsOnly = false)
        {
            // Null, empty or whitespace-only paths are ignored without throwing.
            if (!String.IsNullOrWhiteSpace(directory))
            {
                DirectoryInfo dirInfo = new DirectoryInfo(directory);
                ReallyDeleteDirectory(dirInfo, removeContentsOnly);
            }
        }

        /// <summary>
        /// Delete a particular directory.
        ///
        /// This will delete the directory itself as well as all of its contents, unless only the contents are to be removed.
        /// </summary>
        /// <param name="directory">The directory to forceibly delete</param>
        public static void ReallyDeleteDirectory(DirectoryInfo directory, bool removeContentsOnly = false)
        {
            // A missing directory is a no-op, so repeated calls do nothing.
            if (directory == null || !directory.Exists)
            {
                return;
            }

            // Contents are emptied first because the non-recursive Delete below fails on a
            // non-empty directory. Files go through ReallyDeleteFile so read-only ones do not
            // block it.
            foreach (FileInfo file in directory.GetFiles())
            {
                ReallyDeleteFile(file);
            }
            foreach (DirectoryInfo dir in directory.GetDirectories())
            {
                // Nested directories are always removed whole; removeContentsOnly applies only to
                // the top level.
                ReallyDeleteDirectory(dir, false);
            }
            if (!removeContentsOnly)
            {
                directory.Delete();
            }
        }

        /// <summary>
        /// Delete a particular file
        /// </summary>
        /// <param name="file">The file to delete</param>
        public static void ReallyDeleteFile(string file)
        {
            if (!String.IsNullOrWhiteSpace(file))
            {
                FileInfo fileInfo = new FileInfo(file);
                ReallyDeleteFile(fileInfo);
            }
        }

        /// <summary>
        /// Delete a particular file
        /// </summary>
        /// <param name="file">The file to delete</param>
        [SuppressMessage("Microsoft.Design", "CA1011:ConsiderPassingBaseTypesAsParameters", Justification = "Parameter needs to be a file")]
        public static void ReallyDeleteFile(FileInfo file)
        {
            if (file == null || !file.Exists)
            {
                return;
            }
            // Resetting to Normal clears ReadOnly, which would otherwise make Delete throw
            // UnauthorizedAccessException.
            file.Attributes = FileAttributes.Normal;

            file.Delete();
        }

        /// <summary>
        /// Copy contents of one directory to another
        /// </summary>
        /// <param name="sourceDirectory">The directory to copy from</param>
        /// <param name="destination">The directory to copy to</param>
        public static void CopyDirectory(DirectoryInfo sourceDirectory, string destination, bool deleteDestinationBefore = false, bool deleteSourceAfter = false)
        {
            if (sourceDirectory == null || !sourceDirectory.Exists)
            {
                return;
            }

            DirectoryInfo destDirInfo = new DirectoryInfo(destination);
            if (!destDirInfo.Exists)
            {
                destDirInfo.Create();
            }

            Dictionary<string, FileInfo> destinationFilesToDelete = null;
            Dictionary<string, DirectoryInfo> destinationSubDirectoriesToDelete = null;
            if (deleteDestinationBefore)
            {
                // These maps snapshot the destination before copying. Each name also found in the
                // source is removed below, so whatever remains exists only in the destination and
                // is deleted afterwards. Keys ignore case to match Windows names, so source
                // "A.txt" keeps destination "a.txt".
                destinationFilesToDelete = destDirInfo.GetFiles().ToDictionary(fileToDelete => fileToDelete.Name, StringComparer.OrdinalIgnoreCase);
                destinationSubDirectoriesToDelete = destDirInfo.GetDirectories().ToDictionary(dirToDelete => dirToDelete.Name, StringComparer.OrdinalIgnoreCase);
            }

            foreach (FileInfo file in sourceDirectory.GetFiles())
            {
                // This changes the source file's attributes, not only the copy's.
                file.Attributes = FileAttributes.Normal;

                string newFile = Path.Combine(destination, file.Name);
                FileInfo newFileInfo = new FileInfo(newFile);
                if(newFileInfo.Exists)
                {
                    newFileInfo.Delete();
                }
                try
                {
                    file.CopyTo(newFile, true);
                    // The copy is left with only the Archive attribute, whatever the source had.
                    File.SetAttributes(newFile, FileAttributes.Archive);
                }
                catch (Exception e)
                {
                    // Any copy or attribute failure is wrapped with both paths, and the remaining
                    // files are not copied.
                    throw new UpdateServiceException(e, ErrorType.InternalApplicationError, "CopyTo threw exception copying file from {0} to {1}", file.FullName, newFile);
                }

                if (deleteDestinationBefore)
                {
                    destinationFilesToDelete.Remove(file.Name);
                }

                if (deleteSourceAfter)
                {
                    file.Delete();
                }
            }

            foreach (DirectoryInfo dir in sourceDirectory.GetDirectories())
            {
                string nextDest = Path.Combine(destination, dir.Name);
                // The same flags are passed down, so pruning and source deletion happen at every
                // level.
                CopyDirectory(dir, nextDest, deleteDestinationBefore, deleteSourceAfter);
                if (deleteDestinationBefore)
                {
                    destinationSubDirectoriesToDelete.Remove(dir.Name);
                }
            }

            if (deleteDestinationBefore)
            {
                foreach (FileInfo fileToDelete in destinationFilesToDelete.Values)
                {
                    fileToDelete.Delete();
                }
                foreach (DirectoryInfo dirToDelete in destinationSubDirectoriesToDelete.Values)
                {
                    FileUtils.ReallyDeleteDirectory(dirToDelete);
                }
            }


            if (deleteSourceAfter)
            {
                sourceDirectory.Delete(); // Directories only deleted once empty
            }
        }

        /// <summary>
        /// Return a truncated subfolder path that when combined with the fixed root path, yields a path
        /// 256 characters long (MAX_PATH from PInvoke).
        /// </summary>
        /// <param name="adjustableSubfolder">Path which will be truncated such that it does not exceed MAX_PATH</param>
        /// <param name="fixedRoot">Path which will not be modified</param>
        /// <param name="additionalCharacters">Number of additional characters to remove when truncating
        /// adjustableSubfolder - use this to ensure that the path that will be created has space for
        /// future operations/sibling files</param>
        /// <returns></returns>
        public static string TruncatePath(
            string adjustableSubfolder,
            string fixedRoot,
            int additionalCharacters,
            ICollection<string> otherSubfolders,
            System.Globalization.CultureInfo cultureInfo)
        {
            // Null in gives null out.
            if (adjustableSubfolder == null)
            {
                return null;
            }

            // An additionalCharacters value above MaxPath leaves no budget at all.
            if (additionalCharacters > MaxPath)
            {
                throw new UpdateServiceException(
                    ErrorType.PathTooLongError,
                    "Cannot truncate path '{0}' with root path '{1}'. Additional characters specified as {2}, which is greater than MAX_PATH, {3}.)",
                    adjustableSubfolder,
                    fixedRoot,
                    additionalCharacters,
                    MaxPath);
            }

            // Take into account null terminating character.
            int validPathMaxSize = MaxPath - additionalCharacters - 2;

            // Byte counts are used here both because the root path is limited in bytes (different from some other max path
            //   limits in Windows) and because the destination file system works in bytes, not characters.
            string candidatePath = Path.Combine(fixedRoot, adjustableSubfolder);

            // Encoding.Default can vary per system locale - use explicit codepage encoder/decoder
            Encoding ACPencoding = Encoding.GetEncoding(LocaleUtils.GetCodepageForCulture(cultureInfo), new EncoderReplacementFallback(String.Empty), new DecoderReplacementFallback(String.Empty));
            // Sizes are in code-page bytes, not characters, so a double-byte character counts
            // twice. Example: MaxPath 256 and additionalCharacters 10 give a budget of 256 - 10 -
            // 2 = 244 bytes.
            int candidatePathSize = ACPencoding.GetByteCount(candidatePath);
            int adjustableSubfolderSize = ACPencoding.GetByteCount(adjustableSubfolder);
            int fixedRootSize = ACPencoding.GetByteCount(fixedRoot);

            // A path that already fits is returned unchanged, without checking otherSubfolders.
            if (candidatePathSize <= validPathMaxSize)
            {
                return adjustableSubfolder;
            }

            // The root must leave room for at least three more bytes within the budget.
            if (fixedRootSize + 3 > validPathMaxSize)
            {
                throw new UpdateServiceException(
                    ErrorType.PathTooLongError,
                    "Cannot truncate path '{0}'. Root path '{1}' is too long (Root path = {2}; Additional characters = {3}; MAX_PATH = {4})",
                    adjustableSubfolder,
                    fixedRoot,
                    fixedRootSize,
                    additionalCharacters,
                    MaxPath);
            }

            // Bytes the subfolder may keep. Example: a 244-byte budget, a 300-byte combined path
            // and a 100-byte subfolder give 100 - (300 - 244) = 44. The separator added by
            // Path.Combine is part of the 300.
            int subfolderSpace = adjustableSubfolderSize - (candidatePathSize - validPathMaxSize);

            byte[] adjustableSubfolderBytes = ACPencoding.GetBytes(adjustableSubfolder);
            // This turns the byte budget into a character count for Substring. With the empty
            // decoder fallback, a double-byte character split at the boundary is dropped, not
            // counted.
            int charactersInAllowedPath = ACPencoding.GetCharCount(adjustableSubfolderBytes, 0, subfolderSpace);
            string newAdjustableSubfolder = adjustableSubfolder.Substring(0, charactersInAllowedPath);

            // This repeats until the name is not in otherSubfolders, using that collection's own
            // comparer.
            while (otherSubfolders != null && otherSubfolders.Contains(newAdjustableSubfolder))
            {
                // Random here protects against the rare edge case where a parent process performs an install
                // in a subfolder of some directory, and then performs a new install in a subfolder of the
                // the same parent folder, and the truncation algorithm has cut off the unique parts of
                // the subfolder name.
                Random rand = new Random();
                // 3 characters is arbitrary, here primarily to allow for "123" suffix added below
                subfolderSpace = adjustableSubfolderSize - (candidatePathSize - validPathMaxSize) - 3;

                charactersInAllowedPath = ACPencoding.GetCharCount(adjustableSubfolderBytes, 0, subfolderSpace);
                newAdjustableSubfolder = adjustableSubfolder.Substring(0, charactersInAllowedPath);
                // Each retry cuts three bytes more than the first cut and appends a number from 0
                // to 999, at most three digits, so the result still fits the budget.
                newAdjustableSubfolder = newAdjustableSubfolder + rand.Next(1000);
            }

            return newAdjustableSubfolder;
        }

        /// <summary>
        /// Lock down permissions for a directory.
        /// </summary>
        /// <param name="directory">The directory to lock down.</param>
        public static void LockDownDirectory(string directory)
        {
            if (!String.IsNullOrWhiteSpace(directory))
            {
                DirectoryInfo dirInfo = new DirectoryInfo(directory);
                LockDownDirectory(dirInfo);
            }
        }

        /// <summary>
        /// Lock down permissions for a directory.
        /// </summary>
        /// <param name="directory">The directory to lock down.</param>
        public static void LockDownDirectory(DirectoryInfo directory)
        {
            if (directory == null || !directory.Exists)
            {
                return;
            }

            DirectorySecurity directorySecurity = new DirectorySecurity();
            // Protection is on and inherited entries are discarded, so only the rules added below
            // apply.
            directorySecurity.SetAccessRuleProtection(isProtected: true, preserveInheritance: false);

            // Administrators should have full access and should be able to change the
            // permissions later.
            directorySecurity.AddAccessRule(new FileSystemAccessRule(
                new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null),
                FileSystemRights.FullControl,
                InheritanceFlags.ContainerInherit,
                PropagationFlags.None,
                AccessControlType.Allow));

            // Administrators should have full access and should be able to change the
            // permissions later.
            directorySecurity.AddAccessRule(new FileSystemAccessRule(
                new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null),
                FileSystemRights.FullControl,
                InheritanceFlags.ObjectInherit,
                PropagationFlags.None,
                AccessControlType.Allow));

            // Authenticated users should be able to read, but not write.
            directorySecurity.AddAccessRule(new FileSystemAccessRule(
                new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null),
                FileSystemRights.ReadAndExecute,
                InheritanceFlags.ContainerInherit,
                PropagationFlags.None,
                AccessControlType.Allow));

            // Authenticated users should be able to read, but not write.
            directorySecurity.AddAccessRule(new FileSystemAccessRule(
                new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null),
                FileSystemRights.ReadAndExecute,
                InheritanceFlags.ObjectInherit,
                PropagationFlags.None,
                AccessControlType.Allow));

            // The directory's access list becomes exactly these four entries. Each account has a
            // ContainerInherit rule and an ObjectInherit rule, so its rights reach both
            // subdirectories and files as well as the directory itself.
            directory.SetAccessControl(directorySecurity);
        }
    }
}
