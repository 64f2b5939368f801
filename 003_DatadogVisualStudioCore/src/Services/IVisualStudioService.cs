/*
 * Declares the asynchronous operations used to work with the IDE: checking for and opening
 * solutions, files and folders, running commands, showing status bar, info bar and progress
 * messages, and listing solution items, files and method names. Every member returns a task except
 * ShowToolBar and CreateErrorList, which are synchronous.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Views;

namespace Datadog.VisualStudio.Core.Services
{
	public interface IVisualStudioService
	{
		Task<bool> IsSolutionOpenAsync();

		Task<IReadOnlyCollection<string>> GetRecentSolutionsAsync(bool checkFileExists);

		/// <summary>
		/// Line defaults to 0 and preview to false, so a caller can pass only the file;
		/// PreviewFileAsync instead requires a line.
		/// </summary>
		Task OpenFileAsync(string file, int line = 0, bool preview = false);

		Task PreviewFileAsync(string file, int line);

		Task OpenSolutionAsync(string file);

		Task IsFileOpenAsync(string file);

		/// <summary>
		/// Argument defaults to null and maxRetries to 5, so a caller can pass only the command
		/// name.
		/// </summary>
		Task<bool> ExecuteCommandAsync(string command, string argument = null, int maxRetries = 5);

		Task<string> GetSolutionUserDirectoryAsync();

		Task ShowStatusBarMessageAsync(string message);

		Task ShowInfoBarMessageAsync(string message, string fileName = null);

		Task<bool> OpenFolderAsync(string path);

		Task<string> GetActiveDocumentFileNameAsync();

		Task<string> GetProjectNameAsync(string fileName, CancellationToken cancellationToken);

		Task<IReadOnlyCollection<SolutionItemInfo>> GetSolutionItemsAsync();

		Task<IReadOnlyCollection<string>> GetSolutionFilesAsync();

		Task ShowStatusBarProgressAsync(string message, int progress, int total);

		void ShowToolBar();

		/// <summary>
		/// Brings up the Error List, where the results of a solution scan are shown.
		/// </summary>
		void CreateErrorList();

		Task<bool> HasUnsavedChangesAsync(string filePath);

		Task<ISet<string>> GetAllMethodNamesInCurrentSolutionAsync();

		/// <summary>
		/// Takes a factory rather than a view, so the caller decides how the view is built.
		/// </summary>
		Task CreateStatusBarAsync(Func<IView> viewFactory);
	}
}
