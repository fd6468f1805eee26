using System;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Pure URI policy for the embedded official WeChat login. Keep this outside
/// MainWindow so the WebView2 security gate remains independent of WinUI.
/// </summary>
public static class WeChatNavigationPolicy
{
    /// <summary>Decode a query parameter exactly once, without Uri normalization.</summary>
    public static string? QueryValue(Uri uri, string name)
    {
        string? found = null;
        // The raw query is split by hand so each part is unescaped once; a name with no '=' yields
        // an empty value.
        foreach (var pair in uri.Query.TrimStart('?').Split(
            '&', StringSplitOptions.RemoveEmptyEntries))
        {
            var split = pair.IndexOf('=');
            try
            {
                // Malformed escapes throw UriFormatException, which rejects the whole query.
                var key = Uri.UnescapeDataString((split < 0 ? pair : pair[..split])
                    .Replace('+', ' '));
                var value = split < 0 ? "" : Uri.UnescapeDataString(pair[(split + 1)..]
                    .Replace('+', ' '));
                if (!string.Equals(key, name, StringComparison.OrdinalIgnoreCase)) continue;
                // A repeated name yields null, so neither copy can be the one trusted.
                if (found is not null) return null; // duplicate semantics are rejected
                found = value;
            }
            catch (UriFormatException) { return null; }
        }
        return found;
    }

    /// <summary>
    /// Accept only the loopback exchange callback, our exact login server, or
    /// a no-credential HTTPS continuation on an official WeChat host. The
    /// WeChat host exception makes relative redirects such as
    /// `https://mp.weixin.qq.com/...` valid; never use Contains()/EndsWith()
    /// here because lookalikes such as `evil.com.mp.weixin.qq.com` must fall
    /// through to the default browser.
    /// </summary>
    public static bool Allows(Uri uri, Uri accountOrigin, Uri callback)
    {
        if (!uri.IsAbsoluteUri || !string.IsNullOrEmpty(uri.UserInfo)) return false;
        // about:blank is allowed, for example as an initial blank page.
        if (uri.Scheme == "about" && uri.AbsoluteUri == "about:blank") return true;
        // Plain HTTP is allowed only for the loopback callback on its exact port and path.
        if (uri.Scheme == "http") return uri.Host == "127.0.0.1"
                                          && uri.Port == callback.Port
                                          && uri.AbsolutePath == "/callback";
        if (uri.Scheme != "https") return false;
        // Even an allowed host is refused on a non-default HTTPS port.
        if (!uri.IsDefaultPort) return false;
        return uri.Host.Equals(accountOrigin.Host, StringComparison.OrdinalIgnoreCase)
               || uri.Host.Equals("open.weixin.qq.com", StringComparison.OrdinalIgnoreCase)
               || uri.Host.Equals("mp.weixin.qq.com", StringComparison.OrdinalIgnoreCase);
    }
}
