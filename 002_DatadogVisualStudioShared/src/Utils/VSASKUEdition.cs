namespace Datadog.VisualStudio.Shared.Utils;

/// <summary>
/// The numbers are explicit and widely spaced, so existing values must stay fixed and new members
/// must go into the gaps.
/// </summary>
internal enum VSASKUEdition
{
    None = 0,

    Express = 500,

    /// <summary>
    /// Standalone VSTO
    /// </summary>
    Standard = 1000,

    /// <summary>
    /// VSTO that comes with Visual Studio
    /// </summary>
    VSTO = 1500,

    Professional = 2000,

    AcademicStudent = 2100,

    AcademicStudentMSDNAA = 2200,

    AcademicTeaching = 2300,

    DownloadTrial = 2500,

    Enterprise = 3000,
}
