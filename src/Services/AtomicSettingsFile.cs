using SelvoNor.Helpers;

namespace SelvoNor.Services;

/// <summary>
/// Replaces a settings file as a whole: the text goes to a temporary file beside it, which is then
/// moved over the old one, so a reader sees either the old or the new content, never a torn write.
/// </summary>
internal static class AtomicSettingsFile
{
    /// <summary>False when the file could not be written; the old file is then left as it was.</summary>
    public static bool Write(string path, string contents)
    {
        var temp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllText(temp, contents);
            File.Move(temp, path, overwrite: true);
            return true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Logger.Log("Settings", $"WARN {Path.GetFileName(path)} not saved: {ex.GetType().Name}");
            try { File.Delete(temp); } catch (Exception cleanup) when (cleanup is IOException or UnauthorizedAccessException) { }
            return false;
        }
    }
}
