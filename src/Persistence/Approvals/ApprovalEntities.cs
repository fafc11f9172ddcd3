/*
 * Maps the approval workflow, provider and adapter registration, tenant policy, integration outbox
 * and inbox, notification and push-device records to database tables through data-annotation
 * attributes. Each class maps to one table named by its Table attribute, and all but the audit
 * event use a string primary key of at most 128 characters. Rows refer to each other only through
 * plain string uid columns such as ApprovalRequestUid, TenantUid, ManifestUid and
 * ProviderRegistrationUid; no class has navigation properties, so joins and consistency between
 * tables are left to queries. Lists and structured data are kept as JSON text in jsonb columns.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Elveto.Fuse.Persistence.Approvals;

/// <summary>
/// Root record of an approval. Decision, lease, audit and notification rows carry its
/// ApprovalRequestUid, and none of them is constrained to it here, so they are linked by value
/// only.
/// </summary>
[Table("approval_requests")]
public sealed class FuseApprovalRequestEntity
{
    /// <summary>
    /// Starts as an empty string, so a caller must assign a uid before saving; two new rows left
    /// unassigned would share the same key and the second insert would conflict.
    /// </summary>
    [Key, MaxLength(128)]
    public string ApprovalRequestUid { get; set; } = string.Empty;

    [MaxLength(128)]
    public string TenantUid { get; set; } = string.Empty;

    [MaxLength(128)]
    public string ProductCode { get; set; } = string.Empty;

    [MaxLength(64)]
    public string EnvironmentCode { get; set; } = string.Empty;

    [MaxLength(128)]
    public string RequestKind { get; set; } = string.Empty;

    [MaxLength(32)]
    public string RiskLevel { get; set; } = string.Empty;

    [MaxLength(64)]
    public string RequesterIdentityType { get; set; } = string.Empty;

    [MaxLength(128)]
    public string RequesterUid { get; set; } = string.Empty;

    [MaxLength(256)]
    public string RequesterDisplayName { get; set; } = string.Empty;

    [MaxLength(128)]
    public string SubjectType { get; set; } = string.Empty;

    [MaxLength(128)]
    public string SubjectUid { get; set; } = string.Empty;

    [MaxLength(1024)]
    public string Reason { get; set; } = string.Empty;

    /// <summary>
    /// Free-form status text up to 128 characters. No set of allowed values is enforced by this
    /// mapping.
    /// </summary>
    [MaxLength(128)]
    public string Status { get; set; } = string.Empty;

    public DateTime CreatedUtc { get; set; }

    public DateTime UpdatedUtc { get; set; }

    /// <summary>
    /// Nullable, so a request can be stored with no expiry at all; null is written as SQL NULL
    /// rather than a sentinel date.
    /// </summary>
    public DateTime? ExpiresUtc { get; set; }

    [MaxLength(128)]
    public string CorrelationUid { get; set; } = string.Empty;

    /// <summary>
    /// The jsonb column type is PostgreSQL's binary JSON type, which rejects text that is not valid
    /// JSON. The "{}" default keeps a new row valid when no scope is supplied; an empty string
    /// would be rejected.
    /// </summary>
    [Column(TypeName = "jsonb")]
    public string RequestedScopeJson { get; set; } = "{}";

    [Column(TypeName = "jsonb")]
    public string MetadataJson { get; set; } = "{}";
}

/// <summary>
/// ApprovalRequestUid is not a key here, so any number of decision rows can share one request, for
/// example one per actor or per surface.
/// </summary>
[Table("approval_decisions")]
public sealed class FuseApprovalDecisionEntity
{
    [Key, MaxLength(128)]
    public string DecisionUid { get; set; } = string.Empty;

    [MaxLength(128)]
    public string ApprovalRequestUid { get; set; } = string.Empty;

    [MaxLength(32)]
    public string Action { get; set; } = string.Empty;

    [MaxLength(128)]
    public string ActorUid { get; set; } = string.Empty;

    [MaxLength(256)]
    public string ActorDisplayName { get; set; } = string.Empty;

    [MaxLength(64)]
    public string Surface { get; set; } = string.Empty;

    [MaxLength(1024)]
    public string Rationale { get; set; } = string.Empty;

    /// <summary>
    /// EvidenceRef and ProviderRevision are nullable and can be omitted, unlike the string columns
    /// above, which default to empty text.
    /// </summary>
    [MaxLength(512)]
    public string? EvidenceRef { get; set; }

    [MaxLength(128)]
    public string? ProviderRevision { get; set; }

    public DateTime DecidedUtc { get; set; }
}

/// <summary>
/// Lease rows also point to a request by ApprovalRequestUid without a uniqueness rule, so one
/// request can hold several leases.
/// </summary>
[Table("approval_leases")]
public sealed class FuseApprovalLeaseEntity
{
    [Key, MaxLength(128)]
    public string LeaseUid { get; set; } = string.Empty;

    [MaxLength(128)]
    public string ApprovalRequestUid { get; set; } = string.Empty;

    [MaxLength(128)]
    public string IssuedToIdentity { get; set; } = string.Empty;

    public DateTime IssuedUtc { get; set; }

    public DateTime ExpiresUtc { get; set; }

    /// <summary>
    /// MaxUses and UseCount are plain ints with no range attribute. Both are 0 on a new instance,
    /// and nothing in this mapping ties one to the other.
    /// </summary>
    public int MaxUses { get; set; }

    public int UseCount { get; set; }

    /// <summary>
    /// Null while no revocation time has been recorded. ExpiresUtc on this entity, by contrast, is
    /// required.
    /// </summary>
    public DateTime? RevokedUtc { get; set; }

    [Column(TypeName = "jsonb")]
    public string ScopeJson { get; set; } = "{}";

    [MaxLength(128)]
    public string ProofHash { get; set; } = string.Empty;
}

/// <summary>
/// Uses a numeric Id as its key instead of a string uid. EventUid is an ordinary column that this
/// mapping does not make unique.
/// </summary>
[Table("approval_audit_events")]
public sealed class FuseApprovalAuditEventEntity
{
    [Key]
    public long Id { get; set; }

    [MaxLength(128)]
    public string EventUid { get; set; } = string.Empty;

    [MaxLength(128)]
    public string ApprovalRequestUid { get; set; } = string.Empty;

    [MaxLength(128)]
    public string ActorUid { get; set; } = string.Empty;

    [MaxLength(64)]
    public string Surface { get; set; } = string.Empty;

    [MaxLength(64)]
    public string Action { get; set; } = string.Empty;

    [MaxLength(64)]
    public string Outcome { get; set; } = string.Empty;

    public DateTime OccurredUtc { get; set; }

    [MaxLength(128)]
    public string CorrelationUid { get; set; } = string.Empty;

    /// <summary>
    /// TraceId, Rationale and EvidenceRef are nullable, so an audit row can be written with only
    /// the required identifying and outcome fields.
    /// </summary>
    [MaxLength(64)]
    public string? TraceId { get; set; }

    [MaxLength(1024)]
    public string? Rationale { get; set; }

    [MaxLength(512)]
    public string? EvidenceRef { get; set; }
}

/// <summary>
/// Collection fields are JSON arrays that default to "[]", so a manifest with nothing listed still
/// holds valid jsonb. ManifestUid is the value that a provider registration stores in its own
/// ManifestUid column.
/// </summary>
[Table("adapter_capability_manifests")]
public sealed class FuseAdapterCapabilityManifestEntity
{
    [Key, MaxLength(128)]
    public string ManifestUid { get; set; } = string.Empty;

    [MaxLength(128)]
    public string AdapterKey { get; set; } = string.Empty;

    [MaxLength(128)]
    public string ProviderFamily { get; set; } = string.Empty;

    [Column(TypeName = "jsonb")]
    public string SupportedRequestKindsJson { get; set; } = "[]";

    [Column(TypeName = "jsonb")]
    public string SupportedDirectionsJson { get; set; } = "[]";

    [MaxLength(64)]
    public string AuthModel { get; set; } = string.Empty;

    [Column(TypeName = "jsonb")]
    public string RequiredScopesJson { get; set; } = "[]";

    [Column(TypeName = "jsonb")]
    public string SupportedStaleStateFieldsJson { get; set; } = "[]";

    [MaxLength(64)]
    public string IdempotencyStrategy { get; set; } = string.Empty;

    [MaxLength(64)]
    public string WebhookSignatureStrategy { get; set; } = string.Empty;

    [MaxLength(64)]
    public string SecretReferenceRequirements { get; set; } = string.Empty;

    [MaxLength(64)]
    public string TenantBindingRequirements { get; set; } = string.Empty;

    [MaxLength(32)]
    public string WriteBackSupport { get; set; } = string.Empty;

    /// <summary>
    /// Defaults to false on a new instance unless it is set explicitly.
    /// </summary>
    public bool MayHandlePlaintextSecretMaterial { get; set; }
}

/// <summary>
/// Enabled defaults to false, so a registration created without setting it is stored as disabled.
/// </summary>
[Table("provider_registrations")]
public sealed class FuseProviderRegistrationEntity
{
    [Key, MaxLength(128)]
    public string ProviderRegistrationUid { get; set; } = string.Empty;

    [MaxLength(128)]
    public string ProviderKey { get; set; } = string.Empty;

    [MaxLength(128)]
    public string ProviderFamily { get; set; } = string.Empty;

    [MaxLength(64)]
    public string AdapterType { get; set; } = string.Empty;

    [MaxLength(64)]
    public string Owner { get; set; } = string.Empty;

    [MaxLength(128)]
    public string ManifestUid { get; set; } = string.Empty;

    [MaxLength(32)]
    public string IngressRouteKey { get; set; } = string.Empty;

    public bool Enabled { get; set; }

    [MaxLength(1024)]
    public string OperationalNotes { get; set; } = string.Empty;

    public DateTime CreatedUtc { get; set; }
}

/// <summary>
/// Associates a TenantUid and EnvironmentCode with a ProviderRegistrationUid. Only the binding uid
/// is a key, so the same tenant, environment and provider combination can appear more than once.
/// </summary>
[Table("tenant_provider_bindings")]
public sealed class FuseTenantProviderBindingEntity
{
    [Key, MaxLength(128)]
    public string TenantProviderBindingUid { get; set; } = string.Empty;

    [MaxLength(128)]
    public string TenantUid { get; set; } = string.Empty;

    [MaxLength(64)]
    public string EnvironmentCode { get; set; } = string.Empty;

    [MaxLength(128)]
    public string ProviderRegistrationUid { get; set; } = string.Empty;

    [MaxLength(256)]
    public string ExternalInstallationId { get; set; } = string.Empty;

    [MaxLength(128)]
    public string CredentialReferenceKey { get; set; } = string.Empty;

    [MaxLength(128)]
    public string WebhookSecretReferenceKey { get; set; } = string.Empty;

    /// <summary>
    /// JSON arrays, with "[]" as the default so an unset binding holds valid jsonb.
    /// </summary>
    [Column(TypeName = "jsonb")]
    public string EnabledRequestKindsJson { get; set; } = "[]";

    [Column(TypeName = "jsonb")]
    public string EnabledDirectionsJson { get; set; } = "[]";

    [MaxLength(32)]
    public string Status { get; set; } = string.Empty;

    [MaxLength(256)]
    public string ApprovedBy { get; set; } = string.Empty;

    public DateTime CreatedUtc { get; set; }

    public DateTime? LastRotatedUtc { get; set; }

    public DateTime? LastReviewedUtc { get; set; }
}

/// <summary>
/// TenantUid is the primary key, so there is at most one policy row per tenant, and EffectiveUtc
/// describes that single row.
/// </summary>
[Table("tenant_operator_policies")]
public sealed class FuseTenantOperatorPolicyEntity
{
    [Key, MaxLength(128)]
    public string TenantUid { get; set; } = string.Empty;

    /// <summary>
    /// JSON array text that defaults to "[]", meaning no surfaces are listed.
    /// </summary>
    [Column(TypeName = "jsonb")]
    public string EnabledApprovalSurfacesJson { get; set; } = "[]";

    [MaxLength(32)]
    public string WatchApprovalMode { get; set; } = string.Empty;

    /// <summary>
    /// Plain int with no range check; it is 0 on a new instance.
    /// </summary>
    public int CachedSessionMaxAgeHours { get; set; }

    public bool MicrosoftEntraEnabled { get; set; }

    public bool ContractorPasswordEnabled { get; set; }

    public bool BiometricUnlockRequiredForSavedSession { get; set; }

    public bool SignOutExpiredCachedSessions { get; set; }

    public bool WatchApprovalsEnabled { get; set; }

    [MaxLength(256)]
    public string Source { get; set; } = string.Empty;

    public DateTime EffectiveUtc { get; set; }
}

/// <summary>
/// Outbox row. Retries are tracked through AttemptCount, NextAttemptUtc, LastError and
/// DeadLetterUtc, the same set of columns used by the inbox and notification-attempt entities.
/// </summary>
[Table("integration_outbox_events")]
public sealed class FuseIntegrationOutboxEventEntity
{
    [Key, MaxLength(128)]
    public string OutboxUid { get; set; } = string.Empty;

    [MaxLength(128)]
    public string EventUid { get; set; } = string.Empty;

    /// <summary>
    /// Holds at most 16 characters.
    /// </summary>
    [MaxLength(16)]
    public string SchemaVersion { get; set; } = string.Empty;

    [MaxLength(128)]
    public string EventType { get; set; } = string.Empty;

    [MaxLength(128)]
    public string AggregateType { get; set; } = string.Empty;

    [MaxLength(128)]
    public string AggregateUid { get; set; } = string.Empty;

    [MaxLength(128)]
    public string TenantUid { get; set; } = string.Empty;

    [MaxLength(64)]
    public string SourceAreaCode { get; set; } = string.Empty;

    [MaxLength(128)]
    public string SourceProductCode { get; set; } = string.Empty;

    [MaxLength(64)]
    public string SourceSurface { get; set; } = string.Empty;

    [MaxLength(64)]
    public string EnvironmentCode { get; set; } = string.Empty;

    [Column(TypeName = "jsonb")]
    public string PayloadJson { get; set; } = "{}";

    /// <summary>
    /// Stored as an ordinary column; this mapping does not declare it unique, so duplicate keys are
    /// not rejected at this level.
    /// </summary>
    [MaxLength(256)]
    public string IdempotencyKey { get; set; } = string.Empty;

    [Column(TypeName = "jsonb")]
    public string RoutingJson { get; set; } = "{}";

    [MaxLength(32)]
    public string Status { get; set; } = string.Empty;

    public DateTime OccurredUtc { get; set; }

    public DateTime? PublishedUtc { get; set; }

    public int AttemptCount { get; set; }

    public DateTime? NextAttemptUtc { get; set; }

    /// <summary>
    /// Capped at 2048 characters, so longer error text has to be shortened before saving.
    /// </summary>
    [MaxLength(2048)]
    public string? LastError { get; set; }

    public DateTime? DeadLetterUtc { get; set; }

    [MaxLength(64)]
    public string? TraceId { get; set; }

    [MaxLength(128)]
    public string CorrelationUid { get; set; } = string.Empty;
}

/// <summary>
/// Records events received from a provider. TenantProviderBindingUid and ResolvedTenantUid are
/// stored as separate columns, so the resolved tenant is kept on the row itself.
/// </summary>
[Table("integration_inbox_events")]
public sealed class FuseIntegrationInboxEventEntity
{
    [Key, MaxLength(128)]
    public string InboxUid { get; set; } = string.Empty;

    [MaxLength(128)]
    public string ProviderKey { get; set; } = string.Empty;

    [MaxLength(128)]
    public string TenantProviderBindingUid { get; set; } = string.Empty;

    [MaxLength(128)]
    public string ExternalEventId { get; set; } = string.Empty;

    [MaxLength(256)]
    public string ExternalInstallationId { get; set; } = string.Empty;

    [MaxLength(512)]
    public string RequestPath { get; set; } = string.Empty;

    /// <summary>
    /// Stored alongside the full PayloadJson.
    /// </summary>
    [MaxLength(128)]
    public string PayloadHash { get; set; } = string.Empty;

    [Column(TypeName = "jsonb")]
    public string PayloadJson { get; set; } = "{}";

    /// <summary>
    /// Defaults to false, so a row saved without setting it reads as unverified.
    /// </summary>
    public bool SignatureVerified { get; set; }

    [MaxLength(256)]
    public string IdempotencyKey { get; set; } = string.Empty;

    [MaxLength(32)]
    public string Status { get; set; } = string.Empty;

    public DateTime ReceivedUtc { get; set; }

    public DateTime? ProcessedUtc { get; set; }

    public int AttemptCount { get; set; }

    public DateTime? NextAttemptUtc { get; set; }

    [MaxLength(2048)]
    public string? LastError { get; set; }

    public DateTime? DeadLetterUtc { get; set; }

    [MaxLength(64)]
    public string? TraceId { get; set; }

    [MaxLength(128)]
    public string CorrelationUid { get; set; } = string.Empty;

    [MaxLength(128)]
    public string ResolvedTenantUid { get; set; } = string.Empty;
}

/// <summary>
/// One row per delivery attempt for a request. The retry columns mirror those on the outbox and
/// inbox entities, and PayloadJson defaults to "{}".
/// </summary>
[Table("approval_notification_attempts")]
public sealed class FuseApprovalNotificationAttemptEntity
{
    [Key, MaxLength(128)]
    public string NotificationAttemptUid { get; set; } = string.Empty;

    [MaxLength(128)]
    public string ApprovalRequestUid { get; set; } = string.Empty;

    [MaxLength(128)]
    public string TenantUid { get; set; } = string.Empty;

    [MaxLength(32)]
    public string ChannelKey { get; set; } = string.Empty;

    [MaxLength(128)]
    public string TargetUid { get; set; } = string.Empty;

    [MaxLength(256)]
    public string TargetDisplayName { get; set; } = string.Empty;

    [MaxLength(32)]
    public string TargetType { get; set; } = string.Empty;

    /// <summary>
    /// Holds a hash of at most 128 characters.
    /// </summary>
    [MaxLength(128)]
    public string DeliveryAddressHash { get; set; } = string.Empty;

    [MaxLength(64)]
    public string TemplateKey { get; set; } = string.Empty;

    [Column(TypeName = "jsonb")]
    public string PayloadJson { get; set; } = "{}";

    [MaxLength(256)]
    public string IdempotencyKey { get; set; } = string.Empty;

    [MaxLength(32)]
    public string Status { get; set; } = string.Empty;

    public DateTime CreatedUtc { get; set; }

    public DateTime? SentUtc { get; set; }

    public int AttemptCount { get; set; }

    public DateTime? NextAttemptUtc { get; set; }

    [MaxLength(2048)]
    public string? LastError { get; set; }

    public DateTime? DeadLetterUtc { get; set; }

    [MaxLength(64)]
    public string? TraceId { get; set; }

    [MaxLength(128)]
    public string CorrelationUid { get; set; } = string.Empty;
}

/// <summary>
/// Device registration row. DeviceUid is limited to 64 characters, and the device token is stored
/// as a hash in DeviceTokenHash.
/// </summary>
[Table("mobile_push_device_registrations")]
public sealed class FuseMobilePushDeviceRegistrationEntity
{
    [Key, MaxLength(128)]
    public string RegistrationUid { get; set; } = string.Empty;

    [MaxLength(128)]
    public string TenantUid { get; set; } = string.Empty;

    [MaxLength(128)]
    public string OperatorUid { get; set; } = string.Empty;

    [MaxLength(64)]
    public string DeviceUid { get; set; } = string.Empty;

    [MaxLength(32)]
    public string Platform { get; set; } = string.Empty;

    [MaxLength(256)]
    public string InstallationId { get; set; } = string.Empty;

    [MaxLength(256)]
    public string DeviceTokenHash { get; set; } = string.Empty;

    [MaxLength(64)]
    public string AppVersion { get; set; } = string.Empty;

    [MaxLength(64)]
    public string EnvironmentCode { get; set; } = string.Empty;

    [MaxLength(32)]
    public string Status { get; set; } = string.Empty;

    public DateTime RegisteredUtc { get; set; }

    public DateTime UpdatedUtc { get; set; }

    /// <summary>
    /// Null while no disable time has been recorded. RegisteredUtc and UpdatedUtc are always
    /// required.
    /// </summary>
    public DateTime? DisabledUtc { get; set; }

    [MaxLength(128)]
    public string RegisteredBy { get; set; } = string.Empty;
}
