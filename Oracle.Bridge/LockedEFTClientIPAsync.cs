/*
 * Allows only one live EFT client in the process, using a static semaphore with a single slot.
 * Create takes the slot before constructing an instance, and only Dispose(true) gives it back. The
 * finalizer path calls Dispose(false), which skips the release, so an instance that is never
 * disposed keeps the slot held.
 */
using System;
using System.Threading;
using LANTARIX.EFTClient.IPInterface;

namespace Oracle.Bridge
{
    /// <summary>
    /// Dispose to release <see cref="IEFTClientIPAsync"/> singleton lock
    /// </summary>
    public sealed class LockedEFTClientIPAsync : EFTClientIPAsync
    {
        private static SemaphoreSlim ClientLock { get; } = new SemaphoreSlim(1, 1);

        private bool _disposed = false;

        private LockedEFTClientIPAsync()
        {
        }

        public static IEFTClientIPAsync Create(CancellationToken cancellationToken)
        {
            return Create(Timeout.InfiniteTimeSpan, cancellationToken);
        }

        public static IEFTClientIPAsync Create(TimeSpan timeout, CancellationToken cancellationToken)
        {
            // Wait returns false when the timeout elapses and throws OperationCanceledException
            // when the token is cancelled.
            if (!ClientLock.Wait(timeout, cancellationToken))
            {
                throw new SynchronizationLockException("Existing EFTClientIPWrapperAsync initialized. Check all instances for 'using' keyword");
            }

            return new LockedEFTClientIPAsync();
        }

        protected override void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                ClientLock.Release();
                // _disposed is set only here, so a second Dispose(true) returns early and cannot
                // release the slot twice.
                _disposed = true;
            }

            base.Dispose(disposing);
        }

        ~LockedEFTClientIPAsync()
        {
            Dispose(false);
        }
    }
}
