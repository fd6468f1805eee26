/*
 * Turns a ThreadMessage into a display model for a conversation view. From picks one of three
 * bubble styles by sender, builds a header with a relative-time label, and loads image attachments
 * as bitmaps. BodyVisibility and AttachmentsVisibility are recomputed from Body and
 * AttachmentImages each time they are read. They raise no change notifications, so a binding sees
 * the attachment count only as it was when it read the value.
 */
using System;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using System.Collections.ObjectModel;
using Microsoft.UI.Xaml.Media.Imaging;
using SelvoNor.Helpers;
using SelvoNor.Services;

namespace SelvoNor.Views
{
    public sealed class MessageVm
    {
        public string Header { get; set; } = "";
        public string Body { get; set; } = "";

        public Brush BubbleBrush { get; set; } = new SolidColorBrush(Colors.Transparent);
        public Brush BodyBrush { get; set; } = new SolidColorBrush(Colors.Black);
        public HorizontalAlignment HorizontalAlign { get; set; } = HorizontalAlignment.Left;

        /// <summary>
        /// Hidden when the body is blank or exactly equals the placeholder string, so a message
        /// that carries only images shows just its pictures.
        /// </summary>
        public Visibility BodyVisibility =>
            (!string.IsNullOrWhiteSpace(Body) && Body != "[图片附件]")
                ? Visibility.Visible
                : Visibility.Collapsed;

        public ObservableCollection<BitmapImage> AttachmentImages { get; } = new();
        
        public Visibility AttachmentsVisibility =>
            AttachmentImages.Count > 0
                ? Visibility.Visible
                : Visibility.Collapsed;

        public static MessageVm From(ThreadMessage m)
        {
            var relative = FormatRelative(m.Ts);

            MessageVm vm;
            // Any sender other than "system" or "user", including null, falls through to the staff
            // style below.
            if (m.From == "system")
            {
                // System messages have no header and fold the relative time into the centred,
                // muted body text.
                vm = new MessageVm
                {
                    Header = "",
                    Body = $"── {m.Body} · {relative} ──",
                    HorizontalAlign = HorizontalAlignment.Center,
                    BubbleBrush = new SolidColorBrush(Colors.Transparent),
                    BodyBrush = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 113, 113, 122))
                };
            }
            else if (m.From == "user")
            {
                vm = new MessageVm
                {
                    Header = $"{L.Get("my_tickets.bubble.you")} · {m.Via} · {relative}",
                    Body = m.Body,
                    HorizontalAlign = HorizontalAlignment.Right,
                    BubbleBrush = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 244, 244, 245)), // #f4f4f5
                    BodyBrush = new SolidColorBrush(Colors.Black)
                };
            }
            else
            {
                // Staff messages show a fixed fallback name when StaffName is null.
                vm = new MessageVm
                {
                    Header = $"{m.StaffName ?? "Pririlia"} · {m.Via} · {relative}",
                    Body = m.Body,
                    HorizontalAlign = HorizontalAlignment.Left,
                    BubbleBrush = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 255, 107, 0)), // #ff6b00
                    BodyBrush = new SolidColorBrush(Colors.White)
                };
            }

            if (m.Attachments != null)
            {
                foreach (var att in m.Attachments)
                {
                    // Attachments with no URL or a non-image extension are skipped.
                    if (!string.IsNullOrEmpty(att.Url) && IsImage(att.Filename))
                    {
                        var bmp = new BitmapImage();
                        // new Uri throws on a malformed or relative address. The catch drops only
                        // that attachment. Because Add sits inside the try, no bitmap without a
                        // source is ever added.
                        try
                        {
                            bmp.UriSource = new Uri(att.Url);
                            vm.AttachmentImages.Add(bmp);
                        }
                        catch { }
                    }
                }
            }

            return vm;
        }

        private static bool IsImage(string filename)
        {
            if (string.IsNullOrEmpty(filename)) return false;
            var lower = filename.ToLowerInvariant();
            // The check is case-insensitive: "Photo.JPG" lowers to "photo.jpg" and matches.
            return lower.EndsWith(".png") || lower.EndsWith(".jpg") || lower.EndsWith(".jpeg") 
                   || lower.EndsWith(".gif") || lower.EndsWith(".webp");
        }

        /// <summary>
        /// Buckets elapsed seconds using truncating integer division. For example, a delta of 7300
        /// is under 86400, so it shows 7300/3600 = 2 hours. A timestamp in the future gives a
        /// negative delta, which falls into the "just now" case.
        /// </summary>
        private static string FormatRelative(long unix)
        {
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var delta = now - unix;
            if (delta < 60) return L.Get("my_tickets.time.just_now");
            if (delta < 3600) return $"{delta / 60}{L.Get("my_tickets.time.min_ago_suffix")}";
            if (delta < 86400) return $"{delta / 3600}{L.Get("my_tickets.time.hour_ago_suffix")}";
            if (delta < 604800) return $"{delta / 86400}{L.Get("my_tickets.time.day_ago_suffix")}";
            return $"{delta / 604800}{L.Get("my_tickets.time.week_ago_suffix")}";
        }
    }
}
