using System;
using System.Xml;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// How important an update is. There is one instance per severity, so instances compare by
    /// reference and serve as dictionary keys. In a catalog: &lt;severity&gt;critical&lt;/severity&gt;
    /// (or a "code" attribute) with one of the names below.
    /// </summary>
    [Serializable]
    public sealed class UpdateSeverity
    {
        public static readonly UpdateSeverity None = new UpdateSeverity("none", false, false);
        public static readonly UpdateSeverity Urgent = new UpdateSeverity("urgent", true, true);
        public static readonly UpdateSeverity Critical = new UpdateSeverity("critical", true, false);
        public static readonly UpdateSeverity Patch = new UpdateSeverity("patch", false, false);
        public static readonly UpdateSeverity ServicePack = new UpdateSeverity("servicePack", false, false);
        public static readonly UpdateSeverity Upgrade = new UpdateSeverity("upgrade", false, false);

        private static readonly UpdateSeverity[] all = { None, Urgent, Critical, Patch, ServicePack, Upgrade };

        private readonly string name;

        private UpdateSeverity(string name, bool isCritical, bool isUrgent)
        {
            this.name = name;
            IsCritical = isCritical;
            IsUrgent = isUrgent;
        }

        /// <summary>
        /// Urgent updates are critical too.
        /// </summary>
        public bool IsCritical { get; private set; }

        public bool IsUrgent { get; private set; }

        public static bool IsNullOrNone(UpdateSeverity severity)
        {
            return severity == null || severity == None;
        }

        /// <summary>
        /// Reads a severity element; an unknown name gives None.
        /// </summary>
        public static UpdateSeverity FromXml(XmlReader reader)
        {
            reader.Read();
            string text = reader.GetAttribute("code") ?? reader.ReadString();
            reader.Close();
            return Array.Find(all, s => s.name.Equals(text.Trim(), StringComparison.OrdinalIgnoreCase)) ?? None;
        }

        public override string ToString()
        {
            return name;
        }
    }
}
