/*
 * Defines the highlight feedback telemetry contract: identifying constants, the required and
 * optional field names, their union as a lookup set, and a list of content labels. For each
 * categorical field it also gives an enum-to-wire-string mapping. RawValue maps an enum value to
 * its string through a switch and throws ArgumentOutOfRangeException for any undefined value. Each
 * TryParse scans the matching All… array, calls RawValue on every candidate and compares with
 * ordinal, case-sensitive equality. A string parses only if its member is in both the switch and
 * the array; on failure the output is the array's first member.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelvoNor.CoreLogic
{
    /// <summary>
    /// Constants and field lists that describe a highlight_feedback event; this class holds only
    /// data and performs no validation.
    /// </summary>
    public static class HighlightFeedbackContract
    {
        /// <summary>
        /// String identifier of the contract, kept separate from the integer SchemaVersion below.
        /// </summary>
        public const string ContractVersion = "hl-telemetry-feedback-1";
        public const int SchemaVersion = 1;
        public const string EventType = "highlight_feedback";
        public const string FeatureKey = "highlight";
        public const string ConsentVersion = "v1";
        /// <summary>
        /// Length limits for the appVersion and policyVersion values.
        /// </summary>
        public const int MaxAppVersionLength = 32;
        public const int MaxPolicyVersionLength = 64;

        /// <summary>
        /// The eleven field names every event must carry, spelled exactly as the keys appear,
        /// including the snake_case install_id.
        /// </summary>
        public static readonly IReadOnlyList<string> RequiredFields =
        [
            "schemaVersion", "eventId", "eventType", "occurredAt", "install_id",
            "platform", "appVersion", "featureKey", "action",
            "policyVersion", "consentVersion"
        ];

        /// <summary>
        /// The fourteen field names an event may carry. Most take values mapped in
        /// HighlightFeedbackNames below; preset and previousPreset have no mapping in this file.
        /// </summary>
        public static readonly IReadOnlyList<string> OptionalFields =
        [
            "preset", "previousPreset", "detectorMode", "modelVersion", "clipKind",
            "category", "reasonPrimary", "scoreBucket", "sessionMode",
            "aspect", "director",
            "clipCountBucket", "durationSecBucket", "latencyMsBucket"
        ];

        /// <summary>
        /// Union of both lists (25 names) in an ordinal set, so lookups are case-sensitive:
        /// "eventId" matches and "EventID" does not.
        /// </summary>
        public static readonly IReadOnlySet<string> AllowedFields =
            new HashSet<string>(RequiredFields.Concat(OptionalFields), StringComparer.Ordinal);

        /// <summary>
        /// Labels for categories of content, not field names; none of them appears in
        /// AllowedFields.
        /// </summary>
        public static readonly IReadOnlyList<string> ForbiddenContent =
        [
            "file_paths", "filenames", "clip_titles", "game_titles",
            "session_directory_names", "thumbnails", "video_or_audio_frames",
            "free_text", "raw_exceptions", "account_id_or_email", "ip_address", "device_name"
        ];
    }

    /// <summary>
    /// Raw strings are lowercase snake_case words, except the score, aspect, count, duration and
    /// latency values, which are built from numbers.
    /// </summary>
    public static class HighlightFeedbackNames
    {
        /// <summary>
        /// Each All… array sets the order TryParse checks candidates, and its first entry is the
        /// fallback output; a member left out of an array can be written by RawValue but never
        /// parsed back. Six actions here.
        /// </summary>
        public static readonly HighlightFeedbackAction[] AllActions =
        {
            HighlightFeedbackAction.Kept, HighlightFeedbackAction.Deleted,
            HighlightFeedbackAction.SessionIgnored, HighlightFeedbackAction.ReelExported,
            HighlightFeedbackAction.GifExported, HighlightFeedbackAction.PresetChanged
        };

        /// <summary>
        /// Four platforms, checked in this order; Macos is the failure output.
        /// </summary>
        public static readonly HighlightTelemetryPlatform[] AllPlatforms =
        {
            HighlightTelemetryPlatform.Macos, HighlightTelemetryPlatform.Windows,
            HighlightTelemetryPlatform.Ipados, HighlightTelemetryPlatform.Android
        };

        /// <summary>
        /// Four detector modes; HeuristicV2 comes first and is the failure output.
        /// </summary>
        public static readonly HighlightDetectorMode[] AllDetectorModes =
        {
            HighlightDetectorMode.HeuristicV2, HighlightDetectorMode.AiStage1,
            HighlightDetectorMode.AiStage1Stage2, HighlightDetectorMode.LegacyV1
        };

        /// <summary>
        /// Four model versions; None is first, so a failed parse and a real "none" give the same
        /// output and only the return value tells them apart.
        /// </summary>
        public static readonly HighlightModelVersion[] AllModelVersions =
        {
            HighlightModelVersion.None, HighlightModelVersion.AudioEventV1,
            HighlightModelVersion.VisualSemanticV1, HighlightModelVersion.TwoStageV1
        };

        /// <summary>
        /// Two clip kinds; Auto is the failure output.
        /// </summary>
        public static readonly HighlightClipKind[] AllClipKinds =
        {
            HighlightClipKind.Auto, HighlightClipKind.Manual
        };

        /// <summary>
        /// Six categories; Victory is the failure output.
        /// </summary>
        public static readonly HighlightFeedbackCategory[] AllCategories =
        {
            HighlightFeedbackCategory.Victory, HighlightFeedbackCategory.Combat,
            HighlightFeedbackCategory.Achievement, HighlightFeedbackCategory.Clutch,
            HighlightFeedbackCategory.Manual, HighlightFeedbackCategory.Other
        };

        /// <summary>
        /// Twelve primary reasons; Manual comes first and is the failure output.
        /// </summary>
        public static readonly HighlightReasonPrimary[] AllReasonsPrimary =
        {
            HighlightReasonPrimary.Manual, HighlightReasonPrimary.TextEvidence,
            HighlightReasonPrimary.AudioVisualSync, HighlightReasonPrimary.AudioSpike,
            HighlightReasonPrimary.MotionSpike, HighlightReasonPrimary.SustainedAction,
            HighlightReasonPrimary.BossDefeat, HighlightReasonPrimary.ClutchComeback,
            HighlightReasonPrimary.MultiKill, HighlightReasonPrimary.VictoryBanner,
            HighlightReasonPrimary.CrowdHype, HighlightReasonPrimary.EpicScenery
        };

        /// <summary>
        /// Five score ranges in ascending order covering 0 to 1.00; the lowest range is the failure
        /// output.
        /// </summary>
        public static readonly HighlightScoreBucket[] AllScoreBuckets =
        {
            HighlightScoreBucket.B0_0_0_25, HighlightScoreBucket.B0_25_0_35,
            HighlightScoreBucket.B0_35_0_50, HighlightScoreBucket.B0_50_0_75,
            HighlightScoreBucket.B0_75_1_00
        };

        /// <summary>
        /// Two session modes; Record is the failure output.
        /// </summary>
        public static readonly HighlightSessionMode[] AllSessionModes =
        {
            HighlightSessionMode.Record, HighlightSessionMode.Replay
        };

        /// <summary>
        /// Two aspect ratios; Landscape16x9 is the failure output.
        /// </summary>
        public static readonly HighlightFeedbackAspect[] AllAspects =
        {
            HighlightFeedbackAspect.Landscape16x9, HighlightFeedbackAspect.Portrait9x16
        };

        /// <summary>
        /// Three directors; Rule is the failure output.
        /// </summary>
        public static readonly HighlightDirector[] AllDirectors =
        {
            HighlightDirector.Rule, HighlightDirector.OnDevice, HighlightDirector.Cloud
        };

        /// <summary>
        /// Five clip-count ranges in ascending order; Zero is the failure output, so only the
        /// return value shows whether "0" was actually parsed.
        /// </summary>
        public static readonly HighlightClipCountBucket[] AllClipCountBuckets =
        {
            HighlightClipCountBucket.Zero, HighlightClipCountBucket.One,
            HighlightClipCountBucket.TwoToThree, HighlightClipCountBucket.FourToSix,
            HighlightClipCountBucket.SevenPlus
        };

        /// <summary>
        /// Six duration ranges in seconds, ascending; Lt10 is the failure output.
        /// </summary>
        public static readonly HighlightDurationSecBucket[] AllDurationSecBuckets =
        {
            HighlightDurationSecBucket.Lt10, HighlightDurationSecBucket.S10To20,
            HighlightDurationSecBucket.S20To35, HighlightDurationSecBucket.S35To45,
            HighlightDurationSecBucket.S45To60, HighlightDurationSecBucket.Gt60
        };

        /// <summary>
        /// Five latency ranges in milliseconds, ascending; Lt1000 is the failure output.
        /// </summary>
        public static readonly HighlightLatencyMsBucket[] AllLatencyMsBuckets =
        {
            HighlightLatencyMsBucket.Lt1000, HighlightLatencyMsBucket.Ms1000To5000,
            HighlightLatencyMsBucket.Ms5000To15000, HighlightLatencyMsBucket.Ms15000To60000,
            HighlightLatencyMsBucket.Gt60000
        };

        /// <summary>
        /// SessionIgnored gives "session_ignored"; an integer cast to the enum outside its defined
        /// members throws.
        /// </summary>
        public static string RawValue(this HighlightFeedbackAction value)
        {
            return value switch
            {
                HighlightFeedbackAction.Kept => "kept",
                HighlightFeedbackAction.Deleted => "deleted",
                HighlightFeedbackAction.SessionIgnored => "session_ignored",
                HighlightFeedbackAction.ReelExported => "reel_exported",
                HighlightFeedbackAction.GifExported => "gif_exported",
                HighlightFeedbackAction.PresetChanged => "preset_changed",
                _ => throw new ArgumentOutOfRangeException(nameof(value))
            };
        }
        /// <summary>
        /// Matching is exact: "kept" parses, while "Kept", " kept" or null return false with Kept
        /// as the output.
        /// </summary>
        public static bool TryParseAction(string raw, out HighlightFeedbackAction result)
        {
            foreach (var candidate in AllActions)
            {
                if (string.Equals(RawValue(candidate), raw, StringComparison.Ordinal))
                {
                    result = candidate;
                    return true;
                }
            }
            // An out value must be assigned even on failure, so callers have to check the return
            // value rather than the result.
            result = HighlightFeedbackAction.Kept;
            return false;
        }
        /// <summary>
        /// Windows gives "windows"; each value is a single lowercase word.
        /// </summary>
        public static string RawValue(this HighlightTelemetryPlatform value)
        {
            return value switch
            {
                HighlightTelemetryPlatform.Macos => "macos",
                HighlightTelemetryPlatform.Windows => "windows",
                HighlightTelemetryPlatform.Ipados => "ipados",
                HighlightTelemetryPlatform.Android => "android",
                _ => throw new ArgumentOutOfRangeException(nameof(value))
            };
        }
        /// <summary>
        /// "windows" parses to Windows; "Windows" fails and outputs Macos.
        /// </summary>
        public static bool TryParsePlatform(string raw, out HighlightTelemetryPlatform result)
        {
            foreach (var candidate in AllPlatforms)
            {
                if (string.Equals(RawValue(candidate), raw, StringComparison.Ordinal))
                {
                    result = candidate;
                    return true;
                }
            }
            result = HighlightTelemetryPlatform.Macos;
            return false;
        }
        /// <summary>
        /// AiStage1Stage2 gives "ai_stage1_stage2", with digits kept inside the words.
        /// </summary>
        public static string RawValue(this HighlightDetectorMode value)
        {
            return value switch
            {
                HighlightDetectorMode.HeuristicV2 => "heuristic_v2",
                HighlightDetectorMode.AiStage1 => "ai_stage1",
                HighlightDetectorMode.AiStage1Stage2 => "ai_stage1_stage2",
                HighlightDetectorMode.LegacyV1 => "legacy_v1",
                _ => throw new ArgumentOutOfRangeException(nameof(value))
            };
        }
        /// <summary>
        /// Checks each mode in array order and compares its raw string; "ai_stage1" matches
        /// AiStage1 only, since equality is exact and not a prefix test.
        /// </summary>
        public static bool TryParseDetectorMode(string raw, out HighlightDetectorMode result)
        {
            foreach (var candidate in AllDetectorModes)
            {
                if (string.Equals(RawValue(candidate), raw, StringComparison.Ordinal))
                {
                    result = candidate;
                    return true;
                }
            }
            result = HighlightDetectorMode.HeuristicV2;
            return false;
        }
        /// <summary>
        /// None has the raw value "none"; the others end in a version suffix.
        /// </summary>
        public static string RawValue(this HighlightModelVersion value)
        {
            return value switch
            {
                HighlightModelVersion.None => "none",
                HighlightModelVersion.AudioEventV1 => "audio_event_v1",
                HighlightModelVersion.VisualSemanticV1 => "visual_semantic_v1",
                HighlightModelVersion.TwoStageV1 => "two_stage_v1",
                _ => throw new ArgumentOutOfRangeException(nameof(value))
            };
        }
        /// <summary>
        /// "two_stage_v1" parses to TwoStageV1; an unknown string returns false and outputs None.
        /// </summary>
        public static bool TryParseModelVersion(string raw, out HighlightModelVersion result)
        {
            foreach (var candidate in AllModelVersions)
            {
                if (string.Equals(RawValue(candidate), raw, StringComparison.Ordinal))
                {
                    result = candidate;
                    return true;
                }
            }
            result = HighlightModelVersion.None;
            return false;
        }
        /// <summary>
        /// Manual gives "manual", the same text used by the category and reason mappings below; the
        /// types stay distinct because each parser scans only its own array.
        /// </summary>
        public static string RawValue(this HighlightClipKind value)
        {
            return value switch
            {
                HighlightClipKind.Auto => "auto",
                HighlightClipKind.Manual => "manual",
                _ => throw new ArgumentOutOfRangeException(nameof(value))
            };
        }
        /// <summary>
        /// "auto" and "manual" are the only accepted inputs.
        /// </summary>
        public static bool TryParseClipKind(string raw, out HighlightClipKind result)
        {
            foreach (var candidate in AllClipKinds)
            {
                if (string.Equals(RawValue(candidate), raw, StringComparison.Ordinal))
                {
                    result = candidate;
                    return true;
                }
            }
            result = HighlightClipKind.Auto;
            return false;
        }
        /// <summary>
        /// Six one-word lowercase values; Other gives "other".
        /// </summary>
        public static string RawValue(this HighlightFeedbackCategory value)
        {
            return value switch
            {
                HighlightFeedbackCategory.Victory => "victory",
                HighlightFeedbackCategory.Combat => "combat",
                HighlightFeedbackCategory.Achievement => "achievement",
                HighlightFeedbackCategory.Clutch => "clutch",
                HighlightFeedbackCategory.Manual => "manual",
                HighlightFeedbackCategory.Other => "other",
                _ => throw new ArgumentOutOfRangeException(nameof(value))
            };
        }
        /// <summary>
        /// "combat" parses to Combat; "COMBAT" fails and outputs Victory.
        /// </summary>
        public static bool TryParseCategory(string raw, out HighlightFeedbackCategory result)
        {
            foreach (var candidate in AllCategories)
            {
                if (string.Equals(RawValue(candidate), raw, StringComparison.Ordinal))
                {
                    result = candidate;
                    return true;
                }
            }
            result = HighlightFeedbackCategory.Victory;
            return false;
        }
        /// <summary>
        /// Twelve reasons, each mapped to a snake_case string; MultiKill gives "multi_kill".
        /// </summary>
        public static string RawValue(this HighlightReasonPrimary value)
        {
            return value switch
            {
                HighlightReasonPrimary.Manual => "manual",
                HighlightReasonPrimary.TextEvidence => "text_evidence",
                HighlightReasonPrimary.AudioVisualSync => "audio_visual_sync",
                HighlightReasonPrimary.AudioSpike => "audio_spike",
                HighlightReasonPrimary.MotionSpike => "motion_spike",
                HighlightReasonPrimary.SustainedAction => "sustained_action",
                HighlightReasonPrimary.BossDefeat => "boss_defeat",
                HighlightReasonPrimary.ClutchComeback => "clutch_comeback",
                HighlightReasonPrimary.MultiKill => "multi_kill",
                HighlightReasonPrimary.VictoryBanner => "victory_banner",
                HighlightReasonPrimary.CrowdHype => "crowd_hype",
                HighlightReasonPrimary.EpicScenery => "epic_scenery",
                _ => throw new ArgumentOutOfRangeException(nameof(value))
            };
        }
        /// <summary>
        /// Up to twelve comparisons per call, each calling RawValue; "crowd_hype" matches only on
        /// the eleventh.
        /// </summary>
        public static bool TryParseReasonPrimary(string raw, out HighlightReasonPrimary result)
        {
            foreach (var candidate in AllReasonsPrimary)
            {
                if (string.Equals(RawValue(candidate), raw, StringComparison.Ordinal))
                {
                    result = candidate;
                    return true;
                }
            }
            result = HighlightReasonPrimary.Manual;
            return false;
        }
        /// <summary>
        /// Range labels keep the two-decimal formatting of the names: B0_35_0_50 gives "0.35_0.50".
        /// </summary>
        public static string RawValue(this HighlightScoreBucket value)
        {
            return value switch
            {
                HighlightScoreBucket.B0_0_0_25 => "0.0_0.25",
                HighlightScoreBucket.B0_25_0_35 => "0.25_0.35",
                HighlightScoreBucket.B0_35_0_50 => "0.35_0.50",
                HighlightScoreBucket.B0_50_0_75 => "0.50_0.75",
                HighlightScoreBucket.B0_75_1_00 => "0.75_1.00",
                _ => throw new ArgumentOutOfRangeException(nameof(value))
            };
        }
        /// <summary>
        /// "0.35_0.5" fails because comparison is on the exact text, not the numbers, and the
        /// output falls back to B0_0_0_25.
        /// </summary>
        public static bool TryParseScoreBucket(string raw, out HighlightScoreBucket result)
        {
            foreach (var candidate in AllScoreBuckets)
            {
                if (string.Equals(RawValue(candidate), raw, StringComparison.Ordinal))
                {
                    result = candidate;
                    return true;
                }
            }
            result = HighlightScoreBucket.B0_0_0_25;
            return false;
        }
        /// <summary>
        /// Record gives "record" and Replay gives "replay".
        /// </summary>
        public static string RawValue(this HighlightSessionMode value)
        {
            return value switch
            {
                HighlightSessionMode.Record => "record",
                HighlightSessionMode.Replay => "replay",
                _ => throw new ArgumentOutOfRangeException(nameof(value))
            };
        }
        /// <summary>
        /// "replay" parses to Replay; anything else outputs Record.
        /// </summary>
        public static bool TryParseSessionMode(string raw, out HighlightSessionMode result)
        {
            foreach (var candidate in AllSessionModes)
            {
                if (string.Equals(RawValue(candidate), raw, StringComparison.Ordinal))
                {
                    result = candidate;
                    return true;
                }
            }
            result = HighlightSessionMode.Record;
            return false;
        }
        /// <summary>
        /// Raw values are ratio strings with a colon: Portrait9x16 gives "9:16".
        /// </summary>
        public static string RawValue(this HighlightFeedbackAspect value)
        {
            return value switch
            {
                HighlightFeedbackAspect.Landscape16x9 => "16:9",
                HighlightFeedbackAspect.Portrait9x16 => "9:16",
                _ => throw new ArgumentOutOfRangeException(nameof(value))
            };
        }
        /// <summary>
        /// "9:16" parses to Portrait9x16; "9x16" fails and outputs Landscape16x9.
        /// </summary>
        public static bool TryParseAspect(string raw, out HighlightFeedbackAspect result)
        {
            foreach (var candidate in AllAspects)
            {
                if (string.Equals(RawValue(candidate), raw, StringComparison.Ordinal))
                {
                    result = candidate;
                    return true;
                }
            }
            result = HighlightFeedbackAspect.Landscape16x9;
            return false;
        }
        /// <summary>
        /// OnDevice gives "on_device"; Rule and Cloud map to single words.
        /// </summary>
        public static string RawValue(this HighlightDirector value)
        {
            return value switch
            {
                HighlightDirector.Rule => "rule",
                HighlightDirector.OnDevice => "on_device",
                HighlightDirector.Cloud => "cloud",
                _ => throw new ArgumentOutOfRangeException(nameof(value))
            };
        }
        /// <summary>
        /// "cloud" parses to Cloud; an empty string fails and outputs Rule.
        /// </summary>
        public static bool TryParseDirector(string raw, out HighlightDirector result)
        {
            foreach (var candidate in AllDirectors)
            {
                if (string.Equals(RawValue(candidate), raw, StringComparison.Ordinal))
                {
                    result = candidate;
                    return true;
                }
            }
            result = HighlightDirector.Rule;
            return false;
        }
        /// <summary>
        /// Count ranges use digits: TwoToThree gives "2_3" and SevenPlus gives "7_plus".
        /// </summary>
        public static string RawValue(this HighlightClipCountBucket value)
        {
            return value switch
            {
                HighlightClipCountBucket.Zero => "0",
                HighlightClipCountBucket.One => "1",
                HighlightClipCountBucket.TwoToThree => "2_3",
                HighlightClipCountBucket.FourToSix => "4_6",
                HighlightClipCountBucket.SevenPlus => "7_plus",
                _ => throw new ArgumentOutOfRangeException(nameof(value))
            };
        }
        /// <summary>
        /// "4_6" parses to FourToSix; "5" is not a listed value, so it fails and outputs Zero.
        /// </summary>
        public static bool TryParseClipCountBucket(string raw, out HighlightClipCountBucket result)
        {
            foreach (var candidate in AllClipCountBuckets)
            {
                if (string.Equals(RawValue(candidate), raw, StringComparison.Ordinal))
                {
                    result = candidate;
                    return true;
                }
            }
            result = HighlightClipCountBucket.Zero;
            return false;
        }
        /// <summary>
        /// Open-ended ranges use lt_ and gt_ prefixes: Lt10 gives "lt_10" and Gt60 gives "gt_60",
        /// while the others give "low_high".
        /// </summary>
        public static string RawValue(this HighlightDurationSecBucket value)
        {
            return value switch
            {
                HighlightDurationSecBucket.Lt10 => "lt_10",
                HighlightDurationSecBucket.S10To20 => "10_20",
                HighlightDurationSecBucket.S20To35 => "20_35",
                HighlightDurationSecBucket.S35To45 => "35_45",
                HighlightDurationSecBucket.S45To60 => "45_60",
                HighlightDurationSecBucket.Gt60 => "gt_60",
                _ => throw new ArgumentOutOfRangeException(nameof(value))
            };
        }
        /// <summary>
        /// "35_45" parses to S35To45; the numeric form "40" fails and outputs Lt10.
        /// </summary>
        public static bool TryParseDurationSecBucket(string raw, out HighlightDurationSecBucket result)
        {
            foreach (var candidate in AllDurationSecBuckets)
            {
                if (string.Equals(RawValue(candidate), raw, StringComparison.Ordinal))
                {
                    result = candidate;
                    return true;
                }
            }
            result = HighlightDurationSecBucket.Lt10;
            return false;
        }
        /// <summary>
        /// Millisecond ranges follow the same lt_/gt_ and "low_high" scheme: Ms5000To15000 gives
        /// "5000_15000".
        /// </summary>
        public static string RawValue(this HighlightLatencyMsBucket value)
        {
            return value switch
            {
                HighlightLatencyMsBucket.Lt1000 => "lt_1000",
                HighlightLatencyMsBucket.Ms1000To5000 => "1000_5000",
                HighlightLatencyMsBucket.Ms5000To15000 => "5000_15000",
                HighlightLatencyMsBucket.Ms15000To60000 => "15000_60000",
                HighlightLatencyMsBucket.Gt60000 => "gt_60000",
                _ => throw new ArgumentOutOfRangeException(nameof(value))
            };
        }
        /// <summary>
        /// "gt_60000" parses to Gt60000; "gt_60s" fails and outputs Lt1000.
        /// </summary>
        public static bool TryParseLatencyMsBucket(string raw, out HighlightLatencyMsBucket result)
        {
            foreach (var candidate in AllLatencyMsBuckets)
            {
                if (string.Equals(RawValue(candidate), raw, StringComparison.Ordinal))
                {
                    result = candidate;
                    return true;
                }
            }
            result = HighlightLatencyMsBucket.Lt1000;
            return false;
        }
    }
}
