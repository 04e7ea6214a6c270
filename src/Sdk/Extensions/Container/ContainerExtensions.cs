/*
 * Steps chained on the built container: create marked classes early, hand the container to a
 * setter, then start the plug-in and log that it started.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using Autofac;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Serilog;

namespace Plugin.Sdk.Extensions.Container
{
    public static class ContainerExtensions
    {
        public static IContainer CreateAllWithPrecreationAttribute(this IContainer container)
        {
            var registrations = container.ComponentRegistry.Registrations
                .Where(registration => registration.Activator.LimitType.IsDefined(typeof(PrecreationAttribute), false));
            foreach (var registration in registrations)
            {
                // For the single-instance classes of BuilderExtensions, resolving by any one
                // service creates the instance and fires its OnActivated hook.
                container.ResolveService(registration.Services.First());
            }

            return container;
        }

        public static IContainer SetContainerToLocator(this IContainer container, Action<IContainer> setContainer)
        {
            setContainer(container);
            return container;
        }

        public static IContainer RunPlugin(this IContainer container, IFrontPlugin frontPlugin, CompositeDisposable subscription,
            string projectName, string releaseVersion, string releaseType)
        {
            frontPlugin.Run(container, subscription);
            // Serilog renders string values in quotes. The line is written only if Run returns
            // without throwing.
            container.Resolve<ILogger>().Information(
                "Plugin {ProjectName} {ReleaseVersion} ({ReleaseType}) started.", projectName, releaseVersion, releaseType);
            return container;
        }
    }
}
