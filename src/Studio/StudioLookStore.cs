/*
 * Stores validated canonical look bytes as files named by the SHA-256 hex of their content. An id
 * is a custom., online. or monitor. prefix plus that hash. A static lock serialises all saves and
 * reads. The path is rejected if any part of it is a reparse point. Saves are capped in count and
 * total size and written through a temporary file. Reads check the size, the length read and the
 * hash before validating.
 */
using System.Security.Cryptography;
using SelvoNor.Lut;

namespace SelvoNor.Studio;

internal sealed class StudioLookStore(string root)
{
    /// <summary>
    /// Static, so every instance, including each new Default, shares the lock.
    /// </summary>
    private static readonly object Gate = new();
    private const string AppDataFolder = "SelvoNor";
    private readonly string root = root;
    internal static StudioLookStore Default => new(Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        AppDataFolder, "StudioLooks"));
    internal static bool IsStored(string id)
    {
        return id.StartsWith("custom.", StringComparison.Ordinal)
            || id.StartsWith("online.", StringComparison.Ordinal)
            || id.StartsWith("monitor.", StringComparison.Ordinal);
    }

    private string PathFor(string id)
    {
        // The prefix is not part of the file name, so the same bytes saved under different
        // prefixes share one file.
        var hash = id[(id.IndexOf('.') + 1)..];
        // Only 64 lowercase hex characters are allowed, so the id can't add separators or dots to
        // the path.
        if (!IsStored(id) || hash.Length != 64 || !hash.All(static c =>
                c is >= '0' and <= '9' or >= 'a' and <= 'f'))
            throw new InvalidDataException("Invalid scene look address.");
        return Path.Combine(root, hash + ".jdlut");
    }
    private static void CheckPath(string path)
    {
        // Checks every existing component from the full path up to the filesystem root for a
        // symbolic link or junction.
        for (var current = Path.GetFullPath(path); current != null;
             current = Path.GetDirectoryName(current))
        {
            if ((File.Exists(current) || Directory.Exists(current))
                && (File.GetAttributes(current) & FileAttributes.ReparsePoint) != 0)
                throw new InvalidDataException("Linked scene look path.");
        }
    }
    internal string Save(byte[] canonical, bool online, bool monitor = false)
    {
        // The copy keeps later changes by the caller out of the bytes that are validated, hashed
        // and written.
        var bytes = canonical.ToArray();
        StudioPreset.ValidateCanonical(bytes);
        var id = Address(bytes, online, monitor);
        lock (Gate)
        {
            var path = PathFor(id);
            CheckPath(path);
            if (File.Exists(path))
            {
                // An existing file is verified rather than rewritten, and Read throws if its
                // content no longer matches.
                Read(id);
                return id;
            }
            var existing = Directory.Exists(root)
                ? new DirectoryInfo(root).GetFiles("*.jdlut")
                : [];
            // A save is allowed only while there are fewer than 64 stored looks and the total,
            // including the new bytes, stays within 64,000,000 bytes.
            if (existing.Length >= 64
                || existing.Sum(static file => file.Length) + bytes.Length > 64L * 1_000_000L)
                throw new IOException("Scene look library full.");
            Directory.CreateDirectory(root);
            var temp = path + "." + Guid.NewGuid().ToString("N") + ".pending";
            // The unique temporary name in the same folder keeps partial files from appearing
            // under the final name. finally removes the temporary file if the move did not happen.
            try { File.WriteAllBytes(temp, bytes); File.Move(temp, path); }
            finally { if (File.Exists(temp)) File.Delete(temp); }
            return id;
        }
    }
    internal static string Address(byte[] bytes, bool online, bool monitor = false)
    {
        // monitor takes precedence over online.
        return (monitor ? "monitor." : online ? "online." : "custom.")
            + Convert.ToHexString(SHA256.HashData(bytes)).ToLowerInvariant();
    }

    internal byte[] Read(string id)
    {
        lock (Gate)
        {
            var path = PathFor(id);
            CheckPath(path);
            using var stream = File.OpenRead(path);
            if (stream.Length is < 36 or > 3_145_764)
                throw new InvalidDataException("Invalid scene look size.");
            var bytes = new byte[(int)stream.Length];
            stream.ReadExactly(bytes);
            // An extra byte would mean the file grew during the read.
            if (stream.ReadByte() != -1
                || !id.EndsWith(Convert.ToHexString(SHA256.HashData(bytes)).ToLowerInvariant(),
                                StringComparison.Ordinal))
                throw new InvalidDataException("Scene look content changed.");
            StudioPreset.ValidateCanonical(bytes);
            return bytes;
        }
    }
}
