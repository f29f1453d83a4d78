/*
 * A concrete DeployableProduct that adds no behaviour: both constructors pass their arguments
 * unchanged to the base, taking either one main source or a main package with a list of sources.
 */
using System.Collections.Generic;
using NationalInstruments.PackageManagement.Core;

namespace NationalInstruments.PackageManagement.Deployment
{
    public class DynamicProduct : DeployableProduct
    {
        public DynamicProduct(string name, string description, string majorVersion, DeploymentSource mainSource) : base(name, description, majorVersion, mainSource)
        {
        }

        public DynamicProduct(string name, string description, string majorVersion, PackageId mainPackage, IEnumerable<DeploymentSource> sources) : base(name, description, majorVersion, mainPackage, sources)
        {
        }
    }
}
