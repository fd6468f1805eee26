using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Linq;
using Microsoft.Windows.ApplicationModel.Resources;

using SelvoNor.CoreLogic;

namespace SelvoNor.Helpers;

/// <summary>
/// Shortened alias for <see cref="L10n"/> used in XAML {x:Bind loc:L.Get(...)}.
/// Usage in XAML: Text="{x:Bind loc:L.Get('nav.capture_label')}"
/// </summary>
[SuppressMessage("Naming", "CA1724:The name of basic C# type shouldn't be used as the base name of a type.", Justification = "Kept for XAML x:Bind compatibility.")]
public static class L
{
    /// <summary>Get a localized string. Key uses dots; we convert to slashes for ResourceLoader.</summary>
    public static string Get(string key)
    {
        // Null or empty is returned unchanged and never reaches the lookup.
        if (string.IsNullOrEmpty(key)) return key;
        // Dotted keys map to slash keys; e.g. "nav.capture_label" becomes "nav/capture_label".
        return L10n.L(key.Replace('.', '/'));
    }

    /// <summary>Get a localized string with String.Format arguments.</summary>
    public static string Get(string key, params object[] args)
    {
        if (string.IsNullOrEmpty(key)) return key;
        return L10n.L(key.Replace('.', '/'), args);
    }
}

/// <summary>
/// Localization helper. Strings are read directly from
/// Strings/{lang}/Resources.resw; when that yields nothing, the PRI
/// ResourceManager and then ResourceLoader are tried, and finally the
/// English .resw.
/// </summary>
public static class L10n
{
    private static Microsoft.Windows.ApplicationModel.Resources.ResourceLoader _loader;
    [SuppressMessage("Usage", "CA2213:Disposable fields should be disposed", Justification = "Language-switch managed PRI source is process-lifetime.")]
    private static ResourceManager _resourceManager;
    private static ResourceMap _resourceMap;
    private static ResourceContext _resourceContext;
    // English context for keys missing from the active locale.
    private static ResourceContext _fallbackEnContext;
    private static Dictionary<string, string> _dict;
    private static bool _loaderTried = false;
    private static string _accountLanguage;
    /// <summary>
    /// Flag set by Interlocked.Exchange so the override failure is logged only once per process.
    /// </summary>
    private static int _primaryOverrideFailureLogged;
    /// <summary>
    /// Counts Sentry reports; only the first ten missing keys are sent.
    /// </summary>
    private static int _reportedTelemetryMissingCount;
    /// <summary>Sets the account language (null clears it) and reloads
    /// the strings when it changes.</summary>
    public static void ApplyAccountLanguage(string language)
    {
        // Values that are not account values are ignored outright; null passes and clears the
        // account language.
        if (language != null && !LanguageResolver.IsAccountValue(language))
        {
            return;
        }
        // Same value means no reload and no LanguageChanged event.
        if (string.Equals(System.Threading.Volatile.Read(ref _accountLanguage), language, StringComparison.Ordinal))
        {
            return;
        }
        System.Threading.Volatile.Write(ref _accountLanguage, language);
        Refresh();
    }

    /// <summary>
    /// Fires after every <see cref="Refresh"/> with the dictionary already
    /// reloaded, so views holding composed strings can re-apply their text.
    /// </summary>
    public static event Action LanguageChanged;

    private static void EnsureInitialized()
    {
        // Any loaded backend counts as initialized; an empty dictionary alone does not, so the
        // resw load is retried.
        if (_loader != null || _resourceContext != null || (_dict != null && _dict.Count > 0)) return;

        string lang = GetCurrentLanguage();

        // Primary path: read .resw directly from AppX layout. No PRI dep required.
        LoadReswDictionary(lang);
        // Once a non-empty resw dictionary is loaded, the PRI and loader paths are never set up.
        if (_dict != null && _dict.Count > 0) return; // we have strings, we're done

        // Fallback: try ResourceManager (the .resources.pri). If that fails,
        // fall back to ResourceLoader.
        if (!_loaderTried)
        {
            _loaderTried = true;
            ConfigurePriFallback(lang);
        }
    }

    private static void ConfigurePriFallback(string lang)
    {
        // Languages not open for launch use English resources, matching the resw path.
        if (!LaunchLanguages.IsOpen(lang)) lang = "en";
        try
        {
            // Manager and map are created once and reused across refreshes; only the contexts are
            // rebuilt.
            _resourceManager ??= new ResourceManager();
            _resourceMap ??= _resourceManager.MainResourceMap.TryGetSubtree("Resources")
                ?? _resourceManager.MainResourceMap;
            var ctx = _resourceManager.CreateResourceContext();
            ctx.QualifierValues["Language"] = lang;
            _resourceContext = ctx;
            // A separate English context exists only when the active language is not English, so
            // TryGetFromPri does not query English twice.
            if (!string.Equals(lang, "en", System.StringComparison.OrdinalIgnoreCase))
            {
                var enCtx = _resourceManager.CreateResourceContext();
                enCtx.QualifierValues["Language"] = "en";
                _fallbackEnContext = enCtx;
            }
            else
            {
                _fallbackEnContext = null;
            }
            // Probe with known keys.
            var probe = TryGetFromPri("app/name")
                     ?? TryGetFromPri("desktop_menu/file");
            if (!string.IsNullOrEmpty(probe))
            {
                Logger.Log("L10n", $"PRI ResourceManager OK (lang={lang}, probe={probe})");
                return;
            }
            Logger.Log("L10n", "PRI ResourceManager probe empty (lang=" + lang + "); trying ResourceLoader");
        }
        catch (Exception ex)
        {
            Logger.Log("L10n", "PRI ResourceManager unavailable: " + ex.Message);
            // Contexts are cleared on failure so L skips the PRI path.
            _resourceContext = null;
            _fallbackEnContext = null;
        }
        try
        {
            var loader = new Microsoft.Windows.ApplicationModel.Resources.ResourceLoader();
            var test = loader.GetString("app/name");
            // The loader is kept only if it returns text for the probe key.
            if (!string.IsNullOrEmpty(test))
            {
                _loader = loader;
                Logger.Log("L10n", $"ResourceLoader OK (lang={lang}, test={test})");
            }
        }
        catch (Exception ex)
        {
            Logger.Log("L10n", "ResourceLoader unavailable: " + ex.Message);
        }
    }

    private static string TryGetFromPri(string key)
    {
        var map = _resourceMap;
        var ctx = _resourceContext;
        // No map or context means the PRI path was never set up or failed.
        if (map == null || ctx == null) return null;
        try
        {
            var cand = map.TryGetValue(key, ctx);
            if (cand != null && !string.IsNullOrEmpty(cand.ValueAsString))
                return cand.ValueAsString;
        }
        catch { }
        // Fall back to English if the active locale is missing a string.
        var en = _fallbackEnContext;
        if (en != null)
        {
            try
            {
                // Failures in either lookup are swallowed so a bad entry cannot throw into L.
                var cand = map.TryGetValue(key, en);
                if (cand != null && !string.IsNullOrEmpty(cand.ValueAsString))
                    return cand.ValueAsString;
            }
            catch { }
        }
        return null;
    }

    /// <summary>
    /// Current display language: account language first; a persisted
    /// account value second; otherwise resolved from the app language
    /// override, the persisted setting and the UI culture.
    /// </summary>
    public static string GetCurrentLanguage()
    {
        var account = System.Threading.Volatile.Read(ref _accountLanguage);
        // An account language wins over the override, setting and culture.
        if (account != null) return LanguageResolver.Rendered(account, System.Globalization.CultureInfo.CurrentUICulture.Name);
        string primary = null;
        try
        {
            primary = Windows.Globalization.ApplicationLanguages.PrimaryLanguageOverride;
        }
        catch (Exception ex)
        {
            // Logged on the first failure only; later failures fall through silently.
            if (System.Threading.Interlocked.Exchange(ref _primaryOverrideFailureLogged, 1) == 0)
            {
                Logger.Log("L10n", "PrimaryLanguageOverride unavailable; using persisted/culture fallback: " + ex.Message);
            }
        }
        string persisted = null;
        // Empty string when the setting is absent; on exception persisted stays null.
        try { persisted = AppSettings.Instance.Get("AppLanguage", ""); }
        catch (Exception ex) { Logger.Log("L10n", "Persisted language unavailable: " + ex.Message); }
        // A persisted account value is rendered as-is.
        if (LanguageResolver.IsAccountValue(persisted)) return LanguageResolver.Rendered(persisted, System.Globalization.CultureInfo.CurrentUICulture.Name);
        return LanguageResolver.Resolve(primary, persisted, System.Globalization.CultureInfo.CurrentUICulture.Name);
    }

    /// <summary>Load ALL strings from the .resw — plain XML, no PRI dependency.
    /// Stored in a simple Dictionary for fast lookup.</summary>
    private static void LoadReswDictionary(string lang)
    {
        // Replaced before any check, so a missing or bad file leaves an empty dictionary and
        // EnsureInitialized tries PRI.
        _dict = new Dictionary<string, string>(512);
        if (!LaunchLanguages.IsOpen(lang)) lang = "en";

        string baseDir = System.AppContext.BaseDirectory;
        string reswPath = System.IO.Path.Combine(baseDir, "Strings", lang, "Resources.resw");

        // A missing language file falls back to English before giving up.
        if (!System.IO.File.Exists(reswPath))
        {
            // Fallback to English
            string fallback = "en";
            Logger.Log("L10n", "Resw missing for '" + lang + "', fallback " + fallback);
            reswPath = System.IO.Path.Combine(baseDir, "Strings", fallback, "Resources.resw");
        }

        if (!System.IO.File.Exists(reswPath))
        {
            Logger.Log("L10n", "ERROR: No .resw found at " + reswPath);
            return;
        }

        try
        {
            var doc = XDocument.Load(reswPath);
            foreach (var elem in doc.Root.Elements("data"))
            {
                string key = elem.Attribute("name")?.Value;
                string val = elem.Element("value")?.Value;
                // Entries without a name or value are skipped; a later duplicate name overwrites
                // an earlier one.
                if (key != null && val != null)
                    _dict[key] = val;
            }
            Logger.Log("L10n", $"Loaded {_dict.Count} strings from {lang}/Resources.resw");
        }
        catch (Exception ex)
        {
            Logger.Log("L10n", "Resw parse error: " + ex.Message);
        }
    }

    /// <summary>
    /// Force reload the dictionary after a language switch.
    /// </summary>
    /// <param name="forceLang">Open BCP 47 language whose dictionary to load.</param>
    public static void Refresh(string forceLang = null)
    {
        // Clear cached loader/context/dict so next EnsureInitialized re-resolves
        _loader = null;
        _resourceContext = null;
        _fallbackEnContext = null;
        _dict = null;
        _loggedMissingKeys.Clear();
        _loaderTried = true;
        // With an account language set, forceLang is ignored.
        var lang = _accountLanguage != null ? GetCurrentLanguage() : (forceLang ?? GetCurrentLanguage());
        LoadReswDictionary(lang);
        // Called directly, since _loaderTried was just set and EnsureInitialized would not run it.
        if (_dict == null || _dict.Count == 0) ConfigurePriFallback(lang);
        Logger.Log("L10n", $"Refresh: language={lang}, dict={_dict?.Count ?? 0} keys, pri={_resourceContext != null}, loader={_loader != null}");
        // Repaint observers whose composed (HTML / code-built) text
        // does not bind to resources.
        LanguageChanged?.Invoke();
    }

    /// <summary>Retrieve a string by key, e.g. L10n.L("desktop_menu/file").</summary>
    [SuppressMessage("Design", "CA1024:Use properties where appropriate", Justification = "L10n.L(...) remains the established call form for every locale source in this branch.")]
    public static string L(string key)
    {
        if (string.IsNullOrEmpty(key)) return key;

        // Initialization is lazy, on the first lookup.
        EnsureInitialized();

        // 1) Fast path: in-memory dictionary from filesystem .resw
        if (_dict != null && _dict.Count > 0)
        {
            if (_dict.TryGetValue(key, out var v)) return v;
            // Try with "_label" suffix for menu items
            if (_dict.TryGetValue(key + "_label", out var v2)) return v2;
        }

        // 2) PRI ResourceManager path (same .resources.pri, different API)
        if (_resourceContext != null)
        {
            var v = TryGetFromPri(key);
            if (!string.IsNullOrEmpty(v)) return v;
            var v2 = TryGetFromPri(key + "_label");
            if (!string.IsNullOrEmpty(v2)) return v2;
        }

        // 3) ResourceLoader path.
        if (_loader != null)
        {
            try
            {
                var v = _loader.GetString(key);
                if (!string.IsNullOrEmpty(v)) return v;
            }
            catch { }
            try
            {
                var v2 = _loader.GetString(key + "_label");
                if (!string.IsNullOrEmpty(v2)) return v2;
            }
            catch { }
        }

        // 4) English .resw for keys missing from the active language.
        var eng = EnglishFallback(key);
        if (eng != null) return eng;

        // Log missing keys once, then return a readable label derived from the key.
        if (_loggedMissingKeys.Add(key))
        {
            Logger.Log("L10n", $"⚠ Key not found: '{key}' (pri={_resourceContext != null}, loader={_loader != null}, dict={_dict?.Count ?? 0})");
            ReportMissingKeyDiagnostic(key);
        }
        // Callers always get a string, never null, for a non-empty key.
        return LocalizationKeyFallback.Readable(key);
    }

    /// <summary>Report a missing localization only after the authoritative
    /// runtime English resource and observable fallback also miss. This gives
    /// the release job one exact leaf key instead of a surface-local guess.</summary>
    private static void ReportMissingKeyDiagnostic(string key)
    {
        try
        {
            // An explicit report path wins; otherwise the temp-folder file is used only when the
            // fail flag is exactly "1".
            var reportPath = System.Environment.GetEnvironmentVariable("PRIRILIA_L10N_MISSING_REPORT");
            if (string.IsNullOrWhiteSpace(reportPath)
                && string.Equals(System.Environment.GetEnvironmentVariable("PRIRILIA_FAIL_ON_MISSING_L10N"), "1", System.StringComparison.Ordinal))
            {
                reportPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "pririlia-l10n-missing.log");
            }
            if (!string.IsNullOrWhiteSpace(reportPath))
            {
                // Appends one tab-separated line: UTC timestamp, current language, key.
                System.IO.File.AppendAllText(
                    reportPath,
                    $"{System.DateTime.UtcNow:O}\t{GetCurrentLanguage()}\t{key}{System.Environment.NewLine}");
            }
        }
        catch
        {
        }

        // Counts every call, so after ten the Sentry step is skipped for the rest of the process.
        if (System.Threading.Interlocked.Increment(ref _reportedTelemetryMissingCount) > 10) return;
        try
        {
            Sentry.SentrySdk.CaptureMessage(
                "l10n_missing_key: " + key,
                scope =>
                {
                    scope.SetTag("l10n.key", key);
                    scope.SetTag("l10n.lang", GetCurrentLanguage());
                    scope.SetTag("l10n.backend", _dict != null && _dict.Count > 0
                        ? "resw"
                        : _resourceContext != null ? "pri" : "none");
                },
                Sentry.SentryLevel.Warning);
        }
        catch
        {
        }
    }

    /// <summary>Parse the shipped English .resw once and look a key up in it.
    /// Returns null on any failure so the raw key still reads through.</summary>
    private static Dictionary<string, string> _englishDict;
    private static bool _englishDictTried;
    private static string EnglishFallback(string key)
    {
        // The English file is parsed at most once per process; a failed parse is not retried and
        // Refresh does not reset it.
        if (!_englishDictTried)
        {
            _englishDictTried = true;
            var path = System.IO.Path.Combine(System.AppContext.BaseDirectory, "Strings", "en", "Resources.resw");
            if (System.IO.File.Exists(path))
            {
                try
                {
                    var dict = new Dictionary<string, string>(512);
                    foreach (var elem in XDocument.Load(path).Root.Elements("data"))
                    {
                        var k = elem.Attribute("name")?.Value;
                        if (k == null) continue;
                        var vv = elem.Element("value")?.Value;
                        if (vv != null) dict[k] = vv;
                    }
                    _englishDict = dict;
                }
                catch (Exception ex)
                {
                    Logger.Log("L10n", "English fallback parse error: " + ex.Message);
                }
            }
        }
        if (_englishDict != null)
        {
            // Empty English values count as missing, so the "_label" variant and then the readable
            // fallback are used.
            if (_englishDict.TryGetValue(key, out var v) && !string.IsNullOrEmpty(v)) return v;
            if (_englishDict.TryGetValue(key + "_label", out var v2) && !string.IsNullOrEmpty(v2)) return v2;
        }
        return null;
    }

    /// <summary>Retrieve a string by key WITH format arguments, e.g. L10n.L("nav/page_title", appName).</summary>
    public static string L(string key, params object[] args)
    {
        var fmt = L(key);
        // A format string that does not match the arguments returns the unformatted text instead
        // of throwing.
        try { return string.Format(fmt, args); }
        catch { return fmt; }
    }

    /// <summary>
    /// Retrieve a string by key with named arguments: each "{name}" in the text becomes its value,
    /// e.g. L10n.FormatNative("status/native_restarting", ("reason", reason)).
    /// </summary>
    public static string FormatNative(string key, params (string Name, object? Value)[] args)
    {
        var text = L(key);
        foreach (var (name, value) in args)
        {
            text = text.Replace("{" + name + "}", Convert.ToString(value, System.Globalization.CultureInfo.CurrentCulture) ?? string.Empty, StringComparison.Ordinal);
        }
        return text;
    }

    private static readonly HashSet<string> _loggedMissingKeys = new();
}
