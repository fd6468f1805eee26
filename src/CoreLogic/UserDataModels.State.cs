/*
 * Holds the account-bound sync state: the confirmed cursor, the confirmed items, the outbox of
 * pending item writes and the queue of pending activities, with each change returning a new record
 * through `with`. Local edits go through Enqueue or EnqueueActivity, and server pages are merged
 * by Apply, which also clears the queued entries that the page confirms. Resolve and
 * DecideLegacyFavorites rebuild the outbox through Enqueue, so they keep the same limits.
 * ValidateStoredState checks a loaded record against these same rules.
 */
using System.Text.Json;

namespace SelvoNor.CoreLogic;

/// <summary>
/// 表示服务端真实已确认的 account-scoped 游标状态。preferences 是最后确认值。
/// </summary>
public sealed record UserDataState(
    UserDataBinding Binding,
    int Cursor,
    IReadOnlyDictionary<string, UserDataItem> Items,
    IReadOnlyList<UserDataMutation> Outbox)
{
    /// <summary>
    /// Allowed string values per preference key, matched with ordinal comparison. `reduce_motion`
    /// is absent here because it takes a boolean, and any other key is rejected.
    /// </summary>
    private static readonly Dictionary<string, string[]> Preferences = new(StringComparer.Ordinal)
    {
        ["theme"] = ["light", "dark", "system"],
        ["language"] = ["zh-Hans", "zh-Hant", "en", "ja", "ko", "es", "fr", "de", "pt-BR", "th", "id", "it", "ar", "system"],
        ["time_format"] = ["12h", "24h", "system"],
        ["hud_density"] = ["compact", "comfortable"]
    };

    public IReadOnlyList<UserDataActivity> Activities { get; init; } = [];

    /// <summary>
    /// Account-local memory of the first-login V1 favorites choice.
    /// </summary>
    public string LegacyFavoritesChoice { get; init; } = "pending";

    /// <summary>
    /// A fresh state starts at cursor 0 with no items and both queues empty, and only after its
    /// binding passes validation.
    /// </summary>
    public static UserDataState Empty(UserDataBinding binding)
    {
        binding.Validate();
        return new(binding, 0, new Dictionary<string, UserDataItem>(), []);
    }

    /// <summary>
    /// Accepts a favorite only with a boolean value and a key of 1 to 128 characters whose first
    /// character is a letter or digit. Accepts a preference only if it is `reduce_motion` with a
    /// boolean value or a listed key with a listed string. Every other case throws.
    /// </summary>
    public static void ValidateValue(string kind, string key, JsonElement value)
    {
        var booleanValue = value.ValueKind is JsonValueKind.True or JsonValueKind.False;
        if (kind == "favorites" && booleanValue && System.Text.RegularExpressions.Regex.IsMatch(key, "\\A[a-zA-Z0-9][a-zA-Z0-9._-]{0,127}\\z")) return;
        if (kind == "preferences")
        {
            if ((key == "reduce_motion" && booleanValue) ||
                (value.ValueKind == JsonValueKind.String && Preferences.TryGetValue(key, out var allowed) && allowed.Contains(value.GetString()!, StringComparer.Ordinal)))
                return;
        }
        throw new InvalidDataException("INVALID_ITEM_VALUE");
    }

    /// <summary>
    /// The state file crosses a local trust boundary. Load only a complete account-bound state whose
    /// bounded cursor, operation identities and current item representation agree.
    /// </summary>
    public void ValidateStoredState()
    {
        Binding.Validate();
        if (LegacyFavoritesChoice is not ("pending" or "imported" or "kept_on_device")) throw new InvalidDataException("INVALID_IMPORT_CHOICE");
        if (Activities is null) throw new InvalidDataException("INVALID_ACTIVITY_QUEUE");
        // The outbox and the activity queue share one identity space and one limit: together they
        // hold at most 512 operation ids, none repeated, and no two activities may share a session
        // id.
        var operationIds = Outbox.Select(x => x.OperationId).Concat(Activities.Select(x => x.Body.OperationId)).ToArray();
        if (Cursor is < 0 or > 2_000_000_000 || operationIds.Length > 512 || operationIds.Distinct().Count() != operationIds.Length ||
            Activities.Select(x => x.Body.SessionId).Distinct().Count() != Activities.Count) throw new InvalidDataException("INVALID_CURSOR");
        foreach (var activity in Activities) activity.Validate();
        foreach (var (id, item) in Items)
        {
            // An item id splits at its first colon, so `favorites:abc` is checked as kind
            // `favorites` with key `abc`.
            var separator = id.Split(':', 2);
            if (separator.Length != 2 || item.Version is < 1 or > 2_000_000_000) throw new InvalidDataException("INVALID_ITEM_VERSION");
            ValidateValue(separator[0], separator[1], item.Value);
        }
        foreach (var mutation in Outbox)
        {
            ValidateValue(mutation.Kind, mutation.Key, mutation.Value);
            if (mutation.OperationId == Guid.Empty || mutation.ExpectedVersion is < 0 or >= 2_000_000_000)
                throw new InvalidDataException("INVALID_OPERATION");
        }
    }

    public UserDataState Enqueue(string kind, string key, JsonElement value, Guid operationId)
    {
        ValidateValue(kind, key, value);
        // The 512 limit counts item writes and activities together, matching the check on stored
        // state.
        if (Outbox.Count + Activities.Count >= 512) throw new InvalidDataException("QUEUE_FULL");
        if (operationId == Guid.Empty || Outbox.Any(x => x.OperationId == operationId) || Activities.Any(x => x.Body.OperationId == operationId))
            throw new InvalidDataException("INVALID_OPERATION");
        var pending = Outbox.LastOrDefault(x => x.Kind == kind && x.Key == key);
        // Writes to the same key are chained. If a write is already pending, the new one expects
        // that write's version plus one; if not, it expects the confirmed version, or 0 if the
        // item is new. For example, confirmed version 3 gives 3, and a pending write that expects
        // 3 makes the next one expect 4.
        var expected = pending?.ExpectedVersion + 1 ?? (Items.TryGetValue($"{kind}:{key}", out var current) ? current.Version : 0);
        if (expected >= 2_000_000_000) throw new InvalidDataException("INVALID_ITEM_VERSION");
        // Clone gives a JsonElement that stays valid after the caller's JsonDocument is disposed.
        return this with { Outbox = Outbox.Append(new UserDataMutation(kind, key, operationId, expected, value.Clone())).ToArray() };
    }

    public UserDataState EnqueueActivity(UserDataActivity activity)
    {
        activity.Validate();
        // Re-queuing an activity that equals one already queued is a no-op rather than an error.
        if (Activities.Contains(activity)) return this;
        if (Outbox.Count + Activities.Count >= 512) throw new InvalidDataException("QUEUE_FULL");
        if (Outbox.Any(x => x.OperationId == activity.Body.OperationId) ||
            Activities.Any(x => x.Body.OperationId == activity.Body.OperationId || x.Body.SessionId == activity.Body.SessionId))
            throw new InvalidDataException("INVALID_OPERATION");
        return this with { Activities = Activities.Append(activity).ToArray() };
    }

    public UserDataState AcknowledgeActivity(UserDataActivity activity, UserDataChange receipt)
    {
        activity.ValidateReceipt(receipt);
        // A receipt is only accepted once the cursor has reached its revision, so acknowledging
        // comes after the page carrying it is applied.
        if (receipt.Revision is < 1 || receipt.Revision > Cursor) throw new InvalidDataException("INVALID_CURSOR");
        return this with { Activities = Activities.Where(x => x != activity).ToArray() };
    }

    /// <summary>Applies an atomic, contiguous page. Any malformed revision, duplicate receipt or
    /// cross-account mismatch rejects the entire page before its input state is changed.</summary>
    public UserDataState Apply(UserDataPage page)
    {
        if (page.AccountId != Binding.AccountId || page.HomeRegion != Binding.HomeRegion) throw new InvalidDataException("ACCOUNT_BINDING_MISMATCH");
        // Example: with cursor 10 and head 20, a page that says more follows must end its
        // NextCursor between 11 and 19, so each further page makes progress.
        if (page.HeadRevision < Cursor || page.HeadRevision > 2_000_000_000 || page.NextCursor < Cursor ||
            page.NextCursor > page.HeadRevision || page.Changes.Count > 100 ||
            (page.HasMore && (page.NextCursor <= Cursor || page.NextCursor >= page.HeadRevision)))
            throw new InvalidDataException("INVALID_CURSOR");
        // The work is done on copies, so a throw partway through leaves this state unchanged.
        var items = new Dictionary<string, UserDataItem>(Items, StringComparer.Ordinal);
        var outbox = Outbox.ToList();
        var activities = Activities.ToList();
        var expected = Cursor;
        foreach (var change in page.Changes)
        {
            // Revisions must follow on without gaps from the current cursor: 11, then 12, and so
            // on, when the cursor is 10.
            if (change.Revision != expected + 1 || change.OperationId == Guid.Empty) throw new InvalidDataException("REVISION_GAP");
            var pending = outbox.FirstOrDefault(x => x.OperationId == change.OperationId);
            // A change whose operation id matches a queued entry must also match that entry's
            // receipt rules.
            pending?.ValidateReceipt(change);
            var pendingActivity = activities.FirstOrDefault(x => x.Body.OperationId == change.OperationId);
            pendingActivity?.ValidateReceipt(change);
            switch (change.Kind)
            {
                case "favorites" or "preferences":
                    if (change.Key is null || change.Version is null) throw new InvalidDataException("INVALID_ITEM_VALUE");
                    ValidateValue(change.Kind, change.Key, change.Value);
                    var id = $"{change.Kind}:{change.Key}";
                    var previousVersion = items.TryGetValue(id, out var current) ? current.Version : 0;
                    // Each confirmed change raises an item's version by exactly one, starting from
                    // 1 for a new item.
                    if (change.Version != previousVersion + 1) throw new InvalidDataException("INVALID_ITEM_VERSION");
                    if (pending is not null) outbox.Remove(pending);
                    items[id] = new UserDataItem(change.Value.Clone(), change.Version.Value);
                    break;
                case "play_session":
                    (change.Activity ?? throw new InvalidDataException("INVALID_ACTIVITY")).Validate();
                    if (pendingActivity is not null) activities.Remove(pendingActivity);
                    break;
                // A privacy request only moves the cursor forward.
                case "privacy_request":
                    break;
                default:
                    throw new InvalidDataException("UNSUPPORTED_CHANGE");
            }
            expected = change.Revision;
        }
        // The page's changes must reach NextCursor exactly, and a final page must also reach the
        // head.
        if (expected != page.NextCursor || (!page.HasMore && expected != page.HeadRevision))
            throw new InvalidDataException("INCOMPLETE_PAGE");
        return this with { Cursor = expected, Items = items, Outbox = outbox.ToArray(), Activities = activities.ToArray() };
    }

    /// <summary>
    /// 用户确认是保留这台设备覆盖还是接受服务器结果。保留本机值时，删除所有旧版本的 pending 写入并按
    /// 最后一个内容安装新 operation；接受服务器时只删除该主键的所有 pending 意图。
    /// </summary>
    public UserDataState Resolve(string kind, string key, bool keepLocal, Guid replacementId)
    {
        // Only the last pending write for the key matters: its value is the one that is kept.
        var latest = Outbox.LastOrDefault(x => x.Kind == kind && x.Key == key);
        if (latest is null) return this;
        var withoutItem = this with { Outbox = Outbox.Where(x => x.Kind != kind || x.Key != key).ToArray() };
        // All pending writes for the key are dropped first, so the new operation expects the
        // confirmed version again.
        return keepLocal ? withoutItem.Enqueue(kind, key, latest.Value, replacementId) : withoutItem;
    }

    public UserDataState DecideLegacyFavorites(bool importFavorites, IReadOnlyDictionary<string, Guid> operationIds)
    {
        // The legacy choice is made once; after that, calls change nothing.
        if (LegacyFavoritesChoice != "pending") return this;
        var state = this;
        if (importFavorites)
        {
            if (operationIds.Count > 512) throw new InvalidDataException("QUEUE_FULL");
            var value = JsonSerializer.SerializeToElement(true);
            // All keys are checked before any of them is queued.
            foreach (var id in operationIds.Keys) ValidateValue("favorites", id, value);
            // Ordinal ordering makes the queue order independent of the dictionary's enumeration
            // order.
            foreach (var id in operationIds.Keys.OrderBy(x => x, StringComparer.Ordinal))
            {
                // Keys that are already confirmed or pending are skipped, and their supplied
                // operation ids are left unused.
                if (!Items.ContainsKey($"favorites:{id}") && !Outbox.Any(x => x.Kind == "favorites" && x.Key == id))
                    state = state.Enqueue("favorites", id, value, operationIds[id]);
            }
        }
        // The choice is recorded even when no favorites were queued.
        return state with { LegacyFavoritesChoice = importFavorites ? "imported" : "kept_on_device" };
    }
}
