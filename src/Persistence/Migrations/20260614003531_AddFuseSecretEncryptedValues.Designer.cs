using System;
using Elveto.Fuse.Persistence;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace Elveto.Fuse.Persistence.Migrations
{
    [DbContext(typeof(FuseDbContext))]
    [Migration("20260614003531_AddFuseSecretEncryptedValues")]
    partial class AddFuseSecretEncryptedValues
    {
        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasDefaultSchema("fuse")
                .HasAnnotation("ProductVersion", "10.0.3")
                .HasAnnotation("Relational:MaxIdentifierLength", 63);

            NpgsqlModelBuilderExtensions.UseIdentityByDefaultColumns(modelBuilder);

            modelBuilder.Entity("Elveto.Fuse.Persistence.Approvals.FuseAdapterCapabilityManifestEntity", b =>
                {
                    b.Property<string>("ManifestUid")
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)")
                        .HasColumnName("manifest_uid");

                    b.Property<string>("AdapterKey")
                        .IsRequired()
                        .HasMaxLength(128)
                        .HasColumnType("character varying(128)")
                        .HasColumnName("adapter_key");

                    b.Property<string>("AuthModel")
                        .IsRequired()
                        .HasMaxLength(128)
                        .HasColumnType("character varying(128)")
                        .HasColumnName("auth_model");

                    b.Property<string>("IdempotencyStrategy")
                        .IsRequired()
                        .HasMaxLength(512)
                        .HasColumnType("character varying(512)")
                        .HasColumnName("idempotency_strategy");

                    b.Property<bool>("MayHandlePlaintextSecretMaterial")
                        .HasColumnType("boolean")
                        .HasColumnName("may_handle_plaintext_secret_material");

                    b.Property<string>("ProviderFamily")
                        .IsRequired()
                        .HasMaxLength(96)
                        .HasColumnType("character varying(96)")
                        .HasColumnName("provider_family");

                    b.Property<string>("RequiredScopesJson")
                        .IsRequired()
                        .HasColumnType("jsonb")
                        .HasColumnName("required_scopes_json");

                    b.Property<string>("SecretReferenceRequirements")
                        .IsRequired()
                        .HasMaxLength(512)
                        .HasColumnType("character varying(512)")
                        .HasColumnName("secret_reference_requirements");

                    b.Property<string>("SupportedDirectionsJson")
                        .IsRequired()
                        .HasColumnType("jsonb")
                        .HasColumnName("supported_directions_json");

                    b.Property<string>("SupportedRequestKindsJson")
                        .IsRequired()
                        .HasColumnType("jsonb")
                        .HasColumnName("supported_request_kinds_json");

                    b.Property<string>("SupportedStaleStateFieldsJson")
                        .IsRequired()
                        .HasColumnType("jsonb")
                        .HasColumnName("supported_stale_state_fields_json");

                    b.Property<string>("TenantBindingRequirements")
                        .IsRequired()
                        .HasMaxLength(512)
                        .HasColumnType("character varying(512)")
                        .HasColumnName("tenant_binding_requirements");

                    b.Property<string>("WebhookSignatureStrategy")
                        .IsRequired()
                        .HasMaxLength(512)
                        .HasColumnType("character varying(512)")
                        .HasColumnName("webhook_signature_strategy");

                    b.Property<string>("WriteBackSupport")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)")
                        .HasColumnName("write_back_support");

                    b.HasKey("ManifestUid");

                    b.HasIndex("AdapterKey")
                        .IsUnique();

                    b.ToTable("adapter_capability_manifests", "fuse");
                });

            modelBuilder.Entity("Elveto.Fuse.Persistence.Approvals.FuseApprovalAuditEventEntity", b =>
                {
                    b.Property<long>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("bigint")
                        .HasColumnName("id");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<long>("Id"));

                    b.Property<string>("Action")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)")
                        .HasColumnName("action");

                    b.Property<string>("ActorUid")
                        .IsRequired()
                        .HasMaxLength(128)
                        .HasColumnType("character varying(128)")
                        .HasColumnName("actor_uid");

                    b.Property<string>("ApprovalRequestUid")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)")
                        .HasColumnName("approval_request_uid");

                    b.Property<string>("CorrelationUid")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)")
                        .HasColumnName("correlation_uid");

                    b.Property<string>("EventUid")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)")
                        .HasColumnName("event_uid");

                    b.Property<string>("EvidenceRef")
                        .HasMaxLength(1024)
                        .HasColumnType("character varying(1024)")
                        .HasColumnName("evidence_ref");

                    b.Property<DateTime>("OccurredUtc")
                        .HasColumnType("timestamp with time zone")
                        .HasColumnName("occurred_utc");

                    b.Property<string>("Outcome")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("character varying(32)")
                        .HasColumnName("outcome");

                    b.Property<string>("Rationale")
                        .HasMaxLength(2048)
                        .HasColumnType("character varying(2048)")
                        .HasColumnName("rationale");

                    b.Property<string>("Surface")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("character varying(32)")
                        .HasColumnName("surface");

                    b.Property<string>("TraceId")
                        .HasMaxLength(128)
                        .HasColumnType("character varying(128)")
                        .HasColumnName("trace_id");

                    b.HasKey("Id");

                    b.HasIndex("EventUid")
                        .IsUnique();

                    b.HasIndex("ApprovalRequestUid", "OccurredUtc");

                    b.ToTable("approval_audit_events", "fuse");
                });

            modelBuilder.Entity("Elveto.Fuse.Persistence.Approvals.FuseApprovalDecisionEntity", b =>
                {
                    b.Property<string>("DecisionUid")
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)")
                        .HasColumnName("decision_uid");

                    b.Property<string>("Action")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("character varying(32)")
                        .HasColumnName("action");

                    b.Property<string>("ActorDisplayName")
                        .IsRequired()
                        .HasMaxLength(256)
                        .HasColumnType("character varying(256)")
                        .HasColumnName("actor_display_name");

                    b.Property<string>("ActorUid")
                        .IsRequired()
                        .HasMaxLength(128)
                        .HasColumnType("character varying(128)")
                        .HasColumnName("actor_uid");

                    b.Property<string>("ApprovalRequestUid")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)")
                        .HasColumnName("approval_request_uid");

                    b.Property<DateTime>("DecidedUtc")
                        .HasColumnType("timestamp with time zone")
                        .HasColumnName("decided_utc");

                    b.Property<string>("EvidenceRef")
                        .HasMaxLength(1024)
                        .HasColumnType("character varying(1024)")
                        .HasColumnName("evidence_ref");

                    b.Property<string>("ProviderRevision")
                        .HasMaxLength(256)
                        .HasColumnType("character varying(256)")
                        .HasColumnName("provider_revision");

                    b.Property<string>("Rationale")
                        .IsRequired()
                        .HasMaxLength(2048)
                        .HasColumnType("character varying(2048)")
                        .HasColumnName("rationale");

                    b.Property<string>("Surface")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("character varying(32)")
                        .HasColumnName("surface");

                    b.HasKey("DecisionUid");

                    b.HasIndex("ApprovalRequestUid", "DecidedUtc");

                    b.ToTable("approval_decisions", "fuse");
                });

            modelBuilder.Entity("Elveto.Fuse.Persistence.Approvals.FuseApprovalLeaseEntity", b =>
                {
                    b.Property<string>("LeaseUid")
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)")
                        .HasColumnName("lease_uid");

                    b.Property<string>("ApprovalRequestUid")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)")
                        .HasColumnName("approval_request_uid");

                    b.Property<DateTime>("ExpiresUtc")
                        .HasColumnType("timestamp with time zone")
                        .HasColumnName("expires_utc");

                    b.Property<string>("IssuedToIdentity")
                        .IsRequired()
                        .HasMaxLength(128)
                        .HasColumnType("character varying(128)")
                        .HasColumnName("issued_to_identity");

                    b.Property<DateTime>("IssuedUtc")
                        .HasColumnType("timestamp with time zone")
                        .HasColumnName("issued_utc");

                    b.Property<int>("MaxUses")
                        .HasColumnType("integer")
                        .HasColumnName("max_uses");

                    b.Property<string>("ProofHash")
                        .IsRequired()
                        .HasMaxLength(128)
                        .HasColumnType("character varying(128)")
                        .HasColumnName("proof_hash");

                    b.Property<DateTime?>("RevokedUtc")
                        .HasColumnType("timestamp with time zone")
                        .HasColumnName("revoked_utc");

                    b.Property<string>("ScopeJson")
                        .IsRequired()
                        .HasColumnType("jsonb")
                        .HasColumnName("scope_json");

                    b.Property<int>("UseCount")
                        .HasColumnType("integer")
                        .HasColumnName("use_count");

                    b.HasKey("LeaseUid");

                    b.HasIndex("ApprovalRequestUid", "ExpiresUtc");

                    b.ToTable("approval_leases", "fuse");
                });

            modelBuilder.Entity("Elveto.Fuse.Persistence.Approvals.FuseApprovalRequestEntity", b =>
                {
                    b.Property<string>("ApprovalRequestUid")
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)")
                        .HasColumnName("approval_request_uid");

                    b.Property<string>("CorrelationUid")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)")
                        .HasColumnName("correlation_uid");

                    b.Property<DateTime>("CreatedUtc")
                        .HasColumnType("timestamp with time zone")
                        .HasColumnName("created_utc");

                    b.Property<string>("EnvironmentCode")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("character varying(32)")
                        .HasColumnName("environment_code");

                    b.Property<DateTime?>("ExpiresUtc")
                        .HasColumnType("timestamp with time zone")
                        .HasColumnName("expires_utc");

                    b.Property<string>("MetadataJson")
                        .IsRequired()
                        .HasColumnType("jsonb")
                        .HasColumnName("metadata_json");

                    b.Property<string>("ProductCode")
                        .IsRequired()
                        .HasMaxLength(16)
                        .HasColumnType("character varying(16)")
                        .HasColumnName("product_code");

                    b.Property<string>("Reason")
                        .IsRequired()
                        .HasMaxLength(2048)
                        .HasColumnType("character varying(2048)")
                        .HasColumnName("reason");

                    b.Property<string>("RequestKind")
                        .IsRequired()
                        .HasMaxLength(128)
                        .HasColumnType("character varying(128)")
                        .HasColumnName("request_kind");

                    b.Property<string>("RequestedScopeJson")
                        .IsRequired()
                        .HasColumnType("jsonb")
                        .HasColumnName("requested_scope_json");

                    b.Property<string>("RequesterDisplayName")
                        .IsRequired()
                        .HasMaxLength(256)
                        .HasColumnType("character varying(256)")
                        .HasColumnName("requester_display_name");

                    b.Property<string>("RequesterIdentityType")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("character varying(32)")
                        .HasColumnName("requester_identity_type");

                    b.Property<string>("RequesterUid")
                        .IsRequired()
                        .HasMaxLength(128)
                        .HasColumnType("character varying(128)")
                        .HasColumnName("requester_uid");

                    b.Property<string>("RiskLevel")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("character varying(32)")
                        .HasColumnName("risk_level");

                    b.Property<string>("Status")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("character varying(32)")
                        .HasColumnName("status");

                    b.Property<string>("SubjectType")
                        .IsRequired()
                        .HasMaxLength(96)
                        .HasColumnType("character varying(96)")
                        .HasColumnName("subject_type");

                    b.Property<string>("SubjectUid")
                        .IsRequired()
                        .HasMaxLength(128)
                        .HasColumnType("character varying(128)")
                        .HasColumnName("subject_uid");

                    b.Property<string>("TenantUid")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)")
                        .HasColumnName("tenant_uid");

                    b.Property<DateTime>("UpdatedUtc")
                        .HasColumnType("timestamp with time zone")
                        .HasColumnName("updated_utc");

                    b.HasKey("ApprovalRequestUid");

                    b.HasIndex("CorrelationUid");

                    b.HasIndex("RequestKind");

                    b.HasIndex("TenantUid", "Status", "CreatedUtc");

                    b.ToTable("approval_requests", "fuse");
                });

            modelBuilder.Entity("Elveto.Fuse.Persistence.Approvals.FuseIntegrationInboxEventEntity", b =>
                {
                    b.Property<string>("InboxUid")
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)")
                        .HasColumnName("inbox_uid");

                    b.Property<int>("AttemptCount")
                        .HasColumnType("integer")
                        .HasColumnName("attempt_count");

                    b.Property<string>("CorrelationUid")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)")
                        .HasColumnName("correlation_uid");

                    b.Property<DateTime?>("DeadLetterUtc")
                        .HasColumnType("timestamp with time zone")
                        .HasColumnName("dead_letter_utc");

                    b.Property<string>("ExternalEventId")
                        .IsRequired()
                        .HasMaxLength(256)
                        .HasColumnType("character varying(256)")
                        .HasColumnName("external_event_id");

                    b.Property<string>("ExternalInstallationId")
                        .IsRequired()
                        .HasMaxLength(256)
                        .HasColumnType("character varying(256)")
                        .HasColumnName("external_installation_id");

                    b.Property<string>("IdempotencyKey")
                        .IsRequired()
                        .HasMaxLength(256)
                        .HasColumnType("character varying(256)")
                        .HasColumnName("idempotency_key");

                    b.Property<string>("LastError")
                        .HasMaxLength(4096)
                        .HasColumnType("character varying(4096)")
                        .HasColumnName("last_error");

                    b.Property<DateTime?>("NextAttemptUtc")
                        .HasColumnType("timestamp with time zone")
                        .HasColumnName("next_attempt_utc");

                    b.Property<string>("PayloadHash")
                        .IsRequired()
                        .HasMaxLength(128)
                        .HasColumnType("character varying(128)")
                        .HasColumnName("payload_hash");

                    b.Property<string>("PayloadJson")
                        .IsRequired()
                        .HasColumnType("jsonb")
                        .HasColumnName("payload_json");

                    b.Property<DateTime?>("ProcessedUtc")
                        .HasColumnType("timestamp with time zone")
                        .HasColumnName("processed_utc");

                    b.Property<string>("ProviderKey")
                        .IsRequired()
                        .HasMaxLength(128)
                        .HasColumnType("character varying(128)")
                        .HasColumnName("provider_key");

                    b.Property<DateTime>("ReceivedUtc")
                        .HasColumnType("timestamp with time zone")
                        .HasColumnName("received_utc");

                    b.Property<string>("RequestPath")
                        .IsRequired()
                        .HasMaxLength(512)
                        .HasColumnType("character varying(512)")
                        .HasColumnName("request_path");

                    b.Property<string>("ResolvedTenantUid")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)")
                        .HasColumnName("resolved_tenant_uid");

                    b.Property<bool>("SignatureVerified")
                        .HasColumnType("boolean")
                        .HasColumnName("signature_verified");

                    b.Property<string>("Status")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("character varying(32)")
                        .HasColumnName("status");

                    b.Property<string>("TenantProviderBindingUid")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)")
                        .HasColumnName("tenant_provider_binding_uid");

                    b.Property<string>("TraceId")
                        .HasMaxLength(128)
                        .HasColumnType("character varying(128)")
                        .HasColumnName("trace_id");

                    b.HasKey("InboxUid");

                    b.HasIndex("IdempotencyKey")
                        .IsUnique();

                    b.HasIndex("TenantProviderBindingUid");

                    b.HasIndex("ProviderKey", "ExternalEventId")
                        .IsUnique();

                    b.HasIndex("Status", "NextAttemptUtc");

                    b.ToTable("integration_inbox_events", "fuse");
                });

            modelBuilder.Entity("Elveto.Fuse.Persistence.Approvals.FuseIntegrationOutboxEventEntity", b =>
                {
                    b.Property<string>("OutboxUid")
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)")
                        .HasColumnName("outbox_uid");

                    b.Property<string>("AggregateType")
                        .IsRequired()
                        .HasMaxLength(96)
                        .HasColumnType("character varying(96)")
                        .HasColumnName("aggregate_type");

                    b.Property<string>("AggregateUid")
                        .IsRequired()
                        .HasMaxLength(128)
                        .HasColumnType("character varying(128)")
                        .HasColumnName("aggregate_uid");

                    b.Property<int>("AttemptCount")
                        .HasColumnType("integer")
                        .HasColumnName("attempt_count");

                    b.Property<string>("CorrelationUid")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)")
                        .HasColumnName("correlation_uid");

                    b.Property<DateTime?>("DeadLetterUtc")
                        .HasColumnType("timestamp with time zone")
                        .HasColumnName("dead_letter_utc");

                    b.Property<string>("EnvironmentCode")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("character varying(32)")
                        .HasColumnName("environment_code");

                    b.Property<string>("EventType")
                        .IsRequired()
                        .HasMaxLength(160)
                        .HasColumnType("character varying(160)")
                        .HasColumnName("event_type");

                    b.Property<string>("EventUid")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)")
                        .HasColumnName("event_uid");

                    b.Property<string>("IdempotencyKey")
                        .IsRequired()
                        .HasMaxLength(256)
                        .HasColumnType("character varying(256)")
                        .HasColumnName("idempotency_key");

                    b.Property<string>("LastError")
                        .HasMaxLength(4096)
                        .HasColumnType("character varying(4096)")
                        .HasColumnName("last_error");

                    b.Property<DateTime?>("NextAttemptUtc")
                        .HasColumnType("timestamp with time zone")
                        .HasColumnName("next_attempt_utc");

                    b.Property<DateTime>("OccurredUtc")
                        .HasColumnType("timestamp with time zone")
                        .HasColumnName("occurred_utc");

                    b.Property<string>("PayloadJson")
                        .IsRequired()
                        .HasColumnType("jsonb")
                        .HasColumnName("payload_json");

                    b.Property<DateTime?>("PublishedUtc")
                        .HasColumnType("timestamp with time zone")
                        .HasColumnName("published_utc");

                    b.Property<string>("RoutingJson")
                        .IsRequired()
                        .HasColumnType("jsonb")
                        .HasColumnName("routing_json");

                    b.Property<string>("SchemaVersion")
                        .IsRequired()
                        .HasMaxLength(16)
                        .HasColumnType("character varying(16)")
                        .HasColumnName("schema_version");

                    b.Property<string>("SourceAreaCode")
                        .IsRequired()
                        .HasMaxLength(16)
                        .HasColumnType("character varying(16)")
                        .HasColumnName("source_area_code");

                    b.Property<string>("SourceProductCode")
                        .IsRequired()
                        .HasMaxLength(16)
                        .HasColumnType("character varying(16)")
                        .HasColumnName("source_product_code");

                    b.Property<string>("SourceSurface")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("character varying(32)")
                        .HasColumnName("source_surface");

                    b.Property<string>("Status")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("character varying(32)")
                        .HasColumnName("status");

                    b.Property<string>("TenantUid")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)")
                        .HasColumnName("tenant_uid");

                    b.Property<string>("TraceId")
                        .HasMaxLength(128)
                        .HasColumnType("character varying(128)")
                        .HasColumnName("trace_id");

                    b.HasKey("OutboxUid");

                    b.HasIndex("EventUid")
                        .IsUnique();

                    b.HasIndex("IdempotencyKey")
                        .IsUnique();

                    b.HasIndex("AggregateType", "AggregateUid");

                    b.HasIndex("Status", "NextAttemptUtc");

                    b.ToTable("integration_outbox_events", "fuse");
                });

            modelBuilder.Entity("Elveto.Fuse.Persistence.Approvals.FuseProviderRegistrationEntity", b =>
                {
                    b.Property<string>("ProviderRegistrationUid")
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)")
                        .HasColumnName("provider_registration_uid");

                    b.Property<string>("AdapterType")
                        .IsRequired()
                        .HasMaxLength(128)
                        .HasColumnType("character varying(128)")
                        .HasColumnName("adapter_type");

                    b.Property<DateTime>("CreatedUtc")
                        .HasColumnType("timestamp with time zone")
                        .HasColumnName("created_utc");

                    b.Property<bool>("Enabled")
                        .HasColumnType("boolean")
                        .HasColumnName("enabled");

                    b.Property<string>("IngressRouteKey")
                        .IsRequired()
                        .HasMaxLength(128)
                        .HasColumnType("character varying(128)")
                        .HasColumnName("ingress_route_key");

                    b.Property<string>("ManifestUid")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)")
                        .HasColumnName("manifest_uid");

                    b.Property<string>("OperationalNotes")
                        .IsRequired()
                        .HasMaxLength(2048)
                        .HasColumnType("character varying(2048)")
                        .HasColumnName("operational_notes");

                    b.Property<string>("Owner")
                        .IsRequired()
                        .HasMaxLength(256)
                        .HasColumnType("character varying(256)")
                        .HasColumnName("owner");

                    b.Property<string>("ProviderFamily")
                        .IsRequired()
                        .HasMaxLength(96)
                        .HasColumnType("character varying(96)")
                        .HasColumnName("provider_family");

                    b.Property<string>("ProviderKey")
                        .IsRequired()
                        .HasMaxLength(128)
                        .HasColumnType("character varying(128)")
                        .HasColumnName("provider_key");

                    b.HasKey("ProviderRegistrationUid");

                    b.HasIndex("ManifestUid");

                    b.HasIndex("ProviderKey")
                        .IsUnique();

                    b.ToTable("provider_registrations", "fuse");
                });

            modelBuilder.Entity("Elveto.Fuse.Persistence.Approvals.FuseTenantProviderBindingEntity", b =>
                {
                    b.Property<string>("TenantProviderBindingUid")
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)")
                        .HasColumnName("tenant_provider_binding_uid");

                    b.Property<string>("ApprovedBy")
                        .IsRequired()
                        .HasMaxLength(256)
                        .HasColumnType("character varying(256)")
                        .HasColumnName("approved_by");

                    b.Property<DateTime>("CreatedUtc")
                        .HasColumnType("timestamp with time zone")
                        .HasColumnName("created_utc");

                    b.Property<string>("CredentialReferenceKey")
                        .IsRequired()
                        .HasMaxLength(256)
                        .HasColumnType("character varying(256)")
                        .HasColumnName("credential_reference_key");

                    b.Property<string>("EnabledDirectionsJson")
                        .IsRequired()
                        .HasColumnType("jsonb")
                        .HasColumnName("enabled_directions_json");

                    b.Property<string>("EnabledRequestKindsJson")
                        .IsRequired()
                        .HasColumnType("jsonb")
                        .HasColumnName("enabled_request_kinds_json");

                    b.Property<string>("EnvironmentCode")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("character varying(32)")
                        .HasColumnName("environment_code");

                    b.Property<string>("ExternalInstallationId")
                        .IsRequired()
                        .HasMaxLength(256)
                        .HasColumnType("character varying(256)")
                        .HasColumnName("external_installation_id");

                    b.Property<DateTime?>("LastReviewedUtc")
                        .HasColumnType("timestamp with time zone")
                        .HasColumnName("last_reviewed_utc");

                    b.Property<DateTime?>("LastRotatedUtc")
                        .HasColumnType("timestamp with time zone")
                        .HasColumnName("last_rotated_utc");

                    b.Property<string>("ProviderRegistrationUid")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)")
                        .HasColumnName("provider_registration_uid");

                    b.Property<string>("Status")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("character varying(32)")
                        .HasColumnName("status");

                    b.Property<string>("TenantUid")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)")
                        .HasColumnName("tenant_uid");

                    b.Property<string>("WebhookSecretReferenceKey")
                        .IsRequired()
                        .HasMaxLength(256)
                        .HasColumnType("character varying(256)")
                        .HasColumnName("webhook_secret_reference_key");

                    b.HasKey("TenantProviderBindingUid");

                    b.HasIndex("ExternalInstallationId");

                    b.HasIndex("TenantUid", "EnvironmentCode", "ProviderRegistrationUid");

                    b.ToTable("tenant_provider_bindings", "fuse");
                });

            modelBuilder.Entity("Elveto.Fuse.Persistence.Secrets.FuseSecretCatalogMetadataEntity", b =>
                {
                    b.Property<string>("SecretUid")
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)")
                        .HasColumnName("secret_uid");

                    b.Property<DateTime>("CreatedUtc")
                        .HasColumnType("timestamp with time zone")
                        .HasColumnName("created_utc");

                    b.Property<string>("CurrentVersion")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)")
                        .HasColumnName("current_version");

                    b.Property<string>("EnvironmentCode")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("character varying(32)")
                        .HasColumnName("environment_code");

                    b.Property<string>("KeyVersion")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)")
                        .HasColumnName("key_version");

                    b.Property<DateTime?>("LastRotatedUtc")
                        .HasColumnType("timestamp with time zone")
                        .HasColumnName("last_rotated_utc");

                    b.Property<string>("PolicyVersion")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)")
                        .HasColumnName("policy_version");

                    b.Property<string>("ProductCode")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("character varying(32)")
                        .HasColumnName("product_code");

                    b.Property<string>("ReferenceKey")
                        .IsRequired()
                        .HasMaxLength(512)
                        .HasColumnType("character varying(512)")
                        .HasColumnName("reference_key");

                    b.Property<string>("ScopePath")
                        .IsRequired()
                        .HasMaxLength(256)
                        .HasColumnType("character varying(256)")
                        .HasColumnName("scope_path");

                    b.Property<string>("SecretName")
                        .IsRequired()
                        .HasMaxLength(128)
                        .HasColumnType("character varying(128)")
                        .HasColumnName("secret_name");

                    b.Property<string>("Status")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("character varying(32)")
                        .HasColumnName("status");

                    b.Property<string>("TenantUid")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)")
                        .HasColumnName("tenant_uid");

                    b.Property<DateTime>("UpdatedUtc")
                        .HasColumnType("timestamp with time zone")
                        .HasColumnName("updated_utc");

                    b.HasKey("SecretUid");

                    b.HasIndex("ReferenceKey")
                        .IsUnique();

                    b.HasIndex("TenantUid", "EnvironmentCode", "ProductCode", "Status");

                    b.ToTable("secret_catalog_metadata", "fuse");
                });

            modelBuilder.Entity("Elveto.Fuse.Persistence.Secrets.FuseSecretEncryptedValueEntity", b =>
                {
                    b.Property<string>("SecretUid")
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)")
                        .HasColumnName("secret_uid");

                    b.Property<string>("ValueVersion")
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)")
                        .HasColumnName("value_version");

                    b.Property<string>("AdditionalAuthenticatedDataHash")
                        .IsRequired()
                        .HasMaxLength(128)
                        .HasColumnType("character varying(128)")
                        .HasColumnName("aad_hash");

                    b.Property<string>("Algorithm")
                        .IsRequired()
                        .HasMaxLength(32)
                        .HasColumnType("character varying(32)")
                        .HasColumnName("algorithm");

                    b.Property<string>("CiphertextBase64")
                        .IsRequired()
                        .HasColumnType("text")
                        .HasColumnName("ciphertext_base64");

                    b.Property<string>("CreatedBy")
                        .IsRequired()
                        .HasMaxLength(128)
                        .HasColumnType("character varying(128)")
                        .HasColumnName("created_by");

                    b.Property<DateTime>("CreatedUtc")
                        .HasColumnType("timestamp with time zone")
                        .HasColumnName("created_utc");

                    b.Property<string>("KeyVersion")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)")
                        .HasColumnName("key_version");

                    b.Property<string>("NonceBase64")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)")
                        .HasColumnName("nonce_base64");

                    b.Property<string>("TagBase64")
                        .IsRequired()
                        .HasMaxLength(64)
                        .HasColumnType("character varying(64)")
                        .HasColumnName("tag_base64");

                    b.HasKey("SecretUid", "ValueVersion");

                    b.HasIndex("KeyVersion");

                    b.HasIndex("SecretUid", "CreatedUtc");

                    b.ToTable("secret_encrypted_values", "fuse");
                });
#pragma warning restore 612, 618
        }
    }
}
