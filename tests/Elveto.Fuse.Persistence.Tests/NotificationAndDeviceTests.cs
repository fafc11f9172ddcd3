/*
 * Integration tests of two parts of the approval repository. The first is notification attempts:
 * recording, lookup by idempotency key, marking sent, marking failed or dead-lettered, and list
 * filters by request, tenant and status. The second is mobile push device registrations: upsert in
 * place and listing with or without disabled devices. Every test uses fresh tenant and request
 * uids, so rows from other tests in the shared database do not affect the filtered results.
 */
using Elveto.Fuse.Domain.Approvals;
using Elveto.Fuse.Modules.Approvals;
using Microsoft.Extensions.DependencyInjection;
using static Elveto.Fuse.Persistence.Tests.FuseRecords;

namespace Elveto.Fuse.Persistence.Tests;

public sealed class NotificationAndDeviceTests
{
    [Fact]
    public async Task A_notification_attempt_is_recorded_found_listed_and_marked_sent()
    {
        using var services = FuseTestDatabase.CreateMigratedServices();
        using var scope = services.CreateScope();
        var repository = scope.ServiceProvider.GetRequiredService<IFuseApprovalRepository>();
        // No request row is created first, and the test expects the attempt to be stored and found
        // anyway.
        var attempt = NotificationAttempt(Uid("request"), Uid("tenant"));

        await repository.RecordNotificationAttemptAsync(attempt);
        var found = await repository.FindNotificationAttemptByIdempotencyKeyAsync(attempt.IdempotencyKey);
        // The sent time comes from Now(), so it compares exactly after the round trip through
        // PostgreSQL.
        var sentUtc = Now();
        var sent = await repository.MarkNotificationAttemptSentAsync(attempt.NotificationAttemptUid, sentUtc, "trace-1");

        Assert.Equal(attempt, found);
        Assert.Equal(attempt.NotificationAttemptUid, Assert.Single(await repository.ListNotificationAttemptsAsync(approvalRequestUid: attempt.ApprovalRequestUid)).NotificationAttemptUid);
        // Marking an attempt sent is expected to set status Sent, store the given time and trace
        // id, and raise the attempt count from 0 to 1. The tuple lets one assertion report all
        // four values.
        Assert.Equal((FuseApprovalNotificationAttemptStatus.Sent, sentUtc, 1, "trace-1"), (sent!.Status, sent.SentUtc!.Value, sent.AttemptCount, sent.TraceId));
        // An unknown attempt uid yields null.
        Assert.Null(await repository.MarkNotificationAttemptSentAsync(Uid("attempt"), sentUtc));
    }

    [Fact]
    public async Task A_failed_attempt_keeps_its_retry_time_or_is_dead_lettered_and_the_list_filters()
    {
        using var services = FuseTestDatabase.CreateMigratedServices();
        using var scope = services.CreateScope();
        var repository = scope.ServiceProvider.GetRequiredService<IFuseApprovalRepository>();
        var tenantUid = Uid("tenant");
        var requestUid = Uid("request");
        var createdUtc = Now();
        // Created times 3, 2 and 1 seconds before createdUtc fix the order of the listings below.
        // otherRequest keeps a later Now().
        var retried = NotificationAttempt(requestUid, tenantUid) with { CreatedUtc = createdUtc.AddSeconds(-3) };
        var deadLettered = NotificationAttempt(requestUid, tenantUid) with { CreatedUtc = createdUtc.AddSeconds(-2) };
        var otherRequest = NotificationAttempt(Uid("request"), tenantUid);
        var otherTenant = NotificationAttempt(requestUid, Uid("tenant")) with { CreatedUtc = createdUtc.AddSeconds(-1) };
        foreach (var attempt in new[] { retried, deadLettered, otherRequest, otherTenant })
        {
            await repository.RecordNotificationAttemptAsync(attempt);
        }

        var retryUtc = Now().AddMinutes(5);
        var failed = await repository.MarkNotificationAttemptFailedAsync(retried.NotificationAttemptUid, " smtp timeout ", retryUtc);
        // With deadLetter: true, the test expects status DeadLetter, a null next-attempt time even
        // though retryUtc is passed, and a dead-letter time set.
        var dead = await repository.MarkNotificationAttemptFailedAsync(deadLettered.NotificationAttemptUid, "bounced", retryUtc, deadLetter: true);

        Assert.Equal((FuseApprovalNotificationAttemptStatus.Failed, retryUtc, "smtp timeout", 1), (failed!.Status, failed.NextAttemptUtc!.Value, failed.LastError, failed.AttemptCount));
        Assert.Null(failed.DeadLetterUtc);
        Assert.Equal(FuseApprovalNotificationAttemptStatus.DeadLetter, dead!.Status);
        Assert.Null(dead.NextAttemptUtc);
        Assert.NotNull(dead.DeadLetterUtc);
        // Filtering by request alone crosses tenants, so otherTenant is included. Oldest first
        // gives retried (-3 s), deadLettered (-2 s), then otherTenant (-1 s).
        Assert.Equal(
            [retried.NotificationAttemptUid, deadLettered.NotificationAttemptUid, otherTenant.NotificationAttemptUid],
            (await repository.ListNotificationAttemptsAsync(approvalRequestUid: requestUid)).Select(row => row.NotificationAttemptUid));
        // Adding the tenant filter drops otherTenant and keeps the same order.
        Assert.Equal(
            [retried.NotificationAttemptUid, deadLettered.NotificationAttemptUid],
            (await repository.ListNotificationAttemptsAsync(approvalRequestUid: requestUid, tenantUid: tenantUid)).Select(row => row.NotificationAttemptUid));
        // Only deadLettered has status DeadLetter. otherRequest belongs to the tenant but was
        // never marked, so the status filter excludes it.
        Assert.Equal(
            deadLettered.NotificationAttemptUid,
            Assert.Single(await repository.ListNotificationAttemptsAsync(tenantUid: tenantUid, status: FuseApprovalNotificationAttemptStatus.DeadLetter)).NotificationAttemptUid);
    }

    [Fact]
    public async Task A_device_is_upserted_in_place_and_a_disabled_one_is_listed_only_when_asked()
    {
        using var services = FuseTestDatabase.CreateMigratedServices();
        using var scope = services.CreateScope();
        var repository = scope.ServiceProvider.GetRequiredService<IFuseApprovalRepository>();
        var tenantUid = Uid("tenant");
        // Two devices for one operator, one of them disabled, and one device for a second
        // operator, all in a fresh tenant.
        var device = Device(tenantUid, "operator-1", Uid("device"), FuseMobilePushDeviceRegistrationStatus.Active);
        var disabled = Device(tenantUid, "operator-1", Uid("device"), FuseMobilePushDeviceRegistrationStatus.Disabled);
        var otherOperator = Device(tenantUid, "operator-2", Uid("device"), FuseMobilePushDeviceRegistrationStatus.Active);
        foreach (var registration in new[] { device, disabled, otherOperator })
        {
            await repository.UpsertMobilePushDeviceRegistrationAsync(registration);
        }

        // Same tenant, operator and device uid with a new registration uid: the test expects the
        // existing row to be updated and to keep its original registration uid, while taking the
        // new token hash and app version.
        var updated = await repository.UpsertMobilePushDeviceRegistrationAsync(
            device with { RegistrationUid = Uid("registration"), DeviceTokenHash = "rotated-token-hash", AppVersion = "1.1.0" });

        Assert.Equal((device.RegistrationUid, "rotated-token-hash", "1.1.0"), (updated.RegistrationUid, updated.DeviceTokenHash, updated.AppVersion));
        var active = await repository.ListMobilePushDeviceRegistrationsAsync(tenantUid, "operator-1");
        // Disabled devices are left out by default, so the only active device of operator-1 is the
        // updated one.
        Assert.Equal(updated, Assert.Single(active));
        // Both sides are sorted because only the membership of this list is asserted, not its
        // order.
        Assert.Equal(
            new[] { disabled.RegistrationUid, device.RegistrationUid }.Order(),
            (await repository.ListMobilePushDeviceRegistrationsAsync(tenantUid, "operator-1", includeDisabled: true)).Select(row => row.RegistrationUid).Order());
        // Without an operator filter, the tenant's active devices are device and otherOperator: 2.
        // The disabled device is still excluded.
        Assert.Equal(2, (await repository.ListMobilePushDeviceRegistrationsAsync(tenantUid)).Count);
    }
}
