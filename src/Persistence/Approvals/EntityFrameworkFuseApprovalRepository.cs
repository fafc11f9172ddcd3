/*
 * Stores and reads the approval workflow's data through an EF Core context: approval requests with
 * their decisions, leases, audit events and outbox events, plus provider registrations and
 * manifests, tenant bindings, inbox events, notification attempts, push device registrations and
 * tenant operator policies. Each public method converts between domain records and database
 * entities with the private ToEntity and ToRecord pairs, storing enums as their member names and
 * lists or maps as JSON text. Every write method adds or changes tracked rows and then calls
 * SaveChangesAsync once, so all rows touched by one call are saved together. Every read uses
 * AsNoTracking, so returned rows are not tracked by the shared context.
 */
using System.Text.Json;
using Elveto.Fuse.Domain.Approvals;
using Elveto.Fuse.Modules.Approvals;
using Microsoft.EntityFrameworkCore;

namespace Elveto.Fuse.Persistence.Approvals;

/// <summary>
/// Implements IFuseApprovalRepository on one injected context. Enum-typed record fields become text
/// columns through ToString and come back through Enum.Parse, so a stored value that is not an
/// exact member name makes the read throw.
/// </summary>
public sealed class EntityFrameworkFuseApprovalRepository : IFuseApprovalRepository
{
    /// <summary>
    /// Built once and shared by every serialize and deserialize call in the class, so JSON columns
    /// are written and read with the same Web defaults (camelCase property names, case-insensitive
    /// property matching).
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);
    /// <summary>
    /// Every method in the class uses this one context, so rows loaded with tracking by one call
    /// stay attached to it afterwards.
    /// </summary>
    private readonly FuseDbContext _database;

    public EntityFrameworkFuseApprovalRepository(FuseDbContext database)
    {
        _database = database;
    }

    /// <summary>
    /// Adds the request, its audit event and its outbox event and saves them with a single
    /// SaveChangesAsync, so the request never lands without its audit and outbox rows in the same
    /// batch.
    /// </summary>
    public async Task<FuseApprovalRequestRecord> CreateRequestAsync(
        FuseApprovalRequestRecord request,
        FuseApprovalAuditRecord audit,
        FuseIntegrationOutboxEventRecord outboxEvent,
        CancellationToken cancellationToken = default)
    {
        _database.ApprovalRequests.Add(ToEntity(request));
        _database.ApprovalAuditEvents.Add(ToEntity(audit));
        _database.IntegrationOutboxEvents.Add(ToEntity(outboxEvent));
        // Nothing is written before this call; a failure here leaves the three added entities in
        // the context's change tracker.
        await _database.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        // Returns the argument as given, not a re-read row, so any value the database fills in is
        // not reflected in the result.
        return request;
    }

    /// <summary>
    /// Lists requests oldest first, optionally limited to one status. The take value goes straight
    /// to Take with no clamping, unlike the notification and inbox listings further down.
    /// </summary>
    public async Task<IReadOnlyList<FuseApprovalRequestRecord>> ListRequestsAsync(
        FuseApprovalRequestStatus? status = null,
        int take = 50,
        CancellationToken cancellationToken = default)
    {
        var query = _database.ApprovalRequests.AsNoTracking();
        if (status is not null)
        {
            // Status is stored as the enum member name, so the filter compares against the same
            // text; for example a status of Pending matches rows whose Status column holds
            // "Pending".
            var statusText = status.ToString();
            query = query.Where(row => row.Status == statusText);
        }

        // Sorting before Take makes the limit keep the earliest-created rows: with take 50 and 80
        // matches, the 50 oldest come back.
        var rows = await query
            .OrderBy(row => row.CreatedUtc)
            .Take(take)
            .ToArrayAsync(cancellationToken)
            .ConfigureAwait(false);

        return rows.Select(ToRecord).ToArray();
    }

    /// <summary>
    /// Returns null when no request has this uid; otherwise the first match is mapped to a record.
    /// </summary>
    public async Task<FuseApprovalRequestRecord?> FindRequestAsync(string approvalRequestUid, CancellationToken cancellationToken = default)
    {
        var row = await _database.ApprovalRequests
            .AsNoTracking()
            .FirstOrDefaultAsync(item => item.ApprovalRequestUid == approvalRequestUid, cancellationToken)
            .ConfigureAwait(false);
        return row is null ? null : ToRecord(row);
    }

    /// <summary>
    /// Records one decision on a request: changes the request's status and UpdatedUtc, adds the
    /// decision, audit and outbox rows, and optionally a lease, then saves them together. Returns
    /// null with nothing written when the request does not exist.
    /// </summary>
    public async Task<FuseApprovalRequestRecord?> DecideAsync(
        string approvalRequestUid,
        FuseApprovalDecisionRecord decision,
        FuseApprovalRequestStatus targetStatus,
        FuseApprovalAuditRecord audit,
        FuseIntegrationOutboxEventRecord outboxEvent,
        FuseApprovalLeaseRecord? lease,
        CancellationToken cancellationToken = default)
    {
        // Loaded with tracking on purpose, so the Status and UpdatedUtc assignments below are
        // detected by the change tracker and written as an update by the same save.
        var row = await _database.ApprovalRequests
            .FirstOrDefaultAsync(item => item.ApprovalRequestUid == approvalRequestUid, cancellationToken)
            .ConfigureAwait(false);
        // Returning before any Add means a missing request leaves no orphan decision, audit,
        // outbox or lease row behind.
        if (row is null)
        {
            return null;
        }

        // The target status is taken from the caller as is; this method does not compare it with
        // the row's current status.
        row.Status = targetStatus.ToString();
        // The request's UpdatedUtc is set to the decision's own time rather than the clock, so
        // both rows carry the same timestamp.
        row.UpdatedUtc = decision.DecidedUtc;
        _database.ApprovalDecisions.Add(ToEntity(decision));
        _database.ApprovalAuditEvents.Add(ToEntity(audit));
        _database.IntegrationOutboxEvents.Add(ToEntity(outboxEvent));
        // A lease is written only when the caller supplies one; a null lease still records the
        // decision.
        if (lease is not null)
        {
            _database.ApprovalLeases.Add(ToEntity(lease));
        }

        await _database.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        // The result is built from the tracked row after saving, so it shows the new status and
        // UpdatedUtc.
        return ToRecord(row);
    }

    /// <summary>
    /// Decisions for one request, oldest first by DecidedUtc; an unknown uid gives an empty list
    /// rather than null.
    /// </summary>
    public async Task<IReadOnlyList<FuseApprovalDecisionRecord>> ListDecisionsAsync(string approvalRequestUid, CancellationToken cancellationToken = default)
    {
        var rows = await _database.ApprovalDecisions
            .AsNoTracking()
            .Where(row => row.ApprovalRequestUid == approvalRequestUid)
            .OrderBy(row => row.DecidedUtc)
            .ToArrayAsync(cancellationToken)
            .ConfigureAwait(false);
        return rows.Select(ToRecord).ToArray();
    }

    /// <summary>
    /// Leases for one request ordered by IssuedUtc, oldest first; an unknown uid gives an empty
    /// list.
    /// </summary>
    public async Task<IReadOnlyList<FuseApprovalLeaseRecord>> ListLeasesAsync(string approvalRequestUid, CancellationToken cancellationToken = default)
    {
        var rows = await _database.ApprovalLeases
            .AsNoTracking()
            .Where(row => row.ApprovalRequestUid == approvalRequestUid)
            .OrderBy(row => row.IssuedUtc)
            .ToArrayAsync(cancellationToken)
            .ConfigureAwait(false);
        return rows.Select(ToRecord).ToArray();
    }

    /// <summary>
    /// Looks a lease up by its own uid, untracked; returns null when none matches.
    /// </summary>
    public async Task<FuseApprovalLeaseRecord?> FindLeaseAsync(string leaseUid, CancellationToken cancellationToken = default)
    {
        var row = await _database.ApprovalLeases
            .AsNoTracking()
            .FirstOrDefaultAsync(item => item.LeaseUid == leaseUid, cancellationToken)
            .ConfigureAwait(false);
        return row is null ? null : ToRecord(row);
    }

    /// <summary>
    /// Counts one use of a lease and writes the supplied audit and outbox events in the same save.
    /// Returns null, writing nothing, when the lease uid is unknown.
    /// </summary>
    public async Task<FuseApprovalLeaseRecord?> RedeemLeaseAsync(
        string leaseUid,
        FuseApprovalAuditRecord audit,
        FuseIntegrationOutboxEventRecord outboxEvent,
        CancellationToken cancellationToken = default)
    {
        // Tracked load so the UseCount increment below is persisted by SaveChangesAsync.
        var row = await _database.ApprovalLeases
            .FirstOrDefaultAsync(item => item.LeaseUid == leaseUid, cancellationToken)
            .ConfigureAwait(false);
        if (row is null)
        {
            return null;
        }

        // Only UseCount changes here; MaxUses, ExpiresUtc and RevokedUtc are neither read nor
        // altered by this method. For example a lease at UseCount 2 comes back with UseCount 3.
        row.UseCount += 1;
        _database.ApprovalAuditEvents.Add(ToEntity(audit));
        _database.IntegrationOutboxEvents.Add(ToEntity(outboxEvent));
        await _database.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        return ToRecord(row);
    }

    /// <summary>
    /// Audit events for one request ordered by Id, not by OccurredUtc, so the order follows the Id
    /// values stored with each event.
    /// </summary>
    public async Task<IReadOnlyList<FuseApprovalAuditRecord>> ListAuditAsync(string approvalRequestUid, CancellationToken cancellationToken = default)
    {
        var rows = await _database.ApprovalAuditEvents
            .AsNoTracking()
            .Where(row => row.ApprovalRequestUid == approvalRequestUid)
            .OrderBy(row => row.Id)
            .ToArrayAsync(cancellationToken)
            .ConfigureAwait(false);
        return rows.Select(ToRecord).ToArray();
    }

    /// <summary>
    /// Lists outbox events oldest first by OccurredUtc, with no row limit. A null, empty or
    /// whitespace aggregate uid applies no filter and returns every outbox event.
    /// </summary>
    public async Task<IReadOnlyList<FuseIntegrationOutboxEventRecord>> ListOutboxEventsAsync(string? aggregateUid = null, CancellationToken cancellationToken = default)
    {
        var query = _database.IntegrationOutboxEvents.AsNoTracking();
        if (!string.IsNullOrWhiteSpace(aggregateUid))
        {
            query = query.Where(row => row.AggregateUid == aggregateUid);
        }

        var rows = await query
            .OrderBy(row => row.OccurredUtc)
            .ToArrayAsync(cancellationToken)
            .ConfigureAwait(false);
        return rows.Select(ToRecord).ToArray();
    }

    /// <summary>
    /// Adds the provider's capability manifest as its own row and the registration, which stores
    /// only the manifest uid, then saves both together. A new manifest row is added on every call.
    /// </summary>
    public async Task<FuseProviderRegistrationRecord> RegisterProviderAsync(FuseProviderRegistrationRecord provider, CancellationToken cancellationToken = default)
    {
        _database.AdapterCapabilityManifests.Add(ToEntity(provider.CapabilityManifest));
        _database.ProviderRegistrations.Add(ToEntity(provider));
        await _database.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        return provider;
    }

    /// <summary>
    /// Inserts a tenant-to-provider binding as given and returns the argument unchanged.
    /// </summary>
    public async Task<FuseTenantProviderBindingRecord> CreateTenantProviderBindingAsync(FuseTenantProviderBindingRecord binding, CancellationToken cancellationToken = default)
    {
        _database.TenantProviderBindings.Add(ToEntity(binding));
        await _database.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        return binding;
    }

    /// <summary>
    /// Reads the single policy row keyed by tenant uid; null means the tenant has no stored policy.
    /// </summary>
    public async Task<FuseTenantOperatorPolicyRecord?> FindTenantOperatorPolicyAsync(string tenantUid, CancellationToken cancellationToken = default)
    {
        var entity = await _database.TenantOperatorPolicies
            .AsNoTracking()
            .FirstOrDefaultAsync(policy => policy.TenantUid == tenantUid, cancellationToken)
            .ConfigureAwait(false);
        return entity is null ? null : ToRecord(entity);
    }

    /// <summary>
    /// Inserts the policy when the tenant has none, otherwise overwrites the existing tracked row
    /// field by field. Returns the argument, not the stored row.
    /// </summary>
    public async Task<FuseTenantOperatorPolicyRecord> UpsertTenantOperatorPolicyAsync(FuseTenantOperatorPolicyRecord policy, CancellationToken cancellationToken = default)
    {
        // Tracked load, because in the update branch the row's changed properties are what
        // SaveChangesAsync writes.
        var entity = await _database.TenantOperatorPolicies
            .FirstOrDefaultAsync(row => row.TenantUid == policy.TenantUid, cancellationToken)
            .ConfigureAwait(false);

        if (entity is null)
        {
            _database.TenantOperatorPolicies.Add(ToEntity(policy));
        }
        else
        {
            // Copies every field except TenantUid, which is the lookup key and stays as it is.
            Apply(policy, entity);
        }

        await _database.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        return policy;
    }

    /// <summary>
    /// Finds the binding that routes an external installation of a provider to a tenant. The
    /// binding must be "active" and its provider registration enabled; when several qualify, the
    /// newest by CreatedUtc wins.
    /// </summary>
    public async Task<FuseTenantProviderBindingRecord?> FindActiveTenantProviderBindingAsync(string providerKey, string externalInstallationId, CancellationToken cancellationToken = default)
    {
        // The inner join on ProviderRegistrationUid both filters by provider key and drops
        // bindings whose registration row is missing.
        var entity = await _database.TenantProviderBindings
            .AsNoTracking()
            .Join(
                _database.ProviderRegistrations.AsNoTracking(),
                binding => binding.ProviderRegistrationUid,
                provider => provider.ProviderRegistrationUid,
                (binding, provider) => new { binding, provider })
            .Where(row => row.provider.ProviderKey == providerKey
                && row.provider.Enabled
                && row.binding.ExternalInstallationId == externalInstallationId
                && row.binding.Status == "active")
            .OrderByDescending(row => row.binding.CreatedUtc)
            .Select(row => row.binding)
            .FirstOrDefaultAsync(cancellationToken)
            .ConfigureAwait(false);

        return entity is null ? null : ToRecord(entity);
    }

    /// <summary>
    /// Lists enabled providers that have at least one binding for the tenant, newest registration
    /// first, and attaches each one's manifest.
    /// </summary>
    public async Task<IReadOnlyList<FuseProviderRegistrationRecord>> ListProviderRegistrationsForTenantAsync(
        string tenantUid,
        int take = 100,
        CancellationToken cancellationToken = default)
    {
        // A provider bound to the tenant several times appears once per binding after the join;
        // Distinct collapses those duplicates before ordering and Take, so take counts providers,
        // not bindings.
        var providerRows = await _database.ProviderRegistrations
            .AsNoTracking()
            .Join(
                _database.TenantProviderBindings.AsNoTracking(),
                provider => provider.ProviderRegistrationUid,
                binding => binding.ProviderRegistrationUid,
                (provider, binding) => new { provider, binding })
            .Where(row => row.binding.TenantUid == tenantUid && row.provider.Enabled)
            .Select(row => row.provider)
            .Distinct()
            .OrderByDescending(row => row.CreatedUtc)
            .Take(take)
            .ToArrayAsync(cancellationToken)
            .ConfigureAwait(false);

        // Hydration drops registrations whose manifest row is missing, so the result can be
        // shorter than the number of rows fetched here.
        return await HydrateProviderRegistrationsAsync(providerRows, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Bindings for one tenant, newest first, optionally limited to one provider key. A null key
    /// skips the key test inside the query; any other value, including an empty string, must match
    /// exactly.
    /// </summary>
    public async Task<IReadOnlyList<FuseTenantProviderBindingRecord>> ListTenantProviderBindingsAsync(
        string tenantUid,
        string? providerKey = null,
        int take = 100,
        CancellationToken cancellationToken = default)
    {
        var rows = await _database.TenantProviderBindings
            .AsNoTracking()
            .Join(
                _database.ProviderRegistrations.AsNoTracking(),
                binding => binding.ProviderRegistrationUid,
                provider => provider.ProviderRegistrationUid,
                (binding, provider) => new { binding, provider })
            .Where(row => row.binding.TenantUid == tenantUid && (providerKey == null || row.provider.ProviderKey == providerKey))
            .OrderByDescending(row => row.binding.CreatedUtc)
            .Select(row => row.binding)
            .Take(take)
            .ToArrayAsync(cancellationToken)
            .ConfigureAwait(false);

        return rows.Select(ToRecord).ToArray();
    }

    /// <summary>
    /// Inbox events resolved to one tenant, newest first by ReceivedUtc. The provider and
    /// installation filters apply only when their argument is non-null and are compared without
    /// trimming.
    /// </summary>
    public async Task<IReadOnlyList<FuseIntegrationInboxEventRecord>> ListProviderInboxEventsAsync(
        string tenantUid,
        string? providerKey = null,
        string? externalInstallationId = null,
        int take = 100,
        CancellationToken cancellationToken = default)
    {
        var query = _database.IntegrationInboxEvents
            .AsNoTracking()
            .Where(row => row.ResolvedTenantUid == tenantUid);
        if (providerKey is not null)
        {
            query = query.Where(row => row.ProviderKey == providerKey);
        }

        if (externalInstallationId is not null)
        {
            query = query.Where(row => row.ExternalInstallationId == externalInstallationId);
        }

        var rows = await query
            .OrderByDescending(row => row.ReceivedUtc)
            .Take(take)
            .ToArrayAsync(cancellationToken)
            .ConfigureAwait(false);

        return rows.Select(ToRecord).ToArray();
    }

    /// <summary>
    /// Builds one summary per provider key, installation id and binding uid seen in the tenant's
    /// inbox, carrying the event count for that group and details of its most recent event, newest
    /// group first.
    /// </summary>
    public async Task<IReadOnlyList<FuseProviderInboxLastEventSummaryRecord>> ListProviderInboxLastEventSummariesAsync(
        string tenantUid,
        int take = 100,
        CancellationToken cancellationToken = default)
    {
        // The database does the grouping, counting and Max; take limits the number of groups, not
        // events, and EventCount still counts every event in each kept group. ResolvedTenantUid is
        // in the group key only to be read back, since the filter already fixes it to one value.
        var groupedRows = await _database.IntegrationInboxEvents
            .AsNoTracking()
            .Where(row => row.ResolvedTenantUid == tenantUid)
            .GroupBy(row => new
            {
                row.ProviderKey,
                row.ExternalInstallationId,
                row.TenantProviderBindingUid,
                row.ResolvedTenantUid
            })
            .Select(group => new
            {
                group.Key.ProviderKey,
                group.Key.ExternalInstallationId,
                group.Key.TenantProviderBindingUid,
                group.Key.ResolvedTenantUid,
                EventCount = group.Count(),
                LastReceivedUtc = group.Max(row => row.ReceivedUtc)
            })
            .OrderByDescending(row => row.LastReceivedUtc)
            .Take(take)
            .ToArrayAsync(cancellationToken)
            .ConfigureAwait(false);

        // No groups means no events for the tenant, so the second query is skipped.
        if (groupedRows.Length == 0)
        {
            return Array.Empty<FuseProviderInboxLastEventSummaryRecord>();
        }

        // Each group becomes one string key joined with the unit separator character, so parts
        // cannot run together: "ab" and "c" give a different key than "a" and "bc". A null part
        // interpolates as an empty string.
        var keys = groupedRows
            .Select(row => $"{row.ProviderKey}\u001F{row.ExternalInstallationId}\u001F{row.TenantProviderBindingUid}")
            .ToHashSet(StringComparer.Ordinal);
        // The aggregate query cannot return the whole latest row, so every inbox row for the
        // tenant is loaded into memory and matched to the groups here.
        var scanRows = await _database.IntegrationInboxEvents
            .AsNoTracking()
            .Where(row => row.ResolvedTenantUid == tenantUid)
            .ToArrayAsync(cancellationToken)
            .ConfigureAwait(false);

        // Rows outside the kept groups are discarded, then each group's latest row is chosen by
        // ReceivedUtc, with InboxUid descending as a tie-break when two events share the same
        // time.
        var latestByKey = scanRows
            .Where(row => keys.Contains($"{row.ProviderKey}\u001F{row.ExternalInstallationId}\u001F{row.TenantProviderBindingUid}"))
            .GroupBy(row => $"{row.ProviderKey}\u001F{row.ExternalInstallationId}\u001F{row.TenantProviderBindingUid}", StringComparer.Ordinal)
            .ToDictionary(
                group => group.Key,
                group => group.OrderByDescending(item => item.ReceivedUtc)
                    .ThenByDescending(item => item.InboxUid)
                    .First(),
                StringComparer.Ordinal);

        return groupedRows
            .Select(row =>
            {
                var key = $"{row.ProviderKey}\u001F{row.ExternalInstallationId}\u001F{row.TenantProviderBindingUid}";
                // Both queries read the same tenant's rows with the same key expression, so each
                // key built from a group normally has an entry here.
                var latest = latestByKey[key];
                // Count comes from the aggregate query; uid, external id, idempotency key, status
                // and times come from the latest row chosen above. The results are ordered newest
                // first by LastReceivedUtc.
                return new FuseProviderInboxLastEventSummaryRecord(
                    row.ResolvedTenantUid,
                    row.ProviderKey,
                    row.ExternalInstallationId,
                    row.TenantProviderBindingUid,
                    latest.InboxUid,
                    latest.ExternalEventId,
                    latest.IdempotencyKey,
                    Enum.Parse<FuseIntegrationEventStatus>(latest.Status),
                    latest.ReceivedUtc,
                    latest.ProcessedUtc,
                    row.EventCount);
            })
            .OrderByDescending(row => row.LastReceivedUtc)
            .ToArray();
    }

    /// <summary>
    /// Inserts an inbox event as given and returns the argument unchanged.
    /// </summary>
    public async Task<FuseIntegrationInboxEventRecord> RecordInboxEventAsync(
        FuseIntegrationInboxEventRecord inboxEvent,
        CancellationToken cancellationToken = default)
    {
        _database.IntegrationInboxEvents.Add(ToEntity(inboxEvent));
        await _database.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        return inboxEvent;
    }

    /// <summary>
    /// Looks up an inbox event by its idempotency key and returns the first match, or null when
    /// there is none.
    /// </summary>
    public async Task<FuseIntegrationInboxEventRecord?> FindInboxEventByIdempotencyKeyAsync(
        string idempotencyKey,
        CancellationToken cancellationToken = default)
    {
        var row = await _database.IntegrationInboxEvents
            .AsNoTracking()
            .FirstOrDefaultAsync(item => item.IdempotencyKey == idempotencyKey, cancellationToken)
            .ConfigureAwait(false);
        return row is null ? null : ToRecord(row);
    }

    /// <summary>
    /// Marks an inbox event processed and counts one more attempt. Returns null, writing nothing,
    /// for an unknown uid.
    /// </summary>
    public async Task<FuseIntegrationInboxEventRecord?> MarkInboxEventProcessedAsync(
        string inboxUid,
        CancellationToken cancellationToken = default)
    {
        var row = await _database.IntegrationInboxEvents
            .FirstOrDefaultAsync(item => item.InboxUid == inboxUid, cancellationToken)
            .ConfigureAwait(false);
        if (row is null)
        {
            return null;
        }

        // ProcessedUtc comes from the server clock at the time of this call, not from the caller.
        row.ProcessedUtc = DateTime.UtcNow;
        row.Status = FuseIntegrationEventStatus.Processed.ToString();
        row.AttemptCount += 1;
        await _database.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        return ToRecord(row);
    }

    /// <summary>
    /// Every provider registration regardless of Enabled, sorted by provider key, each joined to
    /// its manifest in memory.
    /// </summary>
    public async Task<IReadOnlyList<FuseProviderRegistrationRecord>> ListProviderRegistrationsAsync(CancellationToken cancellationToken = default)
    {
        var rows = await _database.ProviderRegistrations
            .AsNoTracking()
            .OrderBy(row => row.ProviderKey)
            .ToArrayAsync(cancellationToken)
            .ConfigureAwait(false);

        return await HydrateProviderRegistrationsAsync(rows, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Lists all bindings oldest first, or only those whose registration has the given provider
    /// key. A null, empty or whitespace key means no filter.
    /// </summary>
    public async Task<IReadOnlyList<FuseTenantProviderBindingRecord>> ListTenantProviderBindingsAsync(
        string? providerKey = null,
        CancellationToken cancellationToken = default)
    {
        var query = _database.TenantProviderBindings.AsNoTracking();
        if (!string.IsNullOrWhiteSpace(providerKey))
        {
            // The key is trimmed before matching, so " p " finds bindings of provider "p".
            var normalizedProviderKey = providerKey.Trim();
            query = query
                .Join(
                    _database.ProviderRegistrations.AsNoTracking(),
                    binding => binding.ProviderRegistrationUid,
                    provider => provider.ProviderRegistrationUid,
                    (binding, provider) => new { binding, provider })
                .Where(row => row.provider.ProviderKey == normalizedProviderKey)
                .Select(row => row.binding);
        }

        var rows = await query
            .OrderBy(row => row.CreatedUtc)
            .ToArrayAsync(cancellationToken)
            .ConfigureAwait(false);
        return rows.Select(ToRecord).ToArray();
    }

    /// <summary>
    /// Inbox events across all tenants, newest first, optionally for one provider key that is
    /// trimmed before comparison.
    /// </summary>
    public async Task<IReadOnlyList<FuseIntegrationInboxEventRecord>> ListInboxEventsAsync(
        string? providerKey = null,
        int take = 250,
        CancellationToken cancellationToken = default)
    {
        var query = _database.IntegrationInboxEvents.AsNoTracking();
        if (!string.IsNullOrWhiteSpace(providerKey))
        {
            query = query.Where(row => row.ProviderKey == providerKey.Trim());
        }

        // Clamp keeps the row count between 1 and 500: take 0 fetches 1 row, take 1000 fetches
        // 500, and the default 250 passes through unchanged.
        var rows = await query
            .OrderByDescending(row => row.ReceivedUtc)
            .Take(Math.Clamp(take, 1, 500))
            .ToArrayAsync(cancellationToken)
            .ConfigureAwait(false);

        return rows.Select(ToRecord).ToArray();
    }

    /// <summary>
    /// Inserts a notification attempt as given and returns the argument unchanged.
    /// </summary>
    public async Task<FuseApprovalNotificationAttemptRecord> RecordNotificationAttemptAsync(
        FuseApprovalNotificationAttemptRecord attempt,
        CancellationToken cancellationToken = default)
    {
        _database.ApprovalNotificationAttempts.Add(ToEntity(attempt));
        await _database.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        return attempt;
    }

    /// <summary>
    /// Looks up a notification attempt by its idempotency key and returns the first match, or null
    /// when there is none.
    /// </summary>
    public async Task<FuseApprovalNotificationAttemptRecord?> FindNotificationAttemptByIdempotencyKeyAsync(
        string idempotencyKey,
        CancellationToken cancellationToken = default)
    {
        var row = await _database.ApprovalNotificationAttempts
            .AsNoTracking()
            .FirstOrDefaultAsync(item => item.IdempotencyKey == idempotencyKey, cancellationToken)
            .ConfigureAwait(false);
        return row is null ? null : ToRecord(row);
    }

    /// <summary>
    /// Lists notification attempts oldest first, each filter optional; blank or whitespace uids are
    /// ignored and non-blank ones are trimmed before matching. Row count is clamped to 1 through
    /// 500 as in the inbox listing.
    /// </summary>
    public async Task<IReadOnlyList<FuseApprovalNotificationAttemptRecord>> ListNotificationAttemptsAsync(
        string? approvalRequestUid = null,
        string? tenantUid = null,
        FuseApprovalNotificationAttemptStatus? status = null,
        int take = 100,
        CancellationToken cancellationToken = default)
    {
        var query = _database.ApprovalNotificationAttempts.AsNoTracking();
        if (!string.IsNullOrWhiteSpace(approvalRequestUid))
        {
            query = query.Where(row => row.ApprovalRequestUid == approvalRequestUid.Trim());
        }

        if (!string.IsNullOrWhiteSpace(tenantUid))
        {
            query = query.Where(row => row.TenantUid == tenantUid.Trim());
        }

        if (status is not null)
        {
            // Status is stored as the enum member name, so the filter compares against the same
            // text.
            query = query.Where(row => row.Status == status.Value.ToString());
        }

        var rows = await query
            .OrderBy(row => row.CreatedUtc)
            .Take(Math.Clamp(take, 1, 500))
            .ToArrayAsync(cancellationToken)
            .ConfigureAwait(false);
        return rows.Select(ToRecord).ToArray();
    }

    /// <summary>
    /// Marks an attempt as sent at the caller's sentUtc, counts one more attempt and clears any
    /// scheduled retry and last error. Returns null for an unknown uid.
    /// </summary>
    public async Task<FuseApprovalNotificationAttemptRecord?> MarkNotificationAttemptSentAsync(
        string notificationAttemptUid,
        DateTime sentUtc,
        string? traceId = null,
        CancellationToken cancellationToken = default)
    {
        var row = await _database.ApprovalNotificationAttempts
            .FirstOrDefaultAsync(item => item.NotificationAttemptUid == notificationAttemptUid, cancellationToken)
            .ConfigureAwait(false);
        if (row is null)
        {
            return null;
        }

        row.Status = FuseApprovalNotificationAttemptStatus.Sent.ToString();
        row.SentUtc = sentUtc;
        row.AttemptCount += 1;
        // A sent attempt keeps no retry time or error from earlier failures.
        row.NextAttemptUtc = null;
        row.LastError = null;
        // A null traceId keeps the stored one: a row with trace "t1" marked sent with null still
        // carries "t1".
        row.TraceId = traceId ?? row.TraceId;
        await _database.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        return ToRecord(row);
    }

    /// <summary>
    /// Records a failed delivery, either as a retryable failure or, when deadLetter is true, as a
    /// dead letter. Returns null for an unknown uid.
    /// </summary>
    public async Task<FuseApprovalNotificationAttemptRecord?> MarkNotificationAttemptFailedAsync(
        string notificationAttemptUid,
        string error,
        DateTime? nextAttemptUtc = null,
        bool deadLetter = false,
        CancellationToken cancellationToken = default)
    {
        var row = await _database.ApprovalNotificationAttempts
            .FirstOrDefaultAsync(item => item.NotificationAttemptUid == notificationAttemptUid, cancellationToken)
            .ConfigureAwait(false);
        if (row is null)
        {
            return null;
        }

        // Both outcomes add one to AttemptCount; only the status text differs between the two
        // branches here.
        row.Status = deadLetter ? FuseApprovalNotificationAttemptStatus.DeadLetter.ToString() : FuseApprovalNotificationAttemptStatus.Failed.ToString();
        row.AttemptCount += 1;
        // A dead letter never keeps a retry time, even when nextAttemptUtc is supplied; a plain
        // failure stores whatever was passed, including null.
        row.NextAttemptUtc = deadLetter ? null : nextAttemptUtc;
        // The error text is stored trimmed.
        row.LastError = error.Trim();
        // DeadLetterUtc comes from the server clock and is set only on the dead-letter path; a
        // later plain failure leaves an earlier value in place.
        if (deadLetter)
        {
            row.DeadLetterUtc = DateTime.UtcNow;
        }

        await _database.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        return ToRecord(row);
    }

    /// <summary>
    /// Inserts a push device registration, or updates the existing one that matches on tenant,
    /// operator, device, platform and environment.
    /// </summary>
    public async Task<FuseMobilePushDeviceRegistrationRecord> UpsertMobilePushDeviceRegistrationAsync(
        FuseMobilePushDeviceRegistrationRecord registration,
        CancellationToken cancellationToken = default)
    {
        // Those five fields form the match; Platform is compared by its enum member name because
        // that is how it is stored.
        var row = await _database.MobilePushDeviceRegistrations
            .FirstOrDefaultAsync(item =>
                item.TenantUid == registration.TenantUid
                && item.OperatorUid == registration.OperatorUid
                && item.DeviceUid == registration.DeviceUid
                && item.Platform == registration.Platform.ToString()
                && item.EnvironmentCode == registration.EnvironmentCode,
                cancellationToken)
            .ConfigureAwait(false);
        // On insert the argument itself is returned, including the RegistrationUid the caller
        // chose.
        if (row is null)
        {
            _database.MobilePushDeviceRegistrations.Add(ToEntity(registration));
            await _database.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
            return registration;
        }

        // On update RegistrationUid, RegisteredUtc and the five matching fields keep their stored
        // values; only the fields assigned here change.
        row.InstallationId = registration.InstallationId;
        row.DeviceTokenHash = registration.DeviceTokenHash;
        row.AppVersion = registration.AppVersion;
        row.Status = registration.Status.ToString();
        row.UpdatedUtc = registration.UpdatedUtc;
        row.RegisteredBy = registration.RegisteredBy;
        row.DisabledUtc = registration.DisabledUtc;
        await _database.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
        // Mapped from the stored row, so the caller gets the existing RegistrationUid and
        // RegisteredUtc rather than the ones it passed in.
        return ToRecord(row);
    }

    /// <summary>
    /// Lists a tenant's push device registrations, optionally for one operator, with row count
    /// clamped to 1 through 500.
    /// </summary>
    public async Task<IReadOnlyList<FuseMobilePushDeviceRegistrationRecord>> ListMobilePushDeviceRegistrationsAsync(
        string tenantUid,
        string? operatorUid = null,
        bool includeDisabled = false,
        int take = 100,
        CancellationToken cancellationToken = default)
    {
        var query = _database.MobilePushDeviceRegistrations
            .AsNoTracking()
            .Where(row => row.TenantUid == tenantUid);
        if (!string.IsNullOrWhiteSpace(operatorUid))
        {
            query = query.Where(row => row.OperatorUid == operatorUid.Trim());
        }

        // By default only rows whose status text is Active are returned; includeDisabled drops the
        // status filter entirely.
        if (!includeDisabled)
        {
            query = query.Where(row => row.Status == FuseMobilePushDeviceRegistrationStatus.Active.ToString());
        }

        // Ordered by operator, then platform name, then most recently updated, so one operator's
        // devices appear together with the newest first within each platform.
        var rows = await query
            .OrderBy(row => row.OperatorUid)
            .ThenBy(row => row.Platform)
            .ThenByDescending(row => row.UpdatedUtc)
            .Take(Math.Clamp(take, 1, 500))
            .ToArrayAsync(cancellationToken)
            .ConfigureAwait(false);

        return rows.Select(ToRecord).ToArray();
    }

    /// <summary>
    /// Loads the manifests for a batch of registrations in one query and pairs each registration
    /// with its manifest.
    /// </summary>
    private async Task<IReadOnlyList<FuseProviderRegistrationRecord>> HydrateProviderRegistrationsAsync(
        IReadOnlyList<FuseProviderRegistrationEntity> rows,
        CancellationToken cancellationToken)
    {
        // An empty batch returns at once without querying manifests.
        if (rows.Count == 0)
        {
            return [];
        }

        // Distinct keeps the IN list short when several registrations share one manifest.
        var manifestUids = rows.Select(row => row.ManifestUid).Distinct().ToArray();
        var manifests = await _database.AdapterCapabilityManifests.AsNoTracking()
            .Where(row => manifestUids.Contains(row.ManifestUid))
            .ToArrayAsync(cancellationToken)
            .ConfigureAwait(false);
        // ToDictionary throws if two manifest rows share a uid, since each key may appear only
        // once.
        var manifestMap = manifests.ToDictionary(row => row.ManifestUid, StringComparer.Ordinal);

        // Registrations whose manifest row was not found are left out, so the output can be
        // shorter than the input; the input order is kept.
        return rows
            .Where(row => manifestMap.ContainsKey(row.ManifestUid))
            .Select(row => ToRecord(row, manifestMap[row.ManifestUid]))
            .ToArray();
    }

    /// <summary>
    /// Flattens the requester identity into three columns and stores the requested scope map as
    /// JSON text.
    /// </summary>
    private static FuseApprovalRequestEntity ToEntity(FuseApprovalRequestRecord record)
    {
        return new FuseApprovalRequestEntity
        {
            ApprovalRequestUid = record.ApprovalRequestUid,
            TenantUid = record.TenantUid,
            ProductCode = record.ProductCode,
            EnvironmentCode = record.EnvironmentCode,
            RequestKind = record.RequestKind,
            RiskLevel = record.RiskLevel.ToString(),
            RequesterIdentityType = record.Requester.Type.ToString(),
            RequesterUid = record.Requester.SubjectUid,
            RequesterDisplayName = record.Requester.DisplayName,
            SubjectType = record.SubjectType,
            SubjectUid = record.SubjectUid,
            Reason = record.Reason,
            Status = record.Status.ToString(),
            CreatedUtc = record.CreatedUtc,
            UpdatedUtc = record.UpdatedUtc,
            ExpiresUtc = record.ExpiresUtc,
            CorrelationUid = record.CorrelationUid,
            RequestedScopeJson = JsonSerializer.Serialize(record.RequestedScope, JsonOptions),
            MetadataJson = record.MetadataJson
        };
    }

    /// <summary>
    /// Rebuilds the requester identity from its three columns and parses the status, risk and
    /// identity type names back into enums.
    /// </summary>
    private static FuseApprovalRequestRecord ToRecord(FuseApprovalRequestEntity entity)
    {
        return new FuseApprovalRequestRecord(
            entity.ApprovalRequestUid,
            entity.TenantUid,
            entity.ProductCode,
            entity.EnvironmentCode,
            entity.RequestKind,
            Enum.Parse<FuseApprovalRiskLevel>(entity.RiskLevel),
            new FuseRequesterIdentity(
                Enum.Parse<FuseRequesterIdentityType>(entity.RequesterIdentityType),
                entity.RequesterUid,
                entity.RequesterDisplayName),
            entity.SubjectType,
            entity.SubjectUid,
            entity.Reason,
            Enum.Parse<FuseApprovalRequestStatus>(entity.Status),
            entity.CreatedUtc,
            entity.UpdatedUtc,
            entity.ExpiresUtc,
            entity.CorrelationUid,
            DeserializeDictionary(entity.RequestedScopeJson),
            entity.MetadataJson);
    }

    /// <summary>
    /// Stores the decision action as its enum member name; every other field is copied unchanged.
    /// </summary>
    private static FuseApprovalDecisionEntity ToEntity(FuseApprovalDecisionRecord record)
    {
        return new FuseApprovalDecisionEntity
        {
            DecisionUid = record.DecisionUid,
            ApprovalRequestUid = record.ApprovalRequestUid,
            Action = record.Action.ToString(),
            ActorUid = record.ActorUid,
            ActorDisplayName = record.ActorDisplayName,
            Surface = record.Surface,
            Rationale = record.Rationale,
            EvidenceRef = record.EvidenceRef,
            ProviderRevision = record.ProviderRevision,
            DecidedUtc = record.DecidedUtc
        };
    }

    /// <summary>
    /// Parses the action name back into the enum; Enum.Parse throws if the stored text names no
    /// member.
    /// </summary>
    private static FuseApprovalDecisionRecord ToRecord(FuseApprovalDecisionEntity entity)
    {
        return new FuseApprovalDecisionRecord(
            entity.DecisionUid,
            entity.ApprovalRequestUid,
            Enum.Parse<FuseApprovalDecisionAction>(entity.Action),
            entity.ActorUid,
            entity.ActorDisplayName,
            entity.Surface,
            entity.Rationale,
            entity.EvidenceRef,
            entity.ProviderRevision,
            entity.DecidedUtc);
    }

    /// <summary>
    /// Lease fields are copied one to one; ScopeJson is stored as the text the record already
    /// holds.
    /// </summary>
    private static FuseApprovalLeaseEntity ToEntity(FuseApprovalLeaseRecord record)
    {
        return new FuseApprovalLeaseEntity
        {
            LeaseUid = record.LeaseUid,
            ApprovalRequestUid = record.ApprovalRequestUid,
            IssuedToIdentity = record.IssuedToIdentity,
            ScopeJson = record.ScopeJson,
            IssuedUtc = record.IssuedUtc,
            ExpiresUtc = record.ExpiresUtc,
            MaxUses = record.MaxUses,
            UseCount = record.UseCount,
            RevokedUtc = record.RevokedUtc,
            ProofHash = record.ProofHash
        };
    }

    /// <summary>
    /// Inverse of the lease ToEntity above, with no conversion of any field.
    /// </summary>
    private static FuseApprovalLeaseRecord ToRecord(FuseApprovalLeaseEntity entity)
    {
        return new FuseApprovalLeaseRecord(
            entity.LeaseUid,
            entity.ApprovalRequestUid,
            entity.IssuedToIdentity,
            entity.ScopeJson,
            entity.IssuedUtc,
            entity.ExpiresUtc,
            entity.MaxUses,
            entity.UseCount,
            entity.RevokedUtc,
            entity.ProofHash);
    }

    /// <summary>
    /// Copies the audit record, including its Id, which ListAuditAsync uses for ordering.
    /// </summary>
    private static FuseApprovalAuditEventEntity ToEntity(FuseApprovalAuditRecord record)
    {
        return new FuseApprovalAuditEventEntity
        {
            Id = record.Id,
            EventUid = record.EventUid,
            ApprovalRequestUid = record.ApprovalRequestUid,
            ActorUid = record.ActorUid,
            Surface = record.Surface,
            Action = record.Action,
            Outcome = record.Outcome,
            Rationale = record.Rationale,
            EvidenceRef = record.EvidenceRef,
            CorrelationUid = record.CorrelationUid,
            TraceId = record.TraceId,
            OccurredUtc = record.OccurredUtc
        };
    }

    /// <summary>
    /// Inverse of the audit ToEntity above; Action and Outcome are plain strings, not enums.
    /// </summary>
    private static FuseApprovalAuditRecord ToRecord(FuseApprovalAuditEventEntity entity)
    {
        return new FuseApprovalAuditRecord(
            entity.Id,
            entity.EventUid,
            entity.ApprovalRequestUid,
            entity.ActorUid,
            entity.Surface,
            entity.Action,
            entity.Outcome,
            entity.Rationale,
            entity.EvidenceRef,
            entity.CorrelationUid,
            entity.TraceId,
            entity.OccurredUtc);
    }

    /// <summary>
    /// Only Status is converted, to its enum member name; payload and routing are stored as the
    /// JSON text the record holds.
    /// </summary>
    private static FuseIntegrationOutboxEventEntity ToEntity(FuseIntegrationOutboxEventRecord record)
    {
        return new FuseIntegrationOutboxEventEntity
        {
            OutboxUid = record.OutboxUid,
            EventUid = record.EventUid,
            SchemaVersion = record.SchemaVersion,
            EventType = record.EventType,
            AggregateType = record.AggregateType,
            AggregateUid = record.AggregateUid,
            TenantUid = record.TenantUid,
            SourceAreaCode = record.SourceAreaCode,
            SourceProductCode = record.SourceProductCode,
            SourceSurface = record.SourceSurface,
            EnvironmentCode = record.EnvironmentCode,
            PayloadJson = record.PayloadJson,
            IdempotencyKey = record.IdempotencyKey,
            RoutingJson = record.RoutingJson,
            OccurredUtc = record.OccurredUtc,
            PublishedUtc = record.PublishedUtc,
            AttemptCount = record.AttemptCount,
            Status = record.Status.ToString(),
            NextAttemptUtc = record.NextAttemptUtc,
            LastError = record.LastError,
            DeadLetterUtc = record.DeadLetterUtc,
            CorrelationUid = record.CorrelationUid,
            TraceId = record.TraceId
        };
    }

    /// <summary>
    /// Status is parsed back with Enum.Parse; all other fields are copied as stored.
    /// </summary>
    private static FuseIntegrationOutboxEventRecord ToRecord(FuseIntegrationOutboxEventEntity entity)
    {
        return new FuseIntegrationOutboxEventRecord(
            entity.OutboxUid,
            entity.EventUid,
            entity.SchemaVersion,
            entity.EventType,
            entity.AggregateType,
            entity.AggregateUid,
            entity.TenantUid,
            entity.SourceAreaCode,
            entity.SourceProductCode,
            entity.SourceSurface,
            entity.EnvironmentCode,
            entity.PayloadJson,
            entity.IdempotencyKey,
            entity.RoutingJson,
            entity.OccurredUtc,
            entity.PublishedUtc,
            entity.AttemptCount,
            Enum.Parse<FuseIntegrationEventStatus>(entity.Status),
            entity.NextAttemptUtc,
            entity.LastError,
            entity.DeadLetterUtc,
            entity.CorrelationUid,
            entity.TraceId);
    }

    /// <summary>
    /// Inbox status is stored as its enum member name; MarkInboxEventProcessedAsync later rewrites
    /// it to Processed.
    /// </summary>
    private static FuseIntegrationInboxEventEntity ToEntity(FuseIntegrationInboxEventRecord record)
    {
        return new FuseIntegrationInboxEventEntity
        {
            InboxUid = record.InboxUid,
            ProviderKey = record.ProviderKey,
            TenantProviderBindingUid = record.TenantProviderBindingUid,
            ExternalEventId = record.ExternalEventId,
            ExternalInstallationId = record.ExternalInstallationId,
            RequestPath = record.RequestPath,
            SignatureVerified = record.SignatureVerified,
            ReceivedUtc = record.ReceivedUtc,
            ProcessedUtc = record.ProcessedUtc,
            PayloadHash = record.PayloadHash,
            PayloadJson = record.PayloadJson,
            IdempotencyKey = record.IdempotencyKey,
            Status = record.Status.ToString(),
            AttemptCount = record.AttemptCount,
            NextAttemptUtc = record.NextAttemptUtc,
            LastError = record.LastError,
            DeadLetterUtc = record.DeadLetterUtc,
            CorrelationUid = record.CorrelationUid,
            TraceId = record.TraceId,
            ResolvedTenantUid = record.ResolvedTenantUid
        };
    }

    /// <summary>
    /// The same status column is parsed here and in the inbox summary builder, so both need the
    /// stored text to be an exact member name.
    /// </summary>
    private static FuseIntegrationInboxEventRecord ToRecord(FuseIntegrationInboxEventEntity entity)
    {
        return new FuseIntegrationInboxEventRecord(
            entity.InboxUid,
            entity.ProviderKey,
            entity.TenantProviderBindingUid,
            entity.ExternalEventId,
            entity.ExternalInstallationId,
            entity.RequestPath,
            entity.SignatureVerified,
            entity.ReceivedUtc,
            entity.ProcessedUtc,
            entity.PayloadHash,
            entity.PayloadJson,
            entity.IdempotencyKey,
            Enum.Parse<FuseIntegrationEventStatus>(entity.Status),
            entity.AttemptCount,
            entity.NextAttemptUtc,
            entity.LastError,
            entity.DeadLetterUtc,
            entity.CorrelationUid,
            entity.TraceId,
            entity.ResolvedTenantUid);
    }

    /// <summary>
    /// Notification status is stored as its enum member name, the form the status filter and the
    /// mark methods write and compare.
    /// </summary>
    private static FuseApprovalNotificationAttemptEntity ToEntity(FuseApprovalNotificationAttemptRecord record)
    {
        return new FuseApprovalNotificationAttemptEntity
        {
            NotificationAttemptUid = record.NotificationAttemptUid,
            ApprovalRequestUid = record.ApprovalRequestUid,
            TenantUid = record.TenantUid,
            ChannelKey = record.ChannelKey,
            TargetUid = record.TargetUid,
            TargetDisplayName = record.TargetDisplayName,
            TargetType = record.TargetType,
            DeliveryAddressHash = record.DeliveryAddressHash,
            TemplateKey = record.TemplateKey,
            PayloadJson = record.PayloadJson,
            IdempotencyKey = record.IdempotencyKey,
            Status = record.Status.ToString(),
            CreatedUtc = record.CreatedUtc,
            SentUtc = record.SentUtc,
            AttemptCount = record.AttemptCount,
            NextAttemptUtc = record.NextAttemptUtc,
            LastError = record.LastError,
            DeadLetterUtc = record.DeadLetterUtc,
            CorrelationUid = record.CorrelationUid,
            TraceId = record.TraceId
        };
    }

    /// <summary>
    /// Inverse of the notification ToEntity above, parsing only the status text back into the enum.
    /// </summary>
    private static FuseApprovalNotificationAttemptRecord ToRecord(FuseApprovalNotificationAttemptEntity entity)
    {
        return new FuseApprovalNotificationAttemptRecord(
            entity.NotificationAttemptUid,
            entity.ApprovalRequestUid,
            entity.TenantUid,
            entity.ChannelKey,
            entity.TargetUid,
            entity.TargetDisplayName,
            entity.TargetType,
            entity.DeliveryAddressHash,
            entity.TemplateKey,
            entity.PayloadJson,
            entity.IdempotencyKey,
            Enum.Parse<FuseApprovalNotificationAttemptStatus>(entity.Status),
            entity.CreatedUtc,
            entity.SentUtc,
            entity.AttemptCount,
            entity.NextAttemptUtc,
            entity.LastError,
            entity.DeadLetterUtc,
            entity.CorrelationUid,
            entity.TraceId);
    }

    /// <summary>
    /// Platform and Status are stored as enum member names; the upsert match compares Platform in
    /// that same form.
    /// </summary>
    private static FuseMobilePushDeviceRegistrationEntity ToEntity(FuseMobilePushDeviceRegistrationRecord record)
    {
        return new FuseMobilePushDeviceRegistrationEntity
        {
            RegistrationUid = record.RegistrationUid,
            TenantUid = record.TenantUid,
            OperatorUid = record.OperatorUid,
            DeviceUid = record.DeviceUid,
            Platform = record.Platform.ToString(),
            InstallationId = record.InstallationId,
            DeviceTokenHash = record.DeviceTokenHash,
            AppVersion = record.AppVersion,
            EnvironmentCode = record.EnvironmentCode,
            Status = record.Status.ToString(),
            RegisteredUtc = record.RegisteredUtc,
            UpdatedUtc = record.UpdatedUtc,
            RegisteredBy = record.RegisteredBy,
            DisabledUtc = record.DisabledUtc
        };
    }

    /// <summary>
    /// Parses platform and status text back into their enums; every other field is copied as
    /// stored.
    /// </summary>
    private static FuseMobilePushDeviceRegistrationRecord ToRecord(FuseMobilePushDeviceRegistrationEntity entity)
    {
        return new FuseMobilePushDeviceRegistrationRecord(
            entity.RegistrationUid,
            entity.TenantUid,
            entity.OperatorUid,
            entity.DeviceUid,
            Enum.Parse<FuseMobilePushPlatform>(entity.Platform),
            entity.InstallationId,
            entity.DeviceTokenHash,
            entity.AppVersion,
            entity.EnvironmentCode,
            Enum.Parse<FuseMobilePushDeviceRegistrationStatus>(entity.Status),
            entity.RegisteredUtc,
            entity.UpdatedUtc,
            entity.RegisteredBy,
            entity.DisabledUtc);
    }

    /// <summary>
    /// The four string collections are each serialized to a JSON array; the other fields are copied
    /// unchanged.
    /// </summary>
    private static FuseAdapterCapabilityManifestEntity ToEntity(FuseAdapterCapabilityManifest record)
    {
        return new FuseAdapterCapabilityManifestEntity
        {
            ManifestUid = record.ManifestUid,
            AdapterKey = record.AdapterKey,
            ProviderFamily = record.ProviderFamily,
            SupportedRequestKindsJson = JsonSerializer.Serialize(record.SupportedRequestKinds, JsonOptions),
            SupportedDirectionsJson = JsonSerializer.Serialize(record.SupportedDirections, JsonOptions),
            AuthModel = record.AuthModel,
            RequiredScopesJson = JsonSerializer.Serialize(record.RequiredScopes, JsonOptions),
            SupportedStaleStateFieldsJson = JsonSerializer.Serialize(record.SupportedStaleStateFields, JsonOptions),
            IdempotencyStrategy = record.IdempotencyStrategy,
            WebhookSignatureStrategy = record.WebhookSignatureStrategy,
            SecretReferenceRequirements = record.SecretReferenceRequirements,
            TenantBindingRequirements = record.TenantBindingRequirements,
            WriteBackSupport = record.WriteBackSupport,
            MayHandlePlaintextSecretMaterial = record.MayHandlePlaintextSecretMaterial
        };
    }

    /// <summary>
    /// Keeps only the manifest's uid; the manifest itself is saved separately by
    /// RegisterProviderAsync.
    /// </summary>
    private static FuseProviderRegistrationEntity ToEntity(FuseProviderRegistrationRecord record)
    {
        return new FuseProviderRegistrationEntity
        {
            ProviderRegistrationUid = record.ProviderRegistrationUid,
            ProviderKey = record.ProviderKey,
            ProviderFamily = record.ProviderFamily,
            AdapterType = record.AdapterType,
            Owner = record.Owner,
            ManifestUid = record.CapabilityManifest.ManifestUid,
            Enabled = record.Enabled,
            IngressRouteKey = record.IngressRouteKey,
            OperationalNotes = record.OperationalNotes,
            CreatedUtc = record.CreatedUtc
        };
    }

    /// <summary>
    /// Needs the manifest entity separately because the registration row holds only its uid;
    /// HydrateProviderRegistrationsAsync supplies it.
    /// </summary>
    private static FuseProviderRegistrationRecord ToRecord(FuseProviderRegistrationEntity entity, FuseAdapterCapabilityManifestEntity manifestEntity)
    {
        return new FuseProviderRegistrationRecord(
            entity.ProviderRegistrationUid,
            entity.ProviderKey,
            entity.ProviderFamily,
            entity.AdapterType,
            entity.Owner,
            ToRecord(manifestEntity),
            entity.Enabled,
            entity.IngressRouteKey,
            entity.OperationalNotes,
            entity.CreatedUtc);
    }

    /// <summary>
    /// The four JSON arrays go through DeserializeList, so they come back trimmed, with blanks and
    /// case-insensitive duplicates removed.
    /// </summary>
    private static FuseAdapterCapabilityManifest ToRecord(FuseAdapterCapabilityManifestEntity entity)
    {
        return new FuseAdapterCapabilityManifest(
            entity.ManifestUid,
            entity.AdapterKey,
            entity.ProviderFamily,
            DeserializeList(entity.SupportedRequestKindsJson),
            DeserializeList(entity.SupportedDirectionsJson),
            entity.AuthModel,
            DeserializeList(entity.RequiredScopesJson),
            DeserializeList(entity.SupportedStaleStateFieldsJson),
            entity.IdempotencyStrategy,
            entity.WebhookSignatureStrategy,
            entity.SecretReferenceRequirements,
            entity.TenantBindingRequirements,
            entity.WriteBackSupport,
            entity.MayHandlePlaintextSecretMaterial);
    }

    /// <summary>
    /// Binding Status is a plain string here, not an enum, which is why
    /// FindActiveTenantProviderBindingAsync compares it with the literal "active".
    /// </summary>
    private static FuseTenantProviderBindingEntity ToEntity(FuseTenantProviderBindingRecord record)
    {
        return new FuseTenantProviderBindingEntity
        {
            TenantProviderBindingUid = record.TenantProviderBindingUid,
            TenantUid = record.TenantUid,
            EnvironmentCode = record.EnvironmentCode,
            ProviderRegistrationUid = record.ProviderRegistrationUid,
            ExternalInstallationId = record.ExternalInstallationId,
            CredentialReferenceKey = record.CredentialReferenceKey,
            WebhookSecretReferenceKey = record.WebhookSecretReferenceKey,
            EnabledRequestKindsJson = JsonSerializer.Serialize(record.EnabledRequestKinds, JsonOptions),
            EnabledDirectionsJson = JsonSerializer.Serialize(record.EnabledDirections, JsonOptions),
            Status = record.Status,
            ApprovedBy = record.ApprovedBy,
            CreatedUtc = record.CreatedUtc,
            LastRotatedUtc = record.LastRotatedUtc,
            LastReviewedUtc = record.LastReviewedUtc
        };
    }

    /// <summary>
    /// Request kinds and directions are read back through DeserializeList and so come back
    /// normalized.
    /// </summary>
    private static FuseTenantProviderBindingRecord ToRecord(FuseTenantProviderBindingEntity entity)
    {
        return new FuseTenantProviderBindingRecord(
            entity.TenantProviderBindingUid,
            entity.TenantUid,
            entity.EnvironmentCode,
            entity.ProviderRegistrationUid,
            entity.ExternalInstallationId,
            entity.CredentialReferenceKey,
            entity.WebhookSecretReferenceKey,
            DeserializeList(entity.EnabledRequestKindsJson),
            DeserializeList(entity.EnabledDirectionsJson),
            entity.Status,
            entity.ApprovedBy,
            entity.CreatedUtc,
            entity.LastRotatedUtc,
            entity.LastReviewedUtc);
    }

    /// <summary>
    /// Used for the insert branch of the upsert; the surfaces list is stored as a JSON array.
    /// </summary>
    private static FuseTenantOperatorPolicyEntity ToEntity(FuseTenantOperatorPolicyRecord record)
    {
        return new FuseTenantOperatorPolicyEntity
        {
            TenantUid = record.TenantUid,
            CachedSessionMaxAgeHours = record.CachedSessionMaxAgeHours,
            MicrosoftEntraEnabled = record.MicrosoftEntraEnabled,
            ContractorPasswordEnabled = record.ContractorPasswordEnabled,
            BiometricUnlockRequiredForSavedSession = record.BiometricUnlockRequiredForSavedSession,
            SignOutExpiredCachedSessions = record.SignOutExpiredCachedSessions,
            EnabledApprovalSurfacesJson = JsonSerializer.Serialize(record.EnabledApprovalSurfaces, JsonOptions),
            WatchApprovalsEnabled = record.WatchApprovalsEnabled,
            WatchApprovalMode = record.WatchApprovalMode,
            Source = record.Source,
            EffectiveUtc = record.EffectiveUtc
        };
    }

    /// <summary>
    /// Used for the update branch of the upsert; it must list every mutable field, or a changed
    /// value would silently keep its old stored value.
    /// </summary>
    private static void Apply(FuseTenantOperatorPolicyRecord record, FuseTenantOperatorPolicyEntity entity)
    {
        entity.CachedSessionMaxAgeHours = record.CachedSessionMaxAgeHours;
        entity.MicrosoftEntraEnabled = record.MicrosoftEntraEnabled;
        entity.ContractorPasswordEnabled = record.ContractorPasswordEnabled;
        entity.BiometricUnlockRequiredForSavedSession = record.BiometricUnlockRequiredForSavedSession;
        entity.SignOutExpiredCachedSessions = record.SignOutExpiredCachedSessions;
        entity.EnabledApprovalSurfacesJson = JsonSerializer.Serialize(record.EnabledApprovalSurfaces, JsonOptions);
        entity.WatchApprovalsEnabled = record.WatchApprovalsEnabled;
        entity.WatchApprovalMode = record.WatchApprovalMode;
        entity.Source = record.Source;
        entity.EffectiveUtc = record.EffectiveUtc;
    }

    /// <summary>
    /// The approval surfaces come back through DeserializeList and are normalized like every other
    /// stored list.
    /// </summary>
    private static FuseTenantOperatorPolicyRecord ToRecord(FuseTenantOperatorPolicyEntity entity)
    {
        return new FuseTenantOperatorPolicyRecord(
            entity.TenantUid,
            entity.CachedSessionMaxAgeHours,
            entity.MicrosoftEntraEnabled,
            entity.ContractorPasswordEnabled,
            entity.BiometricUnlockRequiredForSavedSession,
            entity.SignOutExpiredCachedSessions,
            DeserializeList(entity.EnabledApprovalSurfacesJson),
            entity.WatchApprovalsEnabled,
            entity.WatchApprovalMode,
            entity.Source,
            entity.EffectiveUtc);
    }

    /// <summary>
    /// Null, empty or whitespace JSON yields an empty map, and so does a JSON null literal; other
    /// invalid JSON makes Deserialize throw.
    /// </summary>
    private static IReadOnlyDictionary<string, string> DeserializeDictionary(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        return JsonSerializer.Deserialize<Dictionary<string, string>>(json, JsonOptions)
            ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Null, empty or whitespace JSON yields an empty array, as does a JSON null literal.
    /// </summary>
    private static IReadOnlyList<string> DeserializeList(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return Array.Empty<string>();
        }

        // Drops blank entries, trims the rest and removes duplicates ignoring case, keeping the
        // first spelling and order. For example [" a", "A", "", "b"] becomes ["a", "b"].
        return JsonSerializer.Deserialize<string[]>(json, JsonOptions)?.Where(item => !string.IsNullOrWhiteSpace(item)).Select(item => item.Trim()).Distinct(StringComparer.OrdinalIgnoreCase).ToArray()
            ?? Array.Empty<string>();
    }
}
