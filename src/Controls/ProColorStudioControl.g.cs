#pragma warning disable 1591

namespace SelvoNor.Controls
{
    partial class ProColorStudioControl : global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel RootPanel; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock PresetHeaderText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.ComboBox PresetCombo; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBox NewPresetNameBox; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button SavePresetButton; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button ManagePresetsButton; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Border LightCard; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button LightHeaderBtn; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.FontIcon LightChevron; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock LightTitleText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button LightEyeBtn; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.FontIcon LightEyeIcon; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button LightResetBtn; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel LightBody; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock ExposureLabelText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock ExposureValText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Slider ExposureSlider; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock ContrastLabelText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock ContrastValText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Slider ContrastSlider; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock HighlightsLabelText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock HighlightsValText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Slider HighlightsSlider; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock ShadowsLabelText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock ShadowsValText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Slider ShadowsSlider; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock WhitesLabelText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock WhitesValText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Slider WhitesSlider; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock BlacksLabelText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock BlacksValText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Slider BlacksSlider; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Border ColorCard; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button ColorHeaderBtn; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.FontIcon ColorChevron; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock ColorTitleText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button ColorEyeBtn; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.FontIcon ColorEyeIcon; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button ColorResetBtn; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel ColorBody; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock TempLabelText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock TempValText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Slider TempSlider; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock TintLabelText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock TintValText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Slider TintSlider; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock VibranceLabelText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock VibranceValText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Slider VibranceSlider; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock SaturationLabelText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock SaturationValText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Slider SaturationSlider; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock ColorTempNoteText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Border CurvesCard; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button CurvesHeaderBtn; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.FontIcon CurvesChevron; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock CurvesTitleText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button CurvesEyeBtn; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.FontIcon CurvesEyeIcon; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button CurvesResetBtn; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel CurvesBody; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button CurveModePointBtn; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button CurveModeParamBtn; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel CurvePointPanel; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button CurveChanRgbBtn; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button CurveChanRedBtn; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button CurveChanGreenBtn; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button CurveChanBlueBtn; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Canvas CurveCanvas; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock CurveHintText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button CurveResetChannelBtn; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel CurveParamPanel; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock ParamHighlightsLabelText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock ParamHighlightsValText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Slider ParamHighlightsSlider; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock ParamLightsLabelText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock ParamLightsValText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Slider ParamLightsSlider; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock ParamDarksLabelText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock ParamDarksValText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Slider ParamDarksSlider; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock ParamShadowsLabelText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock ParamShadowsValText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Slider ParamShadowsSlider; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Border MixerCard; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button MixerHeaderBtn; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.FontIcon MixerChevron; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock MixerTitleText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button MixerEyeBtn; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.FontIcon MixerEyeIcon; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button MixerResetBtn; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel MixerBody; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel MixerBandsPanel; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock MixerHueLabelText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock MixerHueValText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Slider MixerHueSlider; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock MixerSatLabelText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock MixerSatValText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Slider MixerSatSlider; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock MixerLumLabelText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock MixerLumValText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Slider MixerLumSlider; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Border GradingCard; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button GradingHeaderBtn; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.FontIcon GradingChevron; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock GradingTitleText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button GradingEyeBtn; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.FontIcon GradingEyeIcon; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button GradingResetBtn; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel GradingBody; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button GradingZoneShadowsBtn; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button GradingZoneMidtonesBtn; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button GradingZoneHighlightsBtn; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Shapes.Ellipse GradingWheelSwatch; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock GradingHueLabelText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock GradingHueValText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Slider GradingHueSlider; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock GradingSatLabelText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock GradingSatValText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Slider GradingSatSlider; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock GradingLumLabelText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock GradingLumValText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Slider GradingLumSlider; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock GradingBalanceLabelText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock GradingBalanceValText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Slider GradingBalanceSlider; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Border CalCard; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button CalHeaderBtn; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.FontIcon CalChevron; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock CalTitleText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button CalEyeBtn; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.FontIcon CalEyeIcon; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button CalResetBtn; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel CalBody; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock CalRedHueLabelText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock CalRedHueValText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Slider CalRedHueSlider; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock CalRedSatLabelText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock CalRedSatValText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Slider CalRedSatSlider; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock CalGreenHueLabelText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock CalGreenHueValText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Slider CalGreenHueSlider; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock CalGreenSatLabelText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock CalGreenSatValText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Slider CalGreenSatSlider; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock CalBlueHueLabelText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock CalBlueHueValText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Slider CalBlueHueSlider; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock CalBlueSatLabelText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock CalBlueSatValText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Slider CalBlueSatSlider; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Border LutCard; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button LutHeaderBtn; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.FontIcon LutChevron; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock LutTitleText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button LutEyeBtn; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.FontIcon LutEyeIcon; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button LutResetBtn; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel LutBody; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock LutQuickPickLabelText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel LutQuickChipsPanel; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock LutIntensityLabelText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock LutIntensityValText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Slider LutIntensitySlider; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Border EffectsCard; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button EffectsHeaderBtn; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.FontIcon EffectsChevron; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock EffectsTitleText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button EffectsEyeBtn; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.FontIcon EffectsEyeIcon; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Button EffectsResetBtn; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.StackPanel EffectsBody; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock DehazeLabelText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock DehazeValText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Slider DehazeSlider; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock VignetteLabelText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock VignetteValText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Slider VignetteSlider; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock GrainLabelText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock GrainValText; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private global::Microsoft.UI.Xaml.Controls.Slider GrainSlider; 
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        private bool _contentLoaded;

        /// <summary>
        /// InitializeComponent()
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;

            _contentLoaded = true;

            global::System.Uri resourceLocator = new global::System.Uri("ms-appx:///Controls/ProColorStudioControl.xaml");
            global::Microsoft.UI.Xaml.Application.LoadComponent(this, resourceLocator, global::Microsoft.UI.Xaml.Controls.Primitives.ComponentResourceLocation.Application);
        }

        /// <summary>
        /// Connect()
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void Connect(int connectionId, object target)
        {
            switch(connectionId)
            {
            case 2: // Controls\ProColorStudioControl.xaml line 6
                {
                    this.RootPanel = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                }
                break;
            case 3: // Controls\ProColorStudioControl.xaml line 9
                {
                    this.PresetHeaderText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 4: // Controls\ProColorStudioControl.xaml line 10
                {
                    this.PresetCombo = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                    ((global::Microsoft.UI.Xaml.Controls.ComboBox)this.PresetCombo).SelectionChanged += this.OnPresetSelectionChanged;
                }
                break;
            case 5: // Controls\ProColorStudioControl.xaml line 17
                {
                    this.NewPresetNameBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                }
                break;
            case 6: // Controls\ProColorStudioControl.xaml line 18
                {
                    this.SavePresetButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)this.SavePresetButton).Click += this.OnSavePresetClick;
                }
                break;
            case 7: // Controls\ProColorStudioControl.xaml line 19
                {
                    this.ManagePresetsButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)this.ManagePresetsButton).Click += this.OnManagePresetsClick;
                }
                break;
            case 8: // Controls\ProColorStudioControl.xaml line 24
                {
                    this.LightCard = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 9: // Controls\ProColorStudioControl.xaml line 34
                {
                    this.LightHeaderBtn = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)this.LightHeaderBtn).Click += this.OnSectionToggleClick;
                }
                break;
            case 10: // Controls\ProColorStudioControl.xaml line 38
                {
                    this.LightChevron = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                }
                break;
            case 11: // Controls\ProColorStudioControl.xaml line 39
                {
                    this.LightTitleText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 12: // Controls\ProColorStudioControl.xaml line 42
                {
                    this.LightEyeBtn = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)this.LightEyeBtn).Click += this.OnEyeClick;
                }
                break;
            case 13: // Controls\ProColorStudioControl.xaml line 43
                {
                    this.LightEyeIcon = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                }
                break;
            case 14: // Controls\ProColorStudioControl.xaml line 45
                {
                    this.LightResetBtn = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)this.LightResetBtn).Click += this.OnResetSectionClick;
                }
                break;
            case 15: // Controls\ProColorStudioControl.xaml line 49
                {
                    this.LightBody = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                }
                break;
            case 16: // Controls\ProColorStudioControl.xaml line 55
                {
                    this.ExposureLabelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 17: // Controls\ProColorStudioControl.xaml line 56
                {
                    this.ExposureValText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 18: // Controls\ProColorStudioControl.xaml line 58
                {
                    this.ExposureSlider = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Slider)this.ExposureSlider).ValueChanged += this.OnLightSliderChanged;
                }
                break;
            case 19: // Controls\ProColorStudioControl.xaml line 64
                {
                    this.ContrastLabelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 20: // Controls\ProColorStudioControl.xaml line 65
                {
                    this.ContrastValText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 21: // Controls\ProColorStudioControl.xaml line 67
                {
                    this.ContrastSlider = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Slider)this.ContrastSlider).ValueChanged += this.OnLightSliderChanged;
                }
                break;
            case 22: // Controls\ProColorStudioControl.xaml line 73
                {
                    this.HighlightsLabelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 23: // Controls\ProColorStudioControl.xaml line 74
                {
                    this.HighlightsValText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 24: // Controls\ProColorStudioControl.xaml line 76
                {
                    this.HighlightsSlider = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Slider)this.HighlightsSlider).ValueChanged += this.OnLightSliderChanged;
                }
                break;
            case 25: // Controls\ProColorStudioControl.xaml line 82
                {
                    this.ShadowsLabelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 26: // Controls\ProColorStudioControl.xaml line 83
                {
                    this.ShadowsValText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 27: // Controls\ProColorStudioControl.xaml line 85
                {
                    this.ShadowsSlider = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Slider)this.ShadowsSlider).ValueChanged += this.OnLightSliderChanged;
                }
                break;
            case 28: // Controls\ProColorStudioControl.xaml line 91
                {
                    this.WhitesLabelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 29: // Controls\ProColorStudioControl.xaml line 92
                {
                    this.WhitesValText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 30: // Controls\ProColorStudioControl.xaml line 94
                {
                    this.WhitesSlider = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Slider)this.WhitesSlider).ValueChanged += this.OnLightSliderChanged;
                }
                break;
            case 31: // Controls\ProColorStudioControl.xaml line 100
                {
                    this.BlacksLabelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 32: // Controls\ProColorStudioControl.xaml line 101
                {
                    this.BlacksValText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 33: // Controls\ProColorStudioControl.xaml line 103
                {
                    this.BlacksSlider = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Slider)this.BlacksSlider).ValueChanged += this.OnLightSliderChanged;
                }
                break;
            case 34: // Controls\ProColorStudioControl.xaml line 109
                {
                    this.ColorCard = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 35: // Controls\ProColorStudioControl.xaml line 119
                {
                    this.ColorHeaderBtn = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)this.ColorHeaderBtn).Click += this.OnSectionToggleClick;
                }
                break;
            case 36: // Controls\ProColorStudioControl.xaml line 123
                {
                    this.ColorChevron = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                }
                break;
            case 37: // Controls\ProColorStudioControl.xaml line 124
                {
                    this.ColorTitleText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 38: // Controls\ProColorStudioControl.xaml line 127
                {
                    this.ColorEyeBtn = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)this.ColorEyeBtn).Click += this.OnEyeClick;
                }
                break;
            case 39: // Controls\ProColorStudioControl.xaml line 128
                {
                    this.ColorEyeIcon = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                }
                break;
            case 40: // Controls\ProColorStudioControl.xaml line 130
                {
                    this.ColorResetBtn = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)this.ColorResetBtn).Click += this.OnResetSectionClick;
                }
                break;
            case 41: // Controls\ProColorStudioControl.xaml line 134
                {
                    this.ColorBody = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                }
                break;
            case 42: // Controls\ProColorStudioControl.xaml line 140
                {
                    this.TempLabelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 43: // Controls\ProColorStudioControl.xaml line 141
                {
                    this.TempValText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 44: // Controls\ProColorStudioControl.xaml line 143
                {
                    this.TempSlider = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Slider)this.TempSlider).ValueChanged += this.OnColorSliderChanged;
                }
                break;
            case 45: // Controls\ProColorStudioControl.xaml line 149
                {
                    this.TintLabelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 46: // Controls\ProColorStudioControl.xaml line 150
                {
                    this.TintValText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 47: // Controls\ProColorStudioControl.xaml line 152
                {
                    this.TintSlider = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Slider)this.TintSlider).ValueChanged += this.OnColorSliderChanged;
                }
                break;
            case 48: // Controls\ProColorStudioControl.xaml line 158
                {
                    this.VibranceLabelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 49: // Controls\ProColorStudioControl.xaml line 159
                {
                    this.VibranceValText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 50: // Controls\ProColorStudioControl.xaml line 161
                {
                    this.VibranceSlider = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Slider)this.VibranceSlider).ValueChanged += this.OnColorSliderChanged;
                }
                break;
            case 51: // Controls\ProColorStudioControl.xaml line 167
                {
                    this.SaturationLabelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 52: // Controls\ProColorStudioControl.xaml line 168
                {
                    this.SaturationValText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 53: // Controls\ProColorStudioControl.xaml line 170
                {
                    this.SaturationSlider = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Slider)this.SaturationSlider).ValueChanged += this.OnColorSliderChanged;
                }
                break;
            case 54: // Controls\ProColorStudioControl.xaml line 171
                {
                    this.ColorTempNoteText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 55: // Controls\ProColorStudioControl.xaml line 177
                {
                    this.CurvesCard = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 56: // Controls\ProColorStudioControl.xaml line 187
                {
                    this.CurvesHeaderBtn = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)this.CurvesHeaderBtn).Click += this.OnSectionToggleClick;
                }
                break;
            case 57: // Controls\ProColorStudioControl.xaml line 191
                {
                    this.CurvesChevron = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                }
                break;
            case 58: // Controls\ProColorStudioControl.xaml line 192
                {
                    this.CurvesTitleText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 59: // Controls\ProColorStudioControl.xaml line 195
                {
                    this.CurvesEyeBtn = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)this.CurvesEyeBtn).Click += this.OnEyeClick;
                }
                break;
            case 60: // Controls\ProColorStudioControl.xaml line 196
                {
                    this.CurvesEyeIcon = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                }
                break;
            case 61: // Controls\ProColorStudioControl.xaml line 198
                {
                    this.CurvesResetBtn = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)this.CurvesResetBtn).Click += this.OnResetSectionClick;
                }
                break;
            case 62: // Controls\ProColorStudioControl.xaml line 202
                {
                    this.CurvesBody = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                }
                break;
            case 63: // Controls\ProColorStudioControl.xaml line 204
                {
                    this.CurveModePointBtn = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)this.CurveModePointBtn).Click += this.OnCurveModeClick;
                }
                break;
            case 64: // Controls\ProColorStudioControl.xaml line 205
                {
                    this.CurveModeParamBtn = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)this.CurveModeParamBtn).Click += this.OnCurveModeClick;
                }
                break;
            case 65: // Controls\ProColorStudioControl.xaml line 207
                {
                    this.CurvePointPanel = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                }
                break;
            case 66: // Controls\ProColorStudioControl.xaml line 209
                {
                    this.CurveChanRgbBtn = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)this.CurveChanRgbBtn).Click += this.OnCurveChannelClick;
                }
                break;
            case 67: // Controls\ProColorStudioControl.xaml line 210
                {
                    this.CurveChanRedBtn = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)this.CurveChanRedBtn).Click += this.OnCurveChannelClick;
                }
                break;
            case 68: // Controls\ProColorStudioControl.xaml line 211
                {
                    this.CurveChanGreenBtn = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)this.CurveChanGreenBtn).Click += this.OnCurveChannelClick;
                }
                break;
            case 69: // Controls\ProColorStudioControl.xaml line 212
                {
                    this.CurveChanBlueBtn = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)this.CurveChanBlueBtn).Click += this.OnCurveChannelClick;
                }
                break;
            case 70: // Controls\ProColorStudioControl.xaml line 216
                {
                    this.CurveCanvas = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Canvas>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Canvas)this.CurveCanvas).PointerPressed += this.OnCurveCanvasPointerPressed;
                    ((global::Microsoft.UI.Xaml.Controls.Canvas)this.CurveCanvas).PointerMoved += this.OnCurveCanvasPointerMoved;
                    ((global::Microsoft.UI.Xaml.Controls.Canvas)this.CurveCanvas).PointerReleased += this.OnCurveCanvasPointerReleased;
                    ((global::Microsoft.UI.Xaml.Controls.Canvas)this.CurveCanvas).RightTapped += this.OnCurveCanvasRightTapped;
                }
                break;
            case 71: // Controls\ProColorStudioControl.xaml line 222
                {
                    this.CurveHintText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 72: // Controls\ProColorStudioControl.xaml line 223
                {
                    this.CurveResetChannelBtn = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)this.CurveResetChannelBtn).Click += this.OnResetCurveChannelClick;
                }
                break;
            case 73: // Controls\ProColorStudioControl.xaml line 225
                {
                    this.CurveParamPanel = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                }
                break;
            case 74: // Controls\ProColorStudioControl.xaml line 231
                {
                    this.ParamHighlightsLabelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 75: // Controls\ProColorStudioControl.xaml line 232
                {
                    this.ParamHighlightsValText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 76: // Controls\ProColorStudioControl.xaml line 234
                {
                    this.ParamHighlightsSlider = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Slider)this.ParamHighlightsSlider).ValueChanged += this.OnParamCurveSliderChanged;
                }
                break;
            case 77: // Controls\ProColorStudioControl.xaml line 240
                {
                    this.ParamLightsLabelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 78: // Controls\ProColorStudioControl.xaml line 241
                {
                    this.ParamLightsValText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 79: // Controls\ProColorStudioControl.xaml line 243
                {
                    this.ParamLightsSlider = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Slider)this.ParamLightsSlider).ValueChanged += this.OnParamCurveSliderChanged;
                }
                break;
            case 80: // Controls\ProColorStudioControl.xaml line 249
                {
                    this.ParamDarksLabelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 81: // Controls\ProColorStudioControl.xaml line 250
                {
                    this.ParamDarksValText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 82: // Controls\ProColorStudioControl.xaml line 252
                {
                    this.ParamDarksSlider = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Slider)this.ParamDarksSlider).ValueChanged += this.OnParamCurveSliderChanged;
                }
                break;
            case 83: // Controls\ProColorStudioControl.xaml line 258
                {
                    this.ParamShadowsLabelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 84: // Controls\ProColorStudioControl.xaml line 259
                {
                    this.ParamShadowsValText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 85: // Controls\ProColorStudioControl.xaml line 261
                {
                    this.ParamShadowsSlider = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Slider)this.ParamShadowsSlider).ValueChanged += this.OnParamCurveSliderChanged;
                }
                break;
            case 86: // Controls\ProColorStudioControl.xaml line 268
                {
                    this.MixerCard = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 87: // Controls\ProColorStudioControl.xaml line 278
                {
                    this.MixerHeaderBtn = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)this.MixerHeaderBtn).Click += this.OnSectionToggleClick;
                }
                break;
            case 88: // Controls\ProColorStudioControl.xaml line 282
                {
                    this.MixerChevron = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                }
                break;
            case 89: // Controls\ProColorStudioControl.xaml line 283
                {
                    this.MixerTitleText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 90: // Controls\ProColorStudioControl.xaml line 286
                {
                    this.MixerEyeBtn = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)this.MixerEyeBtn).Click += this.OnEyeClick;
                }
                break;
            case 91: // Controls\ProColorStudioControl.xaml line 287
                {
                    this.MixerEyeIcon = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                }
                break;
            case 92: // Controls\ProColorStudioControl.xaml line 289
                {
                    this.MixerResetBtn = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)this.MixerResetBtn).Click += this.OnResetSectionClick;
                }
                break;
            case 93: // Controls\ProColorStudioControl.xaml line 293
                {
                    this.MixerBody = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                }
                break;
            case 94: // Controls\ProColorStudioControl.xaml line 294
                {
                    this.MixerBandsPanel = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                }
                break;
            case 95: // Controls\ProColorStudioControl.xaml line 300
                {
                    this.MixerHueLabelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 96: // Controls\ProColorStudioControl.xaml line 301
                {
                    this.MixerHueValText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 97: // Controls\ProColorStudioControl.xaml line 303
                {
                    this.MixerHueSlider = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Slider)this.MixerHueSlider).ValueChanged += this.OnMixerSliderChanged;
                }
                break;
            case 98: // Controls\ProColorStudioControl.xaml line 309
                {
                    this.MixerSatLabelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 99: // Controls\ProColorStudioControl.xaml line 310
                {
                    this.MixerSatValText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 100: // Controls\ProColorStudioControl.xaml line 312
                {
                    this.MixerSatSlider = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Slider)this.MixerSatSlider).ValueChanged += this.OnMixerSliderChanged;
                }
                break;
            case 101: // Controls\ProColorStudioControl.xaml line 318
                {
                    this.MixerLumLabelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 102: // Controls\ProColorStudioControl.xaml line 319
                {
                    this.MixerLumValText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 103: // Controls\ProColorStudioControl.xaml line 321
                {
                    this.MixerLumSlider = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Slider)this.MixerLumSlider).ValueChanged += this.OnMixerSliderChanged;
                }
                break;
            case 104: // Controls\ProColorStudioControl.xaml line 327
                {
                    this.GradingCard = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 105: // Controls\ProColorStudioControl.xaml line 337
                {
                    this.GradingHeaderBtn = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)this.GradingHeaderBtn).Click += this.OnSectionToggleClick;
                }
                break;
            case 106: // Controls\ProColorStudioControl.xaml line 341
                {
                    this.GradingChevron = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                }
                break;
            case 107: // Controls\ProColorStudioControl.xaml line 342
                {
                    this.GradingTitleText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 108: // Controls\ProColorStudioControl.xaml line 345
                {
                    this.GradingEyeBtn = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)this.GradingEyeBtn).Click += this.OnEyeClick;
                }
                break;
            case 109: // Controls\ProColorStudioControl.xaml line 346
                {
                    this.GradingEyeIcon = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                }
                break;
            case 110: // Controls\ProColorStudioControl.xaml line 348
                {
                    this.GradingResetBtn = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)this.GradingResetBtn).Click += this.OnResetSectionClick;
                }
                break;
            case 111: // Controls\ProColorStudioControl.xaml line 352
                {
                    this.GradingBody = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                }
                break;
            case 112: // Controls\ProColorStudioControl.xaml line 354
                {
                    this.GradingZoneShadowsBtn = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)this.GradingZoneShadowsBtn).Click += this.OnGradingZoneClick;
                }
                break;
            case 113: // Controls\ProColorStudioControl.xaml line 355
                {
                    this.GradingZoneMidtonesBtn = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)this.GradingZoneMidtonesBtn).Click += this.OnGradingZoneClick;
                }
                break;
            case 114: // Controls\ProColorStudioControl.xaml line 356
                {
                    this.GradingZoneHighlightsBtn = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)this.GradingZoneHighlightsBtn).Click += this.OnGradingZoneClick;
                }
                break;
            case 115: // Controls\ProColorStudioControl.xaml line 364
                {
                    this.GradingWheelSwatch = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Shapes.Ellipse>(target);
                }
                break;
            case 116: // Controls\ProColorStudioControl.xaml line 365
                {
                    this.GradingHueLabelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 117: // Controls\ProColorStudioControl.xaml line 366
                {
                    this.GradingHueValText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 118: // Controls\ProColorStudioControl.xaml line 368
                {
                    this.GradingHueSlider = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Slider)this.GradingHueSlider).ValueChanged += this.OnGradingSliderChanged;
                }
                break;
            case 119: // Controls\ProColorStudioControl.xaml line 374
                {
                    this.GradingSatLabelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 120: // Controls\ProColorStudioControl.xaml line 375
                {
                    this.GradingSatValText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 121: // Controls\ProColorStudioControl.xaml line 377
                {
                    this.GradingSatSlider = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Slider)this.GradingSatSlider).ValueChanged += this.OnGradingSliderChanged;
                }
                break;
            case 122: // Controls\ProColorStudioControl.xaml line 383
                {
                    this.GradingLumLabelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 123: // Controls\ProColorStudioControl.xaml line 384
                {
                    this.GradingLumValText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 124: // Controls\ProColorStudioControl.xaml line 386
                {
                    this.GradingLumSlider = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Slider)this.GradingLumSlider).ValueChanged += this.OnGradingSliderChanged;
                }
                break;
            case 125: // Controls\ProColorStudioControl.xaml line 392
                {
                    this.GradingBalanceLabelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 126: // Controls\ProColorStudioControl.xaml line 393
                {
                    this.GradingBalanceValText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 127: // Controls\ProColorStudioControl.xaml line 395
                {
                    this.GradingBalanceSlider = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Slider)this.GradingBalanceSlider).ValueChanged += this.OnGradingSliderChanged;
                }
                break;
            case 128: // Controls\ProColorStudioControl.xaml line 401
                {
                    this.CalCard = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 129: // Controls\ProColorStudioControl.xaml line 411
                {
                    this.CalHeaderBtn = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)this.CalHeaderBtn).Click += this.OnSectionToggleClick;
                }
                break;
            case 130: // Controls\ProColorStudioControl.xaml line 415
                {
                    this.CalChevron = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                }
                break;
            case 131: // Controls\ProColorStudioControl.xaml line 416
                {
                    this.CalTitleText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 132: // Controls\ProColorStudioControl.xaml line 419
                {
                    this.CalEyeBtn = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)this.CalEyeBtn).Click += this.OnEyeClick;
                }
                break;
            case 133: // Controls\ProColorStudioControl.xaml line 420
                {
                    this.CalEyeIcon = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                }
                break;
            case 134: // Controls\ProColorStudioControl.xaml line 422
                {
                    this.CalResetBtn = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)this.CalResetBtn).Click += this.OnResetSectionClick;
                }
                break;
            case 135: // Controls\ProColorStudioControl.xaml line 426
                {
                    this.CalBody = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                }
                break;
            case 136: // Controls\ProColorStudioControl.xaml line 432
                {
                    this.CalRedHueLabelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 137: // Controls\ProColorStudioControl.xaml line 433
                {
                    this.CalRedHueValText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 138: // Controls\ProColorStudioControl.xaml line 435
                {
                    this.CalRedHueSlider = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Slider)this.CalRedHueSlider).ValueChanged += this.OnCalibrationSliderChanged;
                }
                break;
            case 139: // Controls\ProColorStudioControl.xaml line 441
                {
                    this.CalRedSatLabelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 140: // Controls\ProColorStudioControl.xaml line 442
                {
                    this.CalRedSatValText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 141: // Controls\ProColorStudioControl.xaml line 444
                {
                    this.CalRedSatSlider = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Slider)this.CalRedSatSlider).ValueChanged += this.OnCalibrationSliderChanged;
                }
                break;
            case 142: // Controls\ProColorStudioControl.xaml line 450
                {
                    this.CalGreenHueLabelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 143: // Controls\ProColorStudioControl.xaml line 451
                {
                    this.CalGreenHueValText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 144: // Controls\ProColorStudioControl.xaml line 453
                {
                    this.CalGreenHueSlider = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Slider)this.CalGreenHueSlider).ValueChanged += this.OnCalibrationSliderChanged;
                }
                break;
            case 145: // Controls\ProColorStudioControl.xaml line 459
                {
                    this.CalGreenSatLabelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 146: // Controls\ProColorStudioControl.xaml line 460
                {
                    this.CalGreenSatValText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 147: // Controls\ProColorStudioControl.xaml line 462
                {
                    this.CalGreenSatSlider = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Slider)this.CalGreenSatSlider).ValueChanged += this.OnCalibrationSliderChanged;
                }
                break;
            case 148: // Controls\ProColorStudioControl.xaml line 468
                {
                    this.CalBlueHueLabelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 149: // Controls\ProColorStudioControl.xaml line 469
                {
                    this.CalBlueHueValText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 150: // Controls\ProColorStudioControl.xaml line 471
                {
                    this.CalBlueHueSlider = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Slider)this.CalBlueHueSlider).ValueChanged += this.OnCalibrationSliderChanged;
                }
                break;
            case 151: // Controls\ProColorStudioControl.xaml line 477
                {
                    this.CalBlueSatLabelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 152: // Controls\ProColorStudioControl.xaml line 478
                {
                    this.CalBlueSatValText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 153: // Controls\ProColorStudioControl.xaml line 480
                {
                    this.CalBlueSatSlider = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Slider)this.CalBlueSatSlider).ValueChanged += this.OnCalibrationSliderChanged;
                }
                break;
            case 154: // Controls\ProColorStudioControl.xaml line 486
                {
                    this.LutCard = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 155: // Controls\ProColorStudioControl.xaml line 496
                {
                    this.LutHeaderBtn = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)this.LutHeaderBtn).Click += this.OnSectionToggleClick;
                }
                break;
            case 156: // Controls\ProColorStudioControl.xaml line 500
                {
                    this.LutChevron = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                }
                break;
            case 157: // Controls\ProColorStudioControl.xaml line 501
                {
                    this.LutTitleText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 158: // Controls\ProColorStudioControl.xaml line 504
                {
                    this.LutEyeBtn = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)this.LutEyeBtn).Click += this.OnEyeClick;
                }
                break;
            case 159: // Controls\ProColorStudioControl.xaml line 505
                {
                    this.LutEyeIcon = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                }
                break;
            case 160: // Controls\ProColorStudioControl.xaml line 507
                {
                    this.LutResetBtn = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)this.LutResetBtn).Click += this.OnResetSectionClick;
                }
                break;
            case 161: // Controls\ProColorStudioControl.xaml line 511
                {
                    this.LutBody = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                }
                break;
            case 162: // Controls\ProColorStudioControl.xaml line 512
                {
                    this.LutQuickPickLabelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 163: // Controls\ProColorStudioControl.xaml line 513
                {
                    this.LutQuickChipsPanel = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                }
                break;
            case 164: // Controls\ProColorStudioControl.xaml line 519
                {
                    this.LutIntensityLabelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 165: // Controls\ProColorStudioControl.xaml line 520
                {
                    this.LutIntensityValText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 166: // Controls\ProColorStudioControl.xaml line 522
                {
                    this.LutIntensitySlider = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Slider)this.LutIntensitySlider).ValueChanged += this.OnLutIntensityChanged;
                }
                break;
            case 167: // Controls\ProColorStudioControl.xaml line 528
                {
                    this.EffectsCard = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
                }
                break;
            case 168: // Controls\ProColorStudioControl.xaml line 538
                {
                    this.EffectsHeaderBtn = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)this.EffectsHeaderBtn).Click += this.OnSectionToggleClick;
                }
                break;
            case 169: // Controls\ProColorStudioControl.xaml line 542
                {
                    this.EffectsChevron = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                }
                break;
            case 170: // Controls\ProColorStudioControl.xaml line 543
                {
                    this.EffectsTitleText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 171: // Controls\ProColorStudioControl.xaml line 546
                {
                    this.EffectsEyeBtn = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)this.EffectsEyeBtn).Click += this.OnEyeClick;
                }
                break;
            case 172: // Controls\ProColorStudioControl.xaml line 547
                {
                    this.EffectsEyeIcon = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
                }
                break;
            case 173: // Controls\ProColorStudioControl.xaml line 549
                {
                    this.EffectsResetBtn = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Button)this.EffectsResetBtn).Click += this.OnResetSectionClick;
                }
                break;
            case 174: // Controls\ProColorStudioControl.xaml line 553
                {
                    this.EffectsBody = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
                }
                break;
            case 175: // Controls\ProColorStudioControl.xaml line 559
                {
                    this.DehazeLabelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 176: // Controls\ProColorStudioControl.xaml line 560
                {
                    this.DehazeValText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 177: // Controls\ProColorStudioControl.xaml line 562
                {
                    this.DehazeSlider = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Slider)this.DehazeSlider).ValueChanged += this.OnEffectsSliderChanged;
                }
                break;
            case 178: // Controls\ProColorStudioControl.xaml line 568
                {
                    this.VignetteLabelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 179: // Controls\ProColorStudioControl.xaml line 569
                {
                    this.VignetteValText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 180: // Controls\ProColorStudioControl.xaml line 571
                {
                    this.VignetteSlider = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Slider)this.VignetteSlider).ValueChanged += this.OnEffectsSliderChanged;
                }
                break;
            case 181: // Controls\ProColorStudioControl.xaml line 577
                {
                    this.GrainLabelText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 182: // Controls\ProColorStudioControl.xaml line 578
                {
                    this.GrainValText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
                }
                break;
            case 183: // Controls\ProColorStudioControl.xaml line 580
                {
                    this.GrainSlider = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Slider>(target);
                    ((global::Microsoft.UI.Xaml.Controls.Slider)this.GrainSlider).ValueChanged += this.OnEffectsSliderChanged;
                }
                break;
            default:
                break;
            }
            this._contentLoaded = true;
        }

        /// <summary>
        /// GetBindingConnector(int connectionId, object target)
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2608")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
        {
            global::Microsoft.UI.Xaml.Markup.IComponentConnector returnValue = null;
            return returnValue;
        }
    }
}

#pragma warning restore 1591
