/*
 * Holds the errors reported for one file and answers the Error List's cell queries for them. The
 * table asks TryGetValue for a row index and a column key. The row's DisplayError, the file name
 * or a fixed value fills the cell. The file name also serves as the URL that SinkManager and
 * TableDataSource use to match snapshots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Datadog.VisualStudio.Core.Models;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell.TableManager;

namespace Datadog.VisualStudio.Shared.ErrorsList;

internal class TableEntriesSnapshot : TableEntriesSnapshotBase
{
    private readonly string projectName;

    internal TableEntriesSnapshot(IEnumerable<DisplayError> errors, string projectName, string fileName)
    {
        if (errors == null)
        {
            throw new ArgumentNullException(nameof(errors));
        }

        if (string.IsNullOrEmpty(projectName))
        {
            throw new ArgumentNullException(nameof(projectName));
        }

        if (string.IsNullOrEmpty(fileName))
        {
            throw new ArgumentNullException(nameof(fileName));
        }

        this.projectName = projectName;
        // ToList takes a copy, so later changes to the caller's sequence do not reach the table.
        Errors = errors.ToList();
        URL = fileName;
    }

    /// <summary>
    /// Gets the errors
    /// </summary>
    public List<DisplayError> Errors { get; }

    /// <summary>
    /// Fixed at 1, because new errors come in a new snapshot rather than a changed one.
    /// </summary>
    public override int VersionNumber { get; } = 1;

    public override int Count => Errors.Count;

    public string URL { get; }

    public override bool TryGetValue(int index, string keyName, out object content)
    {
        // A null key throws before the index is checked, even for an out-of-range row.
        if (keyName == null)
        {
            throw new ArgumentNullException(nameof(keyName));
        }

        // An index outside 0..Count-1 yields false with null content, e.g. index 3 when there are
        // three errors.
        if (index < 0 || index >= Errors.Count)
        {
            content = null;
            return false;
        }

        var error = Errors[index];

        switch (keyName)
        {
            case StandardTableKeyNames.DocumentName:
                // Every row in a snapshot reports the same document, the file name given at
                // construction.
                content = URL;
                return true;

            case StandardTableKeyNames.ErrorCategory:
                content = "Misc";
                return true;

            case StandardTableKeyNames.Line:
                content = error.Line;
                return true;

            case StandardTableKeyNames.Column:
                content = error.Column;
                return true;

            case StandardTableKeyNames.Text:
                content = error.Description;
                return true;

            case StandardTableKeyNames.ErrorSeverity:

                __VSERRORCATEGORY severity;

                // Matching is exact and case-sensitive: "ERROR" gives EC_ERROR and "WARNING" gives
                // EC_WARNING, while "error", null or any other value falls to EC_MESSAGE.
                switch (error.Severity)
                {
                    case "ERROR":
                        severity = __VSERRORCATEGORY.EC_ERROR;
                        break;

                    case "WARNING":
                        severity = __VSERRORCATEGORY.EC_WARNING;
                        break;

                    default:
                        severity = __VSERRORCATEGORY.EC_MESSAGE;
                        break;
                }


                content = severity;
                return true;

            case StandardTableKeyNames.Priority:
                // Priority, ProjectName and HelpLink are answered here even though TableDataSource
                // does not register those columns in AddSource.
                content = EnvDTE.vsTaskPriority.vsTaskPriorityMedium;
                return true;

            case StandardTableKeyNames.ErrorSource:
                content = ErrorSource.Other;
                return true;

            case StandardTableKeyNames.BuildTool:
                content = "Datadog";
                return true;

            case StandardTableKeyNames.ErrorCode:
                content = error.ErrorCode;
                return true;

            case StandardTableKeyNames.ProjectName:
                content = projectName;
                return true;

            case StandardTableKeyNames.HelpLink:
                content = error.HelpLink;
                return true;

            // Any column key not listed above reports no value, so the table leaves that cell
            // empty.
            default:
                content = null;
                return false;
        }
    }
}
