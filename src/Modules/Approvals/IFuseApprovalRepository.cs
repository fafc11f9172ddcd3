/*
 * Storage contract for approvals and their provider integration data, returning the shared record
 * types. State-changing approval calls take the audit entry and outbox event together with the
 * change. That way the request, its history and the event to publish arrive in one call, and an
 * implementation can store them together. Single lookups return nullable records, and list calls
 * cap their results with take. Idempotency-key lookups let callers find an inbox event or
 * notification attempt that is already recorded before they write a new one.
 */
using Elveto.Fuse.Domain.Approvals;

namespace Elveto.Fuse.Modules.Approvals;

public interface IFuseApprovalRepository
{
    /// <summary>
    /// Callers build the creation audit entry and outbox event together with the new request before
    /// this call.
    /// </summary>
    Task<FuseApprovalRequestRecord> CreateRequestAsync(
        FuseApprovalRequestRecord request,
        FuseApprovalAuditRecord audit,
        FuseIntegrationOutboxEventRecord outboxEvent,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// A null status lists requests of every status; take defaults to 50.
    /// </summary>
    Task<IReadOnlyList<FuseApprovalRequestRecord>> ListRequestsAsync(
        FuseApprovalRequestStatus? status = null,
        int take = 50,
        CancellationToken cancellationToken = default);

    Task<FuseApprovalRequestRecord?> FindRequestAsync(string approvalRequestUid, CancellationToken cancellationToken = default);

    /// <summary>
    /// targetStatus names the status the request moves to, and lease is optional. The nullable
    /// result means callers must handle the case where no request is returned.
    /// </summary>
    Task<FuseApprovalRequestRecord?> DecideAsync(
        string approvalRequestUid,
        FuseApprovalDecisionRecord decision,
        FuseApprovalRequestStatus targetStatus,
        FuseApprovalAuditRecord audit,
        FuseIntegrationOutboxEventRecord outboxEvent,
        FuseApprovalLeaseRecord? lease,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<FuseApprovalDecisionRecord>> ListDecisionsAsync(string approvalRequestUid, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<FuseApprovalLeaseRecord>> ListLeasesAsync(string approvalRequestUid, CancellationToken cancellationToken = default);

    Task<FuseApprovalLeaseRecord?> FindLeaseAsync(string leaseUid, CancellationToken cancellationToken = default);

    /// <summary>
    /// Redeeming also passes an audit entry and an outbox event; callers must handle a null result,
    /// which means no lease was returned.
    /// </summary>
    Task<FuseApprovalLeaseRecord?> RedeemLeaseAsync(
        string leaseUid,
        FuseApprovalAuditRecord audit,
        FuseIntegrationOutboxEventRecord outboxEvent,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<FuseApprovalAuditRecord>> ListAuditAsync(string approvalRequestUid, CancellationToken cancellationToken = default);

    /// <summary>
    /// With a null aggregateUid the outbox is listed without that filter.
    /// </summary>
    Task<IReadOnlyList<FuseIntegrationOutboxEventRecord>> ListOutboxEventsAsync(string? aggregateUid = null, CancellationToken cancellationToken = default);

    Task<FuseProviderRegistrationRecord> RegisterProviderAsync(FuseProviderRegistrationRecord provider, CancellationToken cancellationToken = default);

    Task<FuseTenantProviderBindingRecord> CreateTenantProviderBindingAsync(FuseTenantProviderBindingRecord binding, CancellationToken cancellationToken = default);

    Task<FuseTenantOperatorPolicyRecord?> FindTenantOperatorPolicyAsync(string tenantUid, CancellationToken cancellationToken = default);

    /// <summary>
    /// Creates or replaces the tenant's policy and returns the stored record.
    /// </summary>
    Task<FuseTenantOperatorPolicyRecord> UpsertTenantOperatorPolicyAsync(FuseTenantOperatorPolicyRecord policy, CancellationToken cancellationToken = default);

    /// <summary>
    /// The lookup keys, provider key and external installation id, are the same two values an inbox
    /// event record carries.
    /// </summary>
    Task<FuseTenantProviderBindingRecord?> FindActiveTenantProviderBindingAsync(string providerKey, string externalInstallationId, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<FuseProviderRegistrationRecord>> ListProviderRegistrationsForTenantAsync(
        string tenantUid,
        int take = 100,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// This overload is tenant-scoped; the overload further down takes no tenant and filters only
    /// by provider key.
    /// </summary>
    Task<IReadOnlyList<FuseTenantProviderBindingRecord>> ListTenantProviderBindingsAsync(
        string tenantUid,
        string? providerKey = null,
        int take = 100,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<FuseIntegrationInboxEventRecord>> ListProviderInboxEventsAsync(
        string tenantUid,
        string? providerKey = null,
        string? externalInstallationId = null,
        int take = 100,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<FuseProviderInboxLastEventSummaryRecord>> ListProviderInboxLastEventSummariesAsync(
        string tenantUid,
        int take = 100,
        CancellationToken cancellationToken = default);

    Task<FuseIntegrationInboxEventRecord> RecordInboxEventAsync(
        FuseIntegrationInboxEventRecord inboxEvent,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Lets a caller check for an inbox event with the same idempotency key before recording a
    /// duplicate.
    /// </summary>
    Task<FuseIntegrationInboxEventRecord?> FindInboxEventByIdempotencyKeyAsync(
        string idempotencyKey,
        CancellationToken cancellationToken = default);

    Task<FuseIntegrationInboxEventRecord?> MarkInboxEventProcessedAsync(
        string inboxUid,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<FuseProviderRegistrationRecord>> ListProviderRegistrationsAsync(CancellationToken cancellationToken = default);

    Task<IReadOnlyList<FuseTenantProviderBindingRecord>> ListTenantProviderBindingsAsync(
        string? providerKey = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// take defaults to 250 here, more than the 100 of the tenant-scoped inbox listing.
    /// </summary>
    Task<IReadOnlyList<FuseIntegrationInboxEventRecord>> ListInboxEventsAsync(
        string? providerKey = null,
        int take = 250,
        CancellationToken cancellationToken = default);

    Task<FuseApprovalNotificationAttemptRecord> RecordNotificationAttemptAsync(
        FuseApprovalNotificationAttemptRecord attempt,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Lets a caller find an attempt with the same idempotency key before recording another send.
    /// </summary>
    Task<FuseApprovalNotificationAttemptRecord?> FindNotificationAttemptByIdempotencyKeyAsync(
        string idempotencyKey,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Every filter is optional, and a null filter is not applied.
    /// </summary>
    Task<IReadOnlyList<FuseApprovalNotificationAttemptRecord>> ListNotificationAttemptsAsync(
        string? approvalRequestUid = null,
        string? tenantUid = null,
        FuseApprovalNotificationAttemptStatus? status = null,
        int take = 100,
        CancellationToken cancellationToken = default);

    Task<FuseApprovalNotificationAttemptRecord?> MarkNotificationAttemptSentAsync(
        string notificationAttemptUid,
        DateTime sentUtc,
        string? traceId = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// nextAttemptUtc schedules a retry and deadLetter marks the attempt dead-lettered; the
    /// defaults mean no retry time and no dead-lettering.
    /// </summary>
    Task<FuseApprovalNotificationAttemptRecord?> MarkNotificationAttemptFailedAsync(
        string notificationAttemptUid,
        string error,
        DateTime? nextAttemptUtc = null,
        bool deadLetter = false,
        CancellationToken cancellationToken = default);

    Task<FuseMobilePushDeviceRegistrationRecord> UpsertMobilePushDeviceRegistrationAsync(
        FuseMobilePushDeviceRegistrationRecord registration,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Disabled registrations are left out unless includeDisabled is true, and operatorUid narrows
    /// the list to one operator.
    /// </summary>
    Task<IReadOnlyList<FuseMobilePushDeviceRegistrationRecord>> ListMobilePushDeviceRegistrationsAsync(
        string tenantUid,
        string? operatorUid = null,
        bool includeDisabled = false,
        int take = 100,
        CancellationToken cancellationToken = default);
}
