using System;
using System.Xml;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Class to hold notification details from updateinfo.xml V4.0.
    /// </summary>
    public class Precondition
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Precondition"/> class.
        /// </summary>
        protected Precondition()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Precondition"/> class.
        /// </summary>
        /// <param name="node">Xml node containing the precondition.</param>
        public Precondition(XmlReader node)
        {
            // With a null node, nothing is set, not even the defaults; Id and the strings stay
            // null.
            if (node == null)
            {
                return;
            }

            // Each parsed precondition gets a fresh random Id, so two parses of the same XML never
            // share one.
            Id = AstGuid.NewGuid().ToString();

            node.Read();

            // Defaults are set before the attributes are read, so any attribute that is missing or
            // fails to parse keeps its default.
            SetDefaults();

            string strDisableUpdate = node.GetAttribute("disableUpdate");
            bool isDisableUpdate;
            // bool.TryParse accepts only "true" or "false" in any casing; "1" keeps the default of
            // true.
            if (strDisableUpdate != null && bool.TryParse(strDisableUpdate, out isDisableUpdate))
            {
                DisableUpdate = isDisableUpdate;
            }

            string strSeverity = node.GetAttribute("severity");
            NotificationSeverity severity;
            if (strSeverity != null && Enum.TryParse(strSeverity, true, out severity))
            {
                Severity = severity;
            }

            bool advanced = false;
            while (advanced || node.Read())
            {
                advanced = false;
                if (node.NodeType == XmlNodeType.Element)
                {
                    if (node.Name.Equals("message", StringComparison.Ordinal))
                    {
                        // The subtree reader stops at the end of message, so the outer loop
                        // resumes after it.
                        XmlReader messageNode = node.ReadSubtree();

                        while (messageNode.Read())
                        {
                            if (messageNode.NodeType == XmlNodeType.Element)
                            {
                                switch (messageNode.Name)
                                {
                                    case "title":
                                        Title = messageNode.ReadString();
                                        break;

                                    case "text":
                                        Text = messageNode.ReadString();
                                        break;

                                    case "url":
                                        Url = messageNode.ReadString();
                                        break;

                                    default:
                                        break;
                                }
                            }
                        }

                        messageNode.Close();
                    }
                    else if (node.Name.Equals("conditions", StringComparison.Ordinal))
                    {
                        // ReadOuterXml already moves the reader past the element, so the
                        // next loop pass uses the current node without another Read.
                        Conditions = node.ReadOuterXml();
                        advanced = true;
                    }
                }
            }

            node.Close();
        }

        /// <summary>
        /// Gets the GUID string of the notification.
        /// </summary>
        public string Id { get; protected set; }

        /// <summary>
        /// Gets the xml string that defines the condition.
        /// </summary>
        public string Conditions { get; protected set; }

        /// <summary>
        /// Gets or sets the value of the condition.
        /// </summary>
        public bool ConditionValue { get; set; }

        /// <summary>
        /// Gets the localized preconditions title.
        /// </summary>
        public string Title { get; protected set; }

        /// <summary>
        /// Gets the localized text of the notification.
        /// </summary>
        public string Text { get; protected set; }

        /// <summary>
        /// Gets the localized url of the notification.
        /// </summary>
        public string Url { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether the update should be disabled if this notification is present.
        /// </summary>
        public bool DisableUpdate { get; protected set; }

        /// <summary>
        /// Gets the severity of this notification.
        /// </summary>
        public NotificationSeverity Severity { get; protected set; }

        private void SetDefaults()
        {
            Conditions = string.Empty;
            Title = "Default Precondition Title";
            Text = string.Empty;
            Url = string.Empty;
            // Preconditions disable the update unless the XML says otherwise.
            DisableUpdate = true;
            Severity = NotificationSeverity.Warning;
            ConditionValue = false;
        }
    }
}
