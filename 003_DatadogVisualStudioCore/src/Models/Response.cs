namespace Datadog.VisualStudio.Core.Models;

/// <summary>
/// The "data" envelope of the web API's answers.
/// </summary>
public class Response<T>
{
    public T Data { get; set; }
}
