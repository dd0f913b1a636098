/*
 * Drives the screen for a diagnostics performance verification run. After each non-blank
 * measurement it redraws a deviation scatter plot from AnalysisResults, with one series per
 * path-length key, and a spectrogram of the processor's current five-vector spectral data. Once
 * PvSpectraResultsList holds ten or more entries, it hides the measure controls and shows the
 * pass/fail message from ResultsInfo. Loading history redraws the same scatter plot and restores
 * the message from the last entry. Changing the selection redraws the spectrogram and looks up
 * that spectrum's results, and leaving the screen clears both plots and the per-run state.
 */
namespace Pegasus.Client.Modules.Diagnostics
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Pegasus.Client.Core.CommonUI.PlotHelper;
    using Pegasus.Client.Core.Infrastructure;
    using Pegasus.Client.Core.Resources.Localization;
    using Pegasus.Client.Core.ViewObjects;
    using Prism.Regions;
    using OxyPlot;
    using OxyPlot.Axes;
    using Pegasus.Common.Contracts.Instrument.TransferObjects;
    using Pegasus.Client.Core.CommonUI.Dialogs;
    using Pegasus.Client.Core.CommonUI.PlotView;
    using Microsoft.Extensions.Logging;
    using AppBase;
    using Core.Messaging;
    using Prism.Events;
    using Prism.Services.Dialogs;
    
    /// <summary>
    /// The view model is typed on PerformanceSpectralData, which is also the key type of the
    /// per-spectrum results dictionary.
    /// </summary>
    public class PerformanceVerificationRunViewModel : ViewModelBase<PerformanceSpectralData>
    {
        /// <summary>
        /// This value is passed as the point count for every scatter series and compared against
        /// ten before the clean-and-sample dialog. ResetWhenExit sets it back to zero.
        /// </summary>
        public int NumMeasurements { get; set; }

        public PerformanceTargets TargetValues { get; private set; }

        /// <summary>
        /// Each key is a path length and its array holds the deviations for that length. Each entry
        /// becomes one scatter series, and a null value skips redrawing the curve.
        /// </summary>
        public Dictionary<int, float[]> AnalysisResults { get; set; }

        private PerformanceResultsInfo _pvResultsInfo;
        
        /// <summary>
        /// Its entry count decides when the run is treated as finished (ten or more). Selection
        /// changes read from it by key, so the selected spectrum must be present.
        /// </summary>
        public Dictionary<PerformanceSpectralData, PerformanceResultsInfo> PvSpectraResultsList { get; }
        
        public SpectralView SpectrogramPlotModel { get; set; }

        public PlotModel PerformanceCurveModel { get; set; }

        /// <summary>
        /// Each read builds a new five-item list, so callers never share or mutate one instance.
        /// </summary>
        public IList<string> DynamicColumnNames => new List<string> {
            "1 mm",
            "0.2 mm",
            "0.1 mm",
            "0.05 mm",
            "0.03 mm"
        };

        public PerformanceVerificationRunViewModel(IMeasureEngineClient measureEngineClient, IRegionManager regionManager,
            IEventAggregator eventAggregator, IDialogService dialogService, IDataEngineClient dataEngineClient) :
            base(measureEngineClient, regionManager, eventAggregator, dialogService, dataEngineClient)
        {
            ApplicationMajorType = nameof(Constants.ApplicationMajor.Diagnostics);
            ApplicationType = nameof(Constants.App.DiagnosticsPV);
            PvSpectraResultsList = new Dictionary<PerformanceSpectralData, PerformanceResultsInfo>();
            SpectrogramPlotModel = new SpectralView();
            // Axes[0] is the deviation, Axes[1] the measurement number.
            PerformanceCurveModel = new PlotModel();
            PerformanceCurveModel.Axes.Add(new LinearAxis { Position = AxisPosition.Left });
            // With the maximum set to 10.5 when the curve is drawn, measurement numbers 1 through
            // 10 sit inside the axis with half a unit of margin on each side.
            PerformanceCurveModel.Axes.Add(new LinearAxis { Position = AxisPosition.Bottom, Minimum = 0.5 });
        }

        public PerformanceResultsInfo ResultsInfo
        {
            get => _pvResultsInfo;
            set
            {
                // SetProperty stores the new value and raises a change notification so bound views
                // update.
                SetProperty(ref _pvResultsInfo, value);
            }
        }

        protected override void UpdateUiViewAfterMeasure(MeasurementTO measurementTo, bool isAfterBlank)
        {
            // Blank measurements do not change the plots or the run results.
            if (isAfterBlank) return;

            // The processor must be the performance-verification type to expose
            // CurrentSpectralData. Otherwise the error is logged and all plot updates are skipped.
            if (!(AppProcessor is DiagnosticsPVMeasureProcessor measureProcessor))
            {
                Logger.LogError("Can not convert processor to DiagnosticsPVMeasureProcessor");
                return;
            }

            if (AnalysisResults != null)
            {
                // Plot changes are marshalled to the UI thread. Passing true to InvalidatePlot
                // makes the model reload its series data, not just repaint.
                Extensions.RunOnUI(() =>
                {
                    DisplayDeviationScatterSeries(AnalysisResults);
                    PerformanceCurveModel.InvalidatePlot(true);
                    ChartObjectFactory.AxisChangedDelegate(PerformanceCurveModel);
                });
            }

            ShowSpectrogram(measureProcessor.CurrentSpectralData);

            // Popup window after the run to user to review results
            if (PvSpectraResultsList.Count >= 10)
            {
                HideMeasureButtonsAndSampleNames();

                GlobalSettings.ShowCleanAndSampleNotification = false;
                // ResultsInfo must be set by this point, because its status is read directly.
                PopupMessage(ResultsInfo.PassFailStatus);
            }
        }

        protected override void DisplayPopupAfterMeasure(MeasurementTO measurementTo, bool isAfterBlank)
        {
            // From the tenth measurement on, the global flag is cleared, but the dialog below is
            // still requested on every call.
            if (NumMeasurements >= 10)
            {
                GlobalSettings.ShowCleanAndSampleNotification = false;
            }

            DialogService.ShowCleanAndSampleDialogAsync(HeaderViewModel.NextSampleName);
        }

        private void ShowSpectrogram(PerformanceSpectralData spectralData)
        {
            // The null-conditional makes a null spectrum compare null to 5, which is false. A null
            // spectrum, or any count other than five, leaves the current spectrogram untouched.
            if (spectralData?.SpectrumVectors.Count == 5)
            {
                // Clear model series to render an empty plot before adding a new series
                SpectrogramPlotModel.ViewModel.Series.Clear();
                SpectrogramPlotModel.ViewModel.Annotations.Clear();
                SpectrogramPlotModel.CrossHairsEnabled = true;

                for (var k = 0; k < spectralData.SpectrumVectors.Count; k++)
                {
                    var dv = spectralData.SpectrumVectors[k];
                    // The loop index picks the colour, so vector k is always drawn in the k-th
                    // entry of SeriesOxyColors.
                    var lineSeries = PlotModelHelper.GetLineSeriesFromDataVector(ChartConstants.SeriesOxyColors[k], dv, SpectrogramPlotModel.ViewModel.Axes[0],
                        SpectrogramPlotModel.ViewModel.Axes[1]);
                    if (!SpectrogramPlotModel.ViewModel.Series.Contains(lineSeries))
                    {
                        SpectrogramPlotModel.AddSeries(lineSeries, ChartConstants.SeriesOxyColors[k]);
                    }
                }

                SpectrogramPlotModel.ViewModel.Annotations.Clear();
                SpectrogramPlotModel.ViewModel.InvalidatePlot(true);
            }
        }

        private void PopupMessage(string pvState)
        {
            // Matching is exact and case-sensitive. Null or any unlisted status leaves the header
            // message flags as they were, and wide and gross failures share one message.
            switch (pvState)
            {
                case "pass":
                    HeaderViewModel.ShowPassMessage = true;
                    HeaderViewModel.PassFailMessage = Strings.PerformancePassMessage;
                    break;
                case "narrowfailure":
                    HeaderViewModel.ShowFailMessage = true;
                    HeaderViewModel.PassFailMessage = Strings.PerformanceNarrowFailureMessage;
                    break;
                case "widefailure":
                case "grossfailure":
                    HeaderViewModel.ShowFailMessage = true;
                    HeaderViewModel.PassFailMessage = Strings.PerformanceFailMessage;
                    break;
            }
        }

        #region DISPLAY DEVIATION CURVE

        private void DisplayDeviationScatterSeries(Dictionary<int, float[]> analysisResults)
        {
            // Existing series are removed first, so each redraw replaces the previous points
            // instead of stacking new series on top.
            PerformanceCurveModel.Series.Clear();

            PerformanceCurveModel.Axes[0].Title = Strings.AbsorbanceDeviation;
            PerformanceCurveModel.Axes[1].Title = Strings.MeasurementNo;
            PerformanceCurveModel.Axes[1].Maximum = 10.5;
            // For example, keys 1, 2 and 3 produce three series, each built with the current
            // NumMeasurements as its count.
            foreach (var pathlength in analysisResults)
            {
                // Generate series of deviation scatter points per path-length into the plot model
                AddDeviationScatterSeries(pathlength.Key, pathlength.Value, NumMeasurements);
            }
        }

        private void AddDeviationScatterSeries(int pathLength, float[] deviations, int count)
        {
            // The helper builds the series from the path length, its deviation array and the point
            // count.
            var series = PlotModelHelper.GetDeviationScatterSeries(pathLength, deviations, count);
            if (!PerformanceCurveModel.Series.Contains(series))
            {
                PerformanceCurveModel.Series.Add(series);
            }
        }

        #endregion

        private void HideMeasureButtonsAndSampleNames()
        {
            HeaderViewModel.IsBlankVisible = false;
            HeaderViewModel.IsAutoBlankVisible = false;
            HeaderViewModel.MeasureVisibility = false;
            HeaderViewModel.IsAutoMeasureVisible = false;
            // Clearing the index and names leaves the header with no next sample once the run is
            // complete.
            HeaderViewModel.SampleIndex = null;
            // Clear only sample name as blank name is not relevant
            HeaderViewModel.NameBase = string.Empty;
            HeaderViewModel.MeasurementInfo = string.Empty;
        }

        public override void UpdateExperimentWithHistoryData(List<MeasurementTO> measurementTos)
        {
            if (AnalysisResults != null)
            {
                Extensions.RunOnUI(() =>
                {
                    DisplayDeviationScatterSeries(AnalysisResults);
                    PerformanceCurveModel.InvalidatePlot(true);
                    ChartObjectFactory.AxisChangedDelegate(PerformanceCurveModel);
                });
            }

            // Reset the View Popup message when load history from file
            if (PvSpectraResultsList.Values.Last() != null)
            {
                PopupMessage(PvSpectraResultsList.Values.Last().PassFailStatus);
            }
        }

        protected override void ResetWhenExit()
        {
            // AnalysisResults and TargetValues are not cleared here, only the count, the selected
            // results, both plots and the results dictionary.
            NumMeasurements = 0;
            ResultsInfo = null;
            SpectrogramPlotModel.CrossHairsEnabled = false;
            SpectrogramPlotModel.ViewModel.Annotations.Clear();
            SpectrogramPlotModel.ViewModel.Series.Clear();
            // Resetting the axes drops any zoom or pan, so the next run starts from the default
            // view.
            SpectrogramPlotModel.ViewModel.ResetAllAxes();
            SpectrogramPlotModel.ViewModel.InvalidatePlot(true);
            PerformanceCurveModel.Annotations.Clear();
            PerformanceCurveModel.Series.Clear();
            PerformanceCurveModel.ResetAllAxes();
            PerformanceCurveModel.InvalidatePlot(true);
            PvSpectraResultsList.Clear();
        }

        public override void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            // Every navigation request is approved straight away without asking the user.
            continuationCallback(true);
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            // The as-cast yields null when the parameter is missing or of another type, so
            // TargetValues can be null after navigation.
            TargetValues = navigationContext.Parameters[Constants.TargetAbsValues] as PerformanceTargets;
        }
        
        protected override void UpdatePlotViewsOnSelectionChanged()
        {
            ShowSpectrogram(SelectedSpectralData);
            // The dictionary indexer throws if the selected spectrum has no stored results.
            ResultsInfo = PvSpectraResultsList[SelectedSpectralData];
        }
    }
}
