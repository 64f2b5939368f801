/*
 * Checks that an open-file link's query splits into file, line, commit and origin, with
 * percent-escapes in the path and origin decoded, so %2F becomes /.
 */
using Datadog.VisualStudio.Core.Models;

namespace Datadog.VisualStudio.Core.Tests;

public class OpenFileRequestTests
{
    [Fact]
    public void ParsesAnOpenFileLink()
    {
        var request = OpenFileRequest.Create("ide://open?file=src%2FOrders%2FOrderService.cs&line=42&commit=877d1fe&origin=https%3A%2F%2Fgit.example%2Fshop.git");

        Assert.Equal("src/Orders/OrderService.cs", request.File);
        Assert.Equal(42, request.Line);
        Assert.Equal("877d1fe", request.Commit);
        Assert.Equal("https://git.example/shop.git", request.Origin);
    }
}
