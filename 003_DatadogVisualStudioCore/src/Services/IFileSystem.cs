/*
 * Does file and directory work: existence checks and creation, reading and writing text or lines,
 * deletion, zip extraction, searching for files, timestamps and the app data path.
 */
namespace Datadog.VisualStudio.Core.Services;

public interface IFileSystem
{
    bool FileExists(string filePath);
    void EnsureFileExists(string filePath);
    bool DirectoryExists(string path);
    void CreateDirectory(string path);

    /// <summary>
    /// TryDeleteDirectory and TryDeleteFile return a bool, unlike the void DeleteFile.
    /// </summary>
    bool TryDeleteDirectory(string path, bool recursive);
    string ReadAllText(string filePath);
    string[] ReadAllLines(string filePath);
    void WriteAllText(string filePath, string content);
    void MakeReadOnly(string filePath);

    string GetTempFileName();
    string GetDirectoryName(string path);
    void DeleteFile(string filePath);
    Task ExtractZipAsync(string zipPath, string path);
    bool TryDeleteFile(string filePath);
    string FindFile(string searchDirectory, string searchPattern, bool topDirectory = true);
    /// <summary>
    /// This FindFile overload searches several directories instead of one; topDirectory defaults to
    /// true in both overloads.
    /// </summary>
    string FindFile(IList<string> searchDirectories, string searchPattern, bool topDirectory = true);
    DateTime GetFileLastWriteTime(string fileName);
    Stream OpenWrite(string filePath);
    void WriteAllLines(string filePath, IEnumerable<string> contents);
    void AppendAllLines(string filePath, IEnumerable<string> contents);
    string GetAppDataPath();
    IEnumerable<string> GetCommonDirectories(IReadOnlyCollection<string> files);
}
