/*
 * Builds one dependency-injection container for the program, points the Prism service locator at
 * it, and connects the instrument before the Shell is shown. Services are single instances shared
 * by every consumer, while each resolution of a content view model gives a new one. Navigate and
 * Reload both drive the content region. Reload navigates back to the view on screen and passes the
 * header processor's experiment id as a navigation parameter.
 */
using System;
using System.Collections.Generic;
using CommonServiceLocator;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Messaging;
using Pegasus.Client.Modules.AppBase;
using Pegasus.Client.Modules.Diagnostics;
using Pegasus.Stubs.Instrument;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace Pegasus.Client.App
{
    /// <summary>
    /// The program's objects as App joins them: the services as single instances, a new view model
    /// per navigation, the one header, a logger, and the service locator over them. The instrument
    /// stand-in reads its readings from the folder given.
    /// </summary>
    public class Composition
    {
        public Composition(string readingsFolder, IDialogService dialogService = null)
        {
            // RegionManager, DataEngineStandIn and MeasureEngineStandIn are registered as classes,
            // and their interfaces resolve through factories to those same instances, so asking by
            // interface or by class yields one shared object. MeasureEngineStandIn is also handed
            // that DataEngineStandIn. A dialog service passed in replaces the default
            // DialogService.
            var provider = new ServiceCollection()
                .AddLogging()
                .AddSingleton(p => p.GetRequiredService<ILoggerFactory>().CreateLogger("Pegasus"))
                .AddSingleton<IEventAggregator, EventAggregator>()
                .AddSingleton<RegionManager>()
                .AddSingleton<IRegionManager>(p => p.GetRequiredService<RegionManager>())
                .AddSingleton(dialogService ?? new DialogService())
                .AddSingleton<DataEngineStandIn>()
                .AddSingleton<IDataEngineClient>(p => p.GetRequiredService<DataEngineStandIn>())
                .AddSingleton(p => new MeasureEngineStandIn(readingsFolder, p.GetRequiredService<IEventAggregator>(), p.GetRequiredService<DataEngineStandIn>()))
                .AddSingleton<IMeasureEngineClient>(p => p.GetRequiredService<MeasureEngineStandIn>())
                .AddSingleton<ISignatureEngineClient, SignatureEngineStandIn>()
                .AddSingleton<HeaderViewModel>()
                .AddTransient<PedestalImageCheckViewModel>()
                .AddTransient<IntensityCheckViewModel>()
                .AddTransient<PerformanceVerificationHomeViewModel>()
                .AddTransient<PerformanceVerificationRunViewModel>()
                .BuildServiceProvider();
            // The locator is static and global: code that resolves through ServiceLocator gets
            // instances from this provider, and a later Composition replaces it.
            ServiceLocator.SetLocatorProvider(() => new Locator(provider));
            Header = provider.GetRequiredService<HeaderViewModel>();
            RegionManager = provider.GetRequiredService<RegionManager>();
            Instrument = provider.GetRequiredService<MeasureEngineStandIn>();
            Instrument.Connect();
        }

        public HeaderViewModel Header { get; }

        public RegionManager RegionManager { get; }

        public MeasureEngineStandIn Instrument { get; }

        public object Content => RegionManager.Regions[Constants.ContentRegion].Content;

        public void Navigate(string view) => RegionManager.RequestNavigate(Constants.ContentRegion, view);

        /// <summary>
        /// Shows the run of the view on screen again, from the data engine.
        /// </summary>
        public void Reload()
        {
            // With no processor active there is no experiment to reload, so nothing happens.
            if (Header.AppProcessor == null)
            {
                return;
            }
            // The view name is the content's type name without its last five characters, the
            // length of "Model": IntensityCheckViewModel gives IntensityCheckView.
            var viewModelName = Content.GetType().Name;
            RegionManager.RequestNavigate(Constants.ContentRegion, viewModelName.Substring(0, viewModelName.Length - "Model".Length),
                new NavigationParameters { { Constants.ExperimentId, Header.AppProcessor.ExperimentId } });
        }

        private class Locator : ServiceLocatorImplBase
        {
            private readonly IServiceProvider _provider;

            public Locator(IServiceProvider provider)
            {
                _provider = provider;
            }

            /// <summary>
            /// The key is ignored, so every lookup is by type alone. GetRequiredService throws when
            /// the type is not registered, while DoGetAllInstances returns an empty sequence.
            /// </summary>
            protected override object DoGetInstance(Type serviceType, string key) => _provider.GetRequiredService(serviceType);

            protected override IEnumerable<object> DoGetAllInstances(Type serviceType) => _provider.GetServices(serviceType);
        }
    }
}
