/*
 * Each helper returns one domain record filled with fixed sample values, fresh prefixed uids from
 * Uid, and timestamps from Now. Tests change single fields with `with` expressions and compare
 * what they read back against these records, so every field must survive storage unchanged. Now
 * divides the tick count by 10 and multiplies it back, which drops the last digit of the
 * 100-nanosecond ticks: a value ending in 4567 becomes 4560, a whole microsecond. Binding copies
 * the registration uid from a provider record, and Device sets its last timestamp only for a
 * disabled registration.
 */
using Elveto.Fuse.Domain.Approvals;

namespace Elveto.Fuse.Persistence.Tests;

/// <summary>Builds the records the tests store, each with its own unique ids.</summary>
internal static class FuseRecords
{
    /// <summary>
    /// Uid("lease") gives "lease-" followed by 32 hexadecimal digits. The prefix shows what a value
    /// is, and the GUID keeps rows apart in the database shared by the run.
    /// </summary>
    public static string Uid(string prefix = "t") => $"{prefix}-{Guid.NewGuid():N}";

    /// <summary>Now, cut to the microseconds PostgreSQL keeps.</summary>
    public static DateTime Now() => new(DateTime.UtcNow.Ticks / 10 * 10, DateTimeKind.Utc);

    /// <summary>
    /// The caller chooses the tenant, status and created time, so listing tests can set up their
    /// own ordering. The updated time equals the created time, the expiry is null, and each request
    /// gets its own correlation uid.
    /// </summary>
    public static FuseApprovalRequestRecord Request(string tenantUid, FuseApprovalRequestStatus status, DateTime createdUtc)
        => new(
            Uid("request"), tenantUid, "FUSE", "dev", "deployment.release", FuseApprovalRiskLevel.Medium,
            new FuseRequesterIdentity(FuseRequesterIdentityType.User, "user-ada", "Ada Operator"),
            "release", "release-42", "Ship release 42.", status, createdUtc, createdUtc, null, Uid("correlation"),
            new Dictionary<string, string> { ["environment"] = "production" }, "{\"ticket\":\"OPS-1\"}");

    /// <summary>
    /// Every audit entry gets a new audit uid and correlation uid and the outcome "Succeeded". Only
    /// the request uid and action vary.
    /// </summary>
    public static FuseApprovalAuditRecord Audit(string approvalRequestUid, string action)
        => new(0, Uid("audit"), approvalRequestUid, "user-ada", "web", action, "Succeeded", null, null, Uid("correlation"), null, Now());

    /// <summary>
    /// The aggregate uid is the caller's request uid, while the tenant is always the literal
    /// "tenant", so outbox rows are told apart by aggregate and not by tenant. The event uid fills
    /// two fields.
    /// </summary>
    public static FuseIntegrationOutboxEventRecord Outbox(string aggregateUid, string eventType)
    {
        var eventUid = Uid("event");
        return new FuseIntegrationOutboxEventRecord(
            Uid("outbox"), eventUid, "1", eventType, "approval_request", aggregateUid, "tenant", "FUSE", "FUSE", "web", "dev",
            "{}", eventUid, "{}", Now(), null, 0, FuseIntegrationEventStatus.Pending, null, null, null, Uid("correlation"), null);
    }

    /// <summary>
    /// Approve is the default, and tests that reject pass FuseApprovalDecisionAction.Reject.
    /// </summary>
    public static FuseApprovalDecisionRecord Decision(string approvalRequestUid, FuseApprovalDecisionAction action = FuseApprovalDecisionAction.Approve)
        => new(Uid("decision"), approvalRequestUid, action, "user-grace", "Grace Approver", "web", "Reviewed.", null, null, Now());

    /// <summary>
    /// The expiry is computed from a second call to Now(), so it lies thirty minutes after that
    /// call and not exactly thirty minutes after the issue time.
    /// </summary>
    public static FuseApprovalLeaseRecord Lease(string approvalRequestUid)
        => new(Uid("lease"), approvalRequestUid, "service-deployer", "{}", Now(), Now().AddMinutes(30), 3, 0, null, "proof");

    /// <summary>
    /// Each call makes a fresh provider key, which is also used as the manifest's provider key and
    /// as a later field. Tests can override the registration uid and the created time to control
    /// ordering.
    /// </summary>
    public static FuseProviderRegistrationRecord Provider(bool enabled = true, DateTime? createdUtc = null, string? providerRegistrationUid = null)
    {
        var providerKey = Uid("provider");
        var manifest = new FuseAdapterCapabilityManifest(
            Uid("manifest"), providerKey, "source-control", ["deployment.release"], ["inbound"], "oauth", ["repo"], ["sha"],
            "delivery-id", "hmac-sha256", "ens reference", "installation id", "none", false);
        return new FuseProviderRegistrationRecord(
            providerRegistrationUid ?? Uid("registration"), providerKey, "source-control", "webhook", "platform", manifest,
            enabled, providerKey, "", createdUtc ?? Now());
    }

    /// <summary>
    /// The binding refers to its provider through provider.ProviderRegistrationUid. The status
    /// defaults to "active", and tests pass "revoked" to get a binding the active lookup must skip.
    /// </summary>
    public static FuseTenantProviderBindingRecord Binding(
        string tenantUid, FuseProviderRegistrationRecord provider, string installationId, string status = "active", DateTime? createdUtc = null)
        => new(
            Uid("binding"), tenantUid, "dev", provider.ProviderRegistrationUid, installationId, "ens://t/dev/fuse/p/credential",
            "ens://t/dev/fuse/p/webhook", ["deployment.release"], ["inbound"], status, "admin", createdUtc ?? Now(), null, null);

    /// <summary>
    /// The caller supplies the tenant, provider key, installation id, binding uid and received
    /// time, which are the fields the inbox lists and summaries group and sort by. The external
    /// event id and the idempotency key are fresh on every call.
    /// </summary>
    public static FuseIntegrationInboxEventRecord InboxEvent(
        string tenantUid, string providerKey, string installationId, string bindingUid, DateTime receivedUtc)
        => new(
            Uid("inbox"), providerKey, bindingUid, Uid("external"), installationId, "/webhooks/provider", true, receivedUtc, null,
            "hash", "{}", Uid("idempotency"), FuseIntegrationEventStatus.Pending, 0, null, null, null, Uid("correlation"), null, tenantUid);

    /// <summary>
    /// Every attempt has a fresh idempotency key and a created time of Now(), and its status
    /// defaults to Pending.
    /// </summary>
    public static FuseApprovalNotificationAttemptRecord NotificationAttempt(
        string approvalRequestUid, string tenantUid, FuseApprovalNotificationAttemptStatus status = FuseApprovalNotificationAttemptStatus.Pending)
        => new(
            Uid("attempt"), approvalRequestUid, tenantUid, "email", "user-grace", "Grace Approver", "operator", "address-hash",
            "approval-requested", "{}", Uid("idempotency"), status, Now(), null, 0, null, null, null, Uid("correlation"), null);

    /// <summary>
    /// The last timestamp is Now() only when the status is Disabled and null otherwise. The token
    /// hash and app version are fixed values, which the upsert test then changes.
    /// </summary>
    public static FuseMobilePushDeviceRegistrationRecord Device(string tenantUid, string operatorUid, string deviceUid, FuseMobilePushDeviceRegistrationStatus status)
        => new(
            Uid("registration"), tenantUid, operatorUid, deviceUid, FuseMobilePushPlatform.Ios, Uid("installation"), "token-hash",
            "1.0.0", "dev", status, Now(), Now(), "user-ada", status == FuseMobilePushDeviceRegistrationStatus.Disabled ? Now() : null);
}
