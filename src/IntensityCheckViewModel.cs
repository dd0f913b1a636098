/*
 * Drives the intensity check screen, which shows three spectra from SpectralDataList in a fixed
 * order: UV at index 0, visible at 1 and bias at 2. Three check boxes choose which spectra the
 * chart shows. Each box setter refuses to clear the last checked box and then recolours the chart
 * through UpdateLineSeries. Measurement and history updates enable the boxes and redraw.
 * CleanUpBeforeNextMeasure resets the screen while _isCleaning suppresses redraws, and
 * UpdateHeaderAfterMeasure turns the three pass/fail statuses into the header message.
 */
namespace Pegasus.Client.Modules.Diagnostics
{
    using System;
    using System.Collections.Generic;

    using OxyPlot;
    using OxyPlot.Series;

    using Core.CommonUI.ViewModel;
    using Core.Messaging;
    using Core.ViewObjects;

    using Prism.Events;
    using Prism.Regions;
    using Pegasus.Client.Modules.AppBase;
    using Prism.Services.Dialogs;
    using Pegasus.Common.Contracts.Instrument.TransferObjects;
    using Pegasus.Client.Core.Resources.Localization;
    using Pegasus.Client.Core.Infrastructure;

    public class IntensityCheckViewModel : ViewModelBase<IntensityCheckSpectralData>
    {
        #region private fields

        private bool _isUvChecked = true;
        private bool _isVisibleChecked = true;
        private bool _isBiasChecked;
        /// <summary>
        /// True only while CleanUpBeforeNextMeasure runs, so the check box setters it calls do not
        /// each redraw against a list that is being cleared.
        /// </summary>
        private bool _isCleaning;

        private PedestalIntensityCheckResultsInfo _results;

        /// <summary>
        /// False until data arrives from a measurement or a history load, and set back to false on
        /// cleanup.
        /// </summary>
        private bool _allCheckboxesEnabled;
        #endregion

        #region properties

        public IntensityCheckViewModel(IMeasureEngineClient measureEngineClient, IRegionManager regionManager,
            IEventAggregator eventAggregator, IDialogService dialogService, IDataEngineClient dataEngineClient) :
            base(measureEngineClient, regionManager, eventAggregator, dialogService, dataEngineClient)
        {
            ApplicationMajorType = nameof(Constants.ApplicationMajor.Diagnostics);
            ApplicationType = nameof(Constants.App.DiagnosticsIntensityCheck);
            ChartViewModel.IsDiagnosticMode = true;
        }

        public PedestalIntensityCheckResultsInfo Results
        {
            get => _results;
            set => SetProperty(ref _results, value);
        }

        public bool IsUvChecked
        {
            get => _isUvChecked;
            set
            {
                // At least one of the three boxes must stay checked. With only UV checked, setting
                // UV to false returns before SetProperty, so nothing changes and no redraw
                // happens.
                if (!value && !IsVisibleChecked && !IsBiasChecked)
                {
                    return;
                }

                SetProperty(ref _isUvChecked, value);
                UpdateLineSeries();
            }
        }

        public bool IsVisibleChecked
        {
            get => _isVisibleChecked;
            set
            {
                if (!value && !IsUvChecked && !IsBiasChecked)
                {
                    return;
                }

                SetProperty(ref _isVisibleChecked, value);
                UpdateLineSeries();
            }
        }

        public bool IsBiasChecked
        {
            get => _isBiasChecked;
            set
            {
                if (!value && !IsVisibleChecked && !IsUvChecked)
                {
                    return;
                }

                SetProperty(ref _isBiasChecked, value);
                UpdateLineSeries();
            }
        }

        public bool AllCheckboxesEnabled
        {
            get => _allCheckboxesEnabled;
            set => SetProperty(ref _allCheckboxesEnabled, value);
        }
        #endregion


        #region overriden members

        public override void UpdateExperimentWithMeasurementData(MeasurementTO measurementTo, bool isAfterBlank)
        {
            base.UpdateExperimentWithMeasurementData(measurementTo, isAfterBlank);
            // The boxes become usable and the chart is recoloured only after the base call has
            // returned.
            AllCheckboxesEnabled = true;
            UpdateLineSeries();
        }

        public override void CleanUpBeforeNextMeasure()
        {
            _isCleaning = true;
            // Clearing goes through RunOnUI so that the collection change happens on the UI
            // thread.
            Extensions.RunOnUI(() => SpectralDataList.Clear());
            Results = null;
            // UV and visible are set before bias is cleared, so the at-least-one rule in the
            // setters never blocks the reset.
            IsUvChecked = true;
            IsVisibleChecked = true;
            IsBiasChecked = false;
            AllCheckboxesEnabled = false;

            // Both header flags are cleared so that no pass or fail banner from the previous run
            // remains.
            HeaderViewModel.ShowPassMessage = false;
            HeaderViewModel.ShowFailMessage = false;

            _isCleaning = false;
        }


        protected override void ResetWhenExit()
        {
            CleanUpBeforeNextMeasure();
        }

        /// <summary>
        /// Unlike the measurement path, this does not call the base method. It only redraws the
        /// current SpectralDataList and enables the boxes.
        /// </summary>
        public override void UpdateExperimentWithHistoryData(List<MeasurementTO> measurementTos)
        {
            UpdateLineSeries();
            AllCheckboxesEnabled = true;
        }


        private void UpdateLineSeries()
        {
            if (_isCleaning)
            {
                return;
            }

            // Ids are collected in UV, visible, bias order, and the chart receives them as its
            // selection.
            var selectedIds = new List<Guid>();

            // With fewer than three spectra there is nothing to map to the three boxes, so the
            // chart is left as it is.
            if (SpectralDataList.Count < 3)
            {
                return;
            }

            var uvSpectralData = SpectralDataList[0];
            var visibleSpectralData = SpectralDataList[1];
            var biasSpectralData = SpectralDataList[2];


            // Colouring is queued as a multicast delegate and runs only after the selection is
            // set. All queued delegates share coloredSpectra, so each one takes the next series
            // index in turn. For example, with visible and bias checked, visible colours Series[0]
            // orange and bias colours Series[1] blue.
            Action updateActions = delegate { };
            int coloredSpectra = 0;

            if (IsUvChecked && uvSpectralData != null)
            {
                updateActions += delegate
                {
                    // A series that is not a LineSeries keeps its colour, but the index still
                    // advances.
                    if (ChartViewModel.ViewModel.Series[coloredSpectra++] is LineSeries lineSeries)
                    {
                        lineSeries.Color = OxyColor.FromRgb(0, 158, 0);
                    }
                };
                selectedIds.Add(uvSpectralData.Id);
            }

            if (IsVisibleChecked && visibleSpectralData != null)
            {
                updateActions += delegate
                {
                    if (ChartViewModel.ViewModel.Series[coloredSpectra++] is LineSeries lineSeries)
                    {
                        lineSeries.Color = OxyColor.FromRgb(255, 147, 0);
                    }
                };
                selectedIds.Add(visibleSpectralData.Id);
            }

            if (IsBiasChecked && biasSpectralData != null)
            {
                updateActions += delegate
                {
                    if (ChartViewModel.ViewModel.Series[coloredSpectra++] is LineSeries lineSeries)
                    {
                        lineSeries.Color = OxyColor.FromRgb(0, 150, 240);
                    }
                };
                selectedIds.Add(biasSpectralData.Id);
            }

            // The delegates assume the chart's Series follow the order of selectedIds, so the
            // selection is assigned before they run.
            ChartViewModel.SelectedSpectralRowIds = selectedIds;
            updateActions();
        }
        
        public override void ConfirmNavigationRequest(NavigationContext navigationContext,
            Action<bool> continuationCallback)
        {
            // Navigation away from this screen is always allowed.
            continuationCallback(true);
        }        

        public void UpdateHeaderAfterMeasure()
        {
            // With fewer than three results, the outcome is reported as a general failure.
            if(SpectralDataList.Count < 3)
            {
                HeaderViewModel.ShowFailMessage = true;
                HeaderViewModel.PassFailMessage = Strings.PerformanceFailMessage;
            }
            else if (SpectralDataList[0].PassFailStatus.Equals("pass", StringComparison.OrdinalIgnoreCase) &&
                SpectralDataList[1].PassFailStatus.Equals("pass", StringComparison.OrdinalIgnoreCase) &&
                SpectralDataList[2].PassFailStatus.Equals("pass", StringComparison.OrdinalIgnoreCase))
            {
                HeaderViewModel.ShowPassMessage = true;
                HeaderViewModel.PassFailMessage = Strings.PerformancePassMessage;
            }
            else
            {
                // Any set that is not all "pass" lands here. For example, pass, narrowfailure,
                // pass shows the narrow-failure message, while pass, fail, pass shows the general
                // one. This match is case-sensitive, unlike the pass check above.
                bool isNarrowFail = SpectralDataList[0].PassFailStatus == "narrowfailure" ||
                                    SpectralDataList[1].PassFailStatus == "narrowfailure" ||
                                    SpectralDataList[2].PassFailStatus == "narrowfailure";

                HeaderViewModel.ShowFailMessage = true;
                HeaderViewModel.PassFailMessage = isNarrowFail ? Strings.PerformanceNarrowFailureMessage : Strings.PerformanceFailMessage;
            }
        }
        #endregion
    }
}
