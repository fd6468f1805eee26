/*
 * Gates Android AI control and tracks who owns phone input for one binding string.
 * PhoneAIControlLabPolicy allows control only on a lab build whose requested tier is exactly
 * "ultra". PhoneControlOwnershipPolicy guards its binding, owner and revision with one lock: Bind
 * or Invalidate resets the owner to None, Select sets an owner, and Allows checks one. Every
 * evidence flag in the record defaults to false.
 */
using System;

namespace SelvoNor.CoreLogic;

/// <summary>
/// Capability gate for the Android AI lab. Public Pririlia AI remains ordinary
/// observation-only, even on this lab tree.
/// </summary>
public static class PhoneAIControlLabPolicy
{
    /// <summary>
    /// The tier comparison is ordinal, so "Ultra" or a null tier gives false.
    /// </summary>
    public static bool AllowsAndroidControl(bool labBuild, string requestedTier) =>
        labBuild && string.Equals(requestedTier, "ultra", StringComparison.Ordinal);

    public static bool IsActive => false;
}

/// <summary>Fail-closed input ownership; observation means Manual.</summary>
public sealed class PhoneControlOwnershipPolicy
{
    private readonly object _gate = new();
    private string? _binding;
    private PhoneControlOwner _owner;
    /// <summary>
    /// Revision increases on every rebind, invalidation or owner change, so a caller can detect any
    /// change by comparing values.
    /// </summary>
    private long _revision;

    public PhoneControlOwner Owner { get { lock (_gate) return _owner; } }
    public long Revision { get { lock (_gate) return _revision; } }

    public void Bind(string binding)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(binding);
        lock (_gate)
        {
            // Binding the same string again keeps the current owner and revision.
            if (_binding == binding) return;
            _binding = binding;
            _owner = PhoneControlOwner.None;
            _revision++;
        }
    }

    public bool SelectManual(string binding) => Select(binding, PhoneControlOwner.Manual);
    public bool SelectAI(string binding) => Select(binding, PhoneControlOwner.AI);
    public bool AllowsManual(string binding) => Allows(binding, PhoneControlOwner.Manual);
    public bool AllowsAI(string binding) => Allows(binding, PhoneControlOwner.AI);

    public void Invalidate()
    {
        lock (_gate) { _binding = null; _owner = PhoneControlOwner.None; _revision++; }
    }

    private bool Select(string binding, PhoneControlOwner owner)
    {
        lock (_gate)
        {
            if (_binding is null || binding != _binding) return false;
            // Selecting the owner that is already set returns true without raising Revision.
            if (_owner != owner) { _owner = owner; _revision++; }
            return true;
        }
    }

    private bool Allows(string binding, PhoneControlOwner owner)
    {
        // After Bind or Invalidate the owner is None, so both Allows checks return false until a
        // matching Select.
        lock (_gate) return _binding is not null && binding == _binding && _owner == owner;
    }
}

/// <summary>Immutable fail-closed iPhone provisioning evidence snapshot.</summary>
public sealed record IosWdaPreflightEvidence(
    bool AdmissionAccepted = false,
    bool MediaStreaming = false,
    bool PririliaLinkTransport = false,
    bool ApplePeerDeclared = false,
    bool PrivateHostAccepted = false,
    bool PortAccepted = false,
    bool StatusResponseValid = false,
    bool WdaReady = false,
    bool DeviceInfoResponseValid = false,
    bool DeviceIdentityPresent = false,
    bool MediaEndpointStable = false);
