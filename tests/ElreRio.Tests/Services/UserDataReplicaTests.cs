/*
 * Exercises UserDataReplica with an injected Send delegate in place of the network. Queued edits
 * must survive a dispose and reopen. Binding must be refused for an older instance or for a cache
 * copied under another account. Synchronizing must report HTTP failures and push conflicts as
 * UserDataSyncException codes.
 */
using SelvoNor.CoreLogic;
using SelvoNor.Services;

namespace ElreRio.Tests.Services;

public sealed class UserDataReplicaTests
{
    /// <summary>
    /// Any call to this delegate throws; the tests that use it only bind and toggle favourites.
    /// </summary>
    private static readonly UserDataReplica.Send NoNetwork =
        (_, _, _, _, _) => throw new InvalidOperationException("no network in this test");

    private static string NewRoot() => Path.Combine(Path.GetTempPath(), $"elrerio-replica-{Guid.NewGuid():N}");

    [Fact]
    public async Task QueuedEdits_ArePersistedAndReloadedForTheSameAccount()
    {
        var root = NewRoot();
        var binding = new UserDataBinding(Guid.NewGuid(), "global");
        // Disposed at the end of this block, before the same root is opened again.
        using (var first = new UserDataReplica(root, NoNetwork, enabled: true))
        {
            await first.BindAsync(binding, 1);
            await first.ToggleFavoriteAsync(first.Context!, "preset-a");
            await first.ToggleFavoriteAsync(first.Context!, "preset-a");
        }

        using var reopened = new UserDataReplica(root, NoNetwork, enabled: true);
        await reopened.BindAsync(binding, 1);
        var outbox = reopened.Snapshot!.Outbox;
        // Both toggles stay in the outbox as separate edits rather than cancelling out.
        Assert.Equal(2, outbox.Count);
        // The second toggle reads the first queued edit, so it flips the favourite back off.
        Assert.Equal(System.Text.Json.JsonValueKind.True, outbox[0].Value.ValueKind);
        Assert.Equal(System.Text.Json.JsonValueKind.False, outbox[1].Value.ValueKind);
    }

    [Fact]
    public async Task CacheOfAnotherAccount_OrAnOlderSession_IsRefused()
    {
        var root = NewRoot();
        var binding = new UserDataBinding(Guid.NewGuid(), "cn");
        // Made before newer but bound only after newer has bound and written an edit, which is
        // when binding it fails as a stale session; it is disposed by hand at the end.
        var older = new UserDataReplica(root, NoNetwork, enabled: true);
        using var newer = new UserDataReplica(root, NoNetwork, enabled: true);
        await newer.BindAsync(binding, 1);
        await newer.ToggleFavoriteAsync(newer.Context!, "x");

        var stale = await Assert.ThrowsAsync<UserDataSyncException>(() => older.BindAsync(binding, 1));
        Assert.Equal("STALE_SESSION", stale.Code);

        // The cache file of this account moved under another account's folder.
        var other = new UserDataBinding(Guid.NewGuid(), "cn");
        // The path is root, region, account id in D format, then replica.json, which is where this
        // test expects the replica to have written its cache.
        var source = Path.Combine(root, "cn", binding.AccountId.ToString("D"), "replica.json");
        var target = Path.Combine(root, "cn", other.AccountId.ToString("D"), "replica.json");
        Directory.CreateDirectory(Path.GetDirectoryName(target)!);
        File.Copy(source, target);
        using var third = new UserDataReplica(root, NoNetwork, enabled: true);
        var mismatch = await Assert.ThrowsAsync<UserDataSyncException>(() => third.BindAsync(other, 2));
        Assert.Equal("ACCOUNT_BINDING_MISMATCH", mismatch.Code);
        older.Dispose();
    }
}

public sealed class UserDataReplicaSyncTests
{
    /// <summary>
    /// A changes page for the binding's account and region, with head revision and cursor 0, no
    /// further pages and no changes: an empty pull reply.
    /// </summary>
    private static byte[] EmptyPage(UserDataBinding binding) => System.Text.Encoding.UTF8.GetBytes(
        $"{{\"account_id\":\"{binding.AccountId:D}\",\"home_region\":\"{binding.HomeRegion}\",\"head_revision\":0,\"next_cursor\":0,\"has_more\":false,\"changes\":[]}}");

    private static string NewRoot() => Path.Combine(Path.GetTempPath(), $"elrerio-replica-{Guid.NewGuid():N}");

    [Fact]
    public async Task FailedFirstPull_ReportsTheStatusAndLeavesTheViewIncomplete()
    {
        var binding = new UserDataBinding(Guid.NewGuid(), "global");
        // Every request gets 503 with an empty body, and 30 as the third argument, which comes
        // back as the error's RetryAfter.
        using var replica = new UserDataReplica(NewRoot(), (_, _, _, _, _) => Task.FromResult(new UserDataHttpReply(503, Array.Empty<byte>(), 30)), enabled: true);
        await replica.BindAsync(binding, 1);

        var error = await Assert.ThrowsAsync<UserDataSyncException>(() => replica.SynchronizeAsync());
        Assert.Equal("HTTP_503", error.Code);
        Assert.Equal(30, error.RetryAfter);
        Assert.False(replica.ViewSnapshot!.InitialPullComplete);
    }

    [Fact]
    public async Task ConflictingPush_PullsTheCloudStateAndKeepsTheEditQueued()
    {
        var binding = new UserDataBinding(Guid.NewGuid(), "global");
        var calls = new List<string>();
        // Records each call as "method path" under a lock, answers every GET with the empty page
        // and every other method with 409.
        UserDataReplica.Send send = (b, method, path, _, _) =>
        {
            lock (calls) calls.Add(method + " " + path);
            return Task.FromResult(method == "GET"
                ? new UserDataHttpReply(200, EmptyPage(b))
                : new UserDataHttpReply(409, Array.Empty<byte>()));
        };
        using var replica = new UserDataReplica(NewRoot(), send, enabled: true);
        await replica.BindAsync(binding, 1);
        await replica.ToggleFavoriteAsync(replica.Context!, "preset-b");

        var error = await Assert.ThrowsAsync<UserDataSyncException>(() => replica.SynchronizeAsync());
        Assert.Equal("CONFLICT", error.Code);
        // The order shows the flow: the first pull, then the push of the queued favourite, then on
        // its 409 a second pull from the same cursor before CONFLICT is thrown.
        Assert.Equal(new[] { "GET changes?after=0&limit=100", "PUT favorites/preset-b", "GET changes?after=0&limit=100" }, calls);
        Assert.True(replica.ViewSnapshot!.InitialPullComplete);
        Assert.Single(replica.Snapshot!.Outbox);
    }
}
