/*
 * States the link hub shows for its picture, security and audio signal, and how draining profile
 * persistence ended.
 */
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Windows.Storage;
using Windows.Storage.AccessCache;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Hidden is zero, so an unset picture state reads as hidden.
/// </summary>
public enum PririliaLinkHubPictureState
{
    Hidden,
    Connecting,
    Securing,
    Authenticating,
    WaitingForFirstFrame,
    Streaming,
    Interrupted
}

public enum PririliaLinkHubSecurityState
{
    Hidden,
    Securing,
    Encrypted,
    Compatibility
}

public enum PririliaLinkHubAudioSignal
{
    Unknown,
    Waiting,
    Receiving,
    Unavailable
}

internal enum PririliaLinkProfilePersistenceDrainOutcome
{
    Succeeded,
    TimedOut,
    Failed
}
