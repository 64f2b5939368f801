/*
 * Provider contract with an enabled check, a yes/no check for a CheckInsightsRequest, and a fetch
 * returning a GetInsightsResponse for a GetInsightsRequest; only the last two take cancellation
 * tokens.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Datadog.VisualStudio.CodeLens.Shared
{
    public interface ICodeLensInsightsProvider
    {
        Task<bool> IsCodeInsightsEnabled();
        Task<bool> HasCodeInsightsAsync(CheckInsightsRequest request, CancellationToken cancellationToken);
        Task<GetInsightsResponse> GetCodeInsightsAsync(GetInsightsRequest request, CancellationToken cancellationToken);
    }
}
