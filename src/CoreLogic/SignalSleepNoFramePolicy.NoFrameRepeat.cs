namespace SelvoNor.CoreLogic;

/// <summary>
/// 有訊號待機的時間軸診斷——純資料形狀，沒有 WinRT、XAML 或任何平台依賴。
/// 由 UI 層填入，再交給 <see cref="SignalSleepNoFramePolicy"/> 判定；
/// 單元測試也可以直接建構。
/// 時間單位一律為秒；轉換由呼叫端完成，本型別沒有任何轉換。
/// </summary>
/// <param name="IsCapturing">擷取管線是否正在執行。</param>
/// <param name="ActiveGeneration">目前訂閱代次；0 表示尚未建立。</param>
/// <param name="GenerationAgeSeconds">目前代次建立已經過的秒數。</param>
/// <param name="HasCurrentFrame">目前代次是否已經收到過影格。</param>
/// <param name="LastFrameAgeSeconds">
/// 距離該代次最近一次實際看到影格已經過的秒數（ADR-0067 追加修訂 4）。
/// </param>
/// <param name="ReconnectGraceActive">重連寬限期是否仍在倒數。</param>
public readonly record struct SignalSleepNoFrameEvidence(
    bool IsCapturing,
    long ActiveGeneration,
    double GenerationAgeSeconds,
    bool HasCurrentFrame,
    double LastFrameAgeSeconds,
    bool ReconnectGraceActive);

/// <summary>
/// 有訊號待機逾時判定（ADR-0067）。純函式、沒有任何平台依賴，可由
/// Tests/SignalSleepNoFramePolicyTests.cs 單獨驗證。
/// </summary>
public static class SignalSleepNoFramePolicy
{
    /// <summary>預設逾時，單位為秒。</summary>
    public const double DefaultTimeoutSeconds = 5;

    /// <summary>
    /// 決定是否送出可操作的「訊號正常但看不到畫面」提示。
    /// 只讀取經過整理、以秒為單位的數值（ADR-0067 追加修訂 1）。
    /// </summary>
    /// <remarks>
    /// 嚴格判定，全部成立才送出提示：
    /// <list type="bullet">
    /// <item><description>
    /// <c>IsCapturing == true</c>、
    /// <c>ActiveGeneration &gt; 0</c>。
    /// </description></item>
    /// <item><description>
    /// 沒有 <c>ReconnectGraceActive</c>：重新連線診斷由重新連線狀態自己負責，
    /// 兩者不並行。
    /// </description></item>
    /// <item><description>逾時值必須是有限的正數。</description></item>
    /// <item><description>
    /// 有影格時，以<em>距離最近一次看見影格</em>的時間（<c>LastFrameAgeSeconds</c>）
    /// 判定；尚未看過任何一幀時，以<em>目前代次已等待</em>的時間
    /// （<c>GenerationAgeSeconds</c>）判定。
    /// </description></item>
    /// <item><description>該時間值必須是有限、非負而且嚴格大於逾時。</description></item>
    /// </list>
    /// </remarks>
    public static bool ShouldReportNoFrame(
        SignalSleepNoFrameEvidence evidence,
        double timeoutSeconds = DefaultTimeoutSeconds)
    {
        // Any of these blocks a report, and so does a timeout that is NaN, infinite, zero or
        // negative. While reconnect grace is active, the reconnect state owns the diagnosis.
        if (!evidence.IsCapturing || evidence.ActiveGeneration <= 0 ||
            evidence.ReconnectGraceActive || !IsPositiveFinite(timeoutSeconds))
            return false;

        // After a first frame, only the time since the last frame counts, so an older generation
        // that once had frames is not reported from its creation time.
        var idleAge = evidence.HasCurrentFrame
            ? evidence.LastFrameAgeSeconds
            : evidence.GenerationAgeSeconds;

        // Strictly greater: with the default timeout of 5 s, an age of exactly 5 does not report,
        // while 5.01 does. A NaN or negative age never reports.
        return IsFiniteNonNegative(idleAge) && idleAge > timeoutSeconds;
    }

    private static bool IsPositiveFinite(double value) =>
        value > 0 && !double.IsNaN(value) && !double.IsInfinity(value);

    private static bool IsFiniteNonNegative(double value) =>
        value >= 0 && !double.IsNaN(value) && !double.IsInfinity(value);
}
