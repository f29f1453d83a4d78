using System.Collections.Generic;
using System.Linq;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Class to manage information about installed TELRAVIK Software.
    /// </summary>
    public class InstalledSoftwareInfo : IInstalledSoftwareInfo
    {
        #region Private Members

        /// <summary>
        /// Each code maps to a list because several installed products can share one code. A key is
        /// only added together with its first item, so no list is ever empty.
        /// </summary>
        private Dictionary<AstGuid, List<Product>> installedProducts;
        private Dictionary<AstGuid, List<Distribution>> installedDistributions;

        #endregion Private Members

        #region Construction

        /// <summary>
        /// Constructor
        /// </summary>
        ///
        public InstalledSoftwareInfo()
        {
            installedProducts = new Dictionary<AstGuid, List<Product>>();
            installedDistributions = new Dictionary<AstGuid, List<Distribution>>();
        }

        #endregion Construction

        #region Public Properties

        /// <summary>
        /// Gets the collection of installed products.
        /// </summary>
        /// <value>The installed products.</value>
        public IEnumerable<Product> InstalledProducts
        {
            get
            {
                // The query is lazy and reads the dictionary each time it is enumerated. A reload
                // while enumerating changes the dictionary underneath it.
                return from x in installedProducts
                       from y in x.Value
                       select y;
            }
        }

        /// <summary>
        /// Gets the collection of installed distributions.
        /// </summary>
        /// <value>The installed distributions.</value>
        public IEnumerable<Distribution> InstalledDistributions
        {
            get
            {
                return from x in installedDistributions
                       from y in x.Value
                       select y;
            }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Gets the installed products for the specified code.
        /// </summary>
        /// <param name="code">The code for which to retrieve the installed products.</param>
        /// <returns>The installed products for the specified code.</returns>
        public IEnumerable<Product> GetInstalledProductsForCode(AstGuid code)
        {
            if (installedProducts.ContainsKey(code))
            {
                // The stored list is returned directly. An unknown code yields an empty sequence
                // rather than null.
                return installedProducts[code];
            }
            else
            {
                return Enumerable.Empty<Product>();
            }
        }

        /// <summary>
        /// Loads the information about installed software.
        /// </summary>
        public void LoadInstalledSoftware()
        {
            // If reading or adding fails partway, both maps are cleared before the exception is
            // rethrown. Callers then see empty collections rather than a partial set.
            try
            {
                using (var utility = new MIFSystemUtility())
                {
                    // A load replaces the previous contents rather than merging with them.
                    installedProducts.Clear();
                    installedDistributions.Clear();

                    foreach (var product in utility.GetInstalledProducts())
                    {
                        this.AddProduct(product);
                    }
                    foreach (var distribution in utility.GetInstalledDistributions())
                    {
                        this.AddDistribution(distribution);
                    }
                }
            }
            catch
            {
                installedProducts.Clear();
                installedDistributions.Clear();
                throw;
            }
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Adds the product.
        /// </summary>
        /// <param name="product">The product.</param>
        protected void AddProduct(Product product)
        {
            RefUtils.Validate(product, nameof(product));
            if (!installedProducts.ContainsKey(product.Code))
            {
                installedProducts.Add(product.Code, new List<Product>());
            }
            installedProducts[product.Code].Add(product);
        }

        /// <summary>
        /// Adds the distribution.
        /// </summary>
        /// <param name="distribution">The distribution.</param>
        protected void AddDistribution(Distribution distribution)
        {
            RefUtils.Validate(distribution, nameof(distribution));
            if (!installedDistributions.ContainsKey(distribution.Id))
            {
                // Distributions are keyed by Id, not Code. Entries sharing an Id collect in one
                // list.
                installedDistributions.Add(distribution.Id, new List<Distribution>());
            }
            installedDistributions[distribution.Id].Add(distribution);
        }

        #endregion Protected Methods
    }
}
