/*
 * Backs a form for creating a code insight by hand. The constructor pre-fills every field with
 * fixed values, the form edits the public properties, and the Add command copies them into a new
 * CodeInsight with one target and hands it to the injected manager.
 */
using System;
using CommunityToolkit.Mvvm.Input;
using Datadog.VisualStudio.Core.CodeInsights;
using Datadog.VisualStudio.Core.Models;

namespace Datadog.VisualStudio.Core.ViewModels.Impl;

public partial class AddCodeInsightViewModel : IAddCodeInsightViewModel
{
    private readonly ICodeInsightsManager manager;

    public AddCodeInsightViewModel(ICodeInsightsManager manager)
    {
        this.manager = manager;

        // With these defaults, Add runs without any edits; Kind is a key of Consts.Kinds, and
        // Priority must spell a CodeInsightPriority member name.
        ProviderId = "UCAP";
        Name = "Test";
        Kind = "error_tracking";
        Priority = "High";
        FilePath = "auth-dotnet/Controllers/AdminController.cs";
        // LocalFilePath and LocalLineNumber describe the file on this machine and feed the
        // target's Location, while FilePath and LineNumber give the repository-relative position.
        LocalFilePath = "C:\\Repos\\Datadog\\shopist\\auth-dotnet\\Controllers\\AdminController.cs";
        LineNumber = 58;
        LocalLineNumber = 58;
        Commit = "877d1fe03fd2fdc98ba08f3126416c35a1fec8f5";
        Version = "4dbd125f";
        Branch = "prod";
        RepositoryName = "shopist";
        RepositoryURL = "https://github.com/DataDog/shopist";
        Family = "dotnet";
        Service = "auth-dotnet";
        Environment = "prod";
    }

    public string ProviderId { get; set; }

    public string Name { get; set; }

    public string Kind { get; set; }

    public string Priority { get; set; }

    public string FilePath { get; set; }

    public string LocalFilePath { get; set; }

    public int LineNumber { get; set; }

    public int LocalLineNumber { get; set; }

    public string Commit { get; set; }

    public string Version { get; set; }

    public string Branch { get; set; }
    public string RepositoryName { get; set; }
    public string RepositoryURL { get; set; }
    public string Family { get; set; }
    public string Service { get; set; }
    public string Environment { get; set; }

    /// <summary>
    /// The CommunityToolkit source generator turns this method into an AddCommand property for
    /// binding, which is why the class is partial.
    /// </summary>
    [RelayCommand]
    public void Add()
    {
        // Each call makes a fresh GUID id, so pressing Add twice adds two insights with equal
        // content but different ids. Enum.Parse is case-sensitive and throws on a Priority that
        // names no member, e.g. "high". Timestamp and LastSeen read the clock separately, and
        // FirstSeen is set seven days earlier.
        var codeInsight = new CodeInsight
        {
            Id = Guid.NewGuid().ToString(),
            Attributes = new()
            {
                Name = Name,
                Kind = Kind,
                Priority = (CodeInsightPriority)Enum.Parse(typeof(CodeInsightPriority), Priority),
                Timestamp = DateTime.UtcNow,
                LastSeen = DateTime.UtcNow,
                FirstSeen = DateTime.UtcNow.Subtract(TimeSpan.FromDays(7)),
                Description = "Description",
                Targets =
                [
                    new()
                    {
                        // The single target carries the repository fields and sets CanGoToTarget,
                        // pairing the remote path and line with the local Location below.
                        Branch = Branch,
                        FilePath = FilePath,
                        Line = LineNumber,
                        RepositoryName = RepositoryName,
                        RepositoryURL = RepositoryURL,
                        Family = Family,
                        Service = Service,
                        Commit = Commit,
                        Environment = Environment,
                        CanGoToTarget = true,
                        Location = new()
                        {
                            FilePath = LocalFilePath,
                            Line = LocalLineNumber
                        }
                    }
                ]
            }
        };

        // Nothing is returned or checked here, so what becomes of the insight is left to the
        // manager.
        manager.AddCodeInsight(codeInsight);
    }
}
