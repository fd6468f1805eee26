/*
 * Loads a JSON manifest describing an external five-point landmark model, checks its metadata, and
 * confirms that the model and notice files beside it have the declared size, SHA-256 hashes and
 * license text; nothing is downloaded. TryLoadBundle reads and deserializes the manifest, then
 * hands it and the manifest's directory to TryValidateBundle. TryValidateBundle returns the first
 * failing check as a short reason code, and sets the model path only when every check passes.
 * TryResolve keeps bundle files inside that directory, while HashMatches and Hex check content and
 * hash formats.
 */
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SelvoNor.CoreLogic;

/// <summary>外部モデルの製造元、ライセンス、ハッシュ。ダウンロードはしない。</summary>
internal sealed record PortraitLandmarkModelManifest(
    int ContractVersion,
    bool Active,
    string ProviderId,
    string RuntimeId,
    string RuntimeVersion,
    string RuntimeLicenseSpdx,
    string RuntimeNoticeFile,
    string RuntimeNoticeSha256,
    string ModelFile,
    long ModelBytes,
    string ModelSha256,
    string LicenseSpdx,
    string NoticeFile,
    string NoticeSha256,
    string UpstreamCommit,
    string UpstreamUrl,
    bool OfflineOnly,
    int MaxInputDimension,
    int LandmarkCount);

internal static class PortraitLandmarkModelGate
{
    /// <summary>
    /// 5 MiB, i.e. 5,242,880 bytes; the declared ModelBytes must fall within 1 to this value before
    /// any file is opened.
    /// </summary>
    internal const long MaxModelBytes = 5L * 1024 * 1024;

    internal static bool TryLoadBundle(
        string manifestPath,
        out PortraitLandmarkModelManifest? manifest,
        out string? modelPath,
        out string reason)
    {
        manifest = null;
        modelPath = null;
        // Preset so the early return for a missing file reports this code.
        reason = "manifest_missing";
        try
        {
            var full = Path.GetFullPath(manifestPath);
            if (!File.Exists(full)) return false;
            manifest = JsonSerializer.Deserialize<PortraitLandmarkModelManifest>(
                File.ReadAllText(full),
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            if (manifest is null) { reason = "manifest_invalid"; return false; }
            // TryValidateBundle runs inside this try, so an I/O or access error while hashing or
            // reading bundle files is also reported as manifest_unreadable.
            return TryValidateBundle(Path.GetDirectoryName(full)!, manifest, out modelPath, out reason);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException
            or JsonException or ArgumentException)
        {
            reason = "manifest_unreadable";
            return false;
        }
    }

    /// <summary>
    /// Checks run in a fixed order: metadata, then path containment, then existence, then size,
    /// hash and license text. Each step returns its own reason code, and modelPath stays null
    /// unless all pass.
    /// </summary>
    internal static bool TryValidateBundle(
        string root,
        PortraitLandmarkModelManifest manifest,
        out string? modelPath,
        out string reason)
    {
        modelPath = null;
        if (!manifest.Active) { reason = "inactive"; return false; }
        // The runtime must fit one of two profiles: the OS component with empty runtime notice
        // fields, or onnxruntime under MIT with a 64-digit hex notice hash. Only the second needs
        // a runtime notice file later.
        var runtimeIsOs = manifest.RuntimeId == "windows-ai-machine-learning"
            && manifest.RuntimeLicenseSpdx == "OS-COMPONENT"
            && string.IsNullOrEmpty(manifest.RuntimeNoticeFile)
            && string.IsNullOrEmpty(manifest.RuntimeNoticeSha256);
        var runtimeIsLicensed = manifest.RuntimeId == "onnxruntime"
            && manifest.RuntimeLicenseSpdx == "MIT"
            && Hex(manifest.RuntimeNoticeSha256, 64);
        // Any single failing condition gives metadata_invalid. The limits are contract version 1,
        // input dimension 1 to 320, exactly 5 landmarks, 64-hex-digit hashes, a 40-hex-digit
        // commit, no '*' in the runtime version, and an absolute https upstream URL.
        var invalid = manifest.ContractVersion != 1
            || string.IsNullOrWhiteSpace(manifest.ProviderId)
            || manifest.RuntimeId is not ("windows-ai-machine-learning" or "onnxruntime")
            || string.IsNullOrWhiteSpace(manifest.RuntimeVersion)
            || manifest.RuntimeVersion.Contains('*')
            || !(runtimeIsOs || runtimeIsLicensed)
            || !manifest.OfflineOnly
            || manifest.MaxInputDimension is < 1 or > 320
            || manifest.LandmarkCount != 5
            // 未知サイズを先にバッファへ入れない。境界はサイズ、内容はハッシュで検証する。
            || manifest.ModelBytes is < 1 or > MaxModelBytes
            || !Hex(manifest.ModelSha256, 64)
            || !Hex(manifest.NoticeSha256, 64)
            || !Hex(manifest.UpstreamCommit, 40)
            || manifest.LicenseSpdx != "MIT"
            || !Uri.TryCreate(manifest.UpstreamUrl, UriKind.Absolute, out var upstream)
            || upstream.Scheme != Uri.UriSchemeHttps;
        if (invalid) { reason = "metadata_invalid"; return false; }
        if (!TryResolve(root, manifest.ModelFile, out var model)
            || !TryResolve(root, manifest.NoticeFile, out var notice))
        { reason = "path_invalid"; return false; }
        string? runtimeNotice = null;
        // runtimeNotice is resolved only for the licensed runtime; otherwise it stays null and
        // every later runtime-notice check is skipped.
        if (runtimeIsLicensed && !TryResolve(root, manifest.RuntimeNoticeFile, out runtimeNotice))
        { reason = "path_invalid"; return false; }
        if (!File.Exists(model)) { reason = "model_missing"; return false; }
        if (!File.Exists(notice)) { reason = "notice_missing"; return false; }
        if (runtimeIsLicensed && !File.Exists(runtimeNotice)) { reason = "runtime_notice_missing"; return false; }
        var info = new FileInfo(model);
        // The length comparison runs first, so a file of the wrong size is rejected without
        // hashing it.
        if (info.Length != manifest.ModelBytes
            || !HashMatches(model, manifest.ModelSha256)) { reason = "model_mismatch"; return false; }
        // Besides the hash, the notice must contain "MIT License" with exact case.
        if (!HashMatches(notice, manifest.NoticeSha256)
            || !File.ReadAllText(notice).Contains("MIT License", StringComparison.Ordinal))
        { reason = "notice_mismatch"; return false; }
        if (runtimeIsLicensed
            && (!HashMatches(runtimeNotice!, manifest.RuntimeNoticeSha256)
                || !File.ReadAllText(runtimeNotice!).Contains("MIT License", StringComparison.Ordinal)))
        { reason = "runtime_notice_mismatch"; return false; }
        modelPath = model;
        reason = "ready";
        return true;
    }

    /// <summary>
    /// Blank or rooted relative paths are refused. For root "/b/m" and relative "../m2/a", the full
    /// path "/b/m2/a" does not start with scope "/b/m/", so it is rejected.
    /// </summary>
    private static bool TryResolve(string root, string relative, out string full)
    {
        full = "";
        if (string.IsNullOrWhiteSpace(root)
            || string.IsNullOrWhiteSpace(relative)
            || Path.IsPathRooted(relative)) return false;
        try
        {
            // The trailing separator is trimmed and then one is added back, so roots with or
            // without a trailing slash give the same scope, and a sibling such as "/b/m2" cannot
            // pass as a prefix match.
            var scope = Path.GetFullPath(root).TrimEnd(
                Path.DirectorySeparatorChar,
                Path.AltDirectorySeparatorChar)
                + Path.DirectorySeparatorChar;
            full = Path.GetFullPath(Path.Combine(scope, relative));
            return full.StartsWith(scope, StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception ex) when (ex is ArgumentException
            or NotSupportedException or PathTooLongException)
        { return false; }
    }

    private static bool HashMatches(string path, string expected)
    {
        using var sha = SHA256.Create();
        using var stream = File.OpenRead(path);
        // Convert.ToHexString yields uppercase, so the comparison ignores case and lowercase
        // manifest hashes still match.
        return string.Equals(
            Convert.ToHexString(sha.ComputeHash(stream)),
            expected,
            StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// A null value fails because null?.Length never equals length; both uppercase and lowercase
    /// hex digits are accepted.
    /// </summary>
    private static bool Hex(string? value, int length)
        => value?.Length == length && value.All(char.IsAsciiHexDigit);
}

/// <summary>採用済み制作用と候補を分ける。候補はリポジトリへ追加されたときだけ登録する。</summary>
internal static class PortraitLandmarkModelCandidates
{
    /// <summary>
    /// Active is false, so TryValidateBundle returns "inactive" for this candidate before any other
    /// check.
    /// </summary>
    internal static PortraitLandmarkModelManifest YuNet2023March { get; } = new(
        1, false,
        "opencv-yunet-5pt", "unselected", "", "", "", "",
        "face_detection_yunet_2023mar.onnx",
        232589, "8f2383e4dd3cfbb4553ea8718107fc0423210dc964f9f4280604804ed2552fa4",
        "MIT", "YUNET-LICENSE.txt",
        "c83b8120c50ccbd4c4f96edf53141bdd566ebb8f8e9227e415326aa1b1aba958",
        "47534e27c9851bb1128ccc0102f1145e27f23f98",
        "https://github.com/opencv/opencv_zoo/tree/47534e27c9851bb1128ccc0102f1145e27f23f98/models/face_detection_yunet",
        true, 320, 5);
}
