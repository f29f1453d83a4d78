using NationalInstruments.PackageManagement.Core;

namespace NationalInstruments.PackageManagement.Deployment
{
    /// <summary>
    /// Creates product from a PartialSource.
    /// </summary>
    public class PartialProduct : DeployableProduct
    {
        /// <summary>
        /// Creates a new instance of the PartialProduct class
        /// </summary>
        /// <param name="name">The friendly name of the product</param>
        /// <param name="description">The products description</param>
        /// <param name="majorVersion">The major version of the product</param>
        /// <param name="mainSource">The main source of the product, which could be a file, folder, nipkg feed, online feed, etc.</param>
        public PartialProduct(string name, string description, string majorVersion, PartialSource mainSource)
            : base(name, description, majorVersion, mainSource)
        {
            PartialOnly = true;
        }

        /// <summary>
        /// Creates a new instance of the PartialProduct class
        /// </summary>
        /// <param name="name">The friendly name of the product</param>
        /// <param name="description">The products description</param>
        /// <param name="majorVersion">The major version of the product</param>
        /// <param name="mainPackage">The primary package of the product</param>
        /// <param name="sources">Additional sources for the product, which could be a file, folder, nipkg feed, online feed, etc.</param>
        public PartialProduct(string name, string description, string majorVersion, PackageId mainPackage, System.Collections.Generic.IEnumerable<PartialSource> sources)
            : base(name, description, majorVersion, mainPackage, sources)
        {
            PartialOnly = true;
        }
    }
}
