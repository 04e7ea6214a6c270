/*
 * Implements the front plugin entry point. The constructor initialises the view session, then
 * configures an Autofac container through chained builder extensions fed with this assembly,
 * logging settings and release data. After Build, it calls CreateAllWithPrecreationAttribute,
 * hands the container to PluginContext.SetContainer and runs the plugin. Dispose works in reverse
 * order: it stops the plugin, disposes the container, then flushes Serilog.
 */
using System;
using System.Reactive.Disposables;
using System.Reflection;
using System.Runtime.InteropServices;
using Autofac;
using Awesome.Iiko.ViewSession;
using Plugin.Sdk.Extensions.Builder;
using Plugin.Sdk.Extensions.Container;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using FrontApiContext = Resto.Front.Api.PluginContext;

namespace Plugin
{
    [PluginLicenseModuleId(Consts.PluginLicenseModuleId)]
    public sealed class EntryPoint : IFrontPlugin, IDisposable
    {
        private readonly Assembly _assembly;
        private readonly IContainer _container;
        private readonly Sdk.Interfaces.IFrontPlugin _frontPlugin;
        private readonly CompositeDisposable _subscription;

        public EntryPoint()
        {
            try
            {
                ViewSession.Initialize();
                // Created before the container chain, because several of the calls in that chain
                // are given it.
                _subscription = new CompositeDisposable();

                _assembly = Assembly.GetExecutingAssembly();
                _frontPlugin = new FrontPlugin();
                _container = new ContainerBuilder()
                    .AddLogger(
                        Consts.SentryDsn,
                        Consts.ReleaseType,
                        Consts.ReleaseVersion,
                        _frontPlugin.GetTags,
                        FrontApiContext.Operations.GetHostTerminal(),
                        FrontApiContext.Operations.GetHostTerminalsGroup(),
                        FrontApiContext.Operations.GetHostRestaurant(),
                        FrontApiContext.Log)
                    .AddIiko(Consts.IikoUserPin)
                    .AddAndRegisterChequeTaskProcessor(_assembly, _subscription)
                    .AddAndRegisterPluginStateHandler(_subscription)
                    .AddAndRegisterPaymentProcessors(_assembly, _subscription)
                    .AddPluginConfigurations(_frontPlugin)
                    .AddAndRegisterHandlers(_assembly, _subscription)
                    .AddAndRegisterWorkers(_assembly, _subscription)
                    .Build()
                    .CreateAllWithPrecreationAttribute()
                    .SetContainerToLocator(PluginContext.SetContainer)
                    .RunPlugin(_frontPlugin, _subscription, Consts.ProjectName, Consts.ReleaseVersion, Consts.ReleaseType);
            }
            catch (Exception ex)
            {
                // A failure anywhere in setup is only logged, so the host keeps running; fields
                // meant to be assigned after the failing step stay null.
                FrontApiContext.Log.Error(ex.Message, ex);
            }
        }

        public void Dispose()
        {
            // Stopping and disposing the container each have their own try, so a failure in one
            // does not skip the other or the log flush.
            try
            {
                _frontPlugin.Stop(_container);
            }
            catch (InvalidComObjectException ex)
            {
                FrontApiContext.Log.Warn(ex.Message);
            }
            catch (Exception ex)
            {
                FrontApiContext.Log.Error(ex.Message, ex);
            }

            try
            {
                _container.Dispose();
            }
            catch (InvalidComObjectException ex)
            {
                FrontApiContext.Log.Warn(ex.Message);
            }
            catch (Exception ex)
            {
                FrontApiContext.Log.Error(ex.Message, ex);
            }

            // Flushes the static Serilog logger before the final message goes to the host log.
            Serilog.Log.CloseAndFlush();

            FrontApiContext.Log.Info("Plugin stopped.");
        }
    }
}
