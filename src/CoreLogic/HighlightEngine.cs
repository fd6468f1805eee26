using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text.Json;

namespace SelvoNor.CoreLogic;

/// <summary>
/// 时间轴分辨率下的单行轻量特征（NDJSON 友好）。
/// </summary>
public sealed record HighlightSecondRecord(
    int T,
    int Seg = 0,
    double? LoudDb = null,
    double? Motion = null,
    bool Cut = false,
    double? Luma = null,
    double? Contrast = null,
    double? LoudMinDb = null,
    double? Area = null,
    double? Cx = null);

/// <summary>语义提示。</summary>
public sealed record HighlightSemanticHint(double T, int Seg, string Category, double Confidence);

/// <summary>用户 hotkey 标记（可选）。</summary>
public sealed record HighlightManualMark(double T, int Seg = 0);

/// <summary>高光时刻。</summary>
public sealed record HighlightMoment(
    string Id,
    double Start,
    double End,
    double Peak,
    double Score,
    string Category,
    IReadOnlyList<string> Reasons,
    string Kind);

/// <summary>时间轴上单点得分。</summary>
public readonly record struct HighlightTimelinePoint(double T, double Score);

/// <summary>会话级输出。</summary>
public sealed record HighlightSessionResult(
    int V,
    string PolicyVersion,
    IReadOnlyList<HighlightMoment> Events,
    IReadOnlyList<HighlightTimelinePoint> Timeline);
