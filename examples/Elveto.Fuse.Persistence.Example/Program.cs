// A console host for the library: it configures, migrates and calls the registered interfaces as a host does.
using Elveto.Fuse.Domain.Approvals;
using Elveto.Fuse.Domain.Secrets;
using Elveto.Fuse.Modules.Approvals;
using Elveto.Fuse.Modules.Secrets;
using Elveto.Fuse.Persistence;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

// Configuration comes only from environment variables, where a double underscore stands for the
// colon in a key (ConnectionStrings__PostgreSql for ConnectionStrings:PostgreSql). ValidateOnBuild
// checks every registration when the provider is built, and ValidateScopes makes resolving a
// scoped service from the root provider throw.
var configuration = new ConfigurationBuilder().AddEnvironmentVariables().Build();
await using var services = new ServiceCollection()
    .AddFusePersistence(configuration)
    .BuildServiceProvider(new ServiceProviderOptions { ValidateScopes = true, ValidateOnBuild = true });
// Everything below is resolved from this scope and not from the root provider, which is what
// ValidateScopes requires of scoped services.
await using var scope = services.CreateAsyncScope();
var provider = scope.ServiceProvider;

// Migration runs before any repository call so the tables exist. MigrateAsync applies only the
// migrations still pending, so running the example again is harmless.
await provider.GetRequiredService<FuseDbContext>().Database.MigrateAsync();
Console.WriteLine("Migrated the fuse schema.");

const string TenantUid = "tenant-example";
var repository = provider.GetRequiredService<IFuseApprovalRepository>();
// One timestamp serves as both the created and updated time, and as the base of the four-hour
// expiry passed below.
var now = DateTime.UtcNow;
var requestUid = NewUid();
var correlationUid = NewUid();

// The request is handed over in one call together with the audit entry and the outbox event that
// record it.
await repository.CreateRequestAsync(
    new FuseApprovalRequestRecord(
        requestUid,
        TenantUid,
        "FUSE",
        "dev",
        "deployment.release",
        FuseApprovalRiskLevel.High,
        new FuseRequesterIdentity(FuseRequesterIdentityType.User, "user-ada", "Ada Operator"),
        "release",
        "release-42",
        "Ship release 42 to production.",
        FuseApprovalRequestStatus.Pending,
        now,
        now,
        now.AddHours(4),
        correlationUid,
        new Dictionary<string, string> { ["environment"] = "production" },
        "{}"),
    Audit("user-ada", "approval.requested", "Requested"),
    Outbox("fuse.approval.requested"));
Console.WriteLine($"Created approval request {requestUid}.");

var leaseUid = NewUid();
// Approving passes the decision, the new status, its own audit entry and outbox event, and a lease
// for the deployer service that is valid for thirty minutes from issue.
await repository.DecideAsync(
    requestUid,
    new FuseApprovalDecisionRecord(
        NewUid(), requestUid, FuseApprovalDecisionAction.Approve, "user-grace", "Grace Approver", "web",
        "Release notes reviewed.", null, null, DateTime.UtcNow),
    FuseApprovalRequestStatus.Approved,
    Audit("user-grace", "approval.approved", "Approved"),
    Outbox("fuse.approval.approved"),
    new FuseApprovalLeaseRecord(
        leaseUid, requestUid, "service-deployer", "{\"environment\":\"production\"}",
        DateTime.UtcNow, DateTime.UtcNow.AddMinutes(30), 1, 0, null, "proof-hash-example"));
// The tests show that RedeemLeaseAsync returns null for an unknown lease uid. Here the lease uid
// is the one just issued with the approval.
var lease = await repository.RedeemLeaseAsync(
    leaseUid,
    Audit("service-deployer", "lease.redeemed", "Redeemed"),
    Outbox("fuse.approval.lease_redeemed"));
Console.WriteLine($"Redeemed lease {leaseUid}: used {lease!.UseCount} of {lease.MaxUses}.");

var request = await repository.FindRequestAsync(requestUid);
Console.WriteLine($"Request status: {request!.Status}");
Console.WriteLine("Audit trail:");
foreach (var audit in await repository.ListAuditAsync(requestUid))
{
    Console.WriteLine($"  {audit.OccurredUtc:O} {audit.ActorUid} {audit.Action} {audit.Outcome}");
}

// GetService returns null when no protector is registered, and the else branch reports that case
// as no encryption key being configured.
if (provider.GetService<IElvetoSecretValueProtector>() is { } protector)
{
    const string ReferenceKey = "ens://tenant-example/dev/fuse/integrations/github/webhook-secret";
    var catalog = provider.GetRequiredService<IWritableElvetoSecretsCatalog>();
    var store = provider.GetRequiredService<IElvetoSecretEncryptedValueStore>();
    // Reusing the secret uid already catalogued under the reference key makes a rerun add a new
    // value version to the same secret instead of creating a second one. A fresh uid is used only
    // the first time.
    var secretUid = (await catalog.ResolveMetadataAsync(ReferenceKey))?.SecretUid ?? NewUid();
    // The version is a 'v' followed by the UTC time down to milliseconds, so runs more than a
    // millisecond apart get distinct versions that sort by time.
    var valueVersion = $"v{DateTime.UtcNow:yyyyMMddHHmmssfff}";

    // The encrypted value carries the key version it was made with, and that key version is copied
    // into the metadata record below.
    var encrypted = protector.Protect(secretUid, valueVersion, "example webhook secret", "example");
    var metadata = await catalog.UpsertMetadataAsync(new ElvetoSecretMetadataRecord(
        secretUid, ReferenceKey, "", "", "", "", "", ElvetoSecretStatus.Active,
        valueVersion, encrypted.KeyVersion, "policy-v1", default, default, DateTime.UtcNow));
    await store.StoreEncryptedValueAsync(encrypted);

    // The current value is read back from the store and unprotected, which shows the whole write
    // and read path end to end.
    var current = await store.FindCurrentEncryptedValueAsync(secretUid);
    Console.WriteLine($"Secret {metadata.ReferenceKey} ({metadata.ScopePath}/{metadata.SecretName}) version {current!.ValueVersion}: {protector.Unprotect(current)}");
}
else
{
    Console.WriteLine("No encryption key configured: skipped the secrets part.");
}

// Format "N" gives 32 hexadecimal digits with no hyphens.
static string NewUid() => Guid.NewGuid().ToString("N");

// Captures requestUid and correlationUid, so every audit entry in the example belongs to the one
// request and shares its correlation uid.
FuseApprovalAuditRecord Audit(string actorUid, string action, string outcome)
    => new(0, NewUid(), requestUid, actorUid, "example", action, outcome, null, null, correlationUid, null, DateTime.UtcNow);

FuseIntegrationOutboxEventRecord Outbox(string eventType)
{
    // The same event uid fills two fields of the record, and the outbox row itself gets a separate
    // uid.
    var eventUid = NewUid();
    return new FuseIntegrationOutboxEventRecord(
        NewUid(), eventUid, "1", eventType, "approval_request", requestUid, TenantUid, "FUSE", "FUSE", "example", "dev",
        "{}", eventUid, "{}", DateTime.UtcNow, null, 0, FuseIntegrationEventStatus.Pending, null, null, null, correlationUid, null);
}
