/*
 * Converts guide overlay settings to and from two text forms: JSON for the configuration alone,
 * and a short comma-separated transfer code with a versioned prefix. Both decoders return null on
 * malformed or out-of-range input instead of throwing. The transfer code carries the configuration
 * with its version fixed at 1, plus the scanline flag. Version 2 adds the LCD flag, and version 3
 * adds that flag and the analysis setup.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;

namespace SelvoNor.CoreLogic {
    /// <summary>Studio-side guide configuration: grid, safe area, center mark and matte.
    /// Encoded as JSON "{"version":1,"grid":g,"safe":s,"center":true|false,"matte":m}".
    /// Out-of-range components are rejected on decode.</summary>
    public sealed record GuideConfiguration(int Version, int Grid, int Safe, bool Center, int Matte) {
        public bool IsValid => Version == 1 && Grid is >= 0 and <= 3 && Safe is >= 0 and <= 3
            && Matte is >= 0 and <= 4;
        public bool IsActive => Grid != 0 || Safe != 0 || Center || Matte != 0;

        public static GuideConfiguration? Decode(string? text) {
            try {
                using JsonDocument document = JsonDocument.Parse(text ?? "");
                JsonElement root = document.RootElement;
                // GetProperty throws KeyNotFoundException for a missing key, and
                // InvalidOperationException if the root is not an object. The typed getters throw
                // InvalidOperationException for the wrong kind of value, and GetInt32 throws
                // FormatException for a non-integer number.
                var configuration = new GuideConfiguration(
                    root.GetProperty("version").GetInt32(), root.GetProperty("grid").GetInt32(),
                    root.GetProperty("safe").GetInt32(), root.GetProperty("center").GetBoolean(),
                    root.GetProperty("matte").GetInt32());
                return configuration.IsValid ? configuration : null;
            } catch (Exception exception) when (exception is JsonException or InvalidOperationException
                                                or KeyNotFoundException or FormatException) {
                return null;
            }
        }

        public string Encode() {
            // The anonymous object's lowercase property names become the JSON keys that Decode
            // reads.
            return JsonSerializer.Serialize(new { version = Version, grid = Grid, safe = Safe,
                center = Center, matte = Matte });
        }

        public static GuideConfiguration Off { get; } = new GuideConfiguration(1, 0, 0, false, 0);
    }

    /// <summary>Monitor-assist setup: overlay scope, zebra, peaking, threshold index and FXAA.</summary>
    public sealed record GuideAnalysisSetup(int Scope = 0, bool Zebra = false, bool Peaking = false,
        int ThresholdIndex = 1, bool Fxaa = false) {
        /// <summary>
        /// ThresholdIndex is decoded in the range 0 to 3, matching these four entries.
        /// </summary>
        public static readonly int[] Thresholds = { 179, 230, 242, 255 };  // indices 0..3
    }

    /// <summary>Text transfer code for guides: version 1, version 2 (with the LCD flag) or
    /// version 3 (with the monitor-assist setup).</summary>
    public sealed record GuideTransfer(GuideConfiguration Config, bool Scanlines, bool Lcd = false,
        GuideAnalysisSetup? Analysis = null) {
        public string Code {
            get {
                // Any analysis setup forces version 3, which always writes the LCD field, even
                // when it is 0.
                if (Analysis is { } a)
                    return $"PRIRILIA-GUIDES/3:{Config.Grid},{Config.Safe},{(Config.Center ? 1 : 0)},{Config.Matte},{(Scanlines ? 1 : 0)},{(Lcd ? 1 : 0)},{a.Scope},{(a.Zebra ? 1 : 0)},{(a.Peaking ? 1 : 0)},{a.ThresholdIndex},{(a.Fxaa ? 1 : 0)}";
                // For example, grid 2, safe 1, center on, matte 0, scanlines off and no LCD give
                // the body "2,1,1,0,0" under the version 1 prefix.
                return $"PRIRILIA-GUIDES/{(Lcd ? 2 : 1)}:{Config.Grid},{Config.Safe},{(Config.Center ? 1 : 0)},{Config.Matte},{(Scanlines ? 1 : 0)}" + (Lcd ? ",1" : "");
            }
        }

        public static GuideTransfer? Decode(string? text) {
            // Length is limited in both UTF-16 characters and UTF-8 bytes before any parsing.
            if (text is null || text.Length > 160 || System.Text.Encoding.UTF8.GetByteCount(text) > 160) return null;
            string t = text.Trim(' ', '\t', '\r', '\n');
            bool v3 = t.StartsWith("PRIRILIA-GUIDES/3:", StringComparison.Ordinal);
            // v2 is also true for version 3, so both versions read the LCD field at index 5.
            bool v2 = v3 || t.StartsWith("PRIRILIA-GUIDES/2:", StringComparison.Ordinal);
            // Text with no recognized prefix falls back to the version 1 prefix, which the next
            // check then rejects.
            string prefix = v3 ? "PRIRILIA-GUIDES/3:" : v2 ? "PRIRILIA-GUIDES/2:" : "PRIRILIA-GUIDES/1:";
            if (!t.StartsWith(prefix, StringComparison.Ordinal)) return null;
            string[] parts = t[prefix.Length..].Split(',');
            // Each entry is the largest digit allowed for its field; on/off fields allow 1.
            int[] max = v3 ? new[] { 3, 3, 1, 4, 1, 1, 4, 1, 1, 3, 1 } : v2 ? new[] { 3, 3, 1, 4, 1, 1 } : new[] { 3, 3, 1, 4, 1 };
            if (parts.Length != max.Length) return null;
            var v = new int[max.Length];
            for (int i = 0; i < parts.Length; i++) {
                // Each field must be exactly one digit from 0 to its maximum, so signs, spaces and
                // multi-digit values fail; for example, a matte of "5" fails against its maximum
                // of 4.
                if (parts[i].Length != 1 || parts[i][0] < '0' || parts[i][0] > '0' + max[i]) return null;
                v[i] = parts[i][0] - '0';
            }
            // With version 1 and every digit within its range, the rebuilt configuration always
            // passes IsValid.
            return new GuideTransfer(new GuideConfiguration(1, v[0], v[1], v[2] == 1, v[3]), v[4] == 1, v2 && v[5] == 1,
                v3 ? new GuideAnalysisSetup(v[6], v[7] == 1, v[8] == 1, v[9], v[10] == 1) : null);
        }
    }
}
