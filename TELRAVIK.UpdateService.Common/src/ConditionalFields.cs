using System;
using System.Xml;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Replacement name, description, url, severity and display info of an update, applied when
    /// its rules-engine conditions hold. In a catalog:
    /// &lt;conditionalFields&gt;&lt;name/&gt;&lt;description/&gt;&lt;url/&gt;&lt;severity/&gt;&lt;displayInfo/&gt;&lt;conditions&gt;…&lt;/conditions&gt;&lt;/conditionalFields&gt;.
    /// </summary>
    public class ConditionalFields
    {
        private ConditionalFields()
        {
            // Each set gets its own id, under which its conditions are evaluated.
            Id = AstGuid.NewGuid().ToString();
            Conditions = string.Empty;
        }

        public ConditionalFields(XmlReader reader)
            : this()
        {
            reader.Read();
            while (!reader.EOF)
            {
                if (reader.NodeType != XmlNodeType.Element || reader.Depth == 0)
                {
                    reader.Read();
                    continue;
                }

                switch (reader.Name)
                {
                    case "name": Name = reader.ReadElementContentAsString(); break;
                    case "description": Description = reader.ReadElementContentAsString(); break;
                    case "url": Url = reader.ReadElementContentAsString(); break;
                    case "severity": Severity = UpdateSeverity.FromXml(reader.ReadSubtree()); reader.Read(); break;
                    case "displayInfo": DisplayInfo = UpdateDisplayInfo.FromXml(reader.ReadSubtree()); reader.Read(); break;
                    case "conditions": Conditions = reader.ReadOuterXml(); break;
                    default: reader.Skip(); break;
                }
            }

            reader.Close();
        }

        public string Id { get; private set; }

        /// <summary>
        /// Rules-engine conditions (XML); empty means none.
        /// </summary>
        public string Conditions { get; private set; }

        public string Name { get; private set; }

        public string Description { get; private set; }

        public string Url { get; private set; }

        public UpdateSeverity Severity { get; private set; }

        public UpdateDisplayInfo DisplayInfo { get; private set; }

        /// <summary>
        /// The update's own values, to restore when no conditional set applies.
        /// </summary>
        public static ConditionalFields CreateDefaults(Update update)
        {
            RefUtils.Validate(update, nameof(update));
            return new ConditionalFields
            {
                Name = update.DisplayName,
                Description = update.Description,
                Url = update.Url,
                Severity = update.Severity,
                DisplayInfo = update.DisplayInfo == null ? null : new UpdateDisplayInfo(update.DisplayInfo)
            };
        }
    }
}
