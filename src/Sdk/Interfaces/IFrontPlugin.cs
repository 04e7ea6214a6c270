/*
 * Hooks of a plug-in: Sentry tags, its registrations, a start given the built container and shared
 * subscription, and a stop.
 */
using System.Collections.Generic;
using System.Reactive.Disposables;
using Autofac;

namespace Plugin.Sdk.Interfaces
{
    public interface IFrontPlugin
    {
        Dictionary<string, string> GetTags(IComponentContext context);

        void Configuration(ContainerBuilder builder);

        void Run(IContainer container, CompositeDisposable subscription);

        void Stop(IContainer container);
    }
}
