/*
 * Tests the failure telemetry queue. QueueFailure adds entries that are sent only after opt-in,
 * GetPayloadPreview shows the pending payload, and GetHistory lists payloads the server accepted.
 * Sends run in the background, so tests poll with Eventually or pause before asserting. Consent,
 * prompt state and history are read back through new TelemetryService instances to show they
 * persist.
 */
using System.Net;
using System.Text.Json;
using Lordabex.Core;
using Lordabex.Core.Services;
using Xunit;

namespace Lordabex.Tests;

public class TelemetryTests
{
    public TelemetryTests() => Isolation.Reset();

    /// <summary>Sends run in the background: waits until the condition holds, at most 5 s.</summary>
    private static async Task Eventually(Func<bool> condition)
    {
        // The check after the loop turns a timeout into a failed test instead of a silent pass.
        for (var i = 0; i < 100 && !condition(); i++)
            await Task.Delay(50);
        Assert.True(condition());
    }

    [Fact]
    public async Task Not_opted_in_queues_and_previews_but_sends_nothing()
    {
        var handler = new StubHandler(_ => new HttpResponseMessage(HttpStatusCode.OK));
        var telemetry = new TelemetryService(handler.Client());
        // With an empty queue there is no preview at all, rather than an empty payload.
        Assert.Null(telemetry.GetPayloadPreview());

        telemetry.QueueFailure("p1", "Patch one", "Access denied");
        // The pause gives any background send time to happen, so the empty request list shows none
        // was made.
        await Task.Delay(200);

        var preview = JsonSerializer.Deserialize(telemetry.GetPayloadPreview()!, LordabexJsonContext.Default.TelemetryPayload)!;
        Assert.Equal(1, preview.BatchSize);
        Assert.Equal(("p1", "Access denied"), (preview.Failures[0].PatchId, preview.Failures[0].Error));
        Assert.Empty(handler.Requests);
        Assert.Empty(telemetry.GetHistory());
    }

    [Fact]
    public async Task Opting_in_sends_the_queue_as_one_payload_and_records_it()
    {
        var handler = new StubHandler(_ => new HttpResponseMessage(HttpStatusCode.OK));
        var telemetry = new TelemetryService(handler.Client());
        telemetry.QueueFailure("p1", "Patch one", "Access denied");
        telemetry.QueueFailure("p2", "Patch two", "Key missing");

        // Opting in sends both queued failures as one POST with batch_size 2. The queue is then
        // emptied, so the preview is null again.
        telemetry.SetOptIn(true);
        await Eventually(() => telemetry.GetHistory().Count == 1);

        var (request, body) = Assert.Single(handler.Requests);
        Assert.Equal(HttpMethod.Post, request.Method);
        Assert.Equal("https://vendor.test/api/v1/telemetry/failures", request.RequestUri!.AbsoluteUri);
        var sent = JsonSerializer.Deserialize(body, LordabexJsonContext.Default.TelemetryPayload)!;
        Assert.Equal(new[] { "p1", "p2" }, sent.Failures.Select(f => f.PatchId));
        Assert.Contains("\"batch_size\": 2", body);
        Assert.Equal(2, telemetry.GetHistory()[0].EntryCount);
        Assert.Null(telemetry.GetPayloadPreview());

        // Once opted in, a new failure is sent by itself. History lists the newest payload first
        // and persists, since a new instance sees p3 at index 0.
        telemetry.QueueFailure("p3", "Patch three", "Denied");
        await Eventually(() => telemetry.GetHistory().Count == 2);
        Assert.Equal("p3", new TelemetryService(handler.Client()).GetHistory()[0].Entries.Single().PatchId);
    }

    [Fact]
    public async Task A_server_error_keeps_the_queue_and_records_no_history()
    {
        // On a 500 the entry stays queued and shows in the preview, and nothing enters history.
        var handler = new StubHandler(_ => new HttpResponseMessage(HttpStatusCode.InternalServerError));
        var telemetry = new TelemetryService(handler.Client());
        telemetry.SetOptIn(true);

        telemetry.QueueFailure("p1", "Patch one", "Access denied");
        await Eventually(() => handler.Requests.Count > 0);
        await Task.Delay(200);

        Assert.Empty(telemetry.GetHistory());
        Assert.Contains("p1", telemetry.GetPayloadPreview());
    }

    [Fact]
    public void Consent_and_prompt_survive_a_new_instance()
    {
        var client = new StubHandler(_ => new HttpResponseMessage(HttpStatusCode.OK)).Client();
        var fresh = new TelemetryService(client);
        Assert.False(fresh.IsOptedIn);
        Assert.False(fresh.HasShownPrompt);

        fresh.SetOptInAndMarkShown(true);
        var reopened = new TelemetryService(client);
        Assert.True(reopened.IsOptedIn);
        Assert.True(reopened.HasShownPrompt);

        // Opting out keeps the prompt marked as shown.
        reopened.SetOptIn(false);
        Assert.False(new TelemetryService(client).IsOptedIn);
        Assert.True(new TelemetryService(client).HasShownPrompt);
    }
}
