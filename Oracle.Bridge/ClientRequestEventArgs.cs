using System;
using LANTARIX.EFTClient.IPInterface;

namespace Oracle.Bridge
{
    /// <summary>
    /// Arguments for when <see cref="IEFTClientIPAsync"/> is requested from the <see cref="EFTClientIPAsyncFactory"/>
    /// </summary>
    public class ClientRequestEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="purpose">See <see cref="ClientPurpose"/></param>
        public ClientRequestEventArgs(ClientPurpose purpose)
        {
            // Purpose is settable, so handlers of ClientRequested can see or change it after
            // construction.
            Purpose = purpose;
        }
        /// <summary>
        /// The purpose for which this client is requested
        /// </summary>
        public ClientPurpose Purpose { get; set; }
    }
}
