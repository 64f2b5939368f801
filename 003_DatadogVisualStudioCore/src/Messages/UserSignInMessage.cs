/*
 * Reports the result of sign-in as one flag telling whether the user is signed in.
 */
namespace Datadog.VisualStudio.Core.Messages;

public class UserSignInMessage
{
    public UserSignInMessage(bool isSignedIn)
    {
        IsSignedIn = isSignedIn;
    }

    public bool IsSignedIn { get; }
}
