/*
 * Turns each toggle's state into an edit of the customizing preset's VideoEnhancementConfigV21
 * through MutateCustomizingPreset, and does nothing while _isSyncingUi is set, so a toggle flipped
 * during a UI sync does not write back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using SelvoNor.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using VideoEnhancementConfigV21 = SelvoNor.Interop.CaptureCore.VideoEnhancementConfigV21;
using VideoEnhancementDiagnosticsV21 = SelvoNor.Interop.CaptureCore.VideoEnhancementDiagnosticsV21;

namespace SelvoNor.Controls;

// Handlers of VideoEnhancementControls.2.xaml (CleanStackToggle, PictureEnableToggle), moved out of
// VideoEnhancementControls.ConfigHandlers.cs as they stand there: the kept VideoEnhancementControls.xaml has no such
// toggles (the clean layers combo and the module toggles took their place), so this piece stays out.
public sealed partial class VideoEnhancementControls
{
    private void OnCleanStackToggled(object sender, RoutedEventArgs e)
    {
        if (_isSyncingUi)
        {
            return;
        }

        // IsOn is read once, so the lambda captures a plain bool.
        var on = CleanStackToggle.IsOn;
        MutateCustomizingPreset((ref VideoEnhancementConfigV21 cfg) =>
        {
            if (on)
            {
                // Layer values are floored from the single-pass settings. For example,
                // CleanDenoise 0.30 and CleanDeband 0.10 give layer 0 values of 0.30 and 0.18, and
                // layer 1 values of 0.195 and 0.20.
                cfg.CleanLayerCount = 2;
                cfg.CleanLayer0Denoise = Math.Max(cfg.CleanDenoise, 0.18f);
                cfg.CleanLayer0Deband = Math.Max(cfg.CleanDeband, 0.18f);
                cfg.CleanLayer0Weight = 1f;
                cfg.CleanLayer1Denoise = Math.Max(cfg.CleanDenoise * 0.65f, 0.12f);
                cfg.CleanLayer1Deband = Math.Max(cfg.CleanDeband * 0.80f, 0.20f);
                // A layer 1 weight above 0.01 is kept; anything lower becomes 0.60.
                cfg.CleanLayer1Weight = cfg.CleanLayer1Weight > 0.01f ? cfg.CleanLayer1Weight : 0.60f;
            }
            else
            {
                // Only the count is cleared, so the layer values stay and are reused when the
                // stack is turned back on.
                cfg.CleanLayerCount = 0;
            }
        });
    }

    private void OnPictureEnableToggled(object sender, RoutedEventArgs e)
    {
        if (_isSyncingUi)
        {
            return;
        }

        var on = PictureEnableToggle.IsOn;
        // The flag is stored as an int: 1 for on, 0 for off.
        MutateCustomizingPreset((ref VideoEnhancementConfigV21 cfg) => cfg.PictureEnabled = on ? 1 : 0);
    }
}
