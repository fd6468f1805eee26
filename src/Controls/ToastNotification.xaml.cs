/*
 * Shows a temporary message in a bordered banner with an optional action button and a button that
 * opens a file's folder. Dependency property callbacks push each new value into the named XAML
 * parts: MessageText, ToastBorder and ActionButton. Pointer and keyboard-focus state live in two
 * flags, which are combined and raised through InteractionChanged. Both flags are cleared when the
 * toast closes or unloads. Clicks become either the ActionInvoked event or an Explorer launch that
 * selects FilePath.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Path = System.IO.Path;
using Process = System.Diagnostics.Process;

namespace SelvoNor.Controls;

/// <summary>
/// ToastNotification component to display stylized temporary notifications.
/// </summary>
public sealed partial class ToastNotification : UserControl
{
    /// <summary>
    /// Defaults to an empty string, and every change is routed through OnMessageChanged into the
    /// visible text.
    /// </summary>
    public static readonly DependencyProperty MessageProperty =
        DependencyProperty.Register(nameof(Message), typeof(string), typeof(ToastNotification), new PropertyMetadata(string.Empty, OnMessageChanged));

    public string Message
    {
        get => (string)GetValue(MessageProperty);
        set => SetValue(MessageProperty, value);
    }

    /// <summary>
    /// Defaults to null, and OnActionTextChanged turns each new value into the button's content,
    /// visibility and accessible name.
    /// </summary>
    public static readonly DependencyProperty ActionTextProperty =
        DependencyProperty.Register(nameof(ActionText), typeof(string), typeof(ToastNotification), new PropertyMetadata(null, OnActionTextChanged));

    /// <summary>
    /// Looked up through the localization helper on every read, so it is never cached here.
    /// </summary>
    public string OpenActionText => Helpers.L10n.L("toast/open_action");

    public event Action? ActionInvoked;

    /// <summary>
    /// Signale l'entrée / la sortie de la souris (`hovering`) et du clavier (`focused`).
    /// </summary>
    public event Action<bool>? InteractionChanged;

    private bool _isHovered;
    private bool _hasFocus;

    /// <summary>
    /// Reports true while either flag is set, so moving the pointer out while focus stays inside
    /// still reports true.
    /// </summary>
    private void NotifyInteraction() => InteractionChanged?.Invoke(_isHovered || _hasFocus);

    public bool IsOpen
    {
        get => (bool)GetValue(IsOpenProperty);
        set => SetValue(IsOpenProperty, value);
    }

    public static readonly DependencyProperty IsOpenProperty =
        DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(ToastNotification), new PropertyMetadata(false, OnIsOpenChanged));

    public static readonly DependencyProperty FilePathProperty =
        DependencyProperty.Register(nameof(FilePath), typeof(string), typeof(ToastNotification), new PropertyMetadata(null, OnFilePathChanged));

    public ToastNotification()
    {
        InitializeComponent();
        // Hover + focus = interaction keyboard et souris partagées.
        PointerEntered += (_, _) => { _isHovered = true; NotifyInteraction(); };
        PointerExited += (_, _) => { _isHovered = false; NotifyInteraction(); };
        GotFocus += (_, _) => { _hasFocus = true; NotifyInteraction(); };
        LostFocus += (_, _) => { _hasFocus = false; NotifyInteraction(); };
        // Clearing both flags on unload stops listeners from staying paused on a control that is
        // no longer in the tree.
        Unloaded += (_, _) => { _isHovered = _hasFocus = false; NotifyInteraction(); };
    }

    private static void OnMessageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is ToastNotification toast)
        {
            // Null is turned into an empty string so that the tooltip and the automation name get
            // the same text as the label.
            toast.MessageText.Text = e.NewValue as string ?? "";
            ToolTipService.SetToolTip(toast.MessageText, toast.MessageText.Text);
            Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(toast, toast.MessageText.Text);
        }
    }

    private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is ToastNotification toast)
        {
            bool isOpen = (bool)e.NewValue;
            // Collapsed rather than hidden, so a closed toast takes no layout space.
            toast.ToastBorder.Visibility = isOpen ? Visibility.Visible : Visibility.Collapsed;
            if (!isOpen)
            {
                // Le signal d'interaction meurt avec le toast (sinon la pause du hover
                // resterait accrochée derrière une instance déjà rendue invisible).
                toast._isHovered = toast._hasFocus = false;
                toast.NotifyInteraction();
            }
        }
    }

    private static void OnActionTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not ToastNotification toast)
            return;

        string? text = e.NewValue as string;
        toast.ActionButton.Content = text ?? "";
        // Null and empty text are treated alike and both collapse the button.
        toast.ActionButton.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
        Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(toast.ActionButton, text ?? "");
    }

    private void OnActionClick(object sender, RoutedEventArgs e)
    {
        // With no subscriber the click does nothing.
        ActionInvoked?.Invoke();
    }

    private void OnOpenClick(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrEmpty(FilePath)) return;
        // A quote is never part of a valid path and would break out of the explorer argument.
        if (FilePath.Contains('"')) return;
        try
        {
            // GetDirectoryName returns null for a root path such as C:\, and then no Explorer
            // window opens.
            var dir = Path.GetDirectoryName(FilePath);
            if (dir != null)
            {
                Process.Start("explorer.exe", $"/select,\"{FilePath}\"");
            }
        }
        catch (Exception ex)
        {
            // Launch failures are logged and swallowed, so a bad path never escapes the click
            // handler.
            Helpers.Logger.Error("Toast", ex, "Open saved file location failed");
        }
    }
}
