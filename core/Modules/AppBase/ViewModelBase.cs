/*
 * Forms the base of measurement view models and links each one to a processor chosen at navigation
 * time. OnNavigatedTo builds the processor by reflection from ApplicationType and whether a stored
 * run was requested, hands it this view model, then passes the navigation on; OnNavigatedFrom
 * cleans it up and runs ResetWhenExit. MeasureSample checks the processor, runs the cleanup hook,
 * then has the processor send. Derived classes fill SpectralDataList, which the chart reads
 * through a delegate, and redraw on selection through UpdatePlotViewsOnSelectionChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CommonServiceLocator;
using Microsoft.Extensions.Logging;
using Pegasus.Client.Core.CommonUI.ViewModel;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Messaging;
using Pegasus.Client.Core.ViewObjects;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace Pegasus.Client.Modules.AppBase
{
    /// <summary>
    /// Marks the views that show a measurement.
    /// </summary>
    public interface IMeasureView
    {
    }

    /// <summary>
    /// A measurement view model: its processor, found by the app's name, measures or reloads a run
    /// and calls the hooks below.
    /// </summary>
    public abstract class ViewModelBase<T> : BindableBase, IConfirmNavigationRequest where T : SpectralDataInfo
    {
        /// <summary>
        /// The redraw hook runs only when SetProperty reports a change, so re-selecting the same
        /// item does not redraw.
        /// </summary>
        private T _selectedSpectralData;

        protected ViewModelBase(IMeasureEngineClient measureEngineClient, IRegionManager regionManager,
            IEventAggregator eventAggregator, IDialogService dialogService, IDataEngineClient dataEngineClient)
        {
            DialogService = dialogService;
            HeaderViewModel = ServiceLocator.Current.GetInstance<HeaderViewModel>();
            Logger = ServiceLocator.Current.GetInstance<ILogger>();
            // The chart receives a delegate rather than the list, and since SpectralDataList is
            // get-only it always reaches this same collection.
            ChartViewModel = new ChartViewModel(() => SpectralDataList);
        }

        public string ApplicationMajorType { get; protected set; }

        /// <summary>
        /// Must be set by the derived class before navigation, as the processor's type name is
        /// built from it.
        /// </summary>
        public string ApplicationType { get; protected set; }

        public HeaderViewModel HeaderViewModel { get; }

        public ChartViewModel ChartViewModel { get; }

        public ObservableCollection<T> SpectralDataList { get; } = new ObservableCollection<T>();

        public T SelectedSpectralData
        {
            get => _selectedSpectralData;
            set
            {
                if (SetProperty(ref _selectedSpectralData, value))
                {
                    UpdatePlotViewsOnSelectionChanged();
                }
            }
        }

        public AppProcessorBase AppProcessor { get; private set; }

        protected IDialogService DialogService { get; }

        protected ILogger Logger { get; }

        /// <summary>
        /// Cleans up, then has the processor send a blank while one is owed, else a sample; nothing
        /// happens while a measurement is in flight.
        /// </summary>
        public void MeasureSample()
        {
            // A null processor also returns here, so no cleanup runs and nothing is sent.
            if (AppProcessor?.CanMeasureSampleExecute() != true)
            {
                return;
            }
            // Cleanup runs before the send, so a derived class has cleared its previous state
            // before the processor is asked to measure.
            CleanUpBeforeNextMeasure();
            AppProcessor.SendMeasureCommand();
        }

        public virtual void UpdateExperimentWithMeasurementData(MeasurementTO measurementTo, bool isAfterBlank)
        {
            UpdateUiViewAfterMeasure(measurementTo, isAfterBlank);
            // The default order updates the view before any popup is shown.
            DisplayPopupAfterMeasure(measurementTo, isAfterBlank);
        }

        public virtual void UpdateExperimentWithHistoryData(List<MeasurementTO> measurementTos)
        {
        }

        public virtual void CleanUpBeforeNextMeasure()
        {
        }

        protected virtual void UpdateUiViewAfterMeasure(MeasurementTO measurementTo, bool isAfterBlank)
        {
        }

        protected virtual void DisplayPopupAfterMeasure(MeasurementTO measurementTo, bool isAfterBlank)
        {
        }

        protected virtual void UpdatePlotViewsOnSelectionChanged()
        {
        }

        protected virtual void ResetWhenExit()
        {
        }

        /// <summary>
        /// Creates the processor: the history one when the navigation asks for a stored run.
        /// </summary>
        public virtual void OnNavigatedTo(NavigationContext navigationContext)
        {
            var kind = navigationContext.Parameters.ContainsKey(Constants.ExperimentId) ? "HistoryProcessor" : "MeasureProcessor";
            // Looked up in the derived class's assembly and namespace; ApplicationType "X" with an
            // ExperimentId parameter gives "<namespace>.XHistoryProcessor", and the true flag
            // throws when no such type exists.
            var processorType = GetType().Assembly.GetType($"{GetType().Namespace}.{ApplicationType}{kind}", true);
            AppProcessor = (AppProcessorBase)Activator.CreateInstance(processorType);
            // The processor is given the view model before it handles navigation, so it can
            // already act on it there.
            AppProcessor.SetupViewModel(this);
            AppProcessor.OnNavigatedTo(navigationContext);
        }

        public virtual void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Assumes OnNavigatedTo has run; a new processor replaces this one on the next
            // navigation.
            AppProcessor.CleanUp();
            ResetWhenExit();
        }

        public virtual void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            // Every request is confirmed, so leaving is never blocked unless a derived class
            // overrides this.
            continuationCallback(true);
        }
    }
}
