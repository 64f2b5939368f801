/*
 * Carries the user settings that were saved; a null settings object is rejected with
 * ArgumentNullException.
 */
using System;

using Datadog.VisualStudio.Core.Settings;

namespace Datadog.VisualStudio.Core.Messages;

public class UserSettingsSavedMessage
{
    public UserSettingsSavedMessage(IUserSettings userSettings)
    {
        UserSettings = userSettings ?? throw new ArgumentNullException(nameof(userSettings));
    }

    public IUserSettings UserSettings { get; }
}
