using System.Collections.Generic;
using System.Linq;

namespace SelvoNor.CoreLogic;

/// <summary>단일 모듈의 표시 상태. 값은 switch와 실행 결과에서 파생된다.</summary>
public sealed record EnhancementModuleState(string Id, bool Requested, EnhancementModuleDisplayState State, string Reason, string? Note = null);

/// <summary>
/// 토글/전역화 결과. Switches는 계약의 전 모듈에 대한 정규 맵이다.
/// Rejected는 거부된 요청의 사유(switch 불변): tier_required이면 확인 UI.
/// </summary>
public sealed record EnhancementSwitchChange(IReadOnlyDictionary<string, bool> Switches, bool GlobalEnabled, string Rejected);

/// <summary>
/// 향상 모듈 패널의 상태기계: 파생 상태(display)·토글(onToggle)·전역화(onSetGlobal).
/// 값은 향상 체인의 레지스트리 키와 같은 axis.feature 전체 문자열이다.
/// </summary>
public static class EnhancementPanelModules
{
    /// <summary>자격(Tier) 미충족 사유.</summary>
    public const string TierRequired = "tier_required";

    public const string GlobalOff = "global_off";

    /// <summary>reasonPriority 순서대로 첫 매칭(spec "우선순위대로").</summary>
    private static string? FirstByPriority(ICollection<string> reasons, EnhancementPanelContract contract) =>
        contract.ReasonPriority.FirstOrDefault(reasons.Contains);

    /// <summary>
    /// 이 모듈을 실제로 잠근 차단 사유 하나(없으면 null). 존재 보장 없는
    /// blocked 맵도 누락 = 해제로 안전 처리(항목별 선언, 추측 없음).
    /// </summary>
    private static string? BlockingReason(string module, EnhancementPanelContext context, EnhancementPanelContract contract)
    {
        // Both candidate reasons are gathered, and the contract's ReasonPriority decides which one
        // wins. A reason absent from ReasonPriority is never returned, so an unlisted reason does
        // not block.
        var reasons = new List<string>(2);
        if (!context.Entitled)
        {
            reasons.Add(TierRequired);
        }
        // A blocked value outside contract.BlockingReasons is ignored, just like a missing entry,
        // so unknown tokens never reach the display.
        if (context.Blocked is not null
            && context.Blocked.TryGetValue(module, out var b)
            && contract.BlockingReasons.Contains(b, System.StringComparer.Ordinal))
        {
            reasons.Add(b);
        }
        return FirstByPriority(reasons, contract);
    }

    /// <summary>
    /// 계약의 정적 모듈 목록 순서의 정규 스위치 맵. 계약에 없는 항목은
    /// early-return 토글과 맞추어 버린다.
    /// </summary>
    private static Dictionary<string, bool> Normalized(IReadOnlyDictionary<string, bool> switches, EnhancementPanelContract contract)
    {
        var map = new Dictionary<string, bool>(contract.ModuleOrder.Count, System.StringComparer.Ordinal);
        foreach (var m in contract.ModuleOrder)
        {
            // A missing entry counts as off. Keys outside ModuleOrder are dropped, so every result
            // map has exactly the contract's modules.
            map[m] = switches.TryGetValue(m, out var v) && v;
        }
        return map;
    }

    /// <summary>
    /// 파생 표시(순수 displayedState). 차단이 먼저이고, 꺼진 모듈은 off,
    /// 켜진 모듈은 global==false이면 standby/global_off. 경계에서 알 수 없는
    /// 사유 토큰은 절대 새지 않는다: Off는 note 없음, 차단은 우선순위 집합의 첫 항목.
    /// </summary>
    public static IReadOnlyList<EnhancementModuleState> Resolve(
        IReadOnlyDictionary<string, bool> switches,
        EnhancementPanelContext context,
        EnhancementPanelContract? contract = null)
    {
        contract ??= EnhancementPanelContract.Default;
        var outStates = new List<EnhancementModuleState>(contract.ModuleOrder.Count);
        foreach (var module in contract.ModuleOrder)
        {
            var requested = switches.TryGetValue(module, out var v) && v;
            // Blocking is checked before the switch, so a locked module shows Blocked even when
            // its switch is off, and Requested still reports the raw switch.
            if (BlockingReason(module, context, contract) is { } reason)
            {
                outStates.Add(new EnhancementModuleState(module, requested, EnhancementModuleDisplayState.Blocked, reason, null));
                continue;
            }
            if (!requested)
            {
                outStates.Add(new EnhancementModuleState(module, false, EnhancementModuleDisplayState.Off, null, null));
                continue;
            }
            var standbyReasons = new List<string>(2);
            // global_off competes with the module's own standby reason through ReasonPriority, so
            // either may be shown first.
            if (!context.GlobalEnabled)
            {
                standbyReasons.Add(GlobalOff);
            }
            if (context.Standby is not null
                && context.Standby.TryGetValue(module, out var s)
                && contract.StandbyReasons.Contains(s, System.StringComparer.Ordinal))
            {
                standbyReasons.Add(s);
            }
            if (FirstByPriority(standbyReasons, contract) is { } standbyFirst)
            {
                outStates.Add(new EnhancementModuleState(module, true, EnhancementModuleDisplayState.Standby, standbyFirst, null));
            }
            else
            {
                // Only a note listed in contract.ActiveNotes is passed through; an unlisted or
                // missing note leaves Note null.
                string? active = null;
                if (context.Notes is not null && context.Notes.TryGetValue(module, out var raw)
                    && contract.ActiveNotes.Contains(raw, System.StringComparer.Ordinal))
                {
                    active = raw;
                }
                outStates.Add(new EnhancementModuleState(module, true, EnhancementModuleDisplayState.Active, null, active));
            }
        }
        return outStates;
    }

    /// <summary>
    /// 스위치 하나의 원하는 값. 항목(계약 목록)에 없는 모듈 = 경계에서 버림.
    /// 적용치는 계약 목록 순서의 정규 맵: 끄기는 global 불변, 잠긴 모듈 켜기는
    /// 사유와 함께 거부, 켜기는 global도 켠다.
    /// </summary>
    public static EnhancementSwitchChange? Toggle(
        string module,
        bool wantOn,
        IReadOnlyDictionary<string, bool> switches,
        EnhancementPanelContext context,
        EnhancementPanelContract? contract = null)
    {
        contract ??= EnhancementPanelContract.Default;
        // A module not in the contract produces null instead of a change, so the caller applies
        // nothing.
        if (!contract.ModuleOrder.Contains(module, System.StringComparer.Ordinal))
        {
            return null;
        }
        var map = Normalized(switches, contract);
        // Turning a module off is never rejected and leaves global unchanged, even when the module
        // is locked.
        if (!wantOn)
        {
            map[module] = false;
            return new EnhancementSwitchChange(map, context.GlobalEnabled, null);
        }
        if (BlockingReason(module, context, contract) is { } reason)
        {
            // A rejected turn-on returns the normalised map unchanged along with the reason. A
            // tier_required reason means the caller shows the confirmation UI.
            return new EnhancementSwitchChange(map, context.GlobalEnabled, reason);
        }
        map[module] = true;
        // Turning a module on also turns global on, so the module can show Active instead of
        // Standby with global_off.
        return new EnhancementSwitchChange(map, true, null);
    }

    /// <summary>
    /// 전역 on/off(onSetGlobal). 끄기는 스위치 불변으로 global만 끈다.
    /// 자격이 없으면 global 불변 + Rejected = tier_required.
    /// </summary>
    public static EnhancementSwitchChange SetGlobal(
        bool wantOn,
        IReadOnlyDictionary<string, bool> switches,
        EnhancementPanelContext context,
        IReadOnlyList<string> fallback,
        EnhancementPanelContract? contract = null)
    {
        contract ??= EnhancementPanelContract.Default;
        var map = Normalized(switches, contract);
        if (!wantOn)
        {
            // Turning global off keeps the switches, so turning it back on restores the same
            // modules.
            return new EnhancementSwitchChange(map, false, null);
        }
        if (!context.Entitled)
        {
            return new EnhancementSwitchChange(map, context.GlobalEnabled, TierRequired);
        }
        // Entitlement 통과 후의 켜기: 전부 꺼진 상태면 폴백 집합을 켠다(잠긴
        // 항목은 건너뜀).
        if (!map.Values.Any(v => v))
        {
            foreach (var m in fallback)
            {
                if (map.ContainsKey(m) && BlockingReason(m, context, contract) is null)
                {
                    map[m] = true;
                }
            }
        }
        return new EnhancementSwitchChange(map, true, null);
    }
}
