using System;
using System.Collections.Generic;
using System.Linq;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Represents a serial number.
    /// </summary>
    public class SerialNumber
    {
        /// <summary>
        /// Add methods skip null arguments, but AddProducts does not filter null items inside the
        /// sequence.
        /// </summary>
        private List<UpdateInfoLicensedProduct> products;

        /// <summary>
        /// Initializes a new instance of the <see cref="SerialNumber"/> class with a given serial
        /// number and product name.
        /// </summary>
        /// <param name="serialNumber">The serial number.</param>
        /// <param name="productName">The product name.</param>
        public SerialNumber(string serialNumber, string productName)
        {
            this.Number = serialNumber;
            this.ProductName = productName;
            this.Ssp = SerialNumberSspStatus.NotActive;
            // MinValue stands for "no expiry date known".
            this.SspExpires = DateTime.MinValue;
            this.products = new List<UpdateInfoLicensedProduct>();
        }

        /// <summary>
        /// Gets or sets the serial number.
        /// </summary>
        public string Number { get; set; }

        /// <summary>
        /// Gets or sets the product name.
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// Gets or sets the serial number's maintenance status.
        /// </summary>
        public SerialNumberSspStatus Ssp { get; set; }

        /// <summary>
        /// Gets or sets the serial number's maintenance expiration date.
        /// </summary>
        public DateTime SspExpires { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the serial number is registered.
        /// </summary>
        public bool Registered { get; set; }

        /// <summary>
        /// Gets the list of UpdateInfoLicensedProducts associated with this serial number.
        /// </summary>
        public IEnumerable<UpdateInfoLicensedProduct> Products
        {
            get { return this.products; }
        }

        /// <summary>
        /// Adds a new UpdateInfoLicensedProduct to the products list.
        /// </summary>
        /// <param name="product">The UpdateInfoLicensedProduct to add.</param>
        public void AddProduct(UpdateInfoLicensedProduct product)
        {
            if (product != null)
            {
                this.products.Add(product);
            }
        }

        /// <summary>
        /// Adds multiple UpdateInfoLicensedProducts to the products list.
        /// </summary>
        /// <param name="productsToAdd">The UpdateInfoLicensedProducts to add.</param>
        public void AddProducts(IEnumerable<UpdateInfoLicensedProduct> productsToAdd)
        {
            if (productsToAdd != null)
            {
                this.products.AddRange(productsToAdd);
            }
        }

        /// <summary>
        /// Determines whether this serial number is for the given product.
        /// </summary>
        /// <param name="product">The UpdateInfoLicensedProduct to check for serial number equality.</param>
        /// <returns>True if the UpdateInfoLicensedProduct passed in has a serial number, and false if it does not.</returns>
        public bool IsSerialNumberForProduct(UpdateInfoLicensedProduct product)
        {
            // Compares Package with ==, and throws if product is null.
            return this.Products.Any(p => p.Package == product.Package);
        }
    }
}
