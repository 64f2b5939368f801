/*
 * Immutable notification carrying whether the user is signed in after a change.
 */
namespace Datadog.VisualStudio.Core.Messages;

public class UserSignInChangedMessage
{
    public UserSignInChangedMessage(bool isSignedIn)
    {
        IsSignedIn = isSignedIn;
    }

    public bool IsSignedIn { get; }
}
