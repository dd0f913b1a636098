/*
 * Runs the pedestal camera image check screen. After a measurement or a history load, it reads the
 * outcome from the current app processor, caches its results info, fills a five-row results table
 * and sets the header pass or fail message and image. A failed check can offer an image
 * calibration button, which stays visible only for an edge-count failure. The serial number shown
 * follows the measurement's bench serial when one is given; otherwise it falls back to the
 * configured serial, including whenever a serial-number-changed event reports a change.
 * CleanUpBeforeNextMeasure and ResetWhenExit clear the cached results and the button state.
 */
namespace Pegasus.Client.Modules.Diagnostics
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    using Core.Messaging;
    using Core.ViewObjects;
    using Core.Infrastructure;

    using Pegasus.Client.Core.Resources.Localization;

    using Prism.Commands;
    using Prism.Events;

    using AppBase;
    using Common.Contracts.Instrument.TransferObjects;
    using Common.Contracts.MeasureEngine;
    using Prism.Regions;
    using Prism.Services.Dialogs;

    /// <summary>
    /// This class will communicate with the measure engine to perform the camera image check
    /// of the spectrometer pedestal
    /// </summary>
    public class PedestalImageCheckViewModel : ViewModelBase<SpectralDataInfo>
    {
        #region private fields

        private bool _showImageCalibrationButton;
        private bool _isImageCalibrationEnabled;

        private DelegateCommand _optimizeImageCommand;

        private string _serialNumber;

        /// <summary>
        /// Holds the results from the last measure or history processor. PopulateResultEntities and
        /// DisplayResult read it, and it is null after cleanup.
        /// </summary>
        private PedestalImageCheckResultsInfo _resultsInfo;

        private ObservableCollection<ResultsEntry> _resultsEntries;
        #endregion

        #region properties

        public PedestalImageCheckViewModel(IMeasureEngineClient measureEngineClient, IRegionManager regionManager,
            IEventAggregator eventAggregator, IDialogService dialogService, IDataEngineClient dataEngineClient) :
            base(measureEngineClient, regionManager, eventAggregator, dialogService, dataEngineClient)
        {
			ApplicationMajorType = nameof(Constants.ApplicationMajor.Diagnostics);
            ApplicationType = nameof(Constants.App.DiagnosticsCamera);

            ResultsEntries = new ObservableCollection<ResultsEntry>();

            // Keeps SerialNumber in step with the configuration when another part of the app
            // announces a serial-number change.
            eventAggregator.GetEvent<PubSubEvent<ISerialNumberChanged>>().Subscribe(OnHandleSerialNumberChanged);
        }
        public DelegateCommand OptimizeImageCommand
        {
            get => _optimizeImageCommand;
            set => SetProperty(ref _optimizeImageCommand, value);
        }
       

        public bool ShowImageCalibrationButton
        {
            get => _showImageCalibrationButton;
            set => SetProperty(ref _showImageCalibrationButton, value);
        }
        public bool IsImageCalibrationEnabled
        {
            get => _isImageCalibrationEnabled;
            set => SetProperty(ref _isImageCalibrationEnabled, value);
        }
        public string SerialNumber
        {
            get
            {
                // A null or empty value falls back to the configured serial on read, and that
                // value is cached in the field.
                if (string.IsNullOrEmpty(_serialNumber))
                {
                    _serialNumber = ConfigurationData.SerialNumber;
                }

                return _serialNumber;
            }
            set => SetProperty(ref _serialNumber, value);
        }

        public ObservableCollection<ResultsEntry> ResultsEntries
        {
            get => _resultsEntries;
            set => SetProperty(ref _resultsEntries, value);
        }
        #endregion

        #region open members

        public override void CleanUpBeforeNextMeasure()
        {
            // Base cleanup runs first, then this screen's button, header and cached result state
            // is cleared.
            base.CleanUpBeforeNextMeasure();
            ShowImageCalibrationButton = false;
            HeaderViewModel.ShowPassMessage = false;
            HeaderViewModel.ShowFailMessage = false;
            _resultsInfo = null;
            SpectralDataList.Clear();
            SerialNumber = ConfigurationData.SerialNumber;
            // Lets the header's End command check again whether it can run, now that the results
            // are cleared.
            HeaderViewModel?.EndCommand.RaiseCanExecuteChanged();
        }

        protected override void UpdateUiViewAfterMeasure(MeasurementTO measurementTo, bool isAfterBlank)
        {
            base.UpdateUiViewAfterMeasure(measurementTo, isAfterBlank);
            // Only a camera measure processor carries the image-check outcome. With any other
            // processor, the base update is all that happens.
            if(!(AppProcessor is DiagnosticsCameraMeasureProcessor processor))
            {
                return;
            }
            // The button is offered on any failure at first; DisplayResult then narrows this to
            // edge-count failures.
            ShowImageCalibrationButton = !processor.ImageCheckSuccess;
            IsImageCalibrationEnabled = !processor.ImageCheckSuccess;

            _resultsInfo = processor.ResultsInfo;

            if (measurementTo != null)
            {
                SerialNumber = measurementTo.BenchSerialNumber;
            }

            // A successful recalibration refreshes only the results table and leaves the header
            // message and image untouched. Every other outcome goes through DisplayResult.
            if (processor.IsRecalibration && processor.ImageCheckSuccess)
            {
                Extensions.RunOnUI(PopulateResultEntities);
            }
            else
            {
                DisplayResult(processor.ImageCheckSuccess, processor.ImageCheckResultCategory);
            }
        }

        private void OnHandleSerialNumberChanged(ISerialNumberChanged message)
        {
            if (!message.IsChanged)
            {
                return;
            }
            SerialNumber = ConfigurationData.SerialNumber;
        }

        private void DisplayResult(bool imageCheckSuccess,
            ImageCheckResultEnum imageCheckResultCategory)
        {
            // The table is refilled on the UI thread from _resultsInfo, which callers set before
            // calling this method.
            Extensions.RunOnUI(PopulateResultEntities);


            string message = string.Empty;
            // Any other category, including success, leaves the message empty; the message is only
            // shown on failure.
            switch (imageCheckResultCategory)
            {
                case ImageCheckResultEnum.ImageCheckEmptyColumnDetectionFail:
                    message = Strings.CameraEmptyColumnDetectionFailed;
                    break;
                case ImageCheckResultEnum.ImageCheckNumberEdgesFail:
                    message = Strings.CameraNumberEdgesFailed;
                    break;
                case ImageCheckResultEnum.ImageCheckBackgroundUnderExposed:
                    message = Strings.CameraBackgroundUnderExposed;
                    break;
                case ImageCheckResultEnum.ImageCheckBackgroundOverExposed:
                    message = Strings.CameraBackgroundOverExposed;
                    break;
                case ImageCheckResultEnum.ImageCheckBackgroundQualityFail:
                    message = Strings.CameraBackgroundQualityFailed;
                    break;
                case ImageCheckResultEnum.ImageCheckSharpnessFail:
                    message = Strings.CameraSharpnessFailed;
                    break;
            }
            if(imageCheckSuccess)
            {
                HeaderViewModel.ShowPassMessage = true;
                HeaderViewModel.PassFailMessage = Strings.CameraImageCheckPassed;
            }
            else
            {
                HeaderViewModel.ShowFailMessage = true;
                HeaderViewModel.PassFailMessage = message;
                // This replaces the caller's choice for the calibration button. For example, a
                // sharpness failure hides it, while ImageCheckNumberEdgesFail keeps it shown and
                // enabled.
                ShowImageCalibrationButton = (imageCheckResultCategory == ImageCheckResultEnum.ImageCheckNumberEdgesFail);
                IsImageCalibrationEnabled = ShowImageCalibrationButton;
                // The call is null-conditional, so nothing is raised while no command is assigned.
                OptimizeImageCommand?.RaiseCanExecuteChanged();
            }

            HeaderViewModel.PedestalImage = _resultsInfo.ImageSource;
        }

        /// <summary>
        /// The table is always cleared first, so a null result leaves an empty table rather than
        /// stale rows.
        /// </summary>
        private void PopulateResultEntities()
        {
            ResultsEntries.Clear();
            if (_resultsInfo == null)
            {
                return;
            }

            ResultsEntries.Add(new ResultsEntry
            {
                DataPoint = Strings.EmptyColumnDetection,
                Value = _resultsInfo.BrokenColumn,
                AcceptanceLimits = Strings.CameraPass
            });
            // Sharpness and background standard deviation are shown to two decimals, so 3.14159
            // becomes 3.14. Exposure and edge count use default formatting.
            ResultsEntries.Add(new ResultsEntry
            {
                DataPoint = Strings.Sharpness,
                Value = $"{_resultsInfo.Sharpness:0.00}",
                AcceptanceLimits = _resultsInfo.SharpnessLimits
            });

            ResultsEntries.Add(new ResultsEntry
            {
                DataPoint = Strings.BackgroundExposure,
                Value = $"{_resultsInfo.GrayscaleBackgroundAverage}",
                AcceptanceLimits = _resultsInfo.ExposureLimits
            });

            ResultsEntries.Add(new ResultsEntry
            {
                DataPoint = Strings.BackgroundQuality,
                Value = $"{_resultsInfo.GrayscaleBackgroundStdDev:0.00}",
                AcceptanceLimits = _resultsInfo.QualityLimits
            });

            ResultsEntries.Add(new ResultsEntry
            {
                DataPoint = Strings.EdgeDetection,
                Value = $"{_resultsInfo.NumberOfDetectedHorizontalEdges}",
                AcceptanceLimits = _resultsInfo.EdgeLimits
            });
        }

        public override void UpdateExperimentWithHistoryData(List<MeasurementTO> measurementTos)
        {
            // History needs a camera history processor; with any other processor nothing is
            // updated.
            if(!(AppProcessor is DiagnosticsCameraHistoryProcessor processor))
            {
                return;
            }
            // The first record's bench serial is shown; with an empty list the current serial
            // stays.
            if(measurementTos.Count > 0)
            {
                SerialNumber = measurementTos[0].BenchSerialNumber;
            }

            ShowImageCalibrationButton = !processor.ImageCheckSuccess;
            IsImageCalibrationEnabled = !processor.ImageCheckSuccess;

            _resultsInfo = processor.ResultsInfo;

            DisplayResult(processor.ImageCheckSuccess, processor.ImageCheckResultCategory);

            // After DisplayResult has set the header, the history view hides the calibration
            // button and clears the pedestal image that DisplayResult just set.
            ShowImageCalibrationButton = false;
            HeaderViewModel.PedestalImage = null;
        }
        
        /// <summary>
        /// Clears the button state, cached results and table without touching the header or
        /// SpectralDataList, unlike CleanUpBeforeNextMeasure.
        /// </summary>
        protected override void ResetWhenExit()
        {
            ShowImageCalibrationButton = false;
            IsImageCalibrationEnabled = false;

            _resultsInfo = null;
            SerialNumber = ConfigurationData.SerialNumber;
            ResultsEntries.Clear();
        }

        public override void ConfirmNavigationRequest(NavigationContext navigationContext,
            Action<bool> continuationCallback)
        {
            continuationCallback(true);
        }
        #endregion

        /// <summary>
        /// One results-table row: the measured item's name, its formatted value and its acceptance
        /// limits text.
        /// </summary>
        public class ResultsEntry
        {
            public string DataPoint { get; set; }
            public string Value { get; set; }
            public string AcceptanceLimits { get; set; }
        }
    }
}
