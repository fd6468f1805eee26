/*
 * Publishes a finished recording by moving a randomly named pending file onto its requested final
 * path. Create fixes both paths up front and places the pending file in the final file's
 * directory. PublishIfCompleted later moves it, and on a name clash it picks a new name instead of
 * overwriting.
 */
namespace SelvoNor.CoreLogic;

public sealed record RecordingFileAdmission(string PendingPath, string FinalPath);

/// <summary>
/// Deterministic recording admission/publication. Callers may expose only the published path,
/// and only after the encoder has accepted its pending artifact.
/// </summary>
public static class RecordingFilePublication
{
    public static RecordingFileAdmission Create(string finalPath)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(finalPath);
        // Relative paths are resolved against the current directory at this call, so both returned
        // paths are absolute.
        var destination = System.IO.Path.GetFullPath(finalPath);
        var directory = System.IO.Path.GetDirectoryName(destination)!;
        // The pending name is 32 hex digits plus ".pending.mp4" in the destination directory, so
        // publishing is a rename within one directory.
        return new RecordingFileAdmission(
            System.IO.Path.Combine(directory, $"{Guid.NewGuid():N}.pending.mp4"),
            destination);
    }

    public static string? PublishIfCompleted(RecordingFileAdmission admission, bool completed)
    {
        ArgumentNullException.ThrowIfNull(admission);
        // An incomplete recording leaves the pending file in place and returns null.
        if (!completed)
        {
            return null;
        }

        // Never replace another recording; pick a unique name instead.
        var destination = admission.FinalPath;
        while (true)
        {
            try
            {
                // File.Move without overwrite fails if the destination exists. Only that case is
                // caught, so a missing pending file or any other I/O error propagates.
                File.Move(admission.PendingPath, destination);
                return destination;
            }
            catch (IOException) when (File.Exists(destination))
            {
                var directory = System.IO.Path.GetDirectoryName(admission.FinalPath)!;
                var stem = System.IO.Path.GetFileNameWithoutExtension(admission.FinalPath);
                var extension = System.IO.Path.GetExtension(admission.FinalPath);
                // Example: if "clip.mp4" is taken, the next try is "clip-" plus 32 hex digits plus
                // ".mp4"; the loop repeats until a move succeeds.
                destination = System.IO.Path.Combine(directory, $"{stem}-{Guid.NewGuid():N}{extension}");
            }
        }
    }
}
