/*
 * Chooses and lists media files, optionally inside per-day subfolders, while skipping dot-named,
 * hidden and reparse-point entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SelvoNor.CoreLogic;

public static class MediaFolderStorage
{
    public static string OutputDirectory(string baseDirectory, bool enabled, DateTimeOffset? localDate = null)
    {
        // When date folders are disabled, the base directory is returned without touching the
        // disk.
        if (!enabled) return baseDirectory;
        var path = Path.Combine(baseDirectory, MediaDatePolicy.FolderName(localDate ?? DateTimeOffset.Now));
        try
        {
            // An existing link at the day path sends output back to the base directory.
            if ((Directory.Exists(path) || File.Exists(path)) && IsLink(path))
                return baseDirectory;

            Directory.CreateDirectory(path);
            // Checked again after creation in case a link appeared at the path.
            if (IsLink(path)) return baseDirectory;

            // A uniquely named probe created with CreateNew, written and deleted, confirms the
            // folder is writable before it is returned.
            var probe = Path.Combine(path, ".pririlia-date-probe-" + Guid.NewGuid().ToString("N"));
            using (var f = new FileStream(probe, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                f.WriteByte(0);
            File.Delete(probe);
            return path;
        }
        catch (IOException) { return baseDirectory; }
        catch (UnauthorizedAccessException) { return baseDirectory; }
    }

    public static IEnumerable<string> Files(string baseDirectory)
    {
        var children = Children(baseDirectory);
        var files = children.Where(IsRegularFile).ToList();
        // Only real, non-link directories with valid date names are searched one level deep.
        foreach (var directory in children.Where(path =>
            Directory.Exists(path) && !IsLink(path) && MediaDatePolicy.IsDateFolder(Path.GetFileName(path))))
            files.AddRange(Children(directory).Where(IsRegularFile));
        return files;
    }

        private static string[] Children(string directory)
        {
            try { return Directory.GetFileSystemEntries(directory).Where(path => !Path.GetFileName(path).StartsWith(".") && !IsHidden(path)).ToArray(); }
            catch (IOException) { return Array.Empty<string>(); }
            catch (UnauthorizedAccessException) { return Array.Empty<string>(); }
        }
        /// <summary>
        /// Unreadable attributes count as hidden, so those entries are skipped.
        /// </summary>
        private static bool IsHidden(string path) { try { return (File.GetAttributes(path) & FileAttributes.Hidden) != 0; } catch (IOException) { return true; } catch (UnauthorizedAccessException) { return true; } }
        private static bool IsRegularFile(string path) => File.Exists(path) && !IsLink(path);
        /// <summary>
        /// Unreadable attributes count as a link, so the caller falls back or skips.
        /// </summary>
        private static bool IsLink(string path) { try { return (File.GetAttributes(path) & FileAttributes.ReparsePoint) != 0; } catch (IOException) { return true; } catch (UnauthorizedAccessException) { return true; } }
}
