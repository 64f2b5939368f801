/*
 * Enriches code insight targets with local source information in two concurrent phases. First,
 * every non-blank stack frame of "dotnet" targets is passed to the stack trace mapper, and all of
 * these calls finish before the next phase starts. Then each target that has a repository URL,
 * file path and line is paired with the first active git repository whose remote matches that URL,
 * and the target mapper handles each pair. Failures are logged and sent to telemetry instead of
 * being thrown, and the fetched repositories are disposed on every exit path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Datadog.VisualStudio.Core.Resources;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.Telemetry;
using Datadog.VisualStudio.Core.Util;
using Microsoft.Extensions.Logging;

namespace Datadog.VisualStudio.Core.CodeInsights.Impl
{
    public class CodeInsightMapper : ICodeInsightsMapper
    {
        private readonly ILogger logger;
        private readonly IGitService git;
        private readonly ITelemetryClient telemetry;
        private readonly ITargetMapper targetMapper;
        private readonly IStackTraceMapper stackTraceMapper;

        public CodeInsightMapper(
            ILogger logger,
            IGitService git,
            ITargetMapper targetMapper,
            IStackTraceMapper stackTraceMapper,
            ITelemetryClient telemetry)
        {
            this.logger = logger;
            this.git = git;
            this.telemetry = telemetry;
            this.targetMapper = targetMapper;
            this.stackTraceMapper = stackTraceMapper;
        }

        public async Task TryMapAsync(IEnumerable<CodeInsight> codeInsights)
        {
            Ensure.NotNull(codeInsights, nameof(TryMapAsync));

            // This is declared outside the try so the finally block can dispose whatever was
            // fetched, even after an exception or an early return.
            IReadOnlyCollection<IGitRepository> repos = null;

            try
            {
                // The query is lazy: no frame mapping starts until Task.WhenAll enumerates it, and
                // then all frames are mapped concurrently.
                var mapFramesTasks = codeInsights
                    .Where(ci => ci != null && ci.HasTargets)
                    .SelectMany(ci => ci.Attributes.Targets)
                    .Where(target => target != null && target.Family == "dotnet" && target.StackTrace?.Frames?.Length > 0)
                    .SelectMany(target => target.StackTrace.Frames)
                    .Where(frame => frame != null && !string.IsNullOrWhiteSpace(frame.Text))
                    .Select(stackTraceMapper.TryMapFrameAsync);

                await Task.WhenAll(mapFramesTasks);

                repos = await git.GetActiveRepositoriesAsync();

                // Without a repository no target can be matched, so the method stops here; the
                // finally block still runs.
                if (repos == null || repos.Count == 0)
                {
                    return;
                }

                var mapTargetsTasks = codeInsights
                    .Where(ci => ci != null && ci.HasTargets)
                    .SelectMany(ci => ci.Attributes.Targets)
                    .Where(target => target != null && !string.IsNullOrEmpty(target.RepositoryURL) && !string.IsNullOrEmpty(target.FilePath) && target.Line.HasValue)
                    .Select(target => (target, repo: repos.FirstOrDefault(repo => repo.HasRemote(target.RepositoryURL))))
                    .Where(tuple => tuple.target != null && tuple.repo != null)
                    .Select(tuple => targetMapper.TryMapTargetAsync(tuple.target, tuple.repo));

                await Task.WhenAll(mapTargetsTasks);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, Strings.CodeInsightMapper_TryMapAsync_ErrorMessage);
                telemetry.AddError(
                    "Code Insights",
                    Strings.CodeInsightMapper_TryMapAsync_ErrorMessage,
                    ex);
            }
            finally
            {
                // Disposal skips null entries and happens whether mapping succeeded, failed or
                // returned early.
                repos?.ForEach(repo => repo?.Dispose());
            }
        }
    }
}
