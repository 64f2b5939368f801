/*
 * Checks the pipe name for process 1234: a fixed prefix, a backslash, then the id.
 */
using Datadog.VisualStudio.CodeLens.Shared;

namespace Datadog.VisualStudio.Core.Tests;

public class PipeNameTests
{
    [Fact]
    public void GetNamesThePipeAfterTheProcessId()
    {
        Assert.Equal(@"vsddog\1234", PipeName.Get(1234));
    }
}
