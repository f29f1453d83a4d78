/*
 * Configuration store keyed by section and item. Values are written as plain objects through
 * SetObject and read back through typed getters. Each getter takes a default value and a
 * throwExceptions switch that is off unless passed.
 */
using System;
using System.Collections.Generic;

namespace TELRAVIK.UpdateService.Common
{
    public interface IUpdateConfig
    {
        void SetObject(string section, string item, object value);

        void RemoveObject(string section, string item);

        string GetString(string section, string item, string defaultValue, bool throwExceptions = false);

        bool GetBool(string section, string item, bool defaultValue = false, bool throwExceptions = false);

        DateTime GetDateTime(string section, string item, DateTime defaultValue, bool throwExceptions = false);

        /// <summary>
        /// This nullable variant lets the default itself be null, which is also what it is when
        /// omitted.
        /// </summary>
        DateTime? GetDateTimeNullable(string section, string item, DateTime? defaultValue = null, bool throwExceptions = false);

        /// <summary>
        /// The struct constraint only limits T to value types, so any struct, not just an enum,
        /// satisfies it at compile time.
        /// </summary>
        T GetEnumValue<T>(string section, string item, T defaultValue, bool throwExceptions = false) where T : struct;

        int GetInt(string section, string item, int defaultValue = 0, bool throwExceptions = false);

        string[] GetItems(string section, bool throwExceptions = false);

        bool ContainsItem(string section, string item);

        void RemoveSection(string section);

        void ClearConfig();

        void NewConfig();
    }
}
