using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;

namespace SelvoNor.Entitlement;

/// <summary>
/// The release this build identifies itself as to the membership website: channel, version and
/// build number, read from the build's assembly metadata. A build without them has no context.
/// </summary>
public sealed record MembershipClientContext(string Channel, string Version, int Build)
{
    /// <summary>
    /// Query parts naming this client, in a fixed order; text values are percent-escaped.
    /// </summary>
    public string PublicQuery =>
        string.Join("&", [
            "platform=" + Uri.EscapeDataString("windows"),
            "client_channel=" + Uri.EscapeDataString(Channel),
            "client_version=" + Uri.EscapeDataString(Version),
            "client_build=" + Build.ToString(CultureInfo.InvariantCulture)
        ]);

    /// <summary>
    /// Dotted three-part version with an optional pre-release tag, e.g. "1.9.0" or "1.9.0-beta.23".
    /// </summary>
    public static bool ValidVersion(string? version) =>
        version is { Length: > 0 and <= 64 } &&
        Regex.IsMatch(version, @"\A\d+\.\d+\.\d+(-[0-9A-Za-z.]+)?\z", RegexOptions.CultureInvariant);

    /// <summary>
    /// Null unless the build carries a known channel, a valid version and a positive build number.
    /// </summary>
    public static MembershipClientContext? Configured() => FromAssembly(typeof(MembershipClientContext).Assembly);

    /// <summary>
    /// The 40-character lowercase commit the build was made from, or null when none is recorded.
    /// </summary>
    public static string? ConfiguredSourceCommit()
    {
        var commit = Metadata(typeof(MembershipClientContext).Assembly, "PririliaSourceCommit");
        return ArtifactBoundLeaseEvidence.LowerHex(commit, 40) ? commit : null;
    }

    internal static MembershipClientContext? FromAssembly(Assembly assembly)
    {
        var channel = Metadata(assembly, "PririliaClientChannel");
        var version = Metadata(assembly, "PririliaClientVersion");
        var rawBuild = Metadata(assembly, "PririliaClientBuild");
        if (channel is not ("direct" or "store") ||
            !ValidVersion(version) ||
            !int.TryParse(rawBuild, NumberStyles.None, CultureInfo.InvariantCulture, out var build) ||
            build <= 0)
        {
            return null;
        }
        return new MembershipClientContext(channel, version!, build);
    }

    private static string? Metadata(Assembly assembly, string key) =>
        assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .FirstOrDefault(item => item.Key == key)?.Value;
}
