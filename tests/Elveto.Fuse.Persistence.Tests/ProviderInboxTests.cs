/*
 * Integration tests of the webhook inbox in the approval repository: recording events, finding one
 * by idempotency key, marking one processed, listing by provider, installation and tenant with the
 * newest first, and summarising the last event of each provider, installation and binding. Each
 * test uses a fresh tenant, provider key and installation id, and sets received times minutes
 * apart so the expected order is fixed.
 */
using Elveto.Fuse.Domain.Approvals;
using Elveto.Fuse.Modules.Approvals;
using Microsoft.Extensions.DependencyInjection;
using static Elveto.Fuse.Persistence.Tests.FuseRecords;

namespace Elveto.Fuse.Persistence.Tests;

public sealed class ProviderInboxTests
{
    [Fact]
    public async Task Webhook_events_are_recorded_found_marked_processed_and_listed_newest_first()
    {
        using var services = FuseTestDatabase.CreateMigratedServices();
        using var scope = services.CreateScope();
        var repository = scope.ServiceProvider.GetRequiredService<IFuseApprovalRepository>();
        var tenantUid = Uid("tenant");
        var providerKey = Uid("provider");
        var installationId = Uid("installation");
        // Received times are older at -2 min and newer at -1 min. otherInstallation and
        // otherProvider are both received at Now().
        var older = InboxEvent(tenantUid, providerKey, installationId, "binding-1", Now().AddMinutes(-2));
        var newer = InboxEvent(tenantUid, providerKey, installationId, "binding-1", Now().AddMinutes(-1));
        var otherInstallation = InboxEvent(tenantUid, providerKey, Uid("installation"), "binding-2", Now());
        var otherProvider = InboxEvent(tenantUid, Uid("provider"), installationId, "binding-3", Now());
        foreach (var inboxEvent in new[] { older, newer, otherInstallation, otherProvider })
        {
            await repository.RecordInboxEventAsync(inboxEvent);
        }

        var found = await repository.FindInboxEventByIdempotencyKeyAsync(older.IdempotencyKey);
        // Marking an event processed is expected to set status Processed and a processed time, and
        // to raise the attempt count to 1. The lookup at 483 confirms the change was saved.
        var processed = await repository.MarkInboxEventProcessedAsync(older.InboxUid);

        // The whole record read back by idempotency key must equal the one recorded.
        Assert.Equal(older, found);
        Assert.Equal(FuseIntegrationEventStatus.Processed, processed!.Status);
        Assert.NotNull(processed.ProcessedUtc);
        Assert.Equal(1, processed.AttemptCount);
        Assert.Equal(
            FuseIntegrationEventStatus.Processed,
            (await repository.FindInboxEventByIdempotencyKeyAsync(older.IdempotencyKey))!.Status);
        Assert.Null(await repository.MarkInboxEventProcessedAsync(Uid("inbox")));
        // Filtering by provider key drops otherProvider, and newest first gives otherInstallation
        // (Now), newer, then older.
        Assert.Equal(
            [otherInstallation.InboxUid, newer.InboxUid, older.InboxUid],
            (await repository.ListInboxEventsAsync(providerKey)).Select(row => row.InboxUid));
        // Adding the installation id also drops otherInstallation.
        Assert.Equal(
            [newer.InboxUid, older.InboxUid],
            (await repository.ListProviderInboxEventsAsync(tenantUid, providerKey, installationId)).Select(row => row.InboxUid));
        Assert.Equal(
            [otherInstallation.InboxUid, newer.InboxUid, older.InboxUid],
            (await repository.ListProviderInboxEventsAsync(tenantUid, providerKey)).Select(row => row.InboxUid));
        // The tenant filter alone returns all four events, including the other provider's.
        Assert.Equal(4, (await repository.ListProviderInboxEventsAsync(tenantUid)).Count);
    }

    [Fact]
    public async Task The_last_event_summary_counts_each_provider_installation_and_binding_apart()
    {
        using var services = FuseTestDatabase.CreateMigratedServices();
        using var scope = services.CreateScope();
        var repository = scope.ServiceProvider.GetRequiredService<IFuseApprovalRepository>();
        var tenantUid = Uid("tenant");
        var providerKey = Uid("provider");
        var installationId = Uid("installation");
        // Received times are otherTenant at Now, otherBinding at -1 min, latest at -2, first at
        // -3, and otherInstallation at -4. They are inserted out of that order.
        var first = InboxEvent(tenantUid, providerKey, installationId, "binding-1", Now().AddMinutes(-3));
        var latest = InboxEvent(tenantUid, providerKey, installationId, "binding-1", Now().AddMinutes(-2));
        var otherBinding = InboxEvent(tenantUid, providerKey, installationId, "binding-2", Now().AddMinutes(-1));
        var otherInstallation = InboxEvent(tenantUid, providerKey, Uid("installation"), "binding-1", Now().AddMinutes(-4));
        var otherTenant = InboxEvent(Uid("tenant"), providerKey, installationId, "binding-1", Now());
        foreach (var inboxEvent in new[] { latest, first, otherBinding, otherInstallation, otherTenant })
        {
            await repository.RecordInboxEventAsync(inboxEvent);
        }

        var summaries = await repository.ListProviderInboxLastEventSummariesAsync(tenantUid);

        // One summary per provider, installation and binding within the tenant, ordered by last
        // received time with the newest first: otherBinding (-1 min, 1 event), the binding-1 group
        // (last is latest at -2 min, with first making 2 events), then otherInstallation (-4 min,
        // 1 event). otherTenant is not counted.
        Assert.Equal(
            [(otherBinding.InboxUid, 1), (latest.InboxUid, 2), (otherInstallation.InboxUid, 1)],
            summaries.Select(summary => (summary.LastInboxUid, summary.EventCount)));
        var summary = summaries[1];
        Assert.Equal((tenantUid, providerKey, installationId, "binding-1"), (summary.TenantUid, summary.ProviderKey, summary.ExternalInstallationId, summary.TenantProviderBindingUid));
        Assert.Equal((latest.ExternalEventId, latest.IdempotencyKey, latest.ReceivedUtc), (summary.LastExternalEventId, summary.LastIdempotencyKey, summary.LastReceivedUtc));
        // A tenant with no events gets an empty list.
        Assert.Empty(await repository.ListProviderInboxLastEventSummariesAsync(Uid("tenant")));
    }
}
