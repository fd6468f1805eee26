/*
 * Sets the window's icon from Assets/app-icon.ico under the app base directory, skipping a missing
 * file, logging any exception and never rethrowing.
 */
using System;
using System.IO;
using Microsoft.UI.Xaml;

namespace SelvoNor.Helpers;

/// <summary>
/// 给窗口设置应用图标（Assets/app-icon.ico）；文件不存在时跳过，失败只记日志。
/// </summary>
public static class WindowIconHelper
{
    public static void Apply(Window window)
    {
        try
        {
            var icon = Path.Combine(AppContext.BaseDirectory, "Assets", "app-icon.ico");
            if (File.Exists(icon))
                window.AppWindow.SetIcon(icon);
        }
        catch (Exception ex)
        {
            Logger.Log("WindowIcon", $"SetIcon skipped: {ex.Message}");
        }
    }
}
