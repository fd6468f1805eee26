using System.Reflection;
using System.Runtime.CompilerServices;
using SelvoNor.CoreLogic;
using SelvoNor.Entitlement;
using SelvoNor.Helpers;
using SelvoNor.Lut;
using SelvoNor.Services;
using SelvoNor.ViewModels;

namespace ElreRio.Tests.Color;

// The LUT workshop's neutral and apply buttons (MainViewModel.SelectNeutralLut, ApplyLutDraftAsync)
// with the preview stopped: neutral is staged as a draft that cancel can still undo, and apply
// waits for the preview. The view model is made without its WinUI-bound constructor and given the
// parts these commands use.
public sealed class LutDraftTests
{
    private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

    private static void Set(MainViewModel vm, string field, object? value) =>
        typeof(MainViewModel).GetField(field, Private)!.SetValue(vm, value);

    private static T Get<T>(MainViewModel vm, string field) =>
        (T)typeof(MainViewModel).GetField(field, Private)!.GetValue(vm)!;

    private static MainViewModel NewViewModel(CanonicalLutPayload committed)
    {
        var vm = (MainViewModel)RuntimeHelpers.GetUninitializedObject(typeof(MainViewModel));
        Set(vm, "_captureService", RuntimeHelpers.GetUninitializedObject(typeof(CaptureService)));
        Set(vm, "_accessTokenProvider", new SessionAccessTokenProvider());
        Set(vm, "_entitlementStore", new EntitlementStore(
            CommercialEntitlementConfiguration.FromAssembly(typeof(MainViewModel).Assembly)));
        Set(vm, "_lutStrengthUpdateTask", Task.CompletedTask);
        Set(vm, "_lutOutputTransitionGate", new LutOutputTransitionGate());
        typeof(MainViewModel).GetProperty(nameof(MainViewModel.AccountEndpoint))!
            .SetValue(vm, new AccountEndpointResolver().Resolve(AccountRegion.Global));
        Set(vm, "_lutCommitted", committed);
        Set(vm, "_lutCommittedStrength", 0.6f);
        Set(vm, "_lutDraft", committed);
        Set(vm, "_lutStrength", 0.6f);
        Set(vm, "_isLutEnabled", true);
        return vm;
    }

    [Fact]
    public async Task Neutral_IsStagedAsADraft_AndApplyWaitsForThePreview()
    {
        var committed = new CanonicalLutPayload(new byte[36], "Warm", 16, 36);
        var vm = NewViewModel(committed);

        await vm.SelectNeutralLutCommand.ExecuteAsync(null);

        Assert.False(vm.HasLutDraft);
        Assert.False(vm.IsLutEnabled);
        Assert.True(vm.IsLutDraftDirty);
        Assert.True(vm.CanCancelLutDraft);
        Assert.False(vm.CanApplyLutDraft); // applying needs the running preview

        await vm.ApplyLutDraftCommand.ExecuteAsync(null);
        Assert.Null(Get<CanonicalLutPayload?>(vm, "_lutDraft"));
        Assert.Same(committed, Get<CanonicalLutPayload>(vm, "_lutCommitted"));

        Assert.Equal(0, Get<int>(vm, "_lutOperationInFlight"));
    }

    // A built-in look chip (VideoEnhancementControls, the workshop) calls SelectBuiltinLutAsync:
    // the look's bundled file at <app>/LUTPreviews/ is read and, with the preview stopped, staged
    // as the draft and put first in the recent looks.
    [Fact]
    public async Task BuiltinLook_IsReadFromItsShippedFile_StagedAndRecorded()
    {
        var before = AppSettings.Instance.Get(LutQuickPickPolicy.RecentSettingKey, "");
        try
        {
            var vm = NewViewModel(new CanonicalLutPayload(new byte[36], "Warm", 16, 36));
            var look = LutContractGenerated.BuiltinLooks.First(item => item.AccessTier == "free");

            await vm.SelectBuiltinLutAsync(look.Id);

            var draft = Get<CanonicalLutPayload>(vm, "_lutDraft");
            Assert.Equal(16, draft.Dimension);
            StudioPreset.ValidateCanonical(draft.Bytes);
            Assert.Equal(look.Id, Get<string>(vm, "_lutSelectedBuiltinId"));
            Assert.Equal(look.Id, vm.RecentLutIds[0]);
            Assert.Equal(L10n.L("lut/status_start_preview"), vm.LutStatus);
        }
        finally
        {
            AppSettings.Instance.Set(LutQuickPickPolicy.RecentSettingKey, before ?? "");
        }
    }
}
