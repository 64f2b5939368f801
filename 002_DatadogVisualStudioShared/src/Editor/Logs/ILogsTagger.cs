/*
 * A disposable tagger for logs tags, which Initialize binds to a text buffer.
 */
using System;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Tagging;

namespace Datadog.VisualStudio.Shared.Editor.Logs;

internal interface ILogsTagger : ITagger<LogsTag>, IDisposable
{
    public ILogsTagger Initialize(ITextBuffer buffer);
}
