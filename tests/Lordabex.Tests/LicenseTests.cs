/*
 * Drives the licence service through startup checks, trial, activation and recovery, with a
 * StubHandler in place of the platform server. A shared CredentialStoreService holds the licence
 * between calls. Store seeds that store, and Service wires a fresh LicenseService over it. Each
 * test then asserts the returned state and which requests, if any, reached the handler. The last
 * facts check the credential store and the fingerprint on their own.
 */
using Lordabex.Core.Models;
using Lordabex.Core.Services;
using Xunit;

namespace Lordabex.Tests;

public class LicenseTests
{
    /// <summary>
    /// One store per test instance, shared by Store, Service and the assertions, so a licence saved
    /// by one call is what the next call loads.
    /// </summary>
    private readonly CredentialStoreService _store = new();

    public LicenseTests() => Isolation.Reset();

    private LicenseService Service(StubHandler handler) =>
        new(_store, new PlatformApiClient(handler.Client()), new FingerprintService());

    /// <summary>
    /// Every request through this handler gets a 403 whose error body carries the given code,
    /// message and upgrade link.
    /// </summary>
    private static StubHandler Refusing(string code, string message, string? upgradeUrl = null) =>
        new(_ => StubHandler.Refusal(code, message, upgradeUrl));

    /// <summary>
    /// Binds the saved licence to this machine's current fingerprint, so cases differ only in type,
    /// expiry, revalidation time and status.
    /// </summary>
    private void Store(LicenseType type, DateTimeOffset? expiresAt, DateTimeOffset revalidateAfter, LicenseStatus status = LicenseStatus.Active) =>
        _store.SaveLicense(new LicenseInfo
        {
            LicenseKey = "KEY-1", SeatKey = "seat-1", FingerprintHash = new FingerprintService().GetFingerprint(),
            Type = type, Status = status, ExpiresAt = expiresAt, RevalidateAfter = revalidateAfter
        });

    [Fact]
    public async Task No_stored_licence_is_a_first_run()
    {
        var handler = Refusing("x", "x");
        Assert.Equal(StartupLicenseState.FirstRun, (await Service(handler).CheckOnStartupAsync()).State);
        // With nothing stored, first run is reached without any request.
        Assert.Empty(handler.Requests);
    }

    [Fact]
    public async Task Expired_or_revoked_licences_are_refused_without_asking_the_server()
    {
        var handler = Refusing("x", "x");
        // Expiry is a day ago while revalidation is thirty days ahead, so the expiry alone
        // decides. The licence type picks TrialExpired or LicenseExpired.
        var past = DateTimeOffset.UtcNow.AddDays(-1);
        var later = DateTimeOffset.UtcNow.AddDays(30);

        Store(LicenseType.Trial, past, later);
        Assert.Equal(StartupLicenseState.TrialExpired, (await Service(handler).CheckOnStartupAsync()).State);
        Store(LicenseType.Annual, past, later);
        Assert.Equal(StartupLicenseState.LicenseExpired, (await Service(handler).CheckOnStartupAsync()).State);
        // A Revoked status with no expiry gives LicenseRevoked. In none of the three cases does a
        // request reach the handler.
        Store(LicenseType.Annual, null, later, LicenseStatus.Revoked);
        Assert.Equal(StartupLicenseState.LicenseRevoked, (await Service(handler).CheckOnStartupAsync()).State);
        Assert.Empty(handler.Requests);
    }

    [Fact]
    public async Task Due_revalidation_maps_refusals_and_failures()
    {
        // RevalidateAfter one minute in the past makes revalidation due, so each startup check
        // below contacts the server.
        var due = DateTimeOffset.UtcNow.AddMinutes(-1);
        Store(LicenseType.Annual, null, due);

        var revoked = Refusing("license_revoked", "Seat revoked by the owner.");
        var result = await Service(revoked).CheckOnStartupAsync();
        Assert.Equal((StartupLicenseState.LicenseRevoked, "Seat revoked by the owner."), (result.State, result.Message));
        var request = Assert.Single(revoked.Requests).Request;
        // The revalidation request identifies the seat through the X-Capability-Key header, which
        // carries the stored seat key.
        Assert.Equal("seat-1", request.Headers.GetValues("X-Capability-Key").Single());

        result = await Service(Refusing("rotation_exhausted", "Too many rotations.")).CheckOnStartupAsync();
        Assert.Equal(StartupLicenseState.RotationExhausted, result.State);

        // A refusal code with no mapping of its own falls back to ValidationFailed but still
        // passes the server's message through.
        result = await Service(Refusing("server_busy", "Try again later.")).CheckOnStartupAsync();
        Assert.Equal((StartupLicenseState.ValidationFailed, "Try again later."), (result.State, result.Message));

        // A network exception also gives ValidationFailed with some message, and the stored
        // licence survives, as the seat key check shows.
        result = await Service(new StubHandler(_ => throw new HttpRequestException("offline"))).CheckOnStartupAsync();
        Assert.Equal(StartupLicenseState.ValidationFailed, result.State);
        Assert.NotNull(result.Message);
        Assert.Equal("seat-1", _store.LoadLicense()!.SeatKey);
    }

    [Fact]
    public async Task Refused_trial_returns_the_message_and_upgrade_link_and_stores_nothing()
    {
        var handler = Refusing("trial_used", "A trial was already used on this device.", "https://vendor.test/pricing");

        var result = await Service(handler).RequestTrialAsync();

        Assert.Equal(("A trial was already used on this device.", "https://vendor.test/pricing"), (result.Message, result.UpgradeUrl));
        Assert.Null(result.License);
        Assert.Null(_store.LoadLicense());
        // The trial request body carries the machine fingerprint.
        Assert.Contains(new FingerprintService().GetFingerprint(), handler.Requests[0].Body);
    }

    [Fact]
    public async Task Refused_or_failed_activation_returns_a_message_and_stores_nothing()
    {
        var handler = Refusing("invalid_key", "This licence key is not valid.");
        var result = await Service(handler).ActivateAsync("BAD KEY");
        Assert.Equal("This licence key is not valid.", result.Message);
        Assert.Null(result.License);
        // The key is escaped into the URL path, so "BAD KEY" becomes BAD%20KEY.
        Assert.EndsWith("api/v1/licenses/BAD%20KEY/seats/activate", handler.Requests[0].Request.RequestUri!.AbsoluteUri);

        result = await Service(new StubHandler(_ => throw new HttpRequestException("offline"))).ActivateAsync("KEY");
        Assert.NotNull(result.Message);
        Assert.Null(_store.LoadLicense());
    }

    [Fact]
    public async Task Recovery_with_nothing_found_stays_on_first_run()
    {
        // A 404 from recovery means nothing was found, so the state stays FirstRun with no
        // licence.
        var result = await Service(new StubHandler(_ => StubHandler.Json(System.Net.HttpStatusCode.NotFound, "{}"))).RecoverAsync();

        Assert.Equal(StartupLicenseState.FirstRun, result.State);
        Assert.Null(result.License);
    }

    [Fact]
    public async Task Master_key_status_gives_the_seat_counts_or_null_when_refused_or_unreachable()
    {
        // The master key goes in the request body. Both a 401 and a network failure return null
        // instead of throwing.
        var handler = new StubHandler(_ => StubHandler.Json(System.Net.HttpStatusCode.OK,
            """{ "license_id": "3f2504e0-4f89-11d3-9a0c-0305e82c3301", "status": "active", "license_type": "annual", "expires_at": null, "seat_count": 5, "active_seats": 2 }"""));
        var status = await new PlatformApiClient(handler.Client()).GetLicenseStatusAsync("MASTER-1");
        Assert.Equal((2, 5, "annual"), (status!.ActiveSeats, status.SeatCount, status.LicenseType));
        Assert.EndsWith("api/v1/licenses/manage/status", handler.Requests[0].Request.RequestUri!.AbsoluteUri);
        Assert.Contains("MASTER-1", handler.Requests[0].Body);

        var refused = new StubHandler(_ => StubHandler.Json(System.Net.HttpStatusCode.Unauthorized, "{}"));
        Assert.Null(await new PlatformApiClient(refused.Client()).GetLicenseStatusAsync("MASTER-1"));
        var offline = new StubHandler(_ => throw new HttpRequestException("offline"));
        Assert.Null(await new PlatformApiClient(offline.Client()).GetLicenseStatusAsync("MASTER-1"));
    }

    [Fact]
    public void Credential_store_round_trip_and_delete()
    {
        _store.DeleteLicense();
        Store(LicenseType.Annual, new DateTimeOffset(2030, 1, 2, 3, 4, 5, TimeSpan.Zero), DateTimeOffset.UnixEpoch);

        // Read back through a new store instance, the expiry survives to the second with its
        // offset.
        var loaded = new CredentialStoreService().LoadLicense()!;
        Assert.Equal(("KEY-1", "seat-1", LicenseType.Annual), (loaded.LicenseKey, loaded.SeatKey, loaded.Type));
        Assert.Equal(new DateTimeOffset(2030, 1, 2, 3, 4, 5, TimeSpan.Zero), loaded.ExpiresAt);

        _store.DeleteLicense();
        Assert.Null(_store.LoadLicense());
        // A corrupt license.json in the user data folder loads as null instead of throwing.
        File.WriteAllText(Path.Combine(Isolation.UserData, "license.json"), "{ not json");
        Assert.Null(_store.LoadLicense());
    }

    [Fact]
    public void Fingerprint_is_the_stable_hash_of_the_machine_guid()
    {
        // This fingerprint is taken before MachineGuid is written. The one after must differ from
        // it, be 64 lowercase hex characters, and repeat exactly on a further call.
        var byName = new FingerprintService().GetFingerprint();
        using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Cryptography"))
            key.SetValue("MachineGuid", "4c4c4544-0000-1000-8000-000000000000");

        var byGuid = new FingerprintService().GetFingerprint();

        Assert.Matches("^[0-9a-f]{64}$", byGuid);
        Assert.NotEqual(byName, byGuid);
        Assert.Equal(byGuid, new FingerprintService().GetFingerprint());
    }
}
