using System;
using System.Threading;
using LANTARIX.EFTClient.IPInterface;

namespace Oracle.Bridge
{
    /// <summary>
    /// Hands out the one EFT-Client connection at a time; dispose a client to free it.
    /// </summary>
    public interface IEFTClientIPAsyncFactory
    {
        IEFTClientIPAsync GetClient(ClientPurpose purpose, CancellationToken cancellationToken);

        IEFTClientIPAsync GetClient(TimeSpan timeout, ClientPurpose purpose, CancellationToken cancellationToken);

        event EventHandler<ClientRequestEventArgs> ClientRequested;

        ClientPurpose GetLastRequestPurpose();
    }
}
