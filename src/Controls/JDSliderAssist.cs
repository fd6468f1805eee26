/*
 * Adds shared helpers to a WinUI Slider: while the pointer is held, changes snap to the unit step
 * unless Shift is down, a ↺ link shows only when the value is off its default, and clicking the
 * value display opens a flyout for typed input. A static factory builds the instance, moves the
 * value display into a cluster of the ↺ link and an edit button, then calls Refresh. Value changes
 * reach Refresh through OnValueChanged, and a reset also calls it directly. The value rules come
 * from PercentSliderPolicy.
 */
using System;
using SelvoNor.CoreLogic;
using SelvoNor.Helpers;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;

namespace SelvoNor.Controls;

/// <summary>
/// スライダーに共通の補助を付ける。ドラッグ中は刻みにスナップし（Shift で解除）、
/// 規定値から外れているときだけ ↺ を出し、値の表示をクリックすると数値を直接入力できる。
/// <para>
/// UI ではない理屈は全部 <see cref="PercentSliderPolicy"/> に出し、ここではそれを呼ぶだけにする。
/// </para>
/// </summary>
public sealed class JDSliderAssist
{
    readonly Slider _slider;
    readonly Func<double> _default;
    readonly double _unit;
    readonly double _displayScale;
    readonly double? _anchor;
    readonly Func<double, string> _format;
    readonly HyperlinkButton _reset;
    readonly Button _valueButton;
    readonly TextBlock _valueText;
    /// <summary>
    /// Set by the pointer handlers below; snapping applies only while this is true, so keyboard and
    /// programmatic changes are never snapped.
    /// </summary>
    bool _pointerDown;
    /// <summary>
    /// Re-entrancy guard: true only while OnValueChanged writes a snapped value back into the
    /// slider.
    /// </summary>
    bool _snapping;

    JDSliderAssist(Slider slider, TextBlock valueText, bool ownsValueText,
        Func<double> defaultValue, double unitPerPercent, double displayScale, double? anchor,
        Func<double, string>? format)
    {
        _slider = slider;
        _default = defaultValue;
        _unit = unitPerPercent;
        _displayScale = displayScale;
        _anchor = anchor;
        _valueText = valueText;
        // The default text scales, rounds to a whole number and uses invariant culture, so 0.37
        // with displayScale 100 shows "37%"; the "%" is added only when unitPerPercent > 0.
        _format = format ?? (v => Math.Round(v * displayScale).ToString(System.Globalization.CultureInfo.InvariantCulture) + (unitPerPercent > 0 ? "%" : ""));
        OwnsValueText = ownsValueText;
        // When unitPerPercent ≤ 0 the slider keeps its own step settings, and Refresh then uses
        // StepFrequency as its tolerance.
        if (unitPerPercent > 0)
        {
            // 矢印キーも 1 刻み。PgUp/PgDn は 5 刻み。
            slider.StepFrequency = unitPerPercent;
            slider.SmallChange = unitPerPercent;
            slider.LargeChange = unitPerPercent * 5;
        }
        // Passing true registers for events the Slider has already marked handled, so presses on
        // the thumb are still seen.
        slider.AddHandler(UIElement.PointerPressedEvent, new PointerEventHandler((_, _) => _pointerDown = true), true);
        slider.AddHandler(UIElement.PointerReleasedEvent, new PointerEventHandler((_, _) => _pointerDown = false), true);
        // Losing capture also ends the press, so snapping does not stay on after a drag that ends
        // elsewhere.
        slider.AddHandler(UIElement.PointerCaptureLostEvent, new PointerEventHandler((_, _) => _pointerDown = false), true);
        slider.AddHandler(UIElement.DoubleTappedEvent, new DoubleTappedEventHandler((_, _) => ResetToDefault()), true);
        slider.ValueChanged += OnValueChanged;

        _reset = new HyperlinkButton
        {
            Content = "↺",
            Padding = new Thickness(4, 0, 4, 0),
            MinHeight = 0,
            MinWidth = 0,
            VerticalAlignment = VerticalAlignment.Center,
            Visibility = Visibility.Collapsed,
        };
        _reset.Click += (_, _) => ResetToDefault();
        _valueButton = JDStyles.WithStyle(new Button { VerticalAlignment = VerticalAlignment.Center }, "JDSliderValueButtonStyle");
        _valueButton.Click += (_, _) => ShowInput();
        ApplyLabels();
        // Re-reads the tooltip and automation names whenever the language changes.
        L10n.LanguageChanged += ApplyLabels;
    }

    /// <summary>値表示の TextBlock をこのクラスが作って書き換えるかどうか。</summary>
    bool OwnsValueText { get; }

    /// <summary>独立した値表示を持つスライダー。値表示を ↺ と入力ボタンの組で置き換える。</summary>
    public static JDSliderAssist AttachPercent(Slider slider, TextBlock valueText,
        Func<double> defaultValue, double unitPerPercent, double displayScale,
        double? anchor = null, Func<double, string>? format = null, DependencyObject? root = null)
    {
        var assist = new JDSliderAssist(slider, valueText, false, defaultValue, unitPerPercent, displayScale, anchor, format);
        assist.WrapValueText(root);
        assist.Refresh();
        return assist;
    }

    /// <summary>
    /// 値表示を持たないスライダー。項目名と、新しく作った値表示を一つの Grid に重ね、
    /// 値は右寄せで表示する。
    /// </summary>
    public static JDSliderAssist AttachWithLabel(Slider slider, TextBlock label,
        Func<double> defaultValue, double unitPerPercent, double displayScale,
        double? anchor = null, Func<double, string>? format = null, DependencyObject? root = null)
    {
        var valueText = JDStyles.WithStyle(new TextBlock { HorizontalAlignment = HorizontalAlignment.Right }, "JDFieldLabelTextStyle");
        var assist = new JDSliderAssist(slider, valueText, true, defaultValue, unitPerPercent, displayScale, anchor, format);
        // If the label has no panel parent, the new value text is never placed, though Refresh
        // still keeps its text current.
        if (SidebarReparent.ParentPanelOf(label, root) is Panel host)
        {
            // The slot index is read before removal so the new Grid takes the label's exact
            // position.
            int at = host.Children.IndexOf(label);
            host.Children.RemoveAt(at);
            var grid = new Grid();
            grid.Children.Add(label);
            grid.Children.Add(assist.BuildValueCluster());
            host.Children.Insert(at, grid);
        }
        assist.Refresh();
        return assist;
    }

    /// <summary>
    /// 値表示の TextBlock を親パネルから外し、同じ位置（Grid の行・列も引き継ぐ）に
    /// ↺ と入力ボタンの組を差し込む。
    /// </summary>
    void WrapValueText(DependencyObject? root)
    {
        if (SidebarReparent.ParentPanelOf(_valueText, root) is not Panel host)
        {
            Logger.Log("SidebarIa", "slider value text has no panel parent; ↺ not attached");
            return;
        }
        // Index, column and row are read before removal so the cluster lands in the same cell.
        int at = host.Children.IndexOf(_valueText);
        int col = Grid.GetColumn(_valueText);
        int row = Grid.GetRow(_valueText);
        host.Children.RemoveAt(at);
        FrameworkElement cluster = BuildValueCluster();
        Grid.SetColumn(cluster, col);
        Grid.SetRow(cluster, row);
        host.Children.Insert(at, cluster);
    }

    /// <summary>
    /// The value TextBlock becomes the button's content, so clicking the shown value opens input;
    /// the ↺ link and button are single instances.
    /// </summary>
    FrameworkElement BuildValueCluster()
    {
        _valueText.HorizontalAlignment = HorizontalAlignment.Right;
        _valueButton.Content = _valueText;
        return new StackPanel { Orientation = Orientation.Horizontal, Spacing = 2,
            HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Center,
            Children = { _reset, _valueButton } };
    }

    void ApplyLabels()
    {
        string resetText = L10n.L("win/sidebar/slider/reset");
        AutomationProperties.SetName(_reset, resetText);
        ToolTipService.SetToolTip(_reset, resetText);
        string editText = L10n.L("sidebar/ia/slider/edit");
        AutomationProperties.SetName(_valueButton, editText);
        ToolTipService.SetToolTip(_valueButton, editText);
    }

    public void Refresh()
    {
        // The step passed here sets how far the value may drift before counting as off default.
        bool off = PercentSliderPolicy.IsOffDefault(_slider.Value, _default(), _unit > 0 ? _unit : _slider.StepFrequency);
        // Stays hidden on a disabled slider, matching ResetToDefault and ShowInput, which do
        // nothing then.
        _reset.Visibility = off && _slider.IsEnabled ? Visibility.Visible : Visibility.Collapsed;
        if (OwnsValueText)
        {
            _valueText.Text = _format(_slider.Value);
        }
    }

    /// <summary>このインスタンスが指定のスライダーに付いているかどうか。</summary>
    internal bool IsFor(Slider slider) => ReferenceEquals(slider, _slider);

    /// <summary>
    /// Tests the Down flag bit of the key state rather than comparing the whole value.
    /// </summary>
    static bool ShiftDown()
        => (InputKeyboardSource.GetKeyStateForCurrentThread(Windows.System.VirtualKey.Shift)
            & Windows.UI.Core.CoreVirtualKeyStates.Down) == Windows.UI.Core.CoreVirtualKeyStates.Down;

    void OnValueChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        // Writing the snapped value below raises ValueChanged again; this returns early, and the
        // outer call runs Refresh once.
        if (_snapping)
        {
            return;
        }
        // Shift held during a drag gives free, unsnapped movement.
        if (_pointerDown && _unit > 0 && !ShiftDown())
        {
            double snapped = PercentSliderPolicy.Snap(e.NewValue, _slider.Minimum, _slider.Maximum, _unit,
                fine: false, anchor: _anchor);
            // The 1e-9 tolerance skips the write when the value is already on the grid, avoiding a
            // redundant ValueChanged.
            if (Math.Abs(snapped - e.NewValue) > 1e-9)
            {
                _snapping = true;
                try { _slider.Value = snapped; }
                finally { _snapping = false; }
            }
        }
        Refresh();
    }

    void ResetToDefault()
    {
        if (!_slider.IsEnabled)
        {
            return;
        }
        // The default is clamped so it cannot push the slider outside its range.
        _slider.Value = Math.Clamp(_default(), _slider.Minimum, _slider.Maximum);
        Refresh();
    }

    void ShowInput()
    {
        if (!_slider.IsEnabled)
        {
            return;
        }
        // The prefilled text is in display units: whole numbers when unit > 0, otherwise two
        // decimals, so 0.42 with displayScale 100 reads "42".
        var box = JDStyles.WithStyle(new TextBox
        {
            Text = Math.Round(_slider.Value * _displayScale, _unit > 0 ? 0 : 2).ToString(System.Globalization.CultureInfo.InvariantCulture),
            MinWidth = 96,
        }, "JDTextBoxStyle");
        AutomationProperties.SetName(box, L10n.L("sidebar/ia/slider/edit"));
        var flyout = new Flyout { Content = box, Placement = FlyoutPlacementMode.Bottom };
        // Enter commits and Escape closes; both mark the key handled so the flyout's host does not
        // also act on it.
        box.KeyDown += (_, e) =>
        {
            if (e.Key == Windows.System.VirtualKey.Enter) { Commit(); e.Handled = true; }
            else if (e.Key == Windows.System.VirtualKey.Escape) { flyout.Hide(); e.Handled = true; }
        };
        // TryParseInput converts display units back to slider units within the range; invalid text
        // leaves the value unchanged but still closes the flyout.
        void Commit()
        {
            if (PercentSliderPolicy.TryParseInput(box.Text, _displayScale, _slider.Minimum, _slider.Maximum, out double value))
            {
                _slider.Value = value;
            }
            flyout.Hide();
        }
        // Focus and select-all run on Opened, so typing immediately replaces the prefilled number.
        flyout.Opened += (_, _) => { box.Focus(FocusState.Programmatic); box.SelectAll(); };
        flyout.ShowAt(_valueButton);
    }
}
