using SelvoNor.Controls;
using SelvoNor.Models;
using SelvoNor.Services;
using SelvoNor.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.Win32;
using System.Diagnostics;
using Windows.System;
using Windows.UI;
using WinRT;
using WinRT.Interop;

namespace SelvoNor.Views;

public sealed partial class MainPage : Page, IComponentConnector
{
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2608")]
    [System.Diagnostics.DebuggerNonUserCode]
    public void Connect(int connectionId, object target)
    {
        switch (connectionId)
        {
        case 2:
            this.RootLayout = target.As<Microsoft.UI.Xaml.Controls.Grid>();
            break;
        case 3:
            this.BannersStack = target.As<Microsoft.UI.Xaml.Controls.StackPanel>();
            break;
        case 4:
            this.ToolbarBorder = target.As<Microsoft.UI.Xaml.Controls.Border>();
            break;
        case 7:
            this.CaptureFpsStatusTextBlock = target.As<Microsoft.UI.Xaml.Controls.TextBlock>();
            break;
        case 9:
            this.CaptureSystemClockTextBlock = target.As<Microsoft.UI.Xaml.Controls.TextBlock>();
            break;
        case 10:
            this.CaptureHealthStatusDot = target.As<Microsoft.UI.Xaml.Shapes.Ellipse>();
            break;
        case 11:
            this.CaptureHealthStatusTextBlock = target.As<Microsoft.UI.Xaml.Controls.TextBlock>();
            break;
        case 16:
            target.As<Microsoft.UI.Xaml.Controls.Button>().Click += this.OnStopStudioCameraClick;
            break;
        case 18:
            target.As<Microsoft.UI.Xaml.Controls.Button>().Click += this.OnStopStudioLiveClick;
            break;
        case 19:
            this.SidebarColumn = target.As<Microsoft.UI.Xaml.Controls.ColumnDefinition>();
            break;
        case 20:
            this.PreviewColumn = target.As<Microsoft.UI.Xaml.Controls.Grid>();
            break;
        case 21:
            this.SidebarGrid = target.As<Microsoft.UI.Xaml.Controls.Grid>();
            break;
        case 26:
            this.SettingsSidebar = target.As<SelvoNor.Controls.SidebarPanel>();
            break;
        case 27:
            this.V21HighlightSidebar = target.As<SelvoNor.Controls.V21HighlightGuideSidebarPanel>();
            break;
        case 28:
            this.V21PictureSidebar = target.As<SelvoNor.Controls.V21PictureSidebarPanel>();
            break;
        case 29:
            this.PreviewStage = target.As<Microsoft.UI.Xaml.Controls.Grid>();
            ((UIElement)this.PreviewStage).PointerEntered += this.OnPreviewPointerEntered;
            ((UIElement)this.PreviewStage).PointerExited += this.OnPreviewPointerExited;
            ((UIElement)this.PreviewStage).PointerPressed += this.OnPhonePreviewPointerPressed;
            ((UIElement)this.PreviewStage).PointerReleased += this.OnPhonePreviewPointerReleased;
            ((UIElement)this.PreviewStage).PointerCanceled += this.OnPhonePreviewPointerCanceled;
            ((UIElement)this.PreviewStage).PointerMoved += this.OnPreviewPointerMoved;
            ((UIElement)this.PreviewStage).Tapped += this.OnPreviewTapped;
            break;
        case 30:
            this.SourceOutputOverlay = target.As<SelvoNor.Controls.SourceOutputBar>();
            break;
        case 31:
            this.PreviewPanel = target.As<SelvoNor.Controls.PreviewPanel>();
            break;
        case 34:
            this.MonitoringTools = target.As<SelvoNor.Controls.CompositionGuides>();
            break;
        case 35:
            this.PhoneControlStatusBadge = target.As<Microsoft.UI.Xaml.Controls.Border>();
            break;
        case 36:
            this.PhoneWifiWarning = target.As<Microsoft.UI.Xaml.Controls.Border>();
            break;
        case 37:
            this.PhoneControlDock = target.As<Microsoft.UI.Xaml.Controls.Border>();
            ((UIElement)this.PhoneControlDock).PointerPressed += this.OnPhoneControlChromePointerPressed;
            break;
        case 38:
            this.PhoneControlToast = target.As<Microsoft.UI.Xaml.Controls.Border>();
            break;
        case 39:
            this.CompactDragRegion = target.As<Microsoft.UI.Xaml.Controls.Grid>();
            break;
        case 40:
            this.CompactWindowControls = target.As<Microsoft.UI.Xaml.Controls.Border>();
            break;
        case 41:
            this.SleepOverlay = target.As<SelvoNor.Controls.SleepOverlay>();
            break;
        case 42:
            this.DisconnectedOverlay = target.As<Microsoft.UI.Xaml.Controls.Grid>();
            break;
        case 43:
            this.HudOverlay = target.As<SelvoNor.Controls.HudOverlay>();
            break;
        case 44:
            this.CountdownOverlay = target.As<Microsoft.UI.Xaml.Controls.Grid>();
            break;
        case 48:
            this.Toast = target.As<SelvoNor.Controls.ToastNotification>();
            break;
        case 51:
            target.As<Microsoft.UI.Xaml.Controls.Button>().Click += this.OnGuideActionClick;
            break;
        case 52:
            this.GuideDot0 = target.As<Microsoft.UI.Xaml.Shapes.Ellipse>();
            break;
        case 53:
            this.GuideDot1 = target.As<Microsoft.UI.Xaml.Shapes.Ellipse>();
            break;
        case 54:
            this.GuideDot2 = target.As<Microsoft.UI.Xaml.Shapes.Ellipse>();
            break;
        case 61:
            this.CountdownText = target.As<Microsoft.UI.Xaml.Controls.TextBlock>();
            break;
        case 62:
            this.RescanButton = target.As<Microsoft.UI.Xaml.Controls.Button>();
            break;
        case 63:
            target.As<Microsoft.UI.Xaml.Controls.Button>().Click += this.OnToolbarAppCommandClick;
            break;
        case 64:
            target.As<Microsoft.UI.Xaml.Controls.Button>().Click += this.OnToolbarAppCommandClick;
            break;
        case 65:
            this.DisconnectedHint = target.As<Microsoft.UI.Xaml.Controls.TextBlock>();
            break;
        case 69:
            this.RescanButtonText = target.As<Microsoft.UI.Xaml.Controls.TextBlock>();
            break;
        case 70:
            this.DisconnectedTitle = target.As<Microsoft.UI.Xaml.Controls.TextBlock>();
            break;
        case 71:
            this.DisconnectedMessage = target.As<Microsoft.UI.Xaml.Controls.TextBlock>();
            break;
        case 72:
            this.CompactPinButton = target.As<Microsoft.UI.Xaml.Controls.Primitives.ToggleButton>();
            ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.CompactPinButton).Click += this.OnCompactPinClick;
            break;
        case 73:
            target.As<Microsoft.UI.Xaml.Controls.Button>().Click += this.OnCompactRestoreClick;
            break;
        case 75:
            target.As<Microsoft.UI.Xaml.Controls.Button>().Click += this.OnDismissPhoneControlToastClick;
            break;
        case 76:
            target.As<Microsoft.UI.Xaml.Controls.Button>().Click += this.OnPhoneControlKeyClick;
            break;
        case 77:
            target.As<Microsoft.UI.Xaml.Controls.Button>().Click += this.OnPhoneControlKeyClick;
            break;
        case 78:
            target.As<Microsoft.UI.Xaml.Controls.Button>().Click += this.OnPhoneControlKeyClick;
            break;
        case 79:
            target.As<Microsoft.UI.Xaml.Controls.Button>().Click += this.OnPhoneControlKeyClick;
            break;
        case 80:
            target.As<Microsoft.UI.Xaml.Controls.Button>().Click += this.OnPhoneControlKeyClick;
            break;
        case 81:
            target.As<Microsoft.UI.Xaml.Controls.Button>().Click += this.OnPhoneControlKeyClick;
            break;
        case 83:
            target.As<Microsoft.UI.Xaml.Controls.Button>().Click += this.OnDismissPhoneWifiWarningClick;
            break;
        case 84:
            target.As<Microsoft.UI.Xaml.Controls.Button>().Click += this.OnRestorePhoneControlBadgeClick;
            break;
        case 87:
            target.As<Microsoft.UI.Xaml.Controls.Button>().Click += this.OnMinimizePhoneControlBadgeClick;
            break;
        case 88:
            target.As<Microsoft.UI.Xaml.Controls.Button>().Click += this.OnDismissPhoneControlBadgeClick;
            break;
        case 89:
            this.ToolbarLayoutGrid = target.As<Microsoft.UI.Xaml.Controls.Grid>();
            break;
        case 90:
            this.ToolbarPrimaryPanel = target.As<Microsoft.UI.Xaml.Controls.StackPanel>();
            break;
        case 91:
            this.ToolbarActionPanel = target.As<Microsoft.UI.Xaml.Controls.StackPanel>();
            break;
        case 92:
            this.ToolbarWindowPanel = target.As<Microsoft.UI.Xaml.Controls.StackPanel>();
            break;
        case 93:
            this.ModeStatusToolbarText = target.As<Microsoft.UI.Xaml.Controls.TextBlock>();
            break;
        case 96:
            this.GameTimerToolbarTextBlock = target.As<Microsoft.UI.Xaml.Controls.TextBlock>();
            break;
        case 97:
            this.FitFillButton = target.As<Microsoft.UI.Xaml.Controls.Button>();
            ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.FitFillButton).Click += this.OnFitFillClick;
            break;
        case 99:
            this.ToolbarAlwaysOnTopToggle = target.As<Microsoft.UI.Xaml.Controls.Primitives.ToggleButton>();
            break;
        case 100:
            this.SidebarToggle = target.As<Microsoft.UI.Xaml.Controls.Primitives.ToggleButton>();
            ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.SidebarToggle).Click += this.OnSidebarToggleClick;
            break;
        case 101:
            this.CompactPreviewEntryButton = target.As<Microsoft.UI.Xaml.Controls.Button>();
            ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.CompactPreviewEntryButton).Click += this.OnCompactPreviewClick;
            break;
        case 102:
            this.ToolbarMoreButton = target.As<Microsoft.UI.Xaml.Controls.Button>();
            break;
        case 103:
            this.ToolbarUpgradeMembershipButton = target.As<Microsoft.UI.Xaml.Controls.Button>();
            ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.ToolbarUpgradeMembershipButton).Click += this.OnToolbarAppCommandClick;
            break;
        case 104:
            this.ToolbarAccountButton = target.As<Microsoft.UI.Xaml.Controls.Button>();
            ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.ToolbarAccountButton).Click += this.OnToolbarAppCommandClick;
            break;
        case 105:
            this.ToolbarAccountText = target.As<Microsoft.UI.Xaml.Controls.TextBlock>();
            break;
        case 106:
            this.ToolbarMembershipBadge = target.As<Microsoft.UI.Xaml.Controls.Border>();
            break;
        case 107:
            this.ToolbarAccountAvatar = target.As<Microsoft.UI.Xaml.Controls.Grid>();
            break;
        case 112:
            target.As<Microsoft.UI.Xaml.Controls.MenuFlyoutItem>().Click += this.OnToolbarAppCommandClick;
            break;
        case 113:
            target.As<Microsoft.UI.Xaml.Controls.MenuFlyoutItem>().Click += this.OnMoreGifClick;
            break;
        case 114:
            target.As<Microsoft.UI.Xaml.Controls.MenuFlyoutItem>().Click += this.OnToolbarAppCommandClick;
            break;
        case 115:
            target.As<Microsoft.UI.Xaml.Controls.MenuFlyoutItem>().Click += this.OnToolbarAppCommandClick;
            break;
        case 116:
            target.As<Microsoft.UI.Xaml.Controls.MenuFlyoutItem>().Click += this.OnToolbarAppCommandClick;
            break;
        case 117:
            target.As<Microsoft.UI.Xaml.Controls.MenuFlyoutItem>().Click += this.OnToolbarAppCommandClick;
            break;
        case 118:
            this.FullscreenNudgeScale = target.As<Microsoft.UI.Xaml.Media.ScaleTransform>();
            break;
        case 119:
            this.FullscreenToolbarText = target.As<Microsoft.UI.Xaml.Controls.TextBlock>();
            break;
        case 121:
            this.FitFillToolbarText = target.As<Microsoft.UI.Xaml.Controls.TextBlock>();
            break;
        case 127:
            this.ToolbarDirectorProgramToolsButton = target.As<Microsoft.UI.Xaml.Controls.Button>();
            ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.ToolbarDirectorProgramToolsButton).Click += this.OnDirectorProgramToolsClick;
            break;
        case 129:
            this.AudioToolbarButton = target.As<Microsoft.UI.Xaml.Controls.Button>();
            break;
        case 131:
            this.RefreshToolbarText = target.As<Microsoft.UI.Xaml.Controls.TextBlock>();
            break;
        case 133:
            this.VolumeToolbarText = target.As<Microsoft.UI.Xaml.Controls.TextBlock>();
            break;
        case 140:
            this.HighlightToolbarText = target.As<Microsoft.UI.Xaml.Controls.TextBlock>();
            break;
        case 143:
            this.DirectorProgramToolsToolbarText = target.As<Microsoft.UI.Xaml.Controls.TextBlock>();
            break;
        case 144:
            this.ModeSwitchToolbarText = target.As<Microsoft.UI.Xaml.Controls.TextBlock>();
            break;
        case 147:
            this.ReplayToolbarText = target.As<Microsoft.UI.Xaml.Controls.TextBlock>();
            break;
        case 151:
            this.PauseToolbarText = target.As<Microsoft.UI.Xaml.Controls.TextBlock>();
            break;
        case 153:
            this.StopSingleSourceButton = target.As<Microsoft.UI.Xaml.Controls.Button>();
            ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.StopSingleSourceButton).Click += this.OnStopSingleSourceClick;
            break;
        case 154:
            this.PreviewModeTabsHost = target.As<Microsoft.UI.Xaml.Controls.Border>();
            break;
        case 155:
            this.BrandBadgeButton = target.As<Microsoft.UI.Xaml.Controls.Button>();
            ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.BrandBadgeButton).Click += this.OnBrandBadgeClick;
            break;
        case 156:
            this.TourRecordButton = target.As<Microsoft.UI.Xaml.Controls.SplitButton>();
            break;
        case 157:
            this.ToolbarScreenshotButton = target.As<Microsoft.UI.Xaml.Controls.SplitButton>();
            break;
        case 158:
            this.ToolbarGifButton = target.As<Microsoft.UI.Xaml.Controls.Button>();
            break;
        case 159:
            this.ToolbarPririliaLinkButton = target.As<Microsoft.UI.Xaml.Controls.Button>();
            ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.ToolbarPririliaLinkButton).Click += this.OnToolbarAppCommandClick;
            ((UIElement)this.ToolbarPririliaLinkButton).KeyDown += this.OnTopLevelFeatureEntryKeyDown;
            break;
        case 160:
            this.ToolbarPririliaLinkStatsButton = target.As<Microsoft.UI.Xaml.Controls.Button>();
            break;
        case 161:
            this.ToolbarV21Pill = target.As<SelvoNor.Controls.V21ToolbarPill>();
            break;
        case 162:
            this.ToolbarPririliaLinkStatsFlyout = target.As<Microsoft.UI.Xaml.Controls.Flyout>();
            ((Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase)this.ToolbarPririliaLinkStatsFlyout).Opening += this.OnPririliaLinkStatsFlyoutOpening;
            break;
        case 163:
            this.ToolbarPririliaLinkStatistics = target.As<SelvoNor.Views.PririliaLinkConnectionStatistics>();
            break;
        case 164:
            this.PririliaLinkStatsSummaryText = target.As<Microsoft.UI.Xaml.Controls.TextBlock>();
            break;
        case 166:
            this.PririliaLinkToolbarText = target.As<Microsoft.UI.Xaml.Controls.TextBlock>();
            break;
        case 167:
            this.ToolbarPririliaLinkStatusBadge = target.As<Microsoft.UI.Xaml.Controls.Border>();
            break;
        case 170:
            this.GifToolbarText = target.As<Microsoft.UI.Xaml.Controls.TextBlock>();
            break;
        case 173:
            this.ScreenshotToolbarText = target.As<Microsoft.UI.Xaml.Controls.TextBlock>();
            break;
        case 174:
            this.ToolbarScreenshotSourceTag = target.As<Microsoft.UI.Xaml.Controls.TextBlock>();
            break;
        case 175:
            target.As<Microsoft.UI.Xaml.Controls.MenuFlyout>().Opening += this.OnToolbarScreenshotSourceMenuOpening;
            break;
        case 176:
            this.ToolbarShotSizeEnhancedItem = target.As<Microsoft.UI.Xaml.Controls.RadioMenuFlyoutItem>();
            ((Microsoft.UI.Xaml.Controls.MenuFlyoutItem)this.ToolbarShotSizeEnhancedItem).Click += this.OnToolbarScreenshotSizeItemClick;
            break;
        case 177:
            this.ToolbarShotSizeSourceItem = target.As<Microsoft.UI.Xaml.Controls.RadioMenuFlyoutItem>();
            ((Microsoft.UI.Xaml.Controls.MenuFlyoutItem)this.ToolbarShotSizeSourceItem).Click += this.OnToolbarScreenshotSizeItemClick;
            break;
        case 178:
            this.ToolbarShotFmtPngItem = target.As<Microsoft.UI.Xaml.Controls.RadioMenuFlyoutItem>();
            ((Microsoft.UI.Xaml.Controls.MenuFlyoutItem)this.ToolbarShotFmtPngItem).Click += this.OnToolbarScreenshotFormatItemClick;
            break;
        case 179:
            this.ToolbarShotFmtJpgItem = target.As<Microsoft.UI.Xaml.Controls.RadioMenuFlyoutItem>();
            ((Microsoft.UI.Xaml.Controls.MenuFlyoutItem)this.ToolbarShotFmtJpgItem).Click += this.OnToolbarScreenshotFormatItemClick;
            break;
        case 181:
            this.RecordToolbarText = target.As<Microsoft.UI.Xaml.Controls.TextBlock>();
            break;
        case 182:
            this.ToolbarRecordSourceTag = target.As<Microsoft.UI.Xaml.Controls.TextBlock>();
            break;
        case 183:
            target.As<Microsoft.UI.Xaml.Controls.MenuFlyout>().Opening += this.OnToolbarRecordSourceMenuOpening;
            break;
        case 184:
            this.ToolbarRecSourceMatchItem = target.As<Microsoft.UI.Xaml.Controls.RadioMenuFlyoutItem>();
            ((Microsoft.UI.Xaml.Controls.MenuFlyoutItem)this.ToolbarRecSourceMatchItem).Click += this.OnToolbarRecordSourceItemClick;
            break;
        case 185:
            this.ToolbarRecSourceEnhancedItem = target.As<Microsoft.UI.Xaml.Controls.RadioMenuFlyoutItem>();
            ((Microsoft.UI.Xaml.Controls.MenuFlyoutItem)this.ToolbarRecSourceEnhancedItem).Click += this.OnToolbarRecordSourceItemClick;
            break;
        case 186:
            this.ToolbarRecSourceOriginalItem = target.As<Microsoft.UI.Xaml.Controls.RadioMenuFlyoutItem>();
            ((Microsoft.UI.Xaml.Controls.MenuFlyoutItem)this.ToolbarRecSourceOriginalItem).Click += this.OnToolbarRecordSourceItemClick;
            break;
        case 187:
            this.BrandBadgePanel = target.As<Microsoft.UI.Xaml.Controls.StackPanel>();
            break;
        case 188:
            this.BrandBadgeIcon = target.As<Microsoft.UI.Xaml.Controls.FontIcon>();
            break;
        case 189:
            this.BrandBadgeTextBlock = target.As<Microsoft.UI.Xaml.Controls.TextBlock>();
            break;
        case 190:
            ((UIElement)target.As<Microsoft.UI.Xaml.Controls.StackPanel>()).KeyDown += this.OnPreviewModeKeyDown;
            break;
        case 191:
            this.SingleViewModeTab = target.As<Microsoft.UI.Xaml.Controls.Primitives.ToggleButton>();
            ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.SingleViewModeTab).Click += this.OnSingleViewModeClick;
            break;
        case 192:
            this.DirectorModeTab = target.As<Microsoft.UI.Xaml.Controls.Primitives.ToggleButton>();
            ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.DirectorModeTab).Click += this.OnDirectorModeClick;
            ((UIElement)this.DirectorModeTab).KeyDown += this.OnTopLevelFeatureEntryKeyDown;
            break;
        case 195:
            this.DeviceComboBox = target.As<Microsoft.UI.Xaml.Controls.ComboBox>();
            break;
        case 196:
            this.PhoneSourceIdentityButton = target.As<Microsoft.UI.Xaml.Controls.Button>();
            ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.PhoneSourceIdentityButton).Click += this.OnOpenPhoneSourcePickerClick;
            break;
        case 200:
            this.PerfAdviceBanner = target.As<SelvoNor.Controls.PerformanceAdviceBanner>();
            break;
        case 201:
            this.ObsConflictBanner = target.As<Microsoft.UI.Xaml.Controls.Border>();
            break;
        case 207:
            target.As<Microsoft.UI.Xaml.Controls.Button>().Click += this.OnHardwareGiftClaimClick;
            break;
        case 208:
            target.As<Microsoft.UI.Xaml.Controls.Button>().Click += this.OnHardwareGiftDismissClick;
            break;
        case 211:
            target.As<Microsoft.UI.Xaml.Controls.Button>().Click += this.OnSwitchTo4kClick;
            break;
        case 212:
            target.As<Microsoft.UI.Xaml.Controls.Button>().Click += this.OnDontShowAgain4kClick;
            break;
        case 213:
            target.As<Microsoft.UI.Xaml.Controls.Button>().Click += this.OnDismissRecommend4kClick;
            break;
        case 218:
            target.As<Microsoft.UI.Xaml.Controls.Button>().Click += this.OnDismissFourKUsb3GuidanceClick;
            break;
        case 220:
            this.PreemptObsButton = target.As<Microsoft.UI.Xaml.Controls.Button>();
            ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.PreemptObsButton).Click += this.OnPreemptObsClick;
            break;
        case 221:
            this.ObsConflictDismissButton = target.As<Microsoft.UI.Xaml.Controls.Button>();
            ((Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.ObsConflictDismissButton).Click += this.OnObsConflictDismissClick;
            break;
        case 230:
            target.As<Microsoft.UI.Xaml.Controls.MenuFlyoutItem>().Click += this.OnToolbarAppCommandClick;
            break;
        case 231:
            target.As<Microsoft.UI.Xaml.Controls.MenuFlyoutItem>().Click += this.OnToolbarAppCommandClick;
            break;
        case 233:
            target.As<Microsoft.UI.Xaml.Controls.MenuFlyoutItem>().Click += this.OnToolbarAppCommandClick;
            break;
        case 235:
            target.As<Microsoft.UI.Xaml.Controls.MenuFlyoutItem>().Click += this.OnToolbarAppCommandClick;
            break;
        }

        this._contentLoaded = true;
    }
}
