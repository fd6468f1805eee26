using System.Text;
using System.Text.RegularExpressions;

namespace SelvoNor.Helpers;

/// <summary>
/// Masks personal data in text that leaves the machine in a diagnostics export: e-mail addresses, IPv4
/// addresses, the Windows user folder name and the user and machine names.
/// </summary>
public static class PiiRedactor
{
    private static readonly Regex Email = new(@"[A-Za-z0-9._%+-]+@[A-Za-z0-9.-]+\.[A-Za-z]{2,}", RegexOptions.Compiled);
    private static readonly Regex Ipv4 = new(@"\b(?:\d{1,3}\.){3}\d{1,3}\b", RegexOptions.Compiled);
    private static readonly Regex UserFolder = new(@"(?<=[\\/]Users[\\/])[^\\/""\r\n]+", RegexOptions.Compiled | RegexOptions.IgnoreCase);

    public static string Redact(string text)
    {
        if (string.IsNullOrEmpty(text)) return text;
        text = Email.Replace(text, "<email>");
        text = Ipv4.Replace(text, "<ip>");
        text = UserFolder.Replace(text, "<user>");
        foreach (var name in new[] { Environment.UserName, Environment.MachineName })
        {
            if (name.Length >= 3) text = Regex.Replace(text, @"\b" + Regex.Escape(name) + @"\b", "<redacted>", RegexOptions.IgnoreCase);
        }
        return text;
    }

    /// <summary>The UTF-8 text of <paramref name="bytes"/>, redacted.</summary>
    public static string RedactBytes(byte[] bytes) => Redact(Encoding.UTF8.GetString(bytes));
}
