using System;

namespace NationalInstruments.PackageManagement.Deployment
{
    /// <summary>
    /// Proxy authentication event args
    /// </summary>
    public class ProxyAuthenticationRequiredEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the proxy URL.
        /// </summary>
        public Uri ProxyUrl { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether if the authentication is handled.
        /// </summary>
        public bool Handled { get; set; } = false;
    }
}
