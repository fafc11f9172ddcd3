/*
 * Adds the PostgreSQL table that stores notification attempts for approval requests, in the fuse
 * schema, and records the full EF Core model as it stands once that table exists. Up creates the
 * table, its primary key and four indexes. Down drops the table, which removes those indexes with
 * it. BuildTargetModel never touches the database: it describes every mapped entity, including
 * tables made by earlier migrations, and EF reads it as this migration's target model. The index
 * names passed to CreateIndex in Up are the same strings the snapshot gives to HasDatabaseName, so
 * the created schema and the recorded model agree.
 */
using System;
using Elveto.Fuse.Persistence.Approvals;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace Elveto.Fuse.Persistence.Migrations;

/// <summary>
/// Binds the migration to FuseDbContext, so the EF tools apply it only when that context is the
/// target. The Migration id string sets its place among the other migrations by ordinal sort, and
/// is the value written to the migrations history table once Up succeeds.
/// </summary>
[DbContext(typeof(FuseDbContext))]
[Migration("20260615001346_AddFuseApprovalNotificationAttempts")]
public class AddFuseApprovalNotificationAttempts : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // The column order written here sets the physical column order in PostgreSQL, which is why
        // it differs from the alphabetical order in BuildTargetModel. Each maxLength becomes a
        // varchar limit that PostgreSQL enforces on write: a 300-character delivery_address_hash
        // makes the insert fail with a value-too-long error rather than being cut to 256. Only
        // next_attempt_utc, sent_utc, last_error, dead_letter_utc and trace_id may be null.
        // payload_json is jsonb, so text that is not valid JSON is rejected, and the stored form
        // does not keep the original whitespace or key order.
        migrationBuilder.CreateTable(
            name: "approval_notification_attempts",
            schema: "fuse",
            columns: table => new
            {
                notification_attempt_uid = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                approval_request_uid = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                tenant_uid = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                channel_key = table.Column<string>(type: "character varying(96)", maxLength: 96, nullable: false),
                target_uid = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: false),
                target_display_name = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false),
                target_type = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                delivery_address_hash = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false),
                template_key = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: false),
                payload_json = table.Column<string>(type: "jsonb", nullable: false),
                idempotency_key = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false),
                status = table.Column<string>(type: "character varying(32)", maxLength: 32, nullable: false),
                created_utc = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                next_attempt_utc = table.Column<DateTime>(type: "timestamp with time zone", nullable: true),
                attempt_count = table.Column<int>(type: "integer", nullable: false),
                sent_utc = table.Column<DateTime>(type: "timestamp with time zone", nullable: true),
                last_error = table.Column<string>(type: "character varying(4096)", maxLength: 4096, nullable: true),
                dead_letter_utc = table.Column<DateTime>(type: "timestamp with time zone", nullable: true),
                correlation_uid = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                trace_id = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: true)
            },
            constraints: table => table.PrimaryKey("PK_approval_notification_attempts", x => x.notification_attempt_uid));

        // Uniqueness covers the whole table, not one tenant or one request. A second insert with a
        // key that is already present fails with a unique violation, so repeating the same logical
        // notification cannot create a second row. The comparison is exact on the varchar value,
        // so keys that differ only in case count as different.
        migrationBuilder.CreateIndex(
            name: "ix_approval_notifications_idempotency",
            schema: "fuse",
            table: "approval_notification_attempts",
            column: "idempotency_key",
            unique: true);

        // Led by approval_request_uid, so it serves a lookup of every attempt for one request and
        // returns them already ordered by created_utc. A filter on created_utc alone cannot use
        // this index as a leading prefix.
        migrationBuilder.CreateIndex(
            name: "ix_approval_notifications_request_created",
            schema: "fuse",
            table: "approval_notification_attempts",
            columns: new[] { "approval_request_uid", "created_utc" });

        // Led by status, then next_attempt_utc. A query that fixes one status and ranges over
        // next_attempt_utc, such as rows of one status whose next time is at or before a given
        // instant, reads one contiguous slice of the index. Rows with a null next_attempt_utc are
        // still indexed and sort last in ascending order, which is the PostgreSQL B-tree default.
        migrationBuilder.CreateIndex(
            name: "ix_approval_notifications_status_next_attempt",
            schema: "fuse",
            table: "approval_notification_attempts",
            columns: new[] { "status", "next_attempt_utc" });

        // The prefixes of this index also serve filters on tenant_uid alone and on tenant_uid with
        // channel_key. A filter on channel_key or status without tenant_uid cannot use it as a
        // leading prefix.
        migrationBuilder.CreateIndex(
            name: "ix_approval_notifications_tenant_channel_status",
            schema: "fuse",
            table: "approval_notification_attempts",
            columns: new[] { "tenant_uid", "channel_key", "status" });
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Dropping the table removes its primary key and all four indexes and discards every
        // stored attempt, so rolling back cannot bring the data back. Tables that earlier
        // migrations created are left untouched.
        migrationBuilder.DropTable(
            name: "approval_notification_attempts",
            schema: "fuse");
    }

    /// <inheritdoc />
    protected override void BuildTargetModel(ModelBuilder modelBuilder)
    {
#pragma warning disable 612, 618
        // fuse becomes the schema for any table that is not given one, though every ToTable below
        // also names fuse explicitly. 63 is the PostgreSQL limit on identifier length, and EF
        // shortens any generated name that would go past it. This matters for the default index
        // names built from three or four column names further down.
        modelBuilder
            .HasDefaultSchema("fuse")
            .HasAnnotation("ProductVersion", "10.0.3")
            .HasAnnotation("Relational:MaxIdentifierLength", 63);

        // Makes generated integer keys default to PostgreSQL identity columns of the GENERATED BY
        // DEFAULT kind, which still accept an explicit value on insert. In this model it applies
        // only to the audit event Id, because every other key is a string.
        NpgsqlModelBuilderExtensions.UseIdentityByDefaultColumns(modelBuilder);

        // One manifest row per adapter, keyed by ManifestUid. The unique index on AdapterKey below
        // allows at most one manifest per adapter key.
        modelBuilder.Entity("Elveto.Fuse.Persistence.Approvals.FuseAdapterCapabilityManifestEntity", b =>
        {
            b.Property<string>("ManifestUid")
                .HasColumnType("character varying(64)")
                .HasColumnName("manifest_uid")
                .HasMaxLength(64);

            b.Property<string>("AdapterKey")
                .IsRequired()
                .HasColumnType("character varying(128)")
                .HasColumnName("adapter_key")
                .HasMaxLength(128);

            b.Property<string>("AuthModel")
                .IsRequired()
                .HasColumnType("character varying(128)")
                .HasColumnName("auth_model")
                .HasMaxLength(128);

            b.Property<string>("IdempotencyStrategy")
                .IsRequired()
                .HasColumnType("character varying(512)")
                .HasColumnName("idempotency_strategy")
                .HasMaxLength(512);

            // A non-nullable bool with no configured default, so each row stores an explicit
            // value. If the CLR property is left unset, EF writes false.
            b.Property<bool>("MayHandlePlaintextSecretMaterial")
                .HasColumnType("boolean")
                .HasColumnName("may_handle_plaintext_secret_material");

            b.Property<string>("ProviderFamily")
                .IsRequired()
                .HasColumnType("character varying(96)")
                .HasColumnName("provider_family")
                .HasMaxLength(96);

            // Each *Json property is jsonb. The database checks only that the text parses as JSON.
            // The schema imposes no structure on scopes, directions, request kinds or stale-state
            // fields.
            b.Property<string>("RequiredScopesJson")
                .IsRequired()
                .HasColumnType("jsonb")
                .HasColumnName("required_scopes_json");

            b.Property<string>("SecretReferenceRequirements")
                .IsRequired()
                .HasColumnType("character varying(512)")
                .HasColumnName("secret_reference_requirements")
                .HasMaxLength(512);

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
                .HasColumnType("character varying(512)")
                .HasColumnName("tenant_binding_requirements")
                .HasMaxLength(512);

            b.Property<string>("WebhookSignatureStrategy")
                .IsRequired()
                .HasColumnType("character varying(512)")
                .HasColumnName("webhook_signature_strategy")
                .HasMaxLength(512);

            b.Property<string>("WriteBackSupport")
                .IsRequired()
                .HasColumnType("character varying(64)")
                .HasColumnName("write_back_support")
                .HasMaxLength(64);

            // ManifestUid has no value generation, so it must be assigned before insert, and a
            // duplicate value fails at the primary key.
            b.HasKey("ManifestUid");

            // A second manifest with an AdapterKey that already exists fails with a unique
            // violation, even when its ManifestUid is new.
            b.HasIndex("AdapterKey")
                .IsUnique();

            b.ToTable("adapter_capability_manifests", "fuse");
        });

        // Audit rows keyed by a database-generated bigint, with EventUid kept as a separate unique
        // identifier.
        modelBuilder.Entity("Elveto.Fuse.Persistence.Approvals.FuseApprovalAuditEventEntity", b =>
        {
            // ValueGeneratedOnAdd means EF leaves Id out of the INSERT while it holds the CLR
            // default of 0, then reads the identity value the database assigned back into the
            // entity.
            b.Property<long>("Id")
                .ValueGeneratedOnAdd()
                .HasColumnType("bigint")
                .HasColumnName("id");

            // Marks this one column as GENERATED BY DEFAULT AS IDENTITY, matching the model-wide
            // setting above, so inserting an explicit Id is still allowed.
            NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<long>("Id"));

            b.Property<string>("Action")
                .IsRequired()
                .HasColumnType("character varying(64)")
                .HasColumnName("action")
                .HasMaxLength(64);

            b.Property<string>("ActorUid")
                .IsRequired()
                .HasColumnType("character varying(128)")
                .HasColumnName("actor_uid")
                .HasMaxLength(128);

            b.Property<string>("ApprovalRequestUid")
                .IsRequired()
                .HasColumnType("character varying(64)")
                .HasColumnName("approval_request_uid")
                .HasMaxLength(64);

            b.Property<string>("CorrelationUid")
                .IsRequired()
                .HasColumnType("character varying(64)")
                .HasColumnName("correlation_uid")
                .HasMaxLength(64);

            b.Property<string>("EventUid")
                .IsRequired()
                .HasColumnType("character varying(64)")
                .HasColumnName("event_uid")
                .HasMaxLength(64);

            // EvidenceRef, Rationale and TraceId have no IsRequired, so under #nullable disable
            // they map to nullable columns. Rationale is optional here but required on
            // approval_decisions.
            b.Property<string>("EvidenceRef")
                .HasColumnType("character varying(1024)")
                .HasColumnName("evidence_ref")
                .HasMaxLength(1024);

            b.Property<DateTime>("OccurredUtc")
                .HasColumnType("timestamp with time zone")
                .HasColumnName("occurred_utc");

            b.Property<string>("Outcome")
                .IsRequired()
                .HasColumnType("character varying(32)")
                .HasColumnName("outcome")
                .HasMaxLength(32);

            b.Property<string>("Rationale")
                .HasColumnType("character varying(2048)")
                .HasColumnName("rationale")
                .HasMaxLength(2048);

            b.Property<string>("Surface")
                .IsRequired()
                .HasColumnType("character varying(32)")
                .HasColumnName("surface")
                .HasMaxLength(32);

            b.Property<string>("TraceId")
                .HasColumnType("character varying(128)")
                .HasColumnName("trace_id")
                .HasMaxLength(128);

            b.HasKey("Id");

            // A repeated insert of the same EventUid fails instead of producing a second audit
            // row, even though each attempt would get a fresh Id.
            b.HasIndex("EventUid")
                .IsUnique();

            // Serves reading the audit trail of one request in OccurredUtc order. Its leading
            // column also serves lookups by ApprovalRequestUid alone.
            b.HasIndex("ApprovalRequestUid", "OccurredUtc");

            b.ToTable("approval_audit_events", "fuse");
        });

        // Decisions keyed by their own DecisionUid. Nothing unique is set on ApprovalRequestUid,
        // so the schema allows any number of decisions per request.
        modelBuilder.Entity("Elveto.Fuse.Persistence.Approvals.FuseApprovalDecisionEntity", b =>
        {
            b.Property<string>("DecisionUid")
                .HasColumnType("character varying(64)")
                .HasColumnName("decision_uid")
                .HasMaxLength(64);

            b.Property<string>("Action")
                .IsRequired()
                .HasColumnType("character varying(32)")
                .HasColumnName("action")
                .HasMaxLength(32);

            b.Property<string>("ActorDisplayName")
                .IsRequired()
                .HasColumnType("character varying(256)")
                .HasColumnName("actor_display_name")
                .HasMaxLength(256);

            b.Property<string>("ActorUid")
                .IsRequired()
                .HasColumnType("character varying(128)")
                .HasColumnName("actor_uid")
                .HasMaxLength(128);

            b.Property<string>("ApprovalRequestUid")
                .IsRequired()
                .HasColumnType("character varying(64)")
                .HasColumnName("approval_request_uid")
                .HasMaxLength(64);

            b.Property<DateTime>("DecidedUtc")
                .HasColumnType("timestamp with time zone")
                .HasColumnName("decided_utc");

            b.Property<string>("EvidenceRef")
                .HasColumnType("character varying(1024)")
                .HasColumnName("evidence_ref")
                .HasMaxLength(1024);

            b.Property<string>("ProviderRevision")
                .HasColumnType("character varying(256)")
                .HasColumnName("provider_revision")
                .HasMaxLength(256);

            // Required here, so a decision cannot be stored without a rationale, unlike the audit
            // event's nullable rationale.
            b.Property<string>("Rationale")
                .IsRequired()
                .HasColumnType("character varying(2048)")
                .HasColumnName("rationale")
                .HasMaxLength(2048);

            b.Property<string>("Surface")
                .IsRequired()
                .HasColumnType("character varying(32)")
                .HasColumnName("surface")
                .HasMaxLength(32);

            b.HasKey("DecisionUid");

            // Non-unique, for listing the decisions of one request ordered by DecidedUtc.
            b.HasIndex("ApprovalRequestUid", "DecidedUtc");

            b.ToTable("approval_decisions", "fuse");
        });

        // Leases keyed by LeaseUid. Each one holds a proof hash, a JSON scope, a validity window
        // and use counters.
        modelBuilder.Entity("Elveto.Fuse.Persistence.Approvals.FuseApprovalLeaseEntity", b =>
        {
            b.Property<string>("LeaseUid")
                .HasColumnType("character varying(64)")
                .HasColumnName("lease_uid")
                .HasMaxLength(64);

            b.Property<string>("ApprovalRequestUid")
                .IsRequired()
                .HasColumnType("character varying(64)")
                .HasColumnName("approval_request_uid")
                .HasMaxLength(64);

            b.Property<DateTime>("ExpiresUtc")
                .HasColumnType("timestamp with time zone")
                .HasColumnName("expires_utc");

            b.Property<string>("IssuedToIdentity")
                .IsRequired()
                .HasColumnType("character varying(128)")
                .HasColumnName("issued_to_identity")
                .HasMaxLength(128);

            b.Property<DateTime>("IssuedUtc")
                .HasColumnType("timestamp with time zone")
                .HasColumnName("issued_utc");

            // MaxUses and UseCount are both non-null integers. The model declares no check
            // constraint between them, so the database does not stop use_count from exceeding
            // max_uses.
            b.Property<int>("MaxUses")
                .HasColumnType("integer")
                .HasColumnName("max_uses");

            b.Property<string>("ProofHash")
                .IsRequired()
                .HasColumnType("character varying(128)")
                .HasColumnName("proof_hash")
                .HasMaxLength(128);

            // The only nullable timestamp on a lease. IssuedUtc and ExpiresUtc must always be
            // present.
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

            // Serves listing the leases of one request ordered by ExpiresUtc, for example to find
            // those that expire before a given instant.
            b.HasIndex("ApprovalRequestUid", "ExpiresUtc");

            b.ToTable("approval_leases", "fuse");
        });

        // The model side of the table created in Up. Every column type, max length and nullability
        // here agrees with the CreateTable call. If the two diverged, the next migration EF
        // generated would try to alter the table.
        modelBuilder.Entity("Elveto.Fuse.Persistence.Approvals.FuseApprovalNotificationAttemptEntity", b =>
        {
            b.Property<string>("NotificationAttemptUid")
                .HasColumnType("character varying(64)")
                .HasColumnName("notification_attempt_uid")
                .HasMaxLength(64);

            b.Property<string>("ApprovalRequestUid")
                .IsRequired()
                .HasColumnType("character varying(64)")
                .HasColumnName("approval_request_uid")
                .HasMaxLength(64);

            // A non-null integer with no default, so an attempt that is inserted without setting
            // it stores 0.
            b.Property<int>("AttemptCount")
                .HasColumnType("integer")
                .HasColumnName("attempt_count");

            b.Property<string>("ChannelKey")
                .IsRequired()
                .HasColumnType("character varying(96)")
                .HasColumnName("channel_key")
                .HasMaxLength(96);

            b.Property<string>("CorrelationUid")
                .IsRequired()
                .HasColumnType("character varying(64)")
                .HasColumnName("correlation_uid")
                .HasMaxLength(64);

            b.Property<DateTime>("CreatedUtc")
                .HasColumnType("timestamp with time zone")
                .HasColumnName("created_utc");

            // The DateTime? properties map to the nullable timestamp columns, and plain DateTime
            // maps to NOT NULL. For timestamp with time zone, Npgsql expects DateTime values of
            // UTC kind.
            b.Property<DateTime?>("DeadLetterUtc")
                .HasColumnType("timestamp with time zone")
                .HasColumnName("dead_letter_utc");

            b.Property<string>("DeliveryAddressHash")
                .IsRequired()
                .HasColumnType("character varying(256)")
                .HasColumnName("delivery_address_hash")
                .HasMaxLength(256);

            // Capped at 256 characters. A longer key is rejected on insert rather than truncated,
            // and that would also stop the row from being written.
            b.Property<string>("IdempotencyKey")
                .IsRequired()
                .HasColumnType("character varying(256)")
                .HasColumnName("idempotency_key")
                .HasMaxLength(256);

            // Capped at 4096 characters. An error text longer than that makes the save fail, so it
            // has to be shortened before it is assigned.
            b.Property<string>("LastError")
                .HasColumnType("character varying(4096)")
                .HasColumnName("last_error")
                .HasMaxLength(4096);

            b.Property<DateTime?>("NextAttemptUtc")
                .HasColumnType("timestamp with time zone")
                .HasColumnName("next_attempt_utc");

            b.Property<string>("PayloadJson")
                .IsRequired()
                .HasColumnType("jsonb")
                .HasColumnName("payload_json");

            b.Property<DateTime?>("SentUtc")
                .HasColumnType("timestamp with time zone")
                .HasColumnName("sent_utc");

            b.Property<string>("Status")
                .IsRequired()
                .HasColumnType("character varying(32)")
                .HasColumnName("status")
                .HasMaxLength(32);

            b.Property<string>("TargetDisplayName")
                .IsRequired()
                .HasColumnType("character varying(256)")
                .HasColumnName("target_display_name")
                .HasMaxLength(256);

            b.Property<string>("TargetType")
                .IsRequired()
                .HasColumnType("character varying(64)")
                .HasColumnName("target_type")
                .HasMaxLength(64);

            b.Property<string>("TargetUid")
                .IsRequired()
                .HasColumnType("character varying(128)")
                .HasColumnName("target_uid")
                .HasMaxLength(128);

            b.Property<string>("TemplateKey")
                .IsRequired()
                .HasColumnType("character varying(128)")
                .HasColumnName("template_key")
                .HasMaxLength(128);

            b.Property<string>("TenantUid")
                .IsRequired()
                .HasColumnType("character varying(64)")
                .HasColumnName("tenant_uid")
                .HasMaxLength(64);

            b.Property<string>("TraceId")
                .HasColumnType("character varying(128)")
                .HasColumnName("trace_id")
                .HasMaxLength(128);

            b.HasKey("NotificationAttemptUid");

            // HasDatabaseName pins the exact index name used in Up. Without it, EF would derive a
            // default name from the table and column, and the snapshot would no longer match the
            // created index.
            b.HasIndex("IdempotencyKey")
                .IsUnique()
                .HasDatabaseName("ix_approval_notifications_idempotency");

            // The same composite index as in Up. The column order here must stay as it is, because
            // swapping the columns would describe a different index.
            b.HasIndex("ApprovalRequestUid", "CreatedUtc")
                .HasDatabaseName("ix_approval_notifications_request_created");

            // Status first, then NextAttemptUtc, matching the index created in Up.
            b.HasIndex("Status", "NextAttemptUtc")
                .HasDatabaseName("ix_approval_notifications_status_next_attempt");

            // Three-column index with the name set in Up. Its prefixes cover tenant-only and
            // tenant-plus-channel filters.
            b.HasIndex("TenantUid", "ChannelKey", "Status")
                .HasDatabaseName("ix_approval_notifications_tenant_channel_status");

            b.ToTable("approval_notification_attempts", "fuse");
        });

        // No entity in this snapshot declares a relationship. The approval_request_uid columns in
        // other tables are plain indexed strings: the database does not check that they match a
        // row here, and deleting a request does not cascade to them.
        modelBuilder.Entity("Elveto.Fuse.Persistence.Approvals.FuseApprovalRequestEntity", b =>
        {
            b.Property<string>("ApprovalRequestUid")
                .HasColumnType("character varying(64)")
                .HasColumnName("approval_request_uid")
                .HasMaxLength(64);

            b.Property<string>("CorrelationUid")
                .IsRequired()
                .HasColumnType("character varying(64)")
                .HasColumnName("correlation_uid")
                .HasMaxLength(64);

            b.Property<DateTime>("CreatedUtc")
                .HasColumnType("timestamp with time zone")
                .HasColumnName("created_utc");

            b.Property<string>("EnvironmentCode")
                .IsRequired()
                .HasColumnType("character varying(32)")
                .HasColumnName("environment_code")
                .HasMaxLength(32);

            // The only nullable timestamp on a request. CreatedUtc and UpdatedUtc are required.
            b.Property<DateTime?>("ExpiresUtc")
                .HasColumnType("timestamp with time zone")
                .HasColumnName("expires_utc");

            // Required jsonb, so even a request with no metadata must store valid JSON text, not
            // null.
            b.Property<string>("MetadataJson")
                .IsRequired()
                .HasColumnType("jsonb")
                .HasColumnName("metadata_json");

            b.Property<string>("ProductCode")
                .IsRequired()
                .HasColumnType("character varying(16)")
                .HasColumnName("product_code")
                .HasMaxLength(16);

            b.Property<string>("Reason")
                .IsRequired()
                .HasColumnType("character varying(2048)")
                .HasColumnName("reason")
                .HasMaxLength(2048);

            b.Property<string>("RequestKind")
                .IsRequired()
                .HasColumnType("character varying(128)")
                .HasColumnName("request_kind")
                .HasMaxLength(128);

            b.Property<string>("RequestedScopeJson")
                .IsRequired()
                .HasColumnType("jsonb")
                .HasColumnName("requested_scope_json");

            b.Property<string>("RequesterDisplayName")
                .IsRequired()
                .HasColumnType("character varying(256)")
                .HasColumnName("requester_display_name")
                .HasMaxLength(256);

            b.Property<string>("RequesterIdentityType")
                .IsRequired()
                .HasColumnType("character varying(32)")
                .HasColumnName("requester_identity_type")
                .HasMaxLength(32);

            b.Property<string>("RequesterUid")
                .IsRequired()
                .HasColumnType("character varying(128)")
                .HasColumnName("requester_uid")
                .HasMaxLength(128);

            b.Property<string>("RiskLevel")
                .IsRequired()
                .HasColumnType("character varying(32)")
                .HasColumnName("risk_level")
                .HasMaxLength(32);

            b.Property<string>("Status")
                .IsRequired()
                .HasColumnType("character varying(32)")
                .HasColumnName("status")
                .HasMaxLength(32);

            b.Property<string>("SubjectType")
                .IsRequired()
                .HasColumnType("character varying(96)")
                .HasColumnName("subject_type")
                .HasMaxLength(96);

            b.Property<string>("SubjectUid")
                .IsRequired()
                .HasColumnType("character varying(128)")
                .HasColumnName("subject_uid")
                .HasMaxLength(128);

            b.Property<string>("TenantUid")
                .IsRequired()
                .HasColumnType("character varying(64)")
                .HasColumnName("tenant_uid")
                .HasMaxLength(64);

            b.Property<DateTime>("UpdatedUtc")
                .HasColumnType("timestamp with time zone")
                .HasColumnName("updated_utc");

            b.HasKey("ApprovalRequestUid");

            // Non-unique, so several requests may share one CorrelationUid, and all of them can be
            // found by it.
            b.HasIndex("CorrelationUid");

            b.HasIndex("RequestKind");

            // Serves listing one tenant's requests of a given status in CreatedUtc order. Its
            // prefixes also cover a tenant alone, or a tenant with a status.
            b.HasIndex("TenantUid", "Status", "CreatedUtc");

            b.ToTable("approval_requests", "fuse");
        });

        // Inbound events keyed by InboxUid, with two separate uniqueness rules below that guard
        // against storing the same event twice.
        modelBuilder.Entity("Elveto.Fuse.Persistence.Approvals.FuseIntegrationInboxEventEntity", b =>
        {
            b.Property<string>("InboxUid")
                .HasColumnType("character varying(64)")
                .HasColumnName("inbox_uid")
                .HasMaxLength(64);

            b.Property<int>("AttemptCount")
                .HasColumnType("integer")
                .HasColumnName("attempt_count");

            b.Property<string>("CorrelationUid")
                .IsRequired()
                .HasColumnType("character varying(64)")
                .HasColumnName("correlation_uid")
                .HasMaxLength(64);

            b.Property<DateTime?>("DeadLetterUtc")
                .HasColumnType("timestamp with time zone")
                .HasColumnName("dead_letter_utc");

            b.Property<string>("ExternalEventId")
                .IsRequired()
                .HasColumnType("character varying(256)")
                .HasColumnName("external_event_id")
                .HasMaxLength(256);

            b.Property<string>("ExternalInstallationId")
                .IsRequired()
                .HasColumnType("character varying(256)")
                .HasColumnName("external_installation_id")
                .HasMaxLength(256);

            b.Property<string>("IdempotencyKey")
                .IsRequired()
                .HasColumnType("character varying(256)")
                .HasColumnName("idempotency_key")
                .HasMaxLength(256);

            b.Property<string>("LastError")
                .HasColumnType("character varying(4096)")
                .HasColumnName("last_error")
                .HasMaxLength(4096);

            b.Property<DateTime?>("NextAttemptUtc")
                .HasColumnType("timestamp with time zone")
                .HasColumnName("next_attempt_utc");

            b.Property<string>("PayloadHash")
                .IsRequired()
                .HasColumnType("character varying(128)")
                .HasColumnName("payload_hash")
                .HasMaxLength(128);

            b.Property<string>("PayloadJson")
                .IsRequired()
                .HasColumnType("jsonb")
                .HasColumnName("payload_json");

            b.Property<DateTime?>("ProcessedUtc")
                .HasColumnType("timestamp with time zone")
                .HasColumnName("processed_utc");

            b.Property<string>("ProviderKey")
                .IsRequired()
                .HasColumnType("character varying(128)")
                .HasColumnName("provider_key")
                .HasMaxLength(128);

            b.Property<DateTime>("ReceivedUtc")
                .HasColumnType("timestamp with time zone")
                .HasColumnName("received_utc");

            b.Property<string>("RequestPath")
                .IsRequired()
                .HasColumnType("character varying(512)")
                .HasColumnName("request_path")
                .HasMaxLength(512);

            // Required, so an inbox row cannot be stored until a tenant has been resolved for it.
            b.Property<string>("ResolvedTenantUid")
                .IsRequired()
                .HasColumnType("character varying(64)")
                .HasColumnName("resolved_tenant_uid")
                .HasMaxLength(64);

            // A non-null bool. A row always records whether the signature check passed, and
            // defaults to false when the property is left unset.
            b.Property<bool>("SignatureVerified")
                .HasColumnType("boolean")
                .HasColumnName("signature_verified");

            b.Property<string>("Status")
                .IsRequired()
                .HasColumnType("character varying(32)")
                .HasColumnName("status")
                .HasMaxLength(32);

            b.Property<string>("TenantProviderBindingUid")
                .IsRequired()
                .HasColumnType("character varying(64)")
                .HasColumnName("tenant_provider_binding_uid")
                .HasMaxLength(64);

            b.Property<string>("TraceId")
                .HasColumnType("character varying(128)")
                .HasColumnName("trace_id")
                .HasMaxLength(128);

            b.HasKey("InboxUid");

            // A duplicate IdempotencyKey fails on insert, whatever the provider or event id.
            b.HasIndex("IdempotencyKey")
                .IsUnique();

            b.HasIndex("TenantProviderBindingUid");

            // Unique on the pair, not on each column. The same ExternalEventId from two different
            // providers can coexist, but a repeat from the same provider fails.
            b.HasIndex("ProviderKey", "ExternalEventId")
                .IsUnique();

            // The same status-then-next-time layout as the other retry tables, serving scans of
            // one status ordered by NextAttemptUtc.
            b.HasIndex("Status", "NextAttemptUtc");

            b.ToTable("integration_inbox_events", "fuse");
        });

        // Outbound events keyed by OutboxUid. EventUid and IdempotencyKey are each unique on their
        // own, so a new row must be fresh on both to insert.
        modelBuilder.Entity("Elveto.Fuse.Persistence.Approvals.FuseIntegrationOutboxEventEntity", b =>
        {
            b.Property<string>("OutboxUid")
                .HasColumnType("character varying(64)")
                .HasColumnName("outbox_uid")
                .HasMaxLength(64);

            b.Property<string>("AggregateType")
                .IsRequired()
                .HasColumnType("character varying(96)")
                .HasColumnName("aggregate_type")
                .HasMaxLength(96);

            b.Property<string>("AggregateUid")
                .IsRequired()
                .HasColumnType("character varying(128)")
                .HasColumnName("aggregate_uid")
                .HasMaxLength(128);

            b.Property<int>("AttemptCount")
                .HasColumnType("integer")
                .HasColumnName("attempt_count");

            b.Property<string>("CorrelationUid")
                .IsRequired()
                .HasColumnType("character varying(64)")
                .HasColumnName("correlation_uid")
                .HasMaxLength(64);

            b.Property<DateTime?>("DeadLetterUtc")
                .HasColumnType("timestamp with time zone")
                .HasColumnName("dead_letter_utc");

            b.Property<string>("EnvironmentCode")
                .IsRequired()
                .HasColumnType("character varying(32)")
                .HasColumnName("environment_code")
                .HasMaxLength(32);

            b.Property<string>("EventType")
                .IsRequired()
                .HasColumnType("character varying(160)")
                .HasColumnName("event_type")
                .HasMaxLength(160);

            b.Property<string>("EventUid")
                .IsRequired()
                .HasColumnType("character varying(64)")
                .HasColumnName("event_uid")
                .HasMaxLength(64);

            b.Property<string>("IdempotencyKey")
                .IsRequired()
                .HasColumnType("character varying(256)")
                .HasColumnName("idempotency_key")
                .HasMaxLength(256);

            b.Property<string>("LastError")
                .HasColumnType("character varying(4096)")
                .HasColumnName("last_error")
                .HasMaxLength(4096);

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

            // SchemaVersion allows only 16 characters, as do the source area and source product
            // codes below. A longer value fails the save.
            b.Property<string>("SchemaVersion")
                .IsRequired()
                .HasColumnType("character varying(16)")
                .HasColumnName("schema_version")
                .HasMaxLength(16);

            b.Property<string>("SourceAreaCode")
                .IsRequired()
                .HasColumnType("character varying(16)")
                .HasColumnName("source_area_code")
                .HasMaxLength(16);

            b.Property<string>("SourceProductCode")
                .IsRequired()
                .HasColumnType("character varying(16)")
                .HasColumnName("source_product_code")
                .HasMaxLength(16);

            b.Property<string>("SourceSurface")
                .IsRequired()
                .HasColumnType("character varying(32)")
                .HasColumnName("source_surface")
                .HasMaxLength(32);

            b.Property<string>("Status")
                .IsRequired()
                .HasColumnType("character varying(32)")
                .HasColumnName("status")
                .HasMaxLength(32);

            b.Property<string>("TenantUid")
                .IsRequired()
                .HasColumnType("character varying(64)")
                .HasColumnName("tenant_uid")
                .HasMaxLength(64);

            b.Property<string>("TraceId")
                .HasColumnType("character varying(128)")
                .HasColumnName("trace_id")
                .HasMaxLength(128);

            b.HasKey("OutboxUid");

            // A repeated EventUid fails on insert even if its IdempotencyKey differs.
            b.HasIndex("EventUid")
                .IsUnique();

            b.HasIndex("IdempotencyKey")
                .IsUnique();

            // Serves finding every outbox event for one aggregate. Its leading AggregateType also
            // covers lookups by type alone.
            b.HasIndex("AggregateType", "AggregateUid");

            // Serves scans of one status ordered by NextAttemptUtc.
            b.HasIndex("Status", "NextAttemptUtc");

            b.ToTable("integration_outbox_events", "fuse");
        });

        // Provider registrations keyed by ProviderRegistrationUid. Each one refers to a manifest
        // by ManifestUid.
        modelBuilder.Entity("Elveto.Fuse.Persistence.Approvals.FuseProviderRegistrationEntity", b =>
        {
            b.Property<string>("ProviderRegistrationUid")
                .HasColumnType("character varying(64)")
                .HasColumnName("provider_registration_uid")
                .HasMaxLength(64);

            b.Property<string>("AdapterType")
                .IsRequired()
                .HasColumnType("character varying(128)")
                .HasColumnName("adapter_type")
                .HasMaxLength(128);

            b.Property<DateTime>("CreatedUtc")
                .HasColumnType("timestamp with time zone")
                .HasColumnName("created_utc");

            b.Property<bool>("Enabled")
                .HasColumnType("boolean")
                .HasColumnName("enabled");

            b.Property<string>("IngressRouteKey")
                .IsRequired()
                .HasColumnType("character varying(128)")
                .HasColumnName("ingress_route_key")
                .HasMaxLength(128);

            // Required, but no foreign key is configured, so the database accepts a ManifestUid
            // that has no matching manifest row.
            b.Property<string>("ManifestUid")
                .IsRequired()
                .HasColumnType("character varying(64)")
                .HasColumnName("manifest_uid")
                .HasMaxLength(64);

            b.Property<string>("OperationalNotes")
                .IsRequired()
                .HasColumnType("character varying(2048)")
                .HasColumnName("operational_notes")
                .HasMaxLength(2048);

            b.Property<string>("Owner")
                .IsRequired()
                .HasColumnType("character varying(256)")
                .HasColumnName("owner")
                .HasMaxLength(256);

            b.Property<string>("ProviderFamily")
                .IsRequired()
                .HasColumnType("character varying(96)")
                .HasColumnName("provider_family")
                .HasMaxLength(96);

            b.Property<string>("ProviderKey")
                .IsRequired()
                .HasColumnType("character varying(128)")
                .HasColumnName("provider_key")
                .HasMaxLength(128);

            b.HasKey("ProviderRegistrationUid");

            // Non-unique, so any number of registrations may point at the same manifest.
            b.HasIndex("ManifestUid");

            // At most one registration per ProviderKey. A second registration with the same key
            // fails on insert.
            b.HasIndex("ProviderKey")
                .IsUnique();

            b.ToTable("provider_registrations", "fuse");
        });

        // Per-tenant bindings to a provider registration. They hold reference keys for credentials
        // and the webhook secret, and JSON lists of the enabled directions and request kinds.
        modelBuilder.Entity("Elveto.Fuse.Persistence.Approvals.FuseTenantProviderBindingEntity", b =>
        {
            b.Property<string>("TenantProviderBindingUid")
                .HasColumnType("character varying(64)")
                .HasColumnName("tenant_provider_binding_uid")
                .HasMaxLength(64);

            b.Property<string>("ApprovedBy")
                .IsRequired()
                .HasColumnType("character varying(256)")
                .HasColumnName("approved_by")
                .HasMaxLength(256);

            b.Property<DateTime>("CreatedUtc")
                .HasColumnType("timestamp with time zone")
                .HasColumnName("created_utc");

            b.Property<string>("CredentialReferenceKey")
                .IsRequired()
                .HasColumnType("character varying(256)")
                .HasColumnName("credential_reference_key")
                .HasMaxLength(256);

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
                .HasColumnType("character varying(32)")
                .HasColumnName("environment_code")
                .HasMaxLength(32);

            b.Property<string>("ExternalInstallationId")
                .IsRequired()
                .HasColumnType("character varying(256)")
                .HasColumnName("external_installation_id")
                .HasMaxLength(256);

            // LastReviewedUtc and LastRotatedUtc are the only nullable columns on a binding.
            b.Property<DateTime?>("LastReviewedUtc")
                .HasColumnType("timestamp with time zone")
                .HasColumnName("last_reviewed_utc");

            b.Property<DateTime?>("LastRotatedUtc")
                .HasColumnType("timestamp with time zone")
                .HasColumnName("last_rotated_utc");

            b.Property<string>("ProviderRegistrationUid")
                .IsRequired()
                .HasColumnType("character varying(64)")
                .HasColumnName("provider_registration_uid")
                .HasMaxLength(64);

            b.Property<string>("Status")
                .IsRequired()
                .HasColumnType("character varying(32)")
                .HasColumnName("status")
                .HasMaxLength(32);

            b.Property<string>("TenantUid")
                .IsRequired()
                .HasColumnType("character varying(64)")
                .HasColumnName("tenant_uid")
                .HasMaxLength(64);

            b.Property<string>("WebhookSecretReferenceKey")
                .IsRequired()
                .HasColumnType("character varying(256)")
                .HasColumnName("webhook_secret_reference_key")
                .HasMaxLength(256);

            b.HasKey("TenantProviderBindingUid");

            // Non-unique, so the schema allows the same ExternalInstallationId on more than one
            // binding.
            b.HasIndex("ExternalInstallationId");

            // Non-unique as well, so one tenant may hold several bindings for the same environment
            // and registration. Lookups by tenant, or by tenant and environment, use the same
            // index through its prefixes.
            b.HasIndex("TenantUid", "EnvironmentCode", "ProviderRegistrationUid");

            b.ToTable("tenant_provider_bindings", "fuse");
        });

        // Catalog metadata for secrets, keyed by SecretUid. It records reference key, scope path,
        // versions and status, and holds no secret value.
        modelBuilder.Entity("Elveto.Fuse.Persistence.Secrets.FuseSecretCatalogMetadataEntity", b =>
        {
            b.Property<string>("SecretUid")
                .HasColumnType("character varying(64)")
                .HasColumnName("secret_uid")
                .HasMaxLength(64);

            b.Property<DateTime>("CreatedUtc")
                .HasColumnType("timestamp with time zone")
                .HasColumnName("created_utc");

            // CurrentVersion, KeyVersion and PolicyVersion are plain required strings of at most
            // 64 characters. The schema does not link CurrentVersion to any row in
            // secret_encrypted_values.
            b.Property<string>("CurrentVersion")
                .IsRequired()
                .HasColumnType("character varying(64)")
                .HasColumnName("current_version")
                .HasMaxLength(64);

            b.Property<string>("EnvironmentCode")
                .IsRequired()
                .HasColumnType("character varying(32)")
                .HasColumnName("environment_code")
                .HasMaxLength(32);

            b.Property<string>("KeyVersion")
                .IsRequired()
                .HasColumnType("character varying(64)")
                .HasColumnName("key_version")
                .HasMaxLength(64);

            b.Property<DateTime?>("LastRotatedUtc")
                .HasColumnType("timestamp with time zone")
                .HasColumnName("last_rotated_utc");

            b.Property<string>("PolicyVersion")
                .IsRequired()
                .HasColumnType("character varying(64)")
                .HasColumnName("policy_version")
                .HasMaxLength(64);

            b.Property<string>("ProductCode")
                .IsRequired()
                .HasColumnType("character varying(32)")
                .HasColumnName("product_code")
                .HasMaxLength(32);

            b.Property<string>("ReferenceKey")
                .IsRequired()
                .HasColumnType("character varying(512)")
                .HasColumnName("reference_key")
                .HasMaxLength(512);

            b.Property<string>("ScopePath")
                .IsRequired()
                .HasColumnType("character varying(256)")
                .HasColumnName("scope_path")
                .HasMaxLength(256);

            b.Property<string>("SecretName")
                .IsRequired()
                .HasColumnType("character varying(128)")
                .HasColumnName("secret_name")
                .HasMaxLength(128);

            b.Property<string>("Status")
                .IsRequired()
                .HasColumnType("character varying(32)")
                .HasColumnName("status")
                .HasMaxLength(32);

            b.Property<string>("TenantUid")
                .IsRequired()
                .HasColumnType("character varying(64)")
                .HasColumnName("tenant_uid")
                .HasMaxLength(64);

            b.Property<DateTime>("UpdatedUtc")
                .HasColumnType("timestamp with time zone")
                .HasColumnName("updated_utc");

            b.HasKey("SecretUid");

            // Unique, so two catalog entries cannot share a ReferenceKey even across tenants or
            // environments.
            b.HasIndex("ReferenceKey")
                .IsUnique();

            // Four-column lookup index. Its prefixes serve filters that begin with TenantUid and
            // add environment, product and status in that order.
            b.HasIndex("TenantUid", "EnvironmentCode", "ProductCode", "Status");

            b.ToTable("secret_catalog_metadata", "fuse");
        });

        // Encrypted values, one row per secret and version, stored as base64 text together with
        // the metadata needed to check them.
        modelBuilder.Entity("Elveto.Fuse.Persistence.Secrets.FuseSecretEncryptedValueEntity", b =>
        {
            b.Property<string>("SecretUid")
                .HasColumnType("character varying(64)")
                .HasColumnName("secret_uid")
                .HasMaxLength(64);

            // Part of the composite key, which makes it NOT NULL without IsRequired. EF cannot
            // generate it, so each new version must be given a value.
            b.Property<string>("ValueVersion")
                .HasColumnType("character varying(64)")
                .HasColumnName("value_version")
                .HasMaxLength(64);

            // The property name and the column name differ on purpose in the mapping. Queries in
            // SQL must use aad_hash, while LINQ uses AdditionalAuthenticatedDataHash.
            b.Property<string>("AdditionalAuthenticatedDataHash")
                .IsRequired()
                .HasColumnType("character varying(128)")
                .HasColumnName("aad_hash")
                .HasMaxLength(128);

            b.Property<string>("Algorithm")
                .IsRequired()
                .HasColumnType("character varying(32)")
                .HasColumnName("algorithm")
                .HasMaxLength(32);

            // Plain text has no length cap, unlike the nonce and tag, which are limited to 64
            // base64 characters each.
            b.Property<string>("CiphertextBase64")
                .IsRequired()
                .HasColumnType("text")
                .HasColumnName("ciphertext_base64");

            b.Property<string>("CreatedBy")
                .IsRequired()
                .HasColumnType("character varying(128)")
                .HasColumnName("created_by")
                .HasMaxLength(128);

            b.Property<DateTime>("CreatedUtc")
                .HasColumnType("timestamp with time zone")
                .HasColumnName("created_utc");

            b.Property<string>("KeyVersion")
                .IsRequired()
                .HasColumnType("character varying(64)")
                .HasColumnName("key_version")
                .HasMaxLength(64);

            b.Property<string>("NonceBase64")
                .IsRequired()
                .HasColumnType("character varying(64)")
                .HasColumnName("nonce_base64")
                .HasMaxLength(64);

            b.Property<string>("TagBase64")
                .IsRequired()
                .HasColumnType("character varying(64)")
                .HasColumnName("tag_base64")
                .HasMaxLength(64);

            // The composite key allows many versions per secret, but the same pair only once.
            // Writing an existing SecretUid and ValueVersion pair again fails instead of
            // overwriting it.
            b.HasKey("SecretUid", "ValueVersion");

            // Serves finding every stored value encrypted under a given key version.
            b.HasIndex("KeyVersion");

            // Shares SecretUid as its leading column with the primary key, and adds CreatedUtc
            // ordering for listing one secret's versions by creation time.
            b.HasIndex("SecretUid", "CreatedUtc");

            b.ToTable("secret_encrypted_values", "fuse");
        });
#pragma warning restore 612, 618
    }
}
