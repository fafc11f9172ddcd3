/*
 * Integration tests of the provider registry in the approval repository: registering providers
 * with their capability manifests, binding them to tenants and installations, finding the active
 * binding for a provider key and installation, and inserting or updating a tenant's operator
 * policy. The registry lists also hold other tests' rows, so each test picks out its own through
 * fresh provider keys, tenant uids or installation ids.
 */
using Elveto.Fuse.Domain.Approvals;
using Elveto.Fuse.Modules.Approvals;
using Microsoft.Extensions.DependencyInjection;
using static Elveto.Fuse.Persistence.Tests.FuseRecords;

namespace Elveto.Fuse.Persistence.Tests;

public sealed class ProviderRegistryTests
{
    [Fact]
    public async Task Registered_providers_are_listed_with_their_manifest_and_a_tenants_enabled_ones_newest_first()
    {
        using var services = FuseTestDatabase.CreateMigratedServices();
        using var scope = services.CreateScope();
        var repository = scope.ServiceProvider.GetRequiredService<IFuseApprovalRepository>();
        var tenantUid = Uid("tenant");
        var registrationUid = Uid("registration");
        // older and newer are created two hours and one hour ago. The disabled provider gets
        // Now().
        var older = Provider(createdUtc: Now().AddHours(-2), providerRegistrationUid: registrationUid + "-a");
        var newer = Provider(createdUtc: Now().AddHours(-1), providerRegistrationUid: registrationUid + "-b");
        var disabled = Provider(enabled: false);
        foreach (var provider in new[] { older, newer, disabled })
        {
            await repository.RegisterProviderAsync(provider);
        }

        // older is bound twice. The expected tenant list at 566 is [newer, older]: each provider
        // appears once, the disabled provider is left out, and the newest registration comes
        // first.
        foreach (var provider in new[] { older, older, newer, disabled })
        {
            await repository.CreateTenantProviderBindingAsync(Binding(tenantUid, provider, Uid("installation")));
        }

        var all = await repository.ListProviderRegistrationsAsync();
        // The full list holds other tests' providers, so the stored one is picked by its fresh
        // key. Assert.Single also checks that the key occurs only once.
        var stored = Assert.Single(all, provider => provider.ProviderKey == newer.ProviderKey);

        // The manifest's list of request kinds and its signature strategy must survive the round
        // trip.
        Assert.Equal(newer.CapabilityManifest.SupportedRequestKinds, stored.CapabilityManifest.SupportedRequestKinds);
        Assert.Equal(newer.CapabilityManifest.WebhookSignatureStrategy, stored.CapabilityManifest.WebhookSignatureStrategy);
        // The unfiltered list includes disabled providers.
        Assert.Contains(all, provider => provider.ProviderKey == disabled.ProviderKey);
        Assert.Equal(
            [newer.ProviderKey, older.ProviderKey],
            (await repository.ListProviderRegistrationsForTenantAsync(tenantUid)).Select(provider => provider.ProviderKey));
        // With take: 1, only the newest enabled provider bound to the tenant remains.
        Assert.Equal(newer.ProviderKey, Assert.Single(await repository.ListProviderRegistrationsForTenantAsync(tenantUid, take: 1)).ProviderKey);
    }

    [Fact]
    public async Task Bindings_are_created_found_while_active_and_listed_per_tenant_or_for_all()
    {
        using var services = FuseTestDatabase.CreateMigratedServices();
        using var scope = services.CreateScope();
        var repository = scope.ServiceProvider.GetRequiredService<IFuseApprovalRepository>();
        var tenantUid = Uid("tenant");
        var provider = Provider();
        var other = Provider();
        await repository.RegisterProviderAsync(provider);
        await repository.RegisterProviderAsync(other);
        var installationId = Uid("installation");
        // This binding is created a minute before otherBinding, so the tenant list at 593 expects
        // otherBinding first.
        var binding = Binding(tenantUid, provider, installationId, createdUtc: Now().AddMinutes(-1));
        var otherBinding = Binding(tenantUid, other, Uid("installation"));

        await repository.CreateTenantProviderBindingAsync(binding);
        await repository.CreateTenantProviderBindingAsync(otherBinding);

        // The lookup uses only the provider key and the installation id, not the tenant.
        var found = await repository.FindActiveTenantProviderBindingAsync(provider.ProviderKey, installationId);
        Assert.Equal(binding.TenantProviderBindingUid, found!.TenantProviderBindingUid);
        Assert.Equal(binding.EnabledRequestKinds, found.EnabledRequestKinds);
        Assert.Equal(
            [otherBinding.TenantProviderBindingUid, binding.TenantProviderBindingUid],
            (await repository.ListTenantProviderBindingsAsync(tenantUid: tenantUid)).Select(row => row.TenantProviderBindingUid));
        Assert.Equal(
            binding.TenantProviderBindingUid,
            Assert.Single(await repository.ListTenantProviderBindingsAsync(tenantUid: tenantUid, providerKey: provider.ProviderKey)).TenantProviderBindingUid);
        // A provider filter with no tenant filter still returns one row, because the provider key
        // is fresh.
        Assert.Equal(
            binding.TenantProviderBindingUid,
            Assert.Single(await repository.ListTenantProviderBindingsAsync(providerKey: provider.ProviderKey)).TenantProviderBindingUid);
        // With neither filter, all bindings come back, including both of this test's bindings.
        var all = await repository.ListTenantProviderBindingsAsync(providerKey: null);
        Assert.Contains(all, row => row.TenantProviderBindingUid == binding.TenantProviderBindingUid);
        Assert.Contains(all, row => row.TenantProviderBindingUid == otherBinding.TenantProviderBindingUid);
    }

    [Fact]
    public async Task The_active_binding_skips_inactive_bindings_and_disabled_providers()
    {
        using var services = FuseTestDatabase.CreateMigratedServices();
        using var scope = services.CreateScope();
        var repository = scope.ServiceProvider.GetRequiredService<IFuseApprovalRepository>();
        var tenantUid = Uid("tenant");
        var provider = Provider();
        var disabled = Provider(enabled: false);
        await repository.RegisterProviderAsync(provider);
        await repository.RegisterProviderAsync(disabled);
        var installationId = Uid("installation");
        // The revoked binding is created a minute in the future, so it is the newest binding for
        // this provider and installation. The lookup must still return null, so the status, and
        // not the order, decides.
        await repository.CreateTenantProviderBindingAsync(Binding(tenantUid, provider, installationId, status: "revoked", createdUtc: Now().AddMinutes(1)));
        // The binding itself is active, but its provider is disabled, so the lookup on that
        // provider key must also return null.
        await repository.CreateTenantProviderBindingAsync(Binding(tenantUid, disabled, installationId));

        Assert.Null(await repository.FindActiveTenantProviderBindingAsync(provider.ProviderKey, installationId));
        Assert.Null(await repository.FindActiveTenantProviderBindingAsync(disabled.ProviderKey, installationId));

        var active = Binding(tenantUid, provider, installationId);
        await repository.CreateTenantProviderBindingAsync(active);
        // The active binding is found even though the revoked one is newer.
        Assert.Equal(active.TenantProviderBindingUid, (await repository.FindActiveTenantProviderBindingAsync(provider.ProviderKey, installationId))!.TenantProviderBindingUid);
    }

    [Fact]
    public async Task A_tenant_operator_policy_is_inserted_then_updated_in_place()
    {
        using var services = FuseTestDatabase.CreateMigratedServices();
        using var scope = services.CreateScope();
        var repository = scope.ServiceProvider.GetRequiredService<IFuseApprovalRepository>();
        var tenantUid = Uid("tenant");
        var policy = new FuseTenantOperatorPolicyRecord(tenantUid, 12, true, false, true, true, ["mobile", "web"], false, "off", "admin", Now());

        // No policy exists for a fresh tenant before the first upsert.
        Assert.Null(await repository.FindTenantOperatorPolicyAsync(tenantUid));
        await repository.UpsertTenantOperatorPolicyAsync(policy);
        var inserted = await repository.FindTenantOperatorPolicyAsync(tenantUid);
        var changed = policy with { CachedSessionMaxAgeHours = 4, EnabledApprovalSurfaces = ["watch"], WatchApprovalsEnabled = true, WatchApprovalMode = "approve-only" };
        // The update goes through a repository from a separate scope. The read at 648 through the
        // first repository is then expected to show the updated values.
        using (var secondScope = services.CreateScope())
        {
            await secondScope.ServiceProvider.GetRequiredService<IFuseApprovalRepository>().UpsertTenantOperatorPolicyAsync(changed);
        }

        var updated = await repository.FindTenantOperatorPolicyAsync(tenantUid);

        // The surface lists are compared element by element, so their order must be kept as well.
        Assert.Equal(policy.EnabledApprovalSurfaces, inserted!.EnabledApprovalSurfaces);
        Assert.Equal(12, inserted.CachedSessionMaxAgeHours);
        Assert.Equal(4, updated!.CachedSessionMaxAgeHours);
        Assert.Equal(["watch"], updated.EnabledApprovalSurfaces);
        Assert.True(updated.WatchApprovalsEnabled);
        Assert.Equal("approve-only", updated.WatchApprovalMode);
    }
}
