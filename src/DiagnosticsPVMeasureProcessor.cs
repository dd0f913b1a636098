/*
 * Runs a performance verification series. Blank and sample commands send the view model's
 * Target260 and Target302 values to the engine, and both are refused once the reported measurement
 * count reaches 10. Each result goes through a PerformanceResultsExtractor, which gives a
 * spectrum, a results summary and the cumulative analysis; GetAnalysisResults also updates
 * _numMeasurements through ref. Blank results add no spectrum. Each sample spectrum is paired with
 * its results in the view's list after the measurement. After a blank, the sample name base
 * changes to the verification sample name.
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
using Pegasus.Common.Contracts.MeasureEngine;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Client.Core.Resources.Localization;

namespace Pegasus.Client.Modules.Diagnostics
{
    internal class DiagnosticsPVMeasureProcessor :
        AppMeasureProcessorBase<PerformanceSpectralData, PerformanceVerificationRunViewModel>
    {
        /// <summary>
        /// Overwritten by each analysis and handed out by GetSpectralDataList for non-blank
        /// measurements only.
        /// </summary>
        private PerformanceSpectralData _performanceSpectralData;

        /// <summary>
        /// The count reported by the extractor, not counted here, and it caps both send commands at
        /// 10.
        /// </summary>
        private int _numMeasurements;

        public DiagnosticsPVMeasureProcessor()
            : this(CommonServiceLocator.ServiceLocator.Current.GetInstance<IMeasureEngineClient>(),
                   CommonServiceLocator.ServiceLocator.Current.GetInstance<IRegionManager>(),
                   CommonServiceLocator.ServiceLocator.Current.GetInstance<IEventAggregator>(),
                   CommonServiceLocator.ServiceLocator.Current.GetInstance<IDialogService>(),
                   CommonServiceLocator.ServiceLocator.Current.GetInstance<IDataEngineClient>(),
                   CommonServiceLocator.ServiceLocator.Current.GetInstance<ISignatureEngineClient>())
        {
        }

        public DiagnosticsPVMeasureProcessor(IMeasureEngineClient measureEngineClient,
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
        protected override void HandleInstrumentArmStatusChangedEvent(IInstrumentArmStatusChangedEvent instrumentArmStatusChangedEvent)
        {
            // Arm status events reach the base handler only while no results exist or fewer than
            // 10 measurements are complete; from 10 on they are dropped.
            if (ConcreteViewModel.ResultsInfo == null ||
                ConcreteViewModel.ResultsInfo.NumMeasurementsComplete < 10)
                base.HandleInstrumentArmStatusChangedEvent(instrumentArmStatusChangedEvent);
        }
        public override bool SendBlankMeasureCommand()
        {
            // Returning false sends nothing. After the tenth measurement the count is 10, so this
            // command and the sample command both refuse.
            if (_numMeasurements >= 10)
            {
                return false;
            }
            MeasureEngineClient.StartPVBlankMeasurement(
                ConcreteViewModel.TargetValues.Target260,
                ConcreteViewModel.TargetValues.Target302);
            return true;
        }

        public override bool SendSampleMeasureCommand()
        {
            if (_numMeasurements >= 10)
            {
                return false;
            }
            MeasureEngineClient.StartPVSampleMeasurement(HeaderViewModel.NextSampleName,
                ConcreteViewModel.TargetValues.Target260,
                ConcreteViewModel.TargetValues.Target302);
            return true;
        }

        protected override void ProcessAnalysisResult()
        {
            var extractor = new PerformanceResultsExtractor(ProgressResults);
            // ProgressInputs carries the run's inputs, matching the WorkflowArgs used on reload.
            _performanceSpectralData = extractor.GetSpectraData(ProgressInputs);
            ConcreteViewModel.ResultsInfo = extractor.GetResultsInfo();
            // _numMeasurements is passed by ref, so the extractor overwrites the cap counter on
            // every result, blanks included.
            ConcreteViewModel.AnalysisResults = extractor.GetAnalysisResults(ref _numMeasurements);
        }

        protected override void UpdateDataAfterMeasure()
        {
            base.UpdateDataAfterMeasure();
            ConcreteViewModel.NumMeasurements = _numMeasurements;
            // Only sample spectra are paired with their results, and Dictionary.Add accepts each
            // spectrum instance only once.
            if (CurrentSpectralData != null && CurrentSpectralData.IsSample)
            {
                ConcreteViewModel.PvSpectraResultsList.Add(CurrentSpectralData, ConcreteViewModel.ResultsInfo);
            }
        }

        protected override void UpdateHeaderStateAfterMeasure(bool isAfterBlank)
        {
            base.UpdateHeaderStateAfterMeasure(isAfterBlank);
            if (isAfterBlank)
            {
                // After a blank, following samples are named with the verification sample name
                // base.
                HeaderViewModel.NameBase = Strings.PVSampleName;
            }
        }

        protected override List<PerformanceSpectralData> GetSpectralDataList(MeasurementTO measurementTo)
        {
            // A blank yields an empty list, so blanks never add a spectrum to the plot.
            if (measurementTo.MeasurementType == "Blank")
            {
                return new List<PerformanceSpectralData>();
            }
            return new List<PerformanceSpectralData> { _performanceSpectralData };
        }

        public override void CleanUp()
        {
            base.CleanUp();
            // Resetting the counter lets a new series send commands again.
            _numMeasurements = 0;
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            HeaderViewModel.ExperimentName = Strings.PerformanceVerificationTitle;
        }
    }
}
