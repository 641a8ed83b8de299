using System.Net;
using System.Security.Cryptography;
using Lordabex.Core.Services;
using Xunit;

namespace Lordabex.Tests;

public class UpdateTests
{
    private static readonly byte[] Installer = "MZ installer bytes"u8.ToArray();

    private static UpdateService Service(StubHandler handler)
    {
        var http = handler.Client();
        return new UpdateService(new PlatformApiClient(http), http);
    }

    private static StubHandler Offering(string version, string? minimum = null) =>
        new(_ => StubHandler.Json(HttpStatusCode.OK,
            $$"""{ "version": "{{version}}", "min_supported_version": {{(minimum is null ? "null" : $"\"{minimum}\"")}}, "download_url": "https://vendor.test/dl/Lordabex-setup.exe", "sha256": "AB12" }"""));

    [Fact]
    public async Task Check_compares_the_offered_and_minimum_versions_with_the_running_one()
    {
        var optional = Offering("9.1.0");
        var result = await Service(optional).CheckForUpdateAsync();
        Assert.Equal((UpdateAvailability.Optional, "9.1.0", "1.0.0.0"), (result.Availability, result.AvailableVersion, result.CurrentVersion));
        Assert.Equal(("https://vendor.test/dl/Lordabex-setup.exe", "AB12"), (result.DownloadUrl, result.Sha256));
        Assert.EndsWith("api/v1/products/lordabex/version?channel=stable", optional.Requests[0].Request.RequestUri!.AbsoluteUri);

        Assert.Equal(UpdateAvailability.Required, (await Service(Offering("9.1.0", "2.0")).CheckForUpdateAsync()).Availability);
        Assert.Equal(UpdateAvailability.UpToDate, (await Service(Offering("1.0", "1.0.0")).CheckForUpdateAsync()).Availability);
        Assert.Equal(UpdateAvailability.UpToDate, (await Service(Offering("next")).CheckForUpdateAsync()).Availability);
        Assert.Equal(UpdateAvailability.UpToDate,
            (await Service(new StubHandler(_ => throw new HttpRequestException("offline"))).CheckForUpdateAsync()).Availability);
    }

    [Fact]
    public async Task Download_keeps_the_installer_only_when_its_hash_matches()
    {
        var service = Service(new StubHandler(_ => new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(Installer) }));
        var update = new UpdateCheckResult { DownloadUrl = "https://vendor.test/dl/Lordabex-setup.exe", Sha256 = Convert.ToHexString(SHA256.HashData(Installer)) };
        var reported = new List<double>();

        var ok = await service.DownloadAndPrepareAsync(update, new SyncProgress(reported.Add));

        Assert.True(ok.Success, ok.ErrorMessage);
        Assert.Equal(Installer, File.ReadAllBytes(ok.InstallerPath!));
        // On success the last progress value reported is 1.0.
        Assert.Equal(1.0, reported[^1]);

        // A mismatched hash fails with a message naming the checksum, and afterwards the file from
        // the earlier success no longer exists.
        var bad = await service.DownloadAndPrepareAsync(new UpdateCheckResult { DownloadUrl = update.DownloadUrl, Sha256 = new string('0', 64) });
        Assert.False(bad.Success);
        Assert.Contains("checksum", bad.ErrorMessage);
        Assert.False(File.Exists(ok.InstallerPath));

        // A missing hash is also a failure, and an HTTP 404 puts its status code in the message.
        Assert.False((await service.DownloadAndPrepareAsync(new UpdateCheckResult { DownloadUrl = update.DownloadUrl })).Success);
        var notFound = Service(new StubHandler(_ => new HttpResponseMessage(HttpStatusCode.NotFound)));
        Assert.Contains("404", (await notFound.DownloadAndPrepareAsync(update)).ErrorMessage);
    }

    /// <summary>
    /// Calls back straight away on the reporting thread, unlike Progress&lt;T&gt;, which posts to a
    /// captured synchronization context. So the list is complete when the await returns.
    /// </summary>
    private sealed class SyncProgress(Action<double> report) : IProgress<double>
    {
        public void Report(double value) => report(value);
    }
}
