/*
 * Runs a camera image check or an image recalibration and turns the returned progress results into
 * a pass flag, a results summary and one failure category for the view. The view's optimize
 * command starts a recalibration, which raises IsRecalibration and _isSendingRecalibration,
 * disables measuring and calls the engine. When measurement data arrives, the sending flag is
 * cleared, and a recalibration that passed starts a new sample measurement through the view model.
 * ProcessAnalysisResult builds _imageCheckResults, and UpdateDataAfterMeasure reads it. CleanUp
 * restores the flag defaults.
 */
using System.Collections.Generic;
using System.Linq;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using Pegasus.Client.Core.Domain.DataExtraction;
using Pegasus.Client.Core.Messaging;
using Pegasus.Client.Core.ViewObjects;
using Pegasus.Client.Modules.AppBase;

namespace Pegasus.Client.Modules.Diagnostics
{
    public class DiagnosticsCameraMeasureProcessor :
        AppMeasureProcessorBase<SpectralDataInfo, PedestalImageCheckViewModel>
    {
        /// <summary>
        /// True from a recalibration request until the next measurement data arrives, and while it
        /// is true both the measure and the recalibrate commands report that they cannot run.
        /// </summary>
        private bool _isSendingRecalibration = false;
        private ImageCheckResults _imageCheckResults;

        /// <summary>
        /// Chooses the recalibration extractor key, and makes a passing recalibration start a
        /// follow-up sample measurement.
        /// </summary>
        public bool IsRecalibration { get; private set; } = false;

        public ImageCheckResultEnum ImageCheckResultCategory { get; private set; }

        public PedestalImageCheckResultsInfo ResultsInfo { get; private set; }

        public DiagnosticsCameraMeasureProcessor()
            : this(CommonServiceLocator.ServiceLocator.Current.GetInstance<IMeasureEngineClient>(),
                   CommonServiceLocator.ServiceLocator.Current.GetInstance<IRegionManager>(),
                   CommonServiceLocator.ServiceLocator.Current.GetInstance<IEventAggregator>(),
                   CommonServiceLocator.ServiceLocator.Current.GetInstance<IDialogService>(),
                   CommonServiceLocator.ServiceLocator.Current.GetInstance<IDataEngineClient>(),
                   CommonServiceLocator.ServiceLocator.Current.GetInstance<ISignatureEngineClient>())
        {
        }

        public override void SetupViewModel<T1>(ViewModelBase<T1> viewModel)
        {
            base.SetupViewModel(viewModel);
            // The guard stops a second SetupViewModel call from replacing the command, so bindings
            // keep the same instance.
            if (ConcreteViewModel.OptimizeImageCommand != null)
            {
                return;
            }
            ConcreteViewModel.OptimizeImageCommand =
                new DelegateCommand(RecalibrateImage, CanRecalibrateImage);
        }

        /// <summary>
        /// Starts true, which keeps the optimize command disabled until a check fails.
        /// </summary>
        public bool ImageCheckSuccess { get; private set; } = true;

        public DiagnosticsCameraMeasureProcessor(IMeasureEngineClient measureEngineClient,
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

        public override bool CanMeasureSampleExecute()
        {
            return base.CanMeasureSampleExecute() && !_isSendingRecalibration;
        }

        public override bool SendSampleMeasureCommand()
        {
            // ExperimentId is a new Guid created in OnNavigatedTo.
            MeasureEngineClient.StartImageCheckMeasurement(ExperimentId);
            return true;
        }

        protected override void UpdateExperimentWithMeasurementData(bool isAfterBlank, Common.Contracts.Instrument.TransferObjects.MeasurementTO measurementTo)
        {
            // Cleared before the base call, so measuring is allowed again once any result comes
            // back.
            _isSendingRecalibration = false;
            base.UpdateExperimentWithMeasurementData(isAfterBlank, measurementTo);

            // The check uses ImageCheckSuccess as it stands after the base call, and the reset
            // afterwards makes later results count as a normal check.
            if (IsRecalibration && ImageCheckSuccess)
                ViewModel.MeasureSample();

            IsRecalibration = false;
        }

        protected override void ProcessAnalysisResult()
        {
            base.ProcessAnalysisResult();
            // ProgressResults is supplied by the base class for the current measurement.
            _imageCheckResults = new ImageCheckResults(ProgressResults);
        }

        protected override void UpdateDataAfterMeasure()
        {
            base.UpdateDataAfterMeasure();
            ImageCheckSuccess = _imageCheckResults.CompletionCodePass;
            // The extractor key follows the mode, so recalibration results are read under their
            // own name.
            var extractor = new ImageCheckResultsExtractor(IsRecalibration ? "PcModeDiagnosticsImageRecalibration" : "PcModeDiagnosticsImageCheck",
                ProgressResults);
            ResultsInfo = extractor.Process();
            // A passing recalibration keeps the category from the check that came before it.
            if (IsRecalibration && ImageCheckSuccess)
                return;

            // The camera's own failure with the lowest value gives the message; the instrument
            // failures below override it.
            if (_imageCheckResults.CheckResultsEnumList.Count > 0)
                ImageCheckResultCategory = _imageCheckResults.CheckResultsEnumList.Min();
            // BeamsOff replaces the minimum, and any match in the chain below then replaces it
            // again. For example, a list with BeamsOff and SpanOOR ends as SpanOOR. An empty list
            // leaves the category unchanged.
            if (_imageCheckResults.CheckResultsEnumList.Contains(ImageCheckResultEnum.BeamsOff))
                ImageCheckResultCategory = ImageCheckResultEnum.BeamsOff;
            // Else-if order sets priority: LightArchPeak, then AbsPeakOOR, SpanOOR, BkgOOR and
            // PixelCountOOR, and the first match wins.
            if (_imageCheckResults.CheckResultsEnumList.Contains(ImageCheckResultEnum.LightArchPeak))
                ImageCheckResultCategory = ImageCheckResultEnum.LightArchPeak;
            else if (_imageCheckResults.CheckResultsEnumList.Contains(ImageCheckResultEnum.AbsPeakOOR))
                ImageCheckResultCategory = ImageCheckResultEnum.AbsPeakOOR;
            else if (_imageCheckResults.CheckResultsEnumList.Contains(ImageCheckResultEnum.SpanOOR))
                ImageCheckResultCategory = ImageCheckResultEnum.SpanOOR;
            else if (_imageCheckResults.CheckResultsEnumList.Contains(ImageCheckResultEnum.BkgOOR))
                ImageCheckResultCategory = ImageCheckResultEnum.BkgOOR;
            else if (_imageCheckResults.CheckResultsEnumList.Contains(ImageCheckResultEnum.PixelCountOOR))
                ImageCheckResultCategory = ImageCheckResultEnum.PixelCountOOR;
        }

        protected override List<SpectralDataInfo> GetSpectralDataList(Common.Contracts.Instrument.TransferObjects.MeasurementTO measurementTo)
        {
            // The list holds one entry stamped with the current time, whatever the measurement
            // holds.
            return new List<SpectralDataInfo> { new SpectralDataInfo { MeasurementTime = System.DateTime.Now } };
        }

        public override void CleanUp()
        {
            base.CleanUp();
            // Resetting ImageCheckSuccess to true disables the optimize command again for the next
            // check.
            IsRecalibration = false;
            ImageCheckSuccess = true;
            _isSendingRecalibration = false;
        }

        private void RecalibrateImage()
        {
            IsRecalibration = true;
            _isSendingRecalibration = true;
            // Re-queries the measure command so that CanMeasureSampleExecute sees the sending flag
            // and disables it.
            HeaderViewModel.MeasureCommand.RaiseCanExecuteChanged();
            MeasureEngineClient.StartImageRecalibration();
            // Clears the view before the recalibration result arrives.
            ViewModel.CleanUpBeforeNextMeasure();
        }

        private bool CanRecalibrateImage()
        {
            // Allowed only after a failed check and while no recalibration is pending.
            return !_isSendingRecalibration && !ImageCheckSuccess;
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            NotExecuteBlank();
            HeaderViewModel.SetHeaderStateForApp(ViewModel.ApplicationType);
            // Each navigation gets a new experiment id, which SendSampleMeasureCommand sends to
            // the engine.
            ExperimentId = System.Guid.NewGuid();
            HeaderViewModel.ExperimentName = Core.Resources.Localization.
                Strings.PedestalImageCheckTitle;
        }
    }
}
