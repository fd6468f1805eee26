/*
 * Encodes an invitation string as a QR PNG on a worker thread, decodes it into a bitmap and shows
 * it in the share panel; blank input or a failure hides the panel. Each call takes a new
 * generation number, and a check after every await drops results once a newer call starts or the
 * dialog closes.
 */
using System;
using System.Threading;
using SelvoNor.Helpers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Storage.Streams;
using System.Text.Json.Nodes;
using System.Text.Json;

namespace SelvoNor.Views
{
    public sealed partial class AndroidPhoneSourceDialog : ContentDialog, IDisposable
    {
        private async void UpdateDesktopSecureQrCode(string invitation)
        {
            // Incrementing before the blank check means even a cleared invitation cancels any
            // render still in flight.
            long generation = Interlocked.Increment(ref _desktopSecureQrGeneration);
            if (string.IsNullOrWhiteSpace(invitation))
            {
                ShareDesktopSecureQRCode.Source = null;
                ShareDesktopSecureQrPanel.Visibility = Visibility.Collapsed;
                return;
            }

            try
            {
                // Error correction level M, 8 pixels per module.
                var png = await System.Threading.Tasks.Task.Run(() => QRCoder.PngByteQRCodeHelper.GetQRCode(
                    invitation,
                    QRCoder.QRCodeGenerator.ECCLevel.M,
                    8));
                if (_isClosed || generation != Volatile.Read(ref _desktopSecureQrGeneration)) return;

                using var stream = new InMemoryRandomAccessStream();
                using (var writer = new DataWriter(stream.GetOutputStreamAt(0)))
                {
                    writer.WriteBytes(png);
                    await writer.StoreAsync();
                    // Detaching keeps the stream open when the writer is disposed, so the bitmap
                    // can still read it.
                    writer.DetachStream();
                }
                if (_isClosed || generation != Volatile.Read(ref _desktopSecureQrGeneration)) return;
                // Writing left the position at the end, so rewind before decoding.
                stream.Seek(0);
                var image = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage();
                await image.SetSourceAsync(stream);
                if (_isClosed || generation != Volatile.Read(ref _desktopSecureQrGeneration)) return;
                ShareDesktopSecureQRCode.Source = image;
                ShareDesktopSecureQrPanel.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                // A stale failure must not hide a newer, successful code.
                if (_isClosed || generation != Volatile.Read(ref _desktopSecureQrGeneration)) return;
                ShareDesktopSecureQRCode.Source = null;
                ShareDesktopSecureQrPanel.Visibility = Visibility.Collapsed;
                Logger.Log("PririliaLinkDesktopSender", "Secure invitation QR rendering failed (" + ex.GetType().Name + ")");
            }
        }
    }
}
