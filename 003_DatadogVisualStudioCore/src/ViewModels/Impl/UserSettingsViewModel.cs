/*
 * Lets the user edit settings: Load copies values from IUserSettings into observable properties
 * that the UI binds to, and SaveAsync writes them back, persists them, deletes accounts removed
 * during editing and broadcasts a StaticAnalyzerSettingsMessage. AddAccountAsync and DeleteAccount
 * change only the local Accounts collection, so nothing reaches userSettings until SaveAsync runs.
 * Load should run before editing, because SaveAsync builds its change flags and its
 * deleted-account list by comparing the edited values with the ones still stored in userSettings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Datadog.VisualStudio.Core.Managers;
using Datadog.VisualStudio.Core.Messages;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.Settings;
using Microsoft.Extensions.Logging;

namespace Datadog.VisualStudio.Core.ViewModels.Impl
{
    public partial class UserSettingsViewModel : ObservableRecipient
    {
        private readonly ILogger logger;
        private readonly IUserManager userManager;
        private readonly IUserSettings userSettings;
        private readonly IDialogService dialogService;
        /// <summary>
        /// Each change to SelectedAccount re-evaluates DeleteAccountCommand's CanExecute through
        /// CanDeleteAccount.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(DeleteAccountCommand))]
        private Account selectedAccount;

        [ObservableProperty]
        private ObservableCollection<Account> accounts;

        [ObservableProperty]
        private string defaultURL;

        [ObservableProperty]
        private string samlOrganizationId;

        [ObservableProperty]
        private bool sendUsageStatistics;

        [ObservableProperty]
        private bool showLogsNavigation;

        [ObservableProperty]
        private bool showCodeInsights;

        [ObservableProperty]
        private bool doNotShowSignInMessage;

        [ObservableProperty]
        private bool staticAnalysisEnabled;

        [ObservableProperty]
        private bool staticAnalyzerUpdatesEnabled;

        /// <summary>
        /// Null counts as a value too: SaveAsync marks SettingsChanged when it differs from the
        /// stored port.
        /// </summary>
        [ObservableProperty]
        private int? staticAnalyzerPort;

        [ObservableProperty]
        private string staticAnalyzerPath;

        [ObservableProperty]
        private ObservableCollection<string> staticAnalysisExcludedLanguages;

        public UserSettingsViewModel(ILogger logger, IUserManager userManager, IUserSettings userSettings, IDialogService dialogService)
        {
            this.logger = logger;
            this.userManager = userManager;
            this.userSettings = userSettings;
            this.dialogService = dialogService;

            // Activating the recipient lets ObservableRecipient register any message handlers this
            // type declares.
            IsActive = true;
        }

        /// <summary>
        /// This checks SelectedAccount, not the command parameter that DeleteAccount receives, so
        /// DeleteAccount still checks its argument for null.
        /// </summary>
        private bool CanDeleteAccount()
        {
            return SelectedAccount != null;
        }

        [RelayCommand]
        private async Task AddAccountAsync()
        {
            try
            {
                // A canceled sign-in surfaces as OperationCanceledException and is only traced;
                // any other failure is logged and shown to the user in an error dialog.
                var newAccount = await userManager.CreateOrUpdateAccountAsync(DefaultURL, SamlOrganizationId);

                // Accounts stays null after Load when no accounts are stored, so it is created on
                // first use.
                Accounts ??= new();

                // Accounts are matched by OrganizationId: signing in again to an organization
                // already listed replaces that entry at its current index instead of adding a
                // duplicate.
                var existingAccount = Accounts.FirstOrDefault(account => account.OrganizationId == newAccount.OrganizationId);

                if (existingAccount != null)
                {
                    Accounts[Accounts.IndexOf(existingAccount)] = newAccount;
                }
                else
                {
                    Accounts.Add(newAccount);
                }

                // Selecting the new account also enables DeleteAccountCommand.
                SelectedAccount = newAccount;
            }
            catch (OperationCanceledException)
            {
                logger.LogTrace("Sign-in canceled.");
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to create account.");
                dialogService.ShowError(ex.Message);
            }
        }

        [RelayCommand(CanExecute = nameof(CanDeleteAccount))]
        private void DeleteAccount(Account account)
        {
            if (account == null)
            {
                // Thrown when the bound command parameter is null, even though CanExecute passed
                // on SelectedAccount.
                throw new ArgumentNullException(nameof(account));
            }

            if (dialogService.ShowConfirmation($"Are you sure you want to remove '{account.OrganizationName}'?") == DialogResult.Yes)
            {
                // Only the local list changes here; the stored account is deleted through
                // userManager when SaveAsync runs.
                Accounts?.Remove(account);
                // Selection falls to the first remaining account, or null when none are left,
                // which disables the delete command.
                SelectedAccount = Accounts?.FirstOrDefault();
            }
        }

        public async Task SaveAsync()
        {
            try
            {
                // The message is built before userSettings is overwritten, because its flags
                // compare the stored values with the edited ones; built afterwards, both flags
                // would always be false.
                var staticAnalyzerSettingsMessage = new StaticAnalyzerSettingsMessage
                {
                    StaticAnalysisEnabled = StaticAnalysisEnabled,
                    EnabledChanged = userSettings.StaticAnalysisEnabled != StaticAnalysisEnabled,
                    SettingsChanged = userSettings.StaticAnalyzerPort != StaticAnalyzerPort ||
                                      userSettings.StaticAnalyzerPath != StaticAnalyzerPath
                };

                // Stored accounts whose OrganizationId no longer appears in the edited list are
                // collected here. Example: stored {A, B} and edited {B, C} gives {A}. The result
                // stays null when either list is null.
                List<Account> deletedAccounts = null;

                if (userSettings.Accounts != null && Accounts != null)
                {
                    deletedAccounts = userSettings.Accounts.Where(account => Accounts.All(a => a.OrganizationId != account.OrganizationId)).ToList();
                }

                userSettings.DefaultURL = DefaultURL;
                userSettings.SamlOrganizationId = SamlOrganizationId;
                // Copies go into new lists, so later edits to the observable collections do not
                // alter the saved settings.
                userSettings.Accounts = Accounts?.ToList();
                userSettings.AccountId = SelectedAccount?.OrganizationId;
                userSettings.ShowCodeInsights = ShowCodeInsights;
                userSettings.ShowLogsNavigation = ShowLogsNavigation;
                userSettings.StaticAnalyzerPort = StaticAnalyzerPort;
                userSettings.StaticAnalyzerPath = StaticAnalyzerPath;
                userSettings.SendUsageStatistics = SendUsageStatistics;
                userSettings.StaticAnalysisEnabled = StaticAnalysisEnabled;
                userSettings.DoNotShowSignInMessage = DoNotShowSignInMessage;
                userSettings.StaticAnalyzerUpdatesEnabled = StaticAnalyzerUpdatesEnabled;
                userSettings.StaticAnalysisExcludedLanguages = StaticAnalysisExcludedLanguages?.ToList();

                // Settings are persisted before any account is deleted and before the message is
                // sent. If saving throws, neither happens and the error is only logged.
                await userSettings.SaveAsync();

                if (deletedAccounts?.Count > 0)
                {
                    foreach (var account in deletedAccounts)
                    {
                        // The result of TryDeleteAccount is ignored, so a failed deletion does not
                        // stop the remaining ones.
                        userManager.TryDeleteAccount(account);
                    }
                }

                // Subscribers learn whether analysis was switched on or off and whether the port
                // or path changed.
                Messenger.Send(staticAnalyzerSettingsMessage);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to save user settings.");
            }
        }

        public void Load()
        {
            try
            {
                DefaultURL = userSettings.DefaultURL;
                SamlOrganizationId = userSettings.SamlOrganizationId;
                ShowCodeInsights = userSettings.ShowCodeInsights;
                ShowLogsNavigation = userSettings.ShowLogsNavigation;
                StaticAnalyzerPort = userSettings.StaticAnalyzerPort;
                StaticAnalyzerPath = userSettings.StaticAnalyzerPath;
                // A stored null is treated as true.
                SendUsageStatistics = userSettings.SendUsageStatistics ?? true;
                StaticAnalysisEnabled = userSettings.StaticAnalysisEnabled;
                DoNotShowSignInMessage = userSettings.DoNotShowSignInMessage;
                StaticAnalyzerUpdatesEnabled = userSettings.StaticAnalyzerUpdatesEnabled;

                // Stored lists are copied into new collections, so edits reach userSettings only
                // through SaveAsync. A null stored language list leaves the current collection
                // unchanged; a null stored account list (after a reset) lists and selects none.
                Accounts = null;
                SelectedAccount = null;
                if (userSettings.Accounts != null)
                {
                    var accounts = new ObservableCollection<Account>();

                    foreach (var account in userSettings.Accounts)
                    {
                        accounts.Add(account);
                    }

                    Accounts = accounts;
                }

                if (userSettings.StaticAnalysisExcludedLanguages != null)
                {
                    var excludedLanguages = new ObservableCollection<string>();

                    foreach (var language in userSettings.StaticAnalysisExcludedLanguages)
                    {
                        excludedLanguages.Add(language);
                    }

                    StaticAnalysisExcludedLanguages = excludedLanguages;
                }

                if (Accounts?.Count > 0)
                {
                    // The account whose OrganizationId matches the stored AccountId is reselected;
                    // when none matches, the first account is used.
                    SelectedAccount = Accounts.FirstOrDefault(account => account.OrganizationId == userSettings.AccountId) ?? Accounts[0];
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to load user settings.");
            }
        }

        [RelayCommand]
        public void RemoveExcludedLanguage(string language)
        {
            // Null or empty values are ignored instead of being looked up.
            if (string.IsNullOrEmpty(language))
            {
                return;
            }

            if (StaticAnalysisExcludedLanguages?.Contains(language) == true)
            {
                StaticAnalysisExcludedLanguages.Remove(language);
            }
        }
    }
}
