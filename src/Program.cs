/*
 * Custom entry point for a WinUI desktop app. If a purchase link can be forwarded to a running
 * copy, Main returns at once; otherwise it sets the working directory to the executable's folder,
 * writes timestamped milestones to startup.log under the local data root, initializes COM wrappers
 * and starts XAML on a dispatcher-backed synchronization context. Each trace write is wrapped so a
 * logging failure never stops startup. A fatal exception is logged, shown in a native error box
 * and ends the process with exit code 1, and the logger gets at most 250 ms to shut down on the
 * way out.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SelvoNor
{
    public static class Program
    {
        /// <summary>
        /// Native message box, usable even when XAML never came up.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern int MessageBoxW(IntPtr hWnd, string text, string caption, uint type);

        /// <summary>
        /// Starts as an empty array so readers never see null before Main assigns the real
        /// arguments.
        /// </summary>
        internal static IReadOnlyList<string> StartupArguments { get; private set; } = Array.Empty<string>();
        /// <summary>
        /// One id per process, stamped on every milestone so lines from one launch can be grouped
        /// in a shared log.
        /// </summary>
        internal static readonly string StartupSessionId = SelvoNor.CoreLogic.StartupTrace.NewSessionId();
        /// <summary>
        /// Started when the type initializes, so elapsed milliseconds count from roughly process
        /// entry.
        /// </summary>
        private static readonly System.Diagnostics.Stopwatch StartupClock = System.Diagnostics.Stopwatch.StartNew();

        internal static string StartupMilestone(string milestone, string? details = null)
            => SelvoNor.CoreLogic.StartupTrace.Format(StartupSessionId, milestone, StartupClock.ElapsedMilliseconds, details);

        /// <summary>
        /// HResult is written as eight hex digits, so -2147467259 appears as 0x80004005, followed
        /// by the full exception text.
        /// </summary>
        internal static void AppendStartupFailure(string stage, Exception exception)
        {
            try
            {
                var root = SelvoNor.CoreLogic.DistributionChannel.LocalDataRoot;
                System.IO.Directory.CreateDirectory(root);
                var startupLog = Path.Combine(root, "startup.log");
                System.IO.File.AppendAllText(
                    startupLog,
                    StartupMilestone("xaml-construction-failed", $"stage={stage} type={exception.GetType().Name} hresult=0x{exception.HResult:X8}") +
                    "\n" + exception + "\n");
            }
            catch
            {
                // Crash diagnostics must never mask the original startup fault.
            }
        }

        [STAThread]
        static void Main(string[] args)
        {
            // Stored before the forwarding check so later code sees the same arguments.
            StartupArguments = args;
            // A purchase link given to a second launch is handed to the running copy, which reconciles it.
            if (SelvoNor.CoreLogic.PurchaseCompletionActivation.FromArguments(args) is { } purchaseLink &&
                SelvoNor.Services.PurchaseActivationBridge.TryForwardAsync(purchaseLink).GetAwaiter().GetResult())
                return;
            // Resolve the process directory before WinUI constructs application resources
            // so startup does not depend on the caller's current directory.
            try
            {
                // ProcessPath can be null, in which case GetDirectoryName returns null and the
                // current directory is left unchanged.
                var processDirectory = Path.GetDirectoryName(Environment.ProcessPath);
                if (!string.IsNullOrEmpty(processDirectory))
                    Environment.CurrentDirectory = processDirectory;
            }
            catch
            {
                // Startup must still run even if the path cannot be inspected.
            }

            // Stays empty if the data root cannot be resolved; the catch block then reports the
            // log as unavailable.
            var logPath = string.Empty;
            try
            {
                // Immediate, process-local trace before WinUI Application.Start.
                var localRoot = SelvoNor.CoreLogic.DistributionChannel.LocalDataRoot;
                // A failure here is ignored; the appends below would then fail and be swallowed as
                // well.
                try { System.IO.Directory.CreateDirectory(localRoot); }
                catch
                {
                }
                logPath = System.IO.Path.Combine(localRoot, "startup.log");
                try
                {
                    System.IO.File.AppendAllText(logPath,
                        $"\n{'='} Startup {DateTime.Now:yyyy-MM-dd HH:mm:ss} {'='}\n" +
                        StartupMilestone("process-entry",
                            $"OS={Environment.OSVersion}, .NET={Environment.Version}, 64bit={Environment.Is64BitProcess}, " +
                            $"Arch={System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture}, " +
                            $"CWD={Environment.CurrentDirectory}, EXE={Environment.ProcessPath}, Args={args.Length}") + "\n");
                }
                catch
                {
                    // The local trace is a fallback channel. WinUI startup must still run.
                }

                // Runs before Application.Start so WinRT objects created during XAML startup have
                // COM wrappers available.
                WinRT.ComWrappersSupport.InitializeComWrappers();
                try
                {
                    System.IO.File.AppendAllText(logPath, StartupMilestone("com-wrappers-ready") + "\n");
                }
                catch
                {
                    // Pre-XAML trace is advisory; WinUI startup must remain independent of its success.
                }
                // Start blocks this thread in the message loop until the app exits; the callback
                // runs on the new UI thread.
                Microsoft.UI.Xaml.Application.Start((p) =>
                {
                    // Without this context, awaits in App code would not resume on the UI thread.
                    System.Threading.SynchronizationContext.SetSynchronizationContext(
                        new Microsoft.UI.Dispatching.DispatcherQueueSynchronizationContext(
                            Microsoft.UI.Dispatching.DispatcherQueue.GetForCurrentThread()));
                    try
                    {
                        System.IO.File.AppendAllText(logPath, StartupMilestone("xaml-callback-entered") + "\n");
                    }
                    catch
                    {
                        // Startup trace is advisory; startup must remain independent of its success.
                    }
                    // The instance is not kept here; constructing it registers it as
                    // Application.Current.
                    _ = new App();
                    try
                    {
                        System.IO.File.AppendAllText(logPath, StartupMilestone("app-instance-created") + "\n");
                    }
                    catch
                    {
                        // Startup trace is advisory; startup must remain independent of its success.
                    }
                });
            }
            catch (Exception ex)
            {
                // Milestone line first, then message, HRESULT and stack, with inner exception
                // details appended when present.
                var errorText = $"{StartupMilestone("fatal-crash", $"type={ex.GetType().Name} hresult=0x{ex.HResult:X8}")}\n" +
                    $"FATAL CRASH: {ex.GetType().Name}: {ex.Message}\n" +
                    $"HRESULT: 0x{ex.HResult:X8}\n" +
                    $"Stack:\n{ex.StackTrace}\n";
                if (ex.InnerException != null)
                    errorText += $"Inner: {ex.InnerException.GetType().Name}: {ex.InnerException.Message}\n" +
                        $"Inner Stack:\n{ex.InnerException.StackTrace}\n";

                // If logPath is empty, the append throws and is swallowed so the message box is
                // still shown.
                try { File.AppendAllText(logPath, errorText); } catch
                {
                }

                NativeMessageBox(
                    $"ElreRio failed to start.\n\n" +
                    $"{ex.GetType().Name}: {ex.Message}\n" +
                    $"HRESULT: 0x{ex.HResult:X8}\n\n" +
                    $"Log: {(string.IsNullOrEmpty(logPath) ? "unavailable (storage initialization failed)" : logPath)}",
                    "ElreRio — Startup Error");
                // Environment.Exit skips pending finally blocks on this thread, so the logger is
                // shut down explicitly first.
                SelvoNor.Helpers.Logger.Shutdown(TimeSpan.FromMilliseconds(250));
                Environment.Exit(1);
            }
            finally
            {
                // Reached on normal return after the message loop ends, or when forwarding threw
                // past the early return.
                SelvoNor.Helpers.Logger.Shutdown(TimeSpan.FromMilliseconds(250));
            }
        }

        /// <summary>
        /// 0x10 selects the error icon, and a zero owner handle gives the box no parent window.
        /// </summary>
        private static void NativeMessageBox(string text, string caption)
            => MessageBoxW(IntPtr.Zero, text, caption, 0x00000010);
    }
}
