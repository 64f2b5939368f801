/*
 * Tracks which editor documents are open and keeps code insights in step with document events
 * received through the messenger. Setting IsActive in the constructor makes the base
 * ObservableRecipient register every IRecipient handler below. Open and save events start
 * background work on the code insights manager: open reloads the cache using the session's
 * environment, timeframe and services, and save remaps insights. Close and activate events update
 * the set of open paths and, when the insight scope is the current document, send a view refresh
 * message.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Datadog.VisualStudio.Core.CodeInsights;
using Datadog.VisualStudio.Core.Messages;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Services;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;

namespace Datadog.VisualStudio.Core.Managers.Impl;

public class DocumentManager :
    ObservableRecipient,
    IDocumentManager,
    IRecipient<DocumentSavedMessage>,
    IRecipient<DocumentOpenedMessage>,
    IRecipient<DocumentClosedMessage>,
    IRecipient<DocumentActivatedMessage>
{
    private readonly ILogger logger;
    private readonly ISessionContext session;
    private readonly ICodeInsightsManager codeInsightsManager;
    /// <summary>
    /// Paths already seen as open; activation checks it to tell whether the cache load for a
    /// document still has to run.
    /// </summary>
    private readonly HashSet<string> documents = new HashSet<string>();

    public DocumentManager(
        ILogger logger,
        ISessionContext session,
        ICodeInsightsManager codeInsightsManager
    )
    {
        this.logger = logger;
        this.session = session;
        this.codeInsightsManager = codeInsightsManager;

        // Activating the recipient registers the handlers below; without this line no document
        // messages arrive.
        IsActive = true;
    }

    public void Receive(DocumentSavedMessage message)
    {
        // Null messages and empty paths are ignored; the remap runs on the thread pool and is not
        // awaited, so the caller returns at once.
        if (message != null && !string.IsNullOrEmpty(message.FilePath))
        {
            Task.Run(() => codeInsightsManager.RemapCodeInsightsAsync(message.FilePath));
        }
    }

    public void Receive(DocumentOpenedMessage message)
    {
        if (message == null || string.IsNullOrEmpty(message.FilePath))
            return;

        // Captured in a local so the background task keeps this path.
        var filePath = message.FilePath;

        // Recorded before the load starts, so a later activation of the same path does not start a
        // second load.
        documents.Add(filePath);

        // Not awaited; failures are logged inside the task, because nothing observes its result.
        _ = Task.Run(
            async () =>
            {
                try
                {
                    await codeInsightsManager.UpdateCacheAsync(
                        filePath,
                        session.Environment,
                        session.Timeframe,
                        session.Services
                    );
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "Failed to handle document opened event.");
                }
            }
        );
    }

    public void Receive(DocumentClosedMessage message)
    {
        if (message == null || string.IsNullOrEmpty(message.FilePath))
            return;

        try
        {
            documents.Remove(message.FilePath);

            // Clears the session's active document only when it is the document being closed.
            if (message.FilePath == session.ActiveDocument)
            {
                session.ActiveDocument = null;
            }

            // Only the current-document scope depends on which file is open, so only then is the
            // view refreshed.
            if (session.CodeInsightsScope == CodeInsightScope.CurrentDocument)
            {
                Messenger.Send<RefreshCodeInsightsViewMessage>();
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to handle document closed event.");
        }
    }

    public void Receive(DocumentActivatedMessage message)
    {
        if (message == null || string.IsNullOrEmpty(message.FilePath))
            return;

        try
        {
            // A document activated without an earlier open event is handled as an open first,
            // which tracks it and loads its cache.
            if (!documents.Contains(message.FilePath))
            {
                Receive(new DocumentOpenedMessage(message.FilePath));
            }

            if (session.CodeInsightsScope == CodeInsightScope.CurrentDocument)
            {
                Messenger.Send<RefreshCodeInsightsViewMessage>();
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to handle document activated event.");
        }
    }
}
