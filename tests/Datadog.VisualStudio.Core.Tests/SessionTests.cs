/*
 * Tests account sign-in end to end against the API server fixture. The steps are adding an account
 * on the settings page, deleting it, saving and reloading settings, a reset, sign-in by message,
 * expiry after a refused refresh token, and a retry after a refused access token. Each test builds
 * its settings file, session, client factory and UserManager through Create, sharing this
 * instance's in-memory credential store and dialog service. BrowserAuthenticationView replaces the
 * sign-in browser by following HTTP redirects itself, so sign-in finishes without user input.
 * Dispose deletes the settings file.
 */
using CommunityToolkit.Mvvm.Messaging;
using Datadog.VisualStudio.Core.Exceptions;
using Datadog.VisualStudio.Core.Managers.Impl;
using Datadog.VisualStudio.Core.Messages;
using Datadog.VisualStudio.Core.Models;
using Datadog.VisualStudio.Core.Services;
using Datadog.VisualStudio.Core.Services.Impl;
using Datadog.VisualStudio.Core.Settings;
using Datadog.VisualStudio.Core.ViewModels.Impl;
using Datadog.VisualStudio.Core.Views;
using Microsoft.Extensions.Logging.Abstractions;

namespace Datadog.VisualStudio.Core.Tests;

/// <summary>
/// Sign-in is told to every recipient in the process, so these tests run while no other test does.
/// </summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public class SessionCollection : ICollectionFixture<ApiServerFixture>
{
    /// <summary>
    /// This constant links the collection definition to the [Collection] attribute on SessionTests.
    /// </summary>
    public const string Name = "Session";
}

[Collection(SessionCollection.Name)]
public class SessionTests(ApiServerFixture server) : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test reads and writes its own settings
    /// file.
    /// </summary>
    private readonly string settingsPath = Path.Combine(Path.GetTempPath(), $"settings-{Guid.NewGuid():N}.json");
    /// <summary>
    /// Create and AddAccountAsync share these fields with the assertions, so a test can inspect the
    /// stored tokens and the reported errors.
    /// </summary>
    private readonly MemoryCredentialStore credentials = new();
    private readonly FakeDialogService dialogs = new();

    [Fact]
    public async Task AddingAnAccountStoresItsTokensAndSigningInMakesItCurrent()
    {
        var (settings, session, manager, factory) = Create();
        var viewModel = await AddAccountAsync(settings, manager);

        // An empty error list means the sign-in through the settings page reported no failure.
        Assert.Empty(dialogs.Errors);
        Assert.Equal("Acme", Assert.Single(viewModel.Accounts).OrganizationName);
        Assert.Equal("org-1", session.Account.OrganizationId);
        // The secured client sends the current account's stored tokens, so reading the user proves
        // the session is usable.
        using var client = factory.CreateSecuredClient();
        Assert.Equal("user-1", (await client.GetUserAsync()).Id);
    }

    [Fact]
    public async Task DeletingAnAccountRevokesItsTokensAndSignsTheSessionOut()
    {
        var (settings, session, manager, factory) = Create();
        var viewModel = await AddAccountAsync(settings, manager);
        // This client is created while signed in and is used after the deletion to show that its
        // tokens were revoked.
        using var signedIn = factory.CreateSecuredClient();

        viewModel.DeleteAccountCommand.Execute(viewModel.SelectedAccount);
        // The deletion is followed by SaveAsync before the checks, as when the page is confirmed.
        await viewModel.SaveAsync();

        Assert.False(session.IsSignedIn);
        Assert.False(credentials.GetAccessToken("org-1", out _));
        // A fresh UserSettings read from the same path shows that the deletion reached the file.
        Assert.Empty(new UserSettings(NullLogger.Instance, settingsPath).Accounts);
        await Assert.ThrowsAsync<DatadogClientException>(signedIn.GetUserAsync);
    }

    [Fact]
    public async Task SettingsAreSavedAndLoaded()
    {
        var (settings, _, manager, _) = Create();
        var viewModel = new UserSettingsViewModel(NullLogger.Instance, manager, settings, dialogs);
        viewModel.Load();
        viewModel.StaticAnalyzerPort = 5000;
        viewModel.SendUsageStatistics = false;
        viewModel.StaticAnalysisExcludedLanguages = ["python"];
        await viewModel.SaveAsync();

        // A second view model over a freshly read UserSettings shows that the values made the
        // round trip through the file, not just through memory.
        var loaded = new UserSettingsViewModel(NullLogger.Instance, manager, new UserSettings(NullLogger.Instance, settingsPath), dialogs);
        loaded.Load();

        // Create set DefaultURL, and it must come back from the file along with the edited values.
        Assert.Equal(server.Address, loaded.DefaultURL);
        Assert.Equal(5000, loaded.StaticAnalyzerPort);
        Assert.False(loaded.SendUsageStatistics);
        Assert.Equal(["python"], loaded.StaticAnalysisExcludedLanguages);
    }

    [Fact]
    public async Task AfterAResetThePageListsNoAccountAndOkLeavesTheSessionSignedOut()
    {
        var (settings, session, manager, _) = Create();
        var viewModel = await AddAccountAsync(settings, manager);

        // The accounts as ResetSettingsCommand stores them.
        settings.AccountId = null;
        settings.Accounts = null;
        await settings.SaveAsync();
        // Load reads the null accounts written above, and SaveAsync then runs as the OK button
        // would.
        viewModel.Load();
        await viewModel.SaveAsync();

        // The ?? [] accepts either a null or an empty account list.
        Assert.Empty(viewModel.Accounts ?? []);
        Assert.Null(viewModel.SelectedAccount);
        Assert.False(session.IsSignedIn);
    }

    [Fact]
    public async Task ASignInRequestSignsTheSessionIn()
    {
        var (_, session, manager, _) = Create();

        await SendAndWaitForSignInAsync(new SignInRequestMessage(), session, signedIn: true);
        // The messenger holds recipients weakly and the helper forces a collection, so this keeps
        // manager reachable until its answer has arrived.
        GC.KeepAlive(manager);
        Assert.Equal("Acme", session.Account.OrganizationName);
        // A new SessionContext over a fresh read of the file reports signed in, so the sign-in was
        // saved.
        Assert.True(new SessionContext(new UserSettings(NullLogger.Instance, settingsPath)).IsSignedIn);
    }

    [Fact]
    public async Task AnAccountWhoseRefreshTokenIsRefusedExpiresAtStart()
    {
        var (settings, session, manager, factory) = Create();
        await AddAccountAsync(settings, manager);
        // The refresh token stored when the account was added is revoked on the server, so the
        // refresh at start will be refused.
        credentials.GetRefreshToken("org-1", out var refreshToken);
        using (var client = factory.CreateAuthenticationClient(server.Address))
        {
            await client.RevokeRefreshTokenAsync(refreshToken.Password);
        }

        await SendAndWaitForSignInAsync(new PackageInitializedMessage(), session, signedIn: false);
        GC.KeepAlive(manager);
        // The account is marked expired both in the session and in the saved settings.
        Assert.True(session.Account.Expired);
        Assert.True(new UserSettings(NullLogger.Instance, settingsPath).Accounts[0].Expired);
    }

    [Fact]
    public async Task ARefusedAccessTokenIsRefreshedAndTheCallSentAgain()
    {
        var (settings, _, manager, factory) = Create();
        await AddAccountAsync(settings, manager);
        // This overwrites the stored access token with a value the server refuses.
        credentials.SaveAccessToken("org-1", "unknown");

        using var client = factory.CreateSecuredClient();

        // The call can only succeed if the client refreshes the token and sends the request again,
        // so the stored token must also have changed.
        Assert.Equal("user-1", (await client.GetUserAsync()).Id);
        Assert.True(credentials.GetAccessToken("org-1", out var token));
        Assert.NotEqual("unknown", token.Password);
    }

    public void Dispose() => File.Delete(settingsPath);

    /// <summary>
    /// Sends the message to the recipients of this test (those of earlier tests are collected first) and waits for
    /// the UserSignInMessage that tells the session's new state.
    /// </summary>
    private static async Task SendAndWaitForSignInAsync<TMessage>(TMessage message, SessionContext session, bool signedIn)
        where TMessage : class
    {
        GC.Collect();
        GC.WaitForPendingFinalizers();
        // The TaskCompletionSource is both the signal awaited below and the registered recipient,
        // and its local reference keeps it alive during the wait.
        var received = new TaskCompletionSource();
        WeakReferenceMessenger.Default.Register<UserSignInMessage>(received, (_, sent) =>
        {
            // Both the message and the session must show the expected state, so a message carrying
            // the other state is ignored.
            if (sent.IsSignedIn == signedIn && session.IsSignedIn == signedIn)
            {
                // TrySetResult tolerates a second matching message after the task has already
                // completed.
                received.TrySetResult();
            }
        });
        try
        {
            WeakReferenceMessenger.Default.Send(message);
            // The 30-second limit turns a missing message into a TimeoutException instead of a
            // hung test.
            await received.Task.WaitAsync(TimeSpan.FromSeconds(30));
        }
        finally
        {
            // The handler captures this test's session, so it is unregistered in finally to keep
            // it from seeing later tests' messages.
            WeakReferenceMessenger.Default.UnregisterAll(received);
        }
    }

    /// <summary>Adds the stand-in's account on the settings page and saves, as a user signs in.</summary>
    private async Task<UserSettingsViewModel> AddAccountAsync(UserSettings settings, UserManager manager)
    {
        var viewModel = new UserSettingsViewModel(NullLogger.Instance, manager, settings, dialogs);
        viewModel.Load();
        await viewModel.AddAccountCommand.ExecuteAsync(null);
        await viewModel.SaveAsync();
        return viewModel;
    }

    private (UserSettings, SessionContext, UserManager, DatadogClientFactory) Create()
    {
        // DefaultURL points at the fixture, so sign-in and API calls both go to it.
        var settings = new UserSettings(NullLogger.Instance, settingsPath) { DefaultURL = server.Address };
        var session = new SessionContext(settings);
        // The factory shares the session and credential store with the manager, so the tokens
        // saved by sign-in are the ones secured clients send.
        var factory = new DatadogClientFactory(NullLogger.Instance, settings, session, credentials, Policies.CreateRegistry());
        return (settings, session, new UserManager(NullLogger.Instance, settings, new BrowserViewFactory(), factory, credentials, dialogs), factory);
    }

    /// <summary>
    /// In place of the sign-in window's browser: follows the site's redirects from Address until RequestClose says
    /// the sign-in has ended, or a page answers without a redirect (the user would close the window there).
    /// </summary>
    private sealed class BrowserAuthenticationView : IAuthenticationView
    {
        public object DataContext { get; set; }

        public string Address { get; set; }

        public Func<bool> RequestClose { get; set; }

        public bool? ShowModal()
        {
            // Automatic redirects are turned off so that each hop is seen and RequestClose is
            // checked between hops.
            using var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            while (!RequestClose())
            {
                using var response = browser.Send(new HttpRequestMessage(HttpMethod.Get, Address));
                // A response without a Location header is a final page, and the loop stops there.
                if (response.Headers.Location is not { } location)
                {
                    break;
                }

                // A relative Location is resolved against the current address.
                Address = new Uri(new Uri(Address), location).AbsoluteUri;
            }

            // Always returns false; the tests judge sign-in by the session and the stored tokens
            // instead.
            return false;
        }
    }

    private sealed class BrowserViewFactory : IViewFactory
    {
        /// <summary>
        /// Every requested view becomes a BrowserAuthenticationView; the double cast compiles for
        /// any T but throws InvalidCastException when T is another view type.
        /// </summary>
        public T Create<T>() where T : IView => (T)(IView)new BrowserAuthenticationView();

        /// <summary>
        /// These tests never ask for adornment views, so this overload throws.
        /// </summary>
        public IView Create(IAdornmentTag tag) => throw new NotSupportedException();
    }
}
