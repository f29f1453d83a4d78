using System;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Product class contains information about a product.
    /// </summary>
    public class Product : IEquatable<Product>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Product"/> class.
        /// </summary>
        /// <param name="code">Product identification information. Used as DisplayName in Control Panel.</param>
        /// <param name="version">Product version Used as DisplayVersion in Control Panel.</param>
        /// <param name="sxs">set to true if the product supports sxs.</param>
        /// <param name="sxsMinVer">min version that sxs will permit installed.</param>
        public Product(AstGuid code, AstVersion version, bool sxs, AstVersion sxsMinVer)
        {
            this.Code = code;
            this.Version = version;
            this.SxS = sxs;
            this.SxSMinVer = sxsMinVer;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Product"/> class.
        /// </summary>
        /// <param name="code">Product identification.</param>
        /// <param name="version">Product version.</param>
        /// <param name="sxs">set to true if the product supports sxs.</param>
        /// <param name="sxsMinVer">min version that sxs will permit installed.</param>
        public Product(string code, string version, bool sxs, string sxsMinVer)
            : this(new AstGuid(code), new AstVersion(version), sxs, new AstVersion(sxsMinVer))
        {
        }

        /// <summary>
        /// Gets the product's code.
        /// </summary>
        public AstGuid Code { get; }

        /// <summary>
        /// Gets the version of the product.
        /// </summary>
        public AstVersion Version { get; }

        /// <summary>
        /// Gets a value indicating whether SxS is supported for this product.
        /// </summary>
        public bool SxS { get; }

        /// <summary>
        /// Gets the lowest version of this product that supports SxS.
        /// </summary>
        public AstVersion SxSMinVer { get; }

        /// <summary>
        /// Compares a specified product to this instance.
        /// </summary>
        /// <param name="other">Product to compare against this instance.</param>
        /// <returns>true if the values of those two products are equal; otherwise false.</returns>
        public bool Equals(Product other)
        {
            // Only Code and Version take part; SxS flags do not affect equality.
            return other != null && this.Code == other.Code && this.Version == other.Version;
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">Object to compare against this instance.</param>
        /// <returns>true if the specified Object is a Product equal to this one; otherwise false.</returns>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as Product);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A 32-bit signed integer hash code.</returns>
        public override int GetHashCode()
        {
            // Built from the same two fields as Equals. Integer overflow wraps silently, which is
            // harmless for a hash.
            return 17 * (this.Code.GetHashCode() + 23) * (this.Version.GetHashCode() + 23);
        }
    }
}
