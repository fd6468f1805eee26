/*
 * Decides which capture card, if any, to prompt about. Select tags each device with its list index
 * and keeps capture cards. It groups the aliases of one physical card by a USB
 * VID/PID-plus-instance key or an exact identity value, then drops groups matching the selected,
 * streaming or declined device. No groups gives None and several give Ambiguous. A single group is
 * deferred when every alias is a USB2 video alias of an exact MS2130, otherwise its preferred
 * alias is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelvoNor.CoreLogic;

public readonly record struct CaptureCardPromptSelection(
	CaptureCardPromptSelectionKind Kind,
	int? CandidateIndex,
	int PhysicalCardCount) {
	public int? SelectedIndex =>
		Kind == CaptureCardPromptSelectionKind.Selected ? CandidateIndex : null;

	public int? DeferredIndex =>
		Kind == CaptureCardPromptSelectionKind.Usb2OnlyDeferred ? CandidateIndex : null;
}

public static class CaptureCardPromptSelectionPolicy {
	const string Ms2130VidPid = "VID_345F&PID_2130";

	readonly record struct IndexedIdentity(int Index, CaptureDeviceIdentity Identity);

	public static CaptureCardPromptSelection Select(
		IReadOnlyList<CaptureDeviceIdentity> devices,
		CaptureDeviceIdentity? selected,
		CaptureDeviceIdentity? streaming,
		CaptureDeviceIdentity? declined) {
		ArgumentNullException.ThrowIfNull(devices);

		// Indexes are taken before filtering, so any index returned points into the caller's
		// devices list.
		var physicalCards = devices
			.Select((identity, index) => new IndexedIdentity(index, identity))
			.Where(item => item.Identity.IsCaptureCard)
			.GroupBy(item => CreateGroupingKey(item.Identity, item.Index), StringComparer.OrdinalIgnoreCase)
			.Where(group => !MatchesOwner(group, selected)
				&& !MatchesOwner(group, streaming)
				&& !MatchesOwner(group, declined))
			.Select(group => group.ToList())
			.ToList();

		if (physicalCards.Count == 0)
			return new CaptureCardPromptSelection(
				CaptureCardPromptSelectionKind.None,
				null,
				0);

		// Two or more remaining groups are separate physical cards, so only their count is
		// reported and no index is chosen.
		if (physicalCards.Count != 1)
			return new CaptureCardPromptSelection(
				CaptureCardPromptSelectionKind.Ambiguous,
				null,
				physicalCards.Count);

		var card = physicalCards[0];
		// GroupBy keeps source order within a group, so card[0] is the alias listed first.
		if (card.All(alias => IsUsb2VideoAlias(alias.Identity.Name)) &&
			card.All(alias => IsExactMs2130(alias.Identity))) {
			return new CaptureCardPromptSelection(
				CaptureCardPromptSelectionKind.Usb2OnlyDeferred,
				card[0].Index,
				1);
		}

		// USB3 video aliases rank 2, other names 1, USB2 video aliases 0, with ties going to the
		// lower index; aliases at 3 "USB2 Video" and 5 "Capture" pick 5.
		var candidate = card
			.OrderByDescending(alias => AliasPreference(alias.Identity.Name))
			.ThenBy(alias => alias.Index)
			.First();

		return new CaptureCardPromptSelection(
			CaptureCardPromptSelectionKind.Selected,
			candidate.Index,
			1);
	}

	static bool MatchesOwner(
		IEnumerable<IndexedIdentity> aliases,
		CaptureDeviceIdentity? owner) {
		if (!owner.HasValue) return false;
		var value = owner.Value;
		return aliases.Any(alias => IsSamePhysicalInstance(alias.Identity, value));
	}

	static bool IsSamePhysicalInstance(
		CaptureDeviceIdentity first,
		CaptureDeviceIdentity second) {
		var firstUsbKey = TryCreateUsbPhysicalKey(first);
		var secondUsbKey = TryCreateUsbPhysicalKey(second);
		// When either side yields a USB key, both need one and the keys must match; overlapping
		// plain values are compared only when neither does.
		if (firstUsbKey is not null || secondUsbKey is not null) {
			return firstUsbKey is not null
				&& secondUsbKey is not null
				&& firstUsbKey.Equals(secondUsbKey, StringComparison.OrdinalIgnoreCase);
		}

		var firstValues = IdentityValues(first)
			.Select(Normalize)
			.ToHashSet(StringComparer.OrdinalIgnoreCase);

		return IdentityValues(second)
			.Select(Normalize)
			.Any(firstValues.Contains);
	}

	static string CreateGroupingKey(CaptureDeviceIdentity identity, int fallbackIndex) {
		var usbPhysicalKey = TryCreateUsbPhysicalKey(identity);
		if (usbPhysicalKey is not null) return usbPhysicalKey;

		var exactKey = IdentityValues(identity)
			.Select(Normalize)
			.FirstOrDefault(value => value.Length > 0);
		// The fallback index keeps each identity without usable values in its own group.
		return exactKey is null
			? $"UNKNOWN:{fallbackIndex}"
			: $"EXACT:{exactKey}";
	}

	static string? TryCreateUsbPhysicalKey(CaptureDeviceIdentity identity) {
		var instances = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		foreach (var value in IdentityValues(identity)) {
			var vidPid = CaptureDeviceIdentityPolicy.ExtractVidPid(value)?.ToUpperInvariant();
			if (vidPid is null) continue;

			var normalized = Normalize(value);
			var segments = normalized.Split('\\', StringSplitOptions.RemoveEmptyEntries);
			var vidPidIndex = Array.FindIndex(
				segments,
				segment => segment.Contains("VID_", StringComparison.OrdinalIgnoreCase)
					&& segment.Contains("PID_", StringComparison.OrdinalIgnoreCase));
			// For "USB\VID_345F&PID_2130&MI_00\7&1A2B&0&0000" the segment at index 1 holds VID/PID
			// and the next segment, "7&1A2B&0&0000", is the instance, trimmed below to "7&1A2B&0".
			if (vidPidIndex < 0 || vidPidIndex + 1 >= segments.Length) continue;

			var vidPidSegment = segments[vidPidIndex];
			var instance = segments[vidPidIndex + 1];
			if (vidPidSegment.Contains("&MI_", StringComparison.OrdinalIgnoreCase)) {
				// Composite MI_xx and Windows MultiFormat instance suffixes
				// still describe the same physical USB card.
				instance = RemoveCompositeInterfaceSuffix(instance);
			}
			if (string.IsNullOrWhiteSpace(instance)) continue;

			instances.Add($"USB:{vidPid}|INSTANCE:{instance}");
		}

		// Never group by VID/PID alone: two identical USB cards are two
		// different candidates and must remain ambiguous.
		return instances.Count == 1 ? instances.Single() : null;
	}

	static string RemoveCompositeInterfaceSuffix(string instance) {
		var suffixIndex = instance.LastIndexOf('&');
		// Only a trailing '&' followed by exactly four hex digits is removed: "ABC&0000" becomes
		// "ABC", while "ABC&00" stays unchanged.
		if (suffixIndex < 0 || instance.Length - suffixIndex - 1 != 4) return instance;

		var suffix = instance[(suffixIndex + 1)..];
		return suffix.All(Uri.IsHexDigit) ? instance[..suffixIndex] : instance;
	}

	static bool IsExactMs2130(CaptureDeviceIdentity identity) {
		// An identity for which HasKnownVidPidConflict reports a conflict is never treated as an
		// MS2130, even if its extracted VID/PID matches.
		if (CaptureDeviceIdentityPolicy.HasKnownVidPidConflict(identity, identity)) return false;
		return string.Equals(
			CaptureDeviceIdentityPolicy.ExtractVidPid(identity),
			Ms2130VidPid,
			StringComparison.OrdinalIgnoreCase);
	}

	static int AliasPreference(string name) {
		if (IsUsb3VideoAlias(name)) return 2;
		if (IsUsb2VideoAlias(name)) return 0;
		return 1;
	}

	static bool IsUsb3VideoAlias(string name) =>
		CompactName(name).Contains("USB3VIDEO", StringComparison.Ordinal);

	static bool IsUsb2VideoAlias(string name) =>
		CompactName(name).Contains("USB2VIDEO", StringComparison.Ordinal);

	/// <summary>
	/// Dropping non-alphanumerics and upper-casing lets "usb2-video" and "USB2 Video" both match
	/// "USB2VIDEO".
	/// </summary>
	static string CompactName(string value) =>
		new(value
			.Where(char.IsLetterOrDigit)
			.Select(char.ToUpperInvariant)
			.ToArray());

	/// <summary>
	/// The yield order DevicePath, WinRTDeviceId, Id decides which value becomes the EXACT grouping
	/// key, and blank values are skipped.
	/// </summary>
	static IEnumerable<string> IdentityValues(CaptureDeviceIdentity identity) {
		if (!string.IsNullOrWhiteSpace(identity.DevicePath)) yield return identity.DevicePath;
		if (!string.IsNullOrWhiteSpace(identity.WinRTDeviceId)) yield return identity.WinRTDeviceId;
		if (!string.IsNullOrWhiteSpace(identity.Id)) yield return identity.Id;
	}

	/// <summary>
	/// Mapping '#' and '/' to '\' makes "usb#vid_1&amp;pid_2#abc" become "USB\VID_1&amp;PID_2\ABC",
	/// so paths written with different separators compare and split alike.
	/// </summary>
	static string Normalize(string value) =>
		value.Trim().Replace('#', '\\').Replace('/', '\\').ToUpperInvariant();
}
