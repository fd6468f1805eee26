/*
 * Keeps a SelectorBar and a TabView showing the same segment, given pairs of a bar item and its
 * tab. A selection change on either side is mirrored to the other, and each change, including a
 * tab's visibility, enabled state or header, calls UpdateRolePresentation.
 */
using System.Text.Json;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using SelvoNor.Helpers;
using SelvoNor.CoreLogic;
using SelvoNor.Services;

namespace SelvoNor.Views
{
    public sealed partial class AndroidPhoneSourceDialog : ContentDialog
    {

        private void BindSegments(SelectorBar bar, TabView tabs, TextBlock? focusedTitle, params (SelectorBarItem Nav, TabViewItem Tab)[] pairs)
        {
            foreach (var pair in pairs)
            {
                pair.Tab.RegisterPropertyChangedCallback(UIElement.VisibilityProperty, (_, _) => UpdateRolePresentation());
                pair.Tab.RegisterPropertyChangedCallback(Control.IsEnabledProperty, (_, _) => UpdateRolePresentation());
                pair.Tab.RegisterPropertyChangedCallback(TabViewItem.HeaderProperty, (_, _) => UpdateRolePresentation());
            }
            tabs.SelectionChanged += (_, _) =>
            {
                var selected = tabs.SelectedItem as TabViewItem;
                // Marks only the bar item paired with the selected tab; if no pair holds the
                // selected tab, every bar item is cleared.
                foreach (var pair in pairs) pair.Nav.IsSelected = ReferenceEquals(pair.Tab, selected);
                UpdateRolePresentation();
            };
            bar.SelectionChanged += (_, _) =>
            {
                var selected = bar.SelectedItem;
                // A bar item with no paired tab leaves the tab selection as it was.
                foreach (var pair in pairs) tabs.SelectedItem = ReferenceEquals(pair.Nav, selected) ? pair.Tab : tabs.SelectedItem;
                UpdateRolePresentation();
            };
            UpdateRolePresentation();
        }
    }
}
