using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Helpers for reading and writing the XML files of the update service.
    /// </summary>
    public static class XmlUtils
    {
        public static void WriteAttributeValue(XmlWriter writer, string name, bool value)
        {
            writer.WriteAttributeString(name, XmlConvert.ToString(value));
        }

        public static void WriteAttributeValue(XmlWriter writer, string name, int value)
        {
            writer.WriteAttributeString(name, XmlConvert.ToString(value));
        }

        public static void WriteElementValue(XmlWriter writer, string name, bool value)
        {
            writer.WriteElementString(name, XmlConvert.ToString(value));
        }

        public static void WriteElementValue(XmlWriter writer, string name, int value)
        {
            writer.WriteElementString(name, XmlConvert.ToString(value));
        }

        /// <summary>
        /// Child elements that an element must hold: mark each one read with Found, then
        /// Validate throws when any is missing.
        /// </summary>
        public class RequiredElements
        {
            private readonly string elementName;
            private readonly HashSet<string> missing;

            public RequiredElements(string elementName, params string[] names)
            {
                this.elementName = elementName;
                missing = new HashSet<string>(names, StringComparer.Ordinal);
            }

            public void Found(string name)
            {
                missing.Remove(name);
            }

            public void Validate()
            {
                if (missing.Count != 0)
                {
                    throw new XmlException(FormattableString.Invariant($"Element '{elementName}' lacks required element(s): {string.Join(", ", missing.OrderBy(n => n))}"));
                }
            }
        }
    }
}
