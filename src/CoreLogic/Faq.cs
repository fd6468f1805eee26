/*
 * Holds the help catalogue as fixed data. Sections is a read-only list of FaqSection records in
 * display order; each section has an id, a title key, an icon glyph string and its FaqItem
 * records. Each item names its question, symptom and check keys, an ordered array of step keys,
 * and a link target or null. Text fields hold path-like keys such as "faq/wiring/q" rather than
 * display text. ItemIds is a property, not a field, so it builds the flattened id sequence from
 * Sections again each time it is enumerated.
 */
namespace SelvoNor.CoreLogic;

using System.Collections.Generic;
using System.Linq;

// The fixed help catalogue: the section order, each item's step keys and its link target.
internal static class FaqCatalog
{
    // The four shared field labels.
    internal const string SymptomLabelKey = "faq/label/symptom";
    /// <summary>
    /// The symptom, check, fix and link headings are single keys, the same for every item. Each
    /// item's own text comes from the keys it carries. Where a check key has a platform suffix, for
    /// example "faq/no_device/check_win", "faq/install/check_win" or
    /// "faq/director_audio/check_desktop", the catalogue holds only that one platform's variant.
    /// Any other platform's variant would need a different key in the item itself, because these
    /// labels do not change.
    /// </summary>
    internal const string CheckLabelKey = "faq/label/check";
    /// <summary>
    /// Step keys are not all unique to one item. "faq/no_device/s_others_desktop" appears under
    /// both no_device and black_screen, and "faq/resolution/s_usb3" appears under both resolution
    /// and stutter. Changing the text behind such a key changes every item that lists it. Step
    /// order within each array is the order written.
    /// </summary>
    internal const string FixLabelKey = "faq/label/fix";
    /// <summary>
    /// Non-null link targets are relative paths with the leading slash kept: "/pro", "/link",
    /// "/download", "/activate", and one path that also carries a fragment after "#". A null target
    /// means the item has no link. Items with no link outnumber items with one, so a null target is
    /// the usual case, not an error.
    /// </summary>
    internal const string LinkLabelKey = "faq/link/open";

    // The single search control's prompt and its empty state. Search FILTERS the fixed
    // catalogue; it never opens a web search or a chat — nothing of the user's is sent anywhere.
    internal const string SearchPlaceholderKey = "faq/search/placeholder";
    /// <summary>
    /// Section ids and item ids share no separate prefix, and "install" is both a section id and an
    /// item id. An id string alone therefore does not show which of the two it names. Nothing in
    /// the catalogue enforces unique item ids. As written they are all distinct, so ItemIds yields
    /// each item exactly once, in section order and then item order.
    /// </summary>
    internal const string SearchEmptyKey = "faq/search/empty";

    // Every item id in Sections, in order.
    internal static IEnumerable<string> ItemIds =>
        Sections.SelectMany(section => section.Items.Select(item => item.Id));

    // Link targets keep their leading slash.
    internal static readonly IReadOnlyList<FaqSection> Sections = new[]
    {
        new FaqSection("connect", "faq/section/connect", "\uE703", new[]
        {
            new FaqItem("wiring", "faq/wiring/q", "faq/wiring/symptom", "faq/wiring/check",
                new[] { "faq/wiring/s_hdmi", "faq/wiring/s_usb_desktop", "faq/wiring/s_loop", "faq/wiring/s_source" }, null),
            new FaqItem("consoles", "faq/consoles/q", "faq/consoles/symptom", "faq/consoles/check",
                new[] { "faq/consoles/s_switch", "faq/consoles/s_ps", "faq/consoles/s_xbox", "faq/consoles/s_res" }, null),
            new FaqItem("loopout_hdcp", "faq/loopout_hdcp/q", "faq/loopout_hdcp/symptom", "faq/loopout_hdcp/check",
                new[] { "faq/loopout_hdcp/s_hdcp_off", "faq/loopout_hdcp/s_protected", "faq/loopout_hdcp/s_loop_check", "faq/loopout_hdcp/s_loop_spec" }, null),
        }),
        new FaqSection("device", "faq/section/device", "\uE783", new[]
        {
            // The Windows wording of the platform-specific check.
            new FaqItem("no_device", "faq/no_device/q", "faq/no_device/symptom", "faq/no_device/check_win",
                new[] { "faq/no_device/s_data_cable", "faq/no_device/s_port_desktop", "faq/no_device/s_perm_win", "faq/no_device/s_driver_win", "faq/no_device/s_others_desktop", "faq/no_device/s_replug" }, null),
            new FaqItem("black_screen", "faq/black_screen/q", "faq/black_screen/symptom", "faq/black_screen/check",
                new[] { "faq/black_screen/s_source_on", "faq/black_screen/s_hdmi_seat", "faq/black_screen/s_hdcp", "faq/black_screen/s_1080", "faq/no_device/s_others_desktop", "faq/black_screen/s_power_cycle" }, null),
        }),
        new FaqSection("audio", "faq/section/audio", "\uE767", new[]
        {
            new FaqItem("no_audio", "faq/no_audio/q", "faq/no_audio/symptom", "faq/no_audio/check",
                new[] { "faq/no_audio/s_console_out", "faq/no_audio/s_passthrough_desktop", "faq/no_audio/s_record_win", "faq/no_audio/s_replug" }, null),
            new FaqItem("noise", "faq/noise/q", "faq/noise/symptom", "faq/noise/check",
                new[] { "faq/noise/s_direct", "faq/noise/s_hum", "faq/noise/s_cables", "faq/noise/s_load", "faq/noise/s_resync" }, null),
            new FaqItem("av_sync", "faq/av_sync/q", "faq/av_sync/symptom", "faq/av_sync/check",
                new[] { "faq/av_sync/s_effects_desktop", "faq/av_sync/s_double", "faq/av_sync/s_bt", "faq/av_sync/s_load", "faq/av_sync/s_recording" }, null),
            new FaqItem("echo", "faq/echo/q", "faq/echo/symptom", "faq/echo/check",
                new[] { "faq/echo/s_headphones", "faq/echo/s_mic_monitor", "faq/echo/s_once", "faq/echo/s_distance" }, null),
        }),
        new FaqSection("picture", "faq/section/picture", "\uE7F4", new[]
        {
            new FaqItem("color", "faq/color/q", "faq/color/symptom", "faq/color/check",
                new[] { "faq/color/s_hdr", "faq/color/s_range", "faq/color/s_reset", "faq/color/s_cable" }, null),
            new FaqItem("resolution", "faq/resolution/q", "faq/resolution/symptom", "faq/resolution/check",
                new[] { "faq/resolution/s_console", "faq/resolution/s_usb3", "faq/resolution/s_bandwidth", "faq/resolution/s_pick", "faq/resolution/s_plan" }, null),
            new FaqItem("stutter", "faq/stutter/q", "faq/stutter/symptom", "faq/stutter/check",
                new[] { "faq/resolution/s_usb3", "faq/stutter/s_effects", "faq/stutter/s_power_desktop", "faq/stutter/s_apps", "faq/stutter/s_lower" }, null),
            new FaqItem("enhancement_hardware", "faq/enhancement_hardware/q", "faq/enhancement_hardware/symptom", "faq/enhancement_hardware/check",
                new[] { "faq/enhancement_hardware/s_top", "faq/enhancement_hardware/s_balanced", "faq/enhancement_hardware/s_light", "faq/enhancement_hardware/s_unsupported", "faq/enhancement_hardware/s_stutter", "faq/enhancement_hardware/s_display" }, null),
        }),
        new FaqSection("recording", "faq/section/recording", "\uE7C8", new[]
        {
            new FaqItem("record_failed", "faq/record_failed/q", "faq/record_failed/symptom", "faq/record_failed/check",
                new[] { "faq/record_failed/s_space", "faq/record_failed/s_location_desktop", "faq/record_failed/s_stop_first", "faq/record_failed/s_codec_desktop", "faq/record_failed/s_test" }, null),
            // The Windows wording of the save location.
            new FaqItem("file_location", "faq/file_location/q", "faq/file_location/symptom", "faq/file_location/check_win",
                new[] { "faq/file_location/s_find_win", "faq/file_location/s_change_desktop" }, null),
            new FaqItem("watermark", "faq/watermark/q", "faq/watermark/symptom", "faq/watermark/check",
                new[] { "faq/watermark/s_upgrade", "faq/watermark/s_setting", "faq/watermark/s_per_recording", "faq/watermark/s_still_free" }, "/pro"),
        }),
        new FaqSection("director", "faq/section/director", "\uE8A9", new[]
        {
            new FaqItem("director_basics", "faq/director_basics/q", "faq/director_basics/symptom", "faq/director_basics/check",
                new[] { "faq/director_basics/s_open", "faq/director_basics/s_limit", "faq/director_basics/s_stop", "faq/director_basics/s_leave_edit" }, "/pro"),
            new FaqItem("director_audio", "faq/director_audio/q", "faq/director_audio/symptom", "faq/director_audio/check_desktop",
                new[] { "faq/director_audio/s_include_desktop", "faq/director_audio/s_listen_desktop", "faq/director_audio/s_test" }, null),
        }),
        new FaqSection("link", "faq/section/link", "\uE71B", new[]
        {
            new FaqItem("link_connect", "faq/link_connect/q", "faq/link_connect/symptom", "faq/link_connect/check",
                new[] { "faq/link_connect/s_same_wifi", "faq/link_connect/s_isolation", "faq/link_connect/s_firewall_win", "faq/link_connect/s_manual", "faq/link_connect/s_qr" }, "/link"),
            new FaqItem("link_no_audio", "faq/link_no_audio/q", "faq/link_no_audio/symptom", "faq/link_no_audio/check",
                new[] { "faq/link_no_audio/s_android10", "faq/link_no_audio/s_blocked", "faq/link_no_audio/s_ios", "faq/link_no_audio/s_receiver", "faq/link_no_audio/s_reconnect" }, "/link"),
            new FaqItem("link_lag", "faq/link_lag/q", "faq/link_lag/symptom", "faq/link_lag/check",
                new[] { "faq/link_lag/s_5g", "faq/link_lag/s_wired", "faq/link_lag/s_busy", "faq/link_lag/s_lower", "faq/link_lag/s_adb_desktop" }, "/link"),
        }),
        new FaqSection("membership", "faq/section/membership", "\uE734", new[]
        {
            new FaqItem("tiers", "faq/tiers/q", "faq/tiers/symptom", "faq/tiers/check",
                new[] { "faq/tiers/s_try_free", "faq/tiers/s_compare", "faq/tiers/s_no_boost", "faq/tiers/s_account", "faq/tiers/s_hardware" }, "/pro"),
            new FaqItem("purchase", "faq/purchase/q", "faq/purchase/symptom", "faq/purchase/check",
                new[] { "faq/purchase/s_sign_in", "faq/purchase/s_region", "faq/purchase/s_web_desktop", "faq/purchase/s_return_desktop" }, "/pro"),
            new FaqItem("sync_restore", "faq/sync_restore/q", "faq/sync_restore/symptom", "faq/sync_restore/check",
                new[] { "faq/sync_restore/s_same_account", "faq/sync_restore/s_refresh", "faq/sync_restore/s_network", "faq/sync_restore/s_contact" }, "/faq#faq-answer-preview-v2-q7"),
            new FaqItem("claim_code", "faq/claim_code/q", "faq/claim_code/symptom", "faq/claim_code/check",
                new[] { "faq/claim_code/s_sign_in", "faq/claim_code/s_enter", "faq/claim_code/s_web", "faq/claim_code/s_once", "faq/claim_code/s_fail" }, "/activate"),
        }),
        new FaqSection("account", "faq/section/account", "\uE77B", new[]
        {
            new FaqItem("sign_in", "faq/sign_in/q", "faq/sign_in/symptom", "faq/sign_in/check",
                new[] { "faq/sign_in/s_region", "faq/sign_in/s_spam", "faq/sign_in/s_methods", "faq/sign_in/s_network", "faq/sign_in/s_switch" }, null),
        }),
        new FaqSection("install", "faq/section/install", "\uE896", new[]
        {
            new FaqItem("install", "faq/install/q", "faq/install/symptom", "faq/install/check_win",
                new[] { "faq/install/s_smartscreen_win", "faq/install/s_arch_win", "faq/install/s_uac_win", "faq/install/s_av_win" }, "/download"),
            new FaqItem("update", "faq/update/q", "faq/update/symptom", "faq/update/check",
                new[] { "faq/update/s_check_win", "faq/update/s_manual_win", "faq/update/s_uac_win" }, "/download"),
            new FaqItem("requirements", "faq/requirements/q", "faq/requirements/symptom", "faq/requirements/check",
                new[] { "faq/requirements/s_macos_min", "faq/requirements/s_windows_min", "faq/requirements/s_ipad_min", "faq/requirements/s_android_min", "faq/requirements/s_usb" }, "/download"),
        }),
    };
}
