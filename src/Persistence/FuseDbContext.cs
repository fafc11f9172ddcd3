/*
 * Maps fourteen entity types onto tables in a single relational schema with Entity Framework Core.
 * The entities cover approval requests with their decisions, leases, audit events and notification
 * attempts, plus adapter manifests, provider registrations, tenant bindings, operator policies,
 * integration outbox and inbox queues, push device registrations, and encrypted secret storage.
 * Each table property returns the context's set for its entity type. OnModelCreating fixes every
 * table name, snake_case column name, key, length cap, JSON column and index. Rows point at one
 * another through uid columns such as approval_request_uid, and these are indexed where lookups go
 * through them. By default EF Core builds this model once per context type and caches it, not once
 * per instance.
 */
using Elveto.Fuse.Persistence.Approvals;
using Elveto.Fuse.Persistence.Secrets;
using Microsoft.EntityFrameworkCore;

namespace Elveto.Fuse.Persistence;

/// <summary>
/// Relational persistence context for Elveto Fuse.
/// </summary>
public sealed class FuseDbContext : DbContext
{
    /// <summary>
    /// Default schema used by Fuse-owned tables.
    /// </summary>
    public const string Schema = "fuse";

    /// <summary>
    /// Initializes a new <see cref="FuseDbContext"/> database context.
    /// </summary>
    /// <param name="options">Database context options.</param>
    public FuseDbContext(DbContextOptions<FuseDbContext> options)
        : base(options)
    {
    }

    /// <summary>
    /// Gets the approval request table.
    /// </summary>
    public DbSet<FuseApprovalRequestEntity> ApprovalRequests => Set<FuseApprovalRequestEntity>();

    /// <summary>
    /// Gets the approval decision table.
    /// </summary>
    public DbSet<FuseApprovalDecisionEntity> ApprovalDecisions => Set<FuseApprovalDecisionEntity>();

    /// <summary>
    /// Gets the approval lease table.
    /// </summary>
    public DbSet<FuseApprovalLeaseEntity> ApprovalLeases => Set<FuseApprovalLeaseEntity>();

    /// <summary>
    /// Gets the approval audit event table.
    /// </summary>
    public DbSet<FuseApprovalAuditEventEntity> ApprovalAuditEvents => Set<FuseApprovalAuditEventEntity>();

    /// <summary>
    /// Gets the adapter capability manifest table.
    /// </summary>
    public DbSet<FuseAdapterCapabilityManifestEntity> AdapterCapabilityManifests => Set<FuseAdapterCapabilityManifestEntity>();

    /// <summary>
    /// Gets the provider registration table.
    /// </summary>
    public DbSet<FuseProviderRegistrationEntity> ProviderRegistrations => Set<FuseProviderRegistrationEntity>();

    /// <summary>
    /// Gets the tenant provider binding table.
    /// </summary>
    public DbSet<FuseTenantProviderBindingEntity> TenantProviderBindings => Set<FuseTenantProviderBindingEntity>();

    /// <summary>
    /// Gets the tenant operator policy table.
    /// </summary>
    public DbSet<FuseTenantOperatorPolicyEntity> TenantOperatorPolicies => Set<FuseTenantOperatorPolicyEntity>();

    /// <summary>
    /// Gets the integration outbox event table.
    /// </summary>
    public DbSet<FuseIntegrationOutboxEventEntity> IntegrationOutboxEvents => Set<FuseIntegrationOutboxEventEntity>();

    /// <summary>
    /// Gets the integration inbox event table.
    /// </summary>
    public DbSet<FuseIntegrationInboxEventEntity> IntegrationInboxEvents => Set<FuseIntegrationInboxEventEntity>();

    /// <summary>
    /// Gets the approval notification attempt table.
    /// </summary>
    public DbSet<FuseApprovalNotificationAttemptEntity> ApprovalNotificationAttempts => Set<FuseApprovalNotificationAttemptEntity>();

    /// <summary>
    /// Gets the mobile push device registration table.
    /// </summary>
    public DbSet<FuseMobilePushDeviceRegistrationEntity> MobilePushDeviceRegistrations => Set<FuseMobilePushDeviceRegistrationEntity>();

    /// <summary>
    /// Gets the secret catalog metadata table.
    /// </summary>
    public DbSet<FuseSecretCatalogMetadataEntity> SecretCatalogMetadata => Set<FuseSecretCatalogMetadataEntity>();

    /// <summary>
    /// Gets the encrypted secret values table.
    /// </summary>
    public DbSet<FuseSecretEncryptedValueEntity> SecretEncryptedValues => Set<FuseSecretEncryptedValueEntity>();

    /// <inheritdoc />
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // No ToTable call below names a schema, so every table lands in the schema held by Schema.
        // Changing that constant moves all fourteen tables and needs a matching migration.
        modelBuilder.HasDefaultSchema(Schema);

        // Approval requests are keyed by approval_request_uid. Decisions, leases, audit events and
        // notification attempts carry the same value in their own approval_request_uid columns,
        // each capped at 64 characters, so those lengths must change together.
        modelBuilder.Entity<FuseApprovalRequestEntity>(entity =>
        {
            entity.ToTable("approval_requests");
            entity.HasKey(row => row.ApprovalRequestUid);

            // HasMaxLength becomes part of the string column's type, and IsRequired makes the
            // column NOT NULL. EF Core does not check the length before SaveChanges, so the
            // database column is what enforces the cap. For example, a 65-character uid here fails
            // when the row is written, not when it is assigned.
            entity.Property(row => row.ApprovalRequestUid).HasColumnName("approval_request_uid").HasMaxLength(64).IsRequired();
            entity.Property(row => row.TenantUid).HasColumnName("tenant_uid").HasMaxLength(64).IsRequired();
            entity.Property(row => row.ProductCode).HasColumnName("product_code").HasMaxLength(16).IsRequired();
            entity.Property(row => row.EnvironmentCode).HasColumnName("environment_code").HasMaxLength(32).IsRequired();
            entity.Property(row => row.RequestKind).HasColumnName("request_kind").HasMaxLength(128).IsRequired();
            entity.Property(row => row.RiskLevel).HasColumnName("risk_level").HasMaxLength(32).IsRequired();
            entity.Property(row => row.RequesterIdentityType).HasColumnName("requester_identity_type").HasMaxLength(32).IsRequired();
            entity.Property(row => row.RequesterUid).HasColumnName("requester_uid").HasMaxLength(128).IsRequired();
            entity.Property(row => row.RequesterDisplayName).HasColumnName("requester_display_name").HasMaxLength(256).IsRequired();
            entity.Property(row => row.SubjectType).HasColumnName("subject_type").HasMaxLength(96).IsRequired();
            entity.Property(row => row.SubjectUid).HasColumnName("subject_uid").HasMaxLength(128).IsRequired();
            entity.Property(row => row.Reason).HasColumnName("reason").HasMaxLength(2048).IsRequired();
            entity.Property(row => row.Status).HasColumnName("status").HasMaxLength(32).IsRequired();
            // Properties mapped without IsRequired, like these timestamps, take their nullability
            // from the entity's own property type. Making one nullable on the entity makes the
            // column nullable in the next migration.
            entity.Property(row => row.CreatedUtc).HasColumnName("created_utc");
            entity.Property(row => row.UpdatedUtc).HasColumnName("updated_utc");
            entity.Property(row => row.ExpiresUtc).HasColumnName("expires_utc");
            entity.Property(row => row.CorrelationUid).HasColumnName("correlation_uid").HasMaxLength(64).IsRequired();
            // The column type is passed to the provider exactly as written, so the database in use
            // must understand jsonb. No length cap applies to these JSON columns, unlike the
            // varchar-style fields above.
            entity.Property(row => row.RequestedScopeJson).HasColumnName("requested_scope_json").HasColumnType("jsonb").IsRequired();
            entity.Property(row => row.MetadataJson).HasColumnName("metadata_json").HasColumnType("jsonb").IsRequired();

            // Column order in a composite index matters. A query with tenant_uid and status fixed
            // and ordered by created_utc can walk this index from its leading columns. A query
            // filtering on status alone has no leading tenant_uid value to seek on.
            entity.HasIndex(row => new { row.TenantUid, row.Status, row.CreatedUtc });
            // This index and the next are non-unique, so many requests may share one request_kind
            // or one correlation_uid.
            entity.HasIndex(row => row.RequestKind);
            entity.HasIndex(row => row.CorrelationUid);
        });

        // Decisions have their own key. Because approval_request_uid is not unique here, one
        // request can collect any number of decision rows.
        modelBuilder.Entity<FuseApprovalDecisionEntity>(entity =>
        {
            entity.ToTable("approval_decisions");
            entity.HasKey(row => row.DecisionUid);

            entity.Property(row => row.DecisionUid).HasColumnName("decision_uid").HasMaxLength(64).IsRequired();
            entity.Property(row => row.ApprovalRequestUid).HasColumnName("approval_request_uid").HasMaxLength(64).IsRequired();
            entity.Property(row => row.Action).HasColumnName("action").HasMaxLength(32).IsRequired();
            entity.Property(row => row.ActorUid).HasColumnName("actor_uid").HasMaxLength(128).IsRequired();
            entity.Property(row => row.ActorDisplayName).HasColumnName("actor_display_name").HasMaxLength(256).IsRequired();
            entity.Property(row => row.Surface).HasColumnName("surface").HasMaxLength(32).IsRequired();
            entity.Property(row => row.Rationale).HasColumnName("rationale").HasMaxLength(2048).IsRequired();
            entity.Property(row => row.EvidenceRef).HasColumnName("evidence_ref").HasMaxLength(1024);
            entity.Property(row => row.ProviderRevision).HasColumnName("provider_revision").HasMaxLength(256);
            entity.Property(row => row.DecidedUtc).HasColumnName("decided_utc");

            // Within one request, rows are ordered by decided_utc in this index, so reading a
            // request's decisions in time order needs no separate sort.
            entity.HasIndex(row => new { row.ApprovalRequestUid, row.DecidedUtc });
        });

        // Leases are keyed by lease_uid, and several leases may reference the same approval
        // request.
        modelBuilder.Entity<FuseApprovalLeaseEntity>(entity =>
        {
            entity.ToTable("approval_leases");
            entity.HasKey(row => row.LeaseUid);

            entity.Property(row => row.LeaseUid).HasColumnName("lease_uid").HasMaxLength(64).IsRequired();
            entity.Property(row => row.ApprovalRequestUid).HasColumnName("approval_request_uid").HasMaxLength(64).IsRequired();
            entity.Property(row => row.IssuedToIdentity).HasColumnName("issued_to_identity").HasMaxLength(128).IsRequired();
            entity.Property(row => row.ScopeJson).HasColumnName("scope_json").HasColumnType("jsonb").IsRequired();
            entity.Property(row => row.IssuedUtc).HasColumnName("issued_utc");
            entity.Property(row => row.ExpiresUtc).HasColumnName("expires_utc");
            // max_uses and use_count are independent integer-style columns with no check
            // constraint tying them together. Keeping use_count within max_uses is left to
            // whatever code updates the row.
            entity.Property(row => row.MaxUses).HasColumnName("max_uses");
            entity.Property(row => row.UseCount).HasColumnName("use_count");
            // revoked_utc carries no IsRequired, so whether a lease can lack a revocation time
            // depends on the entity property type.
            entity.Property(row => row.RevokedUtc).HasColumnName("revoked_utc");
            entity.Property(row => row.ProofHash).HasColumnName("proof_hash").HasMaxLength(128).IsRequired();

            // Seeking on approval_request_uid and then ranging over expires_utc lets a query find
            // a request's leases by expiry without scanning other requests.
            entity.HasIndex(row => new { row.ApprovalRequestUid, row.ExpiresUtc });
        });

        // Audit events use a separate Id column as the primary key, and event_uid is made unique
        // through an index instead.
        modelBuilder.Entity<FuseApprovalAuditEventEntity>(entity =>
        {
            entity.ToTable("approval_audit_events");
            entity.HasKey(row => row.Id);

            entity.Property(row => row.Id).HasColumnName("id");
            entity.Property(row => row.EventUid).HasColumnName("event_uid").HasMaxLength(64).IsRequired();
            entity.Property(row => row.ApprovalRequestUid).HasColumnName("approval_request_uid").HasMaxLength(64).IsRequired();
            entity.Property(row => row.ActorUid).HasColumnName("actor_uid").HasMaxLength(128).IsRequired();
            entity.Property(row => row.Surface).HasColumnName("surface").HasMaxLength(32).IsRequired();
            entity.Property(row => row.Action).HasColumnName("action").HasMaxLength(64).IsRequired();
            entity.Property(row => row.Outcome).HasColumnName("outcome").HasMaxLength(32).IsRequired();
            // rationale, evidence_ref and trace_id are capped but not marked required, unlike the
            // identity and outcome columns around them.
            entity.Property(row => row.Rationale).HasColumnName("rationale").HasMaxLength(2048);
            entity.Property(row => row.EvidenceRef).HasColumnName("evidence_ref").HasMaxLength(1024);
            entity.Property(row => row.CorrelationUid).HasColumnName("correlation_uid").HasMaxLength(64).IsRequired();
            entity.Property(row => row.TraceId).HasColumnName("trace_id").HasMaxLength(128);
            entity.Property(row => row.OccurredUtc).HasColumnName("occurred_utc");

            // This index returns one request's audit trail ordered by occurred_utc.
            entity.HasIndex(row => new { row.ApprovalRequestUid, row.OccurredUtc });
            // A second row whose event_uid matches an existing one makes SaveChanges throw a
            // DbUpdateException, even though its Id differs. Writing the same event twice is
            // therefore rejected rather than duplicated.
            entity.HasIndex(row => row.EventUid).IsUnique();
        });

        // Manifests are keyed by manifest_uid, while adapter_key is kept unique on its own.
        modelBuilder.Entity<FuseAdapterCapabilityManifestEntity>(entity =>
        {
            entity.ToTable("adapter_capability_manifests");
            entity.HasKey(row => row.ManifestUid);

            entity.Property(row => row.ManifestUid).HasColumnName("manifest_uid").HasMaxLength(64).IsRequired();
            entity.Property(row => row.AdapterKey).HasColumnName("adapter_key").HasMaxLength(128).IsRequired();
            entity.Property(row => row.ProviderFamily).HasColumnName("provider_family").HasMaxLength(96).IsRequired();
            // The supported kinds, directions, scopes and stale-state fields are stored as JSON
            // documents, not as child tables, so the database sees each list as one value.
            entity.Property(row => row.SupportedRequestKindsJson).HasColumnName("supported_request_kinds_json").HasColumnType("jsonb").IsRequired();
            entity.Property(row => row.SupportedDirectionsJson).HasColumnName("supported_directions_json").HasColumnType("jsonb").IsRequired();
            entity.Property(row => row.AuthModel).HasColumnName("auth_model").HasMaxLength(128).IsRequired();
            entity.Property(row => row.RequiredScopesJson).HasColumnName("required_scopes_json").HasColumnType("jsonb").IsRequired();
            entity.Property(row => row.SupportedStaleStateFieldsJson).HasColumnName("supported_stale_state_fields_json").HasColumnType("jsonb").IsRequired();
            entity.Property(row => row.IdempotencyStrategy).HasColumnName("idempotency_strategy").HasMaxLength(512).IsRequired();
            entity.Property(row => row.WebhookSignatureStrategy).HasColumnName("webhook_signature_strategy").HasMaxLength(512).IsRequired();
            entity.Property(row => row.SecretReferenceRequirements).HasColumnName("secret_reference_requirements").HasMaxLength(512).IsRequired();
            entity.Property(row => row.TenantBindingRequirements).HasColumnName("tenant_binding_requirements").HasMaxLength(512).IsRequired();
            entity.Property(row => row.WriteBackSupport).HasColumnName("write_back_support").HasMaxLength(64).IsRequired();
            // This flag maps to its own boolean-style column, and its nullability follows the
            // entity property.
            entity.Property(row => row.MayHandlePlaintextSecretMaterial).HasColumnName("may_handle_plaintext_secret_material");
            // Two manifests with different manifest_uid values but the same adapter_key cannot
            // both be saved, because the second insert violates this unique index.
            entity.HasIndex(row => row.AdapterKey).IsUnique();
        });

        // Provider registrations are keyed by their own uid and reference a manifest through
        // manifest_uid.
        modelBuilder.Entity<FuseProviderRegistrationEntity>(entity =>
        {
            entity.ToTable("provider_registrations");
            entity.HasKey(row => row.ProviderRegistrationUid);

            entity.Property(row => row.ProviderRegistrationUid).HasColumnName("provider_registration_uid").HasMaxLength(64).IsRequired();
            entity.Property(row => row.ProviderKey).HasColumnName("provider_key").HasMaxLength(128).IsRequired();
            entity.Property(row => row.ProviderFamily).HasColumnName("provider_family").HasMaxLength(96).IsRequired();
            entity.Property(row => row.AdapterType).HasColumnName("adapter_type").HasMaxLength(128).IsRequired();
            entity.Property(row => row.Owner).HasColumnName("owner").HasMaxLength(256).IsRequired();
            entity.Property(row => row.ManifestUid).HasColumnName("manifest_uid").HasMaxLength(64).IsRequired();
            entity.Property(row => row.Enabled).HasColumnName("enabled");
            entity.Property(row => row.IngressRouteKey).HasColumnName("ingress_route_key").HasMaxLength(128).IsRequired();
            entity.Property(row => row.OperationalNotes).HasColumnName("operational_notes").HasMaxLength(2048).IsRequired();
            entity.Property(row => row.CreatedUtc).HasColumnName("created_utc");
            // provider_key must be distinct across all registrations. The manifest_uid index is
            // non-unique, so several registrations may share one manifest.
            entity.HasIndex(row => row.ProviderKey).IsUnique();
            entity.HasIndex(row => row.ManifestUid);
        });

        // Tenant provider bindings tie a tenant and environment to one provider registration.
        modelBuilder.Entity<FuseTenantProviderBindingEntity>(entity =>
        {
            entity.ToTable("tenant_provider_bindings");
            entity.HasKey(row => row.TenantProviderBindingUid);

            entity.Property(row => row.TenantProviderBindingUid).HasColumnName("tenant_provider_binding_uid").HasMaxLength(64).IsRequired();
            entity.Property(row => row.TenantUid).HasColumnName("tenant_uid").HasMaxLength(64).IsRequired();
            entity.Property(row => row.EnvironmentCode).HasColumnName("environment_code").HasMaxLength(32).IsRequired();
            entity.Property(row => row.ProviderRegistrationUid).HasColumnName("provider_registration_uid").HasMaxLength(64).IsRequired();
            entity.Property(row => row.ExternalInstallationId).HasColumnName("external_installation_id").HasMaxLength(256).IsRequired();
            entity.Property(row => row.CredentialReferenceKey).HasColumnName("credential_reference_key").HasMaxLength(256).IsRequired();
            entity.Property(row => row.WebhookSecretReferenceKey).HasColumnName("webhook_secret_reference_key").HasMaxLength(256).IsRequired();
            entity.Property(row => row.EnabledRequestKindsJson).HasColumnName("enabled_request_kinds_json").HasColumnType("jsonb").IsRequired();
            entity.Property(row => row.EnabledDirectionsJson).HasColumnName("enabled_directions_json").HasColumnType("jsonb").IsRequired();
            entity.Property(row => row.Status).HasColumnName("status").HasMaxLength(32).IsRequired();
            entity.Property(row => row.ApprovedBy).HasColumnName("approved_by").HasMaxLength(256).IsRequired();
            entity.Property(row => row.CreatedUtc).HasColumnName("created_utc");
            entity.Property(row => row.LastRotatedUtc).HasColumnName("last_rotated_utc");
            entity.Property(row => row.LastReviewedUtc).HasColumnName("last_reviewed_utc");
            // This composite index is not unique, so nothing here stops a tenant from binding the
            // same registration twice in one environment. Lookups that fix tenant_uid, then
            // environment_code, then provider_registration_uid can seek directly on it.
            entity.HasIndex(row => new { row.TenantUid, row.EnvironmentCode, row.ProviderRegistrationUid });
            // Several bindings may share an external_installation_id, since this index is
            // non-unique.
            entity.HasIndex(row => row.ExternalInstallationId);
        });

        // Operator policies are keyed directly by tenant_uid, so a tenant has at most one policy
        // row. Inserting a second policy for the same tenant conflicts on the primary key.
        modelBuilder.Entity<FuseTenantOperatorPolicyEntity>(entity =>
        {
            entity.ToTable("tenant_operator_policies");
            entity.HasKey(row => row.TenantUid);

            entity.Property(row => row.TenantUid).HasColumnName("tenant_uid").HasMaxLength(64).IsRequired();
            entity.Property(row => row.CachedSessionMaxAgeHours).HasColumnName("cached_session_max_age_hours");
            entity.Property(row => row.MicrosoftEntraEnabled).HasColumnName("microsoft_entra_enabled");
            entity.Property(row => row.ContractorPasswordEnabled).HasColumnName("contractor_password_enabled");
            entity.Property(row => row.BiometricUnlockRequiredForSavedSession).HasColumnName("biometric_unlock_required_for_saved_session");
            entity.Property(row => row.SignOutExpiredCachedSessions).HasColumnName("sign_out_expired_cached_sessions");
            // The enabled approval surfaces are kept as a JSON list, while the other switches each
            // get their own column.
            entity.Property(row => row.EnabledApprovalSurfacesJson).HasColumnName("enabled_approval_surfaces_json").HasColumnType("jsonb").IsRequired();
            entity.Property(row => row.WatchApprovalsEnabled).HasColumnName("watch_approvals_enabled");
            entity.Property(row => row.WatchApprovalMode).HasColumnName("watch_approval_mode").HasMaxLength(64).IsRequired();
            entity.Property(row => row.Source).HasColumnName("source").HasMaxLength(128).IsRequired();
            entity.Property(row => row.EffectiveUtc).HasColumnName("effective_utc");
        });

        // Outbox events carry their own outbox_uid key plus two separately unique columns.
        modelBuilder.Entity<FuseIntegrationOutboxEventEntity>(entity =>
        {
            entity.ToTable("integration_outbox_events");
            entity.HasKey(row => row.OutboxUid);

            entity.Property(row => row.OutboxUid).HasColumnName("outbox_uid").HasMaxLength(64).IsRequired();
            entity.Property(row => row.EventUid).HasColumnName("event_uid").HasMaxLength(64).IsRequired();
            entity.Property(row => row.SchemaVersion).HasColumnName("schema_version").HasMaxLength(16).IsRequired();
            entity.Property(row => row.EventType).HasColumnName("event_type").HasMaxLength(160).IsRequired();
            entity.Property(row => row.AggregateType).HasColumnName("aggregate_type").HasMaxLength(96).IsRequired();
            entity.Property(row => row.AggregateUid).HasColumnName("aggregate_uid").HasMaxLength(128).IsRequired();
            entity.Property(row => row.TenantUid).HasColumnName("tenant_uid").HasMaxLength(64).IsRequired();
            entity.Property(row => row.SourceAreaCode).HasColumnName("source_area_code").HasMaxLength(16).IsRequired();
            entity.Property(row => row.SourceProductCode).HasColumnName("source_product_code").HasMaxLength(16).IsRequired();
            entity.Property(row => row.SourceSurface).HasColumnName("source_surface").HasMaxLength(32).IsRequired();
            entity.Property(row => row.EnvironmentCode).HasColumnName("environment_code").HasMaxLength(32).IsRequired();
            // payload_json and routing_json are both required jsonb values, so an empty payload
            // must still be stored as some JSON text, not as null.
            entity.Property(row => row.PayloadJson).HasColumnName("payload_json").HasColumnType("jsonb").IsRequired();
            entity.Property(row => row.IdempotencyKey).HasColumnName("idempotency_key").HasMaxLength(256).IsRequired();
            entity.Property(row => row.RoutingJson).HasColumnName("routing_json").HasColumnType("jsonb").IsRequired();
            entity.Property(row => row.OccurredUtc).HasColumnName("occurred_utc");
            entity.Property(row => row.PublishedUtc).HasColumnName("published_utc");
            entity.Property(row => row.AttemptCount).HasColumnName("attempt_count");
            entity.Property(row => row.Status).HasColumnName("status").HasMaxLength(32).IsRequired();
            entity.Property(row => row.NextAttemptUtc).HasColumnName("next_attempt_utc");
            // last_error is capped at 4096 characters. A longer message has to be shortened before
            // saving, or the database rejects the row.
            entity.Property(row => row.LastError).HasColumnName("last_error").HasMaxLength(4096);
            entity.Property(row => row.DeadLetterUtc).HasColumnName("dead_letter_utc");
            entity.Property(row => row.CorrelationUid).HasColumnName("correlation_uid").HasMaxLength(64).IsRequired();
            entity.Property(row => row.TraceId).HasColumnName("trace_id").HasMaxLength(128);
            // event_uid and idempotency_key are each unique across the whole table. For example,
            // two rows with different outbox_uid values but the same idempotency_key cannot both
            // be saved, because the second insert fails.
            entity.HasIndex(row => row.EventUid).IsUnique();
            entity.HasIndex(row => row.IdempotencyKey).IsUnique();
            // With status fixed first and next_attempt_utc second, a query for rows in one status
            // whose next attempt is due can range-scan this index.
            entity.HasIndex(row => new { row.Status, row.NextAttemptUtc });
            // This index gathers all outbox rows for one aggregate type and uid.
            entity.HasIndex(row => new { row.AggregateType, row.AggregateUid });
        });

        // Inbox events record external deliveries keyed by inbox_uid.
        modelBuilder.Entity<FuseIntegrationInboxEventEntity>(entity =>
        {
            entity.ToTable("integration_inbox_events");
            entity.HasKey(row => row.InboxUid);

            entity.Property(row => row.InboxUid).HasColumnName("inbox_uid").HasMaxLength(64).IsRequired();
            entity.Property(row => row.ProviderKey).HasColumnName("provider_key").HasMaxLength(128).IsRequired();
            entity.Property(row => row.TenantProviderBindingUid).HasColumnName("tenant_provider_binding_uid").HasMaxLength(64).IsRequired();
            entity.Property(row => row.ExternalEventId).HasColumnName("external_event_id").HasMaxLength(256).IsRequired();
            entity.Property(row => row.ExternalInstallationId).HasColumnName("external_installation_id").HasMaxLength(256).IsRequired();
            entity.Property(row => row.RequestPath).HasColumnName("request_path").HasMaxLength(512).IsRequired();
            // signature_verified and the processing timestamps are plain columns with no
            // constraint linking them to status.
            entity.Property(row => row.SignatureVerified).HasColumnName("signature_verified");
            entity.Property(row => row.ReceivedUtc).HasColumnName("received_utc");
            entity.Property(row => row.ProcessedUtc).HasColumnName("processed_utc");
            entity.Property(row => row.PayloadHash).HasColumnName("payload_hash").HasMaxLength(128).IsRequired();
            entity.Property(row => row.PayloadJson).HasColumnName("payload_json").HasColumnType("jsonb").IsRequired();
            entity.Property(row => row.IdempotencyKey).HasColumnName("idempotency_key").HasMaxLength(256).IsRequired();
            entity.Property(row => row.Status).HasColumnName("status").HasMaxLength(32).IsRequired();
            entity.Property(row => row.AttemptCount).HasColumnName("attempt_count");
            entity.Property(row => row.NextAttemptUtc).HasColumnName("next_attempt_utc");
            entity.Property(row => row.LastError).HasColumnName("last_error").HasMaxLength(4096);
            entity.Property(row => row.DeadLetterUtc).HasColumnName("dead_letter_utc");
            entity.Property(row => row.CorrelationUid).HasColumnName("correlation_uid").HasMaxLength(64).IsRequired();
            entity.Property(row => row.TraceId).HasColumnName("trace_id").HasMaxLength(128);
            entity.Property(row => row.ResolvedTenantUid).HasColumnName("resolved_tenant_uid").HasMaxLength(64).IsRequired();
            // idempotency_key must be unique across all inbox rows, independently of the provider
            // pair below.
            entity.HasIndex(row => row.IdempotencyKey).IsUnique();
            // The unique index spans both columns. Provider "a" with event "e1" and provider "b"
            // with event "e1" may coexist, but a second row for "a" and "e1" is rejected. A row
            // must pass this check and the idempotency_key check to be saved.
            entity.HasIndex(row => new { row.ProviderKey, row.ExternalEventId }).IsUnique();
            // The same status-then-due-time index as the outbox, for picking inbox rows to retry.
            entity.HasIndex(row => new { row.Status, row.NextAttemptUtc });
            entity.HasIndex(row => row.TenantProviderBindingUid);
        });

        // Notification attempts are the only table before push devices that give their indexes
        // explicit database names.
        modelBuilder.Entity<FuseApprovalNotificationAttemptEntity>(entity =>
        {
            entity.ToTable("approval_notification_attempts");
            entity.HasKey(row => row.NotificationAttemptUid);

            entity.Property(row => row.NotificationAttemptUid).HasColumnName("notification_attempt_uid").HasMaxLength(64).IsRequired();
            entity.Property(row => row.ApprovalRequestUid).HasColumnName("approval_request_uid").HasMaxLength(64).IsRequired();
            entity.Property(row => row.TenantUid).HasColumnName("tenant_uid").HasMaxLength(64).IsRequired();
            entity.Property(row => row.ChannelKey).HasColumnName("channel_key").HasMaxLength(96).IsRequired();
            entity.Property(row => row.TargetUid).HasColumnName("target_uid").HasMaxLength(128).IsRequired();
            entity.Property(row => row.TargetDisplayName).HasColumnName("target_display_name").HasMaxLength(256).IsRequired();
            entity.Property(row => row.TargetType).HasColumnName("target_type").HasMaxLength(64).IsRequired();
            // Only a hash of the delivery address is mapped, in a column capped at 256 characters.
            entity.Property(row => row.DeliveryAddressHash).HasColumnName("delivery_address_hash").HasMaxLength(256).IsRequired();
            entity.Property(row => row.TemplateKey).HasColumnName("template_key").HasMaxLength(128).IsRequired();
            entity.Property(row => row.PayloadJson).HasColumnName("payload_json").HasColumnType("jsonb").IsRequired();
            entity.Property(row => row.IdempotencyKey).HasColumnName("idempotency_key").HasMaxLength(256).IsRequired();
            entity.Property(row => row.Status).HasColumnName("status").HasMaxLength(32).IsRequired();
            entity.Property(row => row.CreatedUtc).HasColumnName("created_utc");
            entity.Property(row => row.SentUtc).HasColumnName("sent_utc");
            entity.Property(row => row.AttemptCount).HasColumnName("attempt_count");
            entity.Property(row => row.NextAttemptUtc).HasColumnName("next_attempt_utc");
            entity.Property(row => row.LastError).HasColumnName("last_error").HasMaxLength(4096);
            entity.Property(row => row.DeadLetterUtc).HasColumnName("dead_letter_utc");
            entity.Property(row => row.CorrelationUid).HasColumnName("correlation_uid").HasMaxLength(64).IsRequired();
            entity.Property(row => row.TraceId).HasColumnName("trace_id").HasMaxLength(128);

            // HasDatabaseName replaces the name EF Core would generate by convention. Renaming one
            // here renames the index in the next migration, and anything that refers to the index
            // by name must follow.
            entity.HasIndex(row => row.IdempotencyKey).IsUnique().HasDatabaseName("ix_approval_notifications_idempotency");
            entity.HasIndex(row => new { row.Status, row.NextAttemptUtc }).HasDatabaseName("ix_approval_notifications_status_next_attempt");
            // A request's notification attempts are ordered by created_utc within this index.
            entity.HasIndex(row => new { row.ApprovalRequestUid, row.CreatedUtc }).HasDatabaseName("ix_approval_notifications_request_created");
            // Fixing tenant, then channel, then status lets a query count or list attempts per
            // channel and status for one tenant.
            entity.HasIndex(row => new { row.TenantUid, row.ChannelKey, row.Status }).HasDatabaseName("ix_approval_notifications_tenant_channel_status");
        });

        // Push device registrations are keyed by registration_uid, with uniqueness enforced by a
        // five-column index instead.
        modelBuilder.Entity<FuseMobilePushDeviceRegistrationEntity>(entity =>
        {
            entity.ToTable("mobile_push_device_registrations");
            entity.HasKey(row => row.RegistrationUid);

            entity.Property(row => row.RegistrationUid).HasColumnName("registration_uid").HasMaxLength(64).IsRequired();
            entity.Property(row => row.TenantUid).HasColumnName("tenant_uid").HasMaxLength(64).IsRequired();
            entity.Property(row => row.OperatorUid).HasColumnName("operator_uid").HasMaxLength(128).IsRequired();
            entity.Property(row => row.DeviceUid).HasColumnName("device_uid").HasMaxLength(128).IsRequired();
            entity.Property(row => row.Platform).HasColumnName("platform").HasMaxLength(32).IsRequired();
            entity.Property(row => row.InstallationId).HasColumnName("installation_id").HasMaxLength(256).IsRequired();
            // Only a hash of the device token is mapped, not the token itself.
            entity.Property(row => row.DeviceTokenHash).HasColumnName("device_token_hash").HasMaxLength(256).IsRequired();
            entity.Property(row => row.AppVersion).HasColumnName("app_version").HasMaxLength(64).IsRequired();
            entity.Property(row => row.EnvironmentCode).HasColumnName("environment_code").HasMaxLength(32).IsRequired();
            entity.Property(row => row.Status).HasColumnName("status").HasMaxLength(32).IsRequired();
            entity.Property(row => row.RegisteredUtc).HasColumnName("registered_utc");
            entity.Property(row => row.UpdatedUtc).HasColumnName("updated_utc");
            entity.Property(row => row.RegisteredBy).HasColumnName("registered_by").HasMaxLength(128).IsRequired();
            entity.Property(row => row.DisabledUtc).HasColumnName("disabled_utc");

            entity.HasIndex(row => new { row.TenantUid, row.OperatorUid, row.Status })
                .HasDatabaseName("ix_mobile_push_registrations_tenant_operator_status");
            // One row is allowed per tenant, operator, device, platform and environment
            // combination. For example, device D for operator O in tenant T may have one row for
            // environment X and another for environment Y. A second row for D in X on the same
            // platform fails.
            entity.HasIndex(row => new { row.TenantUid, row.OperatorUid, row.DeviceUid, row.Platform, row.EnvironmentCode })
                .IsUnique()
                .HasDatabaseName("ux_mobile_push_registrations_device");
            // Several registrations may share an installation_id, since this index is non-unique.
            entity.HasIndex(row => row.InstallationId)
                .HasDatabaseName("ix_mobile_push_registrations_installation");
        });

        // Secret catalog rows hold metadata only, keyed by secret_uid.
        modelBuilder.Entity<FuseSecretCatalogMetadataEntity>(entity =>
        {
            entity.ToTable("secret_catalog_metadata");
            entity.HasKey(row => row.SecretUid);

            entity.Property(row => row.SecretUid).HasColumnName("secret_uid").HasMaxLength(64).IsRequired();
            entity.Property(row => row.ReferenceKey).HasColumnName("reference_key").HasMaxLength(512).IsRequired();
            entity.Property(row => row.TenantUid).HasColumnName("tenant_uid").HasMaxLength(64).IsRequired();
            entity.Property(row => row.EnvironmentCode).HasColumnName("environment_code").HasMaxLength(32).IsRequired();
            // product_code is capped at 32 characters here but at 16 in approval_requests. A code
            // that fits this column may not fit there.
            entity.Property(row => row.ProductCode).HasColumnName("product_code").HasMaxLength(32).IsRequired();
            entity.Property(row => row.ScopePath).HasColumnName("scope_path").HasMaxLength(256).IsRequired();
            entity.Property(row => row.SecretName).HasColumnName("secret_name").HasMaxLength(128).IsRequired();
            entity.Property(row => row.Status).HasColumnName("status").HasMaxLength(32).IsRequired();
            entity.Property(row => row.CurrentVersion).HasColumnName("current_version").HasMaxLength(64).IsRequired();
            entity.Property(row => row.KeyVersion).HasColumnName("key_version").HasMaxLength(64).IsRequired();
            entity.Property(row => row.PolicyVersion).HasColumnName("policy_version").HasMaxLength(64).IsRequired();
            entity.Property(row => row.CreatedUtc).HasColumnName("created_utc");
            entity.Property(row => row.UpdatedUtc).HasColumnName("updated_utc");
            entity.Property(row => row.LastRotatedUtc).HasColumnName("last_rotated_utc");
            // The unique index covers reference_key alone, so no two secrets in any tenant or
            // environment may share a reference key.
            entity.HasIndex(row => row.ReferenceKey).IsUnique();
            // Listing a tenant's secrets for one environment and product, filtered by status, can
            // seek on all four columns of this index.
            entity.HasIndex(row => new { row.TenantUid, row.EnvironmentCode, row.ProductCode, row.Status });
        });

        // Encrypted values are stored per version of a secret.
        modelBuilder.Entity<FuseSecretEncryptedValueEntity>(entity =>
        {
            entity.ToTable("secret_encrypted_values");
            // The composite key allows one row per secret and version pair. Secret S can hold
            // versions "1" and "2" side by side, but a second row for S and "1" conflicts on the
            // key.
            entity.HasKey(row => new { row.SecretUid, row.ValueVersion });

            entity.Property(row => row.SecretUid).HasColumnName("secret_uid").HasMaxLength(64).IsRequired();
            entity.Property(row => row.ValueVersion).HasColumnName("value_version").HasMaxLength(64).IsRequired();
            entity.Property(row => row.Algorithm).HasColumnName("algorithm").HasMaxLength(32).IsRequired();
            entity.Property(row => row.KeyVersion).HasColumnName("key_version").HasMaxLength(64).IsRequired();
            // nonce_base64 and tag_base64 hold base64 text capped at 64 characters, which encodes
            // at most 48 bytes (64 / 4 × 3). The ciphertext is mapped to text with no cap.
            entity.Property(row => row.NonceBase64).HasColumnName("nonce_base64").HasMaxLength(64).IsRequired();
            entity.Property(row => row.CiphertextBase64).HasColumnName("ciphertext_base64").HasColumnType("text").IsRequired();
            entity.Property(row => row.TagBase64).HasColumnName("tag_base64").HasMaxLength(64).IsRequired();
            // The AdditionalAuthenticatedDataHash property maps to a column named aad_hash, so
            // searching the schema by property name will not find it.
            entity.Property(row => row.AdditionalAuthenticatedDataHash).HasColumnName("aad_hash").HasMaxLength(128).IsRequired();
            entity.Property(row => row.CreatedUtc).HasColumnName("created_utc");
            entity.Property(row => row.CreatedBy).HasColumnName("created_by").HasMaxLength(128).IsRequired();
            // This index lists one secret's value rows ordered by created_utc.
            entity.HasIndex(row => new { row.SecretUid, row.CreatedUtc });
            // A non-unique index that finds every value row written under a given key_version.
            entity.HasIndex(row => row.KeyVersion);
        });
    }
}
