/*
 * Exposes the installed products and distributions, a lookup of installed products by AstGuid
 * code, and a method that loads the installed software.
 */
using System.Collections.Generic;

namespace TELRAVIK.UpdateService.Common
{
    public interface IInstalledSoftwareInfo
    {
        IEnumerable<Product> InstalledProducts { get; }
        IEnumerable<Distribution> InstalledDistributions { get; }

        IEnumerable<Product> GetInstalledProductsForCode(AstGuid code);

        void LoadInstalledSoftware();
    }
}
