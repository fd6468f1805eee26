/*
 * Shows one support ticket's message thread in a dialog and lets the user reply with text and up
 * to four image attachments. On load, the thread is fetched from MyTicketsClient using the ticket
 * id and this install's id. It is then turned into MessageVm items in an observable collection and
 * rendered by a repeater whose template comes from app resources or an inline XAML fallback.
 * Picked images are held as byte payloads, shown as removable thumbnails and sent with the reply;
 * a successful send clears them and reloads the thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Storage;
using Windows.Storage.Pickers;
using SelvoNor.Helpers;
using SelvoNor.Services;

namespace SelvoNor.Views;

public sealed partial class TicketThreadDialog : ContentDialog
{
    /// <summary>
    /// Snapshot from the ticket list; only its TicketId and initial Status are read here.
    /// </summary>
    private readonly MyTicketSummary _summary;
    /// <summary>
    /// Sent with every thread fetch and every reply, alongside the ticket id.
    /// </summary>
    private readonly string _installId;
    /// <summary>
    /// Captured on the thread that constructs the dialog, so the updates enqueued in LoadAsync run
    /// on that thread.
    /// </summary>
    private readonly Microsoft.UI.Dispatching.DispatcherQueue _dispatcher =
        Microsoft.UI.Dispatching.DispatcherQueue.GetForCurrentThread();
    // 顶部是最新(服务端按 event_at DESC 排),ListView 直接顺序渲染——
    // 对应 tickets 详情抽屉的 column-reverse 视觉效果。
    private readonly System.Collections.ObjectModel.ObservableCollection<MessageVm> _items = new();
    /// <summary>
    /// Last fetched thread; null until the first successful load.
    /// </summary>
    private TicketDetail? _detail;
    /// <summary>
    /// Pending uploads, capped at four by OnAttachClick and cleared only after a successful send.
    /// </summary>
    private readonly List<MyTicketsClient.AttachmentUpload> _pickedAttachments = new();

    public TicketThreadDialog(MyTicketSummary summary, XamlRoot xamlRoot)
    {
        InitializeComponent();
        XamlRoot = xamlRoot;
        _summary = summary;
        _installId = AppSettings.Instance.GetOrCreateInstallId();
        TicketIdText.Text = summary.TicketId;
        // Shows the list's status at once; LoadAsync replaces it with the server's value.
        UpdateStatusPill(summary.Status);
        // 优先用 App.xaml 共享模板,取不到回落内联模板
        DataTemplate? sharedTmpl = null;
        // A failing resource lookup is swallowed, so the inline template below is used instead.
        try
        {
            if (Microsoft.UI.Xaml.Application.Current?.Resources.TryGetValue(
                    "MessageBubbleTemplate", out var t) == true)
                sharedTmpl = t as DataTemplate;
        }
        catch {}
        ThreadRepeater.ItemTemplate = sharedTmpl ?? CreateInlineTemplate();
        ThreadRepeater.ItemsSource = _items;
        // The first fetch runs on Loaded rather than in the constructor.
        Loaded += async (_, _) => await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // Hides both list and error panel while the spinner runs, which also clears a previous
        // error on retry.
        SetState(loading: true, list: false, error: false, null);
        try
        {
            var detail = await MyTicketsClient.Instance.GetThreadAsync(_summary.TicketId, _installId);
            _detail = detail;
            // Items, status pill and fix version are rebuilt in one dispatcher pass; the list is
            // cleared first so a reload replaces the messages rather than appending to them.
            _dispatcher.TryEnqueue(() =>
            {
                _items.Clear();
                foreach (var m in _detail.Messages)
                    _items.Add(MessageVm.From(m));
                UpdateStatusPill(_detail.Status);
                // An empty or null version leaves the badge as it was.
                if (!string.IsNullOrEmpty(_detail.FixShippedVersion))
                {
                    FixVersionText.Text = $"✓ v{_detail.FixShippedVersion}";
                    FixVersionText.Visibility = Visibility.Visible;
                }
                SetState(loading: false, list: _items.Count > 0 || true, error: false, null);
            });
        }
        catch (Exception ex)
        {
            // Only the exception message reaches the error panel; the retry button calls LoadAsync
            // again.
            _dispatcher.TryEnqueue(() => SetState(loading: false, list: false, error: true, ex.Message));
        }
    }

    private async void OnRetryClick(object sender, RoutedEventArgs e) => await LoadAsync();

    private async void OnAttachClick(object sender, RoutedEventArgs e)
    {
        // Once four attachments are queued the picker is not opened.
        if (_pickedAttachments.Count >= 4) return;
        try
        {
            var picker = new FileOpenPicker
            {
                ViewMode = PickerViewMode.Thumbnail,
                FileTypeFilter = { ".png", ".jpg", ".jpeg", ".gif", ".webp" }
            };
            var hwnd = WinRT.Interop.WindowNative.GetWindowHandle(App.MainWindow);
            WinRT.Interop.InitializeWithWindow.Initialize(picker, hwnd);
            var files = await picker.PickMultipleFilesAsync();
            if (files == null || files.Count == 0) return;
            // Only as many picked files as there are free slots are kept, in picker order: with 3
            // already queued and 5 picked, remain is 1 and only the first file is read.
            int remain = Math.Max(0, 4 - _pickedAttachments.Count);
            foreach (var f in files.Take(remain))
            {
                var bytes = await File.ReadAllBytesAsync(f.Path);
                // Files over 10 MiB (10,485,760 bytes) are skipped without notice; the whole file
                // is read before the size check.
                if (bytes.Length > 10 * 1024 * 1024) continue;
                var lower = f.Path.ToLowerInvariant();
                // The MIME type comes from the extension; anything not png, gif or webp, which
                // under the picker filter means .jpg or .jpeg, is sent as image/jpeg.
                string mime =
                    lower.EndsWith(".png") ? "image/png" :
                    lower.EndsWith(".gif") ? "image/gif" :
                    lower.EndsWith(".webp") ? "image/webp" :
                    "image/jpeg";
                _pickedAttachments.Add(new MyTicketsClient.AttachmentUpload(f.Name, mime, bytes));
            }
            await RefreshAttachmentThumbsAsync();
        }
        catch (Exception ex)
        {
            // Picker or file read failures are logged and otherwise ignored.
            Logger.Log("TicketThreadDialog", $"OnAttachClick failed: {ex.Message}");
        }
    }

    /// <summary>每张缩略图右上角叠一个 ✕,点击直接从队列删除。</summary>
    private async Task RefreshAttachmentThumbsAsync()
    {
        // Rebuilds every thumbnail from scratch on each call, so each button's index matches the
        // current queue order.
        AttachmentsScroller.Visibility = _pickedAttachments.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        var panel = new List<UIElement>();
        for (int idx = 0; idx < _pickedAttachments.Count; idx++)
        {
            var a = _pickedAttachments[idx];
            var img = new Microsoft.UI.Xaml.Controls.Image
            {
                Width = 60, Height = 60, Stretch = Microsoft.UI.Xaml.Media.Stretch.UniformToFill
            };
            try
            {
                using var ms = new MemoryStream(a.Bytes);
                var bmp = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage();
                // A payload that fails to decode leaves an empty framed tile that can still be
                // removed.
                await bmp.SetSourceAsync(ms.AsRandomAccessStream());
                img.Source = bmp;
            }
            catch
            {
            }
            var border = new Border
            {
                Width = 60, Height = 60,
                CornerRadius = new Microsoft.UI.Xaml.CornerRadius(6),
                BorderBrush = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.ColorHelper.FromArgb(255, 228, 228, 231)),
                BorderThickness = new Thickness(1),
                Child = img
            };
            var close = new Button
            {
                Content = "✕",
                Width = 18, Height = 18,
                Padding = new Thickness(0),
                FontSize = 9,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top
            };
            // Each button removes by its position at build time; the bounds check skips the
            // removal if the queue has shrunk, and the redraw renumbers the rest.
            int capturedIdx = idx;
            close.Click += async (sender, e) =>
            {
                if (capturedIdx < _pickedAttachments.Count)
                {
                    _pickedAttachments.RemoveAt(capturedIdx);
                    await RefreshAttachmentThumbsAsync();
                }
            };
            var grid = new Microsoft.UI.Xaml.Controls.Grid();
            grid.Children.Add(border);
            grid.Children.Add(close);
            panel.Add(grid);
        }
        AttachmentsList.ItemsSource = panel;
    }

    private async void OnSendClick(object sender, RoutedEventArgs e)
    {
        // A reply needs non-blank text or at least one attachment; whitespace-only text with no
        // images does nothing.
        var body = ReplyBox.Text?.Trim() ?? "";
        bool hasAttachments = _pickedAttachments.Count > 0;
        if (string.IsNullOrEmpty(body) && !hasAttachments) return;
        // Both buttons stay disabled for the duration of the post, so the queue cannot change and
        // no second send starts meanwhile.
        SendButton.IsEnabled = false;
        AttachButton.IsEnabled = false;
        ReplyErrorBar.IsOpen = false;
        try
        {
            // Passes null rather than an empty list when there are no attachments.
            await MyTicketsClient.Instance.PostReplyAsync(
                _summary.TicketId, _installId, body,
                hasAttachments ? _pickedAttachments : null);
            ReplyBox.Text = "";
            _pickedAttachments.Clear();
            await RefreshAttachmentThumbsAsync();
            // Text and queue are cleared only after the post succeeds; the reload then shows the
            // new message as the server returns it.
            await LoadAsync();
        }
        catch (Exception ex)
        {
            // On failure the text and attachments stay in place so the user can send again.
            ReplyErrorBar.Message = ex.Message;
            ReplyErrorBar.IsOpen = true;
        }
        finally
        {
            SendButton.IsEnabled = true;
            // Attach stays disabled while four attachments are queued.
            AttachButton.IsEnabled = _pickedAttachments.Count < 4;
        }
    }

    /// <summary>
    /// Toggles spinner, list and error panel independently; the error text is overwritten only when
    /// an error with a message is shown.
    /// </summary>
    private void SetState(bool loading, bool list, bool error, string? errMsg)
    {
        LoadRing.IsActive = loading;
        ThreadScroll.Visibility = list ? Visibility.Visible : Visibility.Collapsed;
        ErrorPanel.Visibility = error ? Visibility.Visible : Visibility.Collapsed;
        if (error && errMsg != null)
            ErrorMessage.Text = errMsg;
    }

    private void UpdateStatusPill(string status)
    {
        // Unknown or missing statuses fall back to the pending label and grey.
        var (text, color) = status switch
        {
            "answered" => (L.Get("my_tickets.status.answered"),
                           Microsoft.UI.ColorHelper.FromArgb(255, 96, 165, 250)),
            "fixed"    => (L.Get("my_tickets.status.fixed"),
                           Microsoft.UI.ColorHelper.FromArgb(255, 74, 222, 128)),
            "archived" => (L.Get("my_tickets.status.archived"),
                           Microsoft.UI.ColorHelper.FromArgb(255, 161, 161, 170)),
            _          => (L.Get("my_tickets.status.pending"),
                           Microsoft.UI.ColorHelper.FromArgb(255, 161, 161, 170))
        };
        StatusPillText.Text = text;
        StatusPillText.Foreground = new Microsoft.UI.Xaml.Media.SolidColorBrush(color);
        // The pill background reuses the text color at alpha 51 of 255, about 20%; for answered,
        // the text is (96,165,250) and the background is that color at 20% opacity.
        StatusPill.Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(
            Microsoft.UI.ColorHelper.FromArgb(51, color.R, color.G, color.B));
    }

    /// <summary>
    /// Used when App resources lack MessageBubbleTemplate; it binds to MessageVm properties such as
    /// Header, Body, BubbleBrush and AttachmentImages, and lays attachments out in a horizontal row
    /// at 120 px each.
    /// </summary>
    private DataTemplate CreateInlineTemplate()
    {
        var xaml = @"
<DataTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>
  <Grid Padding='0,4'>
    <StackPanel HorizontalAlignment='{Binding HorizontalAlign}' MaxWidth='420'>
      <TextBlock Text='{Binding Header}' FontSize='10' Foreground='#71717A' Margin='0,0,0,2'/>
      <Border Background='{Binding BubbleBrush}' CornerRadius='12' Padding='12,8' Visibility='{Binding BodyVisibility}'>
        <TextBlock Text='{Binding Body}' Foreground='{Binding BodyBrush}' FontSize='13' TextWrapping='Wrap'/>
      </Border>
      <ItemsControl ItemsSource='{Binding AttachmentImages}' Margin='0,4,0,0' Visibility='{Binding AttachmentsVisibility}'>
        <ItemsControl.ItemsPanel>
          <ItemsPanelTemplate>
            <StackPanel Orientation='Horizontal' Spacing='6'/>
          </ItemsPanelTemplate>
        </ItemsControl.ItemsPanel>
        <ItemsControl.ItemTemplate>
          <DataTemplate>
            <Border CornerRadius='8' BorderBrush='#E4E4E7' BorderThickness='1'>
              <Image Source='{Binding}' Width='120' Height='120' Stretch='UniformToFill'/>
            </Border>
          </DataTemplate>
        </ItemsControl.ItemTemplate>
      </ItemsControl>
    </StackPanel>
  </Grid>
</DataTemplate>";
        // XamlReader.Load returns object; the cast holds because the markup's root element is a
        // DataTemplate.
        return (DataTemplate)Microsoft.UI.Xaml.Markup.XamlReader.Load(xaml);
    }
}
