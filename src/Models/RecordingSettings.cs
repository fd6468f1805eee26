/*
 * Holds recording output options and a root folder with five subfolders, which SetRootDirectory
 * keeps together; EnsureDirectories then creates them on disk.
 */
namespace SelvoNor.Models;

public sealed class RecordingSettings
{
    /// <summary>默认录屏根：视频 Videos\ElreRio（含子目录 MOV / PNG / Replay / GIF / Logs）。</summary>
    public static string DefaultRoot { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.MyVideos), "ElreRio");

    public string RootDirectory { get; set; } = DefaultRoot;

    /// <summary>
    /// These defaults follow DefaultRoot; setting RootDirectory directly does not move them, and
    /// only SetRootDirectory does.
    /// </summary>
    public string OutputDirectory { get; set; } = Path.Combine(DefaultRoot, "MOV");
    public string ScreenshotDirectory { get; set; } = Path.Combine(DefaultRoot, "PNG");
    public string ReplayDirectory { get; set; } = Path.Combine(DefaultRoot, "Replay");
    public string GifDirectory { get; set; } = Path.Combine(DefaultRoot, "GIF");
    public string LogDirectory { get; set; } = Path.Combine(DefaultRoot, "Logs");

    /// <summary>输出文件名前缀</summary>
    public string FilePrefix { get; set; } = string.Empty;

    public VideoCodec Codec { get; set; }
    public BitrateLevel Bitrate { get; set; } = BitrateLevel.Medium;
    public ContainerFormat Container { get; set; }
    public VideoRateControl RateControl { get; set; }
    /// <summary>Recording frame-rate cap; 0 records at the source rate.</summary>
    public double MaxFps { get; set; }
    public int AudioBitrateKbps { get; set; } = 192;
    public ScreenshotFileFormat ScreenshotFormat { get; set; }
    public int ResolutionLimit { get; set; } = 1;

    public bool OrganizeMediaByDate { get; set; }

    /// <summary>Updates every recording-related path together (MOV, PNG, Replay, GIF, Logs).</summary>
    public void SetRootDirectory(string newRoot)
    {
        // Rejects null, empty and whitespace-only paths before any property changes, so a failed
        // call leaves all six paths as they were.
        if (string.IsNullOrWhiteSpace(newRoot))
        {
            throw new ArgumentException("Root path cannot be empty", nameof(newRoot));
        }

        RootDirectory = newRoot;
        OutputDirectory = Path.Combine(newRoot, "MOV");
        ScreenshotDirectory = Path.Combine(newRoot, "PNG");
        ReplayDirectory = Path.Combine(newRoot, "Replay");
        GifDirectory = Path.Combine(newRoot, "GIF");
        LogDirectory = Path.Combine(newRoot, "Logs");
    }

    public void EnsureDirectories()
    {
        // CreateDirectory also creates missing parents and does nothing for existing folders, so
        // repeated calls are harmless; subfolders pointed outside RootDirectory are created
        // wherever they point.
        Directory.CreateDirectory(RootDirectory);
        Directory.CreateDirectory(OutputDirectory);
        Directory.CreateDirectory(ScreenshotDirectory);
        Directory.CreateDirectory(ReplayDirectory);
        Directory.CreateDirectory(GifDirectory);
        Directory.CreateDirectory(LogDirectory);
    }
}
