/*
 * Integration tests of the approval repository's request lifecycle against a real, migrated
 * PostgreSQL database: create, find, decide, issue and redeem a lease, then read back decisions,
 * leases, audit entries and outbox events. Each test builds services through FuseTestDatabase,
 * opens a scope and resolves the repository, and builds its rows with the FuseRecords helpers. All
 * tests of a run share one database, so rows written by other tests are present. Because of that,
 * every test keys its rows on fresh uids, filters by its own tenant or aggregate, or checks only
 * relative order.
 */
using Elveto.Fuse.Domain.Approvals;
using Elveto.Fuse.Modules.Approvals;
using Microsoft.Extensions.DependencyInjection;
using static Elveto.Fuse.Persistence.Tests.FuseRecords;

namespace Elveto.Fuse.Persistence.Tests;

public sealed class ApprovalRepositoryTests
{
    [Fact]
    public async Task A_request_is_created_found_decided_and_leaves_its_decision_and_audit_trail()
    {
        // The database is the one migrated once for the whole run, so these assertions never count
        // rows globally.
        using var services = FuseTestDatabase.CreateMigratedServices();
        using var scope = services.CreateScope();
        var repository = scope.ServiceProvider.GetRequiredService<IFuseApprovalRepository>();
        var request = Request(Uid("tenant"), FuseApprovalRequestStatus.Pending, Now());
        var uid = request.ApprovalRequestUid;

        await repository.CreateRequestAsync(request, Audit(uid, "approval.requested"), Outbox(uid, "fuse.approval.requested"));
        var found = await repository.FindRequestAsync(uid);
        var decided = await repository.DecideAsync(
            uid, Decision(uid), FuseApprovalRequestStatus.Approved, Audit(uid, "approval.approved"), Outbox(uid, "fuse.approval.approved"), lease: null);

        Assert.NotNull(found);
        // The test expects the requester read back to equal the one stored, so each of its parts
        // must survive the round trip through the database.
        Assert.Equal(request.Requester, found.Requester);
        Assert.Equal("production", found.RequestedScope["environment"]);
        // DecideAsync returns the updated request. The next assertion reads the request again to
        // show that the new status was saved and is not only on the returned object.
        Assert.Equal(FuseApprovalRequestStatus.Approved, decided!.Status);
        Assert.Equal(FuseApprovalRequestStatus.Approved, (await repository.FindRequestAsync(uid))!.Status);
        Assert.Equal(FuseApprovalDecisionAction.Approve, Assert.Single(await repository.ListDecisionsAsync(uid)).Action);
        // A decision made with lease: null leaves no lease rows behind.
        Assert.Empty(await repository.ListLeasesAsync(uid));
        // The test expects audit entries to come back in the order they were written: the request
        // entry first, then the approval.
        Assert.Equal(["approval.requested", "approval.approved"], (await repository.ListAuditAsync(uid)).Select(audit => audit.Action));
    }

    [Fact]
    public async Task Listing_requests_filters_by_status_oldest_first_and_takes()
    {
        using var services = FuseTestDatabase.CreateMigratedServices();
        using var scope = services.CreateScope();
        var repository = scope.ServiceProvider.GetRequiredService<IFuseApprovalRepository>();
        var tenantUid = Uid("tenant");
        // The 2001 creation dates put these three requests before every request created with Now()
        // in the same run, so the take: 1 queries below return them even though other tests share
        // the database.
        var oldestApproved = Request(tenantUid, FuseApprovalRequestStatus.Approved, new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc));
        var oldestPending = Request(tenantUid, FuseApprovalRequestStatus.Pending, new DateTime(2001, 1, 2, 0, 0, 0, DateTimeKind.Utc));
        var newerPending = Request(tenantUid, FuseApprovalRequestStatus.Pending, new DateTime(2001, 1, 3, 0, 0, 0, DateTimeKind.Utc));
        // The requests are inserted out of date order, so the expected order can only come from
        // the created time and not from the insertion order.
        foreach (var request in new[] { newerPending, oldestApproved, oldestPending })
        {
            await repository.CreateRequestAsync(request, Audit(request.ApprovalRequestUid, "approval.requested"), Outbox(request.ApprovalRequestUid, "fuse.approval.requested"));
        }

        var pending = await repository.ListRequestsAsync(FuseApprovalRequestStatus.Pending, take: 500);

        // Without a status filter, the oldest request of any status comes first: oldestApproved,
        // dated January 1.
        Assert.Equal(oldestApproved.ApprovalRequestUid, Assert.Single(await repository.ListRequestsAsync(take: 1)).ApprovalRequestUid);
        // With the Pending filter, oldestPending (January 2) comes first even though the approved
        // request is older.
        Assert.Equal(oldestPending.ApprovalRequestUid, Assert.Single(await repository.ListRequestsAsync(FuseApprovalRequestStatus.Pending, take: 1)).ApprovalRequestUid);
        Assert.All(pending, request => Assert.Equal(FuseApprovalRequestStatus.Pending, request.Status));
        // Filtering by this test's tenant leaves the two pending requests in ascending created
        // order: January 2, then January 3.
        Assert.Equal(
            [oldestPending.ApprovalRequestUid, newerPending.ApprovalRequestUid],
            pending.Where(request => request.TenantUid == tenantUid).Select(request => request.ApprovalRequestUid));
    }

    [Fact]
    public async Task Deciding_or_redeeming_what_does_not_exist_returns_null_and_saves_nothing()
    {
        using var services = FuseTestDatabase.CreateMigratedServices();
        using var scope = services.CreateScope();
        var repository = scope.ServiceProvider.GetRequiredService<IFuseApprovalRepository>();
        var unknown = Uid("request");

        // A lease is passed as well, so the assertions below also prove that no lease is saved
        // when the request is missing. The expected result is null, with no decision, lease, audit
        // or outbox row stored under the unknown uid.
        var decided = await repository.DecideAsync(
            unknown, Decision(unknown), FuseApprovalRequestStatus.Approved, Audit(unknown, "approval.approved"), Outbox(unknown, "fuse.approval.approved"), Lease(unknown));
        var redeemed = await repository.RedeemLeaseAsync(Uid("lease"), Audit(unknown, "lease.redeemed"), Outbox(unknown, "fuse.approval.lease_redeemed"));

        Assert.Null(decided);
        Assert.Null(redeemed);
        Assert.Empty(await repository.ListDecisionsAsync(unknown));
        Assert.Empty(await repository.ListLeasesAsync(unknown));
        Assert.Empty(await repository.ListAuditAsync(unknown));
        Assert.Empty(await repository.ListOutboxEventsAsync(unknown));
    }

    [Fact]
    public async Task A_lease_issued_with_a_decision_is_listed_found_and_redeemed()
    {
        using var services = FuseTestDatabase.CreateMigratedServices();
        using var scope = services.CreateScope();
        var repository = scope.ServiceProvider.GetRequiredService<IFuseApprovalRepository>();
        var request = Request(Uid("tenant"), FuseApprovalRequestStatus.Pending, Now());
        var uid = request.ApprovalRequestUid;
        var lease = Lease(uid);
        await repository.CreateRequestAsync(request, Audit(uid, "approval.requested"), Outbox(uid, "fuse.approval.requested"));
        await repository.DecideAsync(uid, Decision(uid), FuseApprovalRequestStatus.Approved, Audit(uid, "approval.approved"), Outbox(uid, "fuse.approval.approved"), lease);

        var listed = Assert.Single(await repository.ListLeasesAsync(uid));
        var redeemed = await repository.RedeemLeaseAsync(lease.LeaseUid, Audit(uid, "lease.redeemed"), Outbox(uid, "fuse.approval.lease_redeemed"));

        // The listed lease must equal the one issued, including its timestamps. This holds only
        // because FuseRecords.Now() trims time to the microsecond precision that PostgreSQL
        // stores.
        Assert.Equal(lease, listed);
        // One redemption raises the use count from 0 to 1. The next line checks that the stored
        // lease shows the same count.
        Assert.Equal(1, redeemed!.UseCount);
        Assert.Equal(1, (await repository.FindLeaseAsync(lease.LeaseUid))!.UseCount);
        // [^1] takes the last entry, so the redemption must come after the request and approval
        // entries.
        Assert.Equal("lease.redeemed", (await repository.ListAuditAsync(uid))[^1].Action);
        Assert.Equal("fuse.approval.lease_redeemed", (await repository.ListOutboxEventsAsync(uid))[^1].EventType);
    }

    [Fact]
    public async Task Outbox_events_are_listed_all_or_for_one_aggregate_in_the_order_they_occurred()
    {
        using var services = FuseTestDatabase.CreateMigratedServices();
        using var scope = services.CreateScope();
        var repository = scope.ServiceProvider.GetRequiredService<IFuseApprovalRepository>();
        var first = Request(Uid("tenant"), FuseApprovalRequestStatus.Pending, Now());
        var second = Request(Uid("tenant"), FuseApprovalRequestStatus.Pending, Now());
        // Moving the occurred times back two minutes and one minute, while firstRejected keeps
        // Now(), gives a global order of firstRequested, secondRequested, firstRejected. This
        // interleaves the two aggregates.
        var firstRequested = Outbox(first.ApprovalRequestUid, "fuse.approval.requested") with { OccurredUtc = Now().AddMinutes(-2) };
        var secondRequested = Outbox(second.ApprovalRequestUid, "fuse.approval.requested") with { OccurredUtc = Now().AddMinutes(-1) };
        var firstRejected = Outbox(first.ApprovalRequestUid, "fuse.approval.rejected");
        await repository.CreateRequestAsync(first, Audit(first.ApprovalRequestUid, "approval.requested"), firstRequested);
        await repository.CreateRequestAsync(second, Audit(second.ApprovalRequestUid, "approval.requested"), secondRequested);
        await repository.DecideAsync(
            first.ApprovalRequestUid, Decision(first.ApprovalRequestUid, FuseApprovalDecisionAction.Reject), FuseApprovalRequestStatus.Rejected,
            Audit(first.ApprovalRequestUid, "approval.rejected"), firstRejected, lease: null);

        // The unfiltered list holds events from other tests too, so only relative positions are
        // checked, through IndexOf.
        var all = (await repository.ListOutboxEventsAsync()).Select(outbox => outbox.OutboxUid).ToList();

        // Whole records are compared, and both of the first aggregate's events must come back in
        // the order they occurred.
        Assert.Equal([firstRequested, firstRejected], await repository.ListOutboxEventsAsync(first.ApprovalRequestUid));
        Assert.True(all.IndexOf(firstRequested.OutboxUid) < all.IndexOf(secondRequested.OutboxUid));
        Assert.True(all.IndexOf(secondRequested.OutboxUid) < all.IndexOf(firstRejected.OutboxUid));
    }
}
