/*
 * Hands out EFT client instances and records why each one was requested. Each GetClient call first
 * stores the purpose and raises ClientRequested, then waits on the shared lock in
 * LockedEFTClientIPAsync. The purpose is therefore recorded even when getting the client later
 * times out or is cancelled.
 */
using System;
using System.Threading;
using LANTARIX.EFTClient.IPInterface;

namespace Oracle.Bridge
{
    internal class EFTClientIPAsyncFactory : IEFTClientIPAsyncFactory
    {
        private ClientPurpose LastClientRequestPurpose { get; set; } = ClientPurpose.Unspecified;

        public IEFTClientIPAsync GetClient(ClientPurpose purpose, CancellationToken cancellationToken)
        {
            // Without a timeout, the call waits for the lock until it is obtained or the token is
            // cancelled.
            return GetClient(Timeout.InfiniteTimeSpan, purpose, cancellationToken);
        }

        public IEFTClientIPAsync GetClient(TimeSpan timeout, ClientPurpose purpose, CancellationToken cancellationToken)
        {
            OnClientRequested(purpose);
            return LockedEFTClientIPAsync.Create(timeout, cancellationToken);
        }

        /// <summary>
        /// Raised for each request made to <see cref="IEFTClientIPAsync"/> interface
        /// </summary>
        public event EventHandler<ClientRequestEventArgs> ClientRequested;

        public ClientPurpose GetLastRequestPurpose()
        {
            return LastClientRequestPurpose;
        }

        protected virtual void OnClientRequested(ClientPurpose purpose)
        {
            LastClientRequestPurpose = purpose;
            // The purpose is stored before handlers run, so a handler that calls
            // GetLastRequestPurpose already sees this request's purpose.
            ClientRequested?.Invoke(this, new ClientRequestEventArgs(purpose));
        }
    }
}
