using NationalInstruments.PackageManagement.Core;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.PackageManagement.Deployment
{
    /// <summary>
    /// Creates a product from multiple arbitrary deployment sources -- ideally for a self contained, point to point product.
    /// Any package within the product will be assumed to be available to any other package within it.
    /// </summary>
    public class SelfContainedProduct : DeployableProduct
    {
        /// <summary>
        /// Creates a new instance of the SelfContainedProduct class
        /// </summary>
        /// <param name="name">The friendly name of the product</param>
        /// <param name="description">The products description</param>
        /// <param name="majorVersion">The major versin of the product</param>
        /// <param name="mainSource">The main source of the product, which could be a file, folder, nipkg feed, online feed, etc.</param>
        public SelfContainedProduct(string name, string description, string majorVersion, DeploymentSource mainSource)
            : base(name, description, majorVersion, mainSource)
        {
        }

        /// <summary>
        /// Creates a new instance of the SelfContainedProduct class
        /// </summary>
        /// <param name="name">The friendly name of the product</param>
        /// <param name="description">The products description</param>
        /// <param name="majorVersion">The major versin of the product</param>
        /// <param name="mainPackage">The primary package of the product</param>
        /// <param name="sources">Additional sources for the product, which could be a file, folder, nipkg feed, online feed, etc.</param>
        public SelfContainedProduct(string name, string description, string majorVersion, PackageId mainPackage, IEnumerable<DeploymentSource> sources)
            : base(name, description, majorVersion, mainPackage, sources)
        {
        }
    }
}
