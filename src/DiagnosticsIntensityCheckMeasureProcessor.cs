/*
 * Starts an intensity check at the header's location under a new experiment id and turns the
 * returned progress results into UV, visible and bias spectra plus a results summary.
 * SetupViewModel stores the view model cast as IntensityCheckViewModel. ProcessAnalysisResult and
 * UpdateHeaderStateAfterMeasure both work through that stored reference, so SetupViewModel must
 * run first. Unlike the history counterpart, ProcessAnalysisResult does not call its base
 * implementation and keeps null spectra in the list.
 */
using System.Collections.Generic;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using Pegasus.Client.Core.Domain.DataExtraction;
using Pegasus.Client.Core.Messaging;
using Pegasus.Client.Core.ViewObjects;
using Pegasus.Client.Modules.AppBase;
using Pegasus.Common.Contracts.Instrument.TransferObjects;

namespace Pegasus.Client.Modules.Diagnostics
{
    internal class DiagnosticsIntensityCheckMeasureProcessor :
        AppMeasureProcessorBase<IntensityCheckSpectralData, IntensityCheckViewModel>
    {
        /// <summary>
        /// Replaced on each analysis and returned unchanged by GetSpectralDataList.
        /// </summary>
        private List<IntensityCheckSpectralData> _spectralDataList;

        /// <summary>
        /// Null when the view model is of another type, and a later SetupViewModel call then tries
        /// the cast again.
        /// </summary>
        public IntensityCheckViewModel IntensityCheckViewModel { get; private set; }

        public DiagnosticsIntensityCheckMeasureProcessor()
            : this(CommonServiceLocator.ServiceLocator.Current.GetInstance<IMeasureEngineClient>(),
                  CommonServiceLocator.ServiceLocator.Current.GetInstance<IRegionManager>(),
                  CommonServiceLocator.ServiceLocator.Current.GetInstance<IEventAggregator>(),
                  CommonServiceLocator.ServiceLocator.Current.GetInstance<IDialogService>(),
                  CommonServiceLocator.ServiceLocator.Current.GetInstance<IDataEngineClient>(),
                  CommonServiceLocator.ServiceLocator.Current.GetInstance<ISignatureEngineClient>())
        {
        }

        public DiagnosticsIntensityCheckMeasureProcessor(IMeasureEngineClient measureEngineClient,
                                        IRegionManager regionManager,
                                        IEventAggregator eventAggregator,
                                        IDialogService dialogService,
                                        IDataEngineClient dataEngineClient,
                                        ISignatureEngineClient signatureEngineClient)
            : base(measureEngineClient,
                regionManager,
                eventAggregator,
                dialogService,
                dataEngineClient,
                signatureEngineClient)
        {
        }

        public override void SetupViewModel<T1>(ViewModelBase<T1> viewModel)
        {
            base.SetupViewModel(viewModel);
            // Once set, later setups keep the first view model.
            if (IntensityCheckViewModel != null)
            {
                return;
            }
            IntensityCheckViewModel = ViewModel as IntensityCheckViewModel;
        }

        protected override void ProcessAnalysisResult()
        {
            // Cuvette mode only when the location is exactly "Cuvette"; CurrentMeasurementTo comes
            // from the base class.
            var extractor = new IntensityCheckResultsExtractor(HeaderViewModel.Location == "Cuvette", ProgressResults)
            {
                CurrentMeasurement = CurrentMeasurementTo
            };

            // Always three entries in UV, visible, bias order, including any null the extractor
            // returns.
            _spectralDataList = new List<IntensityCheckSpectralData>()
            {
                extractor.ProcessUV(),
                extractor.ProcessVisible(),
                extractor.ProcessBias()
            };
            // The summary is written to the view model straight away, before the base class asks
            // for the spectral list.
            IntensityCheckViewModel.Results = extractor.GetResultsInfo();
        }

        protected override List<IntensityCheckSpectralData> GetSpectralDataList(MeasurementTO measurementTo)
        {
            return _spectralDataList;
        }

        protected override void UpdateHeaderStateAfterMeasure(bool isAfterBlank)
        {
            base.UpdateHeaderStateAfterMeasure(isAfterBlank);
            // Runs after the base header update so that the view can apply its own header state.
            IntensityCheckViewModel.UpdateHeaderAfterMeasure();
        }

        public override bool SendSampleMeasureCommand()
        {
            // Sends the header location as it stands when the measurement starts.
            MeasureEngineClient.StartIntensityCheckMeasurement(
                ExperimentId, HeaderViewModel.Location);
            return true;
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            NotExecuteBlank();
            HeaderViewModel.SetHeaderStateForApp(ViewModel.ApplicationType);
            // Each navigation starts a new experiment id, which SendSampleMeasureCommand passes to
            // the engine.
            ExperimentId = System.Guid.NewGuid();
            HeaderViewModel.ExperimentName = Core.Resources.Localization.
                Strings.IntensityCheckTitle;
        }
    }
}
