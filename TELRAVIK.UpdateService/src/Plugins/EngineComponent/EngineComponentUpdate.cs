/*
 * Represents one engine-component result from the update server, either a launch-conditions
 * evaluator package or a force-toast notice, told apart by its product code. FromXml creates an
 * instance, fixes its download and unpack locations, and then parses the XML, and ParsePluginXml
 * fills in the four required fields.
 */
namespace TELRAVIK.UpdateService.Plugins.EngineComponent
{
    #region Using directives

    using System;
    using System.IO;
    using System.Xml;
    using TELRAVIK.UpdateService.Common;
    using TELRAVIK.UpdateService.Plugins.Base;

    #endregion Using directives

    public class EngineComponentUpdate : BasePipelineUpdate
    {
        #region Constructor

        protected EngineComponentUpdate(IContext context, Action<Update> setInstallAction, Action<Update, Update> setChainedInstallAction)
            : base(context, setInstallAction, setChainedInstallAction)
        {
        }

        #endregion Constructor

        #region Properties

        public override bool ReplaceUncompressLocation { get { return false; } }
        public AstGuid UpdateProductCode { get; private set; }
        public AstVersion UpdateProductVersion { get; private set; }
        /// <summary>
        /// Both flags are false for any other product code, and the plugin passes such updates
        /// through without selecting them.
        /// </summary>
        public bool IsLaunchConditionsUpdate { get { return this.UpdateProductCode.Equals(UpdateConstants.LaunchConditionsUpc); } }
        public bool IsForceToastUpdate { get { return this.UpdateProductCode.Equals(UpdateConstants.ForceToastUpc); } }

        #endregion Properties

        #region Protected methods

        /// <summary>
        /// Parses input XML for plugin specific node
        /// </summary>
        /// <param name="node">The node.</param>
        protected override void ParsePluginXml(XmlReader node)
        {
            RefUtils.Validate(node, "node");

            // Scans every remaining node and ignores unknown elements; the counter must end at
            // exactly four, one per required element, or parsing fails.
            var requiredMembers = 0;
            try
            {
                while (node.Read())
                {
                    switch (node.NodeType)
                    {
                        case XmlNodeType.Element:
                            switch (node.Name)
                            {
                                // required members
                                case "downloadUrl":
                                    this.DownloadUrl = node.ReadString();
                                    requiredMembers++;
                                    break;
                                case "downloadChecksum":
                                    this.DownloadChecksum = node.ReadString();
                                    requiredMembers++;
                                    break;
                                case "updateProductCode":
                                    this.UpdateProductCode = new AstGuid(node.ReadString());
                                    requiredMembers++;
                                    break;
                                case "updateProductVersion":
                                    // Version text is converted with VersionUtils, so a malformed
                                    // value throws and is reported through the catch below.
                                    this.UpdateProductVersion = VersionUtils.ConvertToVersion(node.ReadString());
                                    requiredMembers++;
                                    break;
                            }

                            break;
                    }
                }

                if (requiredMembers != 4)
                {
                    throw new ArgumentException("Not all required information present");
                }
            }
            catch (Exception ex)
            {
                // Any failure, including the missing-members check, surfaces as one
                // ArgumentException with the cause as its inner exception; Close below is reached
                // only on success.
                throw new ArgumentException("Failed to parse update plugin", ex);
            }

            node.Close();
        }

        #endregion Protected methods

        public static EngineComponentUpdate FromXml(EngineComponentPlugin plugin, XmlReader node, IContext context)
        {
            RefUtils.Validate(plugin, "plugin");

            // The install actions do nothing because the plugin's own DownloadAndInstall installs
            // these updates.
            var update = new EngineComponentUpdate(context, u => { }, (u1, u2) => { })
            {
                // GetTempFileName creates a new empty temp file as each parsed update's download
                // target; unpacking goes to the evaluator's write path.
                DownloadLocation = Path.GetTempFileName(),
                UncompressLocation = plugin.LaunchConditionEvaluationMsi.WritePath
            };

            update.ParseXml(node);

            return update;
        }


        /// <summary>
        /// Always true, because the plugin's EvaluateUpdates decides whether the update is newer.
        /// </summary>
        public override bool NeedUpdate()
        {
            return true;
        }

    }
}
