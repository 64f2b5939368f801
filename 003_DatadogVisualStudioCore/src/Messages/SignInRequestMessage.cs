/*
 * Message with no data that asks for the user to sign in.
 */
namespace Datadog.VisualStudio.Core.Messages;

public class SignInRequestMessage
{
}
