/*
 * Exception carrying a string code, also used as its message, plus an optional retry-after value
 * for callers.
 */
using System;
using SelvoNor.CoreLogic;

namespace SelvoNor.Services;

/// <summary>Typed, transport-independent safe stop.</summary>
public sealed class UserDataSyncException : Exception
{
    public UserDataSyncException(string code, int? retryAfter = null) : base(code) { Code = code; RetryAfter = retryAfter; }
    public string Code { get; }
    public int? RetryAfter { get; }
}
