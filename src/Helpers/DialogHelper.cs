using System;
using System.Threading.Tasks;
using Microsoft.UI.Xaml.Controls;

namespace SelvoNor.Helpers
{
    /// <summary>
    /// Serializes ContentDialog presentation. WinUI rejects ShowAsync while any
    /// ContentDialog is presenting in the process, so every local dialog must
    /// acquire the same gate.
    /// </summary>
    public static class DialogHelper
    {
        private static readonly System.Threading.SemaphoreSlim _dialogLock = new(1, 1);
        private static bool _isDialogOpen;
        public static bool IsDialogOpen => _isDialogOpen;

        public static event Action PresentationAvailable;

        /// <summary>
        /// Runs on every dialog just before it is shown (the main window sets it to fit the
        /// dialog's content to the viewport).
        /// </summary>
        public static Action<ContentDialog> BeforeShow { get; set; }

        public static void ApplyOwnerTheme(
            Microsoft.UI.Xaml.Controls.ContentDialog dialog,
            Microsoft.UI.Xaml.FrameworkElement themeOwner = null)
        {
            // Take the theme from the named owner, falling back to the content
            // of the dialog's XamlRoot.
            var owner = themeOwner
                ?? dialog.XamlRoot?.Content as Microsoft.UI.Xaml.FrameworkElement;
            if (owner is not null)
                dialog.RequestedTheme = owner.ActualTheme;
        }

        /// <summary>
        /// Attempts to show a dialog; returns null if another dialog is already open.
        /// </summary>
        public static async Task<ContentDialogResult?> ShowAsync(
            Microsoft.UI.Xaml.Controls.ContentDialog dialog,
            Microsoft.UI.Xaml.FrameworkElement themeOwner = null)
        {
            try { return await ShowCoreAsync(dialog, themeOwner); }
            finally {
                // Release the dialog's native reference once it has closed.
                (dialog as IDisposable)?.Dispose();
            }
        }

        private static async Task<ContentDialogResult?> ShowCoreAsync(
            Microsoft.UI.Xaml.Controls.ContentDialog dialog,
            Microsoft.UI.Xaml.FrameworkElement themeOwner)
        {
            // The flag is checked before the lock so a second caller returns at once instead of
            // waiting; it is only set after the lock is held and the XamlRoot is known.
            if (_isDialogOpen)
            {
                Logger.Log("Dialog", $"Skipped {dialog.GetType().Name}: another dialog is open");
                return null;
            }

            // Bounded wait for the presentation gate.
            if (!await _dialogLock.WaitAsync(100))
            {
                Logger.Log("Dialog", $"Skipped {dialog.GetType().Name}: lock contention");
                return null;
            }
            // This is kept outside the try so the finally can unsubscribe exactly the owner that
            // was subscribed, even when showing throws.
            Microsoft.UI.Xaml.FrameworkElement subscribedOwner = null;
            try
            {
                // Without a XamlRoot the dialog cannot be shown; the finally still releases the
                // lock and raises PresentationAvailable.
                if (dialog.XamlRoot is null)
                {
                    Logger.Log("Dialog", $"Skipped {dialog.GetType().Name}: no XamlRoot");
                    return null;
                }
                _isDialogOpen = true;

                var owner = themeOwner
                    ?? dialog.XamlRoot.Content as Microsoft.UI.Xaml.FrameworkElement;
                subscribedOwner = owner;
                ApplyOwnerTheme(dialog, owner);
                if (owner is not null)
                {
                    // The dialog follows theme changes of its owner while open, and the finally
                    // always removes the handler so the owner does not keep the dialog alive.
                    owner.ActualThemeChanged += ThemeOwnerChanged;
                }

                BeforeShow?.Invoke(dialog);
                Logger.Log("Dialog", $"Showing {dialog.GetType().Name}");
                var result = await dialog.ShowAsync();
                Logger.Log("Dialog", $"Closed {dialog.GetType().Name} result={result}");
                return result;
            }
            catch (Exception ex) when (
                ex.HResult == unchecked((int)0x802B000A) ||
                ex.HResult == unchecked((int)0x80000019) ||
                ex.HResult == unchecked((int)0x80070005))
            {
                // The dialog could not be presented. Treat as dismissed.
                Logger.Log("Dialog", $"ContentDialog conflict for {dialog.GetType().Name}: {ex.Message}");
                return null;
            }
            finally
            {
                if (subscribedOwner is not null)
                    subscribedOwner.ActualThemeChanged -= ThemeOwnerChanged;
                // The order here clears the flag and releases the gate before raising
                // PresentationAvailable, so a handler that shows the next dialog finds the gate
                // free.
                _isDialogOpen = false;
                _dialogLock.Release();
                PresentationAvailable?.Invoke();
            }

            // This local function captures the dialog, so each call subscribes its own handler,
            // and removing it in the finally matches that exact delegate.
            void ThemeOwnerChanged(
                Microsoft.UI.Xaml.FrameworkElement sender,
                object args)
            {
                dialog.RequestedTheme = sender.ActualTheme;
            }
        }
    }
}
