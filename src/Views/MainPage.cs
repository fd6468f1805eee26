/*
 * Creates data bindings in code whose source is the page itself, and adapts a tier-badge
 * visibility function into a binding converter. BindOneWay and BindOneTime both pass through to
 * Bind with a fixed mode.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Shapes;

namespace SelvoNor.Views;

public sealed partial class MainPage : Page
{

    private void BindOneWay(DependencyObject target, DependencyProperty property, string path, IValueConverter converter = null)
    {
        Bind(target, property, path, BindingMode.OneWay, converter);
    }

    private void BindOneTime(DependencyObject target, DependencyProperty property, string path)
    {
        Bind(target, property, path, BindingMode.OneTime, null);
    }

    private void Bind(DependencyObject target, DependencyProperty property, string path, BindingMode mode, IValueConverter converter)
    {
        // Source is set to this page, so the path resolves against the page's own properties and
        // not its DataContext.
        BindingOperations.SetBinding(target, property, new Binding
        {
            Source = this,
            Path = new PropertyPath(path),
            Mode = mode,
            Converter = converter
        });
    }

    private sealed class TierBadgeVisibilityConverter : IValueConverter
    {
        private readonly Func<string, object> _tierBadgeVisibility;

        public TierBadgeVisibilityConverter(Func<string, object> tierBadgeVisibility)
        {
            _tierBadgeVisibility = tierBadgeVisibility;
        }

        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // The as cast turns any non-string value into null instead of throwing, so the
            // function must accept null.
            return _tierBadgeVisibility(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            // UnsetValue means no value is written back, which keeps the conversion one-way.
            return DependencyProperty.UnsetValue;
        }
    }
}
