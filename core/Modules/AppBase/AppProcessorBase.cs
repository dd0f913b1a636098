/*
 * Base classes of the processors that join a view model, the header and the instrument's messages.
 * SetupViewModel must run first, since it sets HeaderViewModel, which navigation, clean-up and the
 * IsMeasuring setter all use. The generic layer keeps the typed view model and adds its data on
 * the UI thread. The live branch subscribes on navigation to published measurements and arm moves,
 * sends blank then sample requests, and turns each MeasurementTO into spectral data through
 * overridable hooks in a fixed order. The history branch queries the data engine for the navigated
 * experiment and loads the answer the same way, and CleanUp drops the subscriptions and releases
 * the header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pegasus.Client.Core.Domain.DataExtraction;
using Pegasus.Client.Core.Infrastructure;
using Pegasus.Client.Core.Messaging;
using Pegasus.Client.Core.ViewObjects;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Contracts.MeasureEngine;
using Pegasus.Common.Utilities;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;

namespace Pegasus.Client.Modules.AppBase
{
    /// <summary>
    /// What the header and the view models ask of a processor, live or reloading.
    /// </summary>
    public abstract class AppProcessorBase
    {
        private bool _isMeasuring;

        protected AppProcessorBase(IMeasureEngineClient measureEngineClient, IRegionManager regionManager,
            IEventAggregator eventAggregator, IDialogService dialogService, IDataEngineClient dataEngineClient,
            ISignatureEngineClient signatureEngineClient)
        {
            MeasureEngineClient = measureEngineClient;
            EventAggregator = eventAggregator;
            DataEngineClient = dataEngineClient;
        }

        /// <summary>
        /// Null until SetupViewModel copies it from the view model; every member that touches the
        /// header needs that call first.
        /// </summary>
        public HeaderViewModel HeaderViewModel { get; private set; }

        /// <summary>
        /// Live runs take it from each measurement received, reloads from the navigation parameter;
        /// Composition.Reload passes it on to navigate back to this run.
        /// </summary>
        public Guid ExperimentId { get; protected set; }

        public virtual bool IsLive => false;

        /// <summary>
        /// Live processors start with it true and clear it once a blank has arrived, which switches
        /// SendMeasureCommand from blank to sample requests.
        /// </summary>
        public bool IsBlankRequired { get; protected set; }

        /// <summary>
        /// True from a measurement's request until its data arrives.
        /// </summary>
        public bool IsMeasuring
        {
            get => _isMeasuring;
            protected set
            {
                _isMeasuring = value;
                // Each change makes the header update its commands, so the flag may be set only
                // after SetupViewModel has supplied a header.
                HeaderViewModel.UpdateCommands();
            }
        }

        protected IMeasureEngineClient MeasureEngineClient { get; }

        protected IEventAggregator EventAggregator { get; }

        protected IDataEngineClient DataEngineClient { get; }

        /// <summary>
        /// Defaults for processors that cannot measure; the live branch overrides both.
        /// </summary>
        public virtual bool CanMeasureSampleExecute() => false;

        public virtual void SendMeasureCommand()
        {
        }

        /// <summary>
        /// The header's Measure: the view model's MeasureSample.
        /// </summary>
        public abstract void MeasureSample();

        public virtual void SetupViewModel<T1>(ViewModelBase<T1> viewModel) where T1 : SpectralDataInfo
        {
            HeaderViewModel = viewModel.HeaderViewModel;
        }

        public virtual void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Registers this processor as the header's active one, which Composition.Reload and
            // CleanUp read.
            HeaderViewModel.AppProcessor = this;
        }

        public virtual void CleanUp()
        {
            // Clears the link only if it is still this processor, so cleaning up an old view does
            // not unhook a newer one already navigated to.
            if (HeaderViewModel.AppProcessor == this)
            {
                HeaderViewModel.AppProcessor = null;
            }
        }

        protected virtual void ProcessAnalysisResult()
        {
        }
    }

    public abstract class AppProcessorBase<TData, TVM> : AppProcessorBase
        where TData : SpectralDataInfo
        where TVM : ViewModelBase<TData>
    {
        protected AppProcessorBase(IMeasureEngineClient measureEngineClient, IRegionManager regionManager,
            IEventAggregator eventAggregator, IDialogService dialogService, IDataEngineClient dataEngineClient,
            ISignatureEngineClient signatureEngineClient)
            : base(measureEngineClient, regionManager, eventAggregator, dialogService, dataEngineClient, signatureEngineClient)
        {
        }

        protected ViewModelBase<TData> ViewModel { get; private set; }

        protected TVM ConcreteViewModel => ViewModel as TVM;

        public override void SetupViewModel<T1>(ViewModelBase<T1> viewModel)
        {
            base.SetupViewModel(viewModel);
            // The as cast leaves ViewModel null when the view model holds another data type;
            // ConcreteViewModel is likewise null for another view model class.
            ViewModel = viewModel as ViewModelBase<TData>;
        }

        public override void MeasureSample() => ViewModel.MeasureSample();

        /// <summary>
        /// Handlers can run on the thread that published the event, so the adds go through RunOnUI.
        /// RunOnUI waits for them, so the list is filled, in order, before this returns.
        /// </summary>
        protected void AddToSpectralDataList(List<TData> spectralDataList) =>
            Extensions.RunOnUI(() => spectralDataList.ForEach(ViewModel.SpectralDataList.Add));
    }

    /// <summary>
    /// Runs live measurements: sends them, and takes each measurement the instrument publishes
    /// through the hooks in a fixed order.
    /// </summary>
    public abstract class AppMeasureProcessorBase<TData, TVM> : AppProcessorBase<TData, TVM>
        where TData : SpectralDataInfo
        where TVM : ViewModelBase<TData>
    {
        protected AppMeasureProcessorBase(IMeasureEngineClient measureEngineClient, IRegionManager regionManager,
            IEventAggregator eventAggregator, IDialogService dialogService, IDataEngineClient dataEngineClient,
            ISignatureEngineClient signatureEngineClient)
            : base(measureEngineClient, regionManager, eventAggregator, dialogService, dataEngineClient, signatureEngineClient)
        {
            // Every live run begins with a blank measurement.
            IsBlankRequired = true;
        }

        public override bool IsLive => true;

        public TData CurrentSpectralData { get; private set; }

        protected MeasurementTO CurrentMeasurementTo { get; private set; }

        protected Dictionary<string, string> ProgressResults { get; private set; }

        /// <summary>
        /// The measurement's inputs, its "WorkflowArgs".
        /// </summary>
        protected Dictionary<string, string> ProgressInputs { get; private set; }

        public override bool CanMeasureSampleExecute() => !IsMeasuring;

        /// <summary>
        /// In flight before the request goes out, since its data may arrive before the send returns.
        /// </summary>
        public override void SendMeasureCommand()
        {
            IsMeasuring = true;
            // Sends a blank while one is still required, otherwise a sample; a send that returns
            // false clears the flag again so Measure becomes available. With the default
            // SendBlankMeasureCommand no blank is sent, and IsBlankRequired stays true unless a
            // subclass calls NotExecuteBlank.
            if (!(IsBlankRequired ? SendBlankMeasureCommand() : SendSampleMeasureCommand()))
            {
                IsMeasuring = false;
            }
        }

        public virtual bool SendBlankMeasureCommand() => false;

        public abstract bool SendSampleMeasureCommand();

        protected void NotExecuteBlank() => IsBlankRequired = false;

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            // Prism runs these handlers on the publishing thread by default, which is why data is
            // added through RunOnUI; CleanUp removes both subscriptions.
            EventAggregator.GetEvent<PubSubEvent<MeasurementTO>>().Subscribe(OnMeasurementReceived);
            EventAggregator.GetEvent<PubSubEvent<IInstrumentArmStatusChangedEvent>>().Subscribe(HandleInstrumentArmStatusChangedEvent);
            HeaderViewModel.SetHeaderStateForApp(ViewModel.ApplicationType);
        }

        public override void CleanUp()
        {
            base.CleanUp();
            EventAggregator.GetEvent<PubSubEvent<MeasurementTO>>().Unsubscribe(OnMeasurementReceived);
            EventAggregator.GetEvent<PubSubEvent<IInstrumentArmStatusChangedEvent>>().Unsubscribe(HandleInstrumentArmStatusChangedEvent);
        }

        /// <summary>
        /// Lowering the arm measures, as the header's Measure does.
        /// </summary>
        protected virtual void HandleInstrumentArmStatusChangedEvent(IInstrumentArmStatusChangedEvent instrumentArmStatusChangedEvent)
        {
            if (instrumentArmStatusChangedEvent.IsArmDown)
            {
                // Only lowering the arm triggers a measurement; raising it does nothing.
                ViewModel.MeasureSample();
            }
        }

        private void OnMeasurementReceived(MeasurementTO measurementTo)
        {
            // Any published measurement ends the in-flight state and sets the experiment id. Only
            // the exact type "Blank" counts as a blank, and every other type counts as a sample.
            IsMeasuring = false;
            ExperimentId = measurementTo.ExperimentId;
            UpdateExperimentWithMeasurementData(measurementTo.MeasurementType == "Blank", measurementTo);
        }

        /// <summary>
        /// The Blob must be UTF-8 JSON of a string dictionary holding a "WorkflowArgs" entry,
        /// itself a JSON dictionary; otherwise parsing or the indexer throws. Analysis results are
        /// processed before the spectral data is built, and the data is added and
        /// CurrentSpectralData set before the header is updated. The view model is told last, when
        /// this state is current.
        /// </summary>
        protected virtual void UpdateExperimentWithMeasurementData(bool isAfterBlank, MeasurementTO measurementTo)
        {
            CurrentMeasurementTo = measurementTo;
            ProgressResults = measurementTo.Blob.DeserializeFromBytes<Dictionary<string, string>>();
            ProgressInputs = ProgressResults[ResultKeys.WorkflowArgs].DeserializeFromString<Dictionary<string, string>>();
            ProcessAnalysisResult();
            var spectralDataList = GetSpectralDataList(measurementTo);
            AddToSpectralDataList(spectralDataList);
            // Null when the measurement produced no spectral data.
            CurrentSpectralData = spectralDataList.LastOrDefault();
            UpdateDataAfterMeasure();
            UpdateHeaderStateAfterMeasure(isAfterBlank);
            ViewModel.UpdateExperimentWithMeasurementData(measurementTo, isAfterBlank);
        }

        protected abstract List<TData> GetSpectralDataList(MeasurementTO measurementTo);

        protected virtual void UpdateDataAfterMeasure()
        {
        }

        /// <summary>
        /// After a blank the header offers Measure; after a sample the sample index moves on.
        /// </summary>
        protected virtual void UpdateHeaderStateAfterMeasure(bool isAfterBlank)
        {
            // After a blank, clearing IsBlankRequired makes the next request a sample, and the
            // header is reset for the app. After a sample, SampleIndex counts on, say from 2 to 3.
            if (isAfterBlank)
            {
                NotExecuteBlank();
                HeaderViewModel.SetHeaderStateForApp(ViewModel.ApplicationType);
            }
            else
            {
                HeaderViewModel.SampleIndex++;
            }
        }
    }

    /// <summary>
    /// Reloads a stored run: asks the data engine for the experiment of the navigation, and takes
    /// its answer through the hooks in a fixed order.
    /// </summary>
    public abstract class AppHistoryProcessorBase<TData, TVM> : AppProcessorBase<TData, TVM>
        where TData : SpectralDataInfo
        where TVM : ViewModelBase<TData>
    {
        protected AppHistoryProcessorBase(IMeasureEngineClient measureEngineClient, IRegionManager regionManager,
            IEventAggregator eventAggregator, IDialogService dialogService, IDataEngineClient dataEngineClient,
            ISignatureEngineClient signatureEngineClient)
            : base(measureEngineClient, regionManager, eventAggregator, dialogService, dataEngineClient, signatureEngineClient)
        {
        }

        protected List<MeasurementTO> MeasurementTOs { get; private set; }

        protected TData LastSampleSpectralData { get; private set; }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            // The navigation must carry the experiment's Guid under Constants.ExperimentId; the
            // unboxing cast fails otherwise.
            ExperimentId = (Guid)navigationContext.Parameters[Constants.ExperimentId];
            HeaderViewModel.SetHeaderStateForApp(ViewModel.ApplicationType);
            // Subscribes before querying, so an answer published while QueryMeasurements runs is
            // not missed.
            EventAggregator.GetEvent<PubSubEvent<IMeasurementQueryEvent>>().Subscribe(OnMeasurementQueryEvent);
            DataEngineClient.QueryMeasurements(ExperimentId);
        }

        public override void CleanUp()
        {
            base.CleanUp();
            EventAggregator.GetEvent<PubSubEvent<IMeasurementQueryEvent>>().Unsubscribe(OnMeasurementQueryEvent);
        }

        /// <summary>
        /// Only an answer for this run that holds a measurement is loaded.
        /// </summary>
        private void OnMeasurementQueryEvent(IMeasurementQueryEvent measurementQueryEvent)
        {
            // Answers for other experiments, or with no measurements, are dropped and nothing is
            // loaded.
            if (measurementQueryEvent.ExperimentId == ExperimentId && measurementQueryEvent.MeasurementTOs.Count > 0)
            {
                HandleHistoryQueryEvent(measurementQueryEvent);
            }
        }

        public virtual void HandleHistoryQueryEvent(IMeasurementQueryEvent measurementQueryEvent)
        {
            MeasurementTOs = measurementQueryEvent.MeasurementTOs;
            // Takes the location from the first measurement; this needs at least one, which the
            // filter in OnMeasurementQueryEvent ensures.
            HeaderViewModel.Location = MeasurementTOs.First().Location;
            ProcessAnalysisResult();
            var spectralDataList = GetSpectralDataList();
            AddToSpectralDataList(spectralDataList);
            // The last sample in the list; null when the run holds only blanks.
            LastSampleSpectralData = spectralDataList.LastOrDefault(data => data.IsSample);
            // The hooks run in this order once the data is in the view model's list, and the view
            // model is told last.
            UpdateDataOnExperimentLoaded();
            UpdatePlotViewsOnDataLoaded();
            UpdateMenuStateOnExperimentLoaded();
            ViewModel.UpdateExperimentWithHistoryData(MeasurementTOs);
        }

        protected abstract List<TData> GetSpectralDataList();

        protected virtual void UpdateDataOnExperimentLoaded()
        {
        }

        protected virtual void UpdatePlotViewsOnDataLoaded()
        {
        }

        protected virtual void UpdateMenuStateOnExperimentLoaded()
        {
        }
    }
}
