/*
 * Registers on an Autofac ContainerBuilder what the plug-in needs. This includes a Serilog logger
 * that writes to the host log and Sentry, the host's API services taken from PluginContext,
 * credentials for a PIN, and scanned classes that are hooked into the host when they are first
 * created. The handles those hooks return all go into one CompositeDisposable. AddIiko and the
 * payment and cheque methods read PluginContext when they are called, so the host must have filled
 * it before they run.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reflection;
using Autofac;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Logging;
using Resto.Front.Api;
using Sentry;
using Serilog;
using FrontApiContext = Resto.Front.Api.PluginContext;

namespace Plugin.Sdk.Extensions.Builder
{
    public static class BuilderExtensions
    {
        public static ContainerBuilder AddLogger(
            this ContainerBuilder builder,
            string sentryDsn,
            string releaseType,
            string releaseVersion,
            Func<IComponentContext, Dictionary<string, string>> getTags,
            ITerminal terminal,
            ITerminalsGroup terminalsGroup,
            IRestaurant restaurant,
            ILog log)
        {
            var sentry = SentrySdk.Init(options =>
            {
                options.Dsn = sentryDsn;
                options.Release = releaseVersion;
                options.Environment = releaseType;
            });
            SentrySdk.ConfigureScope(scope =>
            {
                scope.SetTag("terminal", terminal.Name);
                scope.SetTag("terminalsGroup", terminalsGroup.Name);
                scope.SetTag("restaurant", restaurant.Name);
            });
            // getTags runs once, after Build, with the built container as its context, so it may
            // resolve services. A tag with a name already set above replaces that value.
            builder.RegisterBuildCallback(context => SentrySdk.ConfigureScope(scope => scope.SetTags(getTags(context))));

            // EntryPoint.Dispose flushes it after the container is gone.
            Log.Logger = new LoggerConfiguration().WriteTo.Sink(new HostLogSink(log, sentry)).CreateLogger();
            // ExternallyOwned keeps the container from disposing the logger, and with it the sink
            // and Sentry, when the container itself is disposed.
            builder.RegisterInstance(Log.Logger).ExternallyOwned();
            return builder;
        }

        public static ContainerBuilder AddIiko(this ContainerBuilder builder, string pin)
        {
            builder.RegisterInstance(FrontApiContext.Log);
            builder.RegisterInstance(FrontApiContext.Operations);
            builder.RegisterInstance(FrontApiContext.Notifications);
            builder.RegisterInstance(FrontApiContext.Licensing);
            builder.RegisterInstance(FrontApiContext.Integration);
            // The PIN is checked only when ICredentials is first resolved, and that result is then
            // shared for the container's life. If AuthenticateByPin throws, the resolve that first
            // needs the credentials fails.
            builder.Register(context => context.Resolve<IOperationService>().AuthenticateByPin(pin)).SingleInstance();
            builder.Register(context => (IServiceProvider)context.Resolve<ILifetimeScope>()).ExternallyOwned();
            return builder;
        }

        public static ContainerBuilder AddAndRegisterHandlers(this ContainerBuilder builder, Assembly assembly, CompositeDisposable subscription)
        {
            // Handlers are hooked into nothing on the host: the instance itself goes into the
            // subscription, so disposing the subscription disposes each created handler.
            return builder.AddAndRegister<IEventsHandler>(assembly, subscription, handler => handler);
        }

        public static ContainerBuilder AddAndRegisterWorkers(this ContainerBuilder builder, Assembly assembly, CompositeDisposable subscription)
        {
            return builder.AddAndRegister<IWorker>(assembly, subscription, worker => worker);
        }

        public static ContainerBuilder AddAndRegisterPaymentProcessors(this ContainerBuilder builder, Assembly assembly, CompositeDisposable subscription)
        {
            // The delegate binds to PluginContext.Operations as it is when this method is called,
            // not when a processor is later created.
            return builder.AddAndRegister<IPaymentProcessor>(assembly, subscription, FrontApiContext.Operations.RegisterPaymentSystem);
        }

        public static ContainerBuilder AddAndRegisterChequeTaskProcessor(this ContainerBuilder builder, Assembly assembly, CompositeDisposable subscription)
        {
            return builder.AddAndRegister<IChequeTaskProcessor>(assembly, subscription, FrontApiContext.Operations.RegisterChequeTaskProcessor);
        }

        // Owned by the container: disposing the container ends every subscription of the plug-in.
        public static ContainerBuilder AddAndRegisterPluginStateHandler(this ContainerBuilder builder, CompositeDisposable subscription)
        {
            builder.RegisterInstance(subscription);
            return builder;
        }

        public static ContainerBuilder AddPluginConfigurations(this ContainerBuilder builder, Interfaces.IFrontPlugin frontPlugin)
        {
            // Autofac resolves the registration added last for a service, so a plug-in
            // registration made here replaces an earlier one for the same service.
            frontPlugin.Configuration(builder);
            return builder;
        }

        /// <summary>
        /// Each concrete class in the assembly that can be assigned to T is registered as itself
        /// and as T, one instance per container. OnActivated runs once for that instance, passes it
        /// to register and keeps the returned handle in subscription. A class nothing resolves is
        /// never created and so never hooked in, which CreateAllWithPrecreationAttribute covers.
        /// </summary>
        private static ContainerBuilder AddAndRegister<T>(
            this ContainerBuilder builder,
            Assembly assembly,
            CompositeDisposable subscription,
            Func<T, IDisposable> register)
        {
            builder.RegisterAssemblyTypes(assembly)
                .AssignableTo<T>()
                .AsSelf()
                .As<T>()
                .SingleInstance()
                .OnActivated(args => subscription.Add(register((T)args.Instance)));
            return builder;
        }
    }
}
