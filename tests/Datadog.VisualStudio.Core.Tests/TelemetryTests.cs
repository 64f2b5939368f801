using System.Text;
using System.Text.Json;
using Datadog.VisualStudio.Core.Telemetry;
using Datadog.VisualStudio.Core.Telemetry.Impl;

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
        };
        var generator = new TelemetryEventGenerator();
        var builder = new TelemetryBatchBuilder("\n", maxItemsPerBatch: 2, maxBatchSize: 64 * 1024);
        ITelemetryEvent[] events =
        [
            new TelemetryAction { Id = "a-1", ActionName = "Refresh", ActionType = TelemetryActionType.Click, ViewName = "Profiler", StartTime = DateTime.UtcNow },
            new TelemetryError { ErrorMessage = @"Cannot read C:\Users\jane\repo\app.cs", Source = TelemetryErrorSource.Source, ViewName = "Profiler", ActionId = "a-1", Time = DateTime.UtcNow },
            new TelemetryAction { Id = "a-2", ActionName = "Close", ViewName = "Profiler", StartTime = DateTime.UtcNow },
        ];

        var added = events.Select(e => builder.AddItem(JsonSerializer.SerializeToUtf8Bytes(generator.Generate(context, e)))).ToList();
        var lines = Encoding.UTF8.GetString(builder.Build()).Split('\n').Select(line => JsonDocument.Parse(line).RootElement).ToList();

        Assert.Equal([true, true, false], added);
        Assert.Equal("click", lines[0].GetProperty("action").GetProperty("type").GetString());
        Assert.Equal("vs", lines[0].GetProperty("context").GetProperty("ide").GetString());
        Assert.Equal(@"Cannot read C:\Users\***\repo\app.cs", lines[1].GetProperty("error").GetProperty("message").GetString());
        Assert.Equal("a-1", lines[1].GetProperty("action").GetProperty("id")[0].GetString());
        builder.Reset();
        Assert.True(builder.IsEmpty());
    }
}
