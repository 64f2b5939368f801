/*
 * Holds two tests of usage telemetry. The first serializes three events with
 * TelemetryEventGenerator into a TelemetryBatchBuilder that holds at most two items, then checks
 * the newline-separated lines, the context fields copied into them, and the masked user folder in
 * a file path. The second wires TelemetryClient, the keep-alive job and the scheduler to a local
 * HttpListener acting as the intake. It checks that only events recorded while SendUsageStatistics
 * is true get sent, and that they arrive with a view event.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using Datadog.VisualStudio.Core.Jobs;
using Datadog.VisualStudio.Core.Scheduler;
using Datadog.VisualStudio.Core.Scheduler.Impl;
using Datadog.VisualStudio.Core.Settings;
using Datadog.VisualStudio.Core.Telemetry;
using Datadog.VisualStudio.Core.Telemetry.Impl;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Quartz.Spi;

namespace Datadog.VisualStudio.Core.Tests;

public class TelemetryTests
{
    [Fact]
    public void BatchesTelemetryEvents()
    {
        var context = new TelemetryContext
        {
            SessionId = "session-1",
            Service = "extension",
            ApplicationId = "app-1",
            User = new UserContext("user-1"),
            GlobalAttributes = new Dictionary<string, object> { ["ide"] = "vs" },
            OperatingSystem = new OperatingSystemContext(),
        };
        var generator = new TelemetryEventGenerator();
        // Items are separated by "\n", and at most two items fit in a batch.
        var builder = new TelemetryBatchBuilder("\n", maxItemsPerBatch: 2, maxBatchSize: 64 * 1024);
        ITelemetryEvent[] events =
        [
            new TelemetryAction { Id = "a-1", ActionName = "Refresh", ActionType = TelemetryActionType.Click, ViewName = "Profiler", StartTime = DateTime.UtcNow },
            new TelemetryError { ErrorMessage = @"Cannot read C:\Users\jane\repo\app.cs", Source = TelemetryErrorSource.Source, ViewName = "Profiler", ActionId = "a-1", Time = DateTime.UtcNow },
            new TelemetryAction { Id = "a-2", ActionName = "Close", ViewName = "Profiler", StartTime = DateTime.UtcNow },
        ];

        // ToList forces all three AddItem calls before Build; each event is generated from the
        // shared context and serialized to UTF-8.
        var added = events.Select(e => builder.AddItem(JsonSerializer.SerializeToUtf8Bytes(generator.Generate(context, e)))).ToList();
        // Build joins the accepted items with the separator, so splitting on it gives one JSON
        // document per event.
        var lines = Encoding.UTF8.GetString(builder.Build()).Split('\n').Select(line => JsonDocument.Parse(line).RootElement).ToList();

        // The third item is refused because the batch already holds two.
        Assert.Equal([true, true, false], added);
        Assert.Equal("click", lines[0].GetProperty("action").GetProperty("type").GetString());
        Assert.Equal("vs", lines[0].GetProperty("context").GetProperty("ide").GetString());
        // The OS major version is sent as a string taken from Environment.OSVersion.
        Assert.Equal(Environment.OSVersion.Version.Major.ToString(), lines[0].GetProperty("os").GetProperty("major_version").GetString());
        // The folder after Users in the error message is replaced by ***, and the rest of the path
        // is kept.
        Assert.Equal(@"Cannot read C:\Users\***\repo\app.cs", lines[1].GetProperty("error").GetProperty("message").GetString());
        // action.id is an array, and the error's ActionId is its first element.
        Assert.Equal("a-1", lines[1].GetProperty("action").GetProperty("id")[0].GetString());
        // Reset clears the accepted items, so the builder reports itself empty.
        builder.Reset();
        Assert.True(builder.IsEmpty());
    }
}

public class TelemetryClientTests
{
    [Fact]
    public async Task KeepAliveSendsBatchToIntakeOnlyWithConsent()
    {
        // The listener on a free port acts as the intake, and the client is given its address.
        var port = ApiServerFixture.FreePort();
        using var intake = new HttpListener();
        intake.Prefixes.Add($"http://127.0.0.1:{port}/");
        intake.Start();
        // The settings use a GUID-named temporary file, and consent starts on.
        var settings = new UserSettings(NullLogger.Instance, Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.json")) { SendUsageStatistics = true };
        var services = new ServiceCollection()
            .AddSingleton<ILogger>(NullLogger.Instance)
            .AddSingleton<IUserSettings>(settings)
            .AddSingleton<ITelemetryEventGenerator, TelemetryEventGenerator>()
            .AddSingleton<ITelemetryClient>(provider => ActivatorUtilities.CreateInstance<TelemetryClient>(provider, $"http://127.0.0.1:{port}"))
            .AddTransient<TelemetryKeepAliveJob>()
            .AddSingleton<IJobFactory, JobFactory>()
            .AddSingleton<IJobScheduler, JobScheduler>()
            .BuildServiceProvider();
        var telemetry = services.GetRequiredService<ITelemetryClient>();
        var scheduler = services.GetRequiredService<IJobScheduler>();
        await scheduler.StartAsync();

        // One action is recorded before consent is withdrawn and one after; the flush with consent
        // off leaves nothing pending.
        telemetry.AddAction("BeforeOff", "Background");
        settings.SendUsageStatistics = false;
        telemetry.AddAction("WhileOff", "Background");
        await telemetry.FlushAsync();
        Assert.Equal(0, telemetry.PendingEvents);
        settings.SendUsageStatistics = true;
        // With consent back on, an action stopped with an error should produce one action event
        // and one error event.
        var action = telemetry.StartAction("Scan", "Background", TelemetryActionType.User);
        telemetry.StopActionWithError(action, "Failed", new InvalidOperationException());
        // Triggering the keep-alive job sends the batch; the test then waits up to ten seconds for
        // the request to reach the listener.
        await scheduler.TriggerJobAsync<TelemetryKeepAliveJob>();

        var request = await intake.GetContextAsync().WaitAsync(TimeSpan.FromSeconds(10));
        var body = await new StreamReader(request.Request.InputStream).ReadToEndAsync();
        // The intake answers 202 and closes the response so that the client's request completes.
        request.Response.StatusCode = 202;
        request.Response.Close();
        var events = body.Split('\n').Select(line => JsonDocument.Parse(line).RootElement).ToList();

        Assert.Equal("/api/v2/rum", request.Request.Url!.AbsolutePath);
        // A view event named after the view given to the calls is sent along with the action.
        Assert.Contains(events, e => e.GetProperty("type").GetString() == "view" && e.GetProperty("view").GetProperty("name").GetString() == "Background");
        var sent = Assert.Single(events, e => e.GetProperty("type").GetString() == "action");
        // An action started as TelemetryActionType.User is sent with type "custom".
        Assert.Equal(("Scan", "custom"), (sent.GetProperty("action").GetProperty("name").GetString(), sent.GetProperty("action").GetProperty("type").GetString()));
        Assert.Single(events, e => e.GetProperty("type").GetString() == "error");
        // Neither action recorded around the consent change is in the body, even though the first
        // was added while consent was still on.
        Assert.DoesNotContain("Off", body);
    }
}
