/*
 * Reads one product override from XML, taking the product code from the element text and optional
 * verMin and verMax attributes. Overrides reports whether a non-universal target has that code and
 * a product version between the minimum (inclusive, default 0.0) and, only when verMax was given,
 * the maximum (inclusive).
 */
using System.Xml;
using TELRAVIK.UpdateService.Common;
using static TELRAVIK.UpdateService.Common.XmlUtils;
using static TELRAVIK.UpdateService.Common.VersionUtils;
using static TELRAVIK.UpdateService.Common.RefUtils;

namespace TELRAVIK.UpdateService.Plugins.Msi
{
    public class OverrideProduct
    {
        protected OverrideProduct()
        {
            UpdateProductCode = AstGuid.Empty;
            VerMin = new AstVersion(0, 0);
            VerMax = new AstVersion();
            VerMaxConfigured = false;
        }

        public OverrideProduct(XmlReader node)
            : this()
        {
            Validate(node, nameof(node));

            // Advances one node, and the attributes and text below are then taken from whatever
            // node the reader lands on.
            node.Read();

            string verMin = node.GetAttribute("verMin");
            string verMax = node.GetAttribute("verMax");
            UpdateProductCode = new AstGuid(node.ReadString());
            // When the attribute is absent, the constructor's 0.0 minimum stays in force.
            if (verMin != null)
            {
                VerMin = ConvertToVersion(verMin);
            }
            if (verMax != null)
            {
                VerMax = ConvertToVersion(verMax);
                // Overrides consults VerMax only when this flag is set.
                VerMaxConfigured = true;
            }
            // Closes the caller's reader.
            node.Close();
        }

        public AstGuid UpdateProductCode { get; protected set; }

        public AstVersion VerMin { get; protected set; }

        public AstVersion VerMax { get; protected set; }

        public bool VerMaxConfigured { get; protected set; }

        public bool Overrides(MsiTarget target)
        {
            if (target == null)
            {
                return false;
            }
            // Universal goes through its own code path
            if (target.IsUniversal)
            {
                return false;
            }

            // Example: VerMin 1.0 with no verMax, and a target with the same code at version 5.0,
            // gives true.
            return target.HasUpc(UpdateProductCode)
                    && target.UpdateProductVersion >= VerMin
                    && (!VerMaxConfigured
                    || target.UpdateProductVersion <= VerMax);
        }
    }
}
