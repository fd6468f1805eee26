/*
 * Recognizes text in captured frames with Windows OCR and raises HighlightDetected when the text
 * contains a known keyword term. Initialize builds the OCR engines and loads keyword groups from
 * keywords.json. Each frame must first pass an admission gate, which returns a lease carrying a
 * region geometry. That region is copied into its own bitmap, and the engines are tried in order
 * until one returns lines; the lowercased text is then matched against the keywords. Between
 * steps, the lease, the dispose flag and the session and run generations are rechecked, so revoked
 * or disposed work ends without raising an event.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.Json;
using Windows.Graphics.Imaging;
using Windows.Media.Ocr;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.Models;

namespace SelvoNor.Services;

public sealed class OcrHighlightService : IDisposable
{
    /// <summary>
    /// Handed to the admission gate at construction; how scans are spaced in time is decided inside
    /// that gate.
    /// </summary>
    private static readonly TimeSpan ScanInterval = TimeSpan.FromSeconds(1.5);

    /// <summary>
    /// Kept in step with _supportedLanguages: each engine is added together with its tag, and the
    /// tags are read only for the initialization log.
    /// </summary>
    private readonly List<OcrEngine> _engines = [];
    private readonly List<string> _supportedLanguages = [];
    /// <summary>
    /// Not readonly because LoadKeywords replaces the whole list; after parsing it is ordered by
    /// longest term descending, and user entries are appended behind that order.
    /// </summary>
    private List<OcrKeywordEntry> _keywords = [];
    /// <summary>
    /// Shared by every frame, so admission and lease invalidation act on one active scan at a time
    /// as the gate defines it.
    /// </summary>
    private readonly OcrScanAdmissionGate _scanAdmissionGate = new(ScanInterval, 0L);

    /// <summary>
    /// Mirrors _keywords.Count after parsing or a user load, and is used only in log lines.
    /// </summary>
    private int _keywordCount;
    /// <summary>
    /// Int flags rather than bools so they can be used with Volatile and Interlocked;
    /// _disposeStarted goes from 0 to 1 once and never back.
    /// </summary>
    private int _disposeStarted;
    private int _initializationComplete;
    /// <summary>
    /// Updated in the finally block of every admitted frame, including frames rejected before
    /// recognition, so those quick exits pull the average down.
    /// </summary>
    private int _inferenceCount;
    private double _totalInferenceMs;

    public double AverageInferenceMs { get; private set; }

    public event EventHandler<OcrHighlightEventArgs>? HighlightDetected;

    public bool IsInitialized => Volatile.Read(ref _initializationComplete) != 0;

    /// <summary>
    /// Engines are built before keywords are loaded, and IsInitialized becomes true only if at
    /// least one engine exists. An empty keyword list still leaves IsInitialized true, but
    /// TryAdmitFrame then refuses every frame.
    /// </summary>
    public void Initialize()
    {
        if (Volatile.Read(ref _disposeStarted) != 0)
        {
            return;
        }

        InitializeEngines();
        LoadKeywords();

        // Dispose is checked again because it may have started during engine setup and cleared the
        // flag; writing 1 at that point would reopen the gate.
        if (_engines.Count > 0 && Volatile.Read(ref _disposeStarted) == 0)
        {
            Volatile.Write(ref _initializationComplete, 1);
        }

        Logger.Log("OCR", $"Initialized: {_engines.Count} language(s) [{string.Join(", ", _supportedLanguages)}], {_keywordCount} keywords");
    }

    private void InitializeEngines()
    {
        // The order matters at scan time, because engines are tried in list order and the first
        // one that returns any lines wins.
        string[] orderedLanguageTags =
        [
            "en-US",      // English (Windows built-in)
            "zh-Hans-CN", // Chinese Simplified
            "ja-JP",      // Japanese
        ];

        foreach (var tag in orderedLanguageTags)
        {
            try
            {
                var language = new Windows.Globalization.Language(tag);
                // An unsupported language is skipped without logging; only exceptions thrown while
                // creating an engine are logged.
                if (OcrEngine.IsLanguageSupported(language))
                {
                    var engine = OcrEngine.TryCreateFromLanguage(language);
                    if (engine is not null)
                    {
                        _engines.Add(engine);
                        _supportedLanguages.Add(tag);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log("OCR", $"Language {tag} not available: {ex.Message}");
            }
        }

        // The user-profile engine is tried only when no listed language produced an engine, and
        // its log tag is "default".
        if (_engines.Count == 0)
        {
            try
            {
                var engine = OcrEngine.TryCreateFromUserProfileLanguages();
                if (engine is not null)
                {
                    _engines.Add(engine);
                    _supportedLanguages.Add("default");
                    Logger.Log("OCR", "Using default user profile language");
                }
            }
            catch
            {
                // No OCR available
            }
        }
    }

    /// <summary>
    /// The embedded resource is tried first (the first manifest name ending in keywords.json,
    /// compared case-insensitively), then keywords.json in the app base directory. If neither
    /// loads, _keywords stays empty and no frames are admitted.
    /// </summary>
    private void LoadKeywords()
    {
        _keywords = [];

        try
        {
            var assembly = Assembly.GetExecutingAssembly();
            var resourceName = assembly.GetManifestResourceNames()
                .FirstOrDefault(n => n.EndsWith("keywords.json", StringComparison.OrdinalIgnoreCase));

            if (resourceName != null)
            {
                using var stream = assembly.GetManifestResourceStream(resourceName);
                if (stream != null)
                {
                    using var reader = new StreamReader(stream);
                    var json = reader.ReadToEnd();
                    ParseKeywordsJson(json);
                    Logger.Log("OCR", $"Loaded {_keywordCount} keyword groups from embedded resource");
                    // A resource name with a null stream falls through to the file path instead of
                    // returning here.
                    return;
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Log("OCR", $"Failed to load embedded keywords: {ex.Message}");
        }

        // Fallback: load from file alongside the exe
        try
        {
            var filePath = Path.Combine(AppContext.BaseDirectory, "keywords.json");
            if (File.Exists(filePath))
            {
                var json = File.ReadAllText(filePath);
                ParseKeywordsJson(json);
                Logger.Log("OCR", $"Loaded {_keywordCount} keyword groups from file");
                return;
            }
        }
        catch
        {
            // An unreadable file falls through to the log below
        }

        Logger.Log("OCR", "No keyword database found — OCR matching disabled");
    }

    /// <summary>
    /// Expects a root "categories" array, where each category has an "event" string and an optional
    /// "groups" array. Each group needs a "terms" array and a numeric "confidence". If "event",
    /// "terms" or "confidence" is missing, GetProperty throws, and the exception reaches
    /// LoadKeywords' catch. A null event string is parsed as "unknown".
    /// </summary>
    private void ParseKeywordsJson(string json)
    {
        using var doc = JsonDocument.Parse(json);
        var root = doc.RootElement;

        if (!root.TryGetProperty("categories", out var categories))
        {
            return;
        }

        foreach (var category in categories.EnumerateArray())
        {
            var eventType = GameEventTypeExtensions.Parse(category.GetProperty("event").GetString() ?? "unknown");

            if (!category.TryGetProperty("groups", out var groups))
            {
                continue;
            }

            foreach (var group in groups.EnumerateArray())
            {
                var terms = new List<string>();
                foreach (var term in group.GetProperty("terms").EnumerateArray())
                {
                    // Null and empty terms are dropped, and the rest are lowercased. A group left
                    // with no terms adds no entry, but its confidence is still read first.
                    var value = term.GetString();
                    if (!string.IsNullOrEmpty(value))
                    {
                        terms.Add(value.ToLowerInvariant());
                    }
                }

                var confidence = group.GetProperty("confidence").GetDouble();

                if (terms.Count > 0)
                {
                    _keywords.Add(new OcrKeywordEntry
                    {
                        Terms = terms.ToArray(),
                        Event = eventType,
                        Confidence = confidence
                    });
                }
            }
        }

        // Sort by longest term first — longer matches are more specific (e.g. "aced the round" before "ace")
        _keywords.Sort((a, b) =>
            (b.Terms.Max(t => t.Length)).CompareTo(a.Terms.Max(t => t.Length)));

        _keywordCount = _keywords.Count;
    }

    /// <summary>
    /// Every overload ends up in ProcessOwnedSourceFrameAsync, which takes ownership of the bitmap
    /// and disposes it. This public overload passes a default session snapshot and detection
    /// generation 0.
    /// </summary>
    public Task ProcessFrameAsync(SoftwareBitmap bitmap)
    {
        return ProcessOwnedSourceFrameAsync(bitmap, default, 0L);
    }

    internal Task ProcessFrameAsync(SoftwareBitmap bitmap, CaptureSessionSnapshot captureSession)
    {
        return ProcessOwnedSourceFrameAsync(bitmap, captureSession, 0L);
    }

    internal Task ProcessFrameAsync(
        SoftwareBitmap bitmap,
        CaptureSessionSnapshot captureSession,
        long detectionRunGeneration)
    {
        return ProcessOwnedSourceFrameAsync(bitmap, captureSession, detectionRunGeneration);
    }

    /// <summary>
    /// Returns false without touching the gate after dispose, before initialization, or with no
    /// keywords. Otherwise the gate receives the source size, the engine's maximum image dimension,
    /// both generations and the current timestamp, and decides admission and geometry.
    /// </summary>
    internal bool TryAdmitFrame(
        int sourceWidth,
        int sourceHeight,
        CaptureSessionSnapshot captureSession,
        long detectionRunGeneration,
        out OcrScanLease? lease)
    {
        lease = null;
        if (Volatile.Read(ref _disposeStarted) != 0 || !IsInitialized || _keywords.Count == 0)
        {
            return false;
        }

        // MaxImageDimension is unsigned; the checked cast throws rather than wrapping if it
        // exceeds int range.
        var maxImageDimension = checked((int)OcrEngine.MaxImageDimension);
        return _scanAdmissionGate.TryAcquire(
            sourceWidth,
            sourceHeight,
            maxImageDimension,
            captureSession.Generation,
            detectionRunGeneration,
            Stopwatch.GetTimestamp(),
            out lease);
    }

    /// <summary>
    /// Work already in flight sees lease.IsActive false at its next check and stops before
    /// matching.
    /// </summary>
    internal void InvalidateCurrentScan()
    {
        _scanAdmissionGate.InvalidateActiveLease();
    }

    /// <summary>
    /// The source bitmap is disposed on every path by the using declaration. Because the await
    /// below happens inside that scope, the source stays alive until the admitted task finishes.
    /// </summary>
    private async Task ProcessOwnedSourceFrameAsync(
        SoftwareBitmap sourceBitmap,
        CaptureSessionSnapshot captureSession,
        long detectionRunGeneration)
    {
        using var ownedSourceBitmap = sourceBitmap;
        if (!TryAdmitFrame(
                ownedSourceBitmap.PixelWidth,
                ownedSourceBitmap.PixelHeight,
                captureSession,
                detectionRunGeneration,
                out var lease) ||
            lease is null)
        {
            return;
        }

        SoftwareBitmap? ownedRegionBitmap = null;
        try
        {
            if (!OcrSoftwareBitmapRegionCopy.TryCreateOwnedBitmap(
                    ownedSourceBitmap,
                    lease.Geometry,
                    out ownedRegionBitmap) ||
                ownedRegionBitmap is null)
            {
                // Here the lease is still held locally, so the finally block disposes it along
                // with any partial region bitmap.
                return;
            }

            // The admitted worker takes the region copy and releases it in its finally
            // block. Clear the local after the handoff so the owner cannot dispose or
            // race with that worker.
            var admittedRegionBitmap = ownedRegionBitmap;
            var admittedLease = lease;
            var admittedTask = ProcessAdmittedFrameAsync(
                admittedRegionBitmap,
                admittedLease,
                captureSession,
                detectionRunGeneration);
            ownedRegionBitmap = null;
            lease = null;
            await admittedTask.ConfigureAwait(false);
        }
        finally
        {
            ownedRegionBitmap?.Dispose();
            lease?.Dispose();
        }
    }

    /// <summary>
    /// Takes ownership of both the bitmap and the lease from the start. The scan is abandoned
    /// unless the lease is active, dispose has not begun, and the lease's generations equal the
    /// snapshot generation and detection generation passed in.
    /// </summary>
    internal async Task ProcessAdmittedFrameAsync(
        SoftwareBitmap ocrBitmap,
        OcrScanLease lease,
        CaptureSessionSnapshot captureSession,
        long detectionRunGeneration)
    {
        using var ownedBitmap = ocrBitmap;
        using var ownedLease = lease;
        var inferenceStart = Stopwatch.GetTimestamp();
        try
        {
            if (!lease.IsActive ||
                Volatile.Read(ref _disposeStarted) != 0 ||
                lease.CaptureSessionGeneration != captureSession.Generation ||
                lease.DetectionRunGeneration != detectionRunGeneration)
            {
                return;
            }

            OcrResult? result = null;
            // Non-out-of-memory engine errors are swallowed so the next engine is tried. For
            // example, on a Japanese screen the English engine may return no lines, then
            // zh-Hans-CN is tried, then ja-JP. The lease and dispose state are rechecked after
            // each await because invalidation can happen while recognition runs.
            foreach (var engine in _engines)
            {
                OcrResult? candidate = null;
                try
                {
                    candidate = await engine.RecognizeAsync(ocrBitmap);
                }
                catch (Exception engineEx) when (!IsOutOfMemory(engineEx))
                {
                }

                if (!lease.IsActive || Volatile.Read(ref _disposeStarted) != 0)
                {
                    return;
                }

                if (candidate is not null && candidate.Lines.Count > 0)
                {
                    result = candidate;
                    break;
                }
                candidate = null;
            }

            if (result is null || result.Lines.Count == 0)
            {
                return;
            }

            if (!lease.IsActive || Volatile.Read(ref _disposeStarted) != 0)
            {
                return;
            }

            // The whole recognized text is lowercased once, and the lease's region index decides
            // whether MatchKeywords applies the primary-region boost.
            MatchKeywords(
                result.Text.ToLowerInvariant(),
                lease.Geometry.RegionIndex,
                captureSession,
                detectionRunGeneration);
            result = null;
        }
        catch (Exception ex) when (!IsOutOfMemory(ex))
        {
            // Error logging is throttled on the counter, which the finally block has not yet
            // incremented for this scan, so an error on the very first scan is logged.
            if (_inferenceCount % 20 == 0)
            {
                Logger.Log("OCR", $"ProcessFrame error: {ex.Message}");
            }
        }
        finally
        {
            // The average covers all admitted scans. For example, scans of 40 ms and 60 ms give a
            // total of 100, a count of 2 and an average of 50.
            var elapsedMs = Stopwatch.GetElapsedTime(inferenceStart).TotalMilliseconds;
            _inferenceCount++;
            _totalInferenceMs += elapsedMs;
            AverageInferenceMs = _totalInferenceMs / _inferenceCount;

            if (_inferenceCount % 20 == 0)
            {
                Logger.Log("OCR", $"[heartbeat] scans={_inferenceCount} avg={AverageInferenceMs:F1}ms " +
                    $"engines={_engines.Count} keywords={_keywordCount} " +
                    $"region={lease.Geometry.RegionIndex}");
            }
        }
    }

    /// <summary>
    /// Handlers are invoked synchronously on the thread that finished recognition. If the first
    /// term found belongs to a non-highlight event, nothing is raised and no later entry is
    /// checked.
    /// </summary>
    private void MatchKeywords(
        string recognizedText,
        int regionIndex,
        CaptureSessionSnapshot captureSession,
        long detectionRunGeneration)
    {
        if (string.IsNullOrWhiteSpace(recognizedText))
        {
            return;
        }

        // Single pass, first match wins: the keywords are sorted longest-term first,
        // so the first hit is the most specific match.
        foreach (var entry in _keywords)
        {
            foreach (var term in entry.Terms)
            {
                if (!recognizedText.Contains(term, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // Boost confidence if found in the primary region (index 0)
                var confidence = entry.Confidence;
                if (regionIndex == 0)
                {
                    // Worked values: a base of 0.85 becomes 0.93, and a base of 0.95 caps at 1.0
                    // instead of 1.03.
                    confidence = Math.Min(1.0, confidence + 0.08);
                }

                // Only highlight-worthy events are raised; any match ends the scan.
                if (entry.Event.IsHighlightWorthy())
                {
                    // RecognizedText is capped, so an 80-character text becomes its first 60
                    // characters plus "...", which is 63 characters.
                    HighlightDetected?.Invoke(this, new OcrHighlightEventArgs
                    {
                        EventType = entry.Event,
                        Confidence = confidence,
                        MatchedTerm = term,
                        CaptureSession = captureSession,
                        DetectionRunGeneration = detectionRunGeneration,
                        RecognizedText = recognizedText.Length > 60 ? recognizedText[..60] + "..." : recognizedText
                    });
                }
                return;
            }
        }
    }

    /// <summary>
    /// Replaces the user keyword entries in the in-memory set. Entries with 0.92
    /// confidence (user overrides) are removed first, then the given entries are added.
    /// </summary>
    public void LoadUserKeywords(List<OcrKeywordEntry> userEntries)
    {
        // The 0.001 tolerance avoids exact double equality. Any entry within it is removed,
        // including ones from keywords.json: 0.9205 is removed, 0.93 is kept.
        _keywords.RemoveAll(k => Math.Abs(k.Confidence - 0.92) < 0.001);

        // User entries are not lowercased or re-sorted, but they still match because the
        // comparison ignores case; they are checked after every earlier entry.
        _keywords.AddRange(userEntries);

        _keywordCount = _keywords.Count;
        Logger.Log("OCR", $"Loaded {userEntries.Count} user keywords (total: {_keywordCount})");
    }

    /// <summary>Resets the inference counters and average.</summary>
    public void ResetStats()
    {
        _inferenceCount = 0;
        _totalInferenceMs = 0;
        AverageInferenceMs = 0;
    }

    public void Dispose()
    {
        // Interlocked.Exchange lets only the first caller run the teardown; later calls return at
        // once.
        if (Interlocked.Exchange(ref _disposeStarted, 1) != 0)
        {
            return;
        }

        // Close the public initialization gate before revoking admitted work.
        Volatile.Write(ref _initializationComplete, 0);
        _scanAdmissionGate.InvalidateActiveLease();
        // Clearing the event detaches every subscriber, so a scan that passes its checks just
        // before this cannot reach handlers removed here.
        HighlightDetected = null;
    }

    /// <summary>
    /// Walks the InnerException chain looking for an OutOfMemoryException or the out-of-memory
    /// HRESULT. The exception filters use it so that memory failures propagate instead of being
    /// swallowed as frame errors.
    /// </summary>
    private static bool IsOutOfMemory(Exception error)
    {
        for (Exception? current = error; current is not null; current = current.InnerException)
        {
            if (current is OutOfMemoryException || current.HResult == unchecked((int)0x8007000E))
            {
                return true;
            }
        }
        return false;
    }
}

/// <summary>
/// The internal CaptureSession and DetectionRunGeneration are copied from the values the scan was
/// validated against, so in-assembly handlers can tell which session and run produced the match.
/// </summary>
public sealed class OcrHighlightEventArgs : EventArgs
{
    public required GameEventType EventType { get; init; }
    public required double Confidence { get; init; }
    public required string MatchedTerm { get; init; }
    public required string RecognizedText { get; init; }
    internal CaptureSessionSnapshot CaptureSession { get; init; }
    internal long DetectionRunGeneration { get; init; }
}
