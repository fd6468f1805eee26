/*
 * Waits for a recording and its companion task, then returns the destination path only if the save
 * check passes and the file exists; any failure gives null.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace SelvoNor.Studio;

internal static class StudioRecordingReceipt
{
    internal static async Task<string?> WaitForSavedAsync(
        string destination,
        Task recording,
        Task companion,
        Func<bool> isSaved)
    {
        try
        {
            await Task.WhenAll(recording, companion).ConfigureAwait(false);
            return isSaved() && File.Exists(destination) ? destination : null;
        }
        catch
        {
            return null;
        }
    }
}
