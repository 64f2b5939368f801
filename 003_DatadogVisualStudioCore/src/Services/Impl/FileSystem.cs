/*
 * Passes each call to System.IO's File, Directory, Path and ZipFile behind IFileSystem. Most
 * members throw as System.IO does. TryDeleteFile and TryDeleteDirectory instead turn any exception
 * into false, and both FindFile overloads give null when nothing matches. GetCommonDirectories
 * reduces a set of files to their outermost distinct directories.
 */
using System.IO.Compression;

namespace Datadog.VisualStudio.Core.Services.Impl;

/// <summary>
/// The machine's own file system, through System.IO.
/// </summary>
public class FileSystem : IFileSystem
{
    public bool FileExists(string filePath) => File.Exists(filePath);

    /// <summary>
    /// Throws rather than returning false, for callers that must not go on without the file.
    /// </summary>
    public void EnsureFileExists(string filePath)
    {
        if (!File.Exists(filePath))
        {
            throw new FileNotFoundException($"File '{filePath}' not found.", filePath);
        }
    }

    public bool DirectoryExists(string path) => Directory.Exists(path);

    public void CreateDirectory(string path) => Directory.CreateDirectory(path);

    /// <summary>
    /// Any exception gives false, for example deleting a non-empty directory with recursive set to
    /// false.
    /// </summary>
    public bool TryDeleteDirectory(string path, bool recursive) => Try(() => Directory.Delete(path, recursive));

    public string ReadAllText(string filePath) => File.ReadAllText(filePath);

    public string[] ReadAllLines(string filePath) => File.ReadAllLines(filePath);

    public void WriteAllText(string filePath, string content) => File.WriteAllText(filePath, content);

    /// <summary>
    /// ORs in ReadOnly, so attributes already set, such as Hidden, stay set.
    /// </summary>
    public void MakeReadOnly(string filePath) => File.SetAttributes(filePath, File.GetAttributes(filePath) | FileAttributes.ReadOnly);

    /// <summary>
    /// Path.GetTempFileName creates an empty file and returns its path; OpenWrite can then truncate
    /// and fill it.
    /// </summary>
    public string GetTempFileName() => Path.GetTempFileName();

    public string GetDirectoryName(string path) => Path.GetDirectoryName(path);

    public void DeleteFile(string filePath) => File.Delete(filePath);

    /// <summary>
    /// ExtractToDirectory is synchronous, so it runs on a pool thread. It throws if a file it
    /// extracts already exists in the target.
    /// </summary>
    public Task ExtractZipAsync(string zipPath, string path) => Task.Run(() => ZipFile.ExtractToDirectory(zipPath, path));

    public bool TryDeleteFile(string filePath) => Try(() => File.Delete(filePath));

    /// <summary>
    /// The pattern may hold several comma-separated patterns, tried in order, so "*.sln,*.csproj"
    /// returns a solution file before any project file. A missing directory gives null without
    /// enumerating.
    /// </summary>
    public string FindFile(string searchDirectory, string searchPattern, bool topDirectory = true) =>
        Directory.Exists(searchDirectory)
            ? searchPattern.Split(',').SelectMany(pattern => Directory.EnumerateFiles(searchDirectory, pattern, topDirectory ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories)).FirstOrDefault()
            : null;

    /// <summary>
    /// Select is lazy, so directories are searched in list order only until the first hit; a null
    /// list gives null.
    /// </summary>
    public string FindFile(IList<string> searchDirectories, string searchPattern, bool topDirectory = true) =>
        searchDirectories?.Select(directory => FindFile(directory, searchPattern, topDirectory)).FirstOrDefault(file => file != null);

    /// <summary>
    /// Local time, not UTC.
    /// </summary>
    public DateTime GetFileLastWriteTime(string fileName) => File.GetLastWriteTime(fileName);

    /// <summary>
    /// FileMode.Create truncates an existing file.
    /// </summary>
    public Stream OpenWrite(string filePath) => File.Open(filePath, FileMode.Create, FileAccess.Write);

    public void WriteAllLines(string filePath, IEnumerable<string> contents) => File.WriteAllLines(filePath, contents);

    public void AppendAllLines(string filePath, IEnumerable<string> contents) => File.AppendAllLines(filePath, contents);

    /// <summary>
    /// Holds the default settings.json that UserSettings builds from the same three parts.
    /// </summary>
    public string GetAppDataPath() => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Datadog", "VisualStudio");

    /// <summary>
    /// The directories holding the files, leaving out each one that lies inside another of them.
    /// </summary>
    public IEnumerable<string> GetCommonDirectories(IReadOnlyCollection<string> files)
    {
        // Null or empty directory names, such as those of bare file names, are dropped, and
        // Distinct removes repeats.
        var directories = files.Select(Path.GetDirectoryName).Where(directory => !string.IsNullOrEmpty(directory)).Distinct().ToList();
        // Given C:\src and C:\src\app, only C:\src is kept. Appending the separator stops C:\src2
        // from counting as inside C:\src. The match is case-sensitive.
        return directories.Where(directory => !directories.Any(other => directory.StartsWith(other + Path.DirectorySeparatorChar))).ToList();
    }

    private static bool Try(Action action)
    {
        try
        {
            action();
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
