/*
 * Outcome of finalizing media: succeeded, failed or timed out.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;

namespace SelvoNor.CoreLogic;

public enum MediaFinalizationStatus
{
    Succeeded,
    Failed,
    TimedOut
}
