/*
 * Shows an invitation string as a QR image in the dialog's share panel, and hides the panel when
 * the string is blank or rendering fails. The bytes are encoded on a background thread, copied
 * into an in-memory stream and decoded by a BitmapImage. A shared generation counter, raised on
 * every call, lets a newer call make older ones drop their results.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using SelvoNor.Helpers;
using SelvoNor.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Media.Core;
using Windows.Storage.Streams;

namespace SelvoNor.Views
{
    public sealed partial class AndroidPhoneSourceDialog : ContentDialog, IDisposable
    {
        private async void RenderDesktopSecureQrCode(string invitation)
        {
            // Blank calls also take a generation, so they cancel any render still in flight.
            long generation = Interlocked.Increment(ref _desktopSecureQrGeneration);
            if (string.IsNullOrWhiteSpace(invitation))
            {
                ShareDesktopSecureQRCode.Source = null;
                ShareDesktopSecureQrPanel.Visibility = Visibility.Collapsed;
                return;
            }

            try
            {
                byte[] bytes = await Task.Run(() => new QRCodeEncoder().Encode(invitation));
                // A result is stale if another call started or the dialog closed during the await;
                // the same check follows each await.
                if (_isClosed || generation != Volatile.Read(ref _desktopSecureQrGeneration)) return;

                using var stream = new InMemoryRandomAccessStream();
                using (var writer = new DataWriter(stream.GetOutputStreamAt(0)))
                {
                    writer.WriteBytes(bytes);
                    await writer.StoreAsync();
                    // Detaching keeps the stream open after the writer is disposed, so it can
                    // still be read below.
                    writer.DetachStream();
                }
                if (_isClosed || generation != Volatile.Read(ref _desktopSecureQrGeneration)) return;

                // Writing left the position at the end, so the decoder needs it back at the start.
                stream.Seek(0);
                var qrImage = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage();
                await qrImage.SetSourceAsync(stream);
                if (_isClosed || generation != Volatile.Read(ref _desktopSecureQrGeneration)) return;

                ShareDesktopSecureQRCode.Source = qrImage;
                ShareDesktopSecureQrPanel.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                // A stale call's failure must not hide a newer call's image.
                if (_isClosed || generation != Volatile.Read(ref _desktopSecureQrGeneration)) return;
                ShareDesktopSecureQRCode.Source = null;
                ShareDesktopSecureQrPanel.Visibility = Visibility.Collapsed;
                Logger.Log("PririliaLinkDesktopSender", $"Secure invitation QR rendering failed ({ex.GetType().Name})");
            }
        }
    }
}
