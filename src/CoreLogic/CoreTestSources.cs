namespace SelvoNor.CoreLogic
{
    /// <summary>
    /// Member names are lowercase, so ToString() yields ids such as "welcome"; renaming a member
    /// changes any string derived from it.
    /// </summary>
    public enum FirstRunStep
    {
        welcome,
        connect,
        device,
        entries,
        membership,
        finish
    }

    public enum FirstRunAudience
    {
        New,
        Upgrade
    }

    public static class FirstRunGuideFlow
    {
        /// <summary>
        /// Changing this value makes IsSeen false for every stored revision, so the guide is shown
        /// again to all users.
        /// </summary>
        public const string Revision = "firstrun-20261115";
        /// <summary>
        /// Settings key under which the last seen Revision is stored; renaming it loses the stored
        /// value and makes the guide count as unseen.
        /// </summary>
        public const string SeenKey = "firstrun.guide.revision";

        /// <summary>
        /// Any audience other than Upgrade falls back to the full list, so a future enum member
        /// would show all six steps.
        /// </summary>
        public static IReadOnlyList<FirstRunStep> Steps(FirstRunAudience audience) =>
            audience == FirstRunAudience.Upgrade ? UpgradeSteps : Full;

        /// <summary>
        /// Users who completed the legacy first run get the shorter upgrade sequence; everyone else
        /// gets the full one.
        /// </summary>
        public static FirstRunAudience AudienceAfterConsent(bool legacyCompleted) =>
            legacyCompleted ? FirstRunAudience.Upgrade : FirstRunAudience.New;

        /// <summary>
        /// The match is exact and case-sensitive. A null or missing stored value, or any older
        /// revision, counts as not seen.
        /// </summary>
        public static bool IsSeen(string? seenRevision) => seenRevision == Revision;

        /// <summary>
        /// Steps run in array order, and finish must stay last in both lists. The returned arrays
        /// are shared statics exposed as read-only lists, so callers must not cast them back and
        /// mutate them.
        /// </summary>
        private static readonly FirstRunStep[] Full =
        [
            FirstRunStep.welcome,
            FirstRunStep.connect,
            FirstRunStep.device,
            FirstRunStep.entries,
            FirstRunStep.membership,
            FirstRunStep.finish
        ];

        /// <summary>
        /// Upgrade users skip connect and device but keep the same relative order as Full: welcome,
        /// entries, membership, finish.
        /// </summary>
        private static readonly FirstRunStep[] UpgradeSteps =
        [
            FirstRunStep.welcome,
            FirstRunStep.entries,
            FirstRunStep.membership,
            FirstRunStep.finish
        ];
    }

    internal static class FaqCatalog
    {
        internal const string SymptomLabelKey = "faq/label/symptom";
        internal const string CheckLabelKey = "faq/label/check";
        internal const string FixLabelKey = "faq/label/fix";
        internal const string LinkLabelKey = "faq/link/open";
        internal const string SearchPlaceholderKey = "faq/search/placeholder";
        internal const string SearchEmptyKey = "faq/search/empty";

        /// <summary>
        /// Ids are yielded in section order, then item order. Nothing enforces uniqueness, so any
        /// lookup that relies on unique item ids depends on the catalog having no duplicates.
        /// </summary>
        internal static IEnumerable<string> ItemIds => Sections.SelectMany(static section => section.Items.Select(static item => item.Id));

        /// <summary>
        /// Section order and item order here are the order they are displayed in. Values are
        /// resource keys, not text. A step key may be shared across items, for example
        /// s_others_desktop and s_usb3. LinkPath is a site-relative path or null, and a null
        /// LinkPath means the item shows no link.
        /// </summary>
        internal static readonly IReadOnlyList<FaqSection> Sections =
        [
            new FaqSection("connect", "faq/section/connect", "\uE703",
            [
                new FaqItem("wiring", "faq/wiring/q", "faq/wiring/symptom", "faq/wiring/check",
                    ["faq/wiring/s_hdmi", "faq/wiring/s_usb_desktop", "faq/wiring/s_loop", "faq/wiring/s_source"], null),
                new FaqItem("consoles", "faq/consoles/q", "faq/consoles/symptom", "faq/consoles/check",
                    ["faq/consoles/s_switch", "faq/consoles/s_ps", "faq/consoles/s_xbox", "faq/consoles/s_res"], null),
                new FaqItem("loopout_hdcp", "faq/loopout_hdcp/q", "faq/loopout_hdcp/symptom", "faq/loopout_hdcp/check",
                    ["faq/loopout_hdcp/s_hdcp_off", "faq/loopout_hdcp/s_protected", "faq/loopout_hdcp/s_loop_check", "faq/loopout_hdcp/s_loop_spec"], null)
            ]),
            new FaqSection("device", "faq/section/device", "\uE783",
            [
                new FaqItem("no_device", "faq/no_device/q", "faq/no_device/symptom", "faq/no_device/check_win",
                    ["faq/no_device/s_data_cable", "faq/no_device/s_port_desktop", "faq/no_device/s_perm_win", "faq/no_device/s_driver_win", "faq/no_device/s_others_desktop", "faq/no_device/s_replug"], null),
                new FaqItem("black_screen", "faq/black_screen/q", "faq/black_screen/symptom", "faq/black_screen/check",
                    ["faq/black_screen/s_source_on", "faq/black_screen/s_hdmi_seat", "faq/black_screen/s_hdcp", "faq/black_screen/s_1080", "faq/no_device/s_others_desktop", "faq/black_screen/s_power_cycle"], null)
            ]),
            new FaqSection("audio", "faq/section/audio", "\uE767",
            [
                new FaqItem("no_audio", "faq/no_audio/q", "faq/no_audio/symptom", "faq/no_audio/check",
                    ["faq/no_audio/s_console_out", "faq/no_audio/s_passthrough_desktop", "faq/no_audio/s_record_win", "faq/no_audio/s_replug"], null),
                new FaqItem("noise", "faq/noise/q", "faq/noise/symptom", "faq/noise/check",
                    ["faq/noise/s_direct", "faq/noise/s_hum", "faq/noise/s_cables", "faq/noise/s_load", "faq/noise/s_resync"], null),
                new FaqItem("av_sync", "faq/av_sync/q", "faq/av_sync/symptom", "faq/av_sync/check",
                    ["faq/av_sync/s_effects_desktop", "faq/av_sync/s_double", "faq/av_sync/s_bt", "faq/av_sync/s_load", "faq/av_sync/s_recording"], null),
                new FaqItem("echo", "faq/echo/q", "faq/echo/symptom", "faq/echo/check",
                    ["faq/echo/s_headphones", "faq/echo/s_mic_monitor", "faq/echo/s_once", "faq/echo/s_distance"], null)
            ]),
            new FaqSection("picture", "faq/section/picture", "\uE7F4",
            [
                new FaqItem("color", "faq/color/q", "faq/color/symptom", "faq/color/check",
                    ["faq/color/s_hdr", "faq/color/s_range", "faq/color/s_reset", "faq/color/s_cable"], null),
                new FaqItem("resolution", "faq/resolution/q", "faq/resolution/symptom", "faq/resolution/check",
                    ["faq/resolution/s_console", "faq/resolution/s_usb3", "faq/resolution/s_bandwidth", "faq/resolution/s_pick", "faq/resolution/s_plan"], null),
                new FaqItem("stutter", "faq/stutter/q", "faq/stutter/symptom", "faq/stutter/check",
                    ["faq/resolution/s_usb3", "faq/stutter/s_effects", "faq/stutter/s_power_desktop", "faq/stutter/s_apps", "faq/stutter/s_lower"], null)
            ]),
            new FaqSection("recording", "faq/section/recording", "\uE7C8",
            [
                new FaqItem("record_failed", "faq/record_failed/q", "faq/record_failed/symptom", "faq/record_failed/check",
                    ["faq/record_failed/s_space", "faq/record_failed/s_location_desktop", "faq/record_failed/s_stop_first", "faq/record_failed/s_codec_desktop", "faq/record_failed/s_test"], null),
                new FaqItem("file_location", "faq/file_location/q", "faq/file_location/symptom", "faq/file_location/check_win",
                    ["faq/file_location/s_find_win", "faq/file_location/s_change_desktop"], null),
                new FaqItem("watermark", "faq/watermark/q", "faq/watermark/symptom", "faq/watermark/check",
                    ["faq/watermark/s_upgrade", "faq/watermark/s_setting", "faq/watermark/s_per_recording", "faq/watermark/s_still_free"], "/pro")
            ]),
            new FaqSection("director", "faq/section/director", "\uE8A9",
            [
                new FaqItem("director_basics", "faq/director_basics/q", "faq/director_basics/symptom", "faq/director_basics/check",
                    ["faq/director_basics/s_open", "faq/director_basics/s_limit", "faq/director_basics/s_stop", "faq/director_basics/s_leave_edit"], "/pro"),
                new FaqItem("director_audio", "faq/director_audio/q", "faq/director_audio/symptom", "faq/director_audio/check_desktop",
                    ["faq/director_audio/s_include_desktop", "faq/director_audio/s_listen_desktop", "faq/director_audio/s_test"], null)
            ]),
            new FaqSection("link", "faq/section/link", "\uE71B",
            [
                new FaqItem("link_connect", "faq/link_connect/q", "faq/link_connect/symptom", "faq/link_connect/check",
                    ["faq/link_connect/s_same_wifi", "faq/link_connect/s_isolation", "faq/link_connect/s_firewall_win", "faq/link_connect/s_manual", "faq/link_connect/s_qr"], "/link"),
                new FaqItem("link_no_audio", "faq/link_no_audio/q", "faq/link_no_audio/symptom", "faq/link_no_audio/check",
                    ["faq/link_no_audio/s_android10", "faq/link_no_audio/s_blocked", "faq/link_no_audio/s_ios", "faq/link_no_audio/s_receiver", "faq/link_no_audio/s_reconnect"], "/link"),
                new FaqItem("link_lag", "faq/link_lag/q", "faq/link_lag/symptom", "faq/link_lag/check",
                    ["faq/link_lag/s_5g", "faq/link_lag/s_wired", "faq/link_lag/s_busy", "faq/link_lag/s_lower", "faq/link_lag/s_adb_desktop"], "/link")
            ]),
            new FaqSection("membership", "faq/section/membership", "\uE734",
            [
                new FaqItem("tiers", "faq/tiers/q", "faq/tiers/symptom", "faq/tiers/check",
                    ["faq/tiers/s_try_free", "faq/tiers/s_compare", "faq/tiers/s_no_boost", "faq/tiers/s_account", "faq/tiers/s_hardware"], "/pro"),
                new FaqItem("purchase", "faq/purchase/q", "faq/purchase/symptom", "faq/purchase/check",
                    ["faq/purchase/s_sign_in", "faq/purchase/s_region", "faq/purchase/s_web_desktop", "faq/purchase/s_return_desktop"], "/pro"),
                new FaqItem("sync_restore", "faq/sync_restore/q", "faq/sync_restore/symptom", "faq/sync_restore/check",
                    ["faq/sync_restore/s_same_account", "faq/sync_restore/s_refresh", "faq/sync_restore/s_network", "faq/sync_restore/s_contact"], "/faq#faq-answer-preview-v2-q7"),
                new FaqItem("claim_code", "faq/claim_code/q", "faq/claim_code/symptom", "faq/claim_code/check",
                    ["faq/claim_code/s_sign_in", "faq/claim_code/s_enter", "faq/claim_code/s_web", "faq/claim_code/s_once", "faq/claim_code/s_fail"], "/activate")
            ]),
            new FaqSection("account", "faq/section/account", "\uE77B",
            [
                new FaqItem("sign_in", "faq/sign_in/q", "faq/sign_in/symptom", "faq/sign_in/check",
                    ["faq/sign_in/s_region", "faq/sign_in/s_spam", "faq/sign_in/s_methods", "faq/sign_in/s_network", "faq/sign_in/s_switch"], null)
            ]),
            new FaqSection("install", "faq/section/install", "\uE896",
            [
                new FaqItem("install", "faq/install/q", "faq/install/symptom", "faq/install/check_win",
                    ["faq/install/s_smartscreen_win", "faq/install/s_arch_win", "faq/install/s_uac_win", "faq/install/s_av_win"], "/download"),
                new FaqItem("update", "faq/update/q", "faq/update/symptom", "faq/update/check",
                    ["faq/update/s_check_win", "faq/update/s_manual_win", "faq/update/s_uac_win"], "/download"),
                new FaqItem("requirements", "faq/requirements/q", "faq/requirements/symptom", "faq/requirements/check",
                    ["faq/requirements/s_macos_min", "faq/requirements/s_windows_min", "faq/requirements/s_ipad_min", "faq/requirements/s_android_min", "faq/requirements/s_usb"], "/download")
            ])
        ];
    }

    /// <summary>
    /// FailureKind is null exactly when Succeeded is true; every failure path sets a non-null kind.
    /// </summary>
    public sealed record ExternalLaunchOutcome(bool Succeeded, string? FailureKind)
    {
        /// <summary>
        /// Turns one launch attempt into exactly one of four outcomes: success, "Declined",
        /// "Cancelled" or an exception type name. Exceptions thrown by the delegate never escape
        /// this method.
        /// </summary>
        public static async Task<ExternalLaunchOutcome> RunAsync(Func<Task<bool>> launch)
        {
            try
            {
                // A false result from the delegate counts as a user decline, not an error, so it
                // gets the fixed kind "Declined" rather than an exception name.
                return await launch()
                    ? new ExternalLaunchOutcome(true, null)
                    : new ExternalLaunchOutcome(false, "Declined");
            }
            catch (OperationCanceledException)
            {
                // This catch must stay ahead of the general one: OperationCanceledException (and
                // TaskCanceledException, which derives from it) would otherwise be reported by
                // type name instead of the stable "Cancelled" kind.
                return new ExternalLaunchOutcome(false, "Cancelled");
            }
            catch (Exception exception)
            {
                // Any other exception is reduced to its short type name, for example
                // "InvalidOperationException", so callers get a compact failure kind and the
                // exception object itself is not kept.
                return new ExternalLaunchOutcome(false, exception.GetType().Name);
            }
        }
    }

    internal sealed record FaqSection(
        string Id,
        string TitleKey,
        string Glyph,
        IReadOnlyList<FaqItem> Items);

    /// <summary>
    /// StepKeys lists the fix steps in display order. LinkPath may carry a fragment, as in
    /// "/faq#...".
    /// </summary>
    internal sealed record FaqItem(
        string Id,
        string QuestionKey,
        string SymptomKey,
        string CheckKey,
        IReadOnlyList<string> StepKeys,
        string? LinkPath);
}
