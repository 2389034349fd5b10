/*
 * Holds the two plate counts that GetServiceStatus copies into a ServerStatus: a running total
 * that only grows, and a pending count that callers overwrite.
 */
using System.Threading;
using VideoOS.LPR.Common.WCF.DataContracts;

namespace VideoOS.LPR.Server
{
    /// <summary>
    /// Counts the plates the service has read, for GetStatus.
    /// </summary>
    internal class StatusManager
    {
        private long _totalDetectedLicensePlates;
        private int _pendingDetectedLicensePlates;

        internal void IncrementTotalDetectedLicensePlates()
        {
            // Interlocked keeps increments from several camera threads from being lost, and
            // Interlocked.Read returns a whole 64-bit value even in a 32-bit process.
            Interlocked.Increment(ref _totalDetectedLicensePlates);
        }

        internal void SetPendingDetectedLicensePlates(int pendingDetectedLicensePlates)
        {
            _pendingDetectedLicensePlates = pendingDetectedLicensePlates;
        }

        internal ServerStatus GetServiceStatus()
        {
            return new ServerStatus
            {
                TotalDetectedLicensePlates = Interlocked.Read(ref _totalDetectedLicensePlates),
                PendingDetectedLicensePlates = _pendingDetectedLicensePlates
            };
        }
    }
}
