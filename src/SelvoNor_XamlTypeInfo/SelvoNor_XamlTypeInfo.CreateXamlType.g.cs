namespace SelvoNor.SelvoNor_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        private global::Microsoft.UI.Xaml.Markup.IXamlType CreateXamlType(int typeIndex)
        {
            global::Microsoft.UI.Xaml.Markup.IXamlType xamlType = null;
            string typeName = _typeNameTable[typeIndex];
            global::System.Type userType = _typeTable[typeIndex];

            switch (typeIndex)
            {
            case 0:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.ResourceDictionary"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_0_XamlControlsResources);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_0_XamlControlsResources);
                    type.DictionaryAdd = new global::SelvoNor.SelvoNor_XamlTypeInfo.AddToDictionary(MapAdd_0_XamlControlsResources);
                    type.AddMemberName("UseCompactResources");

                    xamlType = type;
                }
                break;
            case 1:
                {
                    xamlType = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 2:
                {
                    xamlType = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 3:
                {
                    xamlType = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 4:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Media.XamlCompositionBrushBase"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_4_AcrylicBrush);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_4_AcrylicBrush);
                    type.AddMemberName("TintColor");
                    type.AddMemberName("TintOpacity");
                    type.AddMemberName("TintLuminosityOpacity");
                    type.AddMemberName("AlwaysUseFallback");
                    type.AddMemberName("TintTransitionDuration");

                    xamlType = type;
                }
                break;
            case 5:
                {
                    xamlType = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 6:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_6_Color);
                    type.AddMemberName("A");
                    type.AddMemberName("R");
                    type.AddMemberName("G");
                    type.AddMemberName("B");

                    xamlType = type;
                }
                break;
            case 7:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_7_ValueType);

                    xamlType = type;
                }
                break;
            case 8:
                {
                    xamlType = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 9:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                    type.SetBoxedType(GetXamlTypeByName("Double"));
                    type.BoxInstance = new global::SelvoNor.SelvoNor_XamlTypeInfo.BoxInstanceMethod(type.BoxType<double>);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_9_Nullable);
                    type.SetIsReturnTypeStub();

                    xamlType = type;
                }
                break;
            case 10:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_10_TimeSpan);
                    type.SetIsReturnTypeStub();

                    xamlType = type;
                }
                break;
            case 11:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_11_Thickness);
                    type.AddMemberName("Left");
                    type.AddMemberName("Top");
                    type.AddMemberName("Right");
                    type.AddMemberName("Bottom");

                    xamlType = type;
                }
                break;
            case 12:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_12_CornerRadius);
                    type.AddMemberName("TopLeft");
                    type.AddMemberName("TopRight");
                    type.AddMemberName("BottomRight");
                    type.AddMemberName("BottomLeft");

                    xamlType = type;
                }
                break;
            case 13:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_13_BoolToVisibilityConverter);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_13_BoolToVisibilityConverter);
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 14:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_14_StatusToColorConverter);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_14_StatusToColorConverter);
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 15:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_15_CompositionGuides);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_15_CompositionGuides);
                    type.AddMemberName("ShowMenu");
                    type.AddMemberName("DrawGuides");
                    type.AddMemberName("SourceWidth");
                    type.AddMemberName("SourceHeight");
                    type.AddMemberName("PreviewStretch");
                    type.AddMemberName("IsActive");
                    type.AddMemberName("IsProUnlocked");
                    type.AddMemberName("LockVisibility");
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 16:
                {
                    xamlType = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 17:
                {
                    xamlType = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 18:
                {
                    xamlType = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 19:
                {
                    xamlType = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 20:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_20_CountdownOverlay);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_20_CountdownOverlay);
                    type.AddMemberName("Value");
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 21:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_21_HudOverlay);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_21_HudOverlay);
                    type.AddMemberName("LightStudioIconGeometry");
                    type.AddMemberName("FullscreenLightStudioIconGeometry");
                    type.AddMemberName("DirectorToolsText");
                    type.AddMemberName("DirectorReviewText");
                    type.AddMemberName("DirectorHighlightText");
                    type.AddMemberName("DirectorReplayText");
                    type.AddMemberName("DirectorReviewVisibility");
                    type.AddMemberName("IsSingleViewMode");
                    type.AddMemberName("SingleViewVisibility");
                    type.AddMemberName("CanTakeScreenshot");
                    type.AddMemberName("SingleViewToolScope");
                    type.AddMemberName("FullHudMonitoringVisibility");
                    type.AddMemberName("ViewModel");
                    type.AddMemberName("HudSpacing3");
                    type.AddMemberName("HudSpacing5");
                    type.AddMemberName("HudSpacing6");
                    type.AddMemberName("HudSpacing8");
                    type.AddMemberName("CompactStatsPadding");
                    type.AddMemberName("DeviceNameText");
                    type.AddMemberName("ScreenshotBtnText");
                    type.AddMemberName("HighlightToggleBtnText");
                    type.AddMemberName("RefreshBtnText");
                    type.AddMemberName("MonitoringToolsText");
                    type.AddMemberName("LutStudioBtnText");
                    type.AddMemberName("ExitFullscreenBtnText");
                    type.AddMemberName("SignalDotColor");
                    type.AddMemberName("SignalStatusAutomationName");
                    type.AddMemberName("ResolutionFourCC");
                    type.AddMemberName("FourKBadgeVisibility");
                    type.AddMemberName("FourKBadgeText");
                    type.AddMemberName("FpsDisplay");
                    type.AddMemberName("FpsColor");
                    type.AddMemberName("LatencyDisplay");
                    type.AddMemberName("LatencyVisibility");
                    type.AddMemberName("LatencyColor");
                    type.AddMemberName("AudioIcon");
                    type.AddMemberName("ModeStatusText");
                    type.AddMemberName("ModeStatusColor");
                    type.AddMemberName("HighlightStatusText");
                    type.AddMemberName("HighlightStatusColor");
                    type.AddMemberName("ExtendCountdownText");
                    type.AddMemberName("ExtendCountdownVisibility");
                    type.AddMemberName("HighlightButtonIcon");
                    type.AddMemberName("HighlightButtonForeground");
                    type.AddMemberName("RecordingVisibility");
                    type.AddMemberName("GameTimerVisibility");
                    type.AddMemberName("ReplayButtonVisibility");
                    type.AddMemberName("HealthGradeText");
                    type.AddMemberName("HealthDetailText");
                    type.AddMemberName("HealthGradeColor");
                    type.AddMemberName("RecordIconGlyph");
                    type.AddMemberName("RecordButtonText");
                    type.AddMemberName("PauseIconGlyph");
                    type.AddMemberName("PauseButtonText");
                    type.AddMemberName("MuteButtonText");
                    type.AddMemberName("DirectorOutputStatusText");
                    type.AddMemberName("Row3LeftIcon");
                    type.AddMemberName("Row3LeftText");
                    type.AddMemberName("Row3LeftColor");
                    type.AddMemberName("SwitchModeIcon");
                    type.AddMemberName("SwitchModeText");
                    type.AddMemberName("SwitchModeColor");
                    type.AddMemberName("PinModeIcon");
                    type.AddMemberName("PinModeLabel");
                    type.AddMemberName("PinModeColor");
                    type.AddMemberName("FitFillIcon");
                    type.AddMemberName("FitFillTooltip");
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 22:
                {
                    xamlType = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 23:
                {
                    xamlType = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 24:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("CommunityToolkit.Mvvm.ComponentModel.ObservableObject"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_24_MainViewModel);
                    type.SetIsReturnTypeStub();
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 25:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_25_ObservableObject);

                    xamlType = type;
                }
                break;
            case 26:
                {
                    xamlType = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 27:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_27_Expander);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_27_Expander);
                    type.AddMemberName("ExpandDirection");
                    type.AddMemberName("Header");
                    type.AddMemberName("HeaderTemplate");
                    type.AddMemberName("HeaderTemplateSelector");
                    type.AddMemberName("IsExpanded");
                    type.AddMemberName("TemplateSettings");

                    xamlType = type;
                }
                break;
            case 28:
                {
                    xamlType = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 29:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_29_ExpandDirection);
                    type.AddEnumValue("Down", global::Microsoft.UI.Xaml.Controls.ExpandDirection.Down);
                    type.AddEnumValue("Up", global::Microsoft.UI.Xaml.Controls.ExpandDirection.Up);

                    xamlType = type;
                }
                break;
            case 30:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_30_Enum);

                    xamlType = type;
                }
                break;
            case 31:
                {
                    xamlType = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 32:
                {
                    xamlType = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 33:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_33_ExpanderTemplateSettings);
                    type.SetIsReturnTypeStub();

                    xamlType = type;
                }
                break;
            case 34:
                {
                    xamlType = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 35:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_35_PririliaLinkConnectionGuide);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_35_PririliaLinkConnectionGuide);
                    type.AddMemberName("Compact");
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 36:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_36_PririliaLinkUsbDevicesPanel);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_36_PririliaLinkUsbDevicesPanel);
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 37:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_37_PreviewPanel);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_37_PreviewPanel);
                    type.AddMemberName("Stretch");
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 38:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.FrameworkElement"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_38_ItemsRepeater);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_38_ItemsRepeater);
                    type.SetContentPropertyName("Microsoft.UI.Xaml.Controls.ItemsRepeater.ItemTemplate");
                    type.AddMemberName("ItemTemplate");
                    type.AddMemberName("ItemsSource");
                    type.AddMemberName("Layout");
                    type.AddMemberName("Background");
                    type.AddMemberName("HorizontalCacheLength");
                    type.AddMemberName("ItemTransitionProvider");
                    type.AddMemberName("ItemsSourceView");
                    type.AddMemberName("VerticalCacheLength");

                    xamlType = type;
                }
                break;
            case 39:
                {
                    xamlType = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 40:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_40_Layout);
                    type.AddMemberName("IndexBasedLayoutOrientation");

                    xamlType = type;
                }
                break;
            case 41:
                {
                    xamlType = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 42:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_42_ItemCollectionTransitionProvider);
                    type.SetIsReturnTypeStub();

                    xamlType = type;
                }
                break;
            case 43:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_43_ItemsSourceView);
                    type.SetIsReturnTypeStub();

                    xamlType = type;
                }
                break;
            case 44:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.VirtualizingLayout"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_44_StackLayout);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_44_StackLayout);
                    type.AddMemberName("Spacing");
                    type.AddMemberName("Orientation");

                    xamlType = type;
                }
                break;
            case 45:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Layout"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_45_VirtualizingLayout);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_45_VirtualizingLayout);

                    xamlType = type;
                }
                break;
            case 46:
                {
                    xamlType = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 47:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_47_IndexBasedLayoutOrientation);
                    type.AddEnumValue("None", global::Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation.None);
                    type.AddEnumValue("TopToBottom", global::Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation.TopToBottom);
                    type.AddEnumValue("LeftToRight", global::Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation.LeftToRight);

                    xamlType = type;
                }
                break;
            case 48:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Primitives.RangeBase"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_48_ProgressBar);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_48_ProgressBar);
                    type.AddMemberName("IsIndeterminate");
                    type.AddMemberName("ShowError");
                    type.AddMemberName("ShowPaused");
                    type.AddMemberName("TemplateSettings");

                    xamlType = type;
                }
                break;
            case 49:
                {
                    xamlType = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 50:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_50_ProgressBarTemplateSettings);
                    type.SetIsReturnTypeStub();

                    xamlType = type;
                }
                break;
            case 51:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_51_VideoEnhancementControls);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_51_VideoEnhancementControls);
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 52:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_52_RadioButtons);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_52_RadioButtons);
                    type.SetContentPropertyName("Microsoft.UI.Xaml.Controls.RadioButtons.Items");
                    type.AddMemberName("Items");
                    type.AddMemberName("SelectedIndex");
                    type.AddMemberName("Header");
                    type.AddMemberName("HeaderTemplate");
                    type.AddMemberName("ItemTemplate");
                    type.AddMemberName("ItemsSource");
                    type.AddMemberName("MaxColumns");
                    type.AddMemberName("SelectedItem");

                    xamlType = type;
                }
                break;
            case 53:
                {
                    xamlType = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 54:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, null);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_54_IList);
                    type.CollectionAdd = new global::SelvoNor.SelvoNor_XamlTypeInfo.AddToCollection(VectorAdd_54_IList);
                    type.SetIsReturnTypeStub();

                    xamlType = type;
                }
                break;
            case 55:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_55_SidebarPanel);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_55_SidebarPanel);
                    type.AddMemberName("PictureAdjustmentsIconGeometry");
                    type.AddMemberName("BeautyIconGeometry");
                    type.AddMemberName("MonitoringToolsText");
                    type.AddMemberName("MonitoringToolsAnchor");
                    type.AddMemberName("BeautyTitle");
                    type.AddMemberName("BeautyScope");
                    type.AddMemberName("BeautyStrengthLabel");
                    type.AddMemberName("BeautyLiftLabel");
                    type.AddMemberName("BeautyWarmthLabel");
                    type.AddMemberName("BeautyContrastLabel");
                    type.AddMemberName("BeautyRosinessLabel");
                    type.AddMemberName("BeautyProBadgeVisibility");
                    type.AddMemberName("BeautyTierBadgeVisibility");
                    type.AddMemberName("ViewModel");
                    type.AddMemberName("IsSingleViewMode");
                    type.AddMemberName("SingleViewVisibility");
                    type.AddMemberName("DirectorVisibility");
                    type.AddMemberName("CanEditCapturePicture");
                    type.AddMemberName("InputStatusScope");
                    type.AddMemberName("SingleViewToolScope");
                    type.AddMemberName("CapturePictureScope");
                    type.AddMemberName("DirectorPictureToolsScope");
                    type.AddMemberName("DirectorPictureToolsAction");
                    type.AddMemberName("SignalDotColor");
                    type.AddMemberName("CaptureSettingsHeader");
                    type.AddMemberName("RecordingModeHeader");
                    type.AddMemberName("AdjustmentHeader");
                    type.AddMemberName("AudioSectionHeader");
                    type.AddMemberName("HighlightSectionHeader");
                    type.AddMemberName("DeviceSystemHeader");
                    type.AddMemberName("DeviceLabel");
                    type.AddMemberName("ResolutionLabel");
                    type.AddMemberName("FramerateLabel");
                    type.AddMemberName("LatencyLabel");
                    type.AddMemberName("AudioDeviceLabel");
                    type.AddMemberName("ModeSidebarLabel");
                    type.AddMemberName("HealthLabel");
                    type.AddMemberName("AudioStatusText");
                    type.AddMemberName("ResolutionHeader");
                    type.AddMemberName("FramerateHeader");
                    type.AddMemberName("ScaleHeader");
                    type.AddMemberName("ScaleFit");
                    type.AddMemberName("ScaleFill");
                    type.AddMemberName("ScaleStretch");
                    type.AddMemberName("MirrorLabel");
                    type.AddMemberName("IsMirrorEnabled");
                    type.AddMemberName("FullRecordingLabel");
                    type.AddMemberName("SilentReplayLabel");
                    type.AddMemberName("RecordingModeDesc");
                    type.AddMemberName("EnableReplayBuffer");
                    type.AddMemberName("ReplayDurationHeader");
                    type.AddMemberName("Seconds15");
                    type.AddMemberName("Seconds30");
                    type.AddMemberName("Seconds60");
                    type.AddMemberName("ReplayBufferDesc");
                    type.AddMemberName("SaveReplayLabel");
                    type.AddMemberName("EncoderHeader");
                    type.AddMemberName("BitrateHeader");
                    type.AddMemberName("RecordingResolutionHeader");
                    type.AddMemberName("RecordingResolutionNative");
                    type.AddMemberName("RecordingResolution1080P");
                    type.AddMemberName("RecordingResolution720P");
                    type.AddMemberName("RecordingResolutionDesc");
                    type.AddMemberName("QualityLow");
                    type.AddMemberName("QualityMid");
                    type.AddMemberName("QualityHigh");
                    type.AddMemberName("EstimatedBitrateLabel");
                    type.AddMemberName("FilenamePrefixHeader");
                    type.AddMemberName("FilenameFormatDesc");
                    type.AddMemberName("MediaDateFoldersLabel");
                    type.AddMemberName("MediaDateFoldersHint");
                    type.AddMemberName("OutputDirHeader");
                    type.AddMemberName("RecordingDirLabel");
                    type.AddMemberName("ScreenshotDirLabel");
                    type.AddMemberName("ReplayDirLabel");
                    type.AddMemberName("LogDirLabel");
                    type.AddMemberName("ChangeRootDir");
                    type.AddMemberName("BasicCorrectionTitle");
                    type.AddMemberName("BasicCorrectionSubtitle");
                    type.AddMemberName("BrightnessLabel");
                    type.AddMemberName("ContrastLabel");
                    type.AddMemberName("SaturationLabel");
                    type.AddMemberName("ResetLabel");
                    type.AddMemberName("AudioDeviceHeader");
                    type.AddMemberName("EnableAudioLabel");
                    type.AddMemberName("MuteToggleLabel");
                    type.AddMemberName("AudioPassthroughLabel");
                    type.AddMemberName("PassthroughDesc");
                    type.AddMemberName("EnableHighlightLabel");
                    type.AddMemberName("AudioSpikeLabel");
                    type.AddMemberName("VisualChangeLabel");
                    type.AddMemberName("AutoSaveLabel");
                    type.AddMemberName("OcrDetectionLabel");
                    type.AddMemberName("AudioSensLabel");
                    type.AddMemberName("VisualSensLabel");
                    type.AddMemberName("CooldownLabel");
                    type.AddMemberName("ExtendCaptureLabel");
                    type.AddMemberName("ExtendOffText");
                    type.AddMemberName("HourlyLimitLabel");
                    type.AddMemberName("HourlyUsedText");
                    type.AddMemberName("ViewDetailLabel");
                    type.AddMemberName("CustomKeywordsLabel");
                    type.AddMemberName("AvCombinedTitle");
                    type.AddMemberName("AvCombinedDesc");
                    type.AddMemberName("BetaLabel");
                    type.AddMemberName("PresetSectionLabel");
                    type.AddMemberName("PresetNamePlaceholder");
                    type.AddMemberName("SavePresetLabel");
                    type.AddMemberName("NoPresetText");
                    type.AddMemberName("PresetList");
                    type.AddMemberName("HasNoPresets");
                    type.AddMemberName("SessionTimeLabel");
                    type.AddMemberName("CumulativeTimeLabel");
                    type.AddMemberName("ResetCumulativeTooltip");
                    type.AddMemberName("SystemSidebarLabel");
                    type.AddMemberName("ChipSidebarLabel");
                    type.AddMemberName("CpuSidebarLabel");
                    type.AddMemberName("MemorySidebarLabel");
                    type.AddMemberName("TemperatureSidebarLabel");
                    type.AddMemberName("ManufacturerLabel");
                    type.AddMemberName("CopyDiagnosticsLabel");
                    type.AddMemberName("OpenLogDirLabel");
                    type.AddMemberName("DiagnosticsLabel");
                    type.AddMemberName("LogPanelTitle");
                    type.AddMemberName("CopyLogLabel");
                    type.AddMemberName("TroubleshootLabel");
                    type.AddMemberName("AndroidPhoneSourceLabel");
                    type.AddMemberName("HubFirmwareLabel");
                    type.AddMemberName("ShortcutsLabel");
                    type.AddMemberName("AboutLabel");
                    type.AddMemberName("UpdateCenterLabel");
                    type.AddMemberName("TourLabel");
                    type.AddMemberName("HelpCenterLabel");
                    type.AddMemberName("UpdateBadgeVisibility");
                    type.AddMemberName("UpdateBadgeText");
                    type.AddMemberName("AboutAutomationName");
                    type.AddMemberName("AboutUpdateTooltip");
                    type.AddMemberName("ReviewOnboardingLabel");
                    type.AddMemberName("AutomaticUpdateCheckLabel");
                    type.AddMemberName("FeedbackLabel");
                    type.AddMemberName("ClearCompatibilityMemoryLabel");
                    type.AddMemberName("PrivacyLabel");
                    type.AddMemberName("TermsLabel");
                    type.AddMemberName("AppearanceLabel");
                    type.AddMemberName("AppearanceSystemLabel");
                    type.AddMemberName("AppearanceLightLabel");
                    type.AddMemberName("AppearanceDarkLabel");
                    type.AddMemberName("SelectedAppearanceIndex");
                    type.AddMemberName("AdjustmentUnlockedIconVisibility");
                    type.AddMemberName("AdjustmentLockedIconVisibility");
                    type.AddMemberName("ProAdjustmentLockedHint");
                    type.AddMemberName("AdjustmentProBadgeVisibility");
                    type.AddMemberName("ReplayProBadgeVisibility");
                    type.AddMemberName("HighlightProBadgeVisibility");
                    type.AddMemberName("FilterTierBadgeVisibility");
                    type.AddMemberName("AdjustmentTierBadgeVisibility");
                    type.AddMemberName("ReplayTierBadgeVisibility");
                    type.AddMemberName("HighlightTierBadgeVisibility");
                    type.AddMemberName("HighlightSubSettingsVisibility");
                    type.AddMemberName("BcsSliderOpacity");
                    type.AddMemberName("ResolutionText");
                    type.AddMemberName("CurrentSourceDeviceText");
                    type.AddMemberName("StreamResolutionDiagnosticText");
                    type.AddMemberName("FourKVerificationVisibility");
                    type.AddMemberName("FourKVerificationText");
                    type.AddMemberName("StreamFormatDiagnosticText");
                    type.AddMemberName("ActualResolutionText");
                    type.AddMemberName("ActualResolutionColor");
                    type.AddMemberName("MaxCapabilityLabel");
                    type.AddMemberName("MaxCapabilityVisibility");
                    type.AddMemberName("ResolutionMismatchVisibility");
                    type.AddMemberName("ResolutionMismatchText");
                    type.AddMemberName("FpsText");
                    type.AddMemberName("FpsColor");
                    type.AddMemberName("LatencyText");
                    type.AddMemberName("LatencyVisibility");
                    type.AddMemberName("FourKControlsHint");
                    type.AddMemberName("FourKControlsVisibility");
                    type.AddMemberName("FourKCapabilityDisplayText");
                    type.AddMemberName("FourK30ButtonEnabled");
                    type.AddMemberName("FourK60ButtonEnabled");
                    type.AddMemberName("FourK1080ButtonEnabled");
                    type.AddMemberName("FourK30TooltipText");
                    type.AddMemberName("FourK60TooltipText");
                    type.AddMemberName("FourKCapabilityHintVisibility");
                    type.AddMemberName("FourKDiscoveryDotVisibility");
                    type.AddMemberName("FourKDiscoveryDotTooltip");
                    type.AddMemberName("LatencyColor");
                    type.AddMemberName("ColorSpaceText");
                    type.AddMemberName("MirrorText");
                    type.AddMemberName("ModeStatusText");
                    type.AddMemberName("ModeStatusColor");
                    type.AddMemberName("HealthGradeText");
                    type.AddMemberName("SysHealthDisplay");
                    type.AddMemberName("SysChipName");
                    type.AddMemberName("SysCpuDisplay");
                    type.AddMemberName("SysMemoryDisplay");
                    type.AddMemberName("SysThermalDisplay");
                    type.AddMemberName("SysHealthAdvice");
                    type.AddMemberName("SysIsWarning");
                    type.AddMemberName("HealthGradeColor");
                    type.AddMemberName("RecordingStatusText");
                    type.AddMemberName("HighlightStatusText");
                    type.AddMemberName("HighlightStatusColor");
                    type.AddMemberName("HasHighlightStatus");
                    type.AddMemberName("HighlightButtonIcon");
                    type.AddMemberName("HighlightButtonBackground");
                    type.AddMemberName("HighlightHeaderIcon");
                    type.AddMemberName("HighlightHeaderColor");
                    type.AddMemberName("ReplayStatusBadge");
                    type.AddMemberName("HasReplayStatus");
                    type.AddMemberName("RecordIcon");
                    type.AddMemberName("PauseIcon");
                    type.AddMemberName("RecordButtonBackground");
                    type.AddMemberName("IsRecordEnabled");
                    type.AddMemberName("IsScreenshotEnabled");
                    type.AddMemberName("AudioLevelPercent");
                    type.AddMemberName("FilterValuesText");
                    type.AddMemberName("SystemTimeText");
                    type.AddMemberName("HasGameStats");
                    type.AddMemberName("HasSessionTime");
                    type.AddMemberName("CumulativeTimeText");
                    type.AddMemberName("RecordingModeIndex");
                    type.AddMemberName("IsSilentReplayMode");
                    type.AddMemberName("OutputRootDisplay");
                    type.AddMemberName("OutputDirDisplay");
                    type.AddMemberName("ScreenshotDirDisplay");
                    type.AddMemberName("BrightnessValue");
                    type.AddMemberName("ContrastValue");
                    type.AddMemberName("SaturationValue");
                    type.AddMemberName("BrightnessDisplayText");
                    type.AddMemberName("ContrastDisplayText");
                    type.AddMemberName("SaturationDisplayText");
                    type.AddMemberName("LutSectionLabel");
                    type.AddMemberName("LutStudioTitle");
                    type.AddMemberName("LutStudioSubtitle");
                    type.AddMemberName("LutInfoTitle");
                    type.AddMemberName("LutInfoBody");
                    type.AddMemberName("LutInfoTip");
                    type.AddMemberName("LutInfoLimit");
                    type.AddMemberName("LutOutputScope");
                    type.AddMemberName("LutWorkflowTip");
                    type.AddMemberName("StudioPresetLibraryLabel");
                    type.AddMemberName("LutCategoryAll");
                    type.AddMemberName("LutCategoryGame");
                    type.AddMemberName("LutCategoryLive");
                    type.AddMemberName("LutCategoryEcommerce");
                    type.AddMemberName("LutCategoryCreative");
                    type.AddMemberName("LutFavoritesLabel");
                    type.AddMemberName("LutGameCards");
                    type.AddMemberName("LutLiveCards");
                    type.AddMemberName("LutEcommerceCards");
                    type.AddMemberName("LutCreativeCards");
                    type.AddMemberName("LutAllCards");
                    type.AddMemberName("LutFavoriteCards");
                    type.AddMemberName("LutRecommendedCards");
                    type.AddMemberName("LutBuiltinSectionLabel");
                    type.AddMemberName("LutGameClearLabel");
                    type.AddMemberName("LutLowLightLabel");
                    type.AddMemberName("LutLiveClearLabel");
                    type.AddMemberName("LutImportLabel");
                    type.AddMemberName("LutNeutralLabel");
                    type.AddMemberName("LutCompareLabel");
                    type.AddMemberName("LutApplyLabel");
                    type.AddMemberName("LutCancelLabel");
                    type.AddMemberName("LutStrengthLabel");
                    type.AddMemberName("LutStrengthSoftLabel");
                    type.AddMemberName("LutStrengthBalancedLabel");
                    type.AddMemberName("LutStrengthBoldLabel");
                    type.AddMemberName("LutDisplayName");
                    type.AddMemberName("LutStatus");
                    type.AddMemberName("LutStrengthText");
                    type.AddMemberName("LutStrengthValue");
                    type.AddMemberName("IsLutEnabled");
                    type.AddMemberName("CanApplyLutDraft");
                    type.AddMemberName("CanCancelLutDraft");
                    type.AddMemberName("CanEditLut");
                    type.AddMemberName("FilterChipLabel0");
                    type.AddMemberName("FilterChipLabel1");
                    type.AddMemberName("FilterChipLabel2");
                    type.AddMemberName("FilterChipLabel3");
                    type.AddMemberName("FilterChipLabel4");
                    type.AddMemberName("FilterChipLabel5");
                    type.AddMemberName("FilterChipBackground0");
                    type.AddMemberName("FilterChipBackground1");
                    type.AddMemberName("FilterChipBackground2");
                    type.AddMemberName("FilterChipBackground3");
                    type.AddMemberName("FilterChipBackground4");
                    type.AddMemberName("FilterChipBackground5");
                    type.AddMemberName("FilterChipForeground0");
                    type.AddMemberName("FilterChipForeground1");
                    type.AddMemberName("FilterChipForeground2");
                    type.AddMemberName("FilterChipForeground3");
                    type.AddMemberName("FilterChipForeground4");
                    type.AddMemberName("FilterChipForeground5");
                    type.AddMemberName("AudioSensitivityValue");
                    type.AddMemberName("VisualSensitivityValue");
                    type.AddMemberName("AudioSensitivityLabel");
                    type.AddMemberName("VisualSensitivityLabel");
                    type.AddMemberName("CooldownChipBackground30");
                    type.AddMemberName("CooldownChipBackground60");
                    type.AddMemberName("CooldownChipBackground120");
                    type.AddMemberName("CooldownChipBackground300");
                    type.AddMemberName("CooldownChipForeground30");
                    type.AddMemberName("CooldownChipForeground60");
                    type.AddMemberName("CooldownChipForeground120");
                    type.AddMemberName("CooldownChipForeground300");
                    type.AddMemberName("ExtendChipBackground0");
                    type.AddMemberName("ExtendChipBackground3");
                    type.AddMemberName("ExtendChipBackground5");
                    type.AddMemberName("ExtendChipBackground8");
                    type.AddMemberName("ExtendChipBackground10");
                    type.AddMemberName("ExtendChipForeground0");
                    type.AddMemberName("ExtendChipForeground3");
                    type.AddMemberName("ExtendChipForeground5");
                    type.AddMemberName("ExtendChipForeground8");
                    type.AddMemberName("ExtendChipForeground10");
                    type.AddMemberName("HourlyLimitChipBackground5");
                    type.AddMemberName("HourlyLimitChipBackground10");
                    type.AddMemberName("HourlyLimitChipBackground20");
                    type.AddMemberName("HourlyLimitChipBackground30");
                    type.AddMemberName("HourlyLimitChipBackground50");
                    type.AddMemberName("HourlyLimitChipForeground5");
                    type.AddMemberName("HourlyLimitChipForeground10");
                    type.AddMemberName("HourlyLimitChipForeground20");
                    type.AddMemberName("HourlyLimitChipForeground30");
                    type.AddMemberName("HourlyLimitChipForeground50");
                    type.AddMemberName("ManufacturerText");
                    type.AddMemberName("HasManufacturer");
                    type.AddMemberName("SupportedFormatsHeader");
                    type.AddMemberName("FormatSummaryText");
                    type.AddMemberName("UserDataVisibility");
                    type.AddMemberName("UserDataConflictVisibility");
                    type.AddMemberName("UserDataRetryLabel");
                    type.AddMemberName("UserDataImportLabel");
                    type.AddMemberName("UserDataReviewLabel");
                    type.AddMemberName("UserDataRetryEnabled");
                    type.AddMemberName("UserDataImportEnabled");
                    type.AddMemberName("UserDataStatus");
                    type.AddMemberName("HudDensityLabel");
                    type.AddMemberName("HudDensityCompactLabel");
                    type.AddMemberName("HudDensityComfortableLabel");
                    type.AddMemberName("SelectedHudDensityIndex");
                    type.AddMemberName("TimeFormatLabel");
                    type.AddMemberName("TimeFormat12Label");
                    type.AddMemberName("TimeFormat24Label");
                    type.AddMemberName("SelectedTimeFormatIndex");
                    type.AddMemberName("ReduceMotionLabel");
                    type.AddMemberName("DisplayedReduceMotion");
                    type.AddMemberName("CanChooseLanguage");
                    type.AddMemberName("FollowSystemLanguageLabel");
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 56:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_56_List);
                    type.CollectionAdd = new global::SelvoNor.SelvoNor_XamlTypeInfo.AddToCollection(VectorAdd_56_List);
                    type.SetIsReturnTypeStub();

                    xamlType = type;
                }
                break;
            case 57:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, null);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_57_IReadOnlyList);
                    type.SetIsReturnTypeStub();

                    xamlType = type;
                }
                break;
            case 58:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_58_SleepOverlay);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_58_SleepOverlay);
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 59:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_59_SourceSwitchSuggestionBanner);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_59_SourceSwitchSuggestionBanner);
                    type.AddMemberName("ViewModel");
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 60:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_60_ToastNotification);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_60_ToastNotification);
                    type.AddMemberName("Message");
                    type.AddMemberName("ActionText");
                    type.AddMemberName("IsOpen");
                    type.AddMemberName("FilePath");
                    type.AddMemberName("OpenActionText");
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 61:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_61_Byte);
                    type.SetIsReturnTypeStub();

                    xamlType = type;
                }
                break;
            case 62:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_62_MainPage);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_62_MainPage);
                    type.AddMemberName("HardwareGiftPromptVisibility");
                    type.AddMemberName("HardwareGiftPromptBody");
                    type.AddMemberName("HardwareGiftPromptClaimLabel");
                    type.AddMemberName("HardwareGiftPromptDismissLabel");
                    type.AddMemberName("ViewModel");
                    type.AddMemberName("LightStudioIconGeometry");
                    type.AddMemberName("DevicePlaceholder");
                    type.AddMemberName("ScreenshotTooltip");
                    type.AddMemberName("ScreenshotLabel");
                    type.AddMemberName("GifTooltip");
                    type.AddMemberName("GifButtonIcon");
                    type.AddMemberName("RecordTooltip");
                    type.AddMemberName("PauseTooltip");
                    type.AddMemberName("ReplayTooltip");
                    type.AddMemberName("HighlightTooltip");
                    type.AddMemberName("MuteTooltip");
                    type.AddMemberName("RefreshTooltip");
                    type.AddMemberName("RefreshLabel");
                    type.AddMemberName("GameModeTooltip");
                    type.AddMemberName("GameModeLabel");
                    type.AddMemberName("AlwaysOnTopTooltip");
                    type.AddMemberName("SidebarTooltip");
                    type.AddMemberName("CompactPreviewEnterTooltip");
                    type.AddMemberName("CompactPreviewPinTooltip");
                    type.AddMemberName("CompactPreviewRestoreTooltip");
                    type.AddMemberName("PictureMenuLabel");
                    type.AddMemberName("PictureMenuStyleLabel");
                    type.AddMemberName("PictureMenuGuidesLabel");
                    type.AddMemberName("PictureMenuAdjustLabel");
                    type.AddMemberName("PictureMenuBeautyLabel");
                    type.AddMemberName("PictureSectionColorLabel");
                    type.AddMemberName("PictureSectionFramingLabel");
                    type.AddMemberName("PictureSectionPortraitLabel");
                    type.AddMemberName("MoreMenuLabel");
                    type.AddMemberName("SwitchToClassicLabel");
                    type.AddMemberName("SimpleLayoutMenuLabel");
                    type.AddMemberName("FeatureSearchLabel");
                    type.AddMemberName("QuickStartLabel");
                    type.AddMemberName("IsSimpleLayout");
                    type.AddMemberName("MenuFileLabel");
                    type.AddMemberName("MenuEditLabel");
                    type.AddMemberName("MenuViewLabel");
                    type.AddMemberName("MenuCaptureLabel");
                    type.AddMemberName("MenuToolsLabel");
                    type.AddMemberName("MenuHelpLabel");
                    type.AddMemberName("MenuRecordLabel");
                    type.AddMemberName("MenuOpenOutputLabel");
                    type.AddMemberName("MenuExitLabel");
                    type.AddMemberName("MenuCopyDiagnosticsLabel");
                    type.AddMemberName("MenuSettingsLabel");
                    type.AddMemberName("MenuAccountLabel");
                    type.AddMemberName("MenuWorkspaceLabel");
                    type.AddMemberName("MenuAccountProLabel");
                    type.AddMemberName("MenuProLabel");
                    type.AddMemberName("MenuGuideLabel");
                    type.AddMemberName("MenuOnboardingLabel");
                    type.AddMemberName("MenuLightStudioLabel");
                    type.AddMemberName("MenuCompositionLabel");
                    type.AddMemberName("MenuFullscreenLabel");
                    type.AddMemberName("MenuSidebarLabel");
                    type.AddMemberName("MenuHudLabel");
                    type.AddMemberName("MenuAlwaysOnTopLabel");
                    type.AddMemberName("MenuCompactPreviewLabel");
                    type.AddMemberName("MenuSelectDeviceLabel");
                    type.AddMemberName("MenuMuteLabel");
                    type.AddMemberName("MenuPreviewFitLabel");
                    type.AddMemberName("MenuDirectorUndoLabel");
                    type.AddMemberName("MenuDirectorRedoLabel");
                    type.AddMemberName("MenuDirectorAddSceneLabel");
                    type.AddMemberName("MenuDirectorRenameSceneLabel");
                    type.AddMemberName("MenuDirectorAddSourcesLabel");
                    type.AddMemberName("MenuDirectorOutputLabel");
                    type.AddMemberName("MenuDirectorPromoteLabel");
                    type.AddMemberName("MenuDirectorInspectLabel");
                    type.AddMemberName("CanUseDirectorCommands");
                    type.AddMemberName("CanUndoDirector");
                    type.AddMemberName("CanRedoDirector");
                    type.AddMemberName("MenuAdjustmentLabel");
                    type.AddMemberName("MenuAndroidPhoneSourceLabel");
                    type.AddMemberName("MenuHelpCenterLabel");
                    type.AddMemberName("DirectorFeatureGuideName");
                    type.AddMemberName("LightStudioFeatureGuideName");
                    type.AddMemberName("LinkFeatureGuideName");
                    type.AddMemberName("MenuTroubleshootingLabel");
                    type.AddMemberName("MenuFeedbackLabel");
                    type.AddMemberName("MenuOpenLogsLabel");
                    type.AddMemberName("MenuShortcutsLabel");
                    type.AddMemberName("MenuCheckUpdatesLabel");
                    type.AddMemberName("MenuAboutLabel");
                    type.AddMemberName("AccountEntryLabel");
                    type.AddMemberName("AccountAvatarSource");
                    type.AddMemberName("RecordShortcutText");
                    type.AddMemberName("ScreenshotShortcutText");
                    type.AddMemberName("FullscreenShortcutText");
                    type.AddMemberName("SidebarShortcutText");
                    type.AddMemberName("HudShortcutText");
                    type.AddMemberName("AlwaysOnTopShortcutText");
                    type.AddMemberName("CompactPreviewShortcutText");
                    type.AddMemberName("RefreshShortcutText");
                    type.AddMemberName("MuteShortcutText");
                    type.AddMemberName("AdjustmentShortcutText");
                    type.AddMemberName("MonitoringToolsText");
                    type.AddMemberName("SettingsShortcutText");
                    type.AddMemberName("LogsShortcutText");
                    type.AddMemberName("ShortcutsShortcutText");
                    type.AddMemberName("ObsConflictTitle");
                    type.AddMemberName("PreemptObsLabel");
                    type.AddMemberName("DismissTooltip");
                    type.AddMemberName("ObsConflictBannerVisibility");
                    type.AddMemberName("FourKUsb3GuidanceVisibility");
                    type.AddMemberName("FourKUsb3GuidanceBody");
                    type.AddMemberName("Recommend4kBannerVisibility");
                    type.AddMemberName("Recommend4kTitle");
                    type.AddMemberName("Recommend4kBody");
                    type.AddMemberName("SwitchTo4kLabel");
                    type.AddMemberName("DontShowAgain4kLabel");
                    type.AddMemberName("Recommend4kDismissTooltip");
                    type.AddMemberName("FitFillTooltip");
                    type.AddMemberName("FitFillLabel");
                    type.AddMemberName("FitFillIcon");
                    type.AddMemberName("ToolbarVisibility");
                    type.AddMemberName("SidebarVisibility");
                    type.AddMemberName("SignalDotColor");
                    type.AddMemberName("CaptureStatusAutomationName");
                    type.AddMemberName("RecordIcon");
                    type.AddMemberName("RecordButtonText");
                    type.AddMemberName("IsSingleViewMode");
                    type.AddMemberName("SingleViewVisibility");
                    type.AddMemberName("ToolbarPririliaLinkVisibility");
                    type.AddMemberName("AudioToolbarVisibility");
                    type.AddMemberName("ToolbarGifVisibility");
                    type.AddMemberName("DirectorViewVisibility");
                    type.AddMemberName("SingleViewModeLabel");
                    type.AddMemberName("DirectorModeLabel");
                    type.AddMemberName("DirectorProgramToolsLabel");
                    type.AddMemberName("DirectorProgramToolsTooltip");
                    type.AddMemberName("PauseIcon");
                    type.AddMemberName("PauseButtonText");
                    type.AddMemberName("RecordingButtonVisibility");
                    type.AddMemberName("HighlightIcon");
                    type.AddMemberName("HighlightIconColor");
                    type.AddMemberName("HighlightGuideVisibility");
                    type.AddMemberName("GuideTitle");
                    type.AddMemberName("GuideBody");
                    type.AddMemberName("GuideStepIcon");
                    type.AddMemberName("GuideActionLabel");
                    type.AddMemberName("GuideSkipLabel");
                    type.AddMemberName("RecordingPauseIndicator");
                    type.AddMemberName("MuteIcon");
                    type.AddMemberName("VolumeIcon");
                    type.AddMemberName("VolumeLabel");
                    type.AddMemberName("AudioToolbarIcon");
                    type.AddMemberName("AudioToolbarLabel");
                    type.AddMemberName("MuteToggleLabel");
                    type.AddMemberName("VolumeTooltip");
                    type.AddMemberName("VolumeFlyoutTitle");
                    type.AddMemberName("VolumeFlyoutHint");
                    type.AddMemberName("ModeStatusText");
                    type.AddMemberName("ModeStatusColor");
                    type.AddMemberName("ModeSwitchText");
                    type.AddMemberName("IsFullRecordingMode");
                    type.AddMemberName("IsSilentReplayMode");
                    type.AddMemberName("ReplayButtonText");
                    type.AddMemberName("HighlightToggleLabel");
                    type.AddMemberName("SystemClockText");
                    type.AddMemberName("GameTimerToolbarText");
                    type.AddMemberName("HasGameTimerToolbar");
                    type.AddMemberName("HighlightStatusText");
                    type.AddMemberName("HighlightStatusColor");
                    type.AddMemberName("HasHighlightStatus");
                    type.AddMemberName("HealthGradeText");
                    type.AddMemberName("HealthGradeColor");
                    type.AddMemberName("ResolutionText");
                    type.AddMemberName("FpsText");
                    type.AddMemberName("FourKBadgeVisibility");
                    type.AddMemberName("FourKBadgeText");
                    type.AddMemberName("FpsColor");
                    type.AddMemberName("LinkStatisticsButtonVisibility");
                    type.AddMemberName("LinkStatisticsSummary");
                    type.AddMemberName("LinkStatisticsAutomationName");
                    type.AddMemberName("StandardDeviceSelectorVisibility");
                    type.AddMemberName("PhoneSourceIdentityVisibility");
                    type.AddMemberName("CanSelectSingleViewDevice");
                    type.AddMemberName("PhoneControlVisibility");
                    type.AddMemberName("PhoneControlBadgeVisibility");
                    type.AddMemberName("PhoneControlBadgeDetailsVisibility");
                    type.AddMemberName("PhoneWifiWarningVisibility");
                    type.AddMemberName("PhoneSourceTransportText");
                    type.AddMemberName("PhoneSourceControlOwnerText");
                    type.AddMemberName("PhoneSourceControlHealthVisibility");
                    type.AddMemberName("PhoneSourceIdentityText");
                    type.AddMemberName("PhoneSourceIdentityTooltip");
                    type.AddMemberName("PhoneSourceAudioText");
                    type.AddMemberName("PhoneSourceEntryText");
                    type.AddMemberName("PhoneSourceStatusBadgeText");
                    type.AddMemberName("PhoneSourceStatusBadgeVisibility");
                    type.AddMemberName("PhoneSourceEntryTooltip");
                    type.AddMemberName("AndroidPhoneSourceButtonGlyph");
                    type.AddMemberName("AndroidPhoneSourceButtonBrush");
                    type.AddMemberName("PhoneControlStatusText");
                    type.AddMemberName("PhoneControlToastText");
                    type.AddMemberName("PhoneWifiWarningText");
                    type.AddMemberName("MinimizePhoneHintTooltip");
                    type.AddMemberName("DismissPhoneHintTooltip");
                    type.AddMemberName("PhoneBackTooltip");
                    type.AddMemberName("PhoneHomeTooltip");
                    type.AddMemberName("PhoneRecentTooltip");
                    type.AddMemberName("PhoneVolumeDownTooltip");
                    type.AddMemberName("PhoneVolumeUpTooltip");
                    type.AddMemberName("PhonePowerTooltip");
                    type.AddMemberName("PreviewStretch");
                    type.AddMemberName("CompactDragRegionAccess");
                    type.AddMemberName("BrandBadgeVisibility");
                    type.AddMemberName("IsV21SingleHubActive");
                    type.AddMemberName("V21HubVisibility");
                    type.AddMemberName("V21LabMenuVisibility");
                    type.AddMemberName("V21PictureTabVisibility");
                    type.AddMemberName("V21HighlightTabVisibility");
                    type.AddMemberName("V21CaptureSystemTabVisibility");
                    type.AddMemberName("MenuV21HubTitle");
                    type.AddMemberName("MenuV21ToggleLabel");
                    type.AddMemberName("MenuV21CompareLabel");
                    type.AddMemberName("MenuV21Scenario1Label");
                    type.AddMemberName("MenuV21Scenario2Label");
                    type.AddMemberName("MenuV21Scenario3Label");
                    type.AddMemberName("MenuV21Scenario4Label");
                    type.AddMemberName("MenuV21PictureTabLabel");
                    type.AddMemberName("MenuV21HighlightTabLabel");
                    type.AddMemberName("MenuV21VirtualCameraLabel");
                    type.AddMemberName("MenuV21InboxLabel");
                    type.AddMemberName("MenuV21GuideLabel");
                    type.AddMemberName("IsRecordButtonEnabled");
                    type.AddMemberName("LiveRecordingPillVisibility");
                    type.AddMemberName("FinalizingRecordingPillVisibility");
                    type.AddMemberName("FinalizingRecordingLabel");
                    type.AddMemberName("StopSingleSourceButtonVisibility");
                    type.AddMemberName("StopSingleSourceTooltip");
                    type.AddMemberName("ToolbarRecordSourceTagText");
                    type.AddMemberName("ToolbarScreenshotSourceTagText");
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 63:
                {
                    xamlType = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 64:
                {
                    xamlType = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 65:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_65_MenuBar);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_65_MenuBar);
                    type.SetContentPropertyName("Microsoft.UI.Xaml.Controls.MenuBar.Items");
                    type.AddMemberName("Items");

                    xamlType = type;
                }
                break;
            case 66:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, null);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_66_IList);
                    type.CollectionAdd = new global::SelvoNor.SelvoNor_XamlTypeInfo.AddToCollection(VectorAdd_66_IList);
                    type.SetIsReturnTypeStub();

                    xamlType = type;
                }
                break;
            case 67:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_67_MenuBarItem);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_67_MenuBarItem);
                    type.SetContentPropertyName("Microsoft.UI.Xaml.Controls.MenuBarItem.Items");
                    type.AddMemberName("Items");
                    type.AddMemberName("Title");

                    xamlType = type;
                }
                break;
            case 68:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, null);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_68_IList);
                    type.CollectionAdd = new global::SelvoNor.SelvoNor_XamlTypeInfo.AddToCollection(VectorAdd_68_IList);
                    type.SetIsReturnTypeStub();

                    xamlType = type;
                }
                break;
            case 69:
                {
                    xamlType = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 70:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Media.SystemBackdrop"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_70_MicaBackdrop);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_70_MicaBackdrop);
                    type.AddMemberName("Kind");

                    xamlType = type;
                }
                break;
            case 71:
                {
                    xamlType = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 72:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_72_MicaKind);
                    type.AddEnumValue("Base", global::Microsoft.UI.Composition.SystemBackdrops.MicaKind.Base);
                    type.AddEnumValue("BaseAlt", global::Microsoft.UI.Composition.SystemBackdrops.MicaKind.BaseAlt);

                    xamlType = type;
                }
                break;
            case 73:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_73_MainWindow);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_73_MainWindow);
                    type.AddMemberName("HubFirmwareMenuLabel");
                    type.AddMemberName("IsCompactPreviewMode");
                    type.AddMemberName("IsCompactPreviewPinned");
                    type.AddMemberName("ViewModel");
                    type.AddMemberName("RootPageAccess");
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 74:
                {
                    xamlType = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 75:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_75_AboutDialog);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_75_AboutDialog);
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 76:
                {
                    xamlType = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 77:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_77_ProgressRing);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_77_ProgressRing);
                    type.AddMemberName("IsActive");
                    type.AddMemberName("IsIndeterminate");
                    type.AddMemberName("Maximum");
                    type.AddMemberName("Minimum");
                    type.AddMemberName("TemplateSettings");
                    type.AddMemberName("Value");

                    xamlType = type;
                }
                break;
            case 78:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_78_ProgressRingTemplateSettings);
                    type.SetIsReturnTypeStub();

                    xamlType = type;
                }
                break;
            case 79:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.FrameworkElement"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_79_WebView2);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_79_WebView2);
                    type.AddMemberName("CanGoBack");
                    type.AddMemberName("CanGoForward");
                    type.AddMemberName("CoreWebView2");
                    type.AddMemberName("DefaultBackgroundColor");
                    type.AddMemberName("Source");

                    xamlType = type;
                }
                break;
            case 80:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_80_CoreWebView2);
                    type.SetIsReturnTypeStub();

                    xamlType = type;
                }
                break;
            case 81:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_81_Uri);
                    type.SetIsReturnTypeStub();

                    xamlType = type;
                }
                break;
            case 82:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_82_AccountCenterDialog);
                    type.AddMemberName("AuthenticationRequest");
                    type.AddMemberName("AuthenticationCompleted");
                    type.AddMemberName("MembershipComparisonRequested");
                    type.AddMemberName("MembershipMetadataDetailsName");
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 83:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_83_ProAuthenticationRequest);
                    type.SetIsReturnTypeStub();
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 84:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_84_InfoBar);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_84_InfoBar);
                    type.SetContentPropertyName("Microsoft.UI.Xaml.Controls.InfoBar.Content");
                    type.AddMemberName("Content");
                    type.AddMemberName("IsOpen");
                    type.AddMemberName("IsClosable");
                    type.AddMemberName("Severity");
                    type.AddMemberName("ActionButton");
                    type.AddMemberName("CloseButtonCommand");
                    type.AddMemberName("CloseButtonCommandParameter");
                    type.AddMemberName("CloseButtonStyle");
                    type.AddMemberName("ContentTemplate");
                    type.AddMemberName("IconSource");
                    type.AddMemberName("IsIconVisible");
                    type.AddMemberName("Message");
                    type.AddMemberName("TemplateSettings");
                    type.AddMemberName("Title");

                    xamlType = type;
                }
                break;
            case 85:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_85_InfoBarSeverity);
                    type.AddEnumValue("Informational", global::Microsoft.UI.Xaml.Controls.InfoBarSeverity.Informational);
                    type.AddEnumValue("Success", global::Microsoft.UI.Xaml.Controls.InfoBarSeverity.Success);
                    type.AddEnumValue("Warning", global::Microsoft.UI.Xaml.Controls.InfoBarSeverity.Warning);
                    type.AddEnumValue("Error", global::Microsoft.UI.Xaml.Controls.InfoBarSeverity.Error);

                    xamlType = type;
                }
                break;
            case 86:
                {
                    xamlType = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 87:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, null);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_87_ICommand);
                    type.SetIsReturnTypeStub();

                    xamlType = type;
                }
                break;
            case 88:
                {
                    xamlType = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 89:
                {
                    xamlType = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 90:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_90_InfoBarTemplateSettings);
                    type.SetIsReturnTypeStub();

                    xamlType = type;
                }
                break;
            case 91:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_91_SelectorBar);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_91_SelectorBar);
                    type.SetContentPropertyName("Microsoft.UI.Xaml.Controls.SelectorBar.Items");
                    type.AddMemberName("Items");
                    type.AddMemberName("SelectedItem");

                    xamlType = type;
                }
                break;
            case 92:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, null);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_92_IList);
                    type.CollectionAdd = new global::SelvoNor.SelvoNor_XamlTypeInfo.AddToCollection(VectorAdd_92_IList);
                    type.SetIsReturnTypeStub();

                    xamlType = type;
                }
                break;
            case 93:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ItemContainer"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_93_SelectorBarItem);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_93_SelectorBarItem);
                    type.SetContentPropertyName("Microsoft.UI.Xaml.Controls.ItemContainer.Child");
                    type.AddMemberName("Icon");
                    type.AddMemberName("Text");

                    xamlType = type;
                }
                break;
            case 94:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_94_ItemContainer);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_94_ItemContainer);
                    type.SetContentPropertyName("Microsoft.UI.Xaml.Controls.ItemContainer.Child");
                    type.AddMemberName("Child");
                    type.AddMemberName("IsSelected");

                    xamlType = type;
                }
                break;
            case 95:
                {
                    xamlType = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 96:
                {
                    xamlType = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 97:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_97_TabView);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_97_TabView);
                    type.SetContentPropertyName("Microsoft.UI.Xaml.Controls.TabView.TabItems");
                    type.AddMemberName("TabItems");
                    type.AddMemberName("IsAddTabButtonVisible");
                    type.AddMemberName("CanDragTabs");
                    type.AddMemberName("CanReorderTabs");
                    type.AddMemberName("TabWidthMode");
                    type.AddMemberName("AddTabButtonCommand");
                    type.AddMemberName("AddTabButtonCommandParameter");
                    type.AddMemberName("AllowDropTabs");
                    type.AddMemberName("CanTearOutTabs");
                    type.AddMemberName("CloseButtonOverlayMode");
                    type.AddMemberName("SelectedIndex");
                    type.AddMemberName("SelectedItem");
                    type.AddMemberName("TabItemTemplate");
                    type.AddMemberName("TabItemTemplateSelector");
                    type.AddMemberName("TabItemsSource");
                    type.AddMemberName("TabStripFooter");
                    type.AddMemberName("TabStripFooterTemplate");
                    type.AddMemberName("TabStripHeader");
                    type.AddMemberName("TabStripHeaderTemplate");

                    xamlType = type;
                }
                break;
            case 98:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_98_TabViewWidthMode);
                    type.AddEnumValue("Equal", global::Microsoft.UI.Xaml.Controls.TabViewWidthMode.Equal);
                    type.AddEnumValue("SizeToContent", global::Microsoft.UI.Xaml.Controls.TabViewWidthMode.SizeToContent);
                    type.AddEnumValue("Compact", global::Microsoft.UI.Xaml.Controls.TabViewWidthMode.Compact);

                    xamlType = type;
                }
                break;
            case 99:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_99_TabViewCloseButtonOverlayMode);
                    type.AddEnumValue("Auto", global::Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode.Auto);
                    type.AddEnumValue("OnPointerOver", global::Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode.OnPointerOver);
                    type.AddEnumValue("Always", global::Microsoft.UI.Xaml.Controls.TabViewCloseButtonOverlayMode.Always);

                    xamlType = type;
                }
                break;
            case 100:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_100_PririliaLinkConnectionStatistics);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_100_PririliaLinkConnectionStatistics);
                    type.AddMemberName("ShowTitle");
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 101:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ListViewItem"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_101_TabViewItem);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_101_TabViewItem);
                    type.AddMemberName("IsClosable");
                    type.AddMemberName("IconSource");
                    type.AddMemberName("Header");
                    type.AddMemberName("HeaderTemplate");
                    type.AddMemberName("TabViewTemplateSettings");

                    xamlType = type;
                }
                break;
            case 102:
                {
                    xamlType = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 103:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_103_TabViewItemTemplateSettings);
                    type.SetIsReturnTypeStub();

                    xamlType = type;
                }
                break;
            case 104:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_104_NumberBox);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_104_NumberBox);
                    type.AddMemberName("Header");
                    type.AddMemberName("Value");
                    type.AddMemberName("Minimum");
                    type.AddMemberName("Maximum");
                    type.AddMemberName("SpinButtonPlacementMode");
                    type.AddMemberName("AcceptsExpression");
                    type.AddMemberName("Description");
                    type.AddMemberName("HeaderTemplate");
                    type.AddMemberName("IsWrapEnabled");
                    type.AddMemberName("LargeChange");
                    type.AddMemberName("NumberFormatter");
                    type.AddMemberName("PlaceholderText");
                    type.AddMemberName("PreventKeyboardDisplayOnProgrammaticFocus");
                    type.AddMemberName("SelectionFlyout");
                    type.AddMemberName("SelectionHighlightColor");
                    type.AddMemberName("SmallChange");
                    type.AddMemberName("Text");
                    type.AddMemberName("TextReadingOrder");
                    type.AddMemberName("ValidationMode");

                    xamlType = type;
                }
                break;
            case 105:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_105_NumberBoxSpinButtonPlacementMode);
                    type.AddEnumValue("Hidden", global::Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode.Hidden);
                    type.AddEnumValue("Compact", global::Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode.Compact);
                    type.AddEnumValue("Inline", global::Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode.Inline);

                    xamlType = type;
                }
                break;
            case 106:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, null);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_106_INumberFormatter2);
                    type.SetIsReturnTypeStub();

                    xamlType = type;
                }
                break;
            case 107:
                {
                    xamlType = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 108:
                {
                    xamlType = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 109:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_109_NumberBoxValidationMode);
                    type.AddEnumValue("InvalidInputOverwritten", global::Microsoft.UI.Xaml.Controls.NumberBoxValidationMode.InvalidInputOverwritten);
                    type.AddEnumValue("Disabled", global::Microsoft.UI.Xaml.Controls.NumberBoxValidationMode.Disabled);

                    xamlType = type;
                }
                break;
            case 110:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_110_AndroidPhoneSourceDialog);
                    type.AddMemberName("AIControlRequested");
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 111:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_111_ClaimDialog);
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 112:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_112_DiagnoseConsentDialog);
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 113:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_113_ForceUpdateDialog);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_113_ForceUpdateDialog);
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 114:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_114_MyTicketsPanel);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_114_MyTicketsPanel);
                    type.AddMemberName("Tickets");
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 115:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Collections.ObjectModel.Collection`1<SelvoNor.Views.TicketRowVm>"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_115_ObservableCollection);
                    type.CollectionAdd = new global::SelvoNor.SelvoNor_XamlTypeInfo.AddToCollection(VectorAdd_115_ObservableCollection);
                    type.SetIsReturnTypeStub();

                    xamlType = type;
                }
                break;
            case 116:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_116_Collection);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_116_Collection);
                    type.CollectionAdd = new global::SelvoNor.SelvoNor_XamlTypeInfo.AddToCollection(VectorAdd_116_Collection);

                    xamlType = type;
                }
                break;
            case 117:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_117_TicketRowVm);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_117_TicketRowVm);
                    type.AddMemberName("TicketId");
                    type.AddMemberName("SubmittedAt");
                    type.AddMemberName("LastMessageAt");
                    type.AddMemberName("UserDescription");
                    type.AddMemberName("Status");
                    type.AddMemberName("HasNewReply");
                    type.AddMemberName("UnreadCount");
                    type.AddMemberName("StatusLabel");
                    type.AddMemberName("LastUpdateLabel");
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 118:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_118_GetHelpDialog);
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 119:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_119_GifMakerDialog);
                    type.AddMemberName("RecentFiles");
                    type.AddMemberName("CanGenerate");
                    type.AddMemberName("HasVideo");
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 120:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_120_List);
                    type.CollectionAdd = new global::SelvoNor.SelvoNor_XamlTypeInfo.AddToCollection(VectorAdd_120_List);
                    type.SetIsReturnTypeStub();

                    xamlType = type;
                }
                break;
            case 121:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.IO.FileSystemInfo"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_121_FileInfo);
                    type.AddMemberName("Directory");
                    type.AddMemberName("DirectoryName");
                    type.AddMemberName("Exists");
                    type.AddMemberName("IsReadOnly");
                    type.AddMemberName("Length");
                    type.AddMemberName("Name");

                    xamlType = type;
                }
                break;
            case 122:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.MarshalByRefObject"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_122_FileSystemInfo);
                    type.AddMemberName("Attributes");
                    type.AddMemberName("CreationTime");
                    type.AddMemberName("CreationTimeUtc");
                    type.AddMemberName("Extension");
                    type.AddMemberName("FullName");
                    type.AddMemberName("LastAccessTime");
                    type.AddMemberName("LastAccessTimeUtc");
                    type.AddMemberName("LastWriteTime");
                    type.AddMemberName("LastWriteTimeUtc");
                    type.AddMemberName("LinkTarget");
                    type.AddMemberName("UnixFileMode");

                    xamlType = type;
                }
                break;
            case 123:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_123_MarshalByRefObject);

                    xamlType = type;
                }
                break;
            case 124:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.IO.FileSystemInfo"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_124_DirectoryInfo);
                    type.SetIsReturnTypeStub();

                    xamlType = type;
                }
                break;
            case 125:
                {
                    xamlType = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 126:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_126_FileAttributes);
                    type.AddEnumValue("None", global::System.IO.FileAttributes.None);
                    type.AddEnumValue("ReadOnly", global::System.IO.FileAttributes.ReadOnly);
                    type.AddEnumValue("Hidden", global::System.IO.FileAttributes.Hidden);
                    type.AddEnumValue("System", global::System.IO.FileAttributes.System);
                    type.AddEnumValue("Directory", global::System.IO.FileAttributes.Directory);
                    type.AddEnumValue("Archive", global::System.IO.FileAttributes.Archive);
                    type.AddEnumValue("Device", global::System.IO.FileAttributes.Device);
                    type.AddEnumValue("Normal", global::System.IO.FileAttributes.Normal);
                    type.AddEnumValue("Temporary", global::System.IO.FileAttributes.Temporary);
                    type.AddEnumValue("SparseFile", global::System.IO.FileAttributes.SparseFile);
                    type.AddEnumValue("ReparsePoint", global::System.IO.FileAttributes.ReparsePoint);
                    type.AddEnumValue("Compressed", global::System.IO.FileAttributes.Compressed);
                    type.AddEnumValue("Offline", global::System.IO.FileAttributes.Offline);
                    type.AddEnumValue("NotContentIndexed", global::System.IO.FileAttributes.NotContentIndexed);
                    type.AddEnumValue("Encrypted", global::System.IO.FileAttributes.Encrypted);
                    type.AddEnumValue("IntegrityStream", global::System.IO.FileAttributes.IntegrityStream);
                    type.AddEnumValue("NoScrubData", global::System.IO.FileAttributes.NoScrubData);

                    xamlType = type;
                }
                break;
            case 127:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_127_DateTime);
                    type.SetIsReturnTypeStub();

                    xamlType = type;
                }
                break;
            case 128:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_128_UnixFileMode);
                    type.AddEnumValue("None", global::System.IO.UnixFileMode.None);
                    type.AddEnumValue("OtherExecute", global::System.IO.UnixFileMode.OtherExecute);
                    type.AddEnumValue("OtherWrite", global::System.IO.UnixFileMode.OtherWrite);
                    type.AddEnumValue("OtherRead", global::System.IO.UnixFileMode.OtherRead);
                    type.AddEnumValue("GroupExecute", global::System.IO.UnixFileMode.GroupExecute);
                    type.AddEnumValue("GroupWrite", global::System.IO.UnixFileMode.GroupWrite);
                    type.AddEnumValue("GroupRead", global::System.IO.UnixFileMode.GroupRead);
                    type.AddEnumValue("UserExecute", global::System.IO.UnixFileMode.UserExecute);
                    type.AddEnumValue("UserWrite", global::System.IO.UnixFileMode.UserWrite);
                    type.AddEnumValue("UserRead", global::System.IO.UnixFileMode.UserRead);
                    type.AddEnumValue("StickyBit", global::System.IO.UnixFileMode.StickyBit);
                    type.AddEnumValue("SetGroup", global::System.IO.UnixFileMode.SetGroup);
                    type.AddEnumValue("SetUser", global::System.IO.UnixFileMode.SetUser);

                    xamlType = type;
                }
                break;
            case 129:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_129_HighlightDetailDialog);
                    type.AddMemberName("TotalCount");
                    type.AddMemberName("SavedCount");
                    type.AddMemberName("HourlyUsage");
                    type.AddMemberName("Events");
                    type.AddMemberName("DetailTotalLabel");
                    type.AddMemberName("DetailSavedLabel");
                    type.AddMemberName("DetailThisHourLabel");
                    type.AddMemberName("NoEventsText");
                    type.AddMemberName("NoEventsDescText");
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 130:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Collections.ObjectModel.Collection`1<SelvoNor.Views.HighlightEventDisplay>"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_130_ObservableCollection);
                    type.CollectionAdd = new global::SelvoNor.SelvoNor_XamlTypeInfo.AddToCollection(VectorAdd_130_ObservableCollection);
                    type.SetIsReturnTypeStub();

                    xamlType = type;
                }
                break;
            case 131:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_131_Collection);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_131_Collection);
                    type.CollectionAdd = new global::SelvoNor.SelvoNor_XamlTypeInfo.AddToCollection(VectorAdd_131_Collection);

                    xamlType = type;
                }
                break;
            case 132:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_132_HighlightEventDisplay);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_132_HighlightEventDisplay);
                    type.AddMemberName("Type");
                    type.AddMemberName("TimeDisplay");
                    type.AddMemberName("ConfidenceDisplay");
                    type.AddMemberName("FilePath");
                    type.AddMemberName("ShowInExplorerTooltip");
                    type.AddMemberName("Thumbnail");
                    type.AddMemberName("ThumbnailPlaceholderVisible");
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 133:
                {
                    xamlType = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 134:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_134_HubFirmwareWindow);
                    type.AddMemberName("PreventAppClose");
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 135:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Canvas"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_135_MonitorAnalysisOverlay);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_135_MonitorAnalysisOverlay);
                    type.AddMemberName("IsProUnlocked");
                    type.AddMemberName("IsMirrored");
                    type.AddMemberName("SourceWidth");
                    type.AddMemberName("SourceHeight");
                    type.AddMemberName("PreviewStretch");
                    type.AddMemberName("IsActive");
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 136:
                {
                    xamlType = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 137:
                {
                    xamlType = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;
            case 138:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_138_OnboardingDialog);
                    type.AddMemberName("StartingFeature");
                    type.AddMemberName("CompletedExplicitly");
                    type.AddMemberName("Audience");
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 139:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.ValueType"));
                    type.SetBoxedType(GetXamlTypeByName("SelvoNor.CoreLogic.V2GuideFeature"));
                    type.BoxInstance = new global::SelvoNor.SelvoNor_XamlTypeInfo.BoxInstanceMethod(type.BoxType<global::SelvoNor.CoreLogic.V2GuideFeature>);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_139_Nullable);
                    type.SetIsReturnTypeStub();

                    xamlType = type;
                }
                break;
            case 140:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_140_V2GuideFeature);
                    type.AddEnumValue("director", global::SelvoNor.CoreLogic.V2GuideFeature.director);
                    type.AddEnumValue("pictureEditing", global::SelvoNor.CoreLogic.V2GuideFeature.pictureEditing);
                    type.AddEnumValue("mediaSources", global::SelvoNor.CoreLogic.V2GuideFeature.mediaSources);
                    type.AddEnumValue("audioMix", global::SelvoNor.CoreLogic.V2GuideFeature.audioMix);
                    type.AddEnumValue("output", global::SelvoNor.CoreLogic.V2GuideFeature.output);
                    type.AddEnumValue("link", global::SelvoNor.CoreLogic.V2GuideFeature.link);
                    type.AddEnumValue("lightStudio", global::SelvoNor.CoreLogic.V2GuideFeature.lightStudio);
                    type.AddEnumValue("membership", global::SelvoNor.CoreLogic.V2GuideFeature.membership);
                    type.AddEnumValue("previewWindows", global::SelvoNor.CoreLogic.V2GuideFeature.previewWindows);
                    type.AddEnumValue("deviceSetup", global::SelvoNor.CoreLogic.V2GuideFeature.deviceSetup);
                    type.AddEnumValue("scenes", global::SelvoNor.CoreLogic.V2GuideFeature.scenes);
                    type.AddEnumValue("draftPublish", global::SelvoNor.CoreLogic.V2GuideFeature.draftPublish);
                    type.AddEnumValue("cropResize", global::SelvoNor.CoreLogic.V2GuideFeature.cropResize);
                    type.AddEnumValue("videoPlayback", global::SelvoNor.CoreLogic.V2GuideFeature.videoPlayback);
                    type.AddEnumValue("microphone", global::SelvoNor.CoreLogic.V2GuideFeature.microphone);
                    type.AddEnumValue("systemAudio", global::SelvoNor.CoreLogic.V2GuideFeature.systemAudio);
                    type.AddEnumValue("localMonitor", global::SelvoNor.CoreLogic.V2GuideFeature.localMonitor);
                    type.AddEnumValue("outputQuality", global::SelvoNor.CoreLogic.V2GuideFeature.outputQuality);
                    type.AddEnumValue("globalRecording", global::SelvoNor.CoreLogic.V2GuideFeature.globalRecording);
                    type.AddEnumValue("liveStreaming", global::SelvoNor.CoreLogic.V2GuideFeature.liveStreaming);
                    type.AddEnumValue("webPurchase", global::SelvoNor.CoreLogic.V2GuideFeature.webPurchase);
                    type.AddEnumValue("concurrentOutputs", global::SelvoNor.CoreLogic.V2GuideFeature.concurrentOutputs);
                    type.AddEnumValue("independentAudio", global::SelvoNor.CoreLogic.V2GuideFeature.independentAudio);
                    type.AddEnumValue("virtualCamera", global::SelvoNor.CoreLogic.V2GuideFeature.virtualCamera);
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 141:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Enum"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_141_FirstRunAudience);
                    type.AddEnumValue("New", global::SelvoNor.CoreLogic.FirstRunAudience.New);
                    type.AddEnumValue("Upgrade", global::SelvoNor.CoreLogic.FirstRunAudience.Upgrade);
                    type.AddEnumValue("Replay", global::SelvoNor.CoreLogic.FirstRunAudience.Replay);
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 142:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_142_PhoneAIControlDialog);
                    type.AddMemberName("ConnectionSetupRequested");
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 143:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_143_ShortcutsHelpDialog);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_143_ShortcutsHelpDialog);
                    type.AddMemberName("Items");
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 144:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, null);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_144_IReadOnlyList);
                    type.SetIsReturnTypeStub();

                    xamlType = type;
                }
                break;
            case 145:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_145_TicketThreadDialog);
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 146:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_146_TroubleshootDialog);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_146_TroubleshootDialog);
                    type.AddMemberName("SubtitleText");
                    type.AddMemberName("SearchPlaceholder");
                    type.AddMemberName("SearchEmptyText");
                    type.AddMemberName("CopyDiagText");
                    type.AddMemberName("NeedHelpText");
                    type.AddMemberName("MoreHelpTitle");
                    type.AddMemberName("MoreHelpDetail");
                    type.AddMemberName("FaqButtonText");
                    type.AddMemberName("ContactButtonText");
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 147:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_147_UpdateProgressDialog);
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 148:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_148_UserKeywordDialog);
                    type.AddMemberName("UserKeywords");
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 149:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("System.Collections.ObjectModel.Collection`1<SelvoNor.Views.UserKeywordDisplay>"));
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_149_ObservableCollection);
                    type.CollectionAdd = new global::SelvoNor.SelvoNor_XamlTypeInfo.AddToCollection(VectorAdd_149_ObservableCollection);
                    type.SetIsReturnTypeStub();

                    xamlType = type;
                }
                break;
            case 150:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_150_Collection);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_150_Collection);
                    type.CollectionAdd = new global::SelvoNor.SelvoNor_XamlTypeInfo.AddToCollection(VectorAdd_150_Collection);

                    xamlType = type;
                }
                break;
            case 151:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Object"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_151_UserKeywordDisplay);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_151_UserKeywordDisplay);
                    type.AddMemberName("Keyword");
                    type.AddMemberName("EventType");
                    type.AddMemberName("EventLabel");
                    type.AddMemberName("Icon");
                    type.SetIsLocalType();

                    xamlType = type;
                }
                break;
            case 152:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    type.Activator = new global::SelvoNor.SelvoNor_XamlTypeInfo.Activator(Activate_152_TreeViewNode);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_152_TreeViewNode);
                    type.AddMemberName("Children");
                    type.AddMemberName("Content");
                    type.AddMemberName("Depth");
                    type.AddMemberName("HasChildren");
                    type.AddMemberName("HasUnrealizedChildren");
                    type.AddMemberName("IsExpanded");
                    type.AddMemberName("Parent");
                    type.SetIsBindable();

                    xamlType = type;
                }
                break;
            case 153:
                {
                    var type = new global::SelvoNor.SelvoNor_XamlTypeInfo.XamlUserType(this, typeName, userType, null);
                    type.StaticInitializer = new global::SelvoNor.SelvoNor_XamlTypeInfo.StaticInitializer(StaticInitializer_153_IList);
                    type.CollectionAdd = new global::SelvoNor.SelvoNor_XamlTypeInfo.AddToCollection(VectorAdd_153_IList);
                    type.SetIsReturnTypeStub();

                    xamlType = type;
                }
                break;
            }
            return xamlType;
        }
    }
}
