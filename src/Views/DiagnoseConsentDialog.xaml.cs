/*
 * Shows a consent dialog whose text all comes from localization keys. The constructor loads the
 * XAML, attaches the dialog to the caller's XamlRoot, then fills the title, the buttons, four
 * titled sections and a privacy link.
 */
using SelvoNor.Helpers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;

namespace SelvoNor.Views;

/// <summary>
/// 明确同意对话框。
/// 发送诊断信息前，说清"会收什么 / 不收什么 / 怎么用 / 留多久"。
/// </summary>
public sealed partial class DiagnoseConsentDialog : ContentDialog
{
    public DiagnoseConsentDialog(XamlRoot xamlRoot)
    {
        // Must run first, because it creates the named section text blocks and the link that the
        // lines below write into.
        InitializeComponent();
        // A WinUI ContentDialog cannot be shown until it has a XamlRoot, so the caller's root is
        // attached here.
        XamlRoot = xamlRoot;

        Title = L10n.L("diagnose/consent/title");
        PrimaryButtonText = L10n.L("diagnose/consent/agree_send");
        CloseButtonText = L10n.L("diagnose/dialog/cancel");

        SectionCollectTitle.Text = L10n.L("diagnose/consent/section_collect");
        SectionCollectBody.Text = L10n.L("diagnose/consent/body_collect");

        SectionNotCollectTitle.Text = L10n.L("diagnose/consent/section_not_collect");
        SectionNotCollectBody.Text = L10n.L("diagnose/consent/body_not_collect");

        SectionUseTitle.Text = L10n.L("diagnose/consent/section_use");
        SectionUseBody.Text = L10n.L("diagnose/consent/body_use");

        SectionRetentionTitle.Text = L10n.L("diagnose/consent/section_retention");
        SectionRetentionBody.Text = L10n.L("diagnose/consent/body_retention");

        ViewPolicyLink.Content = L10n.L("diagnose/consent/view_policy");
        // new Uri throws if the localized privacy address is not a valid absolute URI.
        ViewPolicyLink.NavigateUri = new Uri(LocalizedUrls.Privacy);
    }
}
