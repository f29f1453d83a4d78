/*
 * Parses command-line tokens into a case-insensitive table of known switches and exposes typed
 * views of them to the rest of the update service. The constructor registers each recognized
 * switch name, and the short aliases for two of them, in argLookup. Parse then walks the tokens:
 * it records each recognized switch under its full name in parsedArgs, and it stores the next
 * non-switch token as that switch's value. The properties read parsedArgs through HasArg,
 * HasArgValue and GetArgValue. AutoInstall and InitiallyCheckedIds compute their value on first
 * read and cache it, so they should be read only after Parse. The static helpers build switch
 * fragments for relaunching in the same "/name value" form that Parse accepts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TELRAVIK.UpdateService.Common;

namespace TELRAVIK.UpdateService.UpdatePresentation
{
    public class CommandLine : ICommandLine
    {
        public CommandLine()
        {
            // Both tables ignore case, so "-SILENT" and "/Silent" both match the "silent" entry.
            this.argLookup = new Dictionary<string, Arg>(StringComparer.OrdinalIgnoreCase);
            this.parsedArgs = new Dictionary<string, Arg>(StringComparer.OrdinalIgnoreCase);
            AddArg("alreadyPresent");
            AddArg("autoCheckIds");
            AddArg("autoInstall");
            AddArg("autoSelfUpdate");
            AddArg("checkForAll");
            // Aliases share the Arg object of their full name, and Parse stores that object under
            // its full name, so "-c" reports as "checkForUpdates". A short name equal to an
            // existing key would make Add throw in the constructor.
            AddArg("checkForUpdates", "c");
            AddArg("goto");
            AddArg("lang");
            AddArg("locale", "l");
            AddArg("log");
            AddArg("newInstall");
            AddArg("newInstallAsk");
            AddArg("rebootRequired");
            AddArg("recheck");
            AddArg("savework");
            AddArg("showHiddenUpdates");
            AddArg("silent");
            AddArg("startupTask");
            AddArg("task");
            AddArg("uacRelaunch");
            AddArg("updateServiceRequested");
            AddArg("versionNumeric");
        }

        public IReport Report { get; set; }

        public bool IsNewInstallAsk
        {
            get { return HasArg("newInstallAsk"); }
        }

        public bool IsNewInstall
        {
            get { return HasArg("newInstall"); }
        }

        public bool IsUpdateServiceDetected
        {
            // The comparison is ordinal, so only the exact value "YES" counts; "yes" gives false.
            get { return HasArgValue("alreadyPresent", "YES"); }
        }

        public int UpdateServiceVersionNumeric
        {
            // Returns 0 when the switch is absent, has no value or is not an integer. For example,
            // "-versionNumeric 42" gives 42 and "-versionNumeric abc" gives 0.
            get
            {
                var value = GetArgValue("versionNumeric");
                int valueNumeric;
                if(!string.IsNullOrEmpty(value) && int.TryParse(value, out valueNumeric))
                {
                    return valueNumeric;
                }

                return 0;
            }
        }

        public bool IsUpdateServiceRequested
        {
            // True when the switch is absent or its value is exactly "1". A bare
            // "-updateServiceRequested" or "-updateServiceRequested 0" gives false.
            get { return !HasArg("updateServiceRequested") || HasArgValue("updateServiceRequested", "1"); }
        }

        public bool IsSilent
        {
            get { return HasArgValue("silent", "1"); }
        }

        public bool IsRebootRequired
        {
            get { return HasArgValue("rebootRequired", "1"); }
        }

        public bool IsCheckForUpdates
        {
            get { return HasArg("checkForUpdates"); }
        }

        public bool IsScheduledTask
        {
            get { return HasArg("task"); }
        }

        public bool IsStartupTask
        {
            get { return HasArg("startupTask"); }
        }

        public bool IsLogging
        {
            get { return HasArg("log"); }
        }

        public bool IsUacRelaunch
        {
            get { return HasArg("uacRelaunch"); }
        }

        public bool IsCheckForAll
        {
            get { return HasArg("checkForAll"); }
        }

        public bool IsAutoInstall
        {
            get { return HasArg("autoInstall"); }
        }

        /// <summary>
        /// Computed once and cached, so a later Parse call does not change it. Empty entries are
        /// dropped: "a,,b" yields "a" and "b", and a missing value yields an empty sequence.
        /// </summary>
        public IEnumerable<string> AutoInstall
        {
            get {
                if (this.autoInstallIds == null)
                {
                    var ids = GetArgValue("autoInstall");
                    if (!string.IsNullOrEmpty(ids))
                    {
                        this.autoInstallIds = ids.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    }
                    else
                    {
                        this.autoInstallIds = Enumerable.Empty<string>();
                    }
                }

                return this.autoInstallIds;
            }
        }

        public string Locale
        {
            get { return GetArgValue("locale"); }
        }

        public string Lang
        {
            get { return GetArgValue("lang"); }
        }

        public string LogFilePath
        {
            // GetArgValue returns an empty string for a bare "-log" too, so a present switch does
            // not guarantee a non-empty path.
            get { return IsLogging ? GetArgValue("log") : String.Empty; }
        }

        public bool IsAutoSelfUpdate
        {
            get { return HasArg("autoSelfUpdate"); }
        }

        public string AutoSelfUpdateId
        {
            get { return GetArgValue("autoSelfUpdate"); }
        }

        /// <summary>
        /// The autoSelfUpdate switch takes precedence and yields a single Id, which is an empty
        /// string if the switch has no value. Otherwise autoCheckIds is split without dropping
        /// empty entries, and then the autoInstall Ids are merged in without duplicates. For
        /// example, autoCheckIds "a,b" and autoInstall "b,c" give a, b, c.
        /// </summary>
        public IEnumerable<string> InitiallyCheckedIds
        {
            get
            {
                if (initiallyCheckedIds == null)
                {
                    if (IsAutoSelfUpdate)
                    {
                        initiallyCheckedIds = new[] { AutoSelfUpdateId };
                    }
                    else
                    {
                        var ids = GetArgValue("autoCheckIds");
                        if (!string.IsNullOrEmpty(ids))
                        {
                            initiallyCheckedIds = ids.Split(',');
                        }
                        else
                        {
                            initiallyCheckedIds = Enumerable.Empty<string>();
                        }

                        if (IsAutoInstall)
                        {
                            initiallyCheckedIds = initiallyCheckedIds.Union(AutoInstall);
                        }
                    }
                }

                return initiallyCheckedIds;
            }
        }

        public RelaunchLocation? RelaunchLocation
        {
            get
            {
                // Enum.Parse ignores case here. An unknown name throws, and the exception is
                // reported without rethrowing, so the caller gets null, the same result as an
                // absent switch.
                try
                {
                    var location = GetArgValue("goto");
                    if (!String.IsNullOrEmpty(location))
                    {
                        return (RelaunchLocation) Enum.Parse(typeof (RelaunchLocation), location, true);
                    }
                }
                catch (Exception e)
                {
                    Record.ReportError(this.Report, ErrorCode.CommandLineRelaunchLocationFailure, "CommandLine.RelaunchLocation", false, e, "An exception occurred while attempting to get the relaunch location.");
                }

                return null;
            }
        }

        public bool SaveWork
        {
            get { return HasArg("savework"); }
        }

        public bool IsRecheck
        {
            get { return HasArg("recheck"); }
        }

        /// <summary>
        /// Rebuilds only the log, lang and savework switches, each with a leading space so the
        /// result can be appended to other arguments. For example, log "x.txt", lang "de" and
        /// savework give ` -log "x.txt" -lang de -saveWork`. The different casing of "saveWork"
        /// still matches because lookup ignores case.
        /// </summary>
        public string PassThroughArgs
        {
            get
            {
                string args = string.Empty;

                if (IsLogging)
                {
                    args += StringUtils.FormatInvariant(" -log \"{0}\"", LogFilePath);
                }

                if (!String.IsNullOrEmpty(Lang))
                {
                    args += StringUtils.FormatInvariant(" -lang {0}", Lang);
                }

                if (SaveWork)
                {
                    args += " -saveWork";
                }

                return args;
            }
        }

        public static string CheckForAllArgument
        {
            get { return " -checkForAll"; }
        }

        public bool ShowHiddenUpdates
        {
            get { return HasArg("showHiddenUpdates"); }
        }

        #region helper functions

        /// <summary>
        /// Passes the Id of each update to StringUtils.ListToString with a comma separator and
        /// wraps the result in double quotes after the /autoCheckIds switch, which
        /// InitiallyCheckedIds later reads back.
        /// </summary>
        public static string GetInitiallyCheckedIdsArgument(IEnumerable<Update> updates)
        {
            return " /autoCheckIds \"" + StringUtils.ListToString(updates, ",", (update) => (update.Id)) + "\"";
        }

        /// <summary>
        /// The enum value is formatted into the switch that the RelaunchLocation property reads
        /// back with Enum.Parse.
        /// </summary>
        public static string GetRelaunchArgument(RelaunchLocation location)
        {
            return StringUtils.FormatInvariant(" /goto {0}", location);
        }
        #endregion helper functions

        #region Private Data

        /// <summary>
        /// One instance per switch, shared by the name and alias entries in argLookup and reused in
        /// parsedArgs. Value stays null until Parse assigns the token that follows the switch.
        /// </summary>
        private class Arg
        {
            public Arg()
            {
                ShortName = string.Empty;
                Value = null;
            }

            public string Name { get; set; }
            public string ShortName { get; set; }
            public string Value { get; set; }
        }

        /// <summary>
        /// Both caches are null until first read, and null means the value has not been computed
        /// yet.
        /// </summary>
        private IEnumerable<string> autoInstallIds;
        private IEnumerable<string> initiallyCheckedIds;

        /// <summary>
        /// argLookup holds every known name and alias. parsedArgs holds only the switches seen by
        /// Parse, keyed by their full name.
        /// </summary>
        private Dictionary<string, Arg> argLookup;
        private Dictionary<string, Arg> parsedArgs;

        #endregion Private Data

        #region Private Implementation

        private void AddArg(string name, string shortName = null)
        {
            var arg = new Arg { Name = name, ShortName = shortName };
            argLookup.Add(arg.Name, arg);

            if(!string.IsNullOrEmpty(arg.ShortName))
            {
                argLookup.Add(arg.ShortName, arg);
            }
        }

        /// <summary>
        /// A token starting with '-' or '/' selects the current switch. If the name is unknown,
        /// TryGetValue sets curArg to null, so the following value is ignored. The next plain token
        /// becomes the value of the current switch after single quotes are trimmed, and it also
        /// clears curArg. Two switches in a row leave the first one without a value. An empty token
        /// fails on line[0], and a repeated switch makes Add throw. Both exceptions are caught and
        /// reported per token. After a repeated switch, curArg is already set, so a following value
        /// still overwrites the shared Arg's Value.
        /// </summary>
        public void Parse(IEnumerable<string> args)
        {
            Arg curArg = null;
            foreach (var line in RefUtils.EmptyIfNull(args))
            {
                try
                {
                    if (line[0] == '-' || line[0] == '/')
                    {
                        if (this.argLookup.TryGetValue(line.Substring(1), out curArg))
                        {
                            this.parsedArgs.Add(curArg.Name, curArg);
                        }
                    }
                    else if (null != curArg)
                    {
                        curArg.Value = line.Trim('\'');
                        curArg = null;
                    }
                }
                catch (Exception e)
                {
                    Record.ReportError(this.Report, ErrorCode.CommandLineParseFailure, "CommandLine.Parse", false, e, "An exception was thrown while parsing command-line argument: {0}", line);
                }
            }
        }

        private bool HasArg(string arg)
        {
            return this.parsedArgs.ContainsKey(arg);
        }

        /// <summary>
        /// False when the switch is absent or has no value. Otherwise the value is compared
        /// ordinally and with case.
        /// </summary>
        private bool HasArgValue(string arg, string expectedValue)
        {
            Arg parsedArg;
            if(!this.parsedArgs.TryGetValue(arg, out parsedArg))
            {
                return false;
            }

            return parsedArg.Value == expectedValue;
        }

        /// <summary>
        /// Never returns null: an absent switch, or one with no value, yields defaultValue, or an
        /// empty string when no default is given.
        /// </summary>
        private string GetArgValue(string arg, string defaultValue = null)
        {
            Arg parsedArg;
            if (this.parsedArgs.TryGetValue(arg, out parsedArg) && parsedArg.Value != null)
            {
                return parsedArg.Value;
            }

            if (defaultValue == null)
            {
                return string.Empty;
            }

            return defaultValue;
        }
        #endregion Private Implementation
    }
}
