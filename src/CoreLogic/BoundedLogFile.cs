using System.Text;

namespace SelvoNor.CoreLogic;

/// <summary>
/// A log file that never grows past a fixed size: when an append would pass it, the file is
/// moved to "&lt;name&gt;.old" (replacing the previous one) and a new file is started.
/// </summary>
public static class BoundedLogFile
{
    public const long MaxBytes = 5 * 1024 * 1024;
    public const int TailBytes = 256 * 1024;

    public static void AppendLines(string path, IEnumerable<string> lines)
    {
        var text = string.Concat(lines.Select(l => l + "\n"));
        var info = new FileInfo(path);
        if (info.Exists && info.Length + Encoding.UTF8.GetByteCount(text) > MaxBytes)
            File.Move(path, path + ".old", overwrite: true);
        File.AppendAllText(path, text);
    }

    /// <summary>Reads at most the last TailBytes of the file, starting at a whole line.</summary>
    public static string ReadTail(string path)
    {
        using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        var start = Math.Max(0, stream.Length - TailBytes);
        stream.Seek(start, SeekOrigin.Begin);
        using var reader = new StreamReader(stream, Encoding.UTF8);
        var text = reader.ReadToEnd();
        if (start > 0)
        {
            var newline = text.IndexOf('\n');
            text = newline < 0 ? string.Empty : text[(newline + 1)..];
        }
        return text;
    }
}
