/*
 * Toolbar toggles that filter code insights by flipping one value in the session's
 * CodeInsightsExclusionList flags. BaseFilterCommand holds the value it owns and reads the shared
 * session on every status query. The command appears checked while its value is absent from the
 * list, so checked means shown. Executing adds or removes the value, marks the session dirty, and
 * sends CodeInsightsChangedMessage and then RefreshCodeInsightsViewMessage.
 */
using System;
using Community.VisualStudio.Toolkit;
using Community.VisualStudio.Toolkit.DependencyInjection;
using Community.VisualStudio.Toolkit.DependencyInjection.Core;
using CommunityToolkit.Mvvm.Messaging;
using Datadog.VisualStudio.Core.Messages;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Services;

namespace Datadog.VisualStudio.Shared.Commands;

internal class BaseFilterCommand : BaseDICommand
{
    private ISessionContext session;
    /// <summary>
    /// The exclusion value this command adds or removes, fixed at construction by the subclass.
    /// </summary>
    private CodeInsightsExclusionList flag;

    public BaseFilterCommand(DIToolkitPackage package, ISessionContext session, CodeInsightsExclusionList filter)
        : base(package)
    {
        this.session = session;
        flag = filter;
    }

    protected override void BeforeQueryStatus(EventArgs e)
    {
        // HasFlag is true only when every bit of flag is set in the list, so the check mark shows
        // whenever any of those bits is missing.
        Command.Checked = !session.CodeInsightsExclusionList.HasFlag(flag);
        // Disabled without an open solution or a signed-in session, independent of the checked
        // state.
        Command.Enabled = session.IsSolutionOpen && session.IsSignedIn;
    }

    protected override void Execute(object sender, EventArgs e)
    {
        // Toggle, assuming the values share no bits. For example, Dismissed | LowPriority with
        // flag LowPriority becomes Dismissed after the &= ~flag, and running again ORs LowPriority
        // back in.
        if (session.CodeInsightsExclusionList.HasFlag(flag))
        {
            session.CodeInsightsExclusionList &= ~flag;
        }
        else
        {
            // Also reached when only some of flag's bits are set, and the OR then sets the rest.
            session.CodeInsightsExclusionList |= flag;
        }

        // Marks the session as changed before listeners are notified.
        session.IsDirty = true;
        WeakReferenceMessenger.Default.Send(new CodeInsightsChangedMessage());
        WeakReferenceMessenger.Default.Send(new RefreshCodeInsightsViewMessage());
    }
}

/// <summary>
/// Each command class below differs only in its command id and the exclusion value passed to the
/// base constructor.
/// </summary>
[Command(PackageIds.ShowDismissedInsightsCommand)]
internal class ShowDismissedInsightsCommand : BaseFilterCommand
{
    public ShowDismissedInsightsCommand(DIToolkitPackage package, ISessionContext session)
        : base(package, session, CodeInsightsExclusionList.Dismissed)
    {
    }
}

[Command(PackageIds.ShowErrorTrackingInsightsCommand)]
internal class ShowErrorTrackingInsightsCommand : BaseFilterCommand
{
    public ShowErrorTrackingInsightsCommand(DIToolkitPackage package, ISessionContext session)
        : base(package, session, CodeInsightsExclusionList.ErrorTracking)
    {
    }
}

[Command(PackageIds.ShowFlakyTestInsightsCommand)]
internal class ShowFlakyTestsInsightsCommand : BaseFilterCommand
{
    public ShowFlakyTestsInsightsCommand(DIToolkitPackage package, ISessionContext session)
        : base(package, session, CodeInsightsExclusionList.FlakyTests)
    {
    }
}

[Command(PackageIds.ShowVulnerabilityInsightsCommand)]
internal class ShowVulnerabilityInsightsCommand : BaseFilterCommand
{
    public ShowVulnerabilityInsightsCommand(DIToolkitPackage package, ISessionContext session)
        : base(package, session, CodeInsightsExclusionList.Vulnerability)
    {
    }
}

[Command(PackageIds.ShowCodeVulnerabilityInsightsCommand)]
internal class ShowCodeVulnerabilityInsightsCommand : BaseFilterCommand
{
    public ShowCodeVulnerabilityInsightsCommand(DIToolkitPackage package, ISessionContext session)
        : base(package, session, CodeInsightsExclusionList.CodeVulnerability)
    {
    }
}

[Command(PackageIds.ShowLibraryVulnerabilityInsightsCommand)]
internal class ShowLibraryVulnerabilityInsightsCommand : BaseFilterCommand
{
    public ShowLibraryVulnerabilityInsightsCommand(DIToolkitPackage package, ISessionContext session)
        : base(package, session, CodeInsightsExclusionList.LibraryVulnerability)
    {
    }
}

[Command(PackageIds.ShowHighPriorityInsightsCommand)]
internal class ShowHighPriorityInsightsCommand : BaseFilterCommand
{
    public ShowHighPriorityInsightsCommand(DIToolkitPackage package, ISessionContext session)
        : base(package, session, CodeInsightsExclusionList.HighPriority)
    {
    }
}

[Command(PackageIds.ShowMediumPriorityInsightsCommand)]
internal class ShowMediumPriorityInsightsCommand : BaseFilterCommand
{
    public ShowMediumPriorityInsightsCommand(DIToolkitPackage package, ISessionContext session)
        : base(package, session, CodeInsightsExclusionList.MediumPriority)
    {
    }
}

[Command(PackageIds.ShowLowPriorityInsightsCommand)]
internal class ShowLowPriorityInsightsCommand : BaseFilterCommand
{
    public ShowLowPriorityInsightsCommand(DIToolkitPackage package, ISessionContext session)
        : base(package, session, CodeInsightsExclusionList.LowPriority)
    {
    }
}
