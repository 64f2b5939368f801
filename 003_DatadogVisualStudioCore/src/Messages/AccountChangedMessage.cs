/*
 * Message with no data, sent to announce a change of account.
 */
namespace Datadog.VisualStudio.Core.Messages;

public class AccountChangedMessage
{
}
