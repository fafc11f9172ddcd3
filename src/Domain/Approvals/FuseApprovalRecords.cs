/*
 * Immutable data shapes for approval requests and their decisions, leases and audit trail, for
 * integration outbox and inbox events, for notification and push-device records, and for provider
 * setup. The records are positional and carry no behaviour. Their properties are init-only, so a
 * change means making a new instance, for example with a `with` expression. Decisions, leases,
 * audit entries and outbox events refer back to a request through ApprovalRequestUid. Tenant
 * bindings point at provider registrations through ProviderRegistrationUid. Statuses and levels
 * use the enums here, while many other codes, such as binding status and request kind, stay plain
 * strings.
 */
namespace Elveto.Fuse.Domain.Approvals;

/// <summary>
/// Enum members have no explicit values, so they number 0, 1, 2 in order; if a store keeps them as
/// numbers, reordering or inserting members changes what stored rows mean.
/// </summary>
public enum FuseApprovalRequestStatus
{
    Pending,
    Approved,
    Rejected
}

public enum FuseApprovalDecisionAction
{
    Approve,
    Reject
}

public enum FuseApprovalRiskLevel
{
    Low,
    Medium,
    High
}

public enum FuseRequesterIdentityType
{
    User,
    Service
}

/// <summary>
/// Integration events have only Pending and Processed; retries and failures show in the attempt
/// count, next attempt time, last error and dead-letter time on the event records instead of in a
/// status value.
/// </summary>
public enum FuseIntegrationEventStatus
{
    Pending,
    Processed
}

/// <summary>
/// Unlike integration events, a notification attempt records failure and dead-lettering in its
/// status as well as in its timestamps.
/// </summary>
public enum FuseApprovalNotificationAttemptStatus
{
    Pending,
    Sent,
    Failed,
    DeadLetter
}

public enum FuseMobilePushPlatform
{
    Ios,
    Android
}

public enum FuseMobilePushDeviceRegistrationStatus
{
    Active,
    Disabled
}

/// <summary>
/// SubjectUid and DisplayName refer to a user or a service depending on Type.
/// </summary>
public sealed record FuseRequesterIdentity(
    FuseRequesterIdentityType Type,
    string SubjectUid,
    string DisplayName);

/// <summary>
/// ExpiresUtc is nullable, so a request can exist with no expiry time; RequestedScope is a
/// read-only key-value map and MetadataJson is JSON kept as text.
/// </summary>
public sealed record FuseApprovalRequestRecord(
    string ApprovalRequestUid,
    string TenantUid,
    string ProductCode,
    string EnvironmentCode,
    string RequestKind,
    FuseApprovalRiskLevel RiskLevel,
    FuseRequesterIdentity Requester,
    string SubjectType,
    string SubjectUid,
    string Reason,
    FuseApprovalRequestStatus Status,
    DateTime CreatedUtc,
    DateTime UpdatedUtc,
    DateTime? ExpiresUtc,
    string CorrelationUid,
    IReadOnlyDictionary<string, string> RequestedScope,
    string MetadataJson);

/// <summary>
/// Action can only be Approve or Reject, while EvidenceRef and ProviderRevision are optional.
/// </summary>
public sealed record FuseApprovalDecisionRecord(
    string DecisionUid,
    string ApprovalRequestUid,
    FuseApprovalDecisionAction Action,
    string ActorUid,
    string ActorDisplayName,
    string Surface,
    string Rationale,
    string? EvidenceRef,
    string? ProviderRevision,
    DateTime DecidedUtc);

/// <summary>
/// UseCount and MaxUses are separate counters carried on the lease, and RevokedUtc is nullable;
/// ScopeJson and ProofHash are plain strings.
/// </summary>
public sealed record FuseApprovalLeaseRecord(
    string LeaseUid,
    string ApprovalRequestUid,
    string IssuedToIdentity,
    string ScopeJson,
    DateTime IssuedUtc,
    DateTime ExpiresUtc,
    int MaxUses,
    int UseCount,
    DateTime? RevokedUtc,
    string ProofHash);

/// <summary>
/// Id is a long, unlike the string uids elsewhere, and Action and Outcome are free strings rather
/// than enums.
/// </summary>
public sealed record FuseApprovalAuditRecord(
    long Id,
    string EventUid,
    string ApprovalRequestUid,
    string ActorUid,
    string Surface,
    string Action,
    string Outcome,
    string? Rationale,
    string? EvidenceRef,
    string CorrelationUid,
    string? TraceId,
    DateTime OccurredUtc);

/// <summary>
/// Each outbox event carries its own EventUid and IdempotencyKey, and PublishedUtc is nullable.
/// </summary>
public sealed record FuseIntegrationOutboxEventRecord(
    string OutboxUid,
    string EventUid,
    string SchemaVersion,
    string EventType,
    string AggregateType,
    string AggregateUid,
    string TenantUid,
    string SourceAreaCode,
    string SourceProductCode,
    string SourceSurface,
    string EnvironmentCode,
    string PayloadJson,
    string IdempotencyKey,
    string RoutingJson,
    DateTime OccurredUtc,
    DateTime? PublishedUtc,
    int AttemptCount,
    FuseIntegrationEventStatus Status,
    DateTime? NextAttemptUtc,
    string? LastError,
    DateTime? DeadLetterUtc,
    string CorrelationUid,
    string? TraceId);

/// <summary>
/// SignatureVerified records whether the webhook signature was verified; PayloadHash sits beside
/// the raw PayloadJson, and ResolvedTenantUid holds the tenant the event was mapped to.
/// </summary>
public sealed record FuseIntegrationInboxEventRecord(
    string InboxUid,
    string ProviderKey,
    string TenantProviderBindingUid,
    string ExternalEventId,
    string ExternalInstallationId,
    string RequestPath,
    bool SignatureVerified,
    DateTime ReceivedUtc,
    DateTime? ProcessedUtc,
    string PayloadHash,
    string PayloadJson,
    string IdempotencyKey,
    FuseIntegrationEventStatus Status,
    int AttemptCount,
    DateTime? NextAttemptUtc,
    string? LastError,
    DateTime? DeadLetterUtc,
    string CorrelationUid,
    string? TraceId,
    string ResolvedTenantUid);

/// <summary>
/// The Last fields describe one inbox event per tenant, provider and installation, and EventCount
/// gives the number of events in that group.
/// </summary>
public sealed record FuseProviderInboxLastEventSummaryRecord(
    string TenantUid,
    string ProviderKey,
    string ExternalInstallationId,
    string TenantProviderBindingUid,
    string LastInboxUid,
    string LastExternalEventId,
    string LastIdempotencyKey,
    FuseIntegrationEventStatus LastStatus,
    DateTime LastReceivedUtc,
    DateTime? LastProcessedUtc,
    int EventCount);

/// <summary>
/// IdempotencyKey lets a repeated send be matched to an existing attempt through the repository's
/// idempotency-key lookup.
/// </summary>
public sealed record FuseApprovalNotificationAttemptRecord(
    string NotificationAttemptUid,
    string ApprovalRequestUid,
    string TenantUid,
    string ChannelKey,
    string TargetUid,
    string TargetDisplayName,
    string TargetType,
    string DeliveryAddressHash,
    string TemplateKey,
    string PayloadJson,
    string IdempotencyKey,
    FuseApprovalNotificationAttemptStatus Status,
    DateTime CreatedUtc,
    DateTime? SentUtc,
    int AttemptCount,
    DateTime? NextAttemptUtc,
    string? LastError,
    DateTime? DeadLetterUtc,
    string CorrelationUid,
    string? TraceId);

/// <summary>
/// Status and DisabledUtc are separate fields, so a change to one is not reflected in the other.
/// </summary>
public sealed record FuseMobilePushDeviceRegistrationRecord(
    string RegistrationUid,
    string TenantUid,
    string OperatorUid,
    string DeviceUid,
    FuseMobilePushPlatform Platform,
    string InstallationId,
    string DeviceTokenHash,
    string AppVersion,
    string EnvironmentCode,
    FuseMobilePushDeviceRegistrationStatus Status,
    DateTime RegisteredUtc,
    DateTime UpdatedUtc,
    string RegisteredBy,
    DateTime? DisabledUtc);

/// <summary>
/// Capabilities are string lists and strings; MayHandlePlaintextSecretMaterial flags whether the
/// adapter may see unencrypted secret values.
/// </summary>
public sealed record FuseAdapterCapabilityManifest(
    string ManifestUid,
    string AdapterKey,
    string ProviderFamily,
    IReadOnlyList<string> SupportedRequestKinds,
    IReadOnlyList<string> SupportedDirections,
    string AuthModel,
    IReadOnlyList<string> RequiredScopes,
    IReadOnlyList<string> SupportedStaleStateFields,
    string IdempotencyStrategy,
    string WebhookSignatureStrategy,
    string SecretReferenceRequirements,
    string TenantBindingRequirements,
    string WriteBackSupport,
    bool MayHandlePlaintextSecretMaterial);

public sealed record FuseProviderRegistrationRecord(
    string ProviderRegistrationUid,
    string ProviderKey,
    string ProviderFamily,
    string AdapterType,
    string Owner,
    FuseAdapterCapabilityManifest CapabilityManifest,
    bool Enabled,
    string IngressRouteKey,
    string OperationalNotes,
    DateTime CreatedUtc);

/// <summary>
/// Credentials and the webhook secret are held as reference-key strings, and Status is a free
/// string rather than an enum.
/// </summary>
public sealed record FuseTenantProviderBindingRecord(
    string TenantProviderBindingUid,
    string TenantUid,
    string EnvironmentCode,
    string ProviderRegistrationUid,
    string ExternalInstallationId,
    string CredentialReferenceKey,
    string WebhookSecretReferenceKey,
    IReadOnlyList<string> EnabledRequestKinds,
    IReadOnlyList<string> EnabledDirections,
    string Status,
    string ApprovedBy,
    DateTime CreatedUtc,
    DateTime? LastRotatedUtc,
    DateTime? LastReviewedUtc);

/// <summary>
/// CachedSessionMaxAgeHours is a count of hours; Source and EffectiveUtc record where the policy
/// came from and when it takes effect.
/// </summary>
public sealed record FuseTenantOperatorPolicyRecord(
    string TenantUid,
    int CachedSessionMaxAgeHours,
    bool MicrosoftEntraEnabled,
    bool ContractorPasswordEnabled,
    bool BiometricUnlockRequiredForSavedSession,
    bool SignOutExpiredCachedSessions,
    IReadOnlyList<string> EnabledApprovalSurfaces,
    bool WatchApprovalsEnabled,
    string WatchApprovalMode,
    string Source,
    DateTime EffectiveUtc);
