/*
 * Provides a static locator over the plugin's Autofac container and an IFrontPlugin implementation
 * with no behaviour. EntryPoint passes SetContainer into its setup chain; until a container is
 * set, every locator property returns null.
 */
using System;
using System.Collections.Generic;
using Autofac;
using Resto.Front.Api;
using Resto.Front.Api.Data.Security;

namespace Plugin
{
    public static class PluginContext
    {
        private static IContainer _container;

        /// <summary>
        /// The Obsolete attribute makes each use of these locator properties a compiler warning;
        /// each read resolves from the container again.
        /// </summary>
        [Obsolete("Необходимо избавится от применения.")]
        public static ILog IikoLogger => _container?.Resolve<ILog>();

        [Obsolete("Необходимо избавится от применения.")]
        public static ICredentials Credentials => _container?.Resolve<ICredentials>();

        [Obsolete("Необходимо избавится от применения.")]
        public static IServiceProvider Services => _container?.Resolve<IServiceProvider>();

        [Obsolete("Необходимо избавится от применения.")]
        public static ILicensingService Licensing => _container?.Resolve<ILicensingService>();

        [Obsolete("Необходимо избавится от применения.")]
        public static IOperationService Operations => _container?.Resolve<IOperationService>();

        [Obsolete("Необходимо избавится от применения.")]
        public static INotificationService Notifications => _container?.Resolve<INotificationService>();

        [Obsolete("Необходимо избавится от применения.")]
        public static IPluginIntegrationService Integration => _container?.Resolve<IPluginIntegrationService>();

        public static void SetContainer(IContainer container)
        {
            // Replaces any earlier container without disposing it.
            _container = container;
        }
    }

    /// <summary>
    /// Hooks with no behaviour: no extra log tags, no registrations, and nothing to start or stop.
    /// </summary>
    public class FrontPlugin : Sdk.Interfaces.IFrontPlugin
    {
        public Dictionary<string, string> GetTags(IComponentContext context)
        {
            return new Dictionary<string, string>();
        }

        public void Configuration(ContainerBuilder builder)
        {
        }

        public void Run(IContainer container, System.Reactive.Disposables.CompositeDisposable subscription)
        {
        }

        public void Stop(IContainer container)
        {
        }
    }
}
