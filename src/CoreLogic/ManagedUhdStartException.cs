/*
 * Reports a failed managed UHD start with a machine-readable reason and a flag that says whether
 * safe mode should be persisted.
 */
using SelvoNor.Models;
using System;

namespace SelvoNor.CoreLogic
{
    public sealed class ManagedUhdStartException : Exception
    {
        public ManagedUhdStartException(string reason, bool persistSafeMode, string message)
            : this(reason, persistSafeMode, message, null)
        {
        }

        public ManagedUhdStartException(
            string reason,
            bool persistSafeMode,
            string message,
            Exception? innerException)
            : base(message, innerException)
        {
            // A null, empty or whitespace reason falls back to a fixed default code.
            Reason = string.IsNullOrWhiteSpace(reason)
                ? "managed_uhd_start_failed"
                : reason;
            PersistSafeMode = persistSafeMode;
        }

        public string Reason { get; }
        public bool PersistSafeMode { get; }
    }
}
