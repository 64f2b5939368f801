/*
 * Base class for tagger providers that gives them access to the package's service provider and the
 * user settings. The service provider is fetched once under a double-checked lock and cached in a
 * static field shared by all subclasses. Each provider instance resolves its settings lazily on
 * first use.
 */
using System;
using Datadog.VisualStudio.Core.Settings;
using Datadog.VisualStudio.Extension.VS2022;
using Community.VisualStudio.Toolkit;
using Community.VisualStudio.Toolkit.DependencyInjection.Core;
using Microsoft.Extensions.DependencyInjection;

namespace Datadog.VisualStudio.Shared.Editor
{
    public class BaseTaggerProvider
    {
        /// <summary>
        /// Static, so every derived provider reuses the same resolved provider.
        /// </summary>
        private static IServiceProvider serviceProvider;
        private static readonly object locker = new object();

        protected static IServiceProvider GetServiceProvider()
        {
            // ensure we have a single instance of the service provider
            if (serviceProvider == null)
            {
                lock (locker)
                {
                    // The second check inside the lock keeps concurrent first callers from
                    // resolving the provider more than once.
                    if (serviceProvider == null)
                    {
                        serviceProvider = VS.GetRequiredService<SToolkitServiceProvider<DatadogPackage>, IToolkitServiceProvider<DatadogPackage>>();
                    }
                }
            }

            return serviceProvider;
        }

        /// <summary>
        /// Resolved on first access to Value; yields null when there is no service provider or when
        /// IUserSettings is not registered.
        /// </summary>
        protected readonly Lazy<IUserSettings> userSettings =
            new Lazy<IUserSettings>(
                () =>
                {
                    var serviceProvider = GetServiceProvider();

                    if (serviceProvider == null)
                    {
                        return null;
                    }

                    return serviceProvider.GetService<IUserSettings>();
                });
    }
}
